using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using MiniJSON;

public class VrCode : MonoBehaviour {

    public string ID;
    public string _imgUrl;
    public string _imgMD5;
    public string _material_class;
    public string _my_material_class;
    public Image _mainTexObj;
    public string _mainTexUrl;
    public string _websiteUrl;

    private float _timer;

    void Start () {

	}

    /// <summary>
    /// Runs on every activation, so reopening the panel reloads the image. With no cached file it
    /// tries the server even when offline.
    /// </summary>
    void OnEnable()
    {
        if (!ISImgAssetExists(ID + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            return;
        }
        else
        {
            print("本地");
            string imgFilePath = string.Format("{0}/VRCode/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"),ID);
            if (GameMain.CheckInternet() && _imgMD5 != MD5Control.GetInstance().GetFileHash(imgFilePath))
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                return;
            }
            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", imgFilePath)));
        }

    }

    void OnDisable()
    {
        // Dropping the sprite here means the next activation shows no old image while the new one
        // loads.
        _mainTexObj.sprite = null;
    }

    // Update is called once per frame
    void Update () {
	
	}

    /// <summary>
    /// Checks for {item}.xml in the same per-user folder, creating the folder if it is missing.
    /// </summary>
    private bool IsProjectExists(string item)
    {
        string path = Application.persistentDataPath + "/VRCode/" + PlayerPrefs.GetString("UserId");
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        print(path + "//" + item + ".xml");
        if (!new System.IO.FileInfo(path + "//" + item + ".xml").Exists)
        {
            Debug.Log(item + "方案未下载");
            return false;
        }
        return true;
    }


    /// <summary>
    /// Writes the response bytes into the per-user folder before showing them, so the next
    /// activation finds a cached copy.
    /// </summary>
    IEnumerator DownloadImgAssetFromServe(string url)
    {
        print(url);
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
                        byte[] result = www.bytes; int length = result.Length;
                        CreateModelFile(Application.persistentDataPath + "/VRCode/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png", result, length);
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

    /// <summary>
    /// FileInfo.Create replaces an existing file of that name; only the first length bytes are
    /// written.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        System.IO.FileStream fs = new System.IO.FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }

    /// <summary>
    /// Creates the per-user folder as a side effect, so this check also prepares the place
    /// DownloadImgAssetFromServe writes to.
    /// </summary>
    private bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/VRCode/" + PlayerPrefs.GetString("UserId") + "/";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        if (!new System.IO.FileInfo(path + "//" + item).Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Errors are only logged, leaving _mainTexObj without a sprite.
    /// </summary>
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
                        _mainTexObj.sprite = Sprite.Create(www.texture,
                            new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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
}
