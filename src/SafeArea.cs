/*
 * Fits the attached Camera's viewport to the safe-area height once in Awake: the bottom edge moves
 * up by the bottom notch height, and x and width are kept.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    void Awake()
    {
        Rect safeArea = SafeAreaScreen.GetSafeArea();
        print(safeArea);
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();

        //底部刘海
        float viewportHeight = (safeArea.height / Screen.height);
        // Example: with Screen.height 2340, a safe area 2340 tall and a bottom offset of 0, the
        // viewport gets y = 0 and height = 1.
        float viewportY = ((float)bottomOffsetY / Screen.height);
        Rect cameraRect = gameObject.GetComponent<Camera>().rect;
        gameObject.GetComponent<Camera>().rect = new Rect(cameraRect.x, viewportY, cameraRect.width, viewportHeight);

        print("aaaaaaaaaaaaaaaaa");
        print(topOffsetY);
        print(bottomOffsetY);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
