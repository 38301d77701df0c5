/*
 * Drives the settings area of a personal home page: opening and closing panels, logging out and
 * changing the password. Login state lives in PlayerPrefs, and opening settings needs a non-empty
 * UserId. Logging out clears UserId, UserName, NickName, Mobile and UserPwd and then loads the
 * LoginAndRegister scene, both offline and after the server call. A password change first runs the
 * three IsTxb…Right checks, which color the failing field and show the reason in _lblWarnTips. It
 * POSTs to the server only when GameMain.CheckInternet reports a connection. The OnSubmit handlers
 * repeat the same checks for per-field feedback but return no result.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

public class PersonHomeSetting : MonoBehaviour
{   
	/// <summary>
	/// _unInternetTipsObj is shown for three seconds when a password change is tried offline;
	/// _userUnloginTipsObj is shown when settings are opened with no stored UserId.
	/// </summary>
	public GameObject _unInternetTipsObj;
    public GameObject _userUnloginTipsObj;
    public GameObject _quitAcountPanelObj;
    
    public GameObject _mainObj;
    public GameObject _settingPanelObj;
    public GameObject _updatePwdObj;


    /// <summary>
    /// A single label is shared by every check, so each check that passes hides it and clears its
    /// text, which also erases a message an earlier check set.
    /// </summary>
    public UILabel _lblWarnTips;

    public UIInput _txbOldPwd;
    public UIInput _txbNewPwd;
    public UIInput _txbComfirmPwd;

    
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    //打开设置面板按钮 - PersonHomePanel_Setting - ((PersonHomePanel - 个人主页面板
    public void BtnOpenSettingPanelOnClicked()
    {   
        // An empty or missing UserId counts as logged out, because PlayerPrefs.GetString returns
        // an empty string for a missing key.
        if( !string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")) ) {            
            _mainObj.SetActive(false);
            _settingPanelObj.SetActive(true);
        } else {
            _userUnloginTipsObj.SetActive(true);
        }
    }

    //关闭设置面板 - PersonHome_SettingPanel - (PersonHomeSetting - 个人主页 - 设置面板
    public void BtnCloseSettingPanelOnClicked()
    {
        _mainObj.SetActive(true);
        _settingPanelObj.SetActive(false);
    }

    public void BtnOpenUpdatePwdOnClicked()
    {
        _updatePwdObj.SetActive(true);
    }

    public void BtnCloseUpdatePwdOnClicked()
    {
        _updatePwdObj.SetActive(false);
    }


    
    //退出账号 - PersonHome_SettingPanel - 个人主页 - 设置
    public void BtnQuitAcountOnClicked()
    {
        _quitAcountPanelObj.SetActive(true);
    }

    public void BtnCancelQuitAcountOnClicked()
    {
        _quitAcountPanelObj.SetActive(false);
    }

    //退出账号 - QuitAcountPanel - 弹出退出账号框
    public void BtnQuitAcountComfirmOnClicked()
    {
        // Offline, logout skips the server and clears the local account at once; online, the
        // coroutine does the same clearing after its request completes.
        if (GameMain.CheckInternet() == false)
        {
            PlayerPrefs.SetString("UserId", "");
            PlayerPrefs.SetString("UserName", "");
            PlayerPrefs.SetString("NickName", "");
            PlayerPrefs.SetString("Mobile", "");
            PlayerPrefs.SetString("UserPwd", "");

            Application.LoadLevel("LoginAndRegister");
        }
        else
        {
            StartCoroutine(LogoutRequestServer());
        }
    }

    //请求服务器 退出账号
    IEnumerator LogoutRequestServer()
    {
        // The stored Mobile value is sent as the username parameter next to the stored UserId.
        string url = string.Format("{0}/app/member/logout.php?username={1}&userid={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("Mobile"), PlayerPrefs.GetString("UserId"));
        print(url);

        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        // Send yields until the request finishes; when error is set, the response is not parsed.
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            print(www_instance.error);
        }
        else
        {
            ///请求成功
            Dictionary<string, object> tmpDic = Json.Deserialize(Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length)) as Dictionary<string, object>;
            // The reply is a JSON object whose body is "0" on failure, with msg giving the reason,
            // or "1" on success; any other value only prints an error.
            string body = tmpDic["body"].ToString().Trim();

            //请求出错
            if (body.Equals("0"))
            {
                print("退出请求服务器失败");
                print(tmpDic["msg"].ToString().Trim());
            }
            //退出成功
            else if (body.Equals("1"))
            {
                print("退出请求服务器成功");
            }
            else
            {
                print("报错");
            }
        }

        // These run after each of the branches above, so the account is cleared locally whatever
        // the server answered.
        PlayerPrefs.SetString("UserId", "");
        PlayerPrefs.SetString("UserName", "");
        PlayerPrefs.SetString("NickName", "");
        PlayerPrefs.SetString("Mobile", "");
        PlayerPrefs.SetString("UserPwd", "");
        

        Application.LoadLevel("LoginAndRegister");
    }

    //更新密码按钮
    public void BtnUpdateOnClicked()
    {
        // The warning is hidden first and shown again by the first check that fails. The checks
        // short-circuit in the order old, new, confirm, so only the first failing field is marked.
        _lblWarnTips.gameObject.SetActive(false);

        if (IsTxbOldPasswordRight() == false || IsTxbNewPasswordRight() == false || IsTxbNewComfirmPasswordRight() == false)
        {
            return;
        }

        if (GameMain.CheckInternet() == false)
        {
            print("未连接网络");
            _unInternetTipsObj.SetActive(true);
            // Invoke finds UnInternetTipsHide by its name string, so renaming that method stops
            // the hide without a compile error.
            Invoke("UnInternetTipsHide", 3f);
        }
        else
        {
            // The raw input values are sent, not the trimmed ones the checks examined.
            StartCoroutine(UpdatePwd(_txbOldPwd.value, _txbNewPwd.value));
        }
    }

    //无网络提示显示3秒后隐藏（由 Invoke("UnInternetTipsHide", 3f) 调用）
    void UnInternetTipsHide()
    {
        _unInternetTipsObj.SetActive(false);
    }

    //更新密码（请求服务器）
    IEnumerator UpdatePwd(string oldPwd, string newPwd)
    {
        string url = string.Format("{0}/app/member/changePassword.php?userid={1}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"));
        print(url);

        // Both passwords go in the body of a POST, not in the query, which servers and proxies log.
        WWWForm form = new WWWForm();
        form.AddField("oldpassword", oldPwd);
        form.AddField("password", newPwd);
        UnityWebRequest www_instance = UnityWebRequest.Post(url, form);
        // On a request error the error text goes into the warning label, and the change panel
        // stays open.
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            print(www_instance.error);
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = www_instance.error;
        }
        else
        {
            ///请求成功
            Dictionary<string, object> tmpDic = Json.Deserialize(Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length)) as Dictionary<string, object>;
            string body = tmpDic["body"].ToString().Trim();

            //请求出错
            if (body.Equals("0"))
            {
                print("修改密码失败");
                print(tmpDic["msg"].ToString().Trim());

                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = tmpDic["msg"].ToString().Trim();
            }
            //修改密码成功
            else if (body.Equals("1"))
            {
                print("修改成功");

                // On success the stored UserPwd is replaced with the new password and the panel
                // closes.
                PlayerPrefs.SetString("UserPwd", newPwd);
                _updatePwdObj.SetActive(false);
            }
            else
            {
                print("报错");
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "报错啦！";
            }
        }
    }

    //旧密码框键盘按下执行事件
    public void TxbRegistrationPasswordOnSubmit()
    {
        // Runs the same checks as IsTxbOldPasswordRight on the submit event; it only gives
        // feedback and returns nothing.
        string _post_password = _txbOldPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password))
        {
            print("密码不能为空");
            _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码不能为空";
            return;
        }
        else
        {
            // Logs whether the regex matches the letter z; the result has no effect on the check.
            print("中文：" + System.Text.RegularExpressions.Regex.IsMatch("z", @"[\u4e00-\u9fa5]+"));

            // The class covers the CJK Unified Ideographs range U+4E00 to U+9FA5, and a single
            // such character anywhere fails the check.
            if (System.Text.RegularExpressions.Regex.IsMatch(_post_password, @"[\u4e00-\u9fa5]+"))
            {
                print("不能含中文");
                _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "不能含中文";
                return;
            }
            else if (Encoding.Default.GetBytes(_post_password).Length < 6 || _post_password.Length > 20)
            {
                // Reached when the trimmed text is under 6 bytes in Encoding.Default or over 20
                // characters. For ASCII text the byte count equals the character count, so "abc12"
                // (5) fails and 6 to 20 characters pass.
                print("密码长度不符");
                _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "密码长度不符（6-12位字符）";
                return;
            }
        }

        _txbOldPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
    }

    //旧密码是否合理
    private bool IsTxbOldPasswordRight()
    {
        // Returns true only when the trimmed old password is non-empty, has no character in U+4E00
        // to U+9FA5, is at least 6 bytes in Encoding.Default and at most 20 characters long. On
        // failure the field text turns _txbWornColor.
        string _post_password = _txbOldPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password))
        {
            print("密码不能为空");
            _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码不能为空";
            return false;
        }
        else
        {
            print("中文：" + System.Text.RegularExpressions.Regex.IsMatch("z", @"[\u4e00-\u9fa5]+"));

            if (System.Text.RegularExpressions.Regex.IsMatch(_post_password, @"[\u4e00-\u9fa5]+"))
            {
                print("不能含中文");
                _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "不能含中文";
                return false;
            }
            else if (Encoding.Default.GetBytes(_post_password).Length < 6 || _post_password.Length > 20)
            {
                print("密码长度不符");
                _txbOldPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "密码长度不符（6-12位字符）";
                return false;
            }
        }

        _txbOldPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
        return true;
    }

    /// <summary>
    /// Warning tint for a failing field's text; a passing check sets the text back to black.
    /// </summary>
    Color _txbWornColor = new Color(260 / 255f, 60 / 255f, 60 / 255f); //TxbAcount 警示提醒颜色 
    //新密码框键盘按下执行事件
    public void TxbNewPasswordOnSubmit()
    {
        // Same flow as TxbRegistrationPasswordOnSubmit, applied to the new-password field.
        string _post_password = _txbNewPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password))
        {
            print("密码不能为空");
            _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码不能为空";
            return;
        }
        else
        {
            print("中文：" + System.Text.RegularExpressions.Regex.IsMatch("z", @"[\u4e00-\u9fa5]+"));

            if (System.Text.RegularExpressions.Regex.IsMatch(_post_password, @"[\u4e00-\u9fa5]+"))
            {
                print("不能含中文");
                _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "不能含中文";
                return;
            }
            else if (Encoding.Default.GetBytes(_post_password).Length < 6 || _post_password.Length > 20)
            {
                print("密码长度不符");
                _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "密码长度不符（6-12位字符）";
                return;
            }
        }

        _txbNewPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
    }

    //新密码是否合理
    private bool IsTxbNewPasswordRight()
    {
        // Same rules as IsTxbOldPasswordRight, applied to the new-password field. Old and new are
        // not compared, so an unchanged password passes.
        string _post_password = _txbNewPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password))
        {
            print("密码不能为空");
            _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码不能为空";
            return false;
        }
        else
        {
            print("中文：" + System.Text.RegularExpressions.Regex.IsMatch("z", @"[\u4e00-\u9fa5]+"));

            if (System.Text.RegularExpressions.Regex.IsMatch(_post_password, @"[\u4e00-\u9fa5]+"))
            {
                print("不能含中文");
                _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "不能含中文";
                return false;
            }
            else if (Encoding.Default.GetBytes(_post_password).Length < 6 || _post_password.Length > 20)
            {
                print("密码长度不符");
                _txbNewPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
                _lblWarnTips.gameObject.SetActive(true);
                _lblWarnTips.text = "密码长度不符（6-12位字符）";
                return false;
            }
        }

        _txbNewPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
        return true;
    }

    //确认密码框键盘按下执行事件
    public void TxbNewComfirmPasswordOnSubmit()
    {
        // Checks only for an empty confirmation and a mismatch; the new password's own rules are
        // left to the new-password checks. The comparison is ordinal after trimming both values,
        // so "abc123 " matches "abc123".
        string _post_password = _txbNewPwd.value.Trim();
        string _post_password_comfirm = _txbComfirmPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password_comfirm))
        {
            print("注册确认密码不能为空");
            _txbComfirmPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "注册确认密码不能为空";
            return;
        }

        print(_post_password.Equals(_post_password_comfirm));

        //密码 与 密码确认 不符
        if (!_post_password.Equals(_post_password_comfirm))
        {
            print("密码与确认密码不符");
            _txbComfirmPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码与确认密码不符";
            return;
        }

        _txbComfirmPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
    }

    //确认密码是否合理
    private bool IsTxbNewComfirmPasswordRight()
    {
        // Returns true when the trimmed confirmation is non-empty and equals the trimmed new
        // password.
        string _post_password = _txbNewPwd.value.Trim();
        string _post_password_comfirm = _txbComfirmPwd.value.Trim();

        if (string.IsNullOrEmpty(_post_password_comfirm))
        {
            print("注册确认密码不能为空");
            _txbComfirmPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "注册确认密码不能为空";
            return false;
        }

        //密码 与 密码确认 不符
        if (!_post_password.Equals(_post_password_comfirm))
        {
            print("密码与确认密码不符");
            _txbComfirmPwd.GetComponentInChildren<UILabel>().color = _txbWornColor;
            _lblWarnTips.gameObject.SetActive(true);
            _lblWarnTips.text = "密码与确认密码不符";
            return false;
        }

        _txbComfirmPwd.GetComponentInChildren<UILabel>().color = Color.black;
        _lblWarnTips.gameObject.SetActive(false);
        _lblWarnTips.text = "";
        return true;
    }
}
