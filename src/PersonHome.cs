/*
 * Handles the buttons of the personal-home screen: the help, about and contact handlers hide the
 * main NGUI object and show their panel, and the close handlers reverse that. With a connection,
 * help and brand info come from the server and are cached, the HTML and JSON in PlayerPrefs and
 * the images as files under persistentDataPath. Offline, the same caches are read back. The cached
 * file's name is the last path segment of the image URL, on both the write and read side, which
 * ties the two together. The "BrandInfo" key is shared by the about and contact pages. Logout
 * clears the stored login and loads the login scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using MiniJSON;

public class PersonHome : MonoBehaviour
{
    //NGUI
    public UILabel _lblName;                            //名字
    public UILabel _lblLogName;                         //logout提示名字
    public UITexture _userIconObj;                                      //用户头像
    public GameObject _nguiMainObj;                     //主NGUI相机
    public GameObject _uiHelpObj, _brandHelpContentObj;              //帮助
    public GameObject _uiAboutObj, _brandAboutContentObj;           //关于
    public GameObject _uiContactObj;                    //联系
    public UITexture _contactUserIconObj;               //联系页面用户头像
    public UILabel _lblBrandNameObj, _lblEmailObj, _lblQQObj, _lblPhoneObj, _lblWXObj, _lblAddressObj;      //品牌名 邮箱 qq 电话 微信  地址
    public UILabel _lblVersionObj;
    public GameObject _logoutPanelObj, _deleteAccountPanelObj;          //退出登录提示页面 删除账户页面
    public GameObject _userAgreementObj, _userPrivateObj;              //用户服务协议和隐私协议
    /// <summary>
    /// Folder for cached help images, persistentDataPath/BrandHelp/ with a trailing slash;
    /// DownloadBrandHelpImgFromServe writes it and offline help opens read it.
    /// </summary>
    string _localFileUrl;
    /// <summary>
    /// Set once the about page has started loading so later opens reuse the built content;
    /// BrandAboutInit clears it again when no BrandInfo is cached.
    /// </summary>
    private bool _isLoadAboutImg;

    private void Start()
    {
        // PlayerPrefs.GetString returns an empty string for an absent key, so a missing name
        // leaves both labels blank.
        _lblName.text = PlayerPrefs.GetString("UserName").ToString().Trim();
        _lblLogName.text = _lblName.text;
        _localFileUrl = string.Format("{0}/{1}/", Application.persistentDataPath, "BrandHelp");
        _lblVersionObj.text = string.Format("版本{0}", CurrentBundleVersion.version);
    }

    private void Update()
    {

    }

    public void BtnClosePersonHomeOnClicked()
    {
        Application.LoadLevel("Menu");
    }
    /// <summary>
    /// Offline it can only show images that an earlier online open saved. Each img src in the
    /// cached help HTML is cut to its last path segment and looked up in _localFileUrl, and files
    /// not found are skipped after a log line.
    /// </summary>
    public void BtnOpenHelpOnClicked()
    {
        _nguiMainObj.SetActive(false);
        _uiHelpObj.SetActive(true);
        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            string[] imageUrls = GetHtmlImageUrlList(PlayerPrefs.GetString("BrandHelp"));
            foreach (var item in imageUrls)
            {
                var urlParts = item.Split('/');
                print(urlParts[urlParts.Length - 1]);
                if (ISImgAssetExists(string.Format("{0}/{1}", _localFileUrl, urlParts[urlParts.Length - 1])))
                {
                    GameObject brandImageObj = Instantiate(Resources.Load("PersonHome/BrandHelpImg")) as GameObject;
                    brandImageObj.transform.parent = _brandHelpContentObj.transform;
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("{0}/{1}", _localFileUrl, urlParts[urlParts.Length - 1]), brandImageObj));
                }
            }
        }
        else
        {
            StartCoroutine(GetBrandHelp());
        }
    }
    /// <summary>
    /// Fetches the help HTML for GameMain._brandID and caches it under BrandHelp for offline opens.
    /// It then creates one image object per img tag, in HTML order, and starts a separate download
    /// into each.
    /// </summary>
    IEnumerator GetBrandHelp()
    {
        string url = string.Format("{0}/app/help/brand_help.php?brand={1}", UserActivation.GetInstance().ServiceRootURL, GameMain._brandID);
        print(url);
        var www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log("Error during upload: " + www_instance.error);
        }
        else
        {
            // The body is decoded as UTF-8 and parsed by MiniJSON; a response that is not a JSON
            // object leaves resposeInfor null.
            string infoText = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(infoText);
            Dictionary<string, object> resposeInfor = Json.Deserialize(infoText) as Dictionary<string, object>;
            // A body of "0" means the server refused and sends a msg; only "1" goes on, and any
            // other value does nothing.
            if (resposeInfor["body"].ToString().Trim() == "0")//失败
            {
                Debug.Log("获取品牌帮助失败");
                Debug.Log(resposeInfor["msg"].ToString().Trim());
            }
            else if (resposeInfor["body"].ToString().Trim() == "1")//成功
            {
                Debug.Log("获取品牌帮助成功");
                string helpHtml = resposeInfor["help"].ToString().Trim();
                print(helpHtml);
                PlayerPrefs.SetString("BrandHelp", helpHtml);
                string[] imageUrls = GetHtmlImageUrlList(PlayerPrefs.GetString("BrandHelp"));
                foreach (var item in imageUrls)
                {
                    GameObject brandImageObj = Instantiate(Resources.Load("PersonHome/BrandHelpImg")) as GameObject;
                    brandImageObj.transform.parent = _brandHelpContentObj.transform;
                    var urlParts= item.Split('/');
                    // The save name is the text after the last '/', e.g. "img/help/p1.png" gives
                    // "p1.png", matching what the offline branch looks for; two URLs ending in the
                    // same name share one file.
                    StartCoroutine(DownloadBrandHelpImgFromServe(item,urlParts[urlParts.Length - 1], brandImageObj));
                }
            }
        }
    }
    /// <summary>
    /// Takes a full file path; logs and returns false when the file is absent so the caller skips
    /// that image.
    /// </summary>
    bool ISImgAssetExists(string localFileUrl)
    {
        FileInfo fileInfo = new FileInfo(localFileUrl);
        if (!fileInfo.Exists)
        {
            Debug.Log(localFileUrl + "图片未下载");
            return false;
        }
        return true;
    }

    public void BtnCloseHelpOnClicked()
    {
        _nguiMainObj.SetActive(true);
        _uiHelpObj.SetActive(false);

        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and indexing by i reaches every child. Clearing here keeps the next open from stacking a
        // second set of images.
        for (int i = 0; i <= _brandHelpContentObj.transform.childCount - 1; i++)
        {
            Destroy(_brandHelpContentObj.transform.GetChild(i).gameObject);
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// The about content loads only on the first open per page instance (offline with nothing
    /// cached, on the next open); later opens show whatever was built then.
    /// </summary>
    public void BtnOpenAboutOnClicked()
    {
        _nguiMainObj.SetActive(false);
        _uiAboutObj.SetActive(true);
        if (!_isLoadAboutImg)
        {
            // Set before loading starts, so opening again while the request is still running does
            // not start a second load.
            _isLoadAboutImg = true;
            if (!GameMain.CheckInternet())
            {
                print("未链接网络，提示链接网络");
                BrandAboutInit();
            }
            else
            {
                StartCoroutine(GetBrandAbout());
            }
        }
    }
    public void BtnCloseAboutOnClicked()
    {
        _nguiMainObj.SetActive(true);
        _uiAboutObj.SetActive(false);
    }
    /// <summary>
    /// Sends the same brand_info request as BrandInfo and, on success, caches the whole response
    /// text under BrandInfo. BrandAboutInit then parses that text again, and the offline contact
    /// page reads it too.
    /// </summary>
    IEnumerator GetBrandAbout()
    {
        string url = string.Format("{0}/app/brand/brand_info.php?companyid={1}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"));
        Debug.Log(url);
        var www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        string infoText = "";
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            infoText = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(infoText);
            Dictionary<string, object> resposeInfor = Json.Deserialize(infoText) as Dictionary<string, object>;
            if (resposeInfor["body"].ToString().Trim() == "0")//失败
            {
                Debug.Log("获取品牌失败");
                Debug.Log(resposeInfor["msg"].ToString().Trim());
            }
            else if (resposeInfor["body"].ToString().Trim() == "1")//成功
            {
                Debug.Log("获取品牌成功");
                PlayerPrefs.SetString("BrandInfo", infoText);
                BrandAboutInit();
            }
        }
    }

    /// <summary>
    /// Builds the about image from the cached "BrandInfo" JSON; with nothing cached it builds nothing
    /// and the next open loads again. Throws if the "about" key is absent.
    /// </summary>
    void BrandAboutInit()
    {
        Dictionary<string, object> resposeInfor = Json.Deserialize(PlayerPrefs.GetString("BrandInfo")) as Dictionary<string, object>;
        if (resposeInfor == null)
        {
            _isLoadAboutImg = false;
            return;
        }
        print("eeeeeeeeeeeeeeee");
        print(resposeInfor["about"].ToString().Trim());
        if (!string.IsNullOrEmpty(resposeInfor["about"].ToString().Trim()))
        {
            // Removes any earlier about image so only the new one is shown.
            for (int i = 0; i < _brandAboutContentObj.transform.childCount; i++)
            {
                Destroy(_brandAboutContentObj.transform.GetChild(i).gameObject);
            }
            _brandAboutContentObj.SetActive(true);
            var urlParts = resposeInfor["about"].ToString().Trim().Split('/');
            GameObject brandImageObj = Instantiate(Resources.Load("PersonHome/BrandAboutImg")) as GameObject;
            brandImageObj.transform.parent = _brandAboutContentObj.transform;
            // Assigning transform.parent keeps the world scale, which alters localScale under a
            // scaled parent; resetting it to one makes the image take the parent's scale.
            brandImageObj.GetComponent<RectTransform>().localScale = Vector3.one;
            brandImageObj.GetComponent<BrandAboutImg>()._imgUrl = resposeInfor["about"].ToString().Trim();
            // Cached per user under persistentDataPath/BrandAboutImg/<UserId>/, ending in a slash
            // because BrandAboutImg appends the file name directly.
            brandImageObj.GetComponent<BrandAboutImg>()._localFileUrl =string.Format("{0}/BrandAboutImg/{1}/", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
            // All three fields are read in BrandAboutImg.Start, which runs after this method
            // returns, so they are in place when it picks between downloading and loading the
            // saved file.
            brandImageObj.GetComponent<BrandAboutImg>()._imgFileName=urlParts[urlParts.Length - 1];
           
        }
        else
        {
            // An empty about value still shows the container, holding whatever children it already
            // had.
            _brandAboutContentObj.SetActive(true);
        }
    }

    /// <summary>
    /// Offline, fills the contact labels from cached "BrandInfo"; empty fields, or nothing cached,
    /// leave the label's previous text unchanged.
    /// </summary>
    public void BtnOpenContactOnClicked()
    {
        _nguiMainObj.SetActive(false);
        _uiContactObj.SetActive(true);
        // Reuses the avatar texture already shown on the home page instead of loading it again.
        _contactUserIconObj.mainTexture = _userIconObj.mainTexture;
        if (!GameMain.CheckInternet())
        {
            // Offline the labels come from whichever request last cached BrandInfo, either
            // GetBrandAbout or BrandInfo.
            Dictionary<string, object> resposeInfor = Json.Deserialize(PlayerPrefs.GetString("BrandInfo")) as Dictionary<string, object>;
            if (resposeInfor == null) return;   // nothing cached yet: the labels keep their text
            if (!string.IsNullOrEmpty(resposeInfor["email"].ToString().Trim()))
            {
                _lblEmailObj.text = resposeInfor["email"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(resposeInfor["qq"].ToString().Trim()))
            {
                _lblQQObj.text = resposeInfor["qq"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(resposeInfor["phone"].ToString().Trim()))
            {
                _lblPhoneObj.text = resposeInfor["phone"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(resposeInfor["wechat"].ToString().Trim()))
            {
                _lblWXObj.text = resposeInfor["wechat"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(resposeInfor["address"].ToString().Trim()))
            {
                _lblAddressObj.text = resposeInfor["address"].ToString().Trim();
            }
          
            // These labels are shown whether or not a value was written, so an empty field
            // displays the label's previous text.
            _lblPhoneObj.gameObject.SetActive(true);
            _lblWXObj.gameObject.SetActive(true);
            _lblAddressObj.gameObject.SetActive(true);
        }
        else
        {
            StartCoroutine(BrandInfo());
        }
    }
    /// <summary>
    /// Online counterpart of the offline contact branch, with the same fields and the same
    /// empty-value rule. It also refreshes the BrandInfo cache that the about page reads.
    /// </summary>
    IEnumerator BrandInfo()
    {
        string url = string.Format("{0}/app/brand/brand_info.php?companyid={1}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"));
        Debug.Log(url);
        var www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        string infoText = "";
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            infoText = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(infoText);
            Dictionary<string, object> resposeInfor = Json.Deserialize(infoText) as Dictionary<string, object>;
            if (resposeInfor["body"].ToString().Trim() == "0")//失败
            {
                Debug.Log("获取品牌失败");
                Debug.Log(resposeInfor["msg"].ToString().Trim());
            }
            else if (resposeInfor["body"].ToString().Trim() == "1")//成功
            {
                Debug.Log("获取品牌成功");
                PlayerPrefs.SetString("BrandInfo", infoText);
                if (!string.IsNullOrEmpty(resposeInfor["email"].ToString().Trim()))
                {
                    _lblEmailObj.text = resposeInfor["email"].ToString().Trim();
                }

                if (!string.IsNullOrEmpty(resposeInfor["qq"].ToString().Trim()))
                {
                    _lblQQObj.text = resposeInfor["qq"].ToString().Trim();
                }

                if (!string.IsNullOrEmpty(resposeInfor["phone"].ToString().Trim()))
                {
                    _lblPhoneObj.text = resposeInfor["phone"].ToString().Trim();
                }

                if (!string.IsNullOrEmpty(resposeInfor["wechat"].ToString().Trim()))
                {
                    _lblWXObj.text = resposeInfor["wechat"].ToString().Trim();
                }

                if (!string.IsNullOrEmpty(resposeInfor["address"].ToString().Trim()))
                {
                    _lblAddressObj.text = resposeInfor["address"].ToString().Trim();
                }
                _lblPhoneObj.gameObject.SetActive(true);
                _lblWXObj.gameObject.SetActive(true);
                _lblAddressObj.gameObject.SetActive(true);
            }
            else//其他
            {
                Debug.Log("报错");
            }
        }
    }
    public void BtnCloseContactOnClicked()
    {
        _nguiMainObj.SetActive(true);
        _uiContactObj.SetActive(false);
    }

    /// <summary>
    /// Writes the downloaded bytes to _localFileUrl under fileName before display, producing the
    /// file the offline help branch later reads.
    /// </summary>
    IEnumerator DownloadBrandHelpImgFromServe(string url, string fileName, GameObject o)
    {
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone == true)
                {
                    byte[] b = www.bytes;
                    CreateModelFile(_localFileUrl, fileName, b, b.Length);

                    o.GetComponent<RawImage>().texture = www.texture;
                    // Help images are 2048 wide against 1898 for the about image; height follows
                    // by integer math, e.g. 1024x300 gives 300*2048/1024 = 600.
                    o.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, www.texture.height * 2048 / www.texture.width);
                    //将图片的字节流解析出来储存在Texture2D中
                    www.LoadImageIntoTexture(o.GetComponent<RawImage>().texture as Texture2D);
                    DestroyImmediate(www.texture);
                    //释放WWW
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }

    /// <summary>
    /// url is a local file path. File.ReadAllBytes reads it in one call before the try block, which
    /// is why callers check ISImgAssetExists first.
    /// </summary>
    IEnumerator DownloadImgAssetFromDevice(string url, GameObject o)
    {
        byte[] binaryImageData = File.ReadAllBytes(url);
        // Yielding a plain object makes Unity resume the coroutine on the next frame, so the
        // texture is built one frame later.
        yield return binaryImageData;
        print("tttttttttttttttt");
        try
        {
            print("aaaaaaa");
            // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image,
            // and the height calculation uses those dimensions.
            Texture2D texture = new Texture2D(2,2,TextureFormat.BGRA32,false);
            texture.LoadImage(binaryImageData);
            texture.Apply(); 
            o.GetComponent<RawImage>().texture = texture;
            // The division is integer, so a fractional height is truncated, not
            // rounded.
            o.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, texture.height * 2048 / texture.width);
            Resources.UnloadUnusedAssets();
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }
    #region 退出登录
    public void BtnOpenLogoutPanelOnClicked()
    {
        _logoutPanelObj.SetActive(true);
    }
    public void BtnCloseLogoutPanelOnClicked()
    {
        _logoutPanelObj.SetActive(false);
    }
    /// <summary>
    /// Offline it only clears the stored login. Online it tells the server first, but
    /// LogoutRequestServer clears the same keys and loads the login scene whatever the server
    /// answers.
    /// </summary>
    public void BtnUnLoginOnClicked()
    {
        if (!GameMain.CheckInternet())
        {
            PlayerPrefs.SetString("UserId", "");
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
    
    //退出登录请求服务器
    IEnumerator LogoutRequestServer()
    {
        string url = string.Format("{0}/app/member/logout.php?username={1}&userid={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("Mobile"), PlayerPrefs.GetString("UserId"));
        Debug.Log(url);
        var www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string infoText = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            Dictionary<string, object> resposeInfor = Json.Deserialize(infoText) as Dictionary<string, object>;
            if (resposeInfor["body"].ToString().Trim() == "0")//失败
            {
                Debug.Log("退出请求服务器失败");
                Debug.Log(resposeInfor["msg"].ToString().Trim());
            }
            else if (resposeInfor["body"].ToString().Trim() == "1")//成功
            {
                Debug.Log("退出请求服务器成功");
            }
            else//其他
            {
                Debug.Log("报错");
            }
        }
        // Reached after a network error and after a body of "0", "1" or anything else, so the
        // local login is cleared in each of those cases.
        PlayerPrefs.SetString("UserId", "");
        PlayerPrefs.SetString("NickName", "");
        PlayerPrefs.SetString("Mobile", "");
        PlayerPrefs.SetString("UserPwd", "");
        Application.LoadLevel("LoginAndRegister");
    }
    #endregion

    #region 写入本地
    /// <summary>
    /// Creates the folder on first use, then writes the first length bytes of info, replacing any
    /// file of that name.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息 
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }
    #endregion

    #region 删除账户
    public void BtnOpenDeleteAccountPanelOnclicked()
    {
        _deleteAccountPanelObj.SetActive(true);
    }
    public void BtnCloseDeleteAccountPanelOnclicked()
    {
        _deleteAccountPanelObj.SetActive(false);
    }
    #endregion

    #region 关于用户协议和隐私
    public void BtnOpenUserAgreementOnclicked()
    {
       // Disables the first UICamera among this object's children, so NGUI stops handling input
       // through it while the agreement panel is shown; the matching close handler enables it
       // again.
       gameObject.GetComponentInChildren<UICamera>().enabled = false;
        _userAgreementObj.SetActive(true);
    }
    public void BtnCloseUserAgreementOnclicked()
    {
        gameObject.GetComponentInChildren<UICamera>().enabled = true;
        _userAgreementObj.SetActive(false);
    }
    public void BtnOpenUserPrivateOnclicked()
    {
        gameObject.GetComponentInChildren<UICamera>().enabled = false;
        _userPrivateObj.SetActive(true);
    }
    public void BtnCloseUserPrivateOnclicked()
    {
        gameObject.GetComponentInChildren<UICamera>().enabled = true;
        _userPrivateObj.SetActive(false);
    }
    #endregion
    /// <summary>
    /// Returns the src of each img tag in document order, matched case-insensitively. The value may
    /// be double-quoted, single-quoted or bare, and it stops at whitespace, a quote or an angle
    /// bracket. For &lt;IMG alt=x SRC='a/b.png'&gt; it returns "a/b.png", and text without img tags
    /// gives an empty array.
    /// </summary>
    public static String[] GetHtmlImageUrlList(String sHtmlText)
    {

        String pattern = "<img\\b[^<>]*?\\bsrc[\\s\\t\\r\\n]*=[\\s\\t\\r\\n]*[\"']?[\\s\\t\\r\\n]*(?<imgUrl>[^\\s\\t\\r\\n\"'<>]*)[^<>]*?/?[\\s\\t\\r\\n]*>";
        // Match the regular expression pattern against a text string. 
        System.Text.RegularExpressions.MatchCollection matches = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Matches(sHtmlText);
        int i = 0;
        String[] sUrlList = new String[matches.Count];

        // Get the matches
        foreach (System.Text.RegularExpressions.Match match in matches)
        {
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        }
        return sUrlList;
    }

}
