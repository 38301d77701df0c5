/*
 * Runs one entry of the outdoor-style list: it shows the entry's thumbnail, downloads or applies
 * its model, and adds or removes it as a favourite on the server. The thumbnail is cached as
 * persistentDataPath/HouseMainImg/<_materialIndex>.png. When online, it is downloaded again if its
 * hash differs from _imgMD5. The style button's current sprite decides what a click does. A
 * download or update sprite fetches <_materialIndex>.uphom into persistentDataPath/Model through a
 * temporary .downloading file. Any other sprite loads that file as an AssetBundle and swaps the
 * shared MaterialControl._aroundModelObj. Start must run first because it sets the model folder
 * that the download code writes to.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OutdoorGrid : MonoBehaviour
{
    public GameObject _uiRootObj;
    public GameObject _unInternetObj;

    public string _imgUrl;
    /// <summary>
    /// Expected hash of the cached thumbnail, compared by exact string equality with MD5Control's
    /// file hash, so both must use the same text format.
    /// </summary>
    public string _imgMD5;

    /// <summary>
    /// Used as the full request URL for the model download, not joined with the file name.
    /// </summary>
    public string _resServicePath;//模型资源的服务器路径

    public Text _titleObj;//名称文本

    public Image _imgObj;

    /// <summary>
    /// The sprite on this button's Image is the entry's state: the select sprite means the model is
    /// on disk, and the download or update sprite (matched by sprite name) means a click downloads
    /// first.
    /// </summary>
    public Button _btnToggleObj;//换装修风格按钮

	public Sprite _btnFurnitureSellectBgTex;
	public Sprite _btnFurnitureDownloadTex;
	public Sprite _btnFurnitureUpdateTex;

	/// <summary>
	/// Needs an Image component, because Update drives its fillAmount with download progress.
	/// </summary>
	public GameObject _downloading;

    public Toggle _btnFavorObj;//收藏按钮

    /// <summary>
    /// Empty until Start runs, so a download started earlier would resolve against a relative path.
    /// </summary>
    private string _modelAssetPath = "";
    /// <summary>
    /// Non-null only while loadasset has a request in flight, which lets Update poll it for
    /// progress without any other signal.
    /// </summary>
    private UnityWebRequest wwwDownloadAsset;

    /// <summary>
    /// Seconds the no-internet notice has been visible, reset each time Update hides it.
    /// </summary>
    float _timer = 0;

    private void Start()
    {
        _modelAssetPath = Application.persistentDataPath + "/Model/";
        print(_modelAssetPath);

        InitImg();
    }

    public delegate void EventHandler(Texture materialTex, string materialId,string materialTitle, string catid);
	public static event EventHandler OutdoorGridSellected;

	public string _catid = "";//室外的大类编号
	public string _materialIndex = "";//ID
	public string _materialTitle = "";//材质名称

	public void InitImg()
	{
		gameObject.SetActive(true);

		_titleObj.text = _materialTitle;

		// Cleared first, so the entry shows no image if both the download and the local load fail.
		_imgObj.sprite = null;

        //检查本地是否存在
        if (!ISImgAssetExists(_materialIndex + ".png"))
		{
            print("服务器");
			StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
		}
        else
        {
            print("本地");
            string filePath = string.Format("{0}/HouseMainImg/{1}.png", Application.persistentDataPath, _materialIndex);
            // A cached file is replaced only when online and its hash differs; offline, the cached
            // copy is shown even if it is stale.
            if (GameMain.CheckInternet()&&_imgMD5!= MD5Control.GetInstance().GetFileHash(filePath))//是否需要更新
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                return;
            }
            
            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", filePath)));//加载本地资源
        }
    }

    /// <summary>
    /// Creates the HouseMainImg folder as a side effect, so later writes by CreateModelFile find it
    /// in place.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/HouseMainImg/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        FileInfo fileInfo = new FileInfo(path + "//" + item);
        if (!fileInfo.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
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
                    // The pivot of (0.5, 0.5) centres the sprite on the full texture rectangle.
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
                yield break;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }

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
                    byte[] img = www.bytes;
                    int iLength = www.bytes.Length;
                    // The bytes are written to the cache before the sprite is shown, so the next
                    // InitImg finds the file locally and checks its hash.
                    CreateModelFile(Application.persistentDataPath + "/HouseMainImg/", _materialIndex + ".png", img, iLength);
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
                yield break;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }

    /// <summary>
    /// FileInfo.Create overwrites any existing file, and only the first length bytes of info are
    /// written.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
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
    /// 点击切换室外风格
    /// </summary>
    public void BtnChangeOutdoorOnClicked()
	{
		//如果是"立即下载"
		if (_btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-download" || _btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-update")
		{
			//如果是可以下载，但是没有网络，隐藏下载信息，不下载
			if (!GameMain.CheckInternet() && _unInternetObj)
			{
                // The notice is shown only when the object is assigned; if it is null, the offline
                // check does not stop the download.
                _unInternetObj.SetActive(true);
				return;
			}

            // The bundle cache is keyed by the MD5 of the file on disk, so the old bundle must be
            // found and unloaded before DeleteModelRes removes that file. After the file is gone,
            // its key can no longer be computed.
            string modelassetpath = Application.persistentDataPath + "/Model/" + _materialIndex + ".uphom";
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(modelassetpath)))//释放掉旧的assetbunddle
            {
                print("清理旧assetbunddle");
                if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelassetpath)])
                {
                    GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelassetpath)].Unload(false);
                    GameMain.GetInstance().LoadedAssetbundle.Remove(MD5Control.GetInstance().GetFileHash(modelassetpath));
                }
            }
            // Switching to the select sprite right away means a second click during the download
            // takes the load path instead of starting another download.
            _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;

            DeleteModelRes(_materialIndex.ToString().Trim());//删掉已下载的模型资源

			_downloading.SetActive(true);

			// StartCoroutine runs loadasset up to its first yield at once, so wwwDownloadAsset is
			// already set when Update next checks it.
			DownLoadModelAsset(_resServicePath, _materialIndex + ".uphom");
			return;
		}
		// The ID is trimmed so that the file name matches the one the download saved.
		StartCoroutine(ChangeOutdoor(_materialIndex.ToString().Trim()));//直接切换模型

	}

    //赋值模型
    public IEnumerator ChangeOutdoor(string ID)
    {
        // Loads a previously downloaded .uphom file from the Model folder and replaces the scene's
        // outdoor model with the bundle's "Model" prefab.
        string fileUrl = Application.persistentDataPath + "/Model/"+ ID + ".uphom";
        print(fileUrl);
        WWW asset = new WWW("file://" + fileUrl);
        yield return asset;

        // An unreadable file is deleted.
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();
            FileInfo file = new FileInfo(fileUrl);
            file.Delete();
            yield break;
        }

        AssetBundle bundle;
        // A bundle already loaded for the same file hash is reused from the cache instead of being
        // loaded a second time.
        if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
        {
            bundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
        }
        else
        {
            bundle = asset.assetBundle;
            if (bundle == null)
            {
                asset.Dispose();
                yield break;
            }
            GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), bundle);
        }
        AssetBundleRequest request = bundle.LoadAssetAsync("Model", typeof(GameObject));
        yield return request;

     
        // MaterialControl._aroundModelObj is shared, so the previous outdoor model is destroyed
        // before its replacement is assigned.
        Destroy(MaterialControl._aroundModelObj);
        MaterialControl._aroundModelObj = null;
        GameObject ob = Instantiate(request.asset) as GameObject;
        MaterialControl._aroundModelObj = ob;
        // Only prefabs carrying OutdoorModel get the house logo texture and change the main
        // camera's skybox.
        if (MaterialControl._aroundModelObj.GetComponent<OutdoorModel>())
        {
            MaterialControl._aroundModelObj.GetComponent<OutdoorModel>()._logoObj.GetComponent<MeshRenderer>().material.mainTexture = _uiRootObj.GetComponent<HouseLogo>()._houseLogo; ;

            Camera.main.GetComponent<Skybox>().material = MaterialControl._aroundModelObj.GetComponent<OutdoorModel>()._skybox;
        }
        // The ID becomes both GameMain's current outdoor model ID and the instance's name.
        GameMain.GetInstance().OutDoorModelId = ID;
        ob.transform.name = GameMain.GetInstance().OutDoorModelId;
        ob.transform.localScale = Vector3.one;
        asset.Dispose();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 下载服务器端的模型资源
    /// </summary>
    public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        print(modelServiceAssetPath);
        // The download runs on the outdoor panel's controller, which stays active, so opening another
        // list hides this one without stopping the download midway over a missing model.
        _uiRootObj.GetComponent<OutdoorControl>().StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }

    /// <summary>
    /// Any IO error is swallowed, so a file that could not be deleted stays. The later rename onto
    /// that name then fails, and the button returns to the download sprite.
    /// </summary>
    private void DeleteModelRes(string id)
    {
        string filePath = string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, id);
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

        }
        catch (Exception)
        {

        }

    }

    IEnumerator loadasset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }

        // Saving under a .downloading suffix keeps an incomplete file from ever having the .uphom
        // name that ChangeOutdoor loads.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            yield return wwwDownloadAsset.Send();
            // The result is read before the field is cleared. The using block still disposes the
            // request because it holds its own reference.
            bool downloaded = !wwwDownloadAsset.isNetworkError && !wwwDownloadAsset.isHttpError;
            // Clearing the field makes Update hide the progress indicator from the next frame.
            wwwDownloadAsset = null;

            if (downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print(assetName);
                print("下载并修改名称成功");
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
            }
            else
            {
                print("修改名称失败");
                // Any network, HTTP or rename failure restores the download sprite, so the next
                // click retries the download.
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureDownloadTex;
            }


        }
    }

    /// <summary>
    /// Returns false if the source file is missing or if File.Move throws, for example when the
    /// destination already exists.
    /// </summary>
    bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        try
        {
            if (File.Exists(strRelativePath))//判断文件是否存在
            {
                File.Move(strRelativePath, desRelativePath);//改变文件名称
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    private void Update()
    {
        // downloadProgress runs from 0 to 1, which maps directly onto the Image fillAmount.
        if(wwwDownloadAsset!=null&&!wwwDownloadAsset.isDone)
		{
			_downloading.gameObject.SetActive(true);
			_downloading.GetComponent<Image>().fillAmount=wwwDownloadAsset.downloadProgress;
		}
		else 
		{
			_downloading.gameObject.SetActive(false);
		}

		// Each frame the notice stays visible adds to _timer; once the total passes 3 seconds, the
		// notice is hidden and the count starts again from 0.
		if(_unInternetObj.activeSelf)
		{
			_timer+=Time.deltaTime;
			if(_timer>3)
			{
				_timer=0;
				_unInternetObj.SetActive(false);
			}
		}
	}


    /// <summary>
    /// 点击收藏按钮
    /// </summary>
    public void BtnFavorOnClicked()
	{
		// When offline, the toggle is turned back off so it does not show a favourite that was
		// never sent.
		if(!GameMain.CheckInternet())
		{
            _unInternetObj.SetActive(true);
			_btnFavorObj.isOn=false;
			
			return;
		}
		// Runs after the toggle changes, so isOn holds the new state: on adds a favourite, and off
		// removes it.
		if(_btnFavorObj.isOn)
			StartCoroutine(AddFavor());
		else StartCoroutine(RemoveFavor());

	}

	/// <summary>
	/// Sends the user ID stored in PlayerPrefs, the label's title and _materialIndex as a GET
	/// query, then reads the JSON reply's body field.
	/// </summary>
	IEnumerator AddFavor()
	{
		string addFavorUrl=string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}",
										 UserActivation.GetInstance().ServiceRootURL,
										 PlayerPrefs.GetString("UserId"),
										 _titleObj.text,
										 _materialIndex,
										 "APP");//拼出访问URL
		print(addFavorUrl);
		UnityWebRequest www_instance = UnityWebRequest.Get(addFavorUrl);
		yield return www_instance.Send();

		if (www_instance.error != null)
		{
			Debug.Log(www_instance.error);
		}
		else
		{
			string res = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);//把接收到的信息保存到字节型的数组里
			print(res);
			var dic = Json.Deserialize(res) as Dictionary<string, object>;
			string body = dic["body"].ToString().Trim();//body字段作为判断条件
			// Only "0" and "1" are recognised; any other body value is logged as an error.
			if (body == "0")//0的话是失败
			{
				Debug.Log("收藏失败");
				Debug.Log(dic["msg"].ToString().Trim());
			}
			else if (body == "1")
			{
				Debug.Log("收藏成功");
				Debug.Log(dic["msg"].ToString().Trim());
			}
			else
			{
				Debug.Log("报错");
			}
		}
	}//AddFavor

	/// <summary>
	/// Same request-and-reply pattern as AddFavor, but only the user ID and _materialIndex are
	/// sent, and msg is logged only on failure.
	/// </summary>
	IEnumerator RemoveFavor()
	{
		string removeFavorUrl=string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}",
											UserActivation.GetInstance().ServiceRootURL,
											PlayerPrefs.GetString("UserId"),
											_materialIndex);//拼出访问URL
		
		
		print(removeFavorUrl);
		UnityWebRequest www_instance = UnityWebRequest.Get(removeFavorUrl);
		yield return www_instance.Send();

		if (www_instance.error != null)
		{
			Debug.Log(www_instance.error);
		}
		else
		{
			string res = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);//把接收到的信息保存到字节型的数组里
			print(res);
			var dic = Json.Deserialize(res) as Dictionary<string, object>;
			string body = dic["body"].ToString().Trim();//body字段作为判断条件
			if (body == "0")//0的话是失败
			{
				Debug.Log("取消收藏失败");
				Debug.Log(dic["msg"].ToString().Trim());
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
	}//RemoveFavor

}
