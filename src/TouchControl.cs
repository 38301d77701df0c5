/*
 * Orbits a camera around the model held by GameMain and steers it with EasyTouch gestures. A
 * one-finger swipe changes yaw x and pitch y, a pinch changes the orbit radius distance, and a
 * two-finger swipe sets the pan offset _moveVec. LateUpdate turns these into a target pose each
 * frame and eases the camera toward it. The swipe and pinch handlers and LateUpdate return at once
 * while _rpcControlObj has an object picked. BtnFurnitureEditorOnClicked steps through a top and a
 * front orthographic view and back, and the orbit runs only in the full view.
 */
using HedgehogTeam.EasyTouch;
using UnityEngine;

public class TouchControl : MonoBehaviour
{
    public RPCControl _rpcControlObj;
    // Start is called before the first frame update
    public float _modelHeight;
    /// <summary>
    /// Seeds x with the yaw (eulerAngles.y) and y with the pitch (eulerAngles.x), so the first
    /// LateUpdate orbits from the pose the camera already has.
    /// </summary>
    void Start()
    {
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
    }
    private void OnEnable()
    {
        EasyTouch.On_TouchUp += new EasyTouch.TouchUpHandler(EasyTouch_On_TouchUp);
        EasyTouch.On_TouchDown += new EasyTouch.TouchDownHandler(EasyTouch_On_TouchDown);
        EasyTouch.On_Swipe += new EasyTouch.SwipeHandler(EasyTouch_On_Swipe);
        EasyTouch.On_TouchStart2Fingers += EasyTouch_On_TouchStart2Fingers;
        EasyTouch.On_PinchIn += EasyTouch_On_PinchIn;
        EasyTouch.On_PinchOut += EasyTouch_On_PinchOut;
        EasyTouch.On_SwipeStart2Fingers += EasyTouch_On_SwipeStart2Fingers;
        EasyTouch.On_Swipe2Fingers += EasyTouch_On_Swipe2Fingers;
        EasyTouch.On_LongTap += EasyTouch_On_LongTap;
    }
    private float speed = 5; //鼠标灵敏度
    public float distance = 100.0f;
    private float yMinLimit = 1;
    private float yMaxLimit = 80;
    /// <summary>
    /// Places the camera at the model plus (0, 20, 30) plus the current pan, at pitch 36 and yaw
    /// 180. _moveVec is read before it is zeroed, so the pan shifts this placement but no longer
    /// offsets the orbit afterwards. x and y are re-read so LateUpdate continues from this pose.
    /// </summary>
    public void InitCamera()
    {
        print("gggggggggggggggg");
        transform.position = GameMain.GetInstance().Model.transform.position + new Vector3(0, 20, 30) + _moveVec;
        transform.rotation = Quaternion.Euler(new Vector3(36, 180, 0));
        _moveVec = Vector3.zero;
        Vector3 angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
    }
    private void OnDisable()
    {
        // Removing a handler that is not attached leaves a C# event unchanged, so running this on
        // both disable and destroy does no harm.
        RemoveTouchEvent();
    }

    private void OnDestroy()
    {
        RemoveTouchEvent();
    }

    private void RemoveTouchEvent()
    {
        EasyTouch.On_TouchUp -= new EasyTouch.TouchUpHandler(EasyTouch_On_TouchUp);
        EasyTouch.On_TouchDown -= new EasyTouch.TouchDownHandler(EasyTouch_On_TouchDown);
        EasyTouch.On_Swipe -= new EasyTouch.SwipeHandler(EasyTouch_On_Swipe);
        EasyTouch.On_TouchStart2Fingers -= EasyTouch_On_TouchStart2Fingers;
        EasyTouch.On_PinchIn -= EasyTouch_On_PinchIn;
        EasyTouch.On_PinchOut -= EasyTouch_On_PinchOut;
        EasyTouch.On_SwipeStart2Fingers -= EasyTouch_On_SwipeStart2Fingers;
        EasyTouch.On_Swipe2Fingers -= EasyTouch_On_Swipe2Fingers;
        EasyTouch.On_LongTap -= EasyTouch_On_LongTap;
    }
    Vector2 _swipe2FingersStartPos;
    Vector3 _swipe2FingersStartMoveVec;
    /// <summary>
    /// Anchors the gesture: Swipe2Fingers measures the whole drag from this position and adds it to
    /// this stored pan, so the pan does not drift from summing per-frame steps.
    /// </summary>
    private void EasyTouch_On_SwipeStart2Fingers(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        _swipe2FingersStartPos = gesture.position;
        _swipe2FingersStartMoveVec = _moveVec;
    }

    public Vector3 _moveVec;
    private void EasyTouch_On_Swipe2Fingers(Gesture gesture)
    {
        print("uuuooooooooppppppppppp");
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        Vector2 totalVec = _swipe2FingersStartPos - gesture.position;
        // Each 100 pixels of drag moves the pan one unit along the camera's own right or up axis,
        // against the finger. A drag 200 px to the left gives totalVec.x = 200, which is +2 along
        // transform.right.
        _moveVec = _swipe2FingersStartMoveVec + transform.up * totalVec.y / 100 + transform.right * totalVec.x / 100;
    }
    bool startTouch = false;
    Vector3 screenPos;
    Vector3 offset;
    Vector3 currentScreenPos;
    Vector3 currentPos;
    private void Update()
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        if (startTouch)
        {
            print("aaaaaaaaaaaaa");
            Touch current = Input.GetTouch(0);
            currentScreenPos = new Vector3(current.position.x, current.position.y, screenPos.z);
            currentPos = gameObject.GetComponent<Camera>().ScreenToWorldPoint(currentScreenPos) + offset;
        }
    }

    private void LateUpdate()
    {
        // The top and front editor views keep the pose BtnFurnitureEditorOnClicked gave them.
        if (_rpcControlObj._pickedRPCObj || _furnitureEditorState != FurnitureEditorState.FullView)
        {
            return;
        }
        if (GameMain.GetInstance().Model)
        {
            y = ClampAngle(y, yMinLimit, yMaxLimit);
            Quaternion rotation = Quaternion.Euler(y, x, 0);
            // The camera sits distance units back along the rotated view axis from the orbit
            // centre. With pitch 36, yaw 180 and distance 100, rotation * (0, 0, -100) is about
            // (0, 58.8, 80.9), so the camera is 58.8 above the model and looks back toward it.
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + GameMain.GetInstance().Model.transform.position + _moveVec;
            position.y = ClampAngle(position.y, yMinLimit, yMaxLimit); //限制y轴所能活动的高度
            // velocity carries SmoothDamp's speed between frames, so the position eases in over
            // roughly smoothTime seconds. The rotation closes a fixed fraction, smoothTime, of the
            // remaining angle each frame.
            transform.position = Vector3.SmoothDamp(transform.position, position, ref velocity, smoothTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, smoothTime);
        }
    }
    float x = 0.0f;
    float y = 0.0f; //记住当前中 x,y的值
    /// <summary>
    /// Wraps the value by one turn when it lies beyond ±360, then clamps it. With min 1 and max 80,
    /// 370 becomes 10, 0 becomes 1 and 120 becomes 80.
    /// </summary>
    private float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max); //限制角度的变化范围
    }
    Vector3 velocity = Vector3.zero;
    public float smoothTime = 0.3f;

    private void EasyTouch_On_TouchDown(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        if (gesture.touchCount == 1)
        {
            gameObject.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, 10));
            Input.GetTouch(0);
            gameObject.GetComponent<Camera>().ScreenPointToRay(Input.GetTouch(0).position);
            if (!startTouch && gesture.pickedObject)
            {
            }
        }
    }
    private void EasyTouch_On_TouchUp(Gesture gesture)
    {
        print("uuuuuuuuuuuuuuuuu");

    }
    Vector3 _moveStartPos;
    private void EasyTouch_On_TouchStart2Fingers(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
         _moveStartPos = _moveVec;
    }

    /// <summary>
    /// Zooms in by lowering distance. A 100-unit ray along the view direction tests the Model
    /// layer. On a hit the zoom continues only while the surface is more than 1 unit away. On a
    /// miss it continues only while distance exceeds MaxDistance of the model. The check comes
    /// before the step, so distance can end one step past the limit.
    /// </summary>
    private void EasyTouch_On_PinchOut(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        // The step scales with frame time: a deltaPinch of 40 at 60 frames per second gives 40 ×
        // 0.0167 × 0.75 ≈ 0.5 units.
        float deltaPinch = Time.deltaTime * gesture.deltaPinch * 0.75f;
        Ray ray = new Ray(transform.position, transform.forward * 100);
        LayerMask layer = 1 << LayerMask.NameToLayer("Model");
        Debug.DrawLine(transform.position, transform.position + transform.forward * 100, Color.red);
        // 射线是否投射
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100, layer))
        {
            print(hit.distance);
            if (hit.distance > 1)
            {
                distance -= deltaPinch;
            }
        }
        else
        {
            print("yyyyyyyyyyy");
            if (distance > MaxDistance(GameMain.GetInstance().Model))
            {
                distance -= deltaPinch;
            }
        }



    }
    /// <summary>
    /// 算出模型的最大缩放距离
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    float MaxDistance(GameObject model)
    {
        float maxDistance = 10;
        if (model.GetComponent<BoxCollider>())
        {
            maxDistance = model.GetComponent<BoxCollider>().size.x;
            if (maxDistance <= model.GetComponent<BoxCollider>().size.y)
            {
                maxDistance = model.GetComponent<BoxCollider>().size.y;
            }
            if (maxDistance <= model.GetComponent<BoxCollider>().size.z)
            {
                maxDistance = model.GetComponent<BoxCollider>().size.z;
            }
        }
        return maxDistance;
    }

    /// <summary>
    /// Zooms out while distance is below 200. The check comes before the step, so distance can end
    /// slightly above 200.
    /// </summary>
    private void EasyTouch_On_PinchIn(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        float deltaPinch = Time.deltaTime * gesture.deltaPinch * 0.75f;
        if (distance < 200)
        {
            distance += deltaPinch;
        }
    }

    /// <summary>
    /// Horizontal swipe motion turns yaw x, and vertical motion turns pitch y with its sign
    /// flipped. A swipeVector.x of 50 at 0.02 s per frame adds 50 × 5 × 0.02 × 0.3 = 1.5 degrees of
    /// yaw.
    /// </summary>
    private void EasyTouch_On_Swipe(Gesture gesture)
    {
        if (_rpcControlObj._pickedRPCObj)
        {
            return;
        }
        if (gesture.touchCount == 1)
        {
            float deltaX = gesture.swipeVector.x * speed * Time.deltaTime * 0.3f;
            float deltaY = -gesture.swipeVector.y * speed * Time.deltaTime * 0.3f;
            x += deltaX;
            // deltaY > 0 lets a downward swipe raise the camera even when it is below 0.1.
            if (transform.position.y > 0.1f || deltaY > 0)
            {
                // Likewise deltaY < 0 lets pitch drop once the camera is at height 100 or above.
                // Outside the band from 0.1 to 100, only the change that heads back into it is
                // applied.
                if (transform.position.y < 100f || deltaY < 0)
                {
                    y += deltaY;
                }
            }
        }
    }
    private void EasyTouch_On_LongTap(Gesture gesture)
    {
        print("aaaaaaaaaaa");
    }
    /// <summary>
    /// 家具编辑器摄像机状态
    /// </summary>
    public enum FurnitureEditorState
    {
        FullView = 0,
        FrontView = 1,
        TopView = 2
    }
    public FurnitureEditorState _furnitureEditorState = FurnitureEditorState.FullView;


    Vector3 _lastPos;
    Quaternion _lastRotation;
    #region 家具编辑器
    /// <summary>
    /// 打开或关闭家具编辑器
    /// </summary>
    public void BtnFurnitureEditorOnClicked()
    {
        if (_furnitureEditorState == FurnitureEditorState.FullView)
        {
            _furnitureEditorState = FurnitureEditorState.TopView;
            _lastPos = gameObject.transform.position;
            _lastRotation = gameObject.transform.rotation;
            gameObject.transform.position = GameMain.GetInstance().Model.transform.position + new Vector3(0, 10, 0);
            gameObject.transform.rotation = Quaternion.Euler(new Vector3(90, GameMain.GetInstance().Model.transform.localRotation.eulerAngles.y, 0));
            gameObject.GetComponent<Camera>().orthographicSize = 3;
            gameObject.GetComponent<Camera>().orthographic = true;
            EasyTouch.AddCamera(gameObject.GetComponent<Camera>(), false);
        }
        else if (_furnitureEditorState == FurnitureEditorState.TopView)
        {
            _furnitureEditorState = FurnitureEditorState.FrontView;
            gameObject.transform.position = GameMain.GetInstance().Model.transform.position + GameMain.GetInstance().Model.transform.forward * 3 + new Vector3(0, GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._height / 200, 0);
            gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, GameMain.GetInstance().Model.transform.localRotation.eulerAngles.y - 180, 0));
        }
        else if (_furnitureEditorState == FurnitureEditorState.FrontView)
        {
            _furnitureEditorState = FurnitureEditorState.FullView;
            gameObject.transform.position = _lastPos;
            gameObject.transform.rotation = _lastRotation;
            gameObject.GetComponent<Camera>().orthographic = false;
            EasyTouch.RemoveCamera(gameObject.GetComponent<Camera>());
        }
    }

    /// <summary>
    /// 切换视野到顶视
    /// </summary>
    public void BtnFurnitureEditorCameraAngleChangeOnClicked()
    {
        if (_furnitureEditorState == FurnitureEditorState.FullView)
        {

        }
    }

    /// <summary>
    /// 删除家具装饰
    /// </summary>
    public void BtnDeleteFurnitureDecorationOnClicked()
    {
    }

    /// <summary>
    /// 打开家具装饰选择器
    /// </summary>
    public void BtnOpenFurnitureDecorationPickerOnClicked()
    {

    }
    #endregion

    /// <summary>
    /// 按钮圭味按键点下
    /// </summary>
    public void BtnGuiWeiOnClicked()
    {
        // Keeps only the vertical part of the pan, so the orbit centre returns to directly above
        // or below the model.
        _moveVec = new Vector3(0, _moveVec.y, 0);
    }
}
