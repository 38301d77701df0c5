/*
 * Shows a bottom poster image whose URL is stored in PlayerPrefs under "PosterBottom". The image
 * is cached as a file under persistentDataPath/Logo, named after the URL's last path segment.
 * Start prefers the cached file whenever it exists, online or not, and downloads only when online
 * and no cached file is present. Both loaders set the image as this object's sprite and size it to
 * a width of 1280, keeping the image's aspect ratio.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PosterBottom : MonoBehaviour {



    string _imgFileName;
    string _localFileUrl;

    string _imgUrl;
	// Use this for initialization
	void Start () {



        string bottomUrl = PlayerPrefs.GetString("PosterBottom");
        print(bottomUrl);
        // With no URL stored, nothing is loaded.
        if (string.IsNullOrEmpty(bottomUrl))
        {
            return;
        }
        string[] urlParts = bottomUrl.Split('/');

        // The file name is the last segment of the URL: "a/b/bottom.png" gives "bottom.png".
        _imgFileName=urlParts[urlParts.Length - 1];

        _localFileUrl = string.Format("{0}/Logo/", Application.persistentDataPath);
        _imgUrl = bottomUrl;

        // Offline with no cached file, the object keeps whatever sprite it had.
        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            print(_localFileUrl);
            print(_imgFileName);
            //如果本地已下载  显示本地图片
            if (ISImgAssetExists(_localFileUrl+_imgFileName))
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl,_imgFileName)));
            }
            return;
        }
        else //如果链接网络   比对图片是否相同
        {
            
            print(_localFileUrl);
            // A cached file is used without comparing it to the server copy.
            if (ISImgAssetExists(_localFileUrl + _imgFileName))
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}/{1}", _localFileUrl, _imgFileName)));
            }
            else
            {
                StartCoroutine(DownloadPosterBottomImgFromServe(_imgUrl, _imgFileName));
            }
            
        }
    }

    // Update is called once per frame
    void Update () {
		
	}
    /// <summary>
    /// item is a full path to the file, not a name within a folder.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        
        FileInfo info = new FileInfo(item);
        if (!info.Exists)
        {
            Debug.Log(item + "图片未下载");

            return false;
        }
        else
        {
            return true;
        }
    }
    IEnumerator DownloadPosterBottomImgFromServe(string url,string fileName)
    {
        print(url);
        print(fileName);

        WWW www = new WWW(url);
        yield return www;
        print("hhhhhhhhhhhhhhh");
        if (string.IsNullOrEmpty(www.error))
        {
            if (www.isDone)
            {
                byte[] info = www.bytes;
                int length = info.Length;
                CreateModelFile(_localFileUrl, fileName, info, length);


                // Height over width keeps the aspect ratio at a fixed width of 1280: an 800×200
                // image gives 1280×320.
                float scaleratio = (float)www.texture.height / www.texture.width;

                this.gameObject.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));

                this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 1280 * scaleratio);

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
    /// Writes the first length bytes of info to path/name, creating the folder if needed and
    /// replacing an existing file.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        print(path+"//"+ name);
        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }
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
                    float scaleratio = (float)www.texture.height / www.texture.width;

                    this.gameObject.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));

                    this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 1280 * scaleratio);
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
