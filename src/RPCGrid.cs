/*
 * Drives one entry in a list of downloadable models: it shows the title and a preview image,
 * downloads or reuses the model file, spawns the model, and adds or removes the entry from the
 * user's favourites. The preview is cached under HouseMainImg and refetched when missing or, while
 * online, when its MD5 differs from _imgMD5. The toggle button's sprite name holds the state: the
 * download or update sprite makes BtnChangeRPCOnClicked fetch <_materialIndex>.uphom into Model
 * through loadasset, while any other sprite makes it spawn the model through ChangeRPC. Bundles
 * are shared through GameMain's LoadedAssetbundle, keyed by file MD5, and spawned models go into
 * RPCList and are selected through RPCControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class RPCGrid : MonoBehaviour
{

	public delegate void EventHandler(Texture materialTex, string materialId, string materialTitle, string catid);
	public static event EventHandler RPGridSellected;

	public GameObject _uiRootObj;
	public GameObject _unInternetObj;
	public string _imgUrl;
	public string _imgMD5;
	public string _catid = "";
	public string _materialIndex = "";
	public string _materialTitle = "";
	/// <summary>
	/// Passed to UnityWebRequest as the whole URL; assetName only names the saved file.
	/// </summary>
	public string _resServicePath;
	public Text _titleObj;
	public Image _imgObj;
	/// <summary>
	/// BtnChangeRPCOnClicked reads the name of this button's Image sprite as the entry's state.
	/// </summary>
	public Button _btnToggleObj;
    public Sprite _btnFurnitureSellectBgTex;
    public Sprite _btnFurnitureDownloadTex;
    public Sprite _btnFurnitureUpdateTex;
	/// <summary>
	/// Progress image; Update shows it only while a download runs and sets its fill.
	/// </summary>
	public GameObject _downloading;
	public Toggle _btnFavorObj;

	/// <summary>
	/// Set in Start; DownLoadModelAsset and loadasset depend on it, so Start must have run first.
	/// </summary>
	string _modelAssetPath;

	/// <summary>
	/// Non-null only while loadasset's request is in flight; Update reads its progress.
	/// </summary>
	UnityWebRequest wwwDownloadAsset;

	/// <summary>
	/// Seconds the no-internet notice has been showing; reset when it hides.
	/// </summary>
	float _timer;


	// Start is called before the first frame update
	void Start()
	{
		_modelAssetPath = Application.persistentDataPath + "/Model/";
		print(_modelAssetPath);
		InitImg();
	}


    public void InitImg()
    {
        gameObject.SetActive(true);
        _titleObj.text = _materialTitle;
        // Cleared first so a reused entry shows no old picture while the new one loads.
        _imgObj.sprite = null;
        if (!ISImgAssetExists(_materialIndex + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");
            // The same HouseMainImg folder that ISImgAssetExists checks and
            // DownloadImgAssetFromServe writes.
            string imgFilePath = string.Format("{0}/HouseMainImg/{1}.png", Application.persistentDataPath, _materialIndex);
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
        string path = Application.persistentDataPath + "/HouseMainImg/";

        //检测文件目录是否存在  
        if (!Directory.Exists(path))
        {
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
                    // Saved before display, so the next InitImg can read it locally when the hash
                    // matches.
                    CreateModelFile(Application.persistentDataPath + "/HouseMainImg/", _materialIndex + ".png", data, length);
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
        FileStream files = new FileInfo(path + "//" + name).Create();
        files.Write(info, 0, length);
        files.Close();
        files.Dispose();
    }






    public void BtnChangeRPCOnClicked()
	{
                
		// The sprite's asset name is the state: "btn-furniture-download" or "btn-furniture-update"
		// means fetch the file; any other sprite, such as the select sprite set after a download,
		// spawns the model.
		if (_btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-download" || _btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-update") {
			// Offline with a notice object assigned, the notice shows and nothing is fetched.
			if (!GameMain.CheckInternet() && _unInternetObj) {
				_unInternetObj.SetActive(true);
				return;
			}
            string modelFilePath = Application.persistentDataPath + "/Model/" + _materialIndex + ".uphom";
            // The bundle loaded from the old file is found by the old file's hash; Unload(false)
            // keeps objects already spawned from it.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(modelFilePath)))
            {
                print("清理旧assetbunddle");
                if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelFilePath)]) {
                    GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelFilePath)].Unload(false);
                    // The key goes with it, so ChangeRPC loads the new file even when its hash is
                    // the same.
                    GameMain.GetInstance().LoadedAssetbundle.Remove(MD5Control.GetInstance().GetFileHash(modelFilePath));
                }
            }


			// Set at once; loadasset sets it again on success or puts the download sprite back on
			// failure.
			_btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
			// Deleting the old file first means a failed download leaves no model file behind.
			DeleteModelRes(_materialIndex.ToString().Trim());
			_downloading.SetActive(true);
			DownLoadModelAsset(_resServicePath, string.Format("{0}.uphom", _materialIndex));
		} else {
			StartCoroutine(ChangeRPC(_materialIndex.ToString().Trim()));
		}
	}


	public IEnumerator ChangeRPC(string ID)
	{
		// Spawns the model stored as <ID>.uphom: it reads the file, takes the bundle from
		// LoadedAssetbundle or the file, loads the "Model" asset, then places, outlines and
		// selects an instance.
		string _fileUrl = Application.persistentDataPath + "/Model/" + ID + ".uphom";
		print(_fileUrl);
		using (WWW asset = new WWW("file://" + _fileUrl)) {
			yield return asset;
			// A file that cannot be read is deleted and nothing is spawned.
			if (asset.error != null) {
				Debug.LogError(asset.error);
				asset.Dispose();
				new FileInfo(_fileUrl).Delete();
				yield break;
			}
            AssetBundle assetBundle;
            // A bundle already loaded from a file with the same hash is reused, because Unity will
            // not load the same bundle twice.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(_fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(_fileUrl)];
            }
            else {
                assetBundle = asset.assetBundle;
                // A file that is not a bundle gives null, which is neither kept nor used.
                if (assetBundle == null) {
                    yield break;
                }
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(_fileUrl), assetBundle);
            }

            AssetBundleRequest request = assetBundle.LoadAssetAsync("Model", typeof(GameObject));
			yield return request;

			GameObject _newRPC = Instantiate(request.asset) as GameObject;
			if (MaterialControl._aroundModelObj) {
				// With a surrounding model present, the model goes where the screen point at half
				// width and one third height meets the plane y = 0; example, on a 1920x1080 screen
				// that point is (960, 360). Otherwise it goes to (5, 0, 25).
				_newRPC.transform.position = RPCControl.GetPlaneInteractivePoint(new Vector3(Screen.width/2f, Screen.height/3f, 0f), 0, null);
			} else {
				_newRPC.transform.position = new Vector3(5, 0, 25);
			}

			// The name and RPC.ID both take the ID, which is the trimmed _materialIndex.
			_newRPC.transform.name = ID;
			_newRPC.transform.localScale = Vector3.one;
			_newRPC.AddComponent<RPC>(); 
			_newRPC.GetComponent<RPC>().ID = ID;
			// The outline cube from Resources is parented and sized to the model's BoxCollider, so
			// the model needs one; RPCControl also uses it to offset copies.
			GameObject _outline= Instantiate(Resources.Load("OutlineCube")) as GameObject;
			_outline.transform.parent = _newRPC.transform;
			_outline.transform.localPosition = _newRPC.GetComponent<BoxCollider>().center;
			_outline.transform.localScale = _newRPC.GetComponent<BoxCollider>().size;


			GameMain.GetInstance().RPCList.Add(_newRPC);

			// Selecting through the RPCControl on MaterialControl's touch object opens the panel
			// and shows outlines for the new model.
			_uiRootObj.GetComponent<MaterialControl>()._touchControlObj.GetComponent<RPCControl>().RPCPicked(_newRPC);

			asset.Dispose();
		}
		Resources.UnloadUnusedAssets();

	}




	public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
	{
		if (!Directory.Exists(_modelAssetPath)) {
			Directory.CreateDirectory(_modelAssetPath);
		}
		print(modelServiceAssetPath);
		// The download runs on the outdoor panel's controller, which stays active, so opening another
		// list hides this one without stopping the download midway over a missing model.
		_uiRootObj.GetComponent<OutdoorControl>().StartCoroutine(loadasset(modelServiceAssetPath, assetName));
	}

	void DeleteModelRes(string id)
	{
		string filePath = string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, id);
		// Any exception from the delete is swallowed.
		try {
			if (File.Exists(filePath)) {
				File.Delete(filePath);
			}
		} catch (Exception) {
		}
	}



	IEnumerator loadasset(string url, string assetName)
	{
		if (!Directory.Exists(_modelAssetPath)) {
			Directory.CreateDirectory(_modelAssetPath);
		}
		// The body goes to <name>.downloading and is renamed only on success, so a partial file
		// never carries the final name. Example: assetName "12.uphom" saves as
		// "12.uphom.downloading".
		string savePath = _modelAssetPath + "//" + assetName + ".downloading";
		using (wwwDownloadAsset = new UnityWebRequest(url)) {
			wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
			yield return wwwDownloadAsset.Send();
			// Network and HTTP errors both count as failure; the flags are read before the field
			// is cleared.
			bool downloaded = !wwwDownloadAsset.isNetworkError && !wwwDownloadAsset.isHttpError;
			// Clearing the field stops Update showing progress; the using statement still disposes
			// the request, since it holds its own reference.
			wwwDownloadAsset = null;

			// On a failed download or rename the download sprite comes back, so the next tap
			// retries.
			if(downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName)){
				print(assetName);
				print("下载并修改名称成功");
				_btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
			}else{
				print("修改名称失败");
				_btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureDownloadTex;
			}
		}
	}



	private bool ChangeFileName(string strRelativePath,string desRelativePath)
	{
		try
		{
			if (File.Exists(strRelativePath))
			{
				// File.Move throws if the destination exists, and the catch turns that into false.
				File.Move(strRelativePath,desRelativePath);
				return true;
			}
			return false;
		}
		catch
		{
			return false;
		}
	}




	// Update is called once per frame
	void Update()
	{
		if (wwwDownloadAsset != null && !wwwDownloadAsset.isDone)
		{
			_downloading.gameObject.SetActive(true);
			// downloadProgress runs from 0 to 1, so 0.4 fills 40% of the image.
			_downloading.GetComponent<Image>().fillAmount = wwwDownloadAsset.downloadProgress;
		}
		else
		{
			_downloading.gameObject.SetActive(false);
		}

		if (_unInternetObj.activeSelf) {
			_timer += Time.deltaTime;
			// The notice hides itself after more than 3 seconds; _timer counts only while it is
			// showing.
			if (_timer > 3.0f) {
				_timer = 0;
				_unInternetObj.SetActive(false);
			}
		}
	}


	public void BtnFavorOnClicked()
	{
		if (!GameMain.CheckInternet()) {
			_unInternetObj.SetActive(true);
			// Offline the toggle is forced back off and no request is sent.
			_btnFavorObj.isOn = false;
			return;
		}
		// isOn picks the request: on adds the favourite, off removes it.
		if (_btnFavorObj.isOn) {
			StartCoroutine(AddFavor());
		} else {
			StartCoroutine(RemoveFavor());
		}
	}

	IEnumerator AddFavor()
	{
		// userid comes from PlayerPrefs "UserId", title from the displayed title, infoid is
		// _materialIndex and note is "APP".
		var www_url = string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}", 
			UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 
			_titleObj.text, _materialIndex, "APP");
		print(www_url);
		UnityWebRequest www_instance = UnityWebRequest.Get(www_url);
		yield return www_instance.Send();

		if (www_instance.error != null)
		{
			Debug.Log(www_instance.error);
		}
		else
		{
			string buf = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
			print(buf);
			// The reply is read as a JSON object whose "body" is "1" on success or "0" on failure,
			// with "msg" logged in both cases; any other body is logged as an error.
			Dictionary<string, object> msgInfo = MiniJSON.Json.Deserialize(buf) as Dictionary<string, object>;
			string body = msgInfo["body"].ToString().Trim();
			if (body == "0") {
				Debug.Log("收藏失败");
				Debug.Log(msgInfo["msg"].ToString().Trim());
			} else if (body == "1") {
				Debug.Log("收藏成功");
				Debug.Log(msgInfo["msg"].ToString().Trim());
			} else {
				Debug.Log("报错");
			}
		}
	}



	IEnumerator RemoveFavor()
	{
		// Same exchange as AddFavor without title and note; "msg" is logged only on failure.
		var www_url = string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}", 
			UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 
			_materialIndex);
		print(www_url);
		UnityWebRequest www_instance = UnityWebRequest.Get(www_url);
		yield return www_instance.Send();

		if (www_instance.error != null)
		{
			Debug.Log(www_instance.error);
		}
		else
		{
			string buf = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
			print(buf);
			Dictionary<string, object> msgInfo = MiniJSON.Json.Deserialize(buf) as Dictionary<string, object>;
			string body = msgInfo["body"].ToString().Trim();
			if (body == "0") {
				Debug.Log("取消收藏失败");
				Debug.Log(msgInfo["msg"].ToString().Trim());
			} else if (body == "1") {
				Debug.Log("取消收藏成功");
			} else {
				Debug.Log("报错");
			}
		}


	}




}
