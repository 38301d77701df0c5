/*
 * Static helpers that report the screen's safe area and the top and bottom notch heights in
 * pixels. GetSafeArea returns the full screen rect at the origin, so both offset methods see a
 * height equal to Screen.height and return 0.
 */
using UnityEngine;

public class SafeAreaScreen : MonoBehaviour
{
    //底部刘海高度：line（菱）
    //顶部刘海高度：state（方）

    //获取屏幕安全区域
    public static Rect GetSafeArea()
    {
        var x = 0;
        var y = 0;
        var width = Screen.width;
        var height = Screen.height;

        return new Rect(x, y, width, height);
    }

    //获取顶部刘海高度
    public static int GetTopOffsetY()
    {
        int top_Height = 0;
        Rect safe = SafeAreaScreen.GetSafeArea();
        // Example: on a 2340-tall screen, a safe rect with y = 80 and height 2180 would give a top
        // offset of 2340 - 2180 - 80 = 80 and a bottom offset of 80.
        if (Screen.height != safe.height)
        {
            //含有刘海
            top_Height = Screen.height - (int)safe.height - (int)safe.y;
        }

        return top_Height;
    }

    //获取下部刘海高度
    public static int GetBottomOffsetY()
    {
        int bottom_Height = 0;
        var safe = SafeAreaScreen.GetSafeArea();
        if (Screen.height != safe.height)
        {
            //含有刘海
            bottom_Height = (int)safe.y;
        }

        return bottom_Height;
    }
}
