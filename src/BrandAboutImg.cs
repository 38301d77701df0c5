/*
 * Shows one brand image on this object's RawImage: with a connection it downloads _imgUrl, saves
 * the bytes as _imgFileName under _localFileUrl and displays them, and without one it loads that
 * saved file if it exists. The three public fields must be set before Start runs.
 * PersonHome.BrandAboutInit sets them right after Instantiate, which works because Unity calls
 * Start later, before the object's first frame update.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class BrandAboutImg : MonoBehaviour
{
    /// <summary>
    /// _localFileUrl is joined directly to _imgFileName in the existence check, so it needs a
    /// trailing separator, as the path PersonHome builds has.
    /// </summary>
    public string _imgFileName, _localFileUrl, _imgUrl;
    private void Start()
    {

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            if (ISImgAssetExists(_localFileUrl + _imgFileName))
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
            }
        }
        else
        {
            StartCoroutine(DownloadBrandAboutImgFromServe(_imgUrl, _imgFileName));
        }

    }

    // Update is called once per frame
    void Update()
    {

    }

    bool ISImgAssetExists(string imageFilePath)
    {
        FileInfo fileInfo = new FileInfo(imageFilePath);
        if (!fileInfo.Exists)
        {
            Debug.Log(imageFilePath + "图片未下载");
            return false;
        }
        return true;
    }
    IEnumerator DownloadBrandAboutImgFromServe(string url, string fileName)
    {
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone == true)
                {
                    byte[] b = www.bytes;
                    // The saved file is what a later offline Start finds at _localFileUrl +
                    // _imgFileName.
                    CreateModelFile(_localFileUrl,fileName, b, b.Length);

                    this.gameObject.GetComponent<RawImage>().texture = www.texture;
                    // Width is fixed at 1898 and height keeps the aspect ratio with integer math:
                    // a 949x500 image gives 500*1898/949 = 1000.
                    this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1898, www.texture.height * 1898 / www.texture.width);
                    DestroyImmediate(www.texture);
                    //释放WWW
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

    #region 写入本地
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息 
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create replaces an existing file, so a repeat download overwrites the cached
        // copy instead of failing.
        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }
    #endregion

    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone == true)
                {
                    print("aaaaaaa");
                    this.gameObject.GetComponent<RawImage>().texture = www.texture;
                    this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1898, www.texture.height * 1898 / www.texture.width);
                    DestroyImmediate(www.texture);
                    //释放WWW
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
