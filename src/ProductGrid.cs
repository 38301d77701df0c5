/*
 * Builds the product picture panel: the click handler hides a UGUI camera, pulls every img src URL
 * out of the HTML in _content, shows the detail panel and creates one ProductDetailImg prefab per
 * URL under the panel's content object. Each picture gets its URL, the folder
 * persistentDataPath/ProductDetail/ and a file name taken from the URL's last path segment.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class ProductGrid : MonoBehaviour
{
    public GameObject _uguiCamObj;
    public string ID;
    public string _content;
    public GameObject _UIProductDetailObj;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }


    public void BtnFurnitureDetailOnClicked()
    {
        print("打开家具详情");
        _uguiCamObj.SetActive(false);

        print(_content);
        // Null content counts as empty, which gives no matches and so no pictures, though the
        // panel still opens.
        string[] picUrlArray = GetHtmlImageUrlList(_content != null ? _content.Trim() : "");
        _UIProductDetailObj.SetActive(true);

        foreach (string item in picUrlArray)
        {
            // Example: "img/x/p1.jpg" has last segment "p1.jpg", used as the local file name.
            string[] itemAttr = item.Split('/');

            GameObject goPic = Instantiate(Resources.Load("ProductDetailImg")) as GameObject;
            goPic.transform.parent = _UIProductDetailObj.GetComponent<UIProductDetail>()._contentObj.transform;
            goPic.GetComponent<ProductDetailImg>()._imgUrl = item;
            goPic.GetComponent<ProductDetailImg>()._localFileUrl = string.Format("{0}/ProductDetail/",
                Application.persistentDataPath);
            goPic.GetComponent<ProductDetailImg>()._imgFileName = itemAttr[itemAttr.Length - 1];
        }
    }

    /// <summary>
    /// Matches &lt;img&gt; tags case-insensitively and captures the src value, quoted or not, up to
    /// the first whitespace, quote or angle bracket; e.g. &lt;IMG class=a src='pics/1.png' /&gt;
    /// yields pics/1.png, and results keep document order.
    /// </summary>
    public static string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签
        Regex regImg =
            new Regex(
                @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>",
                RegexOptions.IgnoreCase);
        // 搜索匹配的字符串
        MatchCollection matches = regImg.Matches(sHtmlText);
        int i = 0;
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }
}
