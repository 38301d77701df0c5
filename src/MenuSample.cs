/*
 * Drives the sample (case) browsing screen. A button switches the panels to the sample view. The
 * list of sample rows then comes from one of two places: the JSON cached in PlayerPrefs under
 * Sample_{UserId} when GameMain reports no internet, or the server, whose answer is cached under
 * that same key and loaded. ProductMaterialesLoad stores the rows, resets the scroll panel to the
 * values captured in Start, and has the SampleList build page buttons. InitSample then fills the
 * grid with one SampleGrid per row of the chosen page and wires each one to open the detail view.
 * Start must run before any load, because the reset values come from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;
using System;
using System.Text.RegularExpressions;

public class MenuSample : MonoBehaviour
{
    public SQLControl _sqlMaterialControl;

    public GameObject _mainMenuObj;
    public GameObject _systemProjectPanelObj;
    public GameObject _modelHouseProjectPanelObj;
    public GameObject _companyInfoPanleObj;
    public GameObject _productPanleObj;
    public GameObject _samplePanleObj;
    public GameObject _furnitureListGridObj;
    public GameObject _UIProductDetailObj;

    public SampleList _sampleListObj;

    /// <summary>
    /// Scroll-panel local position and NGUI clip offset, captured once in Start. Every reload
    /// writes them back so that a new list or page begins at the initial scroll position, not where
    /// the previous one was left.
    /// </summary>
    Vector3 _furnitureListGridParentStartLocalPos;
    Vector2 _furnitureListGridParentClippingOffset;

    public float _distance;
    //ScrollView需要特别的数据结构
    [HideInInspector]
    public int _scrollViewControlPerNum;
    [HideInInspector]
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// Holds the most recently loaded list of sample rows, whether it came from the cache or the
    /// server.
    /// </summary>
    private List<object> _scrollViewControlData;

	/// <summary>
	/// Rows handed to the SampleList. Each element is read in InitSample as a Dictionary with the
	/// keys itemid, title and thumb to thumb4.
	/// </summary>
	public List<object> _productData;

    public Vector3 _startPos = Vector3.zero;

    /// <summary>
    /// One-based number of the page currently shown in the grid, set from the clicked page button's
    /// label.
    /// </summary>
    public int _currentPage = 1;

    public GameObject _sampleDetailPanelObj;
    public GameObject _sampleImgContentObj;
    public GameObject _uguiCamObj;
    public GameObject _UISampleDetailScaleObj;

    // Use this for initialization
    void Start()
    {
        _furnitureListGridParentStartLocalPos = _furnitureListGridObj.transform.parent.localPosition;
        _furnitureListGridParentClippingOffset = _furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Called through the EventDelegate set in InitSample, with the clicked SampleGrid object as
    /// argument. Empty thumbnail entries are skipped, and index counts only the images actually
    /// created, so thumbs [a, "", b] give indexes 0 and 1. Each image gets its full URL, the local
    /// folder persistentDataPath/Sample/, and the text after the last '/' as its file name, so
    /// .../img/p1.jpg gives p1.jpg.
    /// </summary>
    public void BtnOpenSampleDetailOnClicked(GameObject o)
    {
        _uguiCamObj.SetActive(false);
        _sampleDetailPanelObj.SetActive(true);

        int index = 0;
        foreach (string thumbUrl in o.GetComponent<SampleGrid>()._thumb)
        {
            if (!string.IsNullOrEmpty(thumbUrl))
            {
                GameObject img = Instantiate(Resources.Load("SampleImg")) as GameObject;
                img.transform.parent = _sampleImgContentObj.transform;
                img.GetComponent<RectTransform>().localScale = Vector3.one;
                img.GetComponent<SampleImg>()._index = index;
                img.GetComponent<SampleImg>()._imgUrl = thumbUrl;
                img.GetComponent<SampleImg>()._localFileUrl = string.Format("{0}/Sample/", Application.persistentDataPath);
                string[] arr = thumbUrl.Split('/');
                img.GetComponent<SampleImg>()._imgFileName = arr[arr.Length - 1];
                img.GetComponent<SampleImg>()._UISampleDetailScaleObj = _UISampleDetailScaleObj;
                index++;
            }
        }
    }

    public void BtnCloseSampleDetailOnClicked()
    {
        _uguiCamObj.SetActive(true);
        _sampleDetailPanelObj.SetActive(false);
        // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay stable
        // while this loop runs and each child is reached once.
        for (int i = 0; i < _sampleImgContentObj.transform.childCount; i++)
        {
            Destroy(_sampleImgContentObj.transform.GetChild(i).gameObject);
        }
    }

    void flushRank()
    {
        // Lays the grid out at once and also flags it to reposition on its next update, then marks
        // it dirty so NGUI redraws it.
        _furnitureListGridObj.GetComponent<UIGrid>().Reposition();
        _furnitureListGridObj.GetComponent<UIGrid>().repositionNow = true;
        NGUITools.SetDirty(_furnitureListGridObj);
    }

    //----------------------------------------------------------------------------
    //进入案例
    public void BtnProductOnClicked()
    {
        // Hides every other menu panel before showing the sample panel. With no connection the
        // cached list is shown; otherwise the server list is fetched, which also refreshes the
        // cache.
        _mainMenuObj.SetActive(false);
        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(false);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(true);

        if (!GameMain.CheckInternet())
        {
			ProductMaterialDeviceInit();
        }
        else
        {
            StartCoroutine(GetProductMateriales());
        }
    }

	void ProductMaterialDeviceInit()
	{
        List<object> productMateriales = new List<object>();
		// The cache key includes the stored UserId, so each user sees only the list saved for
		// them. An empty or missing entry leaves the list empty, and ProductMaterialesLoad then
		// only clears the grid.
		if (!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("Sample_{0}", PlayerPrefs.GetString("UserId")))))
		{
			print(PlayerPrefs.GetString(string.Format("Sample_{0}", PlayerPrefs.GetString("UserId"))));
			productMateriales = Json.Deserialize(PlayerPrefs.GetString(string.Format("Sample_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
		}

        _scrollViewControlData = productMateriales;

        ProductMaterialesLoad(productMateriales);
	}

	void ProductMaterialesLoad(List<object> newProductMateriales)
	{
		// The grid is cleared before the empty check, so an empty list leaves no stale items. The
		// early return keeps the previous _productData, page number and page buttons.
		for (int i = 0; i < _furnitureListGridObj.transform.childCount; i++)
		{
			Destroy(_furnitureListGridObj.transform.GetChild(i).gameObject);
		}

        if (newProductMateriales.Count == 0) return;
        _productData = newProductMateriales;

		_scrollViewControlCurrentItem = 0;

		// Restores the values captured in Start so the new list begins at the initial scroll
		// position.
		_furnitureListGridObj.transform.parent.localPosition = _furnitureListGridParentStartLocalPos;
		_furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _furnitureListGridParentClippingOffset;

        _currentPage = 1;
        _sampleListObj._productData = _productData;
        // Builds page buttons for page 1. The page panel's first child is then passed to
        // InitSample to show that page's items.
        _sampleListObj.Init(1);

        InitSample(_sampleListObj._pagePanelObj.transform.GetChild(0).gameObject);
	}

	public void InitSample(GameObject btnPage)
	{
		for (int i = 0; i < _furnitureListGridObj.transform.childCount; i++)
		{
			Destroy(_furnitureListGridObj.transform.GetChild(i).gameObject);
		}

		_furnitureListGridObj.transform.parent.localPosition = _furnitureListGridParentStartLocalPos;
		_furnitureListGridObj.transform.parent.GetComponent<UIPanel>().clipOffset = _furnitureListGridParentClippingOffset;

		// Row range for the page is start = (page - 1) * perNumber and end = min(start +
		// perNumber, count). With 8 per page, page 3 and 20 rows, start is 16 and rows 16 to 19
		// are shown. int.Parse throws on a non-numeric label such as an ellipsis, so only numbered
		// page buttons may call this.
		int start = (int.Parse(btnPage.GetComponentInChildren<UILabel>().text) - 1) * _sampleListObj._perNumber;
		for (int i = start; i < ((start + _sampleListObj._perNumber) < _sampleListObj._productData.Count ? start + _sampleListObj._perNumber : _sampleListObj._productData.Count); i++)
		{
			// Each row must carry itemid, title and thumb to thumb4. A missing key throws and
			// stops the page part-way built.
			Dictionary<string, object> sampleRow = _sampleListObj._productData[i] as Dictionary<string, object>;

            GameObject newItem = Instantiate(Resources.Load("SampleGrid")) as GameObject;
            newItem.transform.parent = _furnitureListGridObj.transform;
            newItem.transform.localScale = Vector3.one;
            newItem.transform.localPosition = Vector3.zero;
            newItem.GetComponent<SampleGrid>().ID = sampleRow["itemid"].ToString().Trim();
            newItem.GetComponent<SampleGrid>()._lblTitleObj.text = sampleRow["title"].ToString().Trim();
            //预览图
            newItem.GetComponent<SampleGrid>()._thumb.Add(sampleRow["thumb"].ToString().Trim());
            newItem.GetComponent<SampleGrid>()._thumb.Add(sampleRow["thumb1"].ToString().Trim());
            newItem.GetComponent<SampleGrid>()._thumb.Add(sampleRow["thumb2"].ToString().Trim());
            newItem.GetComponent<SampleGrid>()._thumb.Add(sampleRow["thumb3"].ToString().Trim());
            newItem.GetComponent<SampleGrid>()._thumb.Add(sampleRow["thumb4"].ToString().Trim());


            // Binds the click to BtnOpenSampleDetailOnClicked, with this item as its GameObject
            // argument.
            EventDelegate ed = new EventDelegate(this, "BtnOpenSampleDetailOnClicked");
            ed.parameters[0].obj = newItem;
            newItem.GetComponent<UIButton>().onClick.Add(ed);
		}

		_furnitureListGridObj.GetComponent<UIGrid>().repositionNow = true;

        _furnitureListGridObj.GetComponent<UIGrid>().Reposition();

		// Records the page and rebuilds the page buttons around it, after the items are in place.
		_currentPage = int.Parse(btnPage.GetComponentInChildren<UILabel>().text);
        _sampleListObj.Init(int.Parse(btnPage.GetComponentInChildren<UILabel>().text));
	}

    IEnumerator GetProductMateriales()
    {
        string serverUrl = string.Format("{0}/app/house/list_house_instance.php?userid={1}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"));
		print(serverUrl);
        UnityWebRequest www_instance = UnityWebRequest.Get(serverUrl);

        yield return www_instance.Send();

        // On a network error only the error is logged, and the grid keeps whatever it showed
        // before.
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string str_body = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(str_body);
            Dictionary<string, object> dataDict = Json.Deserialize(str_body) as Dictionary<string, object>;
            // The response's body field selects the outcome: "0" is a failure explained in msg,
            // "1" is success with the list in rows, and anything else is only logged.
            string action = dataDict["body"].ToString().Trim();
            if (action == "0")
            {
                Debug.Log("获取案例失败");
                Debug.Log(dataDict["msg"].ToString().Trim());
            }
            else if (action == "1")
            {
                Debug.Log("获取案例成功");
                // rows is serialized back to a string so that exact JSON can be cached under the
                // key the offline path reads. It is then parsed again as the list to load.
                string sampleStr = Json.Serialize(dataDict["rows"]);
                print(sampleStr);
                List<object> sampleRows = Json.Deserialize(sampleStr) as List<object>;

                PlayerPrefs.SetString(string.Format("Sample_{0}", PlayerPrefs.GetString("UserId")), sampleStr);

                print(sampleRows.Count);
                _scrollViewControlData = sampleRows;
                ProductMaterialesLoad(_scrollViewControlData);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    //--------------------------------------------------------------------

	/// <summary>
	/// 从HTML源码中获取图片链接(将它放置在一个数组中)
	/// </summary>
	/// <param name="sHtmlText">要匹配的源代码</param>
	public static string[] GetHtmlImageUrlList(string sHtmlText)
	{
		// 定义正则表达式用来匹配 img 标签   
		Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

		// 搜索匹配的字符串   
		MatchCollection matches = regImg.Matches(sHtmlText);

		// 取得匹配项列表
		int i = 0;
		// Holds one entry per matched img tag, in document order, taken from the imgUrl group.
		// That group is the src value without surrounding quotes, ending at whitespace, a quote or
		// an angle bracket. For <img class="a" src='pics/x.png'/> the entry is pics/x.png, and
		// text with no match gives an empty array.
		string[] sUrlList = new string[matches.Count];
		foreach (Match match in matches)
			sUrlList[i++] = match.Groups["imgUrl"].Value;
		return sUrlList;
	}
}
