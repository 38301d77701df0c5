/*
 * Drives the product panel: switching to it, then building a chain of category buttons, series
 * buttons and a paged grid of product tiles. Each level is fed either by a web request or by the
 * JSON that request last cached in PlayerPrefs, and GameMain.CheckInternet picks which one at
 * every step. The chain runs from BtnProductOnClicked to categories (fetched or cached), to
 * InitMaterialCategory, to series (fetched or cached), to ProductMaterialesInit, to products
 * (fetched or cached), and ends in ProductMaterialesLoad. The full product list of a category is
 * held in _scrollViewControlData, and series clicks filter it into _productData. That list is
 * handed to MenuProductList for page buttons, and InitFurnitureMaterial fills the grid with one
 * page.
 */
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class MenuProduct : MonoBehaviour
{
    //数据库访问接口
    public SQLControl _sqlMaterialControl;

    //主菜单界面
    public GameObject _mainMenuObj;

    //面板大类模块
    public GameObject _systemProjectPanelObj;
    public GameObject _modelHouseProjectPanelObj;
    public GameObject _companyInfoPanleObj;
    public GameObject _productPanleObj;
    public GameObject _samplePanleObj;

    //产品部分
    public GameObject _furnitureListGridObj;
    public GameObject _UIProductDetailObj;
    public MenuProductList _menuProductListObj;
    /// <summary>
    /// Captured in Start so each new list can put the scroll view back where it began;
    /// ProductMaterialesLoad and InitFurnitureMaterial restore this and the clip offset below, so
    /// Start must have run before either of them.
    /// </summary>
    private Vector3 _furnitureListGridParentStartLocalPos;
    private Vector2 _furnitureListGridParentClippingOffset;
    public UIGrid _materialCategoryObj;
    public UIGrid _materialSeriesObj;
    public Vector3 _startPos = Vector3.zero;
    public float _distance;
    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;
    public int _currentPage = 1;
    /// <summary>
    /// Unfiltered product list of the current category, set only when a list is loaded online or
    /// from cache; series filtering reads it and never replaces it, so each series click filters
    /// the whole category again.
    /// </summary>
    private List<object> _scrollViewControlData;
    /// <summary>
    /// Rows currently shown, either the filtered subset of _scrollViewControlData or that same
    /// list; it is also copied to MenuProductList, which pages through it.
    /// </summary>
    public List<object> _productData;

    // Start is called before the first frame update
    void Start()
    {
        _furnitureListGridParentStartLocalPos = _furnitureListGridObj.transform.parent.localPosition;
        // Restored together with the local position above, so the panel's clipped area lines up
        // with its content again.
        _furnitureListGridParentClippingOffset = _furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset;
    }

    void OnEnable()
    {
    }
    void OnDisable()
    {
    }
    void Update()
    {
    }

    /// <summary>
    /// Shows only the product panel and rebuilds the category row from scratch; the series row
    /// keeps its first child, and the rest of that row is rebuilt later by InitSeries.
    /// </summary>
    public void BtnProductOnClicked()
    {
        _mainMenuObj.SetActive(false);
        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(false);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(true);
        _samplePanleObj.SetActive(false);

        for (int i = 0; i < _materialCategoryObj.transform.childCount; i++)
        {
            Destroy(_materialCategoryObj.GetChild(i).gameObject);
        }
        for (int i = 1; i < _materialSeriesObj.transform.childCount; i++)
        {
            Destroy(_materialSeriesObj.GetChild(i).gameObject);
        }
        // Online, categories are fetched and cached first; offline, the JSON cached by an earlier
        // fetch for the same id is used, and an empty cache yields no buttons and stops the chain
        // there.
        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetMaterialCategory("21"));
        }
        else
        {
            print("22222222222");
            InitMaterialCategory(PlayerPrefs.GetString(string.Format("MaterialCategory_{0}", "21")));
        }
    }

    /// <summary>
    /// The response is a JSON object whose body field is "1" on success, with the data in rows, or
    /// "0" with a msg; on a network error or body "0" nothing is built, so the category row stays
    /// empty.
    /// </summary>
    IEnumerator GetMaterialCategory(string materialIds)
    {
        string path = string.Format("{0}/{1}", UserActivation.GetInstance().ServiceRootURL, "app/mall/list_material_category.php?catid=" + materialIds);
        print(path);
        UnityWebRequest www_instance = UnityWebRequest.Get(path);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string res = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(res);
            Dictionary<string, object> data = Json.Deserialize(res) as Dictionary<string, object>;
            string result = data["body"].ToString().Trim();
            if (result == "0")
            {
                Debug.Log("获取素材分类失败");
                Debug.Log(data["msg"].ToString().Trim());
            }
            else if (result == "1")
            {
                Debug.Log("获取素材分类成功");

                // Rows are serialized back to JSON and stored under MaterialCategory_<id>, the key
                // the offline path reads, then rebuilt from that stored string so both paths parse
                // the same text.
                string materialCategory = Json.Serialize(data["rows"]);
                print(materialCategory);
                PlayerPrefs.SetString(string.Format("MaterialCategory_{0}", materialIds), materialCategory);
                print(PlayerPrefs.GetString(string.Format("MaterialCategory_{0}", materialIds)));

                InitMaterialCategory(PlayerPrefs.GetString(string.Format("MaterialCategory_{0}", materialIds)));
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    void InitMaterialCategory(string materialCategory)
    {
        // Empty or missing JSON gives an empty list instead of a parse, so no buttons are made and
        // no series load follows.
        List<object> materialCategoryList = string.IsNullOrEmpty(materialCategory) ? new List<object>() : Json.Deserialize(materialCategory) as List<object>;

        foreach (var curData in materialCategoryList)
        {
            Dictionary<string, object> data = curData as Dictionary<string, object>;
            print(data["catname"].ToString().Trim());
            GameObject btnMaterialCategory = Instantiate(Resources.Load("BtnMaterialCategory")) as GameObject;
            btnMaterialCategory.transform.parent = _materialCategoryObj.transform;
            btnMaterialCategory.transform.localScale = Vector3.one;
            btnMaterialCategory.GetComponent<MaterialCategory>()._categoryId = data["catid"].ToString().Trim();
            btnMaterialCategory.transform.GetComponentInChildren<UILabel>().text = data["catname"].ToString().Trim();
            // The click calls BtnSellectMaterialCategoryOnClicked through NGUI's EventDelegate by
            // name, with the button itself as the single parameter so the handler can read its
            // _categoryId.
            EventDelegate onCategoryEvent = new EventDelegate(this, "BtnSellectMaterialCategoryOnClicked");
            onCategoryEvent.parameters[0].obj = btnMaterialCategory;
            btnMaterialCategory.GetComponent<UIButton>().onClick.Add(onCategoryEvent);
        }

        // Repositioning after all children are added lays the new buttons out in one pass.
        _materialCategoryObj.GetComponent<UIGrid>().repositionNow = true;
        _materialCategoryObj.GetComponent<UIGrid>().Reposition();

        // The first category is selected automatically, loading its series and products without a
        // click.
        if (materialCategoryList.Count > 0)
        {
            Dictionary<string, object> data0 = materialCategoryList[0] as Dictionary<string, object>;
            print("rrrrrrrrrrrrrrrrrrrr");
            print(data0["catid"].ToString().Trim());
            if (GameMain.CheckInternet())
            {
                StartCoroutine(GetSeries(data0["catid"].ToString().Trim()));
            }
            else
            {
                // Offline, InitSeries reads the series cache itself, so only the id is passed.
                InitSeries(data0["catid"].ToString().Trim());
            }
        }
    }

    /// <summary>
    /// Clearing from index 1 keeps the series row's first child; the remaining buttons are replaced
    /// by those of the clicked category.
    /// </summary>
    public void BtnSellectMaterialCategoryOnClicked(GameObject o)
    {
        print(o.GetComponent<MaterialCategory>()._categoryId);
        for (int i = 1; i < _materialSeriesObj.transform.childCount; i++)
        {
            Destroy(_materialSeriesObj.transform.GetChild(i).gameObject);
        }
        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetSeries(o.GetComponent<MaterialCategory>()._categoryId));
        }
        else
        {
            InitSeries(o.GetComponent<MaterialCategory>()._categoryId);
        }
    }

    /// <summary>
    /// Adds the UserId stored in PlayerPrefs as companyid. Unlike the category fetch, body "0"
    /// still goes on to InitSeries, which then shows whatever series were cached earlier for this
    /// id and still loads products.
    /// </summary>
    IEnumerator GetSeries(string materialId)
    {
        string path = string.Format("{0}/{1}", UserActivation.GetInstance().ServiceRootURL, "app/series/list_material_series.php?catid=" +materialId + "&companyid=" + PlayerPrefs.GetString("UserId"));
        print(path);
        UnityWebRequest www_instance = UnityWebRequest.Get(path);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string res = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(res);
            Dictionary<string, object> data = Json.Deserialize(res) as Dictionary<string, object>;
            string result = data["body"].ToString().Trim();
            if (result == "0")
            {
                Debug.Log("获取素材系列失败");
                Debug.Log(data["msg"].ToString().Trim());

                InitSeries(materialId);
            }
            else if (result == "1")
            {
                Debug.Log("获取素材系列成功");

                string materialSeries = Json.Serialize(data["rows"]);
                print(materialSeries);
                // InitSeries reads only this key, so it must be written before the call below.
                PlayerPrefs.SetString(string.Format("MaterialSeries_{0}", materialId), materialSeries);

                InitSeries(materialId);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    /// <summary>
    /// Builds one series button per cached row, carrying the row's id as _styleId and calling
    /// BtnSellectMaterialSeriesOnClicked with itself as parameter, then starts the product load for
    /// the same category id.
    /// </summary>
    void InitSeries(string materialId)
    {   
        print(PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId)));
        List<object> materialSeries = string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId))) ? new List<object>() : Json.Deserialize(PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId))) as List<object>;
        Vector3 tempPos = _startPos;
        foreach (var curData in materialSeries)
        {
            tempPos = tempPos + new Vector3(_distance, 0, 0);
            Dictionary<string, object> data = curData as Dictionary<string, object>;
            print(data["sername"].ToString().Trim());
            GameObject btnMaterialSeries = Instantiate(Resources.Load("BtnMaterialSeries")) as GameObject;
            btnMaterialSeries.transform.parent = _materialSeriesObj.transform;
            btnMaterialSeries.transform.localScale = Vector3.one;
            btnMaterialSeries.GetComponent<ProductStyle>()._styleId = data["id"].ToString().Trim();
            btnMaterialSeries.transform.GetComponentInChildren<UILabel>().text = data["sername"].ToString().Trim();
            EventDelegate onSeriesEvent = new EventDelegate(this, "BtnSellectMaterialSeriesOnClicked");
            onSeriesEvent.parameters[0].obj = btnMaterialSeries;
            btnMaterialSeries.GetComponent<UIButton>().onClick.Add(onSeriesEvent);
        }

        _materialSeriesObj.GetComponent<UIGrid>().repositionNow = true;
        _materialSeriesObj.GetComponent<UIGrid>().Reposition();

        // Products are loaded per category, not per series; series only filter the loaded list
        // later.
        ProductMaterialesInit(materialId);
    }

    /// <summary>
    /// A button labelled 全部 keeps the whole list; otherwise a row is kept when its comma-separated
    /// seriesid holds the button's _styleId as a whole entry, so "3,7" matches style id "7" but
    /// "3,17" does not.
    /// </summary>
    public void BtnSellectMaterialSeriesOnClicked(GameObject o)
    {
        List<object> source = _scrollViewControlData;
        List<object> final = new List<object>();
        if (o.GetComponentInChildren<UILabel>().text != "全部")
        {
            foreach (var curData in source)
            {
                Dictionary<string, object> data = curData as Dictionary<string, object>;
                List<string> seriesList = new List<string>(data["seriesid"].ToString().Trim().Split(','));
                if (seriesList.Contains(o.GetComponent<ProductStyle>()._styleId))
                {
                    final.Add(curData);
                }
            }
        }
        else
        {
            // Assigns the same list, not a copy, so _productData and _scrollViewControlData then
            // refer to one object.
            final = source;
        }
        _productData = final;
        ProductMaterialesLoad(_productData);
    }

    void ProductMaterialesInit(string materialId)
    {
        // Same online or cached choice as the other levels; cached rows live under
        // FurnitureMaterial<id>, with no underscore.
        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetProductMateriales(materialId));
        }
        else
        {
            ProductMaterialDeviceInit(materialId);         
        }
    }

    /// <summary>
    /// A missing cache gives an empty list, which still clears the grid and redraws the page row
    /// with no buttons.
    /// </summary>
    void ProductMaterialDeviceInit(string mallid)
    {
        List<object> productMaterialList = new List<object>();
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid))))
        {
            print(PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid)));
            productMaterialList = Json.Deserialize(PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid))) as List<object>;
        }
        _scrollViewControlData = productMaterialList;
        ProductMaterialesLoad(productMaterialList);
    }

    /// <summary>
    /// Shows a new list from page 1: clears tiles, resets the scroll view and current page, lets
    /// MenuProductList draw page buttons for page 1, then fills the grid by passing the page
    /// panel's first child as if that page button were clicked.
    /// </summary>
    void ProductMaterialesLoad(List<object> newProductMateriales)
    {
        for (int i = 0; i < _furnitureListGridObj.transform.childCount; i++)
        {
            Destroy(_furnitureListGridObj.transform.GetChild(i).gameObject);
        }

        _productData = newProductMateriales;

        _scrollViewControlCurrentItem = 0;
        _furnitureListGridObj.transform.parent.localPosition = _furnitureListGridParentStartLocalPos;
        _furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _furnitureListGridParentClippingOffset;
        // Set before Init, which highlights the button whose label equals _currentPage.
        _currentPage = 1;

        _menuProductListObj._productData = _productData;
        _menuProductListObj.Init(1);

        InitFurnitureMaterial(_menuProductListObj._pagePanelObj.transform.GetChild(0).gameObject);
    }

    /// <summary>
    /// The button's label text must parse as an integer, which is why the "..." buttons carry no
    /// handler. After filling the grid, the page is stored and the page buttons are redrawn around
    /// it.
    /// </summary>
    public void InitFurnitureMaterial(GameObject btnPage)
    {
        int index;
        for (int i = 0; i < _furnitureListGridObj.transform.childCount; i++)
        {
            Destroy(_furnitureListGridObj.transform.GetChild(i).gameObject);
        }
        _furnitureListGridObj.transform.parent.localPosition = _furnitureListGridParentStartLocalPos;
        _furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _furnitureListGridParentClippingOffset;

        // First row index of the page: page 3 with _perNumber 12 starts at 24; the loop stops at
        // the smaller of index + _perNumber and the list count, so 30 rows give 6 tiles on page 3.
        index = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text) - 1) * _menuProductListObj._perNumber;
        for (int i = index; i < (index + _menuProductListObj._perNumber < _menuProductListObj._productData.Count ? index + _menuProductListObj._perNumber : _menuProductListObj._productData.Count); i++)
        {
            Dictionary<string, object> materialInfo = _menuProductListObj._productData[i] as Dictionary<string, object>;

            GameObject furnitureDetail = Instantiate(Resources.Load("ProductGrid")) as GameObject;
            furnitureDetail.transform.parent = _furnitureListGridObj.transform;
            furnitureDetail.transform.localScale = Vector3.one;
            furnitureDetail.transform.localPosition = Vector3.zero;

            furnitureDetail.GetComponent<ProductGridInfo>()._catid = materialInfo["catid"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._materialIndex = materialInfo["itemid"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._materialTitle = materialInfo["title"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._imgUrl = materialInfo["thumb"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._imgMD5 = materialInfo["thumb_md5"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._resServicePath = materialInfo["new_androidmodel"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._content = materialInfo["content"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGridInfo>()._UIProductDetailObj = _UIProductDetailObj;
            // A missing favorite key means not favorited, and any value other than 1 also leaves
            // the toggle off.
            furnitureDetail.GetComponent<ProductGridInfo>()._btnFavorObj.value = materialInfo.ContainsKey("favorite") && int.Parse(materialInfo["favorite"].ToString().Trim()) == 1;

            // The camera is searched for under this object, so a Camera must exist there for this
            // line to succeed.
            furnitureDetail.GetComponent<ProductGrid>()._uguiCamObj = this.gameObject.GetComponentInChildren<Camera>().gameObject;
            furnitureDetail.GetComponent<ProductGrid>().ID = materialInfo["itemid"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGrid>()._content = materialInfo["content"].ToString().Trim();
            furnitureDetail.GetComponent<ProductGrid>()._UIProductDetailObj = _UIProductDetailObj;
        }

        _furnitureListGridObj.GetComponent<UIGrid>().repositionNow = true;
        _furnitureListGridObj.GetComponent<UIGrid>().Reposition();

        // The stored page decides which of the redrawn buttons is highlighted.
        _currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
        _menuProductListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
    }

    /// <summary>
    /// Sends the same companyid; on success the rows are cached and become both the unfiltered and
    /// the shown list, while a failure leaves the current grid as it was.
    /// </summary>
    IEnumerator GetProductMateriales(string mallid)
    {
        print(string.Format("{0}/{1}", UserActivation.GetInstance().ServiceRootURL, "app/mall/list_materials.php?catid=" + mallid + "&companyid=" + PlayerPrefs.GetString("UserId")));
        string path = string.Format("{0}/{1}", UserActivation.GetInstance().ServiceRootURL, "app/mall/list_materials.php?catid=" + mallid + "&companyid=" + PlayerPrefs.GetString("UserId"));
        UnityWebRequest www_instance = UnityWebRequest.Get(path);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string res = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(res);
            Dictionary<string, object> data = Json.Deserialize(res) as Dictionary<string, object>;
            string result = data["body"].ToString().Trim();
            if (result == "0")
            {
                Debug.Log("获取模型素材失败");
                Debug.Log(data["msg"].ToString().Trim());
            }
            else if (result == "1")
            {
                Debug.Log("获取模型素材成功");
                string furnitureMaterialStr = Json.Serialize(data["rows"]);
                print(furnitureMaterialStr);
                // Parsed from the serialized string so the stored cache and the live list come
                // from identical JSON.
                List<object> furnitureMaterial = Json.Deserialize(furnitureMaterialStr) as List<object>;
                PlayerPrefs.SetString(string.Format("FurnitureMaterial{0}", mallid), furnitureMaterialStr);
                print(furnitureMaterial.Count);
                _scrollViewControlData = furnitureMaterial;
                ProductMaterialesLoad(_scrollViewControlData);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
}
