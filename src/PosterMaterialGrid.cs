using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PosterMaterialGrid : MonoBehaviour
{

	/// <summary>
	/// Names the cached image file, &lt;_materialIndex&gt;.png in the ProductMaterial folder.
	/// </summary>
	public string _materialIndex = "";
	string _modelAssetPath = "";
	public Image _imgObj;
	public Text _lblTitleObj;
	public Text _lblSeriesNameObj;
	public Text _lblStructureObj;
	public string _imgUrl;
	/// <summary>
	/// Compared with the cached file's hash only when online, so offline a cached file is shown
	/// even if it is outdated.
	/// </summary>
	public string _imgMD5;


	// Start is called before the first frame update
	void Start()
	{
		// Only printed here; the methods below build the same folder path themselves.
		_modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
		print(_modelAssetPath);
		InitImg();
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void InitImg() {
		// Activated first because StartCoroutine needs an active GameObject.
		gameObject.SetActive(true);
        if (!ISImgAssetExists(_materialIndex + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");
            string imgFilePath = string.Format("{0}/ProductMaterial/{1}.png", Application.persistentDataPath, _materialIndex);
            // Example: file cached and online with a different hash gives a fresh download that
            // overwrites it; the same file while offline is read from disk whatever its hash.
            if (GameMain.CheckInternet() && _imgMD5 != MD5Control.GetInstance().GetFileHash(imgFilePath))
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", imgFilePath)));
            }
        }
    }

    bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/ProductMaterial/";

        //检测文件目录是否存在  
        if (!Directory.Exists(path))
        {
            // Creating the folder here lets CreateModelFile and later checks find it in place.
            Directory.CreateDirectory(path);
        }
        //检测文件是否存在  
        FileInfo fileInfo = new FileInfo(path + "//" + item);
        print(path + "//" + item);
        if (!fileInfo.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        else
        {

            return true;
        }
    }

    //下载资源  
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
                    // The rect covers the whole texture and the pivot (0.5, 0.5) centres the
                    // sprite.
                    this._imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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


    //下载并保存资源  
    IEnumerator DownloadImgAssetFromServe(string url)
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
                    byte[] data = www.bytes;
                    int length = data.Length;
                    // The bytes are saved before display, so the next InitImg finds the file and,
                    // if its hash matches _imgMD5, reads it locally.
                    CreateModelFile(Application.persistentDataPath + "/ProductMaterial/", _materialIndex + ".png", data, length);
                    this._imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    yield break;
                }

            }
            else
            {

                // On a download error the Image keeps its current sprite and nothing is written.
                print(www.error);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }


    /// <summary>
    /// 创建本地文件
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息  
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create makes or truncates the file, so an older image with the same name is
        // replaced.
        FileStream files = new FileInfo(path + "//" + name).Create();
        files.Write(info, 0, length);
        files.Close();
        files.Dispose();
    }



}
