/*
 * Pinch zoom for a detail panel: when a second finger touches down, the gap between the first two
 * touches is recorded, and each frame after that the change in gap divided by 100 is added to the
 * panel's x and y scale, clamped to 1–5. OnEnable resets the scale to one whenever the panel is
 * shown.
 */
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

public class ProductDetailControl : MonoBehaviour
{


    public GameObject _scalePanelObj;
    /// <summary>
    /// Set when the second touch begins and cleared when it ends; the scale changes only while it
    /// is set.
    /// </summary>
    private bool isTwoTouch;
    private Vector3 firstTouch;
    private Vector3 secondTouch;
    /// <summary>
    /// Finger gap in pixels from the previous frame, so each frame applies only the change since
    /// then.
    /// </summary>
    private float lastDistance;
    private float twoTouchDistance;
    void Start()
    {
    }
    void OnEnable()
    {
        _scalePanelObj.GetComponent<RectTransform>().localScale = Vector3.one;
        
    }
    void Update()
    {
        if (gameObject.activeSelf && Input.touchCount > 1) //当前面板开启且有>1个手指按下
        {
            print("aaaaaaaaaaaaaaaaaa");
            if (Input.GetTouch(1).phase == TouchPhase.Began)
            {
                print("bbbbbbbbbbbbbbbbbbbbbbb");
                isTwoTouch = true;
                firstTouch = Input.touches[0].position; //检测一次手指位置
                secondTouch = Input.touches[1].position;
                lastDistance = Vector2.Distance(firstTouch, secondTouch);
            }

            if (isTwoTouch)
            {
                print("ccccccccccccccccccc");
                firstTouch = Input.touches[0].position;
                secondTouch = Input.touches[1].position;
                twoTouchDistance = Vector2.Distance(firstTouch, secondTouch);
                Vector3 oldScale = new Vector3(_scalePanelObj.GetComponent<RectTransform>().localScale.x,
                    _scalePanelObj.GetComponent<RectTransform>().localScale.y, 1);
                // Example: the gap going from 200 to 250 pixels adds 0.5 to x and y, taking a
                // scale of 1 to 1.5.
                float zoomScale = (twoTouchDistance - lastDistance) / 100;
                Vector3 newZoomScale = new Vector3(zoomScale, zoomScale, 0);
                _scalePanelObj.GetComponent<RectTransform>().localScale = oldScale + newZoomScale;
                // z stays at 1: oldScale has z 1, the zoom adds 0 and the clamp keeps it in range.
                _scalePanelObj.GetComponent<RectTransform>().localScale = new Vector3(
                    Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.x, 1f, 5f),
                    Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.y, 1f, 5f),
                    Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.z, 1f, 5f));
                lastDistance = twoTouchDistance;
            }

            // Only the second finger's release ends the pinch; lastDistance is kept until the next
            // begin sets it again.
            if (Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                isTwoTouch = false;
                firstTouch = Vector3.zero;
                secondTouch = Vector3.zero;
            }
        }
    }
}
