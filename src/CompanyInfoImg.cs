/*
 * Shows an image on this object's RawImage, taken from a cached copy under _localFileUrl when one
 * exists. Otherwise, when GameMain.CheckInternet reports a connection, it downloads the image from
 * _imgUrl and saves it there for later runs. Start picks the source once. Both load coroutines
 * then set the texture and resize the RectTransform to 1080 units wide, with the height keeping
 * the image's aspect ratio. Offline with no cached copy, nothing is loaded and the image keeps
 * whatever texture it already had.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Networking;
public class CompanyInfoImg : MonoBehaviour
{
    public string _imgFileName;
    /// <summary>
    /// Folder of the cached copy; it is used both for the existence check and as the directory
    /// CreateModelFile creates when missing.
    /// </summary>
    public string _localFileUrl;
    public string _imgUrl;
    // Start is called before the first frame update
    void Start()
    {
        if(!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            if (ISImgAssetExists(_localFileUrl + _imgFileName))
            {
                // The existence check joins the folder and name directly, so _localFileUrl ends
                // with a separator; the load URL's extra slash is harmless.
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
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
                // Reached only when online with no cached file. The download also writes the
                // cache, so a later Start takes the device branch instead.
                StartCoroutine(DownloadCompanyInfoImgFromServe(_imgUrl, _imgFileName));
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Logs the path and returns false when no file exists there, which includes the case of a
    /// missing folder.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        FileInfo file = new FileInfo(item);
        if (!file.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        else { return true; }

    }
    IEnumerator DownloadCompanyInfoImgFromServe(string url, string fileName)
    {
        print(url);
        WWW asset = new WWW(url);
        yield return asset;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(asset.error))
            {
                if (asset.isDone)
                {
                    byte[] info = asset.bytes;
                    int length = info.Length;
                    // Saves the raw downloaded bytes rather than a re-encoded texture, so the
                    // cached file matches what the server sent.
                    CreateModelFile(_localFileUrl, fileName, info, length);
                    gameObject.GetComponent<RawImage>().texture = asset.texture;
                    // The height is computed in integer arithmetic: a 2000×1000 image gives
                    // 1000*1080/2000 = 540, and any fraction is dropped.
                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, asset.texture.height * 1080 / asset.texture.width);
                    DestroyImmediate(asset.texture);
                    asset.Dispose();
                    Resources.UnloadUnusedAssets();
                }
            }
            else
            {
                print(asset.error);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create overwrites an existing file of the same name, so a fresh download
        // replaces the old cached copy.
        FileStream sw = new FileInfo(path + "//" + name).Create();
        //开始写入
        sw.Write(info, 0, length);
        //关闭流
        sw.Close();
        //销毁流
        sw.Dispose();
    }
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        WWW asset = new WWW(url);
        yield return asset;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(asset.error))
            {

                if (asset.isDone)
                {
                    print("aaaaaaa");
                    gameObject.GetComponent<RawImage>().texture = asset.texture;
                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, asset.texture.height * 1080 / asset.texture.width);
                    DestroyImmediate(asset.texture);
                    asset.Dispose();
                    Resources.UnloadUnusedAssets();
                }
            }
            else
            {
                print(asset.error);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }
}
