/*
 * Drives one house-model tile in a list. On start it shows the thumbnail from the HouseMainImg
 * cache, or downloads it when the file is missing or, while online, its MD5 differs. Half a second
 * later it shows _stateObj if the local .uphom model is missing or differs from _fileurlMD5. A
 * download click frees any AssetBundle that GameMain has loaded from the old files. It then
 * fetches the house model and the shared outdoor model into persistentDataPath/Model, each through
 * a ".downloading" file that is renamed on success. GameMain._outdoorDownloading keeps tiles from
 * fetching the outdoor model at the same time. Update shows each download as half of the progress
 * fill, and the Main scene opens from the click once both finished flags are set. The favourite
 * toggle calls the add or remove endpoint for this tile's ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.SceneManagement;
using MiniJSON;
using System;

public class HouseModelGrid : MonoBehaviour {
    /// <summary>
    /// Assigned in Start; the folder where both model files and their temporary .downloading files
    /// live.
    /// </summary>
    private string _modelAssetPath;
    public string ID;
    public string Name;
    public string _fileurl;
    /// <summary>
    /// Expected MD5 of the house model file, compared with MD5Control's hash of the local file.
    /// </summary>
    public string _fileurlMD5;
    public string _imgUrl;
    /// <summary>
    /// Expected MD5 of the cached thumbnail; a mismatch while online triggers a fresh download.
    /// </summary>
    public string _imgMD5;
    public List<string> _thumbes = new List<string>();
    public UILabel _lblTitle;
    public GameObject _downloading;
    public GameObject _unInternetObj;
    public GameObject _stateObj;
    public GameObject _btnOpenThumbObj;
    public UIToggle _btnFavorObj;
    /// <summary>
    /// Counts the seconds the no-internet notice has been visible, so Update can hide it after 3.
    /// </summary>
    private float _timer = 0;
    /// <summary>
    /// Holds a value only while loadasset's request block is running, and Update reads it for
    /// progress. The flag below becomes true only after a successful request and rename.
    /// </summary>
    UnityWebRequest wwwDownloadAsset;
    bool wwwDownloadAssetFinished = false;
    /// <summary>
    /// Same pair for the shared outdoor model handled by LoadOutdoorAsset.
    /// </summary>
    UnityWebRequest wwwDownloadOutdoorAsset;
    bool wwwDownloadOutdoorAssetFinished = false;
    // Use this for initialization
    void Start()
    {
        _modelAssetPath = Application.persistentDataPath + "/Model/";
        print(_modelAssetPath);
        // The same path that ISImgAssetExists checks and DownloadImgAssetFromServe writes to.
        string localPic = string.Format("{0}/HouseMainImg/{1}.png", Application.persistentDataPath, ID);
        if (!ISImgAssetExists(ID + ".png"))
        {
            print("服务器");
            if (!string.IsNullOrEmpty(_imgUrl))
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            }
            
        }
        else
        {
            print("本地");
            // Offline, the cached thumbnail is shown even when its hash no longer matches _imgMD5.
            if (GameMain.CheckInternet() && _imgMD5 != MD5Control.GetInstance().GetFileHash(localPic))
            {
                if (!string.IsNullOrEmpty(_imgUrl))
                {
                    StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                }
                  
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", localPic)));
            }
            
        }

        // Runs after the thumbnail work has started; the check itself waits half a second.
        StartCoroutine(CheckUpdate());


    }
    IEnumerator CheckUpdate()
    {
        yield return new WaitForSeconds(0.5f);
        string path = Application.persistentDataPath + "/Model/" + ID + ".uphom";
        string hashMd5 = MD5Control.GetInstance().GetFileHash(path);
        if (_stateObj)
        {
            // An empty hash, which means no local file, or a different hash marks the tile as
            // needing a download. BtnDownloadModelFromServe reads this marker when offline.
            if (string.IsNullOrEmpty(hashMd5) || _fileurlMD5 != hashMd5)
            {
                _stateObj.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Each request adds up to 0.5 to the fill, and an idle request counts as a full 0.5. With the
    /// house model at 40% and no outdoor request, the fill is 0.2 + 0.5 = 0.7.
    /// </summary>
    private void Update()
    {
        float assetDownloadProgress = 0;
        float outdoorAssetDownloadProgress = 0;
        if (wwwDownloadAsset != null && !wwwDownloadAsset.isDone)
        {
            _downloading.gameObject.SetActive(true);
            assetDownloadProgress = wwwDownloadAsset.downloadProgress / 2f;
        }
        else
        {
            assetDownloadProgress = 0.5f;
        }
        if (wwwDownloadOutdoorAsset != null && !wwwDownloadOutdoorAsset.isDone)
        {
            _downloading.gameObject.SetActive(true);
            outdoorAssetDownloadProgress = wwwDownloadOutdoorAsset.downloadProgress / 2f;
        }
        else
        {
            
            outdoorAssetDownloadProgress = 0.5f;
        }
        _downloading.GetComponent<UITexture>().fillAmount = assetDownloadProgress + outdoorAssetDownloadProgress;
        // Both models are current, so the progress indicator and the update marker are hidden.
        if (wwwDownloadAssetFinished && wwwDownloadOutdoorAssetFinished)
        {
            _downloading.SetActive(false);
            _downloading.GetComponent<UITexture>().fillAmount = 0;
            _stateObj.SetActive(false);
        }

        // Hides the no-internet notice after it has been visible for more than 3 seconds, then
        // resets the timer.
        if(_unInternetObj && _unInternetObj.activeSelf)
        {
            _timer += Time.deltaTime;
            if(_timer > 3)
            {
                _timer = 0;
                _unInternetObj.SetActive(false);
            }
        }
    }
    private void OnDestroy()
    {
        // A tile destroyed while it downloads the scenery lets other tiles download it again.
        if (wwwDownloadOutdoorAsset != null)
        {
            GameMain.GetInstance()._outdoorDownloading = false;
        }
    }
    /// <summary>
    /// Downloads the thumbnail, caches it as &lt;ID&gt;.png in HouseMainImg, and shows it on this
    /// tile's UITexture.
    /// </summary>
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
                    byte[] bytes = www.bytes;
                    int length = bytes.Length;
                    CreateModelFile(Application.persistentDataPath + "/HouseMainImg/", ID + ".png", bytes, length);
                    gameObject.GetComponent<UITexture>().mainTexture = www.texture;
                  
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

    /// <summary>
    /// Makes the folder when needed and writes length bytes; FileInfo.Create replaces any existing
    /// file.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        FileStream fileStream = new FileInfo(path + "//" + name).Create();
        fileStream.Write(info, 0, length);
        fileStream.Close();
        fileStream.Dispose();
    }
    /// <summary>
    /// Also creates the HouseMainImg folder when it is absent, before checking for the file.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/HouseMainImg/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + item);
        FileInfo f = new FileInfo(path + item);
        if (!f.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;

        }
        else
        {
            Debug.Log(item + "存在");
            return true;
        }
    }

    public void BtnDownloadModelFromServe(GameObject o)
    {
        // Clicks are ignored while the progress indicator is showing.
        if (!_downloading.activeSelf)
        {
            // Offline, the notice appears only when this tile needs an update. An offline tile
            // that is already current goes on and can open the scene.
            if (!GameMain.CheckInternet()  && _unInternetObj && _stateObj.activeSelf)
            {
                _unInternetObj.SetActive(true);
            }
            else
            {
                string modelPath = Application.persistentDataPath + "/Model/" + ID + ".uphom";
                print(modelPath);
                // LoadedAssetbundle is keyed by the MD5 of the bundle file. The old bundle is
                // unloaded with false, which keeps objects already taken from it, and the entry
                // becomes null but stays in the map.
                if(GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(modelPath)))
                {
                    print("清理旧assetbunddle");
                    if(GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelPath)])
                    {
                        GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelPath)].Unload(false);
                        GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelPath)] = null;
                    }
                }
                if (_fileurlMD5 != MD5Control.GetInstance().GetFileHash(modelPath))//如果本地下载了，并且服务器是修改的，才下载；只需要ID相同，且本地下载了，又是服务器数据，肯定是修改过的
                {
                    // Clears the old file first so the later rename into the final name does not
                    // meet an existing file.
                    DeleteModelRes(ID);
                    _downloading.SetActive(true);
                    if (!Directory.Exists(_modelAssetPath))
                    {
                        Directory.CreateDirectory(_modelAssetPath);
                    }
                    print(_fileurl);
                    StartCoroutine(loadasset(_fileurl, string.Format("{0}.uphom", ID)));
                }
                else
                {
                    // The local house model already matches the server, so its half of the
                    // progress is counted at once.
                    _downloading.GetComponent<UITexture>().fillAmount += 0.5f;
                    wwwDownloadAssetFinished = true;
                }
                // The outdoor model is shared by all tiles; its id comes from GameMain, and the
                // same unloading steps apply to it.
                string outDoorModelPath = Application.persistentDataPath + "/Model/" + GameMain.GetInstance().OutDoorModelId + ".uphom";
                if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(outDoorModelPath)))
                {
                    print("清理旧assetbunddle");
                    if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(outDoorModelPath)])
                    {
                        GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(outDoorModelPath)].Unload(false);
                        GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(outDoorModelPath)] = null;
                    }
                }
                // Expects the "OutdoorModel" preference to hold a JSON array; only its first entry
                // is used.
                List<object> list = Json.Deserialize(PlayerPrefs.GetString(String.Format("OutdoorModel"))) as List<object>;
                print(list.Count);
                if (list.Count > 0)
                {
                    // Serializing and parsing again turns the list item into a string-keyed
                    // dictionary.
                    Dictionary<string, object> dic = (Json.Deserialize(Json.Serialize(list[0])) as Dictionary<string, object>);
                    //桩木的名称
                    print(outDoorModelPath);
                    print(dic["itemid"].ToString().Trim());
                    string downloadPath = "";
                    // The outdoor model is always taken from the Android URL and MD5 fields of
                    // that entry.
                    downloadPath = dic["new_androidmodel"].ToString().Trim();
                 
                    string newModelMd5 = dic["new_androidmodel_md5"].ToString().Trim();
                    print(downloadPath);
                    print(newModelMd5);

                    // The GameMain flag stops two tiles downloading the shared scenery together.
                    // While another tile is downloading it, this tile does not count it as done.
                    if (newModelMd5 != MD5Control.GetInstance().GetFileHash(outDoorModelPath) && !GameMain.GetInstance()._outdoorDownloading)
                    {
                        DeleteModelRes(GameMain.GetInstance().OutDoorModelId);
                        _downloading.SetActive(true);
                        if (!Directory.Exists(_modelAssetPath))
                        {
                            Directory.CreateDirectory(_modelAssetPath);
                        }
                        print(downloadPath);
                        

                        // Set before the coroutine starts so a click on another tile in the same
                        // frame already sees the outdoor download as taken.
                        GameMain.GetInstance()._outdoorDownloading = true;
                        StartCoroutine(LoadOutdoorAsset(downloadPath, string.Format("{0}.uphom", GameMain.GetInstance().OutDoorModelId)));
                    }
                    else if (!GameMain.GetInstance()._outdoorDownloading)
                    {

                        // Counted as done only when no tile is downloading it. A tile that waits
                        // on another's download keeps its flag false until a later click.
                        _downloading.GetComponent<UITexture>().fillAmount += 0.5f;
                        wwwDownloadOutdoorAssetFinished = true;
                    }
                }
                // If any download started on this click, its flag is still false here. After
                // Update hides the indicator, a second click finds both files current and opens
                // the scene.
                if(wwwDownloadAssetFinished && wwwDownloadOutdoorAssetFinished)
                {
                    // Passes the chosen project to GameMain, which persists across the scene load,
                    // and clears EffectId before loading "Main".
                    GameMain.GetInstance().OpenProjectId = ID;
                    GameMain.GetInstance().OpenProjectName = Name;
                    GameMain.GetInstance().EffectId = "";
                    SceneManager.LoadScene("Main");
                }
            }
        }
    }
    /// <summary>
    /// Checks the cached file again, then loads it through the file URL that Start built.
    /// </summary>
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
       
        if (ISImgAssetExists(ID + ".png"))
        {
            print("1111111111111");
            print(url);
            print("1111111111111");
            WWW www = new WWW(url);
            yield return www;
            print("tttttttttttttttt");
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {

                    if (www.isDone)
                    {
                        gameObject.GetComponent<UITexture>().mainTexture = www.texture;
                        DestroyImmediate(www.texture);
                        www.Dispose();
                        www = null;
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
    //户型模型下载
    IEnumerator loadasset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        // The file is written under a ".downloading" name and renamed only after the request
        // succeeds. An interrupted download never has the final name that the MD5 checks read.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        print(savePath);
        print(url);

        // The request is stored in the field so Update can show its progress; the using block
        // disposes it after completion.
        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            // A 64 KB buffer is handed to the download handler with the temporary path.
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            // A transfer failure or an error status leaves the file under its .downloading name.
            yield return wwwDownloadAsset.Send();
            // Both transport failures and HTTP error statuses count as a failed download.
            bool downloaded = !wwwDownloadAsset.isNetworkError && !wwwDownloadAsset.isHttpError;
            //读取完毕  等关闭流
            wwwDownloadAsset = null;
            // The rename runs only after a good response, so the final file name appears only once
            // the data is complete.
            if (downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                wwwDownloadAssetFinished = true;
            }
            else
            {
                print("修改名称失败");
                // Hiding the indicator lets the user click again; the finished flag and the update
                // marker stay as they were.
                _downloading.SetActive(false);
            }

        }
    }
    //户外桩木下载
    IEnumerator LoadOutdoorAsset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        using (wwwDownloadOutdoorAsset = new UnityWebRequest(url))
        {
            wwwDownloadOutdoorAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            yield return wwwDownloadOutdoorAsset.Send();
            bool downloaded = !wwwDownloadOutdoorAsset.isNetworkError && !wwwDownloadOutdoorAsset.isHttpError;
            //读取完毕  等关闭流
            wwwDownloadOutdoorAsset = null;
            // Cleared after every request, successful or not, so any tile may fetch the outdoor
            // model next.
            GameMain.GetInstance()._outdoorDownloading = false;
            // File.Move fails when the target exists. DeleteModelRes runs before the download for
            // that reason. If the request or the move fails, the finished flag stays false.
            if (downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                wwwDownloadOutdoorAssetFinished = true;
            }
            else
            {
                print("修改名称失败");
                _downloading.SetActive(false);
            }

        }
    }
    /// <summary>
    /// Returns false when the source file is missing or File.Move throws, for example because the
    /// target already exists.
    /// </summary>
    private bool ChangeFileName(string strRelativePath, string desRelativePath)//要以相对路径论
    {
        try
        {
            if (File.Exists(strRelativePath))//strRelativePath相对路径是否存在 如果文件存在
            {
                File.Move(strRelativePath, desRelativePath);
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            return false;
        }
    }
    //删除模型分类下的户型文件夹
    void DeleteModelRes(string id)
    {
        // Uses the same Model/<id>.uphom path that the download and hash checks use.
        string path = string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, id);
        try
        {
            // A failed delete is ignored, and the rename after the download then reports the
            // failure.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {

        }
    }
    //收藏模型,已经收藏的取消收藏
    public void BtnFavorOnClicked()
    {
        // Offline, the notice is shown and the toggle is switched back off instead of sending a
        // request.
        if (!GameMain.CheckInternet())
        {
            _unInternetObj.SetActive(true);
            _btnFavorObj.GetComponent<UIToggle>().value = false;
        }
        else
        {
            if (_btnFavorObj.GetComponent<UIToggle>().value)
            {

                StartCoroutine(AddFavor());
            }
            else
            {
                StartCoroutine(RemoveFavor());
            }
        }
    }
    IEnumerator AddFavor()
    {
        // Sends the user id and this tile's ID as query parameters to the service root from
        // UserActivation.
        string url = string.Format("{0}/app/house/add_exhibit_favorite.php?userid={1}&infoid={2}",UserActivation.GetInstance().ServiceRootURL,  PlayerPrefs.GetString("UserId"), ID);
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            // The response body is decoded as UTF-8 JSON before its "body" field is read.
            string resultStr = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(resultStr);

            Dictionary<string, object> dic = (Json.Deserialize(resultStr) as Dictionary<string, object>);
            string resultCode = dic["body"].ToString().Trim();
            // A "body" of "0" means failure and "1" success, and both log the server's "msg". Any
            // other value logs only an error.
            if (resultCode == "0")
            {
                Debug.Log("收藏失败");
                Debug.Log(dic["msg"].ToString().Trim());

            }
            else if (resultCode == "1")
            {
                Debug.Log("收藏成功");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    IEnumerator RemoveFavor()
    {
        // Same request and response handling as AddFavor, except that a successful removal does
        // not log "msg".
        string url = string.Format("{0}/app/house/del_exhibit_favorite.php?userid={1}&infoid={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), ID);
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string resultStr = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(resultStr);

            Dictionary<string, object> dic = (Json.Deserialize(resultStr) as Dictionary<string, object>);
            string resultCode = dic["body"].ToString().Trim();
            if (resultCode == "0")
            {
                Debug.Log("取消收藏失败");
                Debug.Log(dic["msg"].ToString().Trim());

            }
            else if (resultCode == "1")
            {
                Debug.Log("取消收藏成功");
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
}
