/*
 * Drives the system project list panel. When the panel opens, rows come either from the server
 * (list_house, which also refreshes the PlayerPrefs copy) or, offline, from that cached copy. They
 * are narrowed by a case-insensitive title keyword and then by a style id, or by a brand id in
 * owner mode, and only rows that carry a new_androidmodel file are kept. The result is handed to
 * the SystemProjectList pager, and one page of grid items is instantiated from it. The style and
 * floor pickers are fetched and cached the same way. Choosing a style, order or floor stores its
 * id, clears _isInit and resets the page, so the next open sends those ids to the server.
 * _scrollViewControlData must be filled before either filter method runs.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class SystemProjectPanel : MonoBehaviour
{

    public GameObject _mainMenuObj;

    public GameObject _systemProjectPanelObj;//系统方案面板
    public GameObject _modelHouseProjectPanelObj;//户型方案面板
    public GameObject _companyInfoPanleObj;//公司信息面板
    public GameObject _productPanleObj;//在售家具面板
    public GameObject _samplePanleObj;//在售家装面板

    public GameObject _unInternetTipsObj;//未连接互联网提示UI

    public GameObject _systemProjectListGridObj;
    public UIInput _inputSearchSystemProjectObj;//搜索系统方案输入框UI
    public GameObject _searchPanelObj;//搜索面板UI

    public GameObject _classUIObj;
    public GameObject _classUIGridObj;

    /// <summary>
    /// Set on the first open so the list loads only once. Filter choices and
    /// BtnReInitSystemProjectList clear it to force another load.
    /// </summary>
    bool _isInit=false;
    public SystemProjectList _systemProjectListObj;
    public static string CurrentSelectedSystemProjectClassId = "";//当前选择的产品大类id
    /// <summary>
    /// Rows left after the title keyword filter. SystemProjectStyleInit and OwnerProjectStyleInit
    /// read it, so it has to be assigned before either one is called.
    /// </summary>
    List<object> _scrollViewControlData;
    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;

    /// <summary>
    /// Static, so the page number is shared across instances. Every filter change and a new search
    /// set it back to 1, and InitSystemProject stores the page taken from the clicked page button.
    /// </summary>
    public static int _currentPage = 1;//当前分页
    public static string _kw = "";//搜索关键字

    /// <summary>
    /// Rows currently listed. The style or brand filter replaces this list, and SystemProjectsLoad
    /// then narrows it to rows that have a model file.
    /// </summary>
    public List<object> _productData;
    public ModelHouseThumb _modelHouseThumbObj;//系统方案大图查看器

    public GameObject _btnOwnProjectObj;//我己经拥有按钮
    public GameObject _btnOpenStylePanelObj;//打开风格面板按钮
    public GameObject _btnOpenOrderPanelObj;//打开样式面板按钮
    public GameObject _btnOpenFloorPanelObj;//打开空间面板按钮

    public GameObject _styleListPanelObj;//风格列表面板UI
    public GameObject _styleListGridObj;
    public GameObject _orderListPanelObj;//样式列表面板UI
    public GameObject _floorListPanelObj;//空间列表面板UI
    public GameObject _floorListGridObj;

    bool _isStyleListInit=false;//风格列表是否初始化
    bool _isFloorListInit=false;//空间列表是否初始化

    /// <summary>
    /// Ids sent as styleid, orderid and floorid in the list_house request. Each stays "0" until its
    /// picker is used, and a choice replaces it with the clicked button's object name.
    /// </summary>
    string _styleId="0";
    string _orderId="0";
    string _floorId="0";

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 点击系统方案面板
    /// </summary>
    public void BtnSystemProjectPanelOnClicked()
    {
        // The keyword is read before the panel switch; on the first open it filters the freshly
        // loaded rows.
        string kw = _inputSearchSystemProjectObj.value.ToString().Trim();
        Menu._currentMenuPage = MenuPgae.SystemProject;//记录当前面板
        // Only this panel stays visible among the main menu and its sibling panels.
        _mainMenuObj.SetActive(false);
        _systemProjectPanelObj.SetActive(true);
        _modelHouseProjectPanelObj.SetActive(false);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(false);
        // Data is loaded only when _isInit is false. Later opens just show the grid that was
        // already built.
        if (!_isInit)
        {
            _isInit=true;
            // Offline, rows come from the SystemModel copy saved by the last successful
            // GetInitySystemProject. Online, they are fetched again and that copy is overwritten.
            if (!GameMain.CheckInternet())
            {
                SystemProjectDeviceInit(kw);
            }
            else
            {
                StartCoroutine(GetInitySystemProject(kw));
            }
        }
    }

    /// <summary>
    /// 回车搜索系统方案
    /// </summary>
    public void InputSearchSystemProjectOnSubmited()
    {
        // A new search always starts from the first page.
        _currentPage = 1;
        string kw = _inputSearchSystemProjectObj.value.ToString().Trim();
        _kw = kw;
        // Searching filters only the cached rows and sends no request, so the results reflect the
        // last successful download.
        SystemProjectDeviceInit(kw);
    }

    /// <summary>
    /// 打开搜索面板
    /// </summary>
    public void BtnSearchSystemProjectOnClicked()
    {
        _classUIObj.SetActive(false);
        _searchPanelObj.SetActive(true);
    }

    /// <summary>
    /// 关闭搜索面板
    /// </summary>
    public void BtnCloseSearchPanelOnClicked()
    {
        // The page is reset only when a keyword was typed. Closing with an empty box keeps the
        // current page.
        if (!string.IsNullOrEmpty(_inputSearchSystemProjectObj.value))
        {
            _currentPage = 1;
        }
        _inputSearchSystemProjectObj.value = "";
        _kw = "";
        _searchPanelObj.SetActive(false);
        _classUIObj.SetActive(true);
        // The box was just cleared, so kw is empty and the reload lists every cached row that
        // passes the style or brand filter.
        string kw = _inputSearchSystemProjectObj.value.ToString().Trim();
        SystemProjectDeviceInit(kw);
    }

    /// <summary>
    /// Offline and search path. It reads the cached rows, applies the keyword, stores the result in
    /// _scrollViewControlData and then hands off to the style filter or the owner brand filter,
    /// depending on Menu._onwerSystemProjectProject.
    /// </summary>
    void SystemProjectDeviceInit(string kw = "")
    {
        List<object> systemProjectList=new List<object> ();
        //从定制存储中读取数据
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(String.Format("SystemModel", ""))))
        {
            print(PlayerPrefs.GetString(String.Format("SystemModel", "")));
            systemProjectList = Json.Deserialize(PlayerPrefs.GetString(String.Format("SystemModel", ""))) as List<object>;
        }

        //搜索
        List<object> keywordMatches = new List<object>();
        if (!string.IsNullOrEmpty(kw))
        {
            // Every row must be a dictionary with a title key. The match is a case-insensitive
            // substring test on the trimmed title, so kw "loft" matches "Modern Loft A".
            foreach (Dictionary<string, object> m in systemProjectList)
            {
                if (m["title"].ToString().Trim().ToLower().Contains(kw.ToLower()))
                {
                    keywordMatches.Add(m);
                }
            }
            
        }
        else
        {
            // With no keyword, the same list object is passed on as-is, not a copy.
            keywordMatches = systemProjectList;
        }
        _scrollViewControlData = keywordMatches;
        if (!Menu._onwerSystemProjectProject)
        {
            SystemProjectStyleInit(Menu._systemProjectStyleId, Menu._systemProjectStyleName);
        }
        else
        {
            OwnerProjectStyleInit(Menu._systemProjectStyleId);
        }
    }

    /// <summary>
    /// 获取系统方案列表数据
    /// </summary>
    /// <param name="kw"></param>
    /// <returns></returns>
    IEnumerator GetInitySystemProject(string kw="")
    {
        // Asks for up to 1000 rows on page 1 in a single request; keyword, style and paging are
        // then applied locally. The three filter ids come from _styleId, _orderId and _floorId.
        var url = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}&styleid={6}&orderid={7}&floorid={8}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"),0,1,1000,0,_styleId,_orderId,_floorId);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        // The coroutine resumes once the request finishes or fails.
        yield return www.Send();
        if (www.error == null)
        {
            string result = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(result);
            Dictionary<string, object> ht = Json.Deserialize(result) as Dictionary<string, object>;
            // A body of "0" means failure and carries msg; "1" means success and carries rows. Any
            // other body value does nothing.
            string body = ht["body"].ToString().Trim();
            if (body== "0")
            {
                Debug.Log("获取系统方案列表失败");
                Debug.Log(ht["msg"].ToString().Trim());
            }
            else if (body== "1")
            {
                Debug.Log("获取系统方案列表成功");
                // rows is serialized back to JSON text so it can be cached as a string and parsed
                // the same way offline.
                string info = Json.Serialize(ht["rows"]);
                print(info);
                //缓存定制数据
                PlayerPrefs.SetString(String.Format("SystemModel", ""), info);

                List<object> systemProjectList = Json.Deserialize(info) as List<object>;
                print(systemProjectList.Count);
                //搜索
                List<object> keywordMatches = new List<object>();
                // The same keyword filter as SystemProjectDeviceInit, applied to the freshly
                // downloaded rows.
                if (!string.IsNullOrEmpty(kw))
                {
                    foreach(Dictionary<string,object> m in systemProjectList)
                    {
                        if (m["title"].ToString().Trim().ToLower().Contains(kw.ToLower()))
                        {
                            keywordMatches.Add(m);
                        }
                    }
                    
                }
                else
                {
                    keywordMatches = systemProjectList;
                }
                _scrollViewControlData = keywordMatches;
                print(Menu._onwerSystemProjectProject);
                if (!Menu._onwerSystemProjectProject)
                {
                    SystemProjectStyleInit(Menu._systemProjectStyleId, Menu._systemProjectStyleName);
                }
                else
                {
                    OwnerProjectStyleInit(Menu._systemProjectStyleId);
                }
                
            }
        }
        else
        {
            // On a network error nothing is rebuilt. Because _isInit is already true, only a
            // filter choice or BtnReInitSystemProjectList sends another request.
            Debug.Log("Error during upload: " + www.error);
        }

    }

    /// <summary>
    /// 产品列表数据绑定
    /// </summary>
    /// <param name="projects"></param>
    void SystemProjectsLoad(List<object> projects)
    {
        //1:清除UI对象
        for (int i = 0; i < _systemProjectListGridObj.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink inside
            // the loop and every old child gets removed.
            Destroy(_systemProjectListGridObj.transform.GetChild(i).gameObject);
        }
        _systemProjectListGridObj.SetActive(true);

        List<object> androidModelProjects = new List<object>();


        foreach (Dictionary<string, object> m in projects)
        {
            // Rows with an empty new_androidmodel are dropped and never listed. Each row must
            // contain this key, or the indexer throws.
            if (!string.IsNullOrEmpty(m["new_androidmodel"].ToString().Trim()))
            {
                androidModelProjects.Add(m);
            }
        }


        this._productData = androidModelProjects; //方案数据源


        //设置位置列表
        _scrollViewControlCurrentItem = 0;//当前页
        // Set to 11 here, but the page size actually used for slicing is
        // _systemProjectListObj._perNumber.
        _scrollViewControlPerNum = 11;//条/页

        // The pager gets the filtered rows and the current page. After Init, the button at
        // _currentPageIndex is relabelled with _currentPage and used to build that page.
        _systemProjectListObj._productData = _productData;
        _systemProjectListObj.Init(_currentPage);
        print(_currentPage);
        print(_systemProjectListObj._currentPageIndex);
        // When the pager has no page buttons, the grid is left cleared.
        if (_systemProjectListObj._pagePanelObj.transform.childCount > 0)
        {
            _systemProjectListObj._pagePanelObj.transform.GetChild(_systemProjectListObj._currentPageIndex).gameObject.GetComponentInChildren<UILabel>().text = _currentPage.ToString().Trim();
            InitSystemProject(_systemProjectListObj._pagePanelObj.transform.GetChild(_systemProjectListObj._currentPageIndex).gameObject);
        }
    }

    /// <summary>
    /// Builds the grid for the page number shown on btnPage's label, wires each item's thumbnail
    /// button, then stores that page and re-initialises the pager with it.
    /// </summary>
    public void InitSystemProject(GameObject btnPage)
    {
        //清除旧列表
        for (int i = 0; i < _systemProjectListGridObj.transform.childCount; i++)
        {
            Destroy(_systemProjectListGridObj.transform.GetChild(i).gameObject);
        }

        // Start index is (page - 1) * perNumber; page 3 with 11 per page starts at row 22. The
        // loop stops at the smaller of start + perNumber and the row count, so with 25 rows page 3
        // shows rows 22 to 24. The label must parse as an int, or int.Parse throws.
        int _currentPageNumber = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text) - 1) * _systemProjectListObj._perNumber;

        //生成产品UI列表
        for (int n = _currentPageNumber; n < (_currentPageNumber + _systemProjectListObj._perNumber < _systemProjectListObj._productData.Count ? _currentPageNumber + _systemProjectListObj._perNumber : _systemProjectListObj._productData.Count); n++)
        {
            // Each row needs itemid, title, new_androidmodel, new_androidmodel_md5, gold_coins,
            // thumb, thumb_md5, thumb1 to thumb4 and favoriteid. A missing key throws
            // KeyNotFoundException.
            Dictionary<string, object> projectRow = _systemProjectListObj._productData[n] as Dictionary<string, object>;
            GameObject tempObj = Instantiate(Resources.Load("SystemProjectGrid")) as GameObject;
            // Assigning parent keeps the world transform, so the local scale is reset to one
            // afterwards to keep the item at prefab size inside the grid.
            tempObj.transform.parent = _systemProjectListGridObj.transform;
            tempObj.transform.localScale = Vector3.one;
            tempObj.GetComponent<HouseModelGrid>().ID = projectRow["itemid"].ToString().Trim();
            tempObj.GetComponent<HouseModelGrid>().Name = projectRow["title"].ToString().Trim();
            tempObj.GetComponent<HouseModelGrid>()._fileurl = projectRow["new_androidmodel"].ToString().Trim();
            tempObj.GetComponent<HouseModelGrid>()._fileurlMD5 = projectRow["new_androidmodel_md5"].ToString().Trim();
            float price = float.Parse(projectRow["gold_coins"].ToString().Trim(), System.Globalization.CultureInfo.InvariantCulture);
            tempObj.GetComponent<HouseModelGrid>()._imgUrl = projectRow["thumb"].ToString().Trim();
            tempObj.GetComponent<HouseModelGrid>()._imgMD5 = projectRow["thumb_md5"].ToString().Trim();
            //在gird中保存大图
            if (!string.IsNullOrEmpty(projectRow["thumb"].ToString().Trim()) && projectRow["thumb"].ToString().Trim() != "False")
            {
                tempObj.GetComponent<HouseModelGrid>()._thumbes.Add(projectRow["thumb"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(projectRow["thumb1"].ToString().Trim()) && projectRow["thumb1"].ToString().Trim() != "False")
            {
                tempObj.GetComponent<HouseModelGrid>()._thumbes.Add(projectRow["thumb1"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(projectRow["thumb2"].ToString().Trim()) && projectRow["thumb2"].ToString().Trim() != "False")
            {
                tempObj.GetComponent<HouseModelGrid>()._thumbes.Add(projectRow["thumb2"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(projectRow["thumb3"].ToString().Trim()) && projectRow["thumb3"].ToString().Trim() != "False")
            {
                tempObj.GetComponent<HouseModelGrid>()._thumbes.Add(projectRow["thumb3"].ToString().Trim());
            }
            if (!string.IsNullOrEmpty(projectRow["thumb4"].ToString().Trim()) && projectRow["thumb4"].ToString().Trim() != "False")
            {
                tempObj.GetComponent<HouseModelGrid>()._thumbes.Add(projectRow["thumb4"].ToString().Trim());
            }
            

            //设置标题
            tempObj.GetComponent<HouseModelGrid>()._lblTitle.text = projectRow["title"].ToString().Trim();

            // A non-empty favoriteid shows the item's favourite toggle as on.
            if (!string.IsNullOrEmpty(projectRow["favoriteid"].ToString().Trim()))//收藏按钮
            {
                tempObj.GetComponent<HouseModelGrid>()._btnFavorObj.value = true;
            }
            else
            {
                tempObj.GetComponent<HouseModelGrid>()._btnFavorObj.value = false;
            }

            //绑定查看户型图片按钮
            EventDelegate openThumbOnClicked = new EventDelegate(this, "BtnOpenThumbListOnClicked");
            // parameters[0] is the GameObject argument of BtnOpenThumbListOnClicked, so a click
            // passes in this grid item and its collected images.
            openThumbOnClicked.parameters[0].obj = tempObj;
            tempObj.GetComponent<HouseModelGrid>()._btnOpenThumbObj.GetComponent<UIButton>().onClick.Add(openThumbOnClicked);
        }

        // Lays out the newly created items in the grid straight away.
        _systemProjectListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _systemProjectListGridObj.GetComponent<UIGrid>().Reposition();
        // The clicked page becomes the current page, and the pager is rebuilt around it.
        _currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
        _systemProjectListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
    }

    /// <summary>
    /// 判断系统方案文件是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    bool IsProjectExists(string item)
    {

        // Checks for persistentDataPath/SystemProject/item.xml. It creates the folder as a side
        // effect, so later writes there do not fail on a missing directory.
        string projectPath = string.Format("{0}/SystemProject", Application.persistentDataPath);
        //检查文件夹是否存在，不存在则生成此文件夹
        if (!Directory.Exists(projectPath))
        {
            Directory.CreateDirectory(projectPath);
        }
        print(projectPath + "//" + item + ".xml");
        //检查目标文件是否存在
        if (!new FileInfo(projectPath + "//" + item + ".xml").Exists)
        {
            Debug.Log(item + "方案未下载");
            return false;
        }
        return true;
    }

    /// <summary>
    /// 从服务器加载系统产品
    /// </summary>
    /// <param name="url"></param>
    /// <param name="project"></param>
    /// <returns></returns>
    IEnumerator DownloadProjectFileFromServe(string url, Dictionary<string, object> project)
    {
        print(url);
        // Downloads the project file, saves it as itemid.xml under SystemProject, then adds a
        // Menu/SystemProject item to the grid and wires it to this object's ProjectClassManage.
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            // On a download error the message is only printed; no file is written and no item is
            // added.
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)//下载完成
                {
                    byte[] res = www.bytes;
                    int fileLength = res.Length;
                    // The whole response is written. An existing file with the same itemid is
                    // overwritten.
                    CreateModelFile(string.Format("{0}/SystemProject", Application.persistentDataPath), project["itemid"].ToString().Trim() + ".xml", res, fileLength);
                    GameObject tempObj = Instantiate(Resources.Load("Menu/SystemProject")) as GameObject;
                    tempObj.name = project["itemid"].ToString().Trim();
                    tempObj.transform.parent = _systemProjectListGridObj.transform;
                    tempObj.transform.localScale = Vector3.one;
                    tempObj.GetComponent<SystemProject>()._menuObj = this.gameObject;
                    tempObj.GetComponent<SystemProject>()._projectId = project["itemid"].ToString().Trim();
                    tempObj.GetComponent<SystemProject>()._imgUrl = project["thumb"].ToString().Trim();
                    tempObj.GetComponent<SystemProject>()._projectClass = project["catid"].ToString().Trim();//设置方案大类
                    tempObj.GetComponentInChildren<UIInput>().value = project["title"].ToString().Trim();

                    //打开方案分类面板
                    tempObj.GetComponent<SystemProject>()._lblAreaNameObj.text = project["areaname"].ToString().Trim();
                    //绑定按钮
                    EventDelegate projectClassManageOnClicked = new EventDelegate(this.GetComponent<ProjectClassManage>(), "BtnProjectClassManageOnClicked");
                    // The handler runs on the ProjectClassManage component of this same GameObject
                    // and receives the new item as its argument.
                    projectClassManageOnClicked.parameters[0].obj = tempObj;
                    tempObj.GetComponent<SystemProject>()._btnProjectClassManageObj.GetComponent<UIButton>().onClick.Add(projectClassManageOnClicked);

                    _systemProjectListGridObj.GetComponent<UIGrid>().repositionNow = true;
                    _systemProjectListGridObj.GetComponent<UIGrid>().Reposition();


                    yield break;

                }
            }
            else { print(www.error); }
        }
        catch (Exception e)
        {
            // Exceptions thrown while saving or building the item are logged and not rethrown, so
            // the coroutine simply ends.
            Debug.Log(e.Data);
        }

    }

    /// <summary>
    /// 保存本地模型资源文件方法
    /// path:文件路径； name:文件名称； info:二进制流数据；length:文件长度
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息  
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create creates the file or truncates an existing one, then the first length
        // bytes of info are written. Callers pass the full array length.
        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);//将二进制流数据，写入本地
        fs.Close();//关闭文件流  
        fs.Dispose();//释放对象   
    }

    /// <summary>
    /// 打开系统方案大图查看器
    /// </summary>
    public void BtnOpenThumbListOnClicked(GameObject o)
    {
        // The viewer receives the image list gathered for this item in InitSystemProject.
        _modelHouseThumbObj.Init(o.GetComponent<HouseModelGrid>()._thumbes);
    }

    /// <summary>
    /// 选择系统方案风格
    /// </summary>
    /// <param name="o"></param>
    public void BtnSellectSystemProjectStyleOnClicked(GameObject o)
    {
        // Leaves owner mode, so later reloads filter by style instead of brand.
        Menu._onwerSystemProjectProject = false;
        Menu._systemProjectStyleId = o.name;
        Menu._systemProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        _currentPage = 1;
        // Re-filters the current keyword result locally without a server request.
        SystemProjectStyleInit(Menu._systemProjectStyleId, Menu._systemProjectStyleName);
    }

    /// <summary>
    /// Keeps rows whose comma-separated styleid list contains styleId exactly: "3,12" matches "12"
    /// but not "1". Entries are not trimmed, so "3, 12" does not match "12". The label 全部 skips
    /// filtering and keeps every row.
    /// </summary>
    public void SystemProjectStyleInit(string styleId,string styleName)
    {
        print(styleId);
        print(styleName);
        List<object> systemProjectList = _scrollViewControlData;
        List<object> newResultPageList = new List<object>();
        //根据不同类别进行查询
        if (styleName != "全部")
        {
            foreach (Dictionary<string, object> m in systemProjectList)
            {
                string[] strs = m["styleid"].ToString().Trim().Split(new char[] { ',' });
                List<string> strList = new List<string>(strs);
                if (strList.Contains(styleId))
                {
                    newResultPageList.Add(m);
                }
            }
             
        }
        else
        {
            // The same list object is passed on, not a copy.
            newResultPageList = systemProjectList;
        }

        _productData = newResultPageList;
        SystemProjectsLoad(_productData);
    }

    /// <summary>
    /// 切换到我己拥有面板
    /// </summary>
    /// <param name="o"></param>
    public void BtnOwnerProjectOnClicked(GameObject o)
    {
        // Enters owner mode. The button's name is stored as Menu._systemProjectStyleId and used as
        // the brand id for this and later reloads.
        Menu._onwerSystemProjectProject = true;
        Menu._systemProjectStyleId = o.name;
        Menu._systemProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        _btnOpenStylePanelObj.GetComponent<UILabel>().text = Menu._systemProjectStyleName;
        _currentPage = 1;
        OwnerProjectStyleInit(o.name);
        BtnCloseStyleListPanelOnClicked();
    }


    /// <summary>
    /// Works like the style filter but on the brandid field, with no show-all case. A row is kept
    /// only when its comma-separated brandid list contains brandId exactly.
    /// </summary>
    public void OwnerProjectStyleInit(string brandId)
    {
        List<object> systemProjectList = _scrollViewControlData;
        List<object> newResultPageList = new List<object>();
        foreach (Dictionary<string, object> m in systemProjectList)
        {
            string[] strs = m["brandid"].ToString().Trim().Split(new char[] { ',' });
            List<string> strList = new List<string>(strs);
            if (strList.Contains(brandId))
            {
                newResultPageList.Add(m);
            }
        }
        _productData = newResultPageList;
        SystemProjectsLoad(_productData);
    }


    /// <summary>
    /// 打开风格面板
    /// </summary>
    public void BtnOpenStyleListPanelOnClicked()
    {
        // Closing the other two pickers keeps only one of the style, order and floor panels open
        // at a time.
        BtnCloseFloorListPanelOnClicked();
        BtnCloseOrderListPanelOnClicked();
        _styleListPanelObj.SetActive(true);
        // Buttons are built only once. _isStyleListInit is set inside StyleListInit, so a failed
        // request or an empty cache leaves it false and the next open tries again.
        if (!_isStyleListInit)
        {
            if (GameMain.CheckInternet())
            {
                StartCoroutine(GetStyleList());
            }
            else
            {
                // Offline, the styles come from the copy cached by GetStyleList; if nothing was
                // cached yet, the panel stays empty until it is opened online.
                List<object> styles = Json.Deserialize(PlayerPrefs.GetString(String.Format("HomeStyle", ""))) as List<object>;
                if (styles == null) return;
                print(styles.Count);
                StyleListInit(styles);
            }
        }
    }

    /// <summary>
    /// 关闭风格面板
    /// </summary>
    public void BtnCloseStyleListPanelOnClicked()
    {
        _styleListPanelObj.SetActive(false);
    }

    IEnumerator GetStyleList()
    {
        // Same request shape as the project list, on the style endpoint. The rows are cached under
        // HomeStyle for offline opens.
        var url = string.Format("{0}/app/house/list_house_style.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"),0,1,1000,1);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error == null)
        {
            string result = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(result);
            Dictionary<string, object> ht = Json.Deserialize(result) as Dictionary<string, object>;
            string body = ht["body"].ToString().Trim();
            if (body== "0")
            {
                Debug.Log("获取风格列表失败");
                Debug.Log(ht["msg"].ToString().Trim());
            }
            else if (body== "1")
            {
                Debug.Log("获取风格列表成功");
                string info = Json.Serialize(ht["rows"]);
                print(info);
                PlayerPrefs.SetString(String.Format("HomeStyle", ""), info);
                List<object> styles = Json.Deserialize(info) as List<object>;
                print(styles.Count);
                StyleListInit(styles);
            }
        }
        else
        {
            Debug.Log("Error during upload: " + www.error);
        }

    }

    /// <summary>
    /// Adds one BtnStyle button per row, named by id and labelled by catname, and
    /// BtnSellectStyleIdOnClicked reads both back. The grid is never cleared here, so the
    /// _isStyleListInit guard limits it to a single call.
    /// </summary>
    private void StyleListInit(List<object> styles)
    {

        foreach (object m in styles)
        {
            Dictionary<string, object> style = m as Dictionary<string, object>;
            GameObject tempObj = Instantiate(Resources.Load("BtnStyle")) as GameObject;
            tempObj.name = style["id"].ToString().Trim();
            tempObj.transform.parent = _styleListGridObj.transform;
            tempObj.transform.localScale = Vector3.one;
            tempObj.GetComponentInChildren<UILabel>().text = style["catname"].ToString().Trim();
            EventDelegate styleOnClicked = new EventDelegate(this, "BtnSellectStyleIdOnClicked");
            styleOnClicked.parameters[0].obj = tempObj;
            tempObj.GetComponent<UIButton>().onClick.Add(styleOnClicked);
        }
        _styleListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _styleListGridObj.GetComponent<UIGrid>().Reposition();
        _isStyleListInit = true;
    }

    /// <summary>
    /// 选择风格
    /// </summary>
    /// <param name="o"></param>
    public void BtnSellectStyleIdOnClicked(GameObject o)
    {
        //初始化系统方案面板
        Menu._onwerSystemProjectProject = false;
        Menu._systemProjectStyleId = o.name;
        Menu._systemProjectStyleName = o.GetComponentInChildren<UILabel>().text;
        _styleId = o.name;
        // Choosing 全部 puts the default 风格 caption back on the style button; any other choice shows
        // the style's name.
        _btnOpenStylePanelObj.GetComponent<UILabel>().text = o.GetComponentInChildren<UILabel>().text == "全部" ? "风格" : o.GetComponentInChildren<UILabel>().text;
        // Clearing _isInit makes the panel-open call load again, with the new _styleId online or
        // from the cache offline.
        _isInit = false;
        _currentPage = 1;
        BtnSystemProjectPanelOnClicked();
        BtnCloseStyleListPanelOnClicked();
    }



    /// <summary>
    /// 打开样式面板
    /// </summary>
    public void BtnOpenOrderListPanelOnClicked()
    {
        BtnCloseFloorListPanelOnClicked();
        BtnCloseStyleListPanelOnClicked();
        _orderListPanelObj.SetActive(true);
        
    }

    /// <summary>
    /// 关闭样式面板
    /// </summary>
    public void BtnCloseOrderListPanelOnClicked()
    {
        _orderListPanelObj.SetActive(false);
    }

    /// <summary>
    /// 选择样式
    /// </summary>
    /// <param name="o"></param>
    public void BtnSellectOrderIdOnClicked(GameObject o)
    {
        // This id is sent as orderid in the next list_house request.
        _orderId = o.name;
        _btnOpenOrderPanelObj.GetComponent<UILabel>().text = o.GetComponentInChildren<UILabel>().text;
        _isInit = false;
        _currentPage = 1;
        BtnSystemProjectPanelOnClicked();
        BtnCloseOrderListPanelOnClicked();
    }


    /// <summary>
    /// 打开空间列表面板
    /// </summary>
    public void BtnOpenFloorListPanelOnClicked()
    {
        BtnCloseStyleListPanelOnClicked();
        BtnCloseOrderListPanelOnClicked();
        _floorListPanelObj.SetActive(true);
        // Same once-only build as the style picker, guarded by _isFloorListInit.
        if (!_isFloorListInit)
        {
            if (GameMain.CheckInternet())
            {
                StartCoroutine(GetFloorList());
            }
            else
            {
                // The offline copy is read from HouseFloor. With nothing cached the panel stays
                // empty and the flag stays false.
                List<object> floores = Json.Deserialize(PlayerPrefs.GetString(String.Format("HouseFloor", ""))) as List<object>;
                if (floores == null) return;
                print(floores.Count);
                FloorListInit(floores);
            }
        }
    }

    /// <summary>
    /// 关闭空间面板
    /// </summary>
    public void BtnCloseFloorListPanelOnClicked()
    {
        _floorListPanelObj.SetActive(false);
    }

    IEnumerator GetFloorList()
    {
        // Same request shape as the style list, on the floor endpoint. The rows are cached under
        // HouseFloor.
        var url = string.Format("{0}/app/house/list_house_floor.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"),0,1,1000,2);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error == null)
        {
            string result = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(result);
            Dictionary<string, object> ht = Json.Deserialize(result) as Dictionary<string, object>;
            string body = ht["body"].ToString().Trim();
            if (body== "0")
            {
                Debug.Log("获取空间列表失败");
                Debug.Log(ht["msg"].ToString().Trim());
            }
            else if (body== "1")
            {
                Debug.Log("获取空间列表成功");
                string info = Json.Serialize(ht["rows"]);
                print(info);
                PlayerPrefs.SetString(String.Format("HouseFloor", ""), info);
                List<object> floores = Json.Deserialize(info) as List<object>;
                print(floores.Count);
                FloorListInit(floores);
            }
        }
        else
        {
            Debug.Log("Error during upload: " + www.error);
        }

    }
    /// <summary>
    /// Adds one BtnFloor button per row, named by id and labelled by the name field. Each click
    /// passes its button to BtnSellectFloorIdOnClicked.
    /// </summary>
    private void FloorListInit(List<object> floores)
    {

        foreach (object m in floores)
        {
            Dictionary<string, object> floor = m as Dictionary<string, object>;
            GameObject tempObj = Instantiate(Resources.Load("BtnFloor")) as GameObject;
            tempObj.name = floor["id"].ToString().Trim();
            tempObj.transform.parent = _floorListGridObj.transform;
            tempObj.transform.localScale = Vector3.one;
            tempObj.GetComponentInChildren<UILabel>().text = floor["name"].ToString().Trim();
            EventDelegate floorOnClicked = new EventDelegate(this, "BtnSellectFloorIdOnClicked");
            floorOnClicked.parameters[0].obj = tempObj;
            tempObj.GetComponent<UIButton>().onClick.Add(floorOnClicked);

        }
        _floorListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _floorListGridObj.GetComponent<UIGrid>().Reposition();
        _isFloorListInit = true;
    }

    /// <summary>
    /// 选择类别
    /// </summary>
    /// <param name="o"></param>
    public void BtnSellectFloorIdOnClicked(GameObject o)
    {
        _floorId = o.name;
        // Choosing 全部 puts the default 楼层 caption back on the floor button.
        _btnOpenFloorPanelObj.GetComponent<UILabel>().text = o.GetComponentInChildren<UILabel>().text == "全部" ? "楼层" : o.GetComponentInChildren<UILabel>().text;
        _isInit = false;
        _currentPage = 1;
        BtnSystemProjectPanelOnClicked();
        BtnCloseFloorListPanelOnClicked();
    }


    //从服务器重新初始化户型列表
    public void BtnReInitSystemProjectList()
    {
        // Reloading is online only: it clears the load flag and page and fetches again. Offline,
        // the no-internet tip is shown and the current list is kept.
        if (GameMain.CheckInternet())
        {
            _isInit = false;
            _currentPage = 1;
            BtnSystemProjectPanelOnClicked();
        }
        else
        {
            _unInternetTipsObj.SetActive(true);
        }
    }






}
