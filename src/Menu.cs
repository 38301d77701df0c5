/*
 * Drives a menu scene that lists the signed-in user's projects, keeps them cached on disk and in
 * PlayerPrefs, and switches between panels. Start restores the last page from static fields,
 * releases loaded asset bundles and, when online, logs in again. Init then either rebuilds the
 * list from the PlayerPrefs JSON cache (offline) or uploads projects edited offline before
 * GetProjectListFromServe fetches the list. Fetched rows are cached, and missing XML and PNG files
 * are downloaded into the user's MyProject folder. The rows are then filtered by style or brand
 * and paged into grid items, while style, order and floor choices feed the server query and four
 * counters track when pending uploads have finished.
 */
using System;              //system
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using MiniJSON;
using System.Text.RegularExpressions;


/// <summary>
/// Reads sibling components (SystemProjectPanel, CompanyInfo, ProjectClassManage,
/// ModelHouseProjectPanel) from its own GameObject with GetComponent, so those components have to
/// sit on the same object; a missing one makes the member access after GetComponent throw a
/// NullReferenceException.
/// </summary>
public class Menu : MonoBehaviour
{
    /// <summary>
    /// Static, so the value outlives a reload of the scene; Start reads it to reopen the panel that
    /// was showing before, and BtnOpenMainMenuOnClicked sets it to MenuMain.
    /// </summary>
    public static MenuPgae _currentMenuPage = MenuPgae.CompanyInfo;
    public static int _currentMenuPageIndex = 1;
    /// <summary>
    /// Static filter for the main list. The id is matched as a child name in _menuMainClassGridObj,
    /// and when _onwerMainMenuProject is set it is used as a brand id instead. The name decides
    /// whether menuMainProjectStyleInit filters at all: the literal 全部 keeps every row.
    /// </summary>
    public static string _mainMenuProjectStyleId = "0";
    public static string _mainMenuProjectStyleName = "全部";
    /// <summary>
    /// Id of the child under SystemProjectPanel's class grid whose toggle Start and LoginFromPython
    /// switch on; the name is kept alongside it.
    /// </summary>
    public static string _systemProjectStyleId = "0";
    public static string _systemProjectStyleName = "全部";
    public static bool _onwerSystemProjectProject = false;
    /// <summary>
    /// When true the main list is filtered by brand id (set by BtnOwnerMenuProjectOnClicked), when
    /// false by style (set by the two style handlers); GetProjectListFromServe picks the
    /// menuMainProjectStyleInit overload from it.
    /// </summary>
    public static bool _onwerMainMenuProject = false;
    /// <summary>
    /// One-based page number of the main or search list. Filter changes and searches reset it to 1,
    /// and HouseListLoad uses it to reopen the same page after a refresh.
    /// </summary>
    public static int _currentPage = 1;
    
    public UIToggle _btnMenuObj;                                    //首页按钮
    public UIToggle _btnSystemProjectObj;                           //系统案例按钮
    public GameObject _mainMenuObj;                                 //主菜单目录对象
    public GameObject _systemProjectPanelObj;
    public GameObject _modelHouseProjectPanelObj;
    public GameObject _companyInfoPanleObj;
    public GameObject _productPanleObj;
    public GameObject _samplePanleObj;
    public GameObject _unInternetTipsObj;
    public GameObject _searchMyProjectUIObj;                        //搜索面板
    public GameObject _menuMainClassGridObj;
    public MenuMainProjectList _menuMainProjectListObj;
    public GameObject _menuMainProjectGridObj;
    public GameObject _searchMenuMainProjectGridObj;
    public SearchMenuMainProjectList _searchMenuMainProjectListObj;

    public GameObject _loginTipObj;                                 //授权失效提示面板
    public UILabel _loginTipMsgObj;

    /// <summary>
    /// Offline upload bookkeeping: the two Count fields hold uploads started, the two UploadCount
    /// fields uploads finished or abandoned. Init does nothing online while the sums differ, and
    /// the upload coroutines fetch the list once they meet. Example: 2 new and 1 update queued give
    /// 3 started; after three completions both sums are 3.
    /// </summary>
    private int _offlineNewProjectCount = 0;
    private int _offlineNewPorjectUploadCount = 0;
    private int _offlineUpdateProjectCount = 0;
    private int _offlineUpdatePorjectUploadCount = 0;

    /// <summary>
    /// Unfiltered project rows from the last server fetch or the PlayerPrefs cache. Both filter
    /// methods start from this list, so choosing a second style does not narrow the rows left by
    /// the first.
    /// </summary>
    private List<object> _scrollViewControlData;
    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// Rows currently shown in the main list; HouseListLoad narrows it to rows with a non-empty
    /// new_androidmodel and hands it to _menuMainProjectListObj.
    /// </summary>
    public List<object> _productData;
    /// <summary>
    /// Local position and clip offset of the grid's scroll panel, captured in Start. Restoring both
    /// scrolls a rebuilt list back to its start; the main and search grids share these values.
    /// </summary>
    private Vector3 _menuMainProjectGridParentStartLocalPos;
    private Vector2 _menuMainProjectGridParentClippingOffset;

    public GameObject _loadingTipObj;
    public GameObject _uploadingTipObj;
    public GameObject _unInternetObj;
    public GameObject _resultTipObj;
    public GameObject _shareProjectComfirmTipObj;
    public GameObject _logoutPanelObj;
    public UILabel _lblLogNameObj;
    public GameObject _oftimePanelObj;
    public UILabel _lblOftimeObj;
    public GameObject _btnOwnProjectObj;
    public GameObject _btnOwnMenuProjectObj;
    public ModelHouseThumb _modelHouseThumbObj;

    public GameObject _btnOpenStylePanelObj;
    public GameObject _btnOpenOrderPanelObj;

    public GameObject _btnOpenFloorPanelObj;
    public GameObject _styleListPanelObj;
    public GameObject _styleListGridObj;
    public GameObject _orderListPanelObj;
    public GameObject _floorListPanelObj;
    public GameObject _floorListGridObj;

    /// <summary>
    /// Id of the project the share confirmation is about; set by BtnShareProjectOnClicked and read
    /// when ShareProject builds its URL, so the dialog has to be opened before confirming.
    /// </summary>
    public string _shareProjectId = "";

    /// <summary>
    /// Set once the style or floor buttons are built, so opening the panel again does not add a
    /// second set of buttons.
    /// </summary>
    private bool _isStyleListInit = false;
    private bool _isFloorListInit = false;

    /// <summary>
    /// Rows matched by the last search; cleared at the start of each SearchMyProjectOnSubmited
    /// call.
    /// </summary>
    private List<object> _searchScrollViewControlData = new List<object>();

    /// <summary>
    /// Sent as styleid, orderid and floorid in the project-list query; "0" is the value before any
    /// choice is made.
    /// </summary>
    private string _styleId = "0";
    private string _orderId = "0";
    private string _floorId = "0";
    /// <summary>
    /// Captures the scroll start, restores brand buttons and toggles from cache when offline or
    /// logs in again when online, releases all cached asset bundles, then shows the company info
    /// panel before switching to the page held in _currentMenuPage. UpdateInit runs last, so the
    /// project list is loaded after the panel state is set.
    /// </summary>
    void Start()                                            //页面初始化
    {
        // Resets GameMain's outdoor model id each time this scene starts.
        GameMain.GetInstance().OutDoorModelId = "40";
        print(PlayerPrefs.GetString("UserId"));
        _lblLogNameObj.text = (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserName"))) ? PlayerPrefs.GetString("UserName") : "" ;
        // Has to run before any list is rebuilt: InitBtnProjectObj, HouseListLoad and the search
        // code reset the scroll panel to these two values.
        _menuMainProjectGridParentStartLocalPos = _menuMainProjectGridObj.transform.parent.localPosition;
        _menuMainProjectGridParentClippingOffset = _menuMainProjectGridObj.transform.parent.GetComponent<UIPanel>().clipOffset;
        // Offline there is no login request, so the brand buttons are rebuilt from the BrandId and
        // BrandName saved by the last successful login.
        if (!GameMain.CheckInternet())//没有网络的情况
        {
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("BrandId")))
            {
                // A brand whose name contains either of the two listed substrings loses both
                // own-brand buttons; any other brand gets them, named after the brand id so
                // BtnOwnerMenuProjectOnClicked can read the id back from the clicked object's
                // name.
                if (!PlayerPrefs.GetString("BrandName").Contains("美墅") && !PlayerPrefs.GetString("BrandName").Contains("美阁"))
                {
                    _btnOwnProjectObj.SetActive(true);
                    _btnOwnProjectObj.name = PlayerPrefs.GetString("BrandId");
                    _btnOwnProjectObj.GetComponentInChildren<UILabel>().text = PlayerPrefs.GetString("BrandName");
                    _btnOwnMenuProjectObj.SetActive(true);
                    _btnOwnMenuProjectObj.name = PlayerPrefs.GetString("BrandId");
                    _btnOwnMenuProjectObj.GetComponentInChildren<UILabel>().text = PlayerPrefs.GetString("BrandName");
                }
                else
                {
                    // DestroyImmediate removes both objects at once rather than at the end of the
                    // frame, before the grid repositioning below runs.
                    DestroyImmediate(_btnOwnProjectObj);
                    DestroyImmediate(_btnOwnMenuProjectObj);
                }
            }
            // Repositions the system-project class grid, then switches on the toggle whose child
            // name equals the stored style id; the Find result is tested first because the id may
            // name no child.
            this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.GetComponent<UIGrid>().repositionNow = true;
            this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.GetComponent<UIGrid>().Reposition();
            if (this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.transform.Find(_systemProjectStyleId))
            {
                this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.transform.Find(_systemProjectStyleId).GetComponent<UIToggle>().value = true;
            }
            _menuMainClassGridObj.GetComponent<UIGrid>().repositionNow = true;
            _menuMainClassGridObj.GetComponent<UIGrid>().Reposition();

            // Selects the main-menu class toggle whose child name equals _mainMenuProjectStyleId.
            _menuMainClassGridObj.transform.Find(_mainMenuProjectStyleId).GetComponent<UIToggle>().value = true;
        }
        else if(!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            // Online with a stored user id, the saved name and password are sent again; brand
            // buttons and toggles are then set in the success branch of LoginFromPython instead of
            // here.
            StartCoroutine(LoginFromPython(PlayerPrefs.GetString("UserName"), PlayerPrefs.GetString("UserPwd")));
        }

        // Keys are copied into a list first so the loop below does not enumerate the dictionary's
        // live key collection while its values are overwritten with null.
        List<string> ls = new List<string>();
        foreach (string IndexName in GameMain.GetInstance().LoadedAssetbundle.Keys)
        {
            ls.Add(IndexName);
        }
        foreach (string IndexName in ls)  //要被删除的字段
        {
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(IndexName))
            {
                if (GameMain.GetInstance().LoadedAssetbundle[IndexName] != null)
                {
                    // Unload(false) frees the bundle's own data but leaves assets already loaded
                    // from it; Clear and UnloadUnusedAssets below then drop the entries and any
                    // asset no longer referenced.
                    GameMain.GetInstance().LoadedAssetbundle[IndexName].Unload(false);
                    GameMain.GetInstance().LoadedAssetbundle[IndexName] = null;
                }
            }
        }
        GameMain.GetInstance().LoadedAssetbundle.Clear();
        Resources.UnloadUnusedAssets();

        // The company info panel is opened first for every page; for MenuMain and SystemProject
        // the switch then replaces it, and the default case opens it again.
        this.gameObject.GetComponent<CompanyInfo>().BtnCompanyInfoOnClicked();
        //页面刷新前的展示页面——特别是搜索和分页的情况
        switch (_currentMenuPage)
        {
            case MenuPgae.MenuMain:
                _btnMenuObj.value = true;
                BtnOpenMainMenuOnClicked();
                break;
            case MenuPgae.SystemProject:
                // A search keyword kept in SystemProjectPanel's static _kw is put back into the
                // input and the search view shown before that panel's own click handler runs.
                if (!string.IsNullOrEmpty(SystemProjectPanel._kw))
                {
                    this.gameObject.GetComponent<SystemProjectPanel>()._inputSearchSystemProjectObj.value = SystemProjectPanel._kw;
                    this.gameObject.GetComponent<SystemProjectPanel>()._classUIObj.SetActive(false);
                    this.gameObject.GetComponent<SystemProjectPanel>()._searchPanelObj.SetActive(true);
                }
                _btnSystemProjectObj.value = true;
                this.gameObject.GetComponent<SystemProjectPanel>().BtnSystemProjectPanelOnClicked();
                break;
            default:
                this.gameObject.GetComponent<CompanyInfo>().BtnCompanyInfoOnClicked();
                break;
        }
        UpdateInit();
    }
    /// <summary>
    /// Posts the credentials to the login endpoint and parses the JSON reply. body "0" clears the
    /// stored identity and shows the tip whose close button returns to LoginAndRegister. body "1"
    /// stores the profile fields, may warn about expiry, then sets brand buttons and class toggles
    /// the way Start does offline. A transport error is only logged, leaving stored values as they
    /// were.
    /// </summary>
    private IEnumerator LoginFromPython(string loginPhoneNum, string loginPwd)
    {
        string getUserInfo = string.Format("{0}/app/member/login.php?username={1}&version={2}&os={3}&devicenum={4}&user_type={5}",
        UserActivation.GetInstance().ServiceRootURL, UnityWebRequest.EscapeURL(loginPhoneNum.Trim()), CurrentBundleVersion.version, SystemInfo.operatingSystem, SystemInfo.deviceUniqueIdentifier, GameMain._userType);

        // The password goes in the body of a POST, not in the query, which servers and proxies log.
        WWWForm form = new WWWForm();
        form.AddField("password", loginPwd.Trim());
        UnityWebRequest www = UnityWebRequest.Post(getUserInfo, form);
        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The reply is decoded as UTF-8 and has to be a JSON object with a body field; a body
            // other than "0" or "1" only logs.
            string getUserInfo_response = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(getUserInfo_response);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(getUserInfo_response) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("登陆失败");
                Debug.Log(response["msg"].ToString().Trim());
                _loginTipObj.SetActive(true);
                _loginTipMsgObj.text = response["msg"].ToString().Trim();
                _companyInfoPanleObj.SetActive(false);
                // With UserId empty, the next Start does not try to log in again with these
                // credentials.
                PlayerPrefs.SetString("UserId", "");
                PlayerPrefs.SetString("NickName", "");
                PlayerPrefs.SetString("Mobile", "");
                PlayerPrefs.SetString("UserPwd", "");
                PlayerPrefs.SetString("CompanyInfo", "");
            }
            else if (body == "1")
            {
                Debug.Log("登陆成功");
                PlayerPrefs.SetString("UserId", response["userid"].ToString().Trim());
                PlayerPrefs.SetString("UserName", response["username"].ToString().Trim());
                PlayerPrefs.SetString("NickName", response["nickname"].ToString().Trim());
                PlayerPrefs.SetString("Mobile", response["mobile"].ToString().Trim());
                // The untrimmed password is stored while the request sent the trimmed one; the
                // next Start trims it again before posting.
                PlayerPrefs.SetString("UserPwd", loginPwd);
                PlayerPrefs.SetString("CompanyInfo", response["content"].ToString().Trim());
                PlayerPrefs.SetString("CompanyLogo", response["logo"].ToString().Trim());
                PlayerPrefs.SetString("LoadLogo", response["loadLogo"].ToString().Trim());
                PlayerPrefs.SetString("ShowStage", response["show_stage"].ToString().Trim());
                PlayerPrefs.SetString("PosterBottom", response["poster_bottom"].ToString().Trim());

                PlayerPrefs.SetString("BrandId", response["brandid"].ToString().Trim());
                PlayerPrefs.SetString("BrandName", response["brand_name"].ToString().Trim());
                print(DateTime.Compare(GetDateTime(response["oftime"].ToString().Trim()), DateTime.Now));
                // oftime is a Unix time in seconds. The panel shows when expiry is under 15 whole
                // days away (a past date gives a negative count and also qualifies) and the value
                // differs from the one last saved under Offtime, so each new expiry value warns
                // once. Example: 20 days left gives no panel; 3 days left with a new value shows
                // it.
                if ((GetDateTime(response["oftime"].ToString().Trim()) - DateTime.Now).Days < 15 && PlayerPrefs.GetString("Offtime") != response["oftime"].ToString().Trim())
                {
                   
                    PlayerPrefs.SetString("Offtime", response["oftime"].ToString().Trim());
                    _oftimePanelObj.SetActive(true);
                    _lblOftimeObj.text = string.Format("有效期：{0}", GetDateTime(response["oftime"].ToString().Trim()).ToString("yyyy-MM-dd"));
                }
                // Same brand handling as the offline path in Start, now using the BrandId and
                // BrandName just stored.
                if (!string.IsNullOrEmpty(PlayerPrefs.GetString("BrandId")))
                {
                    if (!PlayerPrefs.GetString("BrandName").Contains("美墅") && !PlayerPrefs.GetString("BrandName").Contains("美阁"))
                    {
                        _btnOwnProjectObj.SetActive(true);
                        _btnOwnProjectObj.name = PlayerPrefs.GetString("BrandId");
                        _btnOwnProjectObj.GetComponentInChildren<UILabel>().text = PlayerPrefs.GetString("BrandName");
                        _btnOwnMenuProjectObj.SetActive(true);
                        _btnOwnMenuProjectObj.name = PlayerPrefs.GetString("BrandId");
                        _btnOwnMenuProjectObj.GetComponentInChildren<UILabel>().text = PlayerPrefs.GetString("BrandName");
                    }
                    else
                    {
                        DestroyImmediate(_btnOwnProjectObj);
                        DestroyImmediate(_btnOwnMenuProjectObj);
                    }
                }

                this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.GetComponent<UIGrid>().repositionNow = true;
                this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.GetComponent<UIGrid>().Reposition();
                if (this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.transform.Find(_systemProjectStyleId))
                {
                    this.gameObject.GetComponent<SystemProjectPanel>()._classUIGridObj.transform.Find(_systemProjectStyleId).GetComponent<UIToggle>().value = true;
                }
                _menuMainClassGridObj.GetComponent<UIGrid>().repositionNow = true;
                _menuMainClassGridObj.GetComponent<UIGrid>().Reposition();

                _menuMainClassGridObj.transform.Find(_mainMenuProjectStyleId).GetComponent<UIToggle>().value = true;

                
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    /// <summary>
    /// Turns a Unix time in seconds into a local DateTime. Appending seven zeros multiplies by
    /// 10,000,000, the number of 100-nanosecond ticks in a second, and that span is added to 1
    /// January 1970 converted to local time. Example: "86400" becomes 864,000,000,000 ticks, one
    /// day, giving 2 January 1970. A string that is not digits makes long.Parse throw.
    /// </summary>
    private DateTime GetDateTime(string timeStamp)
    {
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        long lTime = long.Parse(timeStamp + "0000000");
        TimeSpan toNow = new TimeSpan(lTime);
        dtStart.Add(toNow);
        return dtStart.Add(toNow);
    }
    /// <summary>
    /// 关闭登陆提示窗口
    /// </summary>
    public void BtnCloseLoginTipOnClicked()
    {
        // Hides the expired-login tip and leaves for the LoginAndRegister scene.
        _loginTipObj.SetActive(false);
        Application.LoadLevel("LoginAndRegister");
    }
    /// <summary>
    /// Builds the project list. Offline it reads the cached JSON for the current user and pages it
    /// through HouseListLoad. Online it first uploads projects marked OfflineNewProject or
    /// OfflineUpdateProject whose XML file exists; only when none are pending does it fetch the
    /// list directly, otherwise the last upload coroutine does. The outdoor list is requested on
    /// each online call that gets past the pending-upload check.
    /// </summary>
    public void Init()
    {
        print("kkkkkkkkkkkkkkkkk");
        if (!GameMain.CheckInternet())//没有网络的情况
        {
            print("未链接网络，提示链接网络");
            string mydata = PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")));
            print(mydata);
            // The as-cast yields null for a missing or non-array cache, and ?? turns that into an
            // empty list so HouseListLoad still runs.
            List<object> mylist = MiniJSON.Json.Deserialize(mydata) as List<object> ?? new List<object>();
            print(mylist.Count);
            _scrollViewControlData = mylist;

            HouseListLoad(mylist);
        }
        else
        {
            if (_offlineNewProjectCount + _offlineUpdateProjectCount != _offlineNewPorjectUploadCount + _offlineUpdatePorjectUploadCount) return;   // offline projects are still being uploaded
            // Reset before counting so each pass starts at zero; the check above means no upload
            // from an earlier pass is still unfinished.
            _offlineNewProjectCount = _offlineNewPorjectUploadCount = _offlineUpdateProjectCount = _offlineUpdatePorjectUploadCount = 0;
            print(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId"))));
            print(_offlineNewProjectCount + "," + _offlineUpdateProjectCount);
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")))))//有网络
            {
                
                // This first pass only counts pending uploads; the totals have to be complete
                // before any upload starts, because each finishing coroutine compares them to
                // decide whether to fetch the list.
                List<object> mylist = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
                foreach (object project in mylist)
                {
                    Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
                    print(projectInfo["itemid"].ToString().Trim());
                    // A row without a state key, or whose XML file is missing, is neither counted
                    // nor uploaded.
                    if (projectInfo.ContainsKey("state")) 
                    {
                        if (ISXMLAssetExists(projectInfo["itemid"].ToString().Trim()))
                        {
                            if (projectInfo["state"].ToString().Trim() == "OfflineNewProject")
                            {
                                _offlineNewProjectCount++;
                            }
                            else if (projectInfo["state"].ToString().Trim() == "OfflineUpdateProject")
                            {
                                _offlineUpdateProjectCount++;
                            }
                        }
                    }
                }
                if (_offlineNewProjectCount != 0 || _offlineUpdateProjectCount != 0)
                {
                    _uploadingTipObj.SetActive(true);
                    foreach (object project in mylist)
                    {
                        Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
                        print(projectInfo["itemid"].ToString().Trim());
                        if (projectInfo.ContainsKey("state") && ISXMLAssetExists(projectInfo["itemid"].ToString().Trim()))
                        {
                            if (projectInfo["state"].ToString().Trim() == "OfflineNewProject")
                            {
                                try
                                {
                                    XmlDocument projectXml = new XmlDocument();
                                    print(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), projectInfo["itemid"].ToString().Trim()));
                                    print(Json.Serialize(project));
                                    projectXml.Load(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), projectInfo["itemid"].ToString().Trim()));
                                    Json.Serialize(project);
                                    // The XML goes both as text for the upload and as a document,
                                    // so AddNewProject can save it under the id the server
                                    // assigns.
                                    StartCoroutine(AddNewProject(projectXml.OuterXml, projectXml, projectInfo["itemid"].ToString().Trim()));
                                }
                                catch (Exception e)
                                {
                                    // A project whose XML cannot be loaded counts as finished, so
                                    // the started and finished totals can still meet.
                                    _offlineNewPorjectUploadCount++;
                                }
                            }
                            else if (projectInfo["state"].ToString().Trim() == "OfflineUpdateProject")
                            {
                                try
                                {
                                    XmlDocument projectXml = new XmlDocument();
                                    print(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), projectInfo["itemid"].ToString().Trim()));
                                    print(Json.Serialize(project));
                                    projectXml.Load(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), projectInfo["itemid"].ToString().Trim()));
                                    Json.Serialize(project);
                                    // An update keeps its own item id and sends the title stored
                                    // in the cached row.
                                    StartCoroutine(UpdateProject(projectXml.OuterXml, projectXml, projectInfo["itemid"].ToString().Trim(), projectInfo["title"].ToString().Trim()));
                                }
                                catch (Exception e)
                                {
                                    _offlineUpdatePorjectUploadCount++;
                                }
                            }
                           
                        }
                        
                    }
                }
                else
                {
                    // Nothing pending: fetch the list now instead of waiting for an upload to
                    // trigger it.
                    StartCoroutine(GetProjectListFromServe());
                }
            }
            else
            {
                StartCoroutine(GetProjectListFromServe());
            }
            // Refreshes the cached outdoor list alongside the project list.
            StartCoroutine(GetOutdoorListFromServe());
        }
    }
    /// <summary>
    /// True when &lt;persistentDataPath&gt;/MyProject/&lt;UserId&gt;/&lt;item&gt;.xml exists;
    /// unlike IsProjectExists it never creates the folder.
    /// </summary>
    private bool ISXMLAssetExists(string item)
    {
        FileInfo ModelFile = new FileInfo(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), item));
        if (!ModelFile.Exists)
        {
            Debug.Log(item + "不存在");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Shows one page of _menuMainProjectListObj._productData. The page number comes from the
    /// clicked button's label; rows from (page-1)*_perNumber up to, not including, the smaller of
    /// that plus _perNumber and the row count become HouseModelGrid items. Example: label 3,
    /// _perNumber 11, 30 rows gives indexes 22 to 29, eight items.
    /// </summary>
    public void InitBtnProjectObj(GameObject btnPage)
    {
        // Starts at index 1 so the first child stays. Destroy takes effect at the end of the
        // frame, so childCount does not shrink while this loop runs.
        for (int i = 1; i < _menuMainProjectGridObj.transform.childCount; i++)
        {
            Destroy(_menuMainProjectGridObj.transform.GetChild(i).gameObject);
        }
        // Scrolls the panel back to the start captured in Start, so a new page opens at its top.
        _menuMainProjectGridObj.transform.parent.localPosition = _menuMainProjectGridParentStartLocalPos;
        _menuMainProjectGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _menuMainProjectGridParentClippingOffset;
        // The label has to hold a whole number, or int.Parse throws.
        int itemStartIndex = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text)-1)* _menuMainProjectListObj._perNumber;
        for (int p = itemStartIndex; p < ((itemStartIndex + _menuMainProjectListObj._perNumber) < _menuMainProjectListObj._productData.Count ? (itemStartIndex + _menuMainProjectListObj._perNumber) : _menuMainProjectListObj._productData.Count); p++)
        {
            Dictionary<string, object> itmeInfor = _menuMainProjectListObj._productData[p] as Dictionary<string, object>;
            GameObject gridItemObj = (GameObject)Instantiate(Resources.Load("HouseModelGrid"));
            gridItemObj.transform.parent = _menuMainProjectGridObj.transform;
            gridItemObj.transform.localScale = Vector3.one;
            // Each row needs itemid, title, the model and thumbnail URLs and their MD5 fields; the
            // dictionary indexer throws for a missing key.
            gridItemObj.GetComponent<HouseModelGrid>().ID = itmeInfor["itemid"].ToString().Trim();
            gridItemObj.GetComponent<HouseModelGrid>().Name = itmeInfor["title"].ToString().Trim();
            gridItemObj.GetComponent<HouseModelGrid>()._fileurl = itmeInfor["new_androidmodel"].ToString().Trim();
            gridItemObj.GetComponent<HouseModelGrid>()._fileurlMD5 = itmeInfor["new_androidmodel_md5"].ToString().Trim();
            gridItemObj.GetComponent<HouseModelGrid>()._imgUrl = itmeInfor["thumb"].ToString().Trim();
            gridItemObj.GetComponent<HouseModelGrid>()._imgMD5 = itmeInfor["thumb_md5"].ToString().Trim();

            gridItemObj.GetComponent<HouseModelGrid>()._lblTitle.text = itmeInfor["title"].ToString().Trim();
            // Each thumb field is added only when it is non-empty and not the text False, so a row
            // yields between zero and five thumbnail URLs for the thumb viewer.
            if (!string.IsNullOrEmpty(itmeInfor["thumb"].ToString().Trim()) && itmeInfor["thumb"].ToString().Trim() != "False")
            {
                gridItemObj.GetComponent<HouseModelGrid>()._thumbes.Add(itmeInfor["thumb"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(itmeInfor["thumb1"].ToString().Trim()) && itmeInfor["thumb1"].ToString().Trim() != "False")
            {
                gridItemObj.GetComponent<HouseModelGrid>()._thumbes.Add(itmeInfor["thumb1"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(itmeInfor["thumb2"].ToString().Trim()) && itmeInfor["thumb2"].ToString().Trim() != "False")
            {
                gridItemObj.GetComponent<HouseModelGrid>()._thumbes.Add(itmeInfor["thumb2"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(itmeInfor["thumb3"].ToString().Trim()) && itmeInfor["thumb3"].ToString().Trim() != "False")
            {
                gridItemObj.GetComponent<HouseModelGrid>()._thumbes.Add(itmeInfor["thumb3"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(itmeInfor["thumb4"].ToString().Trim()) && itmeInfor["thumb4"].ToString().Trim() != "False")
            {
                gridItemObj.GetComponent<HouseModelGrid>()._thumbes.Add(itmeInfor["thumb4"].ToString().Trim());
            }

            gridItemObj.GetComponent<HouseModelGrid>()._lblTitle.text = itmeInfor["title"].ToString().Trim();
            // A non-empty favoriteid marks the item as a favourite by switching its toggle on.
            if (!string.IsNullOrEmpty(itmeInfor["favoriteid"].ToString().Trim()))
            {
                gridItemObj.GetComponent<HouseModelGrid>()._btnFavorObj.value = true;
            }
            else
            {
                gridItemObj.GetComponent<HouseModelGrid>()._btnFavorObj.value = false;
            }
            ////绑定事件
            EventDelegate BtnOpenThumbOnClicked = new EventDelegate(this, "BtnOpenThumbListOnClicked");
            // The delegate names a method on this component; parameters[0] is that method's single
            // GameObject argument, here the grid item, so BtnOpenThumbListOnClicked knows whose
            // thumbnails to show.
            BtnOpenThumbOnClicked.parameters[0].obj = gridItemObj;
            gridItemObj.GetComponent<HouseModelGrid>()._btnOpenThumbObj.GetComponent<UIButton>().onClick.Add(BtnOpenThumbOnClicked);

            
        }
        _menuMainProjectGridObj.GetComponent<UIGrid>().repositionNow = true;
        _menuMainProjectGridObj.GetComponent<UIGrid>().Reposition();
        // The page number is stored before the list object is re-initialised, so its page buttons
        // and a later HouseListLoad agree on the page.
        _currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
        _menuMainProjectListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
    }
    //搜索结果集中搜索，分页，费客户
    public void InitSearchBtnProjectObj(GameObject btnPage)
    {
        // Same paging as InitBtnProjectObj over the search results, except each item is a
        // BtnProject prefab named after its item id, with its input showing the title and its
        // buttons wired to class management, rename, copy and share. Those handlers find the
        // project through the object name.
        for (int i = 1; i < _searchMenuMainProjectGridObj.transform.childCount; i++)
        {
            Destroy(_searchMenuMainProjectGridObj.transform.GetChild(i).gameObject);
        }
        // The search grid is reset to the scroll start recorded from the main grid in Start.
        _searchMenuMainProjectGridObj.transform.parent.localPosition = _menuMainProjectGridParentStartLocalPos;
        _searchMenuMainProjectGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _menuMainProjectGridParentClippingOffset;
        int itemStartIndex = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text) - 1) * _searchMenuMainProjectListObj._perNumber;
        for (int p = itemStartIndex; p < ((itemStartIndex + _searchMenuMainProjectListObj._perNumber) < _searchMenuMainProjectListObj._productData.Count ? (itemStartIndex + _searchMenuMainProjectListObj._perNumber) : _searchMenuMainProjectListObj._productData.Count); p++)
        {
            Dictionary<string, object> itmeInfor = _searchMenuMainProjectListObj._productData[p] as Dictionary<string, object>;
            GameObject projectBtn = (GameObject)GameObject.Instantiate(Resources.Load("BtnProject"));
            projectBtn.name = itmeInfor["itemid"].ToString().Trim();
            projectBtn.transform.parent = _searchMenuMainProjectGridObj.transform;
            projectBtn.transform.localScale = Vector3.one;
            projectBtn.GetComponentInChildren<UIInput>().value = itmeInfor["title"].ToString().Trim();

            ////绑定事件
            EventDelegate ProjectClassManageOnClicked = new EventDelegate(GetComponent<ProjectClassManage>(), "BtnProjectClassManageOnClicked");
            ProjectClassManageOnClicked.parameters[0].obj = projectBtn;
            projectBtn.transform.Find("BtnProjectClassManage").GetComponent<UIButton>().onClick.Add(ProjectClassManageOnClicked);
            // Submitting the title input renames the project through BtnEditorTextOnSubmited.
            EventDelegate BtnEditorTextOnSubmited = new EventDelegate(this, "BtnEditorTextOnSubmited");
            BtnEditorTextOnSubmited.parameters[0].obj = projectBtn;
            projectBtn.GetComponentInChildren<UIInput>().onSubmit.Add(BtnEditorTextOnSubmited);

            EventDelegate BtnCopyProjectOnClicked = new EventDelegate(this, "BtnCopyProjectOnClicked");
            BtnCopyProjectOnClicked.parameters[0].obj = projectBtn;
            projectBtn.transform.Find("BtnCopyProject").GetComponent<UIButton>().onClick.Add(BtnCopyProjectOnClicked);

            EventDelegate BtnShareProjectOnClicked = new EventDelegate(this, "BtnShareProjectOnClicked");
            BtnShareProjectOnClicked.parameters[0].obj = projectBtn;
            projectBtn.transform.Find("BtnShareProject").GetComponent<UIButton>().onClick.Add(BtnShareProjectOnClicked);
        }
        _searchMenuMainProjectGridObj.GetComponent<UIGrid>().repositionNow = true;
        _searchMenuMainProjectGridObj.GetComponent<UIGrid>().Reposition();
        _currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
        _searchMenuMainProjectListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
    }
    /// <summary>
    /// Removes every main-grid child except the one named BtnAddNewProject, then reloads through
    /// Init; the filter, refresh and copy handlers call this after changing state.
    /// </summary>
    public void UpdateInit()
    {
        for (int i = 0; i < _menuMainProjectGridObj.transform.childCount; i++)
        {
            if (_menuMainProjectGridObj.transform.GetChild(i).name != "BtnAddNewProject")
            {
                Destroy(_menuMainProjectGridObj.transform.GetChild(i).gameObject);
            }
            
        }
        Init();
    }
    void Update()
    {
    }
    /// <summary>
    /// Adds a BtnProject button to the main grid for each XML file in the user's project folder,
    /// newest first, named after the file without its extension. The folder is created first so
    /// GetFiles has something to read.
    /// </summary>
    private void InitAllProjects()
    {
        string path = string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        DirectoryInfo TheFolder = new DirectoryInfo(string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId")));
        FileInfo[] info = TheFolder.GetFiles("*.xml");
        SortAsFileCreationTime(ref info);
        foreach (FileInfo file in info)
        {
            // LastIndexOf keeps any dot inside the name: a.b.xml gives a.b.
            string fileName = file.Name.Substring(0, file.Name.LastIndexOf("."));
            print(fileName);
            GameObject projectBtn = (GameObject)GameObject.Instantiate(Resources.Load("BtnProject"));
            projectBtn.name = fileName;
            projectBtn.transform.parent = _menuMainProjectGridObj.transform;
            projectBtn.transform.localScale = Vector3.one;


            ////绑定事件
            EventDelegate ProjectClassManageOnClicked = new EventDelegate(GetComponent<ProjectClassManage>(), "BtnProjectClassManageOnClicked");
            ProjectClassManageOnClicked.parameters[0].obj = projectBtn;
            EventDelegate BtnEditorTextOnSubmited = new EventDelegate(this, "BtnEditorTextOnSubmited");
            BtnEditorTextOnSubmited.parameters[0].obj = projectBtn;
            projectBtn.GetComponentInChildren<UIInput>().onSubmit.Add(BtnEditorTextOnSubmited);

            EventDelegate BtnCopyProjectOnClicked = new EventDelegate(this, "BtnCopyProjectOnClicked");
            BtnCopyProjectOnClicked.parameters[0].obj = projectBtn;
        }
    }
    /// <summary>
    /// Uploads a project made offline: its XML and the PNG beside it go as form files to
    /// add_fangan.php. On body "1" the XML is saved under the item id the server returns, and the
    /// XML and PNG named by the offline id are deleted. Either way the finished count rises, and
    /// once every new upload is done the list is fetched.
    /// </summary>
    private IEnumerator AddNewProject(string XMLRequest, XmlDocument xmlDoc, string oldItemid)
    {
        byte[] xmlBytes = Encoding.UTF8.GetBytes(XMLRequest);
        string url = string.Format("{0}/app/fangan/add_fangan.php?userid={1}&title={2}",
           UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), "方案");
        print(url);
        print(string.Format("file://{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), oldItemid));
        byte[] imgByte = File.ReadAllBytes(string.Format("{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), oldItemid));
        // Yielding a byte array only waits one frame; the bytes are already read.
        yield return imgByte;
        print("tttttttttttttttt");

        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        // The file names sent are fixed; the owner is named by the userid in the URL.
        form.AddBinaryData("uploaded", xmlBytes, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", imgByte, "0001.png", "image/png");
        Resources.UnloadUnusedAssets();
        print(imgByte.ToString ());
        UnityWebRequest upload = UnityWebRequest.Post(url, form);
        yield return upload.Send();

        if (upload.error == null)
        {
            string uploadResult = Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            
            print(uploadResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(uploadResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("提交方案失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("提交方案成功");
                string path = string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The id comes from the server reply; IsPathInFolder refuses one that would
                // resolve outside the user folder, such as a name with ../, and then nothing is
                // saved or deleted.
                string filename = path + @"/" + response["itemid"].ToString().Trim() + ".xml";
                if (!IsPathInFolder(path, filename))
                {
                    Debug.Log("Invalid itemid: " + response["itemid"].ToString().Trim());
                }
                else
                {
                    xmlDoc.Save(filename);
                    print(string.Format("{0}/{1}.xml", path, oldItemid));
                    FileInfo file1 = new FileInfo(string.Format("{0}/{1}.xml", path, oldItemid));
                    print(file1.Name);
                    file1.Delete();

                    FileInfo file2 = new FileInfo(string.Format("{0}/{1}.png", path, oldItemid));
                    print(file2.Name);
                    file2.Delete();
                    print("删除成功");
                }
            }
        }
        else
        {
            Debug.Log("Error during upload: " + upload.error);
        }
        // Runs after success, a body of "0" and a failed request alike, so every upload counts as
        // finished. Only new uploads are compared here, while UpdateProject compares both kinds.
        _offlineNewPorjectUploadCount++;
        if (_offlineNewProjectCount == _offlineNewPorjectUploadCount)
        {
            StartCoroutine(GetProjectListFromServe());
        }
    }
    /// <summary>
    /// Sends an edited project to edit_fangan.php with its item id and URL-escaped title, in the
    /// same form layout as AddNewProject. On body "1" the XML is written under the returned item id
    /// and no file is deleted. Each finish raises the update count, and the list is fetched when
    /// started and finished totals across both kinds are equal.
    /// </summary>
    private IEnumerator UpdateProject(string XMLRequest, XmlDocument xmlDoc, string itemId, string title)
    {
        byte[] xmlBytes = Encoding.UTF8.GetBytes(XMLRequest);
        string url = string.Format("{0}/app/fangan/edit_fangan.php?userid={1}&itemid={2}&title={3}",
           UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), itemId, UnityWebRequest.EscapeURL(title));
        print(url);
        byte[] imgByte = File.ReadAllBytes(string.Format("{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), itemId));
        yield return imgByte;
        print("tttttttttttttttt");

        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        form.AddBinaryData("uploaded", xmlBytes, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", imgByte, "0001.png", "image/png");
        Resources.UnloadUnusedAssets();
        UnityWebRequest upload = UnityWebRequest.Post(url, form);
        yield return upload.Send();

        if (upload.error == null)
        {
            string uploadResult = Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);

            print(uploadResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(uploadResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("提交修改方案失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("提交修改方案成功");
                string path = string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string filename = path + @"/" + response["itemid"].ToString().Trim() + ".xml";
                if (IsPathInFolder(path, filename))
                {
                    xmlDoc.Save(filename);
                }
                else
                {
                    Debug.Log("Invalid itemid: " + response["itemid"].ToString().Trim());
                }
            }
        }
        else
        {
            Debug.Log("Error during upload: " + upload.error);
        }
        _offlineUpdatePorjectUploadCount++;
        if (_offlineNewProjectCount + _offlineUpdateProjectCount == _offlineNewPorjectUploadCount + _offlineUpdatePorjectUploadCount)
        {
            StartCoroutine(GetProjectListFromServe());
        }
    }
    /// <summary>
    /// Requests page 1 with up to 1000 rows under the current style, order, floor and project class
    /// filters. On body "1" the rows are cached as JSON under MyProjectes_&lt;UserId&gt;, which the
    /// offline paths and the search read, and become _scrollViewControlData. Missing project files
    /// are downloaded, then the list is filtered by brand or style and paged.
    /// </summary>
    private IEnumerator GetProjectListFromServe()
    {
        // Reaching the fetch means no upload is pending, so the uploading tip is hidden.
        _uploadingTipObj.SetActive(false);
        string projectListRequest = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}&styleid={6}&orderid={7}&floorid={8}&classid={9}",
        UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 1, 1, 1000, 0, _styleId, _orderId, _floorId, Menu_Class.CurrentSelectedProjectClassId);
        print(projectListRequest);
        UnityWebRequest www = UnityWebRequest.Get(projectListRequest);

        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string ProjectListResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(ProjectListResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(ProjectListResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取方案列表失败");
                Debug.Log(response["msg"].ToString().Trim());
                _companyInfoPanleObj.SetActive(false);
            }
            else if (body == "1")
            {
                Debug.Log("获取方案列表成功");

                // Serialize then Deserialize gives a fresh list built from the JSON text, the same
                // shape the offline paths read back from PlayerPrefs.
                string mydata = MiniJSON.Json.Serialize(response["rows"]);
                print(mydata);
                PlayerPrefs.SetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")), mydata);

                List<object> mylist = MiniJSON.Json.Deserialize(mydata) as List<object>;
                _scrollViewControlData = mylist;
                foreach (object project in mylist)
                {
                    Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
                    // Both downloads start without waiting on each other; a row whose XML is
                    // already on disk is skipped, whatever the state of its PNG.
                    if (!string.IsNullOrEmpty(projectInfo["fileurl"].ToString().Trim()) && !IsProjectExists(projectInfo["itemid"].ToString().Trim()))
                    {
                        StartCoroutine(DownloadProjectFileFromServe(projectInfo["fileurl"].ToString().Trim(), project));
                        StartCoroutine(DownloadProjectFileFromServe(projectInfo["thumb"].ToString().Trim(), project, ".png"));
                    }
                }


                if (!_onwerMainMenuProject)
                {
                    menuMainProjectStyleInit(_mainMenuProjectStyleId, _mainMenuProjectStyleName);
                }
                else
                {
                    print("tyyyyyyyyyyyyyyyyyyyyyyyyyyy");
                    menuMainProjectStyleInit(_mainMenuProjectStyleId);
                }
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    /// <summary>
    /// Keeps rows with a non-empty new_androidmodel, hands them to the main list object and
    /// rebuilds the current page. The page is only shown when the list object created page buttons
    /// and _currentPage is at least 1: the button at _currentPageIndex is relabelled with
    /// _currentPage and passed to InitBtnProjectObj, which reads the number back from that label.
    /// </summary>
    private void HouseListLoad(List<object> houseList)
    {
        List<object> AndorioidModelList = new List<object>();
        foreach (object modelItem in houseList)
        {
            Dictionary<string, object> itemInfo = modelItem as Dictionary<string, object>;
            // Each row has to carry new_androidmodel, as the indexer throws for a missing key.
            if (!string.IsNullOrEmpty(itemInfo["new_androidmodel"].ToString().Trim()))
            {
                AndorioidModelList.Add(modelItem);
            }
        }
        _productData = AndorioidModelList;
        _scrollViewControlCurrentItem = 0;
        // 11 matches the page size the search path sets as well.
        _scrollViewControlPerNum = 11;

        _menuMainProjectGridObj.transform.parent.localPosition = _menuMainProjectGridParentStartLocalPos;
        _menuMainProjectGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _menuMainProjectGridParentClippingOffset;

        _menuMainProjectListObj._productData = _productData;
        _menuMainProjectListObj.Init(_currentPage);

        if (_menuMainProjectListObj._pagePanelObj.transform.childCount > 0 && (_currentPage - 1)>=0)
        {
            _menuMainProjectListObj._pagePanelObj.transform.GetChild(_menuMainProjectListObj._currentPageIndex).gameObject.GetComponentInChildren<UILabel>().text = _currentPage.ToString().Trim();
            InitBtnProjectObj(_menuMainProjectListObj._pagePanelObj.transform.GetChild(_menuMainProjectListObj._currentPageIndex).gameObject);
        }
    }
    /// <summary>
    /// Fetches rows with type 0 and house_type 1 and stores them under the OutdoorModel key; this
    /// scene does not display them.
    /// </summary>
    private IEnumerator GetOutdoorListFromServe()
    {
        _uploadingTipObj.SetActive(false);
        string projectListRequest = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}",
        UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 0, 1, 1000, 1);
        print(projectListRequest);
        UnityWebRequest www = UnityWebRequest.Get(projectListRequest);

        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string ProjectListResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(ProjectListResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(ProjectListResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取场景列表失败");
                Debug.Log(response["msg"].ToString().Trim());
                _companyInfoPanleObj.SetActive(false);
            }
            else if (body == "1")
            {
                Debug.Log("获取场景列表成功");

                string mydata = MiniJSON.Json.Serialize(response["rows"]);
                print(mydata);
                PlayerPrefs.SetString("OutdoorModel", mydata);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    /// <summary>
    /// Renames a project from its title input. Offline the cached array is rewritten with the
    /// matching row's title replaced and its state set to OfflineUpdateProject, so the next online
    /// Init uploads it. Online the update count is raised first so UpdateProject's completion check
    /// includes this upload: from all zeros it becomes 1 started, the finish makes 1 finished, and
    /// the list is fetched.
    /// </summary>
    public void BtnEditorTextOnSubmited(GameObject o)
    {
        if (!GameMain.CheckInternet())
        {
            List<object> myMplist = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
            // The array text is built by hand: each row is serialized and a comma follows every
            // row but the last, since i counts rows already seen. Example: three rows give
            // [a,b,c].
            string myMpStr = "[";
            int i = 0;
            foreach (object p in myMplist)
            {
                i++;
                Dictionary<string, object> pInfo = p as Dictionary<string, object>;
                print(pInfo["itemid"].ToString().Trim());
                if (pInfo["itemid"].ToString().Trim() == o.name) { pInfo["title"] = o.GetComponentInChildren<UIInput>().value.Trim(); pInfo["state"] = "OfflineUpdateProject"; }
                string projectStr = MiniJSON.Json.Serialize(pInfo);
                myMpStr = myMpStr + projectStr + (i < myMplist.Count ? "," : "");
            }
            myMpStr = myMpStr + "]";
            print(myMpStr);
            PlayerPrefs.SetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")), myMpStr);
        }
        else
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The project's XML has to be on disk under the object's name, or Load throws.
            xmlDoc.Load(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), o.name));
            _offlineUpdateProjectCount++;
            StartCoroutine(UpdateProject(xmlDoc.OuterXml, xmlDoc, o.name, o.GetComponentInChildren<UIInput>().value.Trim()));
        }
    }
    /// <summary>
    /// Switches the project class filter: the id goes into Menu_Class's static field, which
    /// GetProjectListFromServe sends as classid, and the page returns to 1. Offline the cached rows
    /// are reloaded without any class filtering.
    /// </summary>
    public void BtnProjectClassOnClicked(GameObject o)
    {
        for (int i = 1; i < _menuMainProjectGridObj.transform.childCount; i++)
        {
            Destroy(_menuMainProjectGridObj.transform.GetChild(i).gameObject);
        }
        Menu_Class.CurrentSelectedProjectClassId = o.GetComponent<BtnProjectClass>()._projectClassId;
        _currentPage = 1;
        if (!GameMain.CheckInternet())
        {
            List<object> mylist = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
            print(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId"))));
            _scrollViewControlData = mylist;
            HouseListLoad(mylist);
        }
        else
        {
            StartCoroutine(GetProjectListFromServe());
        }
    }
    /// <summary>
    /// Same file check as ISXMLAssetExists, but it creates the user folder when it is missing.
    /// </summary>
    private bool IsProjectExists(string item)
    {
        string path = string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item + ".xml");
        FileInfo ModelFile = new FileInfo(path + "//" + item + ".xml");
        if (!ModelFile.Exists)
        {
            Debug.Log(item + "方案未下载");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Downloads url with WWW and writes the bytes as &lt;itemid&gt;&lt;extension&gt; in the user
    /// folder through CreateModelFile. A request error is printed; an exception while writing is
    /// caught and its Data logged.
    /// </summary>
    private IEnumerator DownloadProjectFileFromServe(string url, object projectItem, string extension = ".xml")
    {
        Dictionary<string, object> project = projectItem as Dictionary<string, object>;
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] info = www.bytes;
                    int length = info.Length;
                    CreateModelFile(string.Format("{0}/MyProject/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId")), project["itemid"].ToString().Trim() + extension, info, length);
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
    /// Writes the first length bytes of info to the named file, replacing any existing one, as
    /// FileInfo.Create overwrites. The name is checked first with IsPathInFolder; a name that
    /// leaves the folder is logged and nothing is written.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!IsPathInFolder(path, path + "//" + name))
        {
            Debug.Log("Invalid file name: " + name);
            return;
        }
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        FileStream files = new FileInfo(path + "//" + name).Create();
        files.Write(info, 0, length);
        files.Close();
        files.Dispose();
    }
    /// <summary>
    /// Clears the model, selection, open project id and name and effect id held by GameMain before
    /// loading Main, so none of the earlier project's values carry over.
    /// </summary>
    public void BtnOpenMainOnClicked()
    {
        GameMain.GetInstance().Model = null;
        GameMain.GetInstance().SellectedChangeMesh = null;
        GameMain.GetInstance().OpenProjectId = "";
        GameMain.GetInstance().OpenProjectName = "";
        GameMain.GetInstance().EffectId = "";
        SceneManager.LoadScene("Main");
    }
    /// <summary>
    /// Removes the row at projectIndex from the list object's data (an index out of range makes
    /// RemoveAt throw) and repositions the grid half a second later through GridUpdate.
    /// </summary>
    public void UpdateProjectList(int projectIndex)
    {
        print (_menuMainProjectListObj._productData.Count);
        _menuMainProjectListObj._productData.RemoveAt(projectIndex);
        print(_menuMainProjectListObj._productData.Count);
        StartCoroutine(GridUpdate());
    }
    private IEnumerator GridUpdate()
    {
        yield return new WaitForSeconds(0.5f);
        print("jjjjjjjjjjjjj");
        _menuMainProjectGridObj.GetComponent<UIGrid>().repositionNow = true;
        _menuMainProjectGridObj.GetComponent<UIGrid>().Reposition();
    }
    /// <summary>
    /// 首页按钮
    /// </summary>
    public void BtnOpenMainMenuOnClicked()
    {
        // Shows the main menu object, hides the five other panels and records MenuMain so Start
        // reopens it after a scene reload.
        _currentMenuPage = MenuPgae.MenuMain;
        _mainMenuObj.SetActive(true);
        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(false);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(false);
    }
    /// <summary>
    /// 个人中心
    /// </summary>
    public void BtnPersonHomeOnClicked()
    {
        SceneManager.LoadScene("PersonHome");
    }

    public void BtnCloseLogoutPanelOnClicked()
    {
        _logoutPanelObj.SetActive(false);
    }
    /// <summary>
    /// Offline the stored identity is cleared locally and the login scene loaded; online the server
    /// is told first.
    /// </summary>
    public void BtnUnLoginOnClicked()
    {
        if(!GameMain.CheckInternet())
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
    /// <summary>
    /// Sends the stored mobile number and user id to logout.php. Whatever the outcome, including a
    /// network error, the stored identity is cleared and the login scene loaded afterwards.
    /// </summary>
    private IEnumerator LogoutRequestServer()
    {
        string logoutUrl = string.Format("{0}/app/member/logout.php?username={1}&userid={2}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("Mobile"), PlayerPrefs.GetString("UserId"));
        Debug.Log(logoutUrl);

        UnityWebRequest www = UnityWebRequest.Get(logoutUrl);
        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string logoutUrlResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(logoutUrlResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("退出请求服务器失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("退出请求服务器成功");
            }
            else
            {
                Debug.Log("报错");
            }
        }
        PlayerPrefs.SetString("UserId", "");
        PlayerPrefs.SetString("NickName", "");
        PlayerPrefs.SetString("Mobile", "");
        PlayerPrefs.SetString("UserPwd", "");
        Application.LoadLevel("LoginAndRegister");
    }
    

    public void BtnSearchToggleOnClicked(GameObject state)
    {
        // The state is read from the button's normal sprite name: btn-close switches the class
        // grid, project grid and pager to the search view, any other name switches back.
        if (state.GetComponent<UIButton>().normalSprite == "btn-close")
        {
            _menuMainClassGridObj.SetActive(false);
            _menuMainProjectGridObj.SetActive(false);

            _searchMyProjectUIObj.SetActive(true);
            _searchMenuMainProjectGridObj.SetActive(true);


            _menuMainProjectListObj._pagePanelObj.SetActive(false);
            _searchMenuMainProjectListObj._pagePanelObj.SetActive(true);
        }
        else
        {
            _menuMainClassGridObj.SetActive(true);
            _menuMainProjectGridObj.SetActive(true);

            _searchMyProjectUIObj.SetActive(false);
            _searchMenuMainProjectGridObj.SetActive(false);

            _menuMainProjectListObj._pagePanelObj.SetActive(true);
            _searchMenuMainProjectListObj._pagePanelObj.SetActive(false);
        }
    }
   
    /// <summary>
    /// Searches the cached rows in PlayerPrefs, not the server. The input text is used as a regular
    /// expression and a row is kept when it matches anywhere in the trimmed title, so abc keeps
    /// xabcx and an empty input keeps every row. Results go to the search list at page 1, and its
    /// first page button is handed to InitSearchBtnProjectObj.
    /// </summary>
    public void SearchMyProjectOnSubmited(GameObject o)
    {
        _searchMenuMainProjectGridObj.SetActive(true);
        for (int i = 1; i < _searchMenuMainProjectGridObj.transform.childCount; i++)
        {
            Destroy(_searchMenuMainProjectGridObj.transform.GetChild(i).gameObject);
        }
            List<object> mylist = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
            print(PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId"))));
            _searchScrollViewControlData.Clear();
            foreach (object project in mylist)
            {
                Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
                print(projectInfo["itemid"].ToString().Trim());

                Regex rege = new Regex(o.GetComponent<UIInput>().value.ToString().Trim());
                Match mc = rege.Match(projectInfo["title"].ToString().Trim());
                if (mc.Success)
                {
                    _searchScrollViewControlData.Add(project);
                }
            }
            _scrollViewControlCurrentItem = 0;
            _scrollViewControlPerNum = 11;
            _searchMenuMainProjectGridObj.transform.parent.localPosition = _menuMainProjectGridParentStartLocalPos;
            _searchMenuMainProjectGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _menuMainProjectGridParentClippingOffset;
            _currentPage = 1;
            _searchMenuMainProjectListObj._productData = _searchScrollViewControlData;
            _searchMenuMainProjectListObj.Init(_currentPage);
            InitSearchBtnProjectObj(_searchMenuMainProjectListObj._pagePanelObj.transform.GetChild(0).gameObject);
    }
    private static bool IsPathInFolder(string folder, string filePath)
    {
        // Both paths are made absolute, which resolves parts such as .., and the folder gets
        // exactly one trailing separator before the ordinal prefix test, so /data/user matches
        // /data/user/1.xml but not /data/user2/1.xml.
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(root, StringComparison.Ordinal);
    }
    private void SortAsFileCreationTime(ref FileInfo[] arrFi)
    {
        // Newest first: comparing y against x reverses the ascending order.
        Array.Sort(arrFi, (x, y) => y.CreationTime.CompareTo(x.CreationTime));
    }
    
    /// <summary>
    /// Duplicates a project. Offline the XML and PNG are copied under a new id taken from the
    /// current file time, and a copy of the cached row with that id, the input's title and state
    /// OfflineNewProject is put at the front of the cache, so the next online Init uploads it as
    /// new. Online the XML is loaded and CopyProject uploads it.
    /// </summary>
    public void BtnCopyProjectOnClicked(GameObject o)
    {
        _uploadingTipObj.SetActive(true);
        XmlDocument xmlDoc = new XmlDocument();
        if (!GameMain.CheckInternet())//没有网络的情况
        {
            string uuid = System.DateTime.Now.ToFileTime().ToString().Trim();
            string sceneUrl = string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), uuid);
            string imageUrl = string.Format("{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), uuid);
            string title = o.GetComponentInChildren<UIInput>().value.ToString().Trim();
            
            string mydata = PlayerPrefs.GetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")));
            File.Copy(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), o.name), sceneUrl);
            File.Copy(string.Format("{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), o.name), imageUrl);
            List<object> mylist = MiniJSON.Json.Deserialize(mydata) as List<object>;
            // A new dictionary is built from the found row so changing itemid, title and state
            // leaves the original row as it was; if no row's itemid equals the object's name, the
            // constructor gets null and throws.
            Dictionary<string, object> copy = new Dictionary<string, object>(mylist.Find(p => (p as Dictionary<string, object>)["itemid"].ToString().Trim() == o.name) as Dictionary<string, object>);
            copy["itemid"] = uuid; copy["title"] = title; copy["state"] = "OfflineNewProject";
            mylist.Insert(0, copy);
            PlayerPrefs.SetString(string.Format("MyProjectes_{0}", PlayerPrefs.GetString("UserId")), MiniJSON.Json.Serialize(mylist));
            _uploadingTipObj.SetActive(false);
            UpdateInit();
        }
        else
        {
            xmlDoc.Load(string.Format("{0}/MyProject/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), o.name));
            StartCoroutine(CopyProject(xmlDoc.OuterXml, xmlDoc, o.name));
        }
    }
    private IEnumerator CopyProject(string XMLRequest, XmlDocument xmlDoc, string projectid)
    {
        byte[] xmlBytes = Encoding.UTF8.GetBytes(XMLRequest);
        string url = string.Format("{0}/app/fangan/add_fangan.php?userid={1}&title={2}",
           UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), "方案");
        print(url);
        
        WWW www = new WWW(string.Format("file://{0}/MyProject/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"),projectid));
            yield return www;
            print("tttttttttttttttt");

            WWWForm form = new WWWForm();
            form.AddField("action", "Upload Data");
            form.AddBinaryData("uploaded", xmlBytes, "0001.xml", "text/xml");
            form.AddBinaryData("uploadedImg", www.texture.EncodeToPNG(), "0001.png", "image/png");
            DestroyImmediate(www.texture);
            www.Dispose();
        Resources.UnloadUnusedAssets();

        UnityWebRequest uploadPost = UnityWebRequest.Post(url, form);
         yield return uploadPost.Send();

        if (uploadPost.error == null)
        {
            string uploadResult = Encoding.UTF8.GetString(uploadPost.downloadHandler.data, 0, uploadPost.downloadHandler.data.Length);

            print(uploadResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(uploadResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("提交方案失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("提交方案成功");
                _uploadingTipObj.SetActive(false);
                UpdateInit();
            }
        }
        else
        {
            Debug.Log("Error during upload: " + uploadPost.error);
        }
    }
    public void BtnShareProjectOnClicked(GameObject o)
    {
        // The project is known only by the clicked object's name, which the list builders set to
        // its item id.
        _shareProjectId = o.name;
        _shareProjectComfirmTipObj.SetActive(true);
    }
    public void BtnShareProjectComfirmOnClicked()
    {
        // Offline the confirmation closes and the no-network notice opens instead of a request.
        if (!GameMain.CheckInternet())//没有网络的情况
        {
            print("未链接网络，提示链接网络");
            _shareProjectComfirmTipObj.SetActive(false);
            _unInternetObj.SetActive(true);
        }
        else
        {
            _shareProjectComfirmTipObj.SetActive(false);
            StartCoroutine(ShareProject());
        }
    }
    public void BtnShareProjectCancelOnClicked()
    {
        _shareProjectComfirmTipObj.SetActive(false);
    }
    /// <summary>
    /// Asks share_fangan_sample.php to share _shareProjectId and shows the outcome in
    /// _resultTipObj: the server's msg on body "0", a fixed success text on body "1", after which
    /// ModelHouseProjectPanel's _isInit flag is cleared.
    /// </summary>
    private IEnumerator ShareProject()
    {
        print(_shareProjectId);
        string shareProjectUrl = string.Format("{0}/app/fangan/share_fangan_sample.php?userid={1}&itemid={2}",
        UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _shareProjectId);
        print(shareProjectUrl);
        UnityWebRequest www = UnityWebRequest.Get(shareProjectUrl);

        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string shareResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(shareResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(shareResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("分享方案失败");
                Debug.Log(response["msg"].ToString().Trim());
                _resultTipObj.GetComponentInChildren<UILabel>().text = response["msg"].ToString().Trim();
                _resultTipObj.SetActive(true);
            }
            else if (body == "1")
            {
                Debug.Log("分享方案成功");
                _resultTipObj.GetComponentInChildren<UILabel>().text = "分享方案成功";
                _resultTipObj.SetActive(true);
                this.gameObject.GetComponent<ModelHouseProjectPanel>()._isInit = false;
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
   
    public void BtnOpenThumbListOnClicked(GameObject o)
    {
        // Hands the grid item's collected thumbnail URLs to the thumb viewer.
        _modelHouseThumbObj.Init(o.GetComponent<HouseModelGrid>()._thumbes);
    }


    public void BtnSellectHouseStyleOnClicked(GameObject o)
    {
        // Switches to style filtering with the button's name as id and its label as name; the page
        // number is kept.
        _onwerMainMenuProject = false;
        _mainMenuProjectStyleId = o.name;
        _mainMenuProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        menuMainProjectStyleInit(_mainMenuProjectStyleId,_mainMenuProjectStyleName);
    }


    /// <summary>
    /// Filters _scrollViewControlData by style unless styleName is 全部, in which case the same
    /// unfiltered list object is used as is. The result becomes _productData and is paged through
    /// HouseListLoad.
    /// </summary>
    public void menuMainProjectStyleInit(string styleId,string styleName)
    {
        List<object> styledatabase = _scrollViewControlData;
        List<object> mylist = new List<object>();
        if (styleName != "全部")
        {
            foreach (object project in _scrollViewControlData)
            {
                Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
                string pstyleid = projectInfo["styleid"].ToString().Trim();
                // styleid holds comma-separated ids compared as whole tokens: "3,17" contains 17
                // but not 7.
                List<string> styleList = new List<string>(pstyleid.Split(','));
                if (styleList.Contains(styleId))
                {
                    mylist.Add(project);
                }
            }
        }
        else
        {
            mylist = styledatabase;
        }
        _productData = mylist;
        HouseListLoad(_productData);
    }
    public void BtnOwnerMenuProjectOnClicked(GameObject o)
    {
        // Switches to brand filtering, keyed by the button's name, which Start and LoginFromPython
        // set to the brand id; the page returns to 1 and the style panel closes.
        _onwerMainMenuProject = true;
        _mainMenuProjectStyleId = o.name;
        _mainMenuProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        _currentPage = 1;
        menuMainProjectStyleInit(o.name);
        BtnCloseStyleListPanelOnClicked();
    }
    /// <summary>
    /// Keeps rows whose comma-separated brandid list contains brandId as a whole token, then pages
    /// them through HouseListLoad.
    /// </summary>
    public void menuMainProjectStyleInit(string brandId)
    {
        List<object> styledatabase = _scrollViewControlData;
        List<object> mylist = new List<object>();
        foreach (object project in _scrollViewControlData)
        {
            Dictionary<string, object> projectInfo = project as Dictionary<string, object>;
            string projectBrandIds = projectInfo["brandid"].ToString().Trim();
            List<string> brandList = new List<string>(projectBrandIds.Split(','));
            if (brandList.Contains(brandId))
            {
                mylist.Add(project);
            }


        }
        _productData = mylist;
        HouseListLoad(mylist);
    }


    /// <summary>
    /// Closes the floor and order panels so only one list shows, then builds the style buttons the
    /// first time: from the server when online, else from the HomeStyle cache.
    /// </summary>
    public void BtnOpenStyleListPanelOnClicked()
    {
        BtnCloseFloorListPanelOnClicked();
        BtnCloseOrderListPanelOnClicked();
        _styleListPanelObj.SetActive(true);
        if (!_isStyleListInit)
        {
            if (GameMain.CheckInternet()) //网络可用
            {
                StartCoroutine(GetStyleList());
            }
            else //网络不可用
            {
                string content = PlayerPrefs.GetString("HomeStyle");
                List<object> Styles = MiniJSON.Json.Deserialize(content) as List<object>;
                if (Styles == null) return;   // nothing cached yet: the list fills when opened online
                print(Styles.Count);
                StyleListInit(Styles);
            }
        }
    }
    public void BtnCloseStyleListPanelOnClicked()
    {
        _styleListPanelObj.SetActive(false);
    }
    /// <summary>
    /// Fetches the style list, caches its rows under HomeStyle for offline use and builds the
    /// buttons; a body of "0" only logs.
    /// </summary>
    private IEnumerator GetStyleList()
    {
        string url = string.Format("{0}/app/house/list_house_style.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}",
             UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 0, 1, 1000, 1);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);

        yield return www.Send();

        if (www.error == null)
        {
            string styleListResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(styleListResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(styleListResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取风格列表失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取风格列表成功");

                string content = MiniJSON.Json.Serialize(response["rows"]);
                print(content);
                PlayerPrefs.SetString("HomeStyle", content);

                List<object> Styles = MiniJSON.Json.Deserialize(content) as List<object>;
                print(Styles.Count);
                StyleListInit(Styles);
            }
        }
        else
        {
            print("Error during upload: " + www.error);
        }
    }
    /// <summary>
    /// Adds one button per style, named by id and labelled by catname, each wired to
    /// BtnSellectStyleIdOnClicked with itself as argument.
    /// </summary>
    private void StyleListInit(List<object> styles)
    {
        foreach (object item in styles)
        {
            Dictionary<string, object> styleInfo = item as Dictionary<string, object>;
            GameObject styleBtn = (GameObject)GameObject.Instantiate(Resources.Load("BtnMenuStyle"));
            styleBtn.name = styleInfo["id"].ToString().Trim();
            styleBtn.transform.parent = _styleListGridObj.transform;
            styleBtn.transform.localScale = Vector3.one;
            styleBtn.GetComponentInChildren<UILabel>().text = styleInfo["catname"].ToString().Trim();
            //绑定事件
            EventDelegate BtnSellectStyleIdOnClicked = new EventDelegate(this, "BtnSellectStyleIdOnClicked");
            BtnSellectStyleIdOnClicked.parameters[0].obj = styleBtn;
            styleBtn.GetComponent<UIButton>().onClick.Add(BtnSellectStyleIdOnClicked);
        }
        _styleListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _styleListGridObj.GetComponent<UIGrid>().Reposition();
        _isStyleListInit = true;
    }
    /// <summary>
    /// Sets both the server filter _styleId and the local style filter from the clicked button,
    /// shows its label on the opener (風格 for 全部), returns to page 1 and rebuilds through
    /// UpdateInit, which fetches again when online.
    /// </summary>
    public void BtnSellectStyleIdOnClicked(GameObject o)
    {
        _onwerMainMenuProject = false;
        _mainMenuProjectStyleId = o.name;
        _mainMenuProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        _styleId = o.name;
        _btnOpenStylePanelObj.GetComponent<UILabel>().text = ((o.GetComponentInChildren<UILabel>().text != "全部") ? o.GetComponentInChildren<UILabel>().text : "风格");
        _currentPage = 1;
        UpdateInit();
        BtnCloseStyleListPanelOnClicked();
    }
    public void BtnOpenOrderListPanelOnClicked()
    {
        // Closes the other two panels; the order buttons are not built by this code.
        BtnCloseFloorListPanelOnClicked();
        BtnCloseStyleListPanelOnClicked();
        _orderListPanelObj.SetActive(true);
    }
    public void BtnCloseOrderListPanelOnClicked()
    {
        _orderListPanelObj.SetActive(false);
    }
    public void BtnSellectOrderIdOnClicked(GameObject o)
    {
        // Unlike style and floor, the opener shows the chosen label unchanged.
        _orderId = o.name;
        _btnOpenOrderPanelObj.GetComponent<UILabel>().text = o.GetComponentInChildren<UILabel>().text;
        _currentPage = 1;
        UpdateInit();
        BtnCloseOrderListPanelOnClicked();
    }

    /// <summary>
    /// Same one-time build as the style panel, using GetFloorList online and the HouseFloor cache
    /// offline.
    /// </summary>
    public void BtnOpenFloorListPanelOnClicked()
    {
        BtnCloseStyleListPanelOnClicked();
        BtnCloseOrderListPanelOnClicked();
        _floorListPanelObj.SetActive(true);
        if (!_isFloorListInit)
        {
            if (GameMain.CheckInternet()) //网络可用
            {
                StartCoroutine(GetFloorList());
            }
            else //网络不可用
            {
                string content = PlayerPrefs.GetString("HouseFloor");
                List<object> floors = MiniJSON.Json.Deserialize(content) as List<object>;
                if (floors == null) return;   // nothing cached yet: the list fills when opened online
                print(floors.Count);
                FloorListInit(floors);
            }
        }
    }
    public void BtnCloseFloorListPanelOnClicked()
    {
        _floorListPanelObj.SetActive(false);
    }
    /// <summary>
    /// Fetches the floor list with house_type 2, caches its rows under HouseFloor and builds the
    /// buttons.
    /// </summary>
    private IEnumerator GetFloorList()
    {
        string url = string.Format("{0}/app/house/list_house_floor.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}",
             UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 0, 1, 1000, 2);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);

        yield return www.Send();

        if (www.error == null)
        {
            string floorListResult = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(floorListResult);
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(floorListResult) as Dictionary<string, object>;
            string body = response["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取空间列表失败");
                Debug.Log(response["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取空间列表成功");

                string content = MiniJSON.Json.Serialize(response["rows"]);
                print(content);
                PlayerPrefs.SetString("HouseFloor", content);

                List<object> floors = MiniJSON.Json.Deserialize(content) as List<object>;
                print(floors.Count);
                FloorListInit(floors);
            }
        }
        else
        {
            print("Error during upload: " + www.error);
        }
    }
    /// <summary>
    /// Adds one button per floor, named by id and labelled by name, each wired to
    /// BtnSellectFloorIdOnClicked.
    /// </summary>
    private void FloorListInit(List<object> floores)
    {
        foreach (object item in floores)
        {
            Dictionary<string, object> floorInfo = item as Dictionary<string, object>;
            GameObject floorBtn = (GameObject)GameObject.Instantiate(Resources.Load("BtnMenuFloor"));
            floorBtn.name = floorInfo["id"].ToString().Trim();
            floorBtn.transform.parent = _floorListGridObj.transform;
            floorBtn.transform.localScale = Vector3.one;
            floorBtn.GetComponentInChildren<UILabel>().text = floorInfo["name"].ToString().Trim();
            //绑定事件
            EventDelegate BtnSellectFloorIdOnClicked = new EventDelegate(this, "BtnSellectFloorIdOnClicked");
            BtnSellectFloorIdOnClicked.parameters[0].obj = floorBtn;
            floorBtn.GetComponent<UIButton>().onClick.Add(BtnSellectFloorIdOnClicked);
        }
        _floorListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _floorListGridObj.GetComponent<UIGrid>().Reposition();
        _isFloorListInit = true;
    }
    public void BtnSellectFloorIdOnClicked(GameObject o)
    {
        // The chosen id becomes the floorid sent with the next list request; the opener shows 楼层
        // when 全部 is picked.
        _floorId = o.name;
        _btnOpenFloorPanelObj.GetComponent<UILabel>().text = ((o.GetComponentInChildren<UILabel>().text != "全部") ? o.GetComponentInChildren<UILabel>().text : "楼层");
        _currentPage = 1;
        UpdateInit();
        BtnCloseFloorListPanelOnClicked();
    }

    /// <summary>
    /// Online the list is reloaded from page 1; offline only the no-network notice is shown and the
    /// list stays as it is.
    /// </summary>
    public void BtnReInitMenuProjectList()
    {
        if (GameMain.CheckInternet())
        {
            _currentPage = 1;
            UpdateInit();
        }
        else
        {
            _unInternetTipsObj.SetActive(true);
           
        }
    }
}
