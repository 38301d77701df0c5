/*
 * Shows one skybox entry in a list: it fills in a title and a preview image, downloads the skybox
 * bundle file when asked, applies the bundle's "Skybox" material to the main camera, and toggles a
 * favorite on a web service. Start sets the local Model folder and calls InitImg, which reads the
 * preview from HouseMainImg or fetches it from _imgUrl and caches it there.
 * BtnChangeSkyboxOnClicked reads the button sprite's name to choose between downloading and
 * applying. loadasset saves the bundle under a temporary name and sets the button sprite by
 * outcome. Loaded bundles are shared through GameMain's LoadedAssetbundle, keyed by file hash, and
 * Update drives the progress fill while wwwDownloadAsset is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using MiniJSON;

public class SkyboxGrid : MonoBehaviour
{
    public string _catid = "";
    /// <summary>
    /// Used as the base file name of both the preview, as {index}.png, and the bundle, as
    /// {index}.uphom.
    /// </summary>
    public string _materialIndex = "";
    public string _materialTitle = "";
    public GameObject _uiRootObj;
    public GameObject _unInternetObj;
    public string _imgUrl;
    public string _imgMD5;
    /// <summary>
    /// Passed to UnityWebRequest unchanged as the bundle URL; the asset name is used only for the
    /// local file name.
    /// </summary>
    public string _resServicePath;
    public Text _titleObj;
    public Image _imgObj;
    public Button _btnToggleObj;
    /// <summary>
    /// These sprites also act as state: BtnChangeSkyboxOnClicked compares the button's current
    /// sprite name with btn-furniture-download and btn-furniture-update, so the assets must keep
    /// those names.
    /// </summary>
    public Sprite _btnFurnitureSellectBgTex;
    public Sprite _btnFurnitureDownloadTex;
    public Sprite _btnFurnitureUpdateTex;
    /// <summary>
    /// Holds an Image whose fillAmount shows download progress; Update shows or hides it every
    /// frame.
    /// </summary>
    public GameObject _downloading;
    public Toggle _btnFavorObj;

    private string _modelAssetPath;
    /// <summary>
    /// Set only while a download request is running, which is what Update checks before reading
    /// progress.
    /// </summary>
    private UnityWebRequest wwwDownloadAsset;
    /// <summary>
    /// Seconds the no-internet tip has been visible; it goes back to zero when the tip is hidden.
    /// </summary>
    private float _timer;

    void Start()
    {
        _modelAssetPath = Application.persistentDataPath + "/Model/";
        print(_modelAssetPath);
        // _modelAssetPath is set before this call, and DownLoadModelAsset and loadasset create and
        // write into that folder.
        InitImg();
    }

    /// <summary>
    /// Clears the old sprite so a stale preview is not shown while the new one loads. The preview
    /// comes from the server when no cached file exists, or when online and the cached file's hash
    /// differs from _imgMD5. Otherwise it is read from disk, so offline a cached file is used even
    /// if it is out of date.
    /// </summary>
    public void InitImg()
    {
        // The object is activated first because StartCoroutine below cannot start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);
        _titleObj.text = _materialTitle;
        _imgObj.sprite = null;

        if (!ISImgAssetExists(_materialIndex + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            return;
        }
        else
        {
            print("本地");
            string imgFilePath = string.Format("{0}/HouseMainImg/{1}.png", Application.persistentDataPath, _materialIndex);
            if (GameMain.CheckInternet() && _imgMD5 != MD5Control.GetInstance().GetFileHash(imgFilePath))
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                return;
            }

            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", imgFilePath)));
        }
    }

    /// <summary>
    /// Creates the HouseMainImg folder as a side effect and returns whether {item} exists there.
    /// </summary>
    private bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/HouseMainImg/";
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
                        _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture,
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

    /// <summary>
    /// Fetches the preview, writes the received bytes to HouseMainImg/{index}.png so the next
    /// InitImg finds them locally, then shows the image.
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
                        CreateModelFile(Application.persistentDataPath + "/HouseMainImg/", _materialIndex + ".png", result, length);
                     
                        _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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
    /// FileInfo.Create replaces any existing file of that name, so an out-of-date preview is
    /// overwritten in full. Only the first length bytes of info are written.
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
    /// The button's sprite name picks the action. The download or update sprite means the bundle
    /// must be fetched first; any other sprite means it is on disk and can be applied.
    /// </summary>
    public void BtnChangeSkyboxOnClicked()
    {
        if (_btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-download" || _btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-update")
        {
            // The tip is shown only when it is assigned; Update hides it again after three
            // seconds.
            if (!GameMain.CheckInternet() && _unInternetObj)
            {
                _unInternetObj.SetActive(true);
                return;
            }

            string filePath = Application.persistentDataPath + "/Model/" + _materialIndex + ".uphom";

            // A bundle loaded from the old file is found by that file's hash and unloaded before
            // the file is deleted and replaced. Unload(false) keeps objects already taken from it,
            // such as a skybox material in use.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(filePath)))
            {
                print("清理旧assetbunddle");
                if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(filePath)])
                {
                    GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(filePath)].Unload(false);
                    // The key goes with it, so ChangeSkybox loads the new file even when its hash
                    // is the same.
                    GameMain.GetInstance().LoadedAssetbundle.Remove(MD5Control.GetInstance().GetFileHash(filePath));
                }
            }

            // Switching to the select sprite at once sends a second click during the download to
            // ChangeSkybox instead of starting another download.
            _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;

            // The old file goes first so the downloaded one can later be renamed to the same name.
            DeleteModelRes(_materialIndex.ToString().Trim());

            _downloading.SetActive(true);
            DownLoadModelAsset(_resServicePath, string.Format("{0}.uphom", _materialIndex));
            return;
        }

        StartCoroutine(ChangeSkybox(_materialIndex.ToString().Trim()));
    }

    /// <summary>
    /// Loads {ID}.uphom from the Model folder. It reuses a bundle already registered under the
    /// file's hash, or registers the newly loaded one. It then loads the material named Skybox,
    /// sets it on the main camera's Skybox component and records ID as GameMain's OutdoorSkyboxId.
    /// </summary>
    public IEnumerator ChangeSkybox(string ID)
    {
        string fileUrl = Application.persistentDataPath + "/Model/" + ID + ".uphom";
        print(fileUrl);
        using (WWW asset = new WWW("file://" + fileUrl))
        {
            yield return asset;

            // A file that cannot be read is deleted before giving up.
            if (asset.error != null)
            {
                Debug.LogError(asset.error);
                asset.Dispose();
                new System.IO.FileInfo(fileUrl).Delete();
                yield break;
            }

            AssetBundle assetBundle;

            // Looking the bundle up by file hash means that identical files share one loaded
            // bundle. Unity will not load a second copy of a bundle that is already loaded.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                // A file that is not a bundle gives null, which is neither kept nor used.
                if (assetBundle == null)
                {
                    yield break;
                }
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetBundle);
            }

            AssetBundleRequest request = assetBundle.LoadAssetAsync("Skybox", typeof(Material));
            yield return request;
            // as Material gives null when the asset is missing or is not a material, and that null
            // then becomes the camera's skybox material.
            Camera.main.GetComponent<Skybox>().material = request.asset as Material;
            GameMain.GetInstance().OutdoorSkyboxId = ID;
            asset.Dispose();
        }
        // Frees assets no longer referenced, such as the previous skybox material once it has been
        // replaced.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// modelServiceAssetPath is the URL to fetch; assetName is only the name the file is saved
    /// under in the Model folder.
    /// </summary>
    public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
    {
        if (!System.IO.Directory.Exists(_modelAssetPath))
        {
            System.IO.Directory.CreateDirectory(_modelAssetPath);
        }
        print(modelServiceAssetPath);
        // The download runs on the outdoor panel's controller, which stays active, so opening another
        // list hides this one without stopping the download midway over a missing model.
        _uiRootObj.GetComponent<OutdoorControl>().StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }

    /// <summary>
    /// Deletes Model/{id}.uphom if it is present. Any exception is swallowed, so the caller goes on
    /// to the download either way.
    /// </summary>
    private void DeleteModelRes(string id)
    {
        string modelFilePath = string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, id);

        try
        {
            if (System.IO.File.Exists(modelFilePath))
            {
                System.IO.File.Delete(modelFilePath);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Saves the bundle through ToFileDownloadHandler, which gets a 65536-byte array and the
    /// temporary path. The button then shows the select sprite on success or the download sprite on
    /// failure.
    /// </summary>
    IEnumerator loadasset(string url, string assetName)
    {
        if (!System.IO.Directory.Exists(_modelAssetPath))
        {
            System.IO.Directory.CreateDirectory(_modelAssetPath);
        }

        // The download goes to a .downloading file first and is renamed only when the request
        // succeeded and the file exists afterwards.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";

        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            // A transfer failure or an error status leaves the file under its .downloading name.
            yield return wwwDownloadAsset.Send();
            bool downloaded = !wwwDownloadAsset.isNetworkError && !wwwDownloadAsset.isHttpError;
            // The field is cleared as soon as the request ends, so Update stops reading progress
            // from a request that the using block is about to dispose.
            wwwDownloadAsset = null;
            // File.Move throws when the target name already exists, which ChangeFileName turns
            // into false; DeleteModelRes clears that name before the download.
            if (downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print(assetName);
                print("下载并修改名称成功");

                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
            }
            else
            {
                print("修改名称失败");
                // Going back to the download sprite makes the next click retry the download.
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureDownloadTex;
            }
        }
    }

    /// <summary>
    /// Returns true only when the source file existed and the move succeeded; any exception gives
    /// false.
    /// </summary>
    private bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        try
        {
            if (System.IO.File.Exists(strRelativePath))
            {
                System.IO.File.Move(strRelativePath, desRelativePath);
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// downloadProgress runs from 0 to 1, the same range as fillAmount. When no request is running,
    /// the indicator is hidden every frame.
    /// </summary>
    void Update()
    {
        if (wwwDownloadAsset != null && !wwwDownloadAsset.isDone)
        {
            _downloading.gameObject.SetActive(true);
            _downloading.GetComponent<Image>().fillAmount = wwwDownloadAsset.downloadProgress;
        }
        else
        {
            _downloading.gameObject.SetActive(false);
        }

        // The tip stays up for just over three seconds of frame time, and _timer restarts from
        // zero for the next showing.
        if (_unInternetObj.activeSelf)
        {
            _timer += Time.deltaTime;
            if (_timer > 3)
            {
                _timer = 0;
                _unInternetObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reads isOn as the wanted state: on adds the favorite and off removes it. When offline the
    /// toggle is forced off and the tip is shown.
    /// </summary>
    public void BtnFavorOnClicked()
    {
        if (!GameMain.CheckInternet())
        {
            _unInternetObj.SetActive(true);
            _btnFavorObj.isOn = false;
            return;
        }
        // 添加收藏
        if (_btnFavorObj.isOn)
        {
            StartCoroutine(AddFavor());
        }
        // 取消收藏
        else
        {
            StartCoroutine(RemoveFavor());
        }
    }

    /// <summary>
    /// Sends the UserId from PlayerPrefs, the displayed title and _materialIndex as query values.
    /// The JSON reply's body is 1 on success and 0 on failure, and msg is logged in both cases.
    /// </summary>
    IEnumerator AddFavor()
    {
        string url = string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}"
                , UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _titleObj.text, _materialIndex, "APP");
        print(url);

        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string json = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(json);
            // On a reply without an error, the response must be a JSON object with a body key, or
            // the lookup below throws and ends the coroutine.
            Dictionary<string, object> API_element = Json.Deserialize(json) as Dictionary<string, object>;
            string body = API_element["body"].ToString().Trim();

            if (body == "0")
            {
                Debug.Log("收藏失败");
                Debug.Log(API_element["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("收藏成功");
                Debug.Log(API_element["msg"].ToString().Trim());
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    /// <summary>
    /// Same exchange as AddFavor, sent to the delete endpoint with only the user id and
    /// _materialIndex; msg is logged only when body is 0.
    /// </summary>
    IEnumerator RemoveFavor()
    {
        string url = string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}"
                    , UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _materialIndex);
        print(url);

        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();

        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string json = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(json);
            Dictionary<string, object> API_element = Json.Deserialize(json) as Dictionary<string, object>;
            string body = API_element["body"].ToString().Trim();

            if (body == "0")
            {
                Debug.Log("取消收藏失败");
                Debug.Log(API_element["msg"].ToString().Trim());
            }
            else if (body == "1")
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
