using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VrGrid : MonoBehaviour
{
    /// <summary>
    /// Server item id of this entry, sent as itemid when the title is edited or the entry is
    /// deleted.
    /// </summary>
    public string ID; //方案类型编号

    /// <summary>
    /// Preview URL. Its last '/' segment names the cached file, which InitImg stores in
    /// _imgUrlName.
    /// </summary>
    public string _imgUrl;
    public string _imgMD5;
    public string _imgUrlName;

    public string _fileurl;
    public string _fileurlMD5;

    public InputField _inputTitleObj; //显示方案标题的组件


    public Image _mainTexObj;

    public string _material_class; //方案类
    public string _my_material_class; //方案类
    public GameObject _btnDeleteObj;
    public GameObject _unInternetObj;

    /// <summary>
    /// Copied into the code panel's _imgUrl when this cell is clicked in the list.
    /// </summary>
    public string _panoramicCode;

    public string _websiteUrl;

    /// <summary>
    /// 计时器
    /// </summary>
    private float _timer;

    // Use this for initialization
    private void Start()
    {
        print("aaaaaaaaaaaa");
        InitImg();
    }

    public void InitImg()
    {
        // Activated first because Unity does not start coroutines on an inactive object, and both
        // branches below start one.
        gameObject.SetActive(true);

        print("bbbbbbbbbbb");
        var fileUrls = _imgUrl.Split('/');
        _imgUrlName = fileUrls[fileUrls.Length - 1];

        if (!ISImgAssetExists(_imgUrlName))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");

            // Same folder ISImgAssetExists just checked, keyed by the UserId in PlayerPrefs, so
            // each user has a separate cache.
            var imgPath = string.Format("{0}/VR/{1}/{2}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"),
                _imgUrlName);

            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", imgPath)));
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }


    /// <summary>
    /// Reports whether &lt;persistentDataPath&gt;/VR/&lt;UserId&gt;/&lt;item&gt;.xml exists, the
    /// file DownloadProjectFileFromServe writes for an id. It creates the user folder as a side
    /// effect when the folder is missing.
    /// </summary>
    private bool IsProjectExists(string item)
    {
        var projectAssetPath = string.Format("{0}/VR/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));
        if (!Directory.Exists(projectAssetPath)) Directory.CreateDirectory(projectAssetPath);
        
        print(projectAssetPath+"//" + item + ".xml");
        if (!new FileInfo(projectAssetPath + "//" + item + ".xml").Exists)
        {
            Debug.Log(item + "方案未下载");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 从服务器下载方案模型文件
    /// </summary>
    /// <param name="url"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    private IEnumerator DownloadProjectFileFromServe(string url, string id)
    {
        print(url);

        var www = new WWW(url);

        // Waits for the download. Errors are only printed, so on failure nothing is written and
        // the caller gets no signal.
        yield return www;
        print("tttttttttttttttt");

        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    var data = www.bytes;
                    var length = data.Length;

                    // Saves the bytes as <id>.xml in the user's folder, the name IsProjectExists
                    // looks for.
                    CreateModelFile(string.Format("{0}/VR/{1}", Application.persistentDataPath,
                        PlayerPrefs.GetString("UserId")), id + ".xml", data, length);
                  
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
    /// Writes the downloaded bytes to the cache, under the name taken from the url, before building
    /// the sprite, so the next InitImg for this user reads from disk. A cell bound to another entry
    /// meanwhile keeps that entry's sprite.
    /// </summary>
    private IEnumerator DownloadImgAssetFromServe(string url)
    {
        print(url);
        // Split before waiting, so the cache name comes from the URL this coroutine was started
        // with, even if _imgUrl changes meanwhile.
        var fileUrls = url.Split('/');

        using (var www = new WWW(url))
        {
            yield return www;
            print("tttttttttttttttt");

            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        var data = www.bytes;
                        var length = data.Length;

                        CreateModelFile(Application.persistentDataPath + "/VR/" +
                                        PlayerPrefs.GetString("UserId") + "/", fileUrls[fileUrls.Length - 1], data, length);

                        if (url == _imgUrl)
                        _mainTexObj.sprite = Sprite.Create(www.texture,
                            new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(.5f, .5f));

                        // Releases the texture object and the request, then asks Unity to unload
                        // assets that are no longer referenced.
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
    /// Writes length bytes of info to path/name and creates the folder if needed. FileInfo.Create
    /// replaces any existing file with that name, so a repeat download overwrites the cached copy.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);

        var sw = new FileInfo(path + "//" + name).Create();
        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();
    }

    /// <summary>
    /// Returns true only when the image file is already in the user's cache folder. On a fresh
    /// install the folder is created here and the result is false, which sends InitImg to the
    /// server.
    /// </summary>
    private bool ISImgAssetExists(string item)
    {
        var imgAssetPath = Application.persistentDataPath + "/VR/" + PlayerPrefs.GetString("UserId") + "/";
        if (!Directory.Exists(imgAssetPath)) Directory.CreateDirectory(imgAssetPath);
        
        print(imgAssetPath+ "//" + item);
        if (!new FileInfo(imgAssetPath + "//" + item).Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }

        return true;
    }

    private IEnumerator DownloadImgAssetFromDevice(string url)
    {
        // Captured before waiting so a cell rebound to another entry during the load is not given
        // this image.
        var imgUrl = _imgUrl;
        using (var www = new WWW(url))
        {
            yield return www;
            print("tttttttttttttttt");

            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        if (imgUrl == _imgUrl)
                        _mainTexObj.sprite = Sprite.Create(www.texture,
                            new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(.5f, .5f));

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
    /// Bound to the title input's submit. Offline, nothing is sent and the edited text stays only
    /// in the field.
    /// </summary>
    public void InputEditorPanomaticOnSubmited()
    {
        if (GameMain.CheckInternet()) StartCoroutine(UpdatePanoramicTitle(_inputTitleObj.text));
    }

    private IEnumerator UpdatePanoramicTitle(string title)
    {
        // The title is URL-escaped and a null title becomes an empty one. All parameters travel in
        // the query string, and the POST form is empty.
        var url =
            string.Format(
                "{0}/app/fangan/edit_fangan_panoramic.php?userid={1}&title={2}&itemid={3}",
                UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"),
                UnityWebRequest.EscapeURL(title ?? ""), ID);
        print(url);

        var form = new WWWForm();
        var upload = UnityWebRequest.Post(url, form);

        yield return upload.Send();
        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(
                upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(data);
            var dic = Json.Deserialize(data) as Dictionary<string, object>;
            // The server answers "1" for success and "0" for failure, and each is logged with msg.
            // Any other body is ignored, and a reply without a body key throws out of the
            // coroutine.
            var state = dic["body"].ToString().Trim();
            if (state == "0")
            {
                Debug.Log("修改全景失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (state == "1")
            {
                Debug.Log("修改全景成功");
                Debug.Log(dic["msg"].ToString().Trim());
            }
        }
    }

    /// <summary>
    /// Same flow as the panoramic title edit, but for 360 entries, posting to the 360 endpoint.
    /// </summary>
    public void InputEditorPanomatic360OnSubmited()
    {
        if (GameMain.CheckInternet()) StartCoroutine(UpdatePanoramic360Title(_inputTitleObj.text));
    }

    private IEnumerator UpdatePanoramic360Title(string title)
    {
        var url =
            string.Format("{0}/app/fangan/edit_fangan_360.php?userid={1}&title={2}&itemid={3}",
                UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"),
                UnityWebRequest.EscapeURL(title ?? ""), ID);
        print(url);

        var form = new WWWForm();
        var upload = UnityWebRequest.Post(url, form);

        yield return upload.Send();
        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(
                upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(data);
            var dic = Json.Deserialize(data) as Dictionary<string, object>;
            var state = dic["body"].ToString().Trim();
            if (state == "0")
            {
                Debug.Log("修改360失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (state == "1")
            {
                Debug.Log("修改360成功");
                Debug.Log(dic["msg"].ToString().Trim());
            }
        }
    }
}
