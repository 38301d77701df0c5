/*
 * Fetches a category's series list and material list from the service, caches both JSON payloads
 * in PlayerPrefs, and fills two UIHorizontal lists with them. GetSeries stores the series rows and
 * calls InitSeries, which builds the series toggles with an "all" entry first and then calls
 * ProductMaterialesInit. That either reads the cached materials when offline or starts
 * GetProductMateriales. Both paths set _scrollViewControlData, put a placeholder "none" row first
 * and pass the list to ProductMaterialesLoad, which keeps rows with a new_androidmodel value (plus
 * the first row) and binds each grid item. Choosing a series reloads the grid from
 * _scrollViewControlData filtered by that series id, and the remaining handlers adjust texture
 * tiling, offset, an outline flag and a material colour on the selected mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;

public class PingFaControl : MonoBehaviour
{
    public GameObject _pingFaPanelObj;
    public GameObject _pingFaPanelGridObj;
    public GameObject _materialSeriesObj;//素材系列
    public float _distance;
    /// <summary>
    /// Material rows from the latest server or cached load; series filtering always starts from a
    /// copy of this list, so it must be filled before a series toggle fires.
    /// </summary>
    private List<object> _scrollViewControlData = new List<object>();
    private Vector3 _pingFaGridParentStartLocalPos;
    private Vector2 _pingFaGridParentClippingOffset;

    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// The list the material grid binds to: ProductMaterialesLoad replaces it with its filtered
    /// list, and the item callback reads _productData[index], so grid index and list index match.
    /// </summary>
    public List<object> _productData;
    public Vector3 _startPos = Vector3.zero;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    //素材系列
    public IEnumerator GetSeries(string materialId)
    {
        // The category id goes in as catid and the UserId stored in PlayerPrefs as companyid.
        string seriesurl =
            string.Format("{0}/app/series/list_material_series.php?catid={1}&companyid={2}",
            UserActivation.GetInstance().ServiceRootURL,materialId,
            PlayerPrefs.GetString("UserId"));
        print(seriesurl);
        UnityWebRequest www = UnityWebRequest.Get(seriesurl);
        yield return www.Send();
        // On a request error only the error is logged and InitSeries is not called, so neither the
        // series list nor the materials are refreshed.
        if (www.error != null) Debug.Log(www.error);
        else
        {
            string str = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            MonoBehaviour.print(str);
            Dictionary<string, object> jsonObj = MiniJSON.Json.Deserialize(str) as Dictionary<string, object>;
            string body = jsonObj["body"].ToString().Trim();
            // A body of "0" still builds the series from whatever is already cached; any value
            // other than "0" or "1" only logs.
            if (body == "0")
            {
                Debug.Log("获取素材系列失败");
                Debug.Log(jsonObj["msg"].ToString().Trim());
                InitSeries(materialId);
            }
            else if (body == "1")
            {
                Debug.Log("获取素材系列成功");
                string json = MiniJSON.Json.Serialize(jsonObj["rows"]);
                print(json);
                // The rows array is re-serialized and cached so InitSeries, here and on later
                // runs, reads the same PlayerPrefs key.
                PlayerPrefs.SetString("PingFaSeries", json);
                InitSeries(materialId);
            }
            else Debug.Log("报错");
        }
    }

    //初始化系列
    public void InitSeries(string materialId)
    {
        MonoBehaviour.print(PlayerPrefs.GetString("PingFaSeries"));
        // A missing or empty cache gives an empty list, so only the "all" entry is shown.
        List<object> productStyleList = string.IsNullOrEmpty(PlayerPrefs.GetString("PingFaSeries")) ?
          new List<object>() : MiniJSON.Json.Deserialize(PlayerPrefs.GetString("PingFaSeries")) as List<object>;
        // The "all" entry with id 0 always sits at index 0; the series filter recognises it by its
        // label text, not by this id.
        productStyleList.Insert(0, MiniJSON.Json.Deserialize(@"{
	""id"": 0,
	""materialid"": 0,
	""sername"": ""全部""
}"));
        UIHorizontal pingFaStyleGridHorFunc = _materialSeriesObj.GetComponent<UIHorizontal>();
        // InitData resets the list, then InitList takes the item count and a callback that fills
        // one item for a given index.
        pingFaStyleGridHorFunc.InitData();
        pingFaStyleGridHorFunc.InitList(productStyleList.Count, delegate (Transform item, int index)
        {
            //刷新里面方块的值
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
            item.GetComponentInChildren<Text>().color= new Color(46f / 255, 45f / 255, 45f / 255);
            var styledata = productStyleList[index] as Dictionary<string, object>;
            item.name = index.ToString();
            // This id is compared as a string against the entries of each material's seriesid
            // field.
            item.GetComponent<ProductStyle>()._styleId = styledata["id"].ToString().Trim();
            item.transform.GetComponentInChildren<Text>().text = styledata["sername"].ToString().Trim();
            // Putting every toggle in the parent's ToggleGroup lets only one series be on at a
            // time.
            item.GetComponent<Toggle>().group = item.transform.parent.GetComponent<ToggleGroup>();
            // Turning on filters the grid and marks the label red; turning off restores the grey
            // label colour.
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.AddListener(delegate (bool ifselect) {
                if (ifselect)
                {
                    BtnSellectMaterialSeriesOnClicked(item.GetComponent<Toggle>());
                    item.GetComponentInChildren<Text>().color = Color.red;
                }
                else item.GetComponentInChildren<Text>().color = new Color(46f / 255, 45f / 255, 45f / 255);
            });
        });
        // Materials load on every InitSeries call, before any series is chosen.
        ProductMaterialesInit(materialId);
    }

    //点击系列筛选
    public void BtnSellectMaterialSeriesOnClicked(Toggle toggle)
    {
        // Working on a copy keeps the placeholder inserted below out of _scrollViewControlData.
        List<object> copy_ScrollViewControlData = new List<object>(_scrollViewControlData);
        List<object> newProductMateriales = new List<object>();
        if (toggle.GetComponentInChildren<Text>().text != "全部")
        {
            foreach (var d in copy_ScrollViewControlData)
            {
                var data = d as Dictionary<string, object>;
                // seriesid is comma-separated: "3,7" splits into "3" and "7", so the row matches a
                // toggle whose id is "7"; matching is exact, so "3, 7" would yield " 7" and miss.
                var serString = new List<string>(data["seriesid"].ToString().Trim().Split(',')); ;
                if (serString.Contains(toggle.GetComponent<ProductStyle>()._styleId)) newProductMateriales.Add(d);
            }
        }
        else newProductMateriales = copy_ScrollViewControlData;
        // The "none" placeholder has every asset field blank; ProductMaterialesLoad keeps it only
        // because it is the first row.
        newProductMateriales.Insert(0, MiniJSON.Json.Deserialize(
         @"{
	""itemid"": """",
	""catid"": """",
	""seriesid"": """",
	""title"": ""无"",
	""thumb"": """",
	""file"": """",
	""androidmodel"": """",
	""pcmodel"": """",
	""macmodel"": """",
	""thumb_md5"": """",
	""file_md5"": """",
	""androidmodel_md5"": """",
	""pcmodel_md5"": """",
	""macmodel_md5"": """",
	""new_iosmodel"": """",
	""new_androidmodel"": """",
	""new_iosmodel_md5"": """",
	""new_androidmodel_md5"": """",
	""marque"": """",
	""level"": """",
	""sample"": ""1"",
	""favorite"": 0,
	""content"": """" 
}"));
     _productData = newProductMateriales;
        ProductMaterialesLoad(_productData);
    }

    //模型素材
    private void ProductMaterialesInit(string materialId)
    {
        // Offline, the materials come from the PlayerPrefs cache instead of the service.
        if (!GameMain.CheckInternet())
        {
            //无网
            ProductMaterialDeviceInit(materialId);
            return;
        }

        //有网
        StartCoroutine(GetProductMateriales(materialId));
    }

    //从本地拿取模型
    private void ProductMaterialDeviceInit(string mallid)
    {
        List<object> deviceMaterials = new List<object>();
        // The cache key is per category, "PingFaMaterial" plus the id, the same key
        // GetProductMateriales writes.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("PingFaMaterial{0}", mallid))))
        {
            MonoBehaviour.print(PlayerPrefs.GetString(string.Format("PingFaMaterial{0}", mallid)));
            deviceMaterials = MiniJSON.Json.Deserialize(PlayerPrefs.GetString(string.Format("PingFaMaterial{0}", mallid)))
             as List<object>;
        }
        _scrollViewControlData = deviceMaterials;
        deviceMaterials.Insert(0, MiniJSON.Json.Deserialize(
          @"{
	""itemid"": """",
	""catid"": """",
	""seriesid"": """",
	""title"": ""无"",
	""thumb"": """",
	""file"": """",
	""androidmodel"": """",
	""pcmodel"": """",
	""macmodel"": """",
	""thumb_md5"": """",
	""file_md5"": """",
	""androidmodel_md5"": """",
	""pcmodel_md5"": """",
	""macmodel_md5"": """",
	""new_iosmodel"": """",
	""new_androidmodel"": """",
	""new_iosmodel_md5"": """",
	""new_androidmodel_md5"": """",
	""marque"": """",
	""level"": """",
	""sample"": ""1"",
	""favorite"": 0,
	""content"": """" 
}"));
        ProductMaterialesLoad(deviceMaterials);
    }

    //模型素材
    private void ProductMaterialesLoad(List<object> newProductMateriales)
    {
        //过滤没有安卓模型的素材
        List<object> filter = new List<object>();
        foreach (var d in newProductMateriales)
        {
            var data = d as Dictionary<string, object>;
            // The first row is kept by reference, so the placeholder survives: [placeholder, A
            // with model "x", B with model ""] becomes [placeholder, A].
            if (!string.IsNullOrEmpty(data["new_androidmodel"].ToString().Trim()) || d == newProductMateriales[0]) filter.Add(d);
        }
        _productData = filter;
        UIHorizontal pingFaGridHorFunc = _pingFaPanelGridObj.GetComponent<UIHorizontal>();
        pingFaGridHorFunc.InitData();
        // Each row must contain catid, itemid, title, thumb, thumb_md5, new_androidmodel and
        // new_androidmodel_md5, or the dictionary lookup throws.
        pingFaGridHorFunc.InitList(_productData.Count, delegate (Transform item, int index) {
            //刷新里面方块的值
            item.GetComponent<PingFaMaterial>()._btnFavorObj.onValueChanged.RemoveAllListeners();
            var modeldata = _productData[index] as Dictionary<string, object>;
            item.name = index.ToString();
            item.GetComponent<PingFaMaterial>()._catid = modeldata["catid"].ToString().Trim();
            item.GetComponent<PingFaMaterial>()._materialIndex = modeldata["itemid"].ToString().Trim();
            item.GetComponent<PingFaMaterial>()._materialTitle = modeldata["title"].ToString().Trim();
            item.GetComponent<PingFaMaterial>()._imgUrl = modeldata["thumb"].ToString().Trim();
            item.GetComponent<PingFaMaterial>()._imgMD5 = modeldata["thumb_md5"].ToString().Trim();
            item.GetComponent<PingFaMaterial>()._resServicePath = modeldata["new_androidmodel"].ToString().Trim();
            // favorite is optional and counts as not favourite when missing; when present it must
            // parse as an integer.
            if (modeldata.ContainsKey("favorite") && int.Parse(modeldata["favorite"].ToString().Trim()) == 1)
            {
                // isOn is set while the toggle has no listeners, so this does not call
                // BtnFavorOnClicked; the listener is attached just after.
                item.GetComponent<PingFaMaterial>()._btnFavorObj.isOn = true;
            }
            else item.GetComponent<PingFaMaterial>()._btnFavorObj.isOn = false;
            item.GetComponent<PingFaMaterial>()._btnFavorObj.onValueChanged.AddListener(delegate (bool a) {
                item.GetComponent<PingFaMaterial>().BtnFavorOnClicked();
            });

            MonoBehaviour.print(modeldata["itemid"].ToString().Trim());
            //初始化状态图片
            string value = MD5Control.GetInstance().
                GetFileHash(string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, modeldata["itemid"].ToString().Trim()));
            if (value != "")
            {//判断MD5是否一样
                // A hash that differs from new_androidmodel_md5 shows the update sprite; a
                // matching one shows the already-downloaded sprite.
                if (value != modeldata["new_androidmodel_md5"].ToString().Trim())
                {//是否有新版本,MD5不一样，使用更新状态
                    item.GetComponent<PingFaMaterial>()._btnToggleObj.GetComponent<Image>().sprite =
                        item.GetComponent<PingFaMaterial>()._btnFurnitureUpdateTex;
                }
                else
                {//MD5值一样，本地有的状态
                    item.GetComponent<PingFaMaterial>()._btnToggleObj.GetComponent<Image>().sprite =
                        item.GetComponent<PingFaMaterial>()._btnFurnitureSellectBgTex;
                } 
            }
            else
            {//本地没有，未下载的状态
                item.GetComponent<PingFaMaterial>()._btnToggleObj.GetComponent<Image>().sprite =
                    item.GetComponent<PingFaMaterial>()._btnFurnitureDownloadTex;
            }
            // Any exception from InitImg is discarded, leaving the item bound with its fields and
            // state sprite.
            try
            {
                item.GetComponent<PingFaMaterial>().InitImg();
            }            
            catch (System.Exception) { }
        });
    }

    //模型素材
    private IEnumerator GetProductMateriales(string mallid)
    {
        MonoBehaviour.print(
         string.Format("{0}/app/mall/list_materials.php?catid={1}&companyid={2}",
        UserActivation.GetInstance().ServiceRootURL, mallid,
        PlayerPrefs.GetString("UserId"))
        );
        // Same address as printed above.
        string url =
            string.Format("{0}/app/mall/list_materials.php?catid={1}&companyid={2}",
            UserActivation.GetInstance().ServiceRootURL, mallid,
            PlayerPrefs.GetString("UserId"));
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        // On error, or a body of "0" below, the grid and the cache keep their previous contents.
        if (www.error != null) Debug.Log(www.error);
        else
        {
            string str = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            MonoBehaviour.print(str);
            Dictionary<string, object> jsonObj = MiniJSON.Json.Deserialize(str) as Dictionary<string, object>;
            string body = jsonObj["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取模型素材失败");
                Debug.Log(jsonObj["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取模型素材成功");
                string json = MiniJSON.Json.Serialize(jsonObj["rows"]);
                print(json);
                // Serializing and then deserializing rows gives both the list to bind and the JSON
                // text to cache.
                List<object> rows = MiniJSON.Json.Deserialize(json) as List<object>;
                // This cached copy is what ProductMaterialDeviceInit reads when there is no
                // connection.
                PlayerPrefs.SetString(string.Format("PingFaMaterial{0}", mallid), json);
                MonoBehaviour.print(rows.Count);
                _scrollViewControlData = rows;
                // The copy keeps the placeholder out of _scrollViewControlData, so series
                // filtering sees only server rows.
                List<object> newProductMateriales = new List<object>(_scrollViewControlData);
                newProductMateriales.Insert(0, MiniJSON.Json.Deserialize(
          @"{
	""itemid"": """",
	""catid"": """",
	""seriesid"": """",
	""title"": ""无"",
	""thumb"": """",
	""file"": """",
	""androidmodel"": """",
	""pcmodel"": """",
	""macmodel"": """",
	""thumb_md5"": """",
	""file_md5"": """",
	""androidmodel_md5"": """",
	""pcmodel_md5"": """",
	""macmodel_md5"": """",
	""new_iosmodel"": """",
	""new_androidmodel"": """",
	""new_iosmodel_md5"": """",
	""new_androidmodel_md5"": """",
	""marque"": """",
	""level"": """",
	""sample"": ""1"",
	""favorite"": 0,
	""content"": """" 
}"));
                ProductMaterialesLoad(newProductMateriales);
            }
            else Debug.Log("报错");
        }
    }

    //界面中间触发的按钮
    //点击缩小贴图UV值
    public void BtnChangeMainTextureTilingMin()
    {
        // Does nothing unless a model is loaded, a mesh is selected and that mesh has
        // FurnitureResourceInfoMeshRender.
        if (GameMain.GetInstance().Model != null && GameMain.GetInstance().SellectedChangeMesh != null &&
             GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>() != null)
        {
            // Passes +0.1; the enlarge button passes -0.1, so only the sign chooses the direction.
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().
                   PingFaMainTextureTilingChange(0.1f);
        }
    }

    //点击放大贴图UV值
    public void BtnChangeMainTextureTilingMax()
    {
        if (GameMain.GetInstance().Model != null && GameMain.GetInstance().SellectedChangeMesh != null &&
          GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>() != null)
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().
              PingFaMainTextureTilingChange(-0.1f);
        }
    }

    //纹理往左平移
    public void BtnChangeMainTextureOffsetLeft()
    {
        if (GameMain.GetInstance().Model != null && GameMain.GetInstance().SellectedChangeMesh != null &&
          GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>() != null)
        {
            // The left and up offset buttons each pass a 0.1 step to their own method.
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().
               PingFaMainTextureOffsetChangeLeft(0.1f);
        }
    }

    //纹理往上平移
    public void BtnChangeMainTextureOffsetUp()
    {
        if (GameMain.GetInstance().Model != null && GameMain.GetInstance().SellectedChangeMesh != null &&
         GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>() != null)
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().
              PingFaMainTextureOffsetChangeUp(0.1f);
        }
    }

    //开启加粗描边
    public static bool _isBold = true;

    //加粗描边按钮
    public void BtnBoldOnClicked(GameObject o)
    {
        // Flips the flag and shows the passed object while it is true, hiding it otherwise.
        _isBold = !_isBold;
        if (_isBold) o.SetActive(true);
        else o.SetActive(false);
    }

    //改变平法的点击事件
    public void BtnChangePingFaColorOnClicked(GameObject o)
    {
        // Unity's object test also treats a destroyed mesh as absent.
        if (GameMain.GetInstance().SellectedChangeMesh)
        {
            MonoBehaviour.print(GameMain.GetInstance().SellectedChangeMesh.name);
            // Renderer.materials returns an array, so the change only reaches the renderer once it
            // is assigned back below.
            Material[] materials =  GameMain.GetInstance().SellectedChangeMesh.gameObject.GetComponent<MeshRenderer>().materials;
            // Only the fourth material is tinted, with the clicked button's Image colour; meshes
            // with three or fewer materials are left unchanged.
            if (materials.Length > 3)
            {
                materials[3].SetColor("_Color",o.GetComponent<Image>().color);
            }
            
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<MeshRenderer>().materials = materials;
        }
    }
}
