using UnityEngine;

/// <summary>
/// Swaps a UIButton's idle sprite to match its UIToggle state, so the selected look stays after the
/// pointer leaves.
/// </summary>
public class ToggleButton : MonoBehaviour {

    public string _normalSprite;
    public string _selectedSprite;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    #region 按钮事件处理
    //选择按钮
    public void BtnToggleOnClicked()
    {
        print("fffff");
        // Reads the toggle value, so this must run after the toggle has changed its state.
        if (GetComponent<UIToggle>().value)
        {
            GetComponent<UIButton>().normalSprite = _selectedSprite;
        }
        else
        {
            GetComponent<UIButton>().normalSprite = _normalSprite;
        }
    }
    #endregion
}
