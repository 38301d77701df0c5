/*
 * Shows a logo on this object's UITexture from a URL saved in PlayerPrefs. The image is cached
 * under a Logo folder in persistentDataPath, named after the URL's last path segment. A cached
 * file is loaded from disk whether or not GameMain reports a connection. Online without a cache,
 * it is downloaded, saved and shown. With no URL, or offline with no cache, the default texture is
 * used. GetHtmlImageUrlList stands apart and pulls image addresses out of HTML text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class UserLogo : MonoBehaviour
{
    string _imgFileName;
    string _localFileUrl;
    string _imgUrl;


    public Texture _defaultTex;

    // Start is called before the first frame update
    void Start()
    {

        string companyLogoUrl = PlayerPrefs.GetString("CompanyLogo");
        if (!string.IsNullOrEmpty(companyLogoUrl))
        {
            string[] imgInfoList = companyLogoUrl.Split('/');
            // The last segment after '/' is the cache name: ".../img/logo.png" gives "logo.png".
            _imgFileName = imgInfoList[imgInfoList.Length - 1];
            _localFileUrl = string.Format("{0}/Logo/", Application.persistentDataPath);
            _imgUrl = companyLogoUrl;

            if (!GameMain.CheckInternet())
            {
                //未链接网络
                print("未链接网络，提示链接网络");

                // The cache is checked before the network in both branches, so once a file of this
                // name is saved it is shown without downloading again.
                if (ISImgAssetExists(_localFileUrl + _imgFileName))
                {
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
                }
                else
                {
                    gameObject.GetComponent<UITexture>().mainTexture = _defaultTex;
                }
            }
            else
            {
                print(_localFileUrl);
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
            gameObject.GetComponent<UITexture>().mainTexture = _defaultTex;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// 图片是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool ISImgAssetExists(string item)
    {
        FileInfo fileInfo = new FileInfo(item);
        if (!fileInfo.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    /// <summary>
    /// 从服务器下载商品详情的网络图片
    /// </summary>
    /// <param name="url">地址</param>
    /// <param name="fileName">文件名称</param>
    /// <returns></returns>
    IEnumerator DownloadLogoImgFromServe(string url, string fileName)
    {
        print(url);
        print(fileName);
        using (WWW www = new WWW(url))
        {
            yield return www;
            print("hhhhhhhhhhhhhhh");
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] bytes = www.bytes;
                    int length = bytes.Length;

                    //保存到设备
                    CreateModelFile(_localFileUrl, fileName, bytes, length);

                    float width = www.texture.width;
                    float height = www.texture.height;
                    float aspectRatio = width / height;
                    // Width follows the image's aspect at the current height: an 800 × 200 image
                    // shown 100 high becomes 400 wide.
                    gameObject.GetComponent<UITexture>().width = Convert.ToInt32(gameObject.GetComponent<UITexture>().height * aspectRatio);

                    gameObject.GetComponent<UITexture>().mainTexture = www.texture;
                    // Each read of www.texture makes a new copy, so this destroys a copy, not the
                    // texture shown.
                    UnityEngine.Object.DestroyImmediate(www.texture);
                    www.Dispose();

                    Resources.UnloadUnusedAssets();
                }
            }
            else
            {
                // On failure nothing is assigned, so the texture already on the component stays.
                print(www.error);
            }
        }
    }
    /// <summary>
    /// 保存在设备上
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="info"></param>
    /// <param name="length"></param>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + name);
        FileStream _fileStream = new FileInfo(path + "//" + name).Create();
        _fileStream.Write(info, 0, length);
        _fileStream.Close();
        _fileStream.Dispose();
    }

    /// <summary>
    /// 从手机设备获取图片资源
    /// </summary>
    /// <returns></returns>
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;
            print("tttttttttttttttt");
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        print("aaaaaaa");
                        gameObject.GetComponent<UITexture>().mainTexture = www.texture;
                        UnityEngine.Object.DestroyImmediate(www.texture);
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
    }

    /// <summary>
    /// Returns the src value of each img tag in document order, or an empty array when none match.
    /// Case is ignored, the quote is optional, and the capture stops at whitespace, a quote or an
    /// angle bracket. &lt;IMG alt="a" src='pics/x.png'/&gt; yields pics/x.png.
    /// </summary>
    public string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签    
        Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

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
