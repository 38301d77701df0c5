/*
 * Loads a logo image and shows it on two UI Images, the watermark and the poster logo. Each gets
 * the same sprite, 100 units high and as wide as the image's aspect ratio allows. Start takes the
 * URL from the "LoadLogo" preference, or from "CompanyLogo" when that is empty. A copy cached
 * under persistentDataPath/Logo/ is used first, whether or not the device is online. If there is
 * no cached copy, the image is downloaded and saved there only when online. Otherwise _defaultTex
 * is shown. GetHtmlImageUrlList stands apart from this flow and pulls image URLs out of HTML text.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class Watermark : MonoBehaviour
{
    /// <summary>
    /// Both objects must carry Image and RectTransform components. Every branch below writes the
    /// same sprite and size to both.
    /// </summary>
    public GameObject _watermarkObj, _posterLogoObj;
    /// <summary>
    /// Start sets these three before it starts a coroutine, and the download coroutine reads
    /// _localFileUrl as the folder it saves into.
    /// </summary>
    private string _imgFileName;
    private string _localFileUrl;
    private string _imgUrl;
    /// <summary>
    /// Shown as a square sprite when no logo can be loaded: no URL is stored, or the device is
    /// offline with nothing cached.
    /// </summary>
    public Texture2D _defaultTex;
    void Start()
    {
        // PlayerPrefs.GetString returns an empty string for a missing key, so an unset key takes
        // the same path as an empty one.
        string url = PlayerPrefs.GetString("CompanyLogo");//公司logo   
        string customerLogoUrl = PlayerPrefs.GetString("LoadLogo");//客户logo

        if (!string.IsNullOrEmpty(customerLogoUrl))
        {
            print("111111111111111");
            // The cache file name is the last '/' segment of the URL, so "a/b/logo.png" is cached
            // as "logo.png". Two URLs ending in the same segment share one cached file.
            string[] urlParts = customerLogoUrl.Split('/');
            _imgFileName = urlParts[urlParts.Length - 1];
            _localFileUrl = string.Format("{0}/Logo/", Application.persistentDataPath);
            _imgUrl = customerLogoUrl;
            // Offline, only the cached file or the default texture can be shown. Nothing is queued
            // to download later.
            if (!GameMain.CheckInternet())
            {
                print("未链接网络，提示链接网络");
                if (ISImgAssetExists(_localFileUrl + _imgFileName))
                {
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                }
                else
                {
                    // The default texture is always sized 100 by 100, whatever its own proportions
                    // are.
                    _watermarkObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                    _watermarkObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                    _posterLogoObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                    _posterLogoObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                }
            }
            else
            {
                // A cached file takes precedence over the network, so once a file name is cached
                // it is not downloaded again.
                if (ISImgAssetExists(_localFileUrl + _imgFileName))
                {
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                }
                else
                {
                    StartCoroutine(DownloadLogoImgFromServe(_imgUrl, _imgFileName));
                }
            }
        }
        else
        {
            // The company logo goes through the same cache, offline and download logic as the
            // customer logo, which runs in the branch above.
            if (!string.IsNullOrEmpty(url))
            {
                string[] urlParts = url.Split('/');
                _imgFileName = urlParts[urlParts.Length - 1];
                _localFileUrl = string.Format("{0}/Logo/", Application.persistentDataPath);
                _imgUrl = url;
                if (!GameMain.CheckInternet())
                {
                    print("未链接网络，提示链接网络");
                    if (ISImgAssetExists(_localFileUrl + _imgFileName))
                    {
                        StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                    }
                    else
                    {
                        _watermarkObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                        _watermarkObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                        _posterLogoObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                        _posterLogoObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                    }
                }
                else
                {
                    if (ISImgAssetExists(_localFileUrl + _imgFileName))
                    {
                        StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                    }
                    else
                    {
                        StartCoroutine(DownloadLogoImgFromServe(_imgUrl, _imgFileName));
                    }
                }
            }
            else
            {
                // Neither preference holds a URL.
                _watermarkObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                _watermarkObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                _posterLogoObj.GetComponent<Image>().sprite = Sprite.Create(_defaultTex, new Rect(0f, 0f, _defaultTex.width, _defaultTex.height), new Vector2(0.5f, 0.5f));
                _posterLogoObj.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }


    //判断素材是否存在
    bool ISImgAssetExists(string item)
    {
        // FileInfo.Exists is false for a path that does not exist or that names a directory. A
        // miss is logged before returning.
        if (new FileInfo(item).Exists == false)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fetches the remote logo, saves the raw bytes to the cache folder, then builds sprites from
    /// the decoded texture. It writes the file before decoding, so bytes are cached even if they
    /// are not an image.
    /// </summary>
    IEnumerator DownloadLogoImgFromServe(string url, string fileName)
    {
        print(url);
        using (WWW www = new WWW(url))
        {
            yield return www;
            print("sssssssssssssssssss");
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] data = www.bytes;
                    int length = data.Length;
                    CreateModelFile(_localFileUrl, fileName, data, length);
                    // The width is scaled to keep the aspect ratio at a fixed height of 100. A 400
                    // by 200 texture gives size 2 and a sizeDelta of (200, 100).
                    float size = (float)www.texture.width / www.texture.height;
                    _watermarkObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                    _watermarkObj.GetComponent<RectTransform>().sizeDelta = new Vector2(size * 100, 100);
                    _posterLogoObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                    _posterLogoObj.GetComponent<RectTransform>().sizeDelta = new Vector2(size * 100, 100);
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();

                }
            }
            else
            {
                // On a failed request, nothing is written to disk and the two images keep whatever
                // sprite they already had.
                print(www.error);

            }
        }
    }
    /// <summary>
    /// Creates the folder if it is missing, then writes the first length bytes of info to path +
    /// "//" + name.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create creates the file or overwrites one that already exists, so a new
        // download replaces the cached copy.
        FileStream fs = new FileInfo(path + "//" + name).Create();
        //写入
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }

    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        print(url);
        using (WWW www = new WWW(url))
        {
            yield return www;
            print("dddddddddddddddd");
            // Exceptions raised while building or applying the sprite are caught and logged, so
            // the coroutine ends quietly and the images stay as they were.
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        print("aaaaaaa");
                        float size = (float)www.texture.width / www.texture.height;
                        print(size);
                        _watermarkObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                        _watermarkObj.GetComponent<RectTransform>().sizeDelta = new Vector2(size * 100, 100);
                        _posterLogoObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                        _posterLogoObj.GetComponent<RectTransform>().sizeDelta = new Vector2(size * 100, 100);
                        DestroyImmediate(www.texture);
                        www.Dispose();
                        Resources.UnloadUnusedAssets();
                    }
                }
                else
                {
                    print(www.error);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Data);
            }
        }
    }

    /// <summary>
    /// Returns the src value of each img tag, in document order. The value may be quoted with
    /// either kind of quote or unquoted, and it ends at whitespace, a quote or an angle bracket.
    /// For example, &lt;img class="a" src='p.png'/&gt; gives "p.png".
    /// </summary>
    public string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签
        Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

        // 搜索匹配的字符串
        MatchCollection matches = regImg.Matches(sHtmlText);

        int i = 0;
        // The array has one slot per match, so text with no img tag gives an empty array. A null
        // argument makes Regex.Matches throw.
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }
}
