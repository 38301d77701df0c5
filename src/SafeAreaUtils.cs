/*
 * Get returns a rect covering the whole screen from the origin, in pixels.
 */
using UnityEngine;

//安全区域点
public class SafeAreaUtils
{
    public static Rect Get()
    {
        var x = 0;
        var y = 0;
        var width = Screen.width;
        var height = Screen.height;

        return new Rect(x, y, width, height);
    }


}
