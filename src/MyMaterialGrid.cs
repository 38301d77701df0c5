/*
 * Shows one material item's thumbnail in a UI grid, caching the image per user at
 * persistentDataPath/MyMaterialImg/<UserId>/<ID>.png. InitImg runs from Start and picks a source.
 * With no cached file it downloads from _imgUrl. With a cached file whose hash differs from
 * _imgMD5, it downloads again, but only when GameMain.CheckInternet() is true. Otherwise it loads
 * the cached file. Server downloads go to disk through CreateModelFile before the sprite is built.
 * Every path reads PlayerPrefs "UserId" at call time, so switching users changes the folder used.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
public class MyMaterialGrid : MonoBehaviour
{
    public string ID;
    public string _imgUrl;
    public string _imgMD5;
    public string _fileurl;
    public string _fileurlMD5;
    public Text _titleObj;
    public Image _mainTexObj;
    public GameObject _btnDeleteObj;
    public GameObject _unInternetObj;
    /// <summary>
    /// Seconds _unInternetObj has been visible. Reset to 0 when the notice is hidden.
    /// </summary>
    private float _timer = 0;
    void Start()
    {
        InitImg();
    }

    public void InitImg()
    {
        // Stops loads still running from an earlier call, so a slower earlier coroutine cannot
        // finish later and overwrite the sprite this call sets.
        StopAllCoroutines();
        gameObject.SetActive(true);
        if (!ISImgAssetExists(ID+".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");

            string abpath = string.Format("{0}/MyMaterialImg/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), ID);
            // When offline, a cached file with a mismatched hash is still shown rather than
            // leaving the image empty.
            if (_imgMD5 != MD5Control.GetInstance().GetFileHash(abpath)&& GameMain.CheckInternet())
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", abpath)));
            }

        }

    }

    private void Update()
    {
        if(_unInternetObj.activeSelf)
        {
            _timer += Time.deltaTime;
            // At 60 fps the timer passes 3 after 181 frames, because 180 frames give exactly 3.0
            // and the test needs more than 3.
            if(_timer>3)
            { 
                _timer = 0;
                _unInternetObj.SetActive(false);
            }
        }
    }
    /// <summary>
    /// 判断文件是否下载
    /// </summary>
    bool IsProjectExists(string item)
    {
      
        // Creates the per-user file folder as a side effect, even when only checking.
        string _path = string.Format("{0}/MyMaterialFile/{1}", Application.persistentDataPath,PlayerPrefs.GetString("UserId"));

        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }
        print(_path + "//" + item + ".xml");

        if (!(new FileInfo(_path + "//" + item + ".xml").Exists))
        {
            Debug.Log(item + "方案未下载");
            return false;
        }
        return true;
    }
   
    /// <summary>
    /// On a request error it only logs, leaving the current sprite unchanged. Exceptions inside the
    /// try are caught and their Data logged.
    /// </summary>
    IEnumerator DownloadImgAssetFromServe(string url)
    {
        print(url);
        var www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] buffer = www.bytes;
                    int length = buffer.Length;
                    // The file is written before the sprite is made, so the next InitImg finds it
                    // cached and checks its hash against _imgMD5.
                    CreateModelFile(Application.persistentDataPath + "/MyMaterialImg/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png", buffer, length);                  
                    _mainTexObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    // Frees the texture and unloaded assets so thumbnails do not pile up in memory
                    // as grid items reload.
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
    /// Same flow as the image download, but it writes into the MyMaterialFile folder and sets no
    /// sprite.
    /// </summary>
    IEnumerator DownloadFileAssetFromServe(string url)
    {
        print(url);
        var www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] buffer = www.bytes;
                    int length = buffer.Length;
                    CreateModelFile(Application.persistentDataPath + "/MyMaterialFile/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png", buffer, length);    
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

    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        // FileInfo.Create creates the file or truncates an existing one, so a redownload replaces
        // the old bytes.
        FileStream sw = new FileInfo(path + "//" + name).Create();
        // Writes the first length bytes; callers pass the buffer's full length.
        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();
    }

    /// <summary>
    /// 判断文件是否下载
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        // Creates the per-user image folder if absent, so later writes there have a directory.
        string _path = Application.persistentDataPath + "/MyMaterialImg/" + PlayerPrefs.GetString("UserId") + "/";

        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }
        print(_path + "//" + item);

        if (!(new FileInfo(_path + "//" + item).Exists))
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    bool ISFileAssetExists(string item)
    {
        string _path = Application.persistentDataPath + "/MyMaterialFile/" + PlayerPrefs.GetString("UserId") + "/";

        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }
        print(_path + "//" + item);

        if (!(new FileInfo(_path + "//" + item).Exists))
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Loads a cached image without writing anything to disk.
    /// </summary>
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        var www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    _mainTexObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));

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
}
