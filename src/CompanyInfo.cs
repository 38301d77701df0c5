/*
 * Switches the screen to the company-info panel and fills its scroll content with one image tile
 * per picture URL. Logged-in users get the img tags found in the HTML saved under the
 * "CompanyInfo" preference; anyone else gets one fixed default image. The tiles are created at
 * most once per component lifetime, because the _isload flag guards that step. Each tile receives
 * its URL, a per-user cache folder and a file name. The two coroutines load a picture through WWW,
 * and the server one also writes it to disk. Both then show the picture on a RawImage that is 1080
 * units wide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MiniJSON;
using System;
using System.Text.RegularExpressions;
using System.Text;

public class CompanyInfo : MonoBehaviour {
    //页面根对象
    //主菜单
    public GameObject _mainMenuObj;
    //系统方案页面
    public GameObject _systemProjectPanelObj;
    //模型户型页面
    public GameObject _modelHouseProjectPanelObj;
    //公司信息页面
    public GameObject _companyInfoPanleObj;
    //商品案例页面
    public GameObject _productPanleObj;
    //获奖样板间页面
    public GameObject _samplePanleObj;
    //公司信息
    //保存公司信息的图片名称
    private string _fileName = "company.jpg";
    public GameObject _companyInfoImgObj;
    public GameObject _companyInfoImgContentObj;
    // Use this for initialization
    void Start()
    {

    }
    /// <summary>
    /// Enables only the company-info panel and disables the other five, whichever panel was showing
    /// before.
    /// </summary>
    public void BtnCompanyInfoOnClicked()
    {
        _mainMenuObj.SetActive(false);
        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(false);
        _companyInfoPanleObj.SetActive(true);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(false);
        string[] urls;
        //有登录显示公司信息，否则显示默认公司信息
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            // When the HTML has no matching img tags, the array is empty and no tiles are built.
            urls = GetHtmlImageUrlList(PlayerPrefs.GetString("CompanyInfo"));

        }
        else
        {
            urls = new string[]{
                "https://cdn.example/company-info-default.jpg"
            };
            

        }
        // This folder is the directory that DownloadCompanyInfoImgFromServe passes to
        // CreateModelFile.
        _localFileUrl = string.Format("{0}/", Application.persistentDataPath);
        if(!_isload) {
            // The flag is set before the length check, so an empty URL list also counts as loaded
            // and later clicks build nothing.
            _isload = true;
            if (urls.Length > 0)
            {
                foreach (string url in urls)
                {
                    // The file name is the text after the last '/'. For example, "img/2/pic.jpg"
                    // gives "pic.jpg".
                    string[] ss = url.Split('/');
                    GameObject img = Instantiate(Resources.Load("CompanyInfoImg")) as GameObject;
                    img.transform.parent = _companyInfoImgContentObj.transform;
                    img.GetComponent<RectTransform>().localScale = Vector3.one;
                    img.GetComponent<CompanyInfoImg>()._imgUrl = url;
                    // Each tile caches under CompanyInfoImg/<UserId>/ in persistent data, which
                    // keeps different logged-in users' images apart.
                    img.GetComponent<CompanyInfoImg>()._localFileUrl = string.Format("{0}/CompanyInfoImg/{1}/", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
                    img.GetComponent<CompanyInfoImg>()._imgFileName = ss[ss.Length - 1];
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    string _localFileUrl;
    bool _isload = false;
    /// <summary>
    /// Takes a full path and checks only that the file exists, logging when it does not.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        FileInfo f = new FileInfo(item);
        if (!f.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;

        }
        else
        {
            return true;
        }
    }
    IEnumerator DownloadCompanyInfoImgFromServe(string url, string fileName)
    {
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
                    byte[] bytes = www.bytes;
                    int length = bytes.Length;
                    CreateModelFile(_localFileUrl, fileName, bytes, length);
                    _companyInfoImgObj.GetComponent<RawImage>().texture = www.texture;
                    // Scales the height to keep the aspect ratio at a width of 1080 using integer
                    // math. A 2000x1000 image gives 1000*1080/2000 = 540.
                    _companyInfoImgObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080 / www.texture.width);
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    yield break;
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
    /// Creates the folder when needed, then writes the first length bytes. FileInfo.Create replaces
    /// any existing file of that name.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        FileStream fileStream = new FileInfo(path + "//" + name).Create();
        fileStream.Write(info, 0, length);
        fileStream.Close();
        fileStream.Dispose();
    }
    /// <summary>
    /// Same display steps as the server version, but for a local file URL and with nothing written
    /// to disk.
    /// </summary>
    IEnumerator DownloadImgAssetFromDevice(string url)
    {

        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {

                if (www.isDone)
                {
                    print("aaaaaaa");
                    _companyInfoImgObj.GetComponent<RawImage>().texture = www.texture;
                    _companyInfoImgObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080 / www.texture.width);
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    yield break;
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
    /// 获取HTML文本中的图片地址数组
    /// </summary>
    /// <param name="sHtmlText">HTML文本</param>
    /// <returns>图片地址数组</returns>
    public static string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签
        Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

        // 搜索匹配的字符串
        MatchCollection matches = regImg.Matches(sHtmlText);
        // The pattern needs a src attribute. It captures the value up to the first whitespace,
        // quote or angle bracket, so `<img src="a.jpg">` yields "a.jpg". URLs keep their document
        // order.
        int i = 0;
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }
}
