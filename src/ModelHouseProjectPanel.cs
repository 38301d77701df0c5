/*
 * Shows the model-house scheme panel and fills its paged scheme list. The first click on the panel
 * button loads the list rows and puts them in _modelHouseProjectListObj._productData. When online
 * the rows come from the server and are cached in PlayerPrefs; when offline they come from that
 * cache. InitModelHouseProject then builds page 1. Each row on a page is backed by a file
 * itemid.xml under persistentDataPath/ModelHouseProject: a copy matching the server MD5 gets its
 * grid row at once, while a missing or stale one is downloaded first and its row is added when the
 * download ends. _currentPage ties those late rows to the page still shown.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Start must run before any list is built, because every rebuild restores the scroll view to the
/// position and clip offset that Start records.
/// </summary>
public class ModelHouseProjectPanel : MonoBehaviour {
    public GameObject _mainMenuObj;
    public GameObject _systemProjectPanelObj;
    public GameObject _modelHouseProjectPanelObj;
    public GameObject _companyInfoPanleObj;
    public GameObject _productPanleObj;
    public GameObject _samplePanleObj;
    public GameObject _modelHouseProjectListGridObj;
    //搜索样板房方案
    public UIInput _inputSearchModelHouseProjectObj;
    /// <summary>
    /// Set on the first panel click, before any loading starts, so the list is fetched only once; a
    /// request that fails is not repeated by later clicks.
    /// </summary>
    public bool _isInit = false;
    public ModelHouseProjectList _modelHouseProjectListObj;
    /// <summary>
    /// Recorded in Start and written back on each rebuild, so a fresh list starts scrolled to the
    /// top.
    /// </summary>
    private Vector3 _modelHouseProjectGridParentStartLocalPos;
    private Vector2 _modelHouseProjectGridParentClippingOffset;

    // Use this for initialization
    void Start() {
        _modelHouseProjectGridParentStartLocalPos = _modelHouseProjectListGridObj.transform.parent.localPosition;
        _modelHouseProjectGridParentClippingOffset = _modelHouseProjectListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset;
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Switches to this panel by hiding the five other panels, then on the first call only loads
    /// the list: offline from the PlayerPrefs cache, online through GetInityModelHouseProject.
    /// </summary>
    public void BtnModelHouseProjectPanelOnClicked() {
        _mainMenuObj.SetActive(false);
        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(true);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(false);

        if (_isInit == false) {
            _isInit = true;

            if (GameMain.CheckInternet() == false) {
                // Destroy is deferred to the end of the frame, so childCount stays fixed during
                // this loop and every old row is reached.
                for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
                    GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
                }
                _modelHouseProjectListGridObj.SetActive(true);

                // Written by GetInityModelHouseProject after a successful request; a missing or
                // empty entry leaves an empty list, so no page is built.
                string _projectsJsonString = PlayerPrefs.GetString("ModelHouseProject");
                List<object> _projectdata = new List<object>();
                if (!string.IsNullOrEmpty(_projectsJsonString)) {
                    _projectdata = Json.Deserialize(_projectsJsonString) as List<object>;
                }
                _currentPage = 1;

                _modelHouseProjectListObj._productData = _projectdata;
                _modelHouseProjectListObj.Init(1);
                for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
                    GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
                }
                _modelHouseProjectListGridObj.transform.parent.localPosition = _modelHouseProjectGridParentStartLocalPos;
                _modelHouseProjectListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _modelHouseProjectGridParentClippingOffset;
                // The first child of _pagePanelObj is passed as the page button; its UILabel text
                // must parse as the page number InitModelHouseProject builds.
                if (_projectdata.Count > 0) {
                    InitModelHouseProject(_modelHouseProjectListObj._pagePanelObj.transform.GetChild(0).gameObject);
                }
            } else {
                StartCoroutine(GetInityModelHouseProject());
            }
        }
    }
    /// <summary>
    /// Online counterpart of the offline branch above: clears the grid, requests the list, caches
    /// it and builds page 1.
    /// </summary>
    private IEnumerator GetInityModelHouseProject() {
        for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
            GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
        }
        _modelHouseProjectListGridObj.SetActive(true);
        // Waiting to the end of the frame lets the destroyed rows actually go before the request
        // is sent.
        yield return new WaitForEndOfFrame();

        //获取方案列表
        string queryString =
            string.Format("{0}/app/fangan/list_fangan_sample.php?companyid={1}&page={2}&rows={3}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 1, 1000);
        print(queryString);

        // Asks for page 1 with up to 1000 rows, so the whole list arrives at once and paging by
        // _perNumber is done locally.
        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(queryString);
        yield return www.Send();
        // On a transport error the coroutine only logs and ends; the grid stays empty and the
        // cache is left as it was.
        if (www.error != null) {
            Debug.Log("Error during upload: " + www.error);
            yield break;
        }

        string _response = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
        print(_response);
        Dictionary<string, object> retval = Json.Deserialize(_response) as Dictionary<string, object>;
        // body "0" means failure and logs msg, "1" means success; any other value ends the
        // coroutine with nothing shown.
        string body = (retval["body"]).ToString().Trim();
        if (body == "0") {
            Debug.Log("获取系统方案列表失败");
            Debug.Log(retval["msg"].ToString().Trim());
            yield break;
        } else if (body == "1") {
            Debug.Log("获取系统方案列表成功");
            // rows is turned back into a JSON string so the same text can be cached and then
            // parsed into a list of row dictionaries.
            string _rows = Json.Serialize(retval["rows"]);
            print(_rows);
            // This is the cache the offline branch of BtnModelHouseProjectPanelOnClicked reads.
            PlayerPrefs.SetString("ModelHouseProject", _rows);

            List<object> _projectdata = Json.Deserialize(_rows) as List<object>;
            _currentPage = 1;

            _modelHouseProjectListObj._productData = _projectdata;
            _modelHouseProjectListObj.Init(1);
            for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
                GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
            }
            _modelHouseProjectListGridObj.transform.parent.localPosition = _modelHouseProjectGridParentStartLocalPos;
            _modelHouseProjectListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _modelHouseProjectGridParentClippingOffset;
            if (_projectdata.Count > 0) {
                InitModelHouseProject(_modelHouseProjectListObj._pagePanelObj.transform.GetChild(0).gameObject);
            }
        }
    }
    /// <summary>
    /// 1-based page currently shown; DownloadProjectFileFromServe compares it with a finished row's
    /// page before adding that row.
    /// </summary>
    public int _currentPage = 1;//当前页数
    /// <summary>
    /// Rebuilds the grid for the page named by btnPage's label. For each row on that page, a local
    /// itemid.xml whose hash matches fileurl_md5 gets a grid row at once; a missing or stale file
    /// is downloaded and its row appears later, if that page is still shown.
    /// </summary>
    public void InitModelHouseProject(GameObject btnPage) {
        for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
            GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
        }
        _modelHouseProjectListGridObj.transform.parent.localPosition = _modelHouseProjectGridParentStartLocalPos;
        _modelHouseProjectListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _modelHouseProjectGridParentClippingOffset;
        // Example: with _perNumber 6, a button labelled "3" gives start 12, and the loop runs from
        // 12 through 17, or to the last row if the list holds fewer than 18. A non-numeric label
        // makes int.Parse throw.
        int _startPostion = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text) - 1) * _modelHouseProjectListObj._perNumber;
        for (int i = _startPostion; i < ((_startPostion + _modelHouseProjectListObj._perNumber) < _modelHouseProjectListObj._productData.Count ? _startPostion + _modelHouseProjectListObj._perNumber : _modelHouseProjectListObj._productData.Count); i++) {
            Dictionary<string, object> _project = _modelHouseProjectListObj._productData[i] as Dictionary<string, object>;
            print(_project["itemid"].ToString().Trim());
            // Rows whose itemid would resolve to a file outside the ModelHouseProject folder are
            // only logged: nothing is read, deleted or downloaded for them and no grid row is
            // made.
            if (!IsInsideFolder(Application.persistentDataPath + "/ModelHouseProject", Application.persistentDataPath + "/ModelHouseProject/" + _project["itemid"].ToString().Trim() + ".xml")) {
                Debug.Log("Invalid project id: " + _project["itemid"].ToString().Trim());
            } else if (IsProjectExists(_project["itemid"].ToString().Trim()) == false) {//方案不存在于本地
                print("adsaasdas");
                StartCoroutine(DownloadProjectFileFromServe(_project["fileurl"].ToString().Trim(), _project));//向服务器发送请求
            } else {//本地文件已经存在
                // On a mismatch the local copy is deleted before the re-download, so if the
                // download fails no stale file is left for the next check.
                if (_project["fileurl_md5"].ToString().Trim() != MD5Control.GetInstance().GetFileHash(Application.persistentDataPath + "/ModelHouseProject/" + _project["itemid"].ToString().Trim() + ".xml")) {//判断文件的MD5是否和服务器返回一致
                    print("ccccccccc");
                    //删除本地文件
                    File.Delete(Application.persistentDataPath + "/ModelHouseProject/" + _project["itemid"].ToString().Trim() + ".xml");

                    //向服务器发送请求
                    StartCoroutine(DownloadProjectFileFromServe(_project["fileurl"].ToString().Trim(), _project));
                } else {//判断文件的MD5是否和服务器返回一致
                    print("bbbbbbbbbbb");
                    print(_project["catid"].ToString().Trim()); ;
                    //方案文件已经存在于本地，显示方案
                    GameObject _modelHouseProjectGrid = Instantiate(Resources.Load("Menu/ModelHouseProject")) as GameObject;
                    _modelHouseProjectGrid.name = _project["itemid"].ToString().Trim();
                    _modelHouseProjectGrid.transform.parent = _modelHouseProjectListGridObj.transform;
                    _modelHouseProjectGrid.transform.localScale = Vector3.one;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._menuObj = this.gameObject;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._projectId = _project["itemid"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._imgUrl = _project["thumb"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._projectClass = _project["catid"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponentInChildren<UIInput>().value = _project["title"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._lblAreaNameObj.text = _project["areaname"].ToString().Trim();
                    // Binds the row's class button to BtnProjectClassManageOnClicked on this
                    // GameObject's ProjectClassManage, passing the row itself as the handler's
                    // first parameter.
                    EventDelegate projectClassManageOnClicked = new EventDelegate(this.gameObject.GetComponent<ProjectClassManage>(), "BtnProjectClassManageOnClicked");
                    projectClassManageOnClicked.parameters[0].obj = _modelHouseProjectGrid;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._btnProjectClassManageObj.GetComponent<UIButton>().onClick.Add(projectClassManageOnClicked);
                }
            }
            // These run inside the loop, so for a page with no rows (start at or past the list
            // count) the grid is not repositioned, _currentPage keeps its value and Init is not
            // called.
            _modelHouseProjectListGridObj.GetComponent<UIGrid>().repositionNow = true;
            _modelHouseProjectListGridObj.GetComponent<UIGrid>().Reposition();

            _currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
            _modelHouseProjectListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
        }
    }
    //判断指定ID的方案是否存在
    private bool IsProjectExists(string item) {
        //获取沙盒路径
        string _localFileUrl = string.Format("{0}/ModelHouseProject", Application.persistentDataPath);
        //判断文件目录是否存在，不存在，创建
        if (!Directory.Exists(_localFileUrl)) {
            // The folder is created here too, so the first check on a fresh install also prepares
            // the target that downloads are saved into.
            Directory.CreateDirectory(_localFileUrl);
        }
        print(_localFileUrl + "//" + item + ".xml");
        //判断是否存在
        if (!new FileInfo(_localFileUrl + "//" + item + ".xml").Exists) {
            Debug.Log(item + "方案未下载");
            return false;
        } else {
            return true;
        }
    }
    /// <summary>
    /// Saves the downloaded scheme as itemid.xml and then adds its row, unless another page or list
    /// is shown by then. Rows added this way land in completion order, not list order.
    /// </summary>
    private IEnumerator DownloadProjectFileFromServe(string url, Dictionary<string, object> project) {
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try {
            // On a download error only the error text is printed; nothing is saved and no row is
            // made.
            if (string.IsNullOrEmpty(www.error)) {
                if (www.isDone) {
                    byte[] _bytes = www.bytes;
                    int _length = _bytes.Length;
                    // CreateModelFile throws IOException if itemid resolves outside the folder;
                    // the catch below then logs e.Data and no row is added.
                    CreateModelFile(string.Format("{0}/ModelHouseProject", Application.persistentDataPath), project["itemid"].ToString().Trim() + ".xml", _bytes, _length);

                    // The row is added only while its page of the current list is the one shown.
                    int _index = _modelHouseProjectListObj._productData.IndexOf(project);
                    // IndexOf matches by reference, so after a search or reload replaces
                    // _productData with new dictionaries, an older download finds -1 and stops.
                    // Example: with _perNumber 6, index 13 gives page 13 / 6 + 1 = 3, so the row
                    // shows only while _currentPage is 3.
                    if (_index < 0 || _index / _modelHouseProjectListObj._perNumber + 1 != _currentPage) {
                        yield break;
                    }
                    //实例化方案Grid加入到方案列表
                    GameObject _modelHouseProjectGrid = Instantiate(Resources.Load("Menu/ModelHouseProject")) as GameObject;
                    _modelHouseProjectGrid.name = project["itemid"].ToString().Trim();
                    _modelHouseProjectGrid.transform.parent = _modelHouseProjectListGridObj.transform;
                    _modelHouseProjectGrid.transform.localScale = Vector3.one;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._menuObj = this.gameObject;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._projectId = project["itemid"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._imgUrl = project["thumb"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._projectClass = project["catid"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponentInChildren<UIInput>().value = project["title"].ToString().Trim();
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._lblAreaNameObj.text = project["areaname"].ToString().Trim();
                    EventDelegate projectClassManageOnClicked = new EventDelegate(this.gameObject.GetComponent<ProjectClassManage>(), "BtnProjectClassManageOnClicked");
                    projectClassManageOnClicked.parameters[0].obj = _modelHouseProjectGrid;
                    _modelHouseProjectGrid.GetComponent<ModelHouseProject>()._btnProjectClassManageObj.GetComponent<UIButton>().onClick.Add(projectClassManageOnClicked);
                    _modelHouseProjectListGridObj.GetComponent<UIGrid>().repositionNow = true;
                    _modelHouseProjectListGridObj.GetComponent<UIGrid>().Reposition();
                    yield break;
                }
            } else {
                print(www.error);
            }
        } catch (Exception e) {
            Debug.Log(e.Data);
        }
    }
    //将下载的内容保存为文件
    private void CreateModelFile(string path, string name, byte[] info, int length) {
        //文件夹不存在时先创建文件夹
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        string _filePath = path + "//" + name;
        // Rejects a name that resolves outside path, such as one with ".." segments, before any
        // file is created.
        if (!IsInsideFolder(path, _filePath)) {
            throw new IOException("Invalid file name: " + name);
        }
        // FileInfo.Create overwrites an existing file, so a re-download replaces the old copy;
        // only the first length bytes of info are written.
        FileStream fileStream = new FileInfo(_filePath).Create();
        fileStream.Write(info, 0, length);
        fileStream.Close();
        fileStream.Dispose();
    }
    /// <summary>
    /// Resolves both paths and gives the folder exactly one trailing separator, so a sibling such
    /// as ModelHouseProjectOld fails the prefix test. Example: folder /d/ModelHouseProject and file
    /// /d/ModelHouseProject/../a.xml resolve to /d/ModelHouseProject/ and /d/a.xml, giving false.
    /// The comparison is ordinal, so case must match.
    /// </summary>
    private static bool IsInsideFolder(string folder, string filePath) {
        string _root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(_root, StringComparison.Ordinal);
    }
    //搜索样板房方案
    private IEnumerator SearchModelHouseProject(string areaid, string keyword) {
        //请求服务器，获取方案列表
        string queryString =
            string.Format("{0}/app/fangan/list_fangan_sample.php?companyid={1}&page={2}&rows={3}&areaid={4}&kw={5}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 1, 1000, areaid, keyword);
        // Same request as GetInityModelHouseProject with areaid and kw added as filters.
        print(queryString);

        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(queryString);
        yield return www.Send();
        if (www.error != null) {
            Debug.Log("Error during upload: " + www.error);
            yield break;
        }


        string _response = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
        print(_response);
        Dictionary<string, object> retval = Json.Deserialize(_response) as Dictionary<string, object>;
        string body = (retval["body"]).ToString().Trim();
        if (body == "0") {
            Debug.Log("获取系统方案列表失败");
            Debug.Log(retval["msg"].ToString().Trim());
            yield break;
        } else if (body == "1") {
            Debug.Log("获取系统方案列表成功");
            string _rows = Json.Serialize(retval["rows"]);
            print(_rows);
            // Unlike the startup load, search results are not written to the PlayerPrefs cache, so
            // an offline start still shows the last full list.
            List<object> _projectdata = Json.Deserialize(_rows) as List<object>;
            _currentPage = 1;

            _modelHouseProjectListObj._productData = _projectdata;
            _modelHouseProjectListObj.Init(1);
            for (int i = 0; i < _modelHouseProjectListGridObj.transform.childCount; i++) {
                GameObject.Destroy(_modelHouseProjectListGridObj.transform.GetChild(i).gameObject);
            }
            _modelHouseProjectListGridObj.transform.parent.localPosition = _modelHouseProjectGridParentStartLocalPos;
            _modelHouseProjectListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _modelHouseProjectGridParentClippingOffset;
            if (_projectdata.Count > 0) {
                InitModelHouseProject(_modelHouseProjectListObj._pagePanelObj.transform.GetChild(0).gameObject);
            }
        }
    }

}
