/*
 * Shows one product detail image in a RawImage, loading it from the server when online and from a
 * cached file when offline. An online download is also written to _localFileUrl under
 * _imgFileName, the file the offline path later looks for. Offline with no cached file, nothing is
 * loaded. Either load makes the RectTransform 1080 wide, with the height scaled to keep the aspect
 * ratio, and sets its local y to half that height. OnDestroy destroys whatever texture the
 * RawImage holds.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class ProductDetailImg : MonoBehaviour
{
    public string _imgFileName;
    public string _localFileUrl;
    public string _imgUrl;
    
    // Use this for initialization
    void Start()
    {
        if (GameMain.CheckInternet() == false)
        {
            print("未链接网络，提示链接网络");

            if (ISImgAssetExists(Path.Combine(_localFileUrl, _imgFileName)))
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
            }
        }
        else
        {
            StartCoroutine(DownloadProductDetailImgFromServe(_imgUrl, _imgFileName));
        }
    }

    //销毁、及释放资源
    void OnDestroy()
    {
        Destroy(gameObject.GetComponent<RawImage>().texture);
        gameObject.GetComponent<RawImage>().texture = null;
    }

    // Update is called once per frame
    void Update()
    {
    }

    //判断图片资源是否存在
    bool ISImgAssetExists(string item)
    {
        FileInfo _imgFile = new FileInfo(item);
        if (!_imgFile.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }

        return true;
    }

    //详情图片从服务器上下载资源
    IEnumerator DownloadProductDetailImgFromServe(string url, string fileName)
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
                    byte[] pngBytes = www.bytes;
                    int length = pngBytes.Length;
                    // The downloaded bytes are cached before display.
                    CreateModelFile(_localFileUrl, fileName, pngBytes, length);

                    gameObject.GetComponent<RawImage>().texture = www.texture;
                    // The height uses integer math: a 750×1334 image gives 1334 * 1080 / 750 =
                    // 1920, with the fraction dropped.
                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080 / www.texture.width);

                    gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0, gameObject.GetComponent<RectTransform>().sizeDelta.y / 2, 0);

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets(); //释放内存
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception ee)
        {
            Debug.Log(ee.Data);
        }
    }

    //创建文件
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        print(path);

        // Creates the cache folder on first use; FileInfo.Create overwrites an existing file of
        // the same name.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        print(path + "//" + name);

        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        //关闭流
        fs.Close();
        fs.Dispose();
    }

    //从设备本地加载图片资源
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

                    // Same sizing and placement as the server path, with the texture read from the
                    // local file.
                    gameObject.GetComponent<RawImage>().texture = www.texture;
                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080 / www.texture.width);

                    gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
                    gameObject.GetComponent<RectTransform>().localPosition = new Vector3(0, gameObject.GetComponent<RectTransform>().sizeDelta.y / 2, 0);

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets(); //释放内存
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception ee)
        {
            Debug.Log(ee.Data);
        }
    }
}
