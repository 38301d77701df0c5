using UnityEngine;

public class SafeArea : MonoBehaviour
{
    void Awake()
    {
        Rect tmpRect = SafeAreaScreen.GetSafeArea();
        print(tmpRect);
        int topOffsetY = SafeAreaScreen.GetTopOffsetY();
        int bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();

        //底部刘海
        float _bottomStartY = (tmpRect.height / Screen.height);
        float _bottomStartX = ((float)bottomOffsetY / (float)Screen.height);
        Rect _rect = gameObject.GetComponent<Camera>().rect;
        gameObject.GetComponent<Camera>().rect = new Rect(_rect.x, _bottomStartX, _rect.width, _bottomStartY);

        print("aaaaaaaaaaaaaaaaa");
        print(topOffsetY);
        print(bottomOffsetY);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
