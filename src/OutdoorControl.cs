/*
 * Runs the outdoor-scene panel: it loads four catalogue lists (outdoor models, RPC items, skyboxes
 * and the user's saved DIY scenes) from the service and binds each to a UIHorizontal grid. Each
 * list is cached as JSON in PlayerPrefs, and that cache is the source when GameMain.CheckInternet
 * reports no connection. Per-list init flags make each load run once, and the tab toggles show one
 * grid and trigger that grid's lazy load. Saving captures a square screenshot and builds an XML
 * layout from GameMain's scene state. Both are posted to the service, and on success a local
 * XML/PNG pair is written and the DIY list is reloaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;


/// <summary>
/// Expects a MaterialControl on the same GameObject, because BtnSaveOutdoorDiyOnClicked fetches it
/// with GetComponent. This GameObject is also handed to every grid item as its _uiRootObj or
/// _materialControlObj, so item callbacks can reach back here.
/// </summary>
public class OutdoorControl : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Start, so the local save paths in AddNewOutdoorDiy, UpdateOutdoorDiy and
    /// SaveOutdoorDiyImg depend on Start having run first.
    /// </summary>
    private string _rootPath;

    public GameObject _uiRootObj;

    public GameObject _outdoorPanelObj;
    public GameObject _outdoorPanelGridObj;
    public GameObject _rpcPanelGridObj;
    public GameObject _skyboxPanelGridObj;
    public GameObject _myOutdoorDIYPanelGridObj;
    /// <summary>
    /// Passed back into BtnOpenMyOutdoorDIYPanelOnClicked after a save or delete to reload the DIY
    /// grid. That handler does nothing unless this toggle is on, so the reload only shows while the
    /// DIY tab is selected.
    /// </summary>
    public Toggle _btnOpenMyOutdoorDIYPanelObj;
    public GameObject _deleteMyOutdoorDIYTipsObj;//删除DIY方案弹出框
    public Button _btnDeleteMyOutdoorDIYComfirmObj;//确认删除DIY方案按钮

    public GameObject _saveOutdoorDiyPanelObj;
    public GameObject _btnSaveOrUpdateObj;//保存更新按钮控件
    /// <summary>
    /// Reset to a default name each time the save dialog opens. Its text is URL-escaped into the
    /// title query parameter of the add and edit requests.
    /// </summary>
    public InputField _inputMyOutdoorDiyNameObj;

    public GameObject _unInternetTipObj;
    public GameObject _savingTipObj;

    public GameObject _materialSeriesObj;
    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// Full, unfiltered outdoor list. The series filter always reads from here, while _productData
    /// holds whatever subset is currently bound to the grid.
    /// </summary>
    private List<object> _scrollViewControlData;
    /// <summary>
    /// Each of these flags is set to true at the start of its Load method, and the matching Init
    /// method then returns early. A failed fetch never reaches Load, so the flag stays false and
    /// the next Init call retries. Only the DIY flag is reset in the shown code, after a save or
    /// delete.
    /// </summary>
    private bool _scrollViewControlDataInit;
    private List<object> _scrollViewControlDataRPC;
    private bool _scrollViewControlDataRPCInit;
    private List<object> _scrollViewControlDataSkybox;
    private bool _scrollViewControlDataSkyboxInit;
    /// <summary>
    /// Assigned only on the online path. The offline DIY path binds its list straight to the grid
    /// without storing it here.
    /// </summary>
    private List<object> _scrollViewControlDataMyOutdoorDiy;
    private bool _scrollViewControlDataMyOutdoorDiyInit;
    
    private Vector3 _outdoorGridParentStartLocalPos;
    private Vector2 _outdoorGridParentClippingOffset;
    /// <summary>
    /// List the outdoor grid's item callback indexes into. It must hold the bound list before
    /// InitList runs, or indices would read the wrong rows.
    /// </summary>
    public List<object> _productData;
    public List<object> _productDataRPC;
    public List<object> _productDataSkybox;
    /// <summary>
    /// Static, so the bold state is shared by every instance and survives for the life of the
    /// process. Only BtnBoldOnClicked flips it.
    /// </summary>
    public static bool _isBold = false;
    public Vector3 _startPos = Vector3.zero;
    public float _distance = 0;

    private void Start()
    {
        _rootPath = Application.persistentDataPath;
    }
    private void OnEnable()
    {
        
    }
    private void OnDisable()
    {
       
    }
    private void Update()
    {
        
    }

    /// <summary>
    /// Requests the series list for a material category, sending materialId as catid and the stored
    /// UserId as companyid. When body is "1", the rows are cached under "OutdoorSeries". When body
    /// is "0", InitSeries still runs on whatever was cached before. A transport error or any other
    /// body code builds nothing.
    /// </summary>
    public IEnumerator GetSeries(string materialId)
    {
        string url = string.Format("{0}/app/series/list_material_series.php?catid={1}&companyid={2}", UserActivation.GetInstance().ServiceRootURL, materialId, PlayerPrefs.GetString("UserId"));
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        // Suspends the coroutine until the request completes. A non-null error then means the
        // request failed and no body is parsed.
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            // Every service reply is read as an envelope with a "body" status string, an optional
            // "msg" and, on success, "rows". A reply without "body" throws here.
            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("获取素材系列失败");
                Debug.Log(dic["msg"].ToString().Trim());

                // Falls back to the previously cached series, so the toolbar still appears when
                // the service rejects the request.
                InitSeries(materialId);
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("获取素材系列成功");

                // Re-serialises just the rows so they can be stored as a string in PlayerPrefs and
                // parsed again by InitSeries.
                string resultJson = MiniJSON.Json.Serialize(dic["rows"]);
                print(resultJson);

                PlayerPrefs.SetString("OutdoorSeries", resultJson);

                InitSeries(materialId);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    /// <summary>
    /// Builds the series toolbar from the cached "OutdoorSeries" JSON and then starts the outdoor
    /// list load. For example, 3 cached series give 4 toggles, and index 0 is the synthetic "全部"
    /// entry with id 0.
    /// </summary>
    public void InitSeries(string materialId)
    {
        print(PlayerPrefs.GetString("PingFaSeries"));
        // An empty cache yields an empty list, so the toolbar shows only the synthetic entry.
        List<object> productStyleList = string.IsNullOrEmpty(PlayerPrefs.GetString("OutdoorSeries")) ? new List<object>() :
            MiniJSON.Json.Deserialize(PlayerPrefs.GetString("OutdoorSeries")) as List<object>;

        object allSeries = MiniJSON.Json.Deserialize("{\n\t\"id\": 0,\n\t\"materialid\": 0,\n\t\"sername\": \"全部\"\n}");
        // Inserted at index 0 so the unfiltered entry is always the first toggle.
        productStyleList.Insert(0, allSeries);

        UIHorizontal uiHorizontal = _materialSeriesObj.GetComponent<UIHorizontal>();
        uiHorizontal.InitData();
        // The callback fills one item from the row at the same index in productStyleList, which
        // the lambda captures.
        uiHorizontal.InitList(productStyleList.Count, (item, index) =>
        {
            // Clearing first keeps handlers from stacking when the callback runs again on the same
            // item.
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
            Dictionary<string, object> dic = productStyleList[index] as Dictionary<string, object>;

            item.name = index.ToString();
            item.GetComponent<ProductStyle>()._styleId = dic["id"].ToString().Trim();
            item.transform.GetComponentInChildren<Text>().text = dic["sername"].ToString().Trim();
            // All series toggles share the parent's ToggleGroup, so selecting one deselects the
            // others.
            item.GetComponent<Toggle>().group = item.transform.parent.GetComponent<ToggleGroup>();

            item.transform.GetComponentInChildren<Toggle>().onValueChanged.AddListener((ifselect) =>
            {
                // Selecting a series filters the grid and turns the label red. Deselecting
                // restores a dark grey of about RGB 46,45,45.
                if (ifselect)
                {
                    BtnSellectMaterialSeriesOnClicked(item.GetComponent<Toggle>());
                    item.GetComponentInChildren<Text>().color = Color.red;
                }
                else
                {
                    item.GetComponentInChildren<Text>().color = new Color(0.1803922f, 0.1764706f, 0.1764706f);
                }
            });
        });

        // Runs after the toolbar is built. It returns at once if the outdoor list has already been
        // loaded.
        OutdoorListInit();
    }
    /// <summary>
    /// Filters the full outdoor list by the series on the clicked toggle and rebinds the grid with
    /// the result.
    /// </summary>
    public void BtnSellectMaterialSeriesOnClicked(Toggle toggle)
    {
        List<object> unfilteredList = _scrollViewControlData;
        List<object> sellectPM = new List<object>();

        // The unfiltered case is chosen by the label text "全部", not by the synthetic entry's id of
        // 0.
        if (toggle.GetComponentInChildren<Text>().text != "全部")
        {
            foreach (var temp in _scrollViewControlData)
            {
                Dictionary<string, object> dic = temp as Dictionary<string, object>;

                // seriesid is a comma-separated string compared by whole tokens. For example,
                // "2,5" matches _styleId "5", but "15" would not match "5".
                List<string> seriesIDList = new List<string>(dic["seriesid"].ToString().Trim().Split(','));
                if (seriesIDList.Contains(toggle.GetComponent<ProductStyle>()._styleId))
                {
                    sellectPM.Add(temp);
                }

            }
        }
        else
        {
            // The unfiltered case reuses the same list reference, so _productData and
            // _scrollViewControlData become the same object.
            sellectPM = unfilteredList;
        }

        _productData = sellectPM;
        ProductMaterialesLoad(_productData);
    }

    /// <summary>
    /// Loads the outdoor grid once. It fetches from the service when online and reads the
    /// PlayerPrefs cache otherwise.
    /// </summary>
    public void OutdoorListInit()
    {
        if (_scrollViewControlDataInit)
        {
            return;
        }

        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetOutdoorList());
        }
        else
        {
            ProductMaterialDeviceInit();
        }
    }
    /// <summary>
    /// Offline path. It parses the "Outdoor" JSON that GetOutdoorList last stored. An empty cache
    /// still binds an empty grid and sets the init flag.
    /// </summary>
    private void ProductMaterialDeviceInit()
    {
        List<object> productMaterialList = new List<object>();
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("Outdoor")))
        {
            print(PlayerPrefs.GetString("Outdoor"));
            productMaterialList = MiniJSON.Json.Deserialize(PlayerPrefs.GetString("Outdoor")) as List<object>;
        }

        _scrollViewControlData = productMaterialList;
        ProductMaterialesLoad(productMaterialList);
    }
    /// <summary>
    /// Binds a product list to the outdoor grid. Every row must carry styleid, itemid, title,
    /// thumb, thumb_md5, new_androidmodel and new_androidmodel_md5, and a missing key throws inside
    /// that item's callback. The key "favorite" is optional.
    /// </summary>
    private void ProductMaterialesLoad(List<object> newProductMateriales)
    {
        // Set before binding, so later Init calls skip even if binding an item throws.
        _scrollViewControlDataInit = true;

        _productData = newProductMateriales;

        UIHorizontal uiHorizontal = _outdoorPanelGridObj.GetComponent<UIHorizontal>();
        uiHorizontal.InitData();
        uiHorizontal.InitList(_productData.Count, (item, index) =>
        {
            // Removed before isOn is assigned below, because changing isOn raises onValueChanged.
            // Without this, restoring the favourite state would call BtnFavorOnClicked through the
            // old handler. The handler is re-added only after the state is set.
            item.GetComponent<OutdoorGrid>()._btnFavorObj.onValueChanged.RemoveAllListeners();
            Dictionary<string, object> dic = _productData[index] as Dictionary<string, object>;

            item.GetComponent<OutdoorGrid>()._uiRootObj = gameObject;
            item.name = index.ToString();

            item.GetComponent<OutdoorGrid>()._catid = dic["styleid"].ToString().Trim();
            item.GetComponent<OutdoorGrid>()._materialIndex = dic["itemid"].ToString().Trim();
            item.GetComponent<OutdoorGrid>()._materialTitle = dic["title"].ToString().Trim();
            item.GetComponent<OutdoorGrid>()._imgUrl = dic["thumb"].ToString().Trim();
            item.GetComponent<OutdoorGrid>()._imgMD5 = dic["thumb_md5"].ToString().Trim();
            item.GetComponent<OutdoorGrid>()._resServicePath = dic["new_androidmodel"].ToString().Trim();

            // Only an explicit value of 1 marks a favourite. A missing key means off, and a
            // non-numeric value makes int.Parse throw.
            if (dic.ContainsKey("favorite") && int.Parse(dic["favorite"].ToString().Trim()) == 1)
            {
                item.GetComponent<OutdoorGrid>()._btnFavorObj.isOn = true;
            }
            else
            {
                item.GetComponent<OutdoorGrid>()._btnFavorObj.isOn = false;
            }

            item.GetComponent<OutdoorGrid>()._btnFavorObj.onValueChanged.AddListener((a) =>
            {
                item.GetComponent<OutdoorGrid>().BtnFavorOnClicked();
            });

            // Compares the local model file <persistentDataPath>/Model/<itemid>.uphom with the
            // server hash. An empty hash is treated as no file, which shows the download sprite. A
            // different hash shows the update sprite, and a match shows the selected background.
            string localFileMD5 = MD5Control.GetInstance().GetFileHash(string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, dic["itemid"].ToString().Trim()));
            if (localFileMD5 != "")
            {
                if (localFileMD5 != dic["new_androidmodel_md5"].ToString().Trim())
                {
                    item.GetComponent<OutdoorGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<OutdoorGrid>()._btnFurnitureUpdateTex;
                }
                else
                {
                    item.GetComponent<OutdoorGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<OutdoorGrid>()._btnFurnitureSellectBgTex;
                }
            }
            else
            {
                item.GetComponent<OutdoorGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<OutdoorGrid>()._btnFurnitureDownloadTex;
            }

            // Thumbnail loading errors are swallowed, so the item keeps the fields and sprite
            // already set above.
            try
            {
                item.GetComponent<OutdoorGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }

        });
    }
    /// <summary>
    /// Requests up to 1000 rows from page 1 of list_house with type 0 and house_type 1. On success
    /// it caches the rows under "Outdoor" and binds them. On an error or a "0" body nothing is
    /// bound and the init flag stays false.
    /// </summary>
    IEnumerator GetOutdoorList()
    {

        string url = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), 0, 1, 1000, 1);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("获取模型素材失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("获取模型素材成功");

                string resultJson = MiniJSON.Json.Serialize(dic["rows"]);
                print(resultJson);

                // Round-trips the rows through JSON to get a plain List<object> of row
                // dictionaries.
                List<object> productMaterialList = MiniJSON.Json.Deserialize(resultJson) as List<object>;

                // Written before binding, so the offline path has the latest list even if binding
                // fails.
                PlayerPrefs.SetString("Outdoor", resultJson);

                print(productMaterialList.Count);

                _scrollViewControlData = productMaterialList;
                ProductMaterialesLoad(_scrollViewControlData);
            }
            else
            {
                Debug.Log("报错");
            }
        }

    }

    /// <summary>
    /// Same once-only, online-or-cache pattern as OutdoorListInit, for the RPC grid.
    /// </summary>
    public void RPCListInit()
    {
        if (_scrollViewControlDataRPCInit)
        {
            return;
        }

        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetRPCList());
        }
        else
        {
            RPCListDeviceInit();
        }
    }
    /// <summary>
    /// Offline RPC path, which reads the "RPC" cache written by GetRPCList.
    /// </summary>
    private void RPCListDeviceInit()
    {
        List<object> productMaterialList = new List<object>();
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("RPC")))
        {
            print(PlayerPrefs.GetString("RPC"));
            productMaterialList = MiniJSON.Json.Deserialize(PlayerPrefs.GetString("RPC")) as List<object>;
        }

        _scrollViewControlDataRPC = productMaterialList;
        RPCListLoad(productMaterialList);
    }
    /// <summary>
    /// Mirrors ProductMaterialesLoad for RPCGrid items, with the same required row keys, favourite
    /// handling and three-state model hash check against Model/&lt;itemid&gt;.uphom.
    /// </summary>
    private void RPCListLoad(List<object> newRPCes)
    {
        _scrollViewControlDataRPCInit = true;

        _productDataRPC = newRPCes;

        UIHorizontal uiHorizontal = _rpcPanelGridObj.GetComponent<UIHorizontal>();
        uiHorizontal.InitData();
        uiHorizontal.InitList(_productDataRPC.Count, (item, index) =>
        {
            // Cleared before isOn is set, for the same reason as in the outdoor grid: setting isOn
            // would otherwise fire the previous favourite handler.
            item.GetComponent<RPCGrid>()._btnFavorObj.onValueChanged.RemoveAllListeners();
            Dictionary<string, object> dic = _productDataRPC[index] as Dictionary<string, object>;

            item.GetComponent<RPCGrid>()._uiRootObj = gameObject;
            item.name = index.ToString();

            item.GetComponent<RPCGrid>()._catid = dic["styleid"].ToString().Trim();
            item.GetComponent<RPCGrid>()._materialIndex = dic["itemid"].ToString().Trim();
            item.GetComponent<RPCGrid>()._materialTitle = dic["title"].ToString().Trim();
            item.GetComponent<RPCGrid>()._imgUrl = dic["thumb"].ToString().Trim();
            item.GetComponent<RPCGrid>()._imgMD5 = dic["thumb_md5"].ToString().Trim();
            item.GetComponent<RPCGrid>()._resServicePath = dic["new_androidmodel"].ToString().Trim();

            if (dic.ContainsKey("favorite") && int.Parse(dic["favorite"].ToString().Trim()) == 1)
            {
                item.GetComponent<RPCGrid>()._btnFavorObj.isOn = true;
            }
            else
            {
                item.GetComponent<RPCGrid>()._btnFavorObj.isOn = false;
            }

            item.GetComponent<RPCGrid>()._btnFavorObj.onValueChanged.AddListener((a) =>
            {
                item.GetComponent<RPCGrid>().BtnFavorOnClicked();
            });

            string localFileMD5 = MD5Control.GetInstance().GetFileHash(string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, dic["itemid"].ToString().Trim()));
            if (localFileMD5 != "")
            {
                if (localFileMD5 != dic["new_androidmodel_md5"].ToString().Trim())
                {
                    item.GetComponent<RPCGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<RPCGrid>()._btnFurnitureUpdateTex;
                }
                else
                {
                    item.GetComponent<RPCGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<RPCGrid>()._btnFurnitureSellectBgTex;
                }
            }
            else
            {
                item.GetComponent<RPCGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<RPCGrid>()._btnFurnitureDownloadTex;
            }

            try
            {
                item.GetComponent<RPCGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }

        });
    }
    /// <summary>
    /// Same request as GetOutdoorList but with house_type 4. Rows are cached under "RPC".
    /// </summary>
    IEnumerator GetRPCList()
    {

        string url = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), 0, 1, 1000,4);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("获取RPC失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("获取RPC成功");

                string resultJson = MiniJSON.Json.Serialize(dic["rows"]);
                print(resultJson);

                List<object> productMaterialList = MiniJSON.Json.Deserialize(resultJson) as List<object>;

                PlayerPrefs.SetString("RPC", resultJson);

                print(productMaterialList.Count);

                _scrollViewControlDataRPC = productMaterialList;
                RPCListLoad(_scrollViewControlDataRPC);
            }
            else
            {
                Debug.Log("报错");
            }
        }

    }

    /// <summary>
    /// Once-only, online-or-cache loader for the skybox grid.
    /// </summary>
    public void SkyboxListInit()
    {
        if (_scrollViewControlDataSkyboxInit)
        {
            return;
        }

        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetSkyboxList());
        }
        else
        {
            SkyboxListDeviceInit();
        }
    }
    /// <summary>
    /// Offline skybox path, which reads the "Skybox" cache written by GetSkyboxList.
    /// </summary>
    private void SkyboxListDeviceInit()
    {
        List<object> productMaterialList = new List<object>();
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("Skybox")))
        {
            print(PlayerPrefs.GetString("Skybox"));
            productMaterialList = MiniJSON.Json.Deserialize(PlayerPrefs.GetString("Skybox")) as List<object>;
        }

        _scrollViewControlDataSkybox = productMaterialList;
        SkyboxListLoad(productMaterialList);
    }
    /// <summary>
    /// Mirrors ProductMaterialesLoad for SkyboxGrid items. The download state is also taken from
    /// Model/&lt;itemid&gt;.uphom and new_androidmodel_md5.
    /// </summary>
    private void SkyboxListLoad(List<object> newSkyboxes)
    {
        _scrollViewControlDataSkyboxInit = true;

        _productDataSkybox = newSkyboxes;

        UIHorizontal uiHorizontal = _skyboxPanelGridObj.GetComponent<UIHorizontal>();
        uiHorizontal.InitData();
        uiHorizontal.InitList(_productDataSkybox.Count, (item, index) =>
        {
            item.GetComponent<SkyboxGrid>()._btnFavorObj.onValueChanged.RemoveAllListeners();
            Dictionary<string, object> dic = _productDataSkybox[index] as Dictionary<string, object>;

            item.GetComponent<SkyboxGrid>()._uiRootObj = gameObject;
            item.name = index.ToString();

            item.GetComponent<SkyboxGrid>()._catid = dic["styleid"].ToString().Trim();
            item.GetComponent<SkyboxGrid>()._materialIndex = dic["itemid"].ToString().Trim();
            item.GetComponent<SkyboxGrid>()._materialTitle = dic["title"].ToString().Trim();
            item.GetComponent<SkyboxGrid>()._imgUrl = dic["thumb"].ToString().Trim();
            item.GetComponent<SkyboxGrid>()._imgMD5 = dic["thumb_md5"].ToString().Trim();
            item.GetComponent<SkyboxGrid>()._resServicePath = dic["new_androidmodel"].ToString().Trim();

            if (dic.ContainsKey("favorite") && int.Parse(dic["favorite"].ToString().Trim()) == 1)
            {
                item.GetComponent<SkyboxGrid>()._btnFavorObj.isOn = true;
            }
            else
            {
                item.GetComponent<SkyboxGrid>()._btnFavorObj.isOn = false;
            }

            item.GetComponent<SkyboxGrid>()._btnFavorObj.onValueChanged.AddListener((a) =>
            {
                item.GetComponent<SkyboxGrid>().BtnFavorOnClicked();
            });

            string localFileMD5 = MD5Control.GetInstance().GetFileHash(string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, dic["itemid"].ToString().Trim()));
            if (localFileMD5 != "")
            {
                if (localFileMD5 != dic["new_androidmodel_md5"].ToString().Trim())
                {
                    item.GetComponent<SkyboxGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<SkyboxGrid>()._btnFurnitureUpdateTex;
                }
                else
                {
                    item.GetComponent<SkyboxGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<SkyboxGrid>()._btnFurnitureSellectBgTex;
                }
            }
            else
            {
                item.GetComponent<SkyboxGrid>()._btnToggleObj.GetComponent<Image>().sprite = item.GetComponent<SkyboxGrid>()._btnFurnitureDownloadTex;
            }

            try
            {
                item.GetComponent<SkyboxGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }
        });
    }
    /// <summary>
    /// Same request as GetOutdoorList but with house_type 5. Rows are cached under "Skybox".
    /// </summary>
    IEnumerator GetSkyboxList()
    {

        string url = string.Format("{0}/app/house/list_house.php?userid={1}&type={2}&page={3}&rows={4}&house_type={5}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), 0, 1, 1000, 5);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("获取Skybox失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("获取Skybox成功");

                string resultJson = MiniJSON.Json.Serialize(dic["rows"]);
                print(resultJson);

                List<object> productMaterialList = MiniJSON.Json.Deserialize(resultJson) as List<object>;

                PlayerPrefs.SetString("Skybox", resultJson);

                print(productMaterialList.Count);

                _scrollViewControlDataSkybox = productMaterialList;
                SkyboxListLoad(_scrollViewControlDataSkybox);
            }
            else
            {
                Debug.Log("报错");
            }
        }

    }

    /// <summary>
    /// Each tab handler acts only when its toggle turns on and shows exactly one of the four grids.
    /// Unlike the other three, this one starts no load, because the outdoor list is loaded from
    /// InitSeries.
    /// </summary>
    public void BtnOpenOutdoorPanelOnClicked(Toggle o)
    {
        if (o.isOn)
        {
            _outdoorPanelGridObj.SetActive(true);
            _rpcPanelGridObj.SetActive(false);
            _skyboxPanelGridObj.SetActive(false);
            _myOutdoorDIYPanelGridObj.SetActive(false);
        }
    }
    /// <summary>
    /// Shows the RPC grid and loads it on the first visit.
    /// </summary>
    public void BtnOpenRPCPanelOnClicked(Toggle o)
    {
        if (o.isOn)
        {
            _outdoorPanelGridObj.SetActive(false);
            _rpcPanelGridObj.SetActive(true);
            _skyboxPanelGridObj.SetActive(false);
            _myOutdoorDIYPanelGridObj.SetActive(false);

            RPCListInit();
        }
    }
    /// <summary>
    /// Shows the skybox grid and loads it on the first visit.
    /// </summary>
    public void BtnOpenSkyboxPanelOnClicked(Toggle o)
    {
        if (o.isOn)
        {
            _outdoorPanelGridObj.SetActive(false);
            _rpcPanelGridObj.SetActive(false);
            _skyboxPanelGridObj.SetActive(true);
            _myOutdoorDIYPanelGridObj.SetActive(false);

            SkyboxListInit();
        }
    }
    /// <summary>
    /// Shows the DIY grid and loads it when its flag is false. Save and delete reset that flag
    /// before calling this handler to force a refetch.
    /// </summary>
    public void BtnOpenMyOutdoorDIYPanelOnClicked(Toggle o)
    {
        if (o.isOn)
        {
            _outdoorPanelGridObj.SetActive(false);
            _rpcPanelGridObj.SetActive(false);
            _skyboxPanelGridObj.SetActive(false);
            _myOutdoorDIYPanelGridObj.SetActive(true);

            InitMyOutdoorDIYList();
        }
    }
    /// <summary>
    /// Offline, it reads the per-user cache key: UserId "42" gives "MyOutdoor_42". An empty cache
    /// binds nothing and leaves the flag false, so the next visit tries again.
    /// </summary>
    private void InitMyOutdoorDIYList()
    {
        if (_scrollViewControlDataMyOutdoorDiyInit)
        {
            return;
        }

        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetMyOutdoorDIYList());
        }
        else
        {
            string OutdoorJson = PlayerPrefs.GetString(string.Format("MyOutdoor_{0}", PlayerPrefs.GetString("UserId")));
            if (!string.IsNullOrEmpty(OutdoorJson))
            {
                print(OutdoorJson);
                List<object> outdoorDiyList = MiniJSON.Json.Deserialize(OutdoorJson) as List<object>;
                // Reversed like the online path, so both sources show rows in the same order.
                outdoorDiyList.Reverse();

                MyOutdoorDIYLoad(outdoorDiyList);
            }
        }

    }

    /// <summary>
    /// Fetches up to 1000 of the user's saved scenes from page 1. Body codes other than "0" and "1"
    /// are ignored without a log.
    /// </summary>
    IEnumerator GetMyOutdoorDIYList()
    {
        string url = string.Format("{0}/app/house/list_outdoor_diy.php?userid={1}&page={2}&rows={3}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 1, 1000);

        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("获取DIY场景列表失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("获取DIY场景列表成功");

                // Cached in server order, before reversing. The offline path reverses on read, so
                // the displayed order matches.
                PlayerPrefs.SetString(string.Format("MyOutdoor_{0}", PlayerPrefs.GetString("UserId")), MiniJSON.Json.Serialize(dic["rows"]));

                List<object> outdoorDiyList = MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(dic["rows"])) as List<object>;
                print(dic["rows"]);
                outdoorDiyList.Reverse();

                _scrollViewControlDataMyOutdoorDiy = outdoorDiyList;

                MyOutdoorDIYLoad(_scrollViewControlDataMyOutdoorDiy);
            }
        }

    }

    /// <summary>
    /// Binds saved scenes to the DIY grid. The list is captured by the closure rather than stored
    /// in a field. Rows need itemid, title, imgurl, imgurl_md5, fileurl and fileurl_md5.
    /// </summary>
    private void MyOutdoorDIYLoad(List<object> outdoorDiyList)
    {
        _scrollViewControlDataMyOutdoorDiyInit = true;

        UIHorizontal uiHorizontal = _myOutdoorDIYPanelGridObj.GetComponent<UIHorizontal>();
        uiHorizontal.InitData();
        uiHorizontal.InitList(outdoorDiyList.Count, (item, index) =>
        {
            // Cleared first so a reused item does not keep a delete handler for an earlier row.
            item.GetComponent<OutdoorDiyGrid>()._btnDeleteObj.GetComponent<Button>().onClick.RemoveAllListeners();
            Dictionary<string, object> dic = outdoorDiyList[index] as Dictionary<string, object>;

            item.name = index.ToString();
            item.GetComponent<OutdoorDiyGrid>().ID = dic["itemid"].ToString().Trim();
            item.GetComponent<OutdoorDiyGrid>()._titleObj.text = dic["title"].ToString().Trim();
            item.GetComponent<OutdoorDiyGrid>()._imgUrl = dic["imgurl"].ToString().Trim();
            item.GetComponent<OutdoorDiyGrid>()._imgMD5 = dic["imgurl_md5"].ToString().Trim();
            item.GetComponent<OutdoorDiyGrid>()._fileurl = dic["fileurl"].ToString().Trim();
            item.GetComponent<OutdoorDiyGrid>()._fileurlMD5 = dic["fileurl_md5"].ToString().Trim();

            item.GetComponent<OutdoorDiyGrid>()._materialControlObj = gameObject;
            item.GetComponent<OutdoorDiyGrid>()._btnDeleteObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Passes the item GameObject, so the scene ID is read from OutdoorDiyGrid when the
                // delete request is built.
                BtnDeleteMyOutdoorDiyOnClicked(item.gameObject);
            });

            try
            {
                item.GetComponent<OutdoorDiyGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }
        });
    }
    /// <summary>
    /// Binds the shared confirm button to this item and opens the confirmation dialog. The binding
    /// is removed by either cancel or confirm.
    /// </summary>
    public void BtnDeleteMyOutdoorDiyOnClicked(GameObject o)
    {
        _btnDeleteMyOutdoorDIYComfirmObj.onClick.AddListener(() =>
        {
            BtnDeleteMyOutdoorDiyComfirmOnClicked(o);
        });

        _deleteMyOutdoorDIYTipsObj.SetActive(true);
    }
    public void BtnCancelDeleteMyOutdoorDiyOnClicked()
    {
        // Clearing the binding here means a later delete click binds only its own item.
        _btnDeleteMyOutdoorDIYComfirmObj.onClick.RemoveAllListeners();//先移除绑定的事件

        _deleteMyOutdoorDIYTipsObj.SetActive(false);
    }
    /// <summary>
    /// Online, it starts the delete request for the bound item. Offline, it shows that item's
    /// no-connection marker instead. The dialog is closed and its binding cleared either way, which
    /// does not affect the coroutine already started.
    /// </summary>
    public void BtnDeleteMyOutdoorDiyComfirmOnClicked(GameObject o)
    {
        if (GameMain.CheckInternet())
        {
            StartCoroutine(DeleteMyOutdoorDiy(o));
        }
        else
        {
            o.GetComponent<OutdoorDiyGrid>()._unInternetObj.SetActive(true);
        }

        _btnDeleteMyOutdoorDIYComfirmObj.onClick.RemoveAllListeners();//先移除绑定的事件
        _deleteMyOutdoorDIYTipsObj.SetActive(false);
    }
    /// <summary>
    /// Sends the delete for the item's ID. On success it clears GameMain's OutdoorDiyId, so the
    /// next save adds a new scene rather than updating, and then refetches the DIY list through the
    /// tab handler.
    /// </summary>
    IEnumerator DeleteMyOutdoorDiy(GameObject o)
    {
        string url = string.Format("{0}/app/house/del_outdoor_diy.php?userid={1}&itemid={2}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), o.GetComponent<OutdoorDiyGrid>().ID);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("删除DIY场景失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("删除DIY场景成功");

                GameMain.GetInstance().OutdoorDiyId = "";
                _scrollViewControlDataMyOutdoorDiyInit = false;
                BtnOpenMyOutdoorDIYPanelOnClicked(_btnOpenMyOutdoorDIYPanelObj);
            }
        }
    }

    public void BtnSaveOutdoorDiyOnClicked()
    {
        gameObject.GetComponent<MaterialControl>().TouchBackHideUI();
        _outdoorPanelObj.SetActive(true);
        if (!string.IsNullOrEmpty(GameMain.GetInstance().OutdoorDiyId))
        {
            _btnSaveOrUpdateObj.GetComponent<Text>().text = "修　　改";
        }
        else
        {
            _btnSaveOrUpdateObj.GetComponent<Text>().text = "保　　存";
        }
        _inputMyOutdoorDiyNameObj.text = "我的场景";
        _saveOutdoorDiyPanelObj.SetActive(true);
    }
    /// <summary>
    /// Closes the dialog. Offline, it shows the no-connection tip and stops. With no stored UserId
    /// nothing happens. Connectivity is checked again after the snapshot, in SaveOutdoorDiyFile.
    /// </summary>
    public void BtnSaveOutdoorDiyComfirmOnClicked()
    {
        _saveOutdoorDiyPanelObj.SetActive(false);

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");

            _unInternetTipObj.SetActive(true);
            return;
        }

        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            StartCoroutine(SaveOutdoorDiy());
        }
    }
    /// <summary>
    /// Saves the current scene as a new entry even when OutdoorDiyId is set. Unlike the plain save,
    /// it checks connectivity only after the snapshot.
    /// </summary>
    public void BtnSaveAnotherOutdoorDiyComfirmOnClicked()
    {
        _saveOutdoorDiyPanelObj.SetActive(false);
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            StartCoroutine(SaveAnotherOutdoorDiy());
        }
    }
    public void BtnCancelSaveOnClicked()
    {
        _saveOutdoorDiyPanelObj.SetActive(false);
    }
    /// <summary>
    /// Hides the UI root and the model, then waits for the end of the frame so the rendered image
    /// is complete before reading pixels. The capture is a centred square with a side of 80% of the
    /// screen width. For example, on 1080×1920 the side is 864, x is 108 and y is (1920−864)/2 =
    /// 528.
    /// </summary>
    IEnumerator SaveOutdoorDiy()
    {

        _uiRootObj.SetActive(false);
        GameMain.GetInstance().Model.SetActive(false);
        yield return new WaitForEndOfFrame();

        int snapshotSize = (int)(Screen.width * 0.8f);
        Texture2D m_tex = new Texture2D(snapshotSize, snapshotSize, TextureFormat.RGB24, false);
        m_tex.ReadPixels(new Rect((int)(Screen.width * 0.1f), (int)((Screen.height - snapshotSize) / 2f), snapshotSize, snapshotSize), 0, 0);
        m_tex.Apply();
        // Yielding a plain object waits one frame before the UI and model are shown again.
        yield return m_tex;

        _uiRootObj.SetActive(true);
        GameMain.GetInstance().Model.SetActive(true);

        _savingTipObj.SetActive(true);
        // The capture is scaled to 400×400 before being used for both the upload and the local
        // PNG.
        SaveOutdoorDiyFile(GameMain.GetInstance().CompressTexture(m_tex, 400, 400));
    }
    /// <summary>
    /// Same capture as SaveOutdoorDiy, but without toggling _uiRootObj or the model, so the shot
    /// contains whatever is visible at that moment.
    /// </summary>
    IEnumerator SaveAnotherOutdoorDiy()
    {
        yield return new WaitForEndOfFrame();

        int snapshotSize = (int)(Screen.width * 0.8f);
        Texture2D m_tex = new Texture2D(snapshotSize, snapshotSize, TextureFormat.RGB24, false);
        m_tex.ReadPixels(new Rect((int)(Screen.width * 0.1f), (int)((Screen.height - snapshotSize) / 2f), snapshotSize, snapshotSize), 0, 0);
        m_tex.Apply();
        yield return m_tex;

        _savingTipObj.SetActive(true);
        SaveAnotherOutdoorDiyFile(GameMain.GetInstance().CompressTexture(m_tex, 400, 400));
    }

    /// <summary>
    /// Builds the XML first, then picks the endpoint: an empty OutdoorDiyId adds a new scene, and a
    /// set one updates that scene.
    /// </summary>
    private void SaveOutdoorDiyFile(Texture2D m_tex)
    {
        XmlDocument xmlDoc = GetXML();

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");

            _unInternetTipObj.SetActive(true);
            return;
        }

        if (string.IsNullOrEmpty(GameMain.GetInstance().OutdoorDiyId))
        {
            StartCoroutine(AddNewOutdoorDiy(xmlDoc.OuterXml, xmlDoc, m_tex));
        }
        else
        {
            StartCoroutine(UpdateOutdoorDiy(xmlDoc.OuterXml, xmlDoc, m_tex));
        }
    }
    /// <summary>
    /// Always adds a new scene. Offline, it also hides the saving tip that SaveAnotherOutdoorDiy
    /// turned on.
    /// </summary>
    private void SaveAnotherOutdoorDiyFile(Texture2D m_tex)
    {
        XmlDocument xmlDoc = GetXML();

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");

            _unInternetTipObj.SetActive(true);
            _savingTipObj.SetActive(false);
            return;
        }

        StartCoroutine(AddNewOutdoorDiy(xmlDoc.OuterXml, xmlDoc, m_tex));

    }

    /// <summary>
    /// Serialises the scene from GameMain into &lt;Data&gt;&lt;Outdoor&gt;, which holds one
    /// outDoorModel id, one RPC element per live placed item (id, pos, rotation, scale) and a
    /// Skybox element. Numbers use InvariantCulture, so 1.5 is always written as "1.5", never
    /// "1,5", whatever the device locale.
    /// </summary>
    public XmlDocument GetXML()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.AppendChild(node);

        XmlElement rootNode = xmlDoc.CreateElement("Data");
        xmlDoc.AppendChild(rootNode);

        print("sssssssssssssss");
        XmlElement OutdoorRootNode = xmlDoc.CreateElement("Outdoor");
        rootNode.AppendChild(OutdoorRootNode);

        XmlElement OutdoorModelRootNode = xmlDoc.CreateElement("outDoorModel");
        OutdoorRootNode.AppendChild(OutdoorModelRootNode);
        XmlElement OutdoorModelIDRootNode = xmlDoc.CreateElement("id");
        OutdoorModelRootNode.AppendChild(OutdoorModelIDRootNode);
        OutdoorModelIDRootNode.InnerText = GameMain.GetInstance().OutDoorModelId.ToString().Trim();

        for (int i = 0; i < GameMain.GetInstance().RPCList.Count; i++)
        {
            // Unity's bool conversion is false for null or destroyed objects, so removed items
            // leave no RPC element.
            if (GameMain.GetInstance().RPCList[i])
            {
                XmlElement RPCRootNode = xmlDoc.CreateElement("RPC");
                OutdoorRootNode.AppendChild(RPCRootNode);

                XmlElement RPCRootIDNode = xmlDoc.CreateElement("id");
                RPCRootNode.AppendChild(RPCRootIDNode);
                RPCRootIDNode.InnerText = GameMain.GetInstance().RPCList[i].GetComponent<RPC>().ID.ToString();

                XmlElement RPCRootPosNode = xmlDoc.CreateElement("pos");
                RPCRootNode.AppendChild(RPCRootPosNode);
                XmlElement RPCRootPosXNode = xmlDoc.CreateElement("x");
                RPCRootPosNode.AppendChild(RPCRootPosXNode);
                // Position is stored in world space, but scale is localScale, so a scaled parent
                // would not be reflected in the saved scale.
                RPCRootPosXNode.InnerText = GameMain.GetInstance().RPCList[i].transform.position.x.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootPosYNode = xmlDoc.CreateElement("y");
                RPCRootPosNode.AppendChild(RPCRootPosYNode);
                RPCRootPosYNode.InnerText = GameMain.GetInstance().RPCList[i].transform.position.y.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootPosZNode = xmlDoc.CreateElement("z");
                RPCRootPosNode.AppendChild(RPCRootPosZNode);
                RPCRootPosZNode.InnerText = GameMain.GetInstance().RPCList[i].transform.position.z.ToString(CultureInfo.InvariantCulture).Trim();

                XmlElement RPCRootRotNode = xmlDoc.CreateElement("rotation");
                RPCRootNode.AppendChild(RPCRootRotNode);
                XmlElement RPCRootRotXNode = xmlDoc.CreateElement("x");
                RPCRootRotNode.AppendChild(RPCRootRotXNode);
                // Rotation is saved as Euler angles in degrees, as Unity reports them in the 0–360
                // range.
                RPCRootRotXNode.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootRotYNode = xmlDoc.CreateElement("y");
                RPCRootRotNode.AppendChild(RPCRootRotYNode);
                RPCRootRotYNode.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootRotZNode = xmlDoc.CreateElement("z");
                RPCRootRotNode.AppendChild(RPCRootRotZNode);
                RPCRootRotZNode.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture).Trim();

                XmlElement RPCRootScaleNode = xmlDoc.CreateElement("scale");
                RPCRootNode.AppendChild(RPCRootScaleNode);
                XmlElement RPCRootScaleXNode = xmlDoc.CreateElement("x");
                RPCRootScaleNode.AppendChild(RPCRootScaleXNode);
                RPCRootScaleXNode.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.x.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootScaleYNode = xmlDoc.CreateElement("y");
                RPCRootScaleNode.AppendChild(RPCRootScaleYNode);
                RPCRootScaleYNode.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.y.ToString(CultureInfo.InvariantCulture).Trim();
                XmlElement RPCRootScaleZNode = xmlDoc.CreateElement("z");
                RPCRootScaleNode.AppendChild(RPCRootScaleZNode);
                RPCRootScaleZNode.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.z.ToString(CultureInfo.InvariantCulture).Trim();

            }

        }

        // The Skybox element is always written. It gets an id child only when a skybox is set, so
        // an empty Skybox element means no skybox.
        XmlElement SkyboxRootNode = xmlDoc.CreateElement("Skybox");
        OutdoorRootNode.AppendChild(SkyboxRootNode);
        if (!string.IsNullOrEmpty(GameMain.GetInstance().OutdoorSkyboxId))
        {
            XmlElement SkyboxIDRootNode = xmlDoc.CreateElement("id");
            SkyboxRootNode.AppendChild(SkyboxIDRootNode);
            SkyboxIDRootNode.InnerText = GameMain.GetInstance().OutdoorSkyboxId.ToString().Trim();
        }

        print(xmlDoc.OuterXml.ToString());

        return xmlDoc;
    }

    /// <summary>
    /// Posts the layout XML and the PNG snapshot as one multipart form; the server's reply supplies
    /// the itemid. The XML and image are then written to MyOutdoorDiy/&lt;UserId&gt;/&lt;itemid&gt;
    /// under persistent data.
    /// </summary>
    IEnumerator AddNewOutdoorDiy(string XMLRequest, XmlDocument xmlDoc, Texture2D m_tex)
    {
        // The XML bytes are UTF-8, which matches the encoding in the XML declaration.
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(XMLRequest);

        // The title is escaped so that spaces, '&' and non-ASCII names arrive as a single query
        // value. A null name is sent as an empty title.
        string url = string.Format("{0}/app/house/add_outdoor_diy.php?userid={1}&title={2}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), System.Uri.EscapeDataString(_inputMyOutdoorDiyNameObj.text ?? ""));
        print(url);
        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        // The form carries the layout and the snapshot under fixed file names. The server's reply,
        // not these names, determines the saved item's ID.
        form.AddBinaryData("uploadedFile", bodyRaw, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", m_tex.EncodeToPNG(), "0001.png", "image/png");
        UnityWebRequest upload = UnityWebRequest.Post(url, form);
        yield return upload.Send();
        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("提交DIY场景失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("提交DIY场景成功");
                Debug.Log(dic["msg"].ToString().Trim());

                #region 存本地文件

                // Local copies are stored per user, and the file names come from the itemid the
                // server returned.
                string projectPath = string.Format("{0}/MyOutdoorDiy/{1}",
                    _rootPath, PlayerPrefs.GetString("UserId"));
                if (!System.IO.Directory.Exists(projectPath))
                {
                    System.IO.Directory.CreateDirectory(projectPath);
                }

                string xmlPath = projectPath + "/" + dic["itemid"].ToString().Trim() + ".xml";
                xmlDoc.Save(xmlPath);

                print(dic["itemid"].ToString().Trim());

                #endregion

                // Records the new ID, so the next plain save edits this scene instead of creating
                // another.
                GameMain.GetInstance().OutdoorDiyId = dic["itemid"].ToString().Trim();
                PhotoTaken(dic["itemid"].ToString().Trim(), m_tex);

                // Resetting the flag forces the DIY tab to refetch and show the new entry.
                _scrollViewControlDataMyOutdoorDiyInit = false;
                BtnOpenMyOutdoorDIYPanelOnClicked(_btnOpenMyOutdoorDIYPanelObj);
            }
        }
    }
    /// <summary>
    /// Same upload as AddNewOutdoorDiy, but it goes to the edit endpoint with itemid set to the
    /// current OutdoorDiyId. The local XML and PNG are rewritten under the itemid in the reply.
    /// </summary>
    IEnumerator UpdateOutdoorDiy(string XMLRequest, XmlDocument xmlDoc, Texture2D m_tex)
    {

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(XMLRequest);

        string url = string.Format("{0}/app/house/edit_outdoor_diy.php?userid={1}&title={2}&itemid={3}", UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), System.Uri.EscapeDataString(_inputMyOutdoorDiyNameObj.text ?? ""), GameMain.GetInstance().OutdoorDiyId);
        print(url);
        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        form.AddBinaryData("uploadedFile", bodyRaw, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", m_tex.EncodeToPNG(), "0001.png", "image/png");
        UnityWebRequest upload = UnityWebRequest.Post(url, form);
        yield return upload.Send();
        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            string responseString = System.Text.Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(responseString);

            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(responseString) as Dictionary<string, object>;
            string ServiceCode = dic["body"].ToString().Trim();
            if (ServiceCode == "0")
            {
                Debug.Log("提交方案失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (ServiceCode == "1")
            {
                Debug.Log("提交方案成功");
                Debug.Log(dic["msg"].ToString().Trim());

                #region 存本地文件

                string projectPath = string.Format("{0}/MyOutdoorDiy/{1}",
                    _rootPath, PlayerPrefs.GetString("UserId"));
                if (!System.IO.Directory.Exists(projectPath))
                {
                    System.IO.Directory.CreateDirectory(projectPath);
                }

                string xmlPath = projectPath + "/" + dic["itemid"].ToString().Trim() + ".xml";
                xmlDoc.Save(xmlPath);

                print(dic["itemid"].ToString().Trim());

                #endregion

                // Stores whatever itemid the server returned for the edited scene.
                GameMain.GetInstance().OutdoorDiyId = dic["itemid"].ToString().Trim();
                PhotoTaken(dic["itemid"].ToString().Trim(), m_tex);

                _scrollViewControlDataMyOutdoorDiyInit = false;
                BtnOpenMyOutdoorDIYPanelOnClicked(_btnOpenMyOutdoorDIYPanelObj);
            }
        }
    }

    /// <summary>
    /// Encodes the snapshot as PNG and writes it beside the scene's XML.
    /// </summary>
    private void PhotoTaken(string projectId, Texture2D m_tex)
    {
        #region 存本地文件
        //png
        SaveOutdoorDiyImg(projectId, m_tex.EncodeToPNG());
        #endregion
    }
    /// <summary>
    /// Writes &lt;root&gt;/MyOutdoorDiy/&lt;UserId&gt;/&lt;projectId&gt;.png. This is the step that
    /// hides the saving tip after a successful upload.
    /// </summary>
    private void SaveOutdoorDiyImg(string projectId, byte[] info)
    {
        var projectPath = string.Format("{0}/MyOutdoorDiy/{1}",
        _rootPath, PlayerPrefs.GetString("UserId"));
        if (!System.IO.Directory.Exists(projectPath))
        {
            System.IO.Directory.CreateDirectory(projectPath);
        }
        var fileInfo = new FileInfo(projectPath + "/" + projectId + ".png");
        // FileInfo.Create creates the file or truncates an existing one, so an update replaces the
        // old thumbnail.
        FileStream _fs = fileInfo.Create();
        _fs.Write(info, 0, info.Length);
        _fs.Close();
        _fs.Dispose();

        _savingTipObj.SetActive(false);
    }

    /// <summary>
    /// The four texture buttons act only when a model exists and the selected mesh has
    /// FurnitureResourceInfoMeshRender. This one passes +0.1 to the tiling change.
    /// </summary>
    public void BtnChangeMainTextureTilingMin()
    {
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PingFaMainTextureTilingChange(0.1f);
        }
    }
    /// <summary>
    /// Passes −0.1 to the same tiling change, so it undoes one step of the button above.
    /// </summary>
    public void BtnChangeMainTextureTilingMax()
    {
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PingFaMainTextureTilingChange(-0.1f);
        }
    }
    /// <summary>
    /// Applies a 0.1 step through the left offset change.
    /// </summary>
    public void BtnChangeMainTextureOffsetLeft()
    {
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PingFaMainTextureOffsetChangeLeft(0.1f);
        }
    }
    /// <summary>
    /// Applies a 0.1 step through the up offset change.
    /// </summary>
    public void BtnChangeMainTextureOffsetUp()
    {
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PingFaMainTextureOffsetChangeUp(0.1f);
        }
    }

    /// <summary>
    /// Flips the shared bold flag and shows the given object while the flag is on. Each click
    /// alternates between the two states.
    /// </summary>
    public void BtnBoldOnClicked(GameObject o)
    {
        _isBold = !_isBold;//是不是选中状态，反转
        if (_isBold)
        {//是选中状态
            o.SetActive(true);
        }
        else
        {//非选中状态
            o.SetActive(false);
        }
        
    }
    
}
