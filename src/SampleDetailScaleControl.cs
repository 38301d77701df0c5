/*
 * Runs an image viewer over a set of RawImages. A one-finger swipe steps through the children of
 * _sampelDetailPanelContentObj and shows the chosen texture in the RawImage inside _scalePanelObj,
 * while a two-finger pinch scales _scalePanelObj between 1 and 5. Update reads touches every
 * frame; JudgeSwipeDirection stores where a single touch begins and reports a direction only on
 * the frame it ends. The pinch branch sets startPosFlag back to true, so the next single touch
 * records a fresh start.
 */
using UnityEngine;
using UnityEngine.UI;

public class SampleDetailScaleControl : MonoBehaviour
{
    private bool isTwoTouch;
    // 第一次点击的位置
    private Vector3 firstTouch;
    // 第二次点击的位置
    private Vector3 secondTouch;
    // 上一次的距离
    private float lastDistance;
    private float twoTouchDistance;
    /// <summary>
    /// True while waiting for a single touch to begin; cleared once a start position is stored and
    /// set again when that touch ends.
    /// </summary>
    private bool startPosFlag = true;

    private Vector3 startFingerPos;
    private Vector3 nowFingerPos;
    //当前索引
    public int _currentIndex;
    public GameObject _sampelDetailPanelContentObj;
    public GameObject _scalePanelObj;

    void Start()
    {

    }
    /// <summary>
    /// Resets the zoom each time the viewer is shown.
    /// </summary>
    private void OnEnable()
    {
        _scalePanelObj.GetComponent<RectTransform>().localScale = Vector3.one;
    }
    // Update is called once per frame
    void Update()
    {

        if (gameObject.activeSelf && Input.touchCount == 1)
        {
            int swipeDirection = JudgeSwipeDirection();
            switch (swipeDirection)
            {
                // -1 is a rightward swipe of over 200 pixels: the index moves forward and wraps,
                // so with 5 images index 4 goes to 0.
                case -1:
                    print("右右右右右右右右右右右右右右右右");
                    _currentIndex++;
                    if (_currentIndex == _sampelDetailPanelContentObj.transform.childCount)
                    {
                        _currentIndex = 0;
                    }
                    _scalePanelObj.GetComponentInChildren<RawImage>().texture = _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture;
                    // Width is fixed at 1080 and height follows the texture's aspect in integer
                    // math: a 2000x1500 texture gives 1500*1080/2000 = 810.
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta = new Vector2(1080, _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture.height * 1080 / _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture.width);
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().localScale = Vector3.one;
                    // Moves the image up by half its height, 405 in the 810 example, with z left
                    // at 0.
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().localPosition = new Vector3(0, _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta.y / 2);
                    break;
                case 1:
                    print("左左左左左左左左左左左左左左左左左");
                    // A leftward swipe steps back and wraps from 0 to the last child.
                    _currentIndex--;
                    if (_currentIndex < 0)
                    {
                        _currentIndex = _sampelDetailPanelContentObj.transform.childCount - 1;
                    }
                    _scalePanelObj.GetComponentInChildren<RawImage>().texture = _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture;
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta = new Vector2(1080, _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture.height * 1080 / _sampelDetailPanelContentObj.transform.GetChild(_currentIndex).GetComponent<RawImage>().texture.width);
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().localScale = Vector3.one;
                    _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().localPosition = new Vector3(0, _scalePanelObj.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().sizeDelta.y / 2);
                    break;
            }

        }
        if (gameObject.activeSelf && Input.touchCount > 1)
        {
            // A second finger drops any half-recorded swipe, so the next single touch starts
            // tracking anew.
            startPosFlag = true;
            if (Input.GetTouch(1).phase == TouchPhase.Began)
            {
                print("bbbbbbbbbbbbbbbbbbbbbbb");
                isTwoTouch = true;
                firstTouch = Input.touches[0].position;
                secondTouch = Input.touches[1].position;
                // The baseline distance is taken on the frame the second finger lands, so the
                // first pinch step adds zero.
                lastDistance = Vector2.Distance(firstTouch, secondTouch);
            }

            if (isTwoTouch)
            {
                print("ccccccccccccccccccc");
                firstTouch = Input.touches[0].position;
                secondTouch = Input.touches[1].position;

                // 计算当前两个指头的距离 
                twoTouchDistance = Vector2.Distance(firstTouch, secondTouch);
                Vector3 oldScale = new Vector3(_scalePanelObj.GetComponent<RectTransform>().localScale.x, _scalePanelObj.GetComponent<RectTransform>().localScale.y, 1);
                // Each frame adds the change in finger distance divided by 100: fingers moving
                // from 300 to 350 pixels apart add 0.5 to x and y.
                float zoomScale = (twoTouchDistance - lastDistance) / 100;
                Vector3 newZoomScale = new Vector3(zoomScale, zoomScale, 0);
                _scalePanelObj.GetComponent<RectTransform>().localScale = oldScale + newZoomScale;
                // Clamps every axis to 1-5; z stays 1 because the zoom vector adds 0 to it.
                _scalePanelObj.GetComponent<RectTransform>().localScale = new Vector3(Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.x, 1, 5), Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.y, 1, 5), Mathf.Clamp(_scalePanelObj.GetComponent<RectTransform>().localScale.z, 1, 5));

                // Storing this frame's distance makes the next step use only the further change.
                lastDistance = twoTouchDistance;
            }

            if (Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                isTwoTouch = false;
                firstTouch = Vector3.zero;
                secondTouch = Vector3.zero;
            }
        }
    }
    /// <summary>
    /// Returns 0 unless this frame ends a tracked touch that moved over 200 pixels horizontally: a
    /// start x of 100 and an end x of 400 give 300 and return -1, while 400 to 150 gives -250 and
    /// returns 1.
    /// </summary>
    private int JudgeSwipeDirection()
    {
        int swipeDirection = 0;
        if (Input.GetTouch(0).phase == TouchPhase.Began && startPosFlag)
        {
            startFingerPos = Input.GetTouch(0).position;
            startPosFlag = false;
        }
        if (Input.GetTouch(0).phase == TouchPhase.Ended && !startPosFlag)
        {
            startPosFlag = true;
            nowFingerPos = Input.GetTouch(0).position;
            print(nowFingerPos.x - startFingerPos.x);
            if (nowFingerPos.x - startFingerPos.x > 200)
            {
                swipeDirection = -1;
            }
            else if (nowFingerPos.x - startFingerPos.x < -200)
            {
                swipeDirection = 1;

            }
        }
        return swipeDirection;
    }
}
