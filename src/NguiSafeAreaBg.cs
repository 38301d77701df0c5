using UnityEngine;

//适用于长刘海全面屏（红米note7pro）
//Nguibg 安全区背景 适配
public class NguiSafeAreaBg : MonoBehaviour
{
    /// <summary>
    /// Chooses which edge's offset Init adds to the texture height and the orientation switch later
    /// takes off.
    /// </summary>
    public enum NguiSafeAreaBgAnchor
    {
        //高度位置
        bottom,
        top
    }

    public NguiSafeAreaBgAnchor _currentNguiSafeAreaBgAnchor;
    // The height with the padding Awake added; a switch takes the offset off this, not off the live height.
    private int _paddedHeight;
 

    /// <summary>
    /// Awake runs before OnEnable, so _paddedHeight is already set when the first switch event can
    /// arrive.
    /// </summary>
    private void OnEnable()
    {   
        MaterialControl.SwitchOrientationEvent += MaterialControl_SwitchOrientationEvent;
    }

    private void MaterialControl_SwitchOrientationEvent()
    {
        int _topHeight = SafeAreaScreen.GetTopOffsetY();
        int _bottomHeight = SafeAreaScreen.GetBottomOffsetY();

        //底部
        if (NguiSafeAreaBgAnchor.bottom == _currentNguiSafeAreaBgAnchor)
        {
            GetComponent<UITexture>().height = _paddedHeight - _bottomHeight;
        }
        //顶部
        else if (NguiSafeAreaBgAnchor.top == _currentNguiSafeAreaBgAnchor)
        {
            GetComponent<UITexture>().height = _paddedHeight - _topHeight;
        }
    }

    /// <summary>
    /// Both OnDisable and OnDestroy unsubscribe; removing a handler that is not attached leaves the
    /// event unchanged.
    /// </summary>
    void OnDisable()
    {
        RemoveOrientationEvent();
    }

    void OnDestroy()
    {
        RemoveOrientationEvent();
    }

    private void RemoveOrientationEvent()
    {
        MaterialControl.SwitchOrientationEvent -= MaterialControl_SwitchOrientationEvent;
    }
    
    void Awake()
    {
        Init();
    }

    void Init()
    {   
        if (GetComponent<UITexture>())
        {
            int _topHeight = SafeAreaScreen.GetTopOffsetY();
            int _bottomHeight = SafeAreaScreen.GetBottomOffsetY();

            //底部
            if (NguiSafeAreaBgAnchor.bottom == _currentNguiSafeAreaBgAnchor)
            {
                // Example: a height of 1920 with a bottom offset of 60 becomes 1980 and is stored
                // below; a switch with offset 60 gives 1920 again.
                GetComponent<UITexture>().height = GetComponent<UITexture>().height + _bottomHeight;//background
            }
            //顶部
            else if (NguiSafeAreaBgAnchor.top == _currentNguiSafeAreaBgAnchor)
            {
                Debug.Log("顶部"+_topHeight);
                GetComponent<UITexture>().height = GetComponent<UITexture>().height + _topHeight;
            }
            _paddedHeight = GetComponent<UITexture>().height;


        }
    }

    // Start is called before the first frame update
    void Start()
    {   

    }

    // Update is called once per frame
    void Update()
    {

    }
}
