using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.IO;
using System;
using System.Text.RegularExpressions;

public class LoadLogo : MonoBehaviour {
    /// <summary>
    /// Last segment after '/', so a URL ending in /a/logo.png gives "logo.png"; it also names the
    /// cached copy.
    /// </summary>
    private string _imgFileName;//图片名
    /// <summary>
    /// Ends with "/", so _localFileUrl + _imgFileName forms the cache file path directly.
    /// </summary>
    private string _localFileUrl;//图片本地存储URL
    private string _imgUrl;//图片网络URL
    public Texture _defaultTex;//默认图
    // Use this for initialization
    void Start () {
        string companyLogoUrl = PlayerPrefs.GetString ("CompanyLogo");
        string loadLogoUrl = PlayerPrefs.GetString ("LoadLogo");
        // PlayerPrefs.GetString returns an empty string for a missing key, so LoadLogo wins when
        // set and CompanyLogo is tried only when it is absent or empty.
        if (!string.IsNullOrEmpty (loadLogoUrl)) {
            string[] strs = loadLogoUrl.Split ('/');

            _imgFileName = strs[strs.Length - 1];

            _localFileUrl = string.Format ("{0}/Logo/", Application.persistentDataPath);

            _imgUrl = loadLogoUrl;

            // Offline, no download is attempted; each branch returns so control never reaches the
            // download step below.
            if(!GameMain.CheckInternet())
            {

                print("未链接网络，提示链接网络");

                if (ISImgAssetExists (_localFileUrl + _imgFileName)) {
                    StartCoroutine (DownloadImgAssetFromDevice (string.Format ("file://{0}/{1}", _localFileUrl, _imgFileName)));
                    return;
                } else
                {
                    gameObject.GetComponent<UITexture> ().mainTexture = _defaultTex;
                    return;
                }
            }
  

            // Online, the cache still comes first; the server is contacted only when no local file
            // of that name exists.
            if (ISImgAssetExists (_localFileUrl + _imgFileName)) {
                StartCoroutine (DownloadImgAssetFromDevice (string.Format ("file://{0}/{1}", _localFileUrl, _imgFileName)));
            } else {
                StartCoroutine (DownloadLogoImgFromServe (_imgUrl, _imgFileName));
            }
        }
        else if (!string.IsNullOrEmpty (companyLogoUrl)) {
            string[] strs = companyLogoUrl.Split ('/');

            _imgFileName = strs[strs.Length - 1];

            _localFileUrl = string.Format ("{0}/Logo/", Application.persistentDataPath);

            _imgUrl = companyLogoUrl;

            // Same offline handling as the LoadLogo branch, applied to the company logo URL.
            if(!GameMain.CheckInternet())
            {
                print("未链接网络，提示链接网络");
                if (ISImgAssetExists(_localFileUrl + _imgFileName))
                {
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                    return;
                }
                else
                {
                    gameObject.GetComponent<UITexture>().mainTexture = _defaultTex;
                    return;
                }
            }


            if (ISImgAssetExists (_localFileUrl + _imgFileName)) {
                StartCoroutine (DownloadImgAssetFromDevice (string.Format ("file://{0}/{1}", _localFileUrl, _imgFileName)));
            } else {
                StartCoroutine (DownloadLogoImgFromServe (_imgUrl, _imgFileName));
            }
        }
        else
        {
            // Neither preference holds a URL, so the default texture is shown.
            gameObject.GetComponent<UITexture>().mainTexture = _defaultTex;
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// 判断文件是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool ISImgAssetExists(string item)
    {
        // FileInfo.Exists is false when no file is at that path, which sends the caller to the
        // download or the default.
        var img = new FileInfo(item);
        if (!img.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        else
        {
            return true;
        }

    }

    /// <summary>
    /// 下载产品图片
    /// </summary>
    /// <returns></returns>
    IEnumerator DownloadLogoImgFromServe(string url, string fileName)
    {
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        if (string.IsNullOrEmpty(www.error))
        {
            if (www.isDone)
            {
                byte[] bytes = www.bytes;
                int length = bytes.Length;
                // The bytes are written to the cache before display, so a later offline Start can
                // load them locally.
                CreateModelFile(_localFileUrl, fileName, bytes, length);

                //成功下载完毕后加载图片
                float aspectRatio = (float)www.texture.width / www.texture.height;
                gameObject.GetComponent<UITexture>().width = Convert.ToInt32(gameObject.GetComponent<UITexture>().height * aspectRatio);
                gameObject.GetComponent<UITexture>().mainTexture = www.texture;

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

    /// <summary>
    /// 将图片保存到本地（一级缓存）
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="info"></param>
    /// <param name="length"></param>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create replaces any existing file of that name, so a re-download overwrites the
        // cached copy.
        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }

    /// <summary>
    /// 从本地加载图片 
    /// </summary>
    /// <returns></returns>
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        // The yield stays outside this try because C# forbids yield inside a try that has a catch;
        // only errors while reading the finished request are caught here.
        try
        {

            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    print("aaaaaaa");
                    float aspectRatio = (float)www.texture.width / www.texture.height;
                    gameObject.GetComponent<UITexture>().width = Convert.ToInt32(gameObject.GetComponent<UITexture>().height * aspectRatio);
                    gameObject.GetComponent<UITexture>().mainTexture = www.texture;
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
        catch (Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }

    /// <summary>
    /// Html里获取图片路径
    /// </summary>
    /// <param name="sHtmlText"></param>
    /// <returns></returns>
    public string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签 
        Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

        // 搜索匹配的字符串 
        MatchCollection matches = regImg.Matches(sHtmlText);

        int i = 0;
        // The array is sized to the match count and filled in document order, so text with no img
        // tags returns an empty array.
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表 
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }
}
