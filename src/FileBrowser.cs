/*
 * Lets the user take a photo or pick one from the gallery, preview it, and apply it as the main
 * texture of the mesh currently selected in the sibling MaterialControl component. It can also
 * upload the photo to a server as a named user material and cache it under the app's persistent
 * data folder. Picking or capturing feeds LoadImg, which stores the texture in myMaterialTex and
 * opens the choose panel. From that panel the texture is either applied directly, or uploaded by
 * AddUserNewMaterial and then saved and applied. BtnSellectMyMaterial reapplies a saved material
 * from the local cache, downloading it first when it is missing or stale. All cache paths are
 * keyed by the "UserId" string in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.UI;
using MiniJSON;
using System.Text;

public class FileBrowser : MonoBehaviour
{
	public Material _materialObj;
	/// <summary>
	/// Last picked or captured texture, set only by LoadImg; it stays null until an image has been
	/// loaded, so both choose-panel buttons assume LoadImg ran first.
	/// </summary>
	Texture2D myMaterialTex;

	public GameObject _chooseMyMaterialPanelObj;
	public Image _chooseMyMaterialMainTexObj;

	public GameObject _unInternetTipObj;

	public GameObject _savingMyMaterialPanelObj;
	public InputField _inputMyMaterialNameObj;

	public GameObject _permissionTipsObj;

	/// <summary>
	/// Set in Start and read only by SaveMyMaterialImg and SaveMyMaterialFile, so those two need
	/// Start to have run; the other cache paths read Application.persistentDataPath directly.
	/// </summary>
	private string _rootPath;

	// Use this for initialization
	void Start ()
	{
        _rootPath = Application.persistentDataPath;
    }

	// Update is called once per frame
	void Update ()
	{
        
    }

	private void FixedUpdate ()
	{
		
	}

	public void OpenSingleFile ()
	{
		// 2048 is handed through PickImage to NativeGallery.LoadImageAtPath as its maxSize limit.
		PickImage(2048);
	}

	public void BtnChooseMyMaterialOnClicked(){
		// A new Material is built from the template so _materialObj itself is never changed; only
		// its properties are copied into the mesh's slot 0.
		Material copymat = new Material(_materialObj);
		copymat.mainTexture = myMaterialTex;

		// Renderer.materials returns an array copy, so the array has to be assigned back for the
		// slot 2 change to take effect. The renderer must have at least three material slots or
		// the index 2 write throws.
		Material[] newMaterials = gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials;
        newMaterials[0].CopyPropertiesFromMaterial(copymat);
		newMaterials[2] = gameObject.GetComponent<MaterialControl>()._normalMaterial;
		gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials = newMaterials;
		_chooseMyMaterialPanelObj.SetActive(false);
	}

	public void BtnSaveAndChooseMyMaterialOnClicked(){
		// The offline check comes before the saving panel is shown; once the upload starts,
		// AddUserNewMaterial hides that panel at its end whatever the outcome.
		if (!GameMain.CheckInternet()) {
            _unInternetTipObj.SetActive(true);
            return;
        }
		_savingMyMaterialPanelObj.SetActive(true);
		StartCoroutine(AddUserNewMaterial(myMaterialTex));
	}

	public void BtnCancelChooseMyMaterialOnClicked(){
		_chooseMyMaterialPanelObj.SetActive(false);
	}

	public void BtnSellectMyMaterial(GameObject o){
		print(o.GetComponent<MyMaterialGrid>().ID);
		// The cache layout is persistentDataPath/MyMaterialFile/<UserId>/<ID>.png, the same layout
		// that CreateModelFile and SaveMyMaterialFile write to.
		String assetLocalFileUrl = string.Format("{0}/MyMaterialFile/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), o.GetComponent<MyMaterialGrid>().ID);
		print(assetLocalFileUrl);
		// A download happens when the file is absent or its hash differs from the grid's
		// _fileurlMD5. The || short-circuits, so no hash is computed for a missing file. When the
		// file is missing or stale and the device is offline, the method does nothing.
		if(!ISImgAssetExists(assetLocalFileUrl) || o.GetComponent<MyMaterialGrid>()._fileurlMD5 != MD5Control.GetInstance().GetFileHash(assetLocalFileUrl)){
			print("sss");
			if (GameMain.CheckInternet()) {
                StartCoroutine(DownloadFileAssetFromServe(o.GetComponent<MyMaterialGrid>()._fileurl, o.GetComponent<MyMaterialGrid>().ID));
                return;
            }
		}else{
			StartCoroutine(DownloadImgAssetFromDevice(o.GetComponent<MyMaterialGrid>().ID));
		}
	}

	/// <summary>
	/// Fetches the material image from url, writes the bytes into the local cache as
	/// &lt;ID&gt;.png, then chains DownloadImgAssetFromDevice to load and apply it; a request error
	/// is only printed.
	/// </summary>
	private IEnumerator DownloadFileAssetFromServe(String url, String ID)
	{
		print(url);
		WWW www= new WWW(url);
        yield return www;
		print("tttttttttttttttt");
		try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] bytes = www.bytes;
                    int lenth = bytes.Length;

                    // The downloaded bytes are written without being decoded, so the cached file
                    // holds exactly what the server sent.
                    CreateModelFile(Application.persistentDataPath + "/MyMaterialFile/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png", bytes, lenth);

                    DestroyImmediate(www.texture);
                    www.Dispose();


                    // The request and unused assets are released before the same image is loaded
                    // again from disk by the chained coroutine.
                    Resources.UnloadUnusedAssets();

                    StartCoroutine(DownloadImgAssetFromDevice(ID));
                    yield break;
                }
            }
            else
            {
                print(www.error);
            }

        }
        catch(Exception e){
            Debug.Log(e.Data);
        }
	}

	/// <summary>
	/// Creates the folder when it is missing, then writes the first length bytes of info;
	/// FileInfo.Create overwrites an existing file of the same name.
	/// </summary>
	private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        //文件流信息
        FileInfo file = new FileInfo(path + "//" + name);
		print(path);
        using (var stream = file.Create())
        {
            stream.Write(info, 0, length);
        }
    }

	/// <summary>
	/// Only checks that the file exists; a zero-length or corrupt file still counts as present.
	/// </summary>
	private bool ISImgAssetExists(string localFileUrl){
        if(!new FileInfo (localFileUrl).Exists){
            Debug.Log(localFileUrl + "图片未下载");
            return false;
        }

        return true;
    }

	private IEnumerator DownloadImgAssetFromDevice(string ID)
    {
        string assetLocalFileUrl = string.Format("{0}/MyMaterialFile/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString("UserId"), ID);
        if(ISImgAssetExists(assetLocalFileUrl)){
            assetLocalFileUrl = string.Format("file://{0}", assetLocalFileUrl);
			print(assetLocalFileUrl);
            WWW www= new WWW(assetLocalFileUrl);
            yield return www;
			print("tttttttttttttttt");
			try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
						Material copymat = new Material(_materialObj);
						copymat.mainTexture = www.texture;

						Material[] newMaterials = gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials;
						newMaterials[0].CopyPropertiesFromMaterial(copymat);
						newMaterials[2] = gameObject.GetComponent<MaterialControl>()._normalMaterial;
						gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials = newMaterials;
						gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex = "";
						gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex = ID;
						gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = "";
						gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId = "";
						_chooseMyMaterialPanelObj.SetActive(false);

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
            catch(Exception e){
                Debug.Log(e.Data);
            }
       }
    }

	/// <summary>
	/// Copies source into a new Texture2D of the same size by blitting to a temporary RenderTexture
	/// and reading its pixels back. The copy's pixels are readable on the CPU whatever the source's
	/// readability, which the Encode calls in AddUserNewMaterial need.
	/// </summary>
	Texture2D DuplicateTexture(Texture2D source)
    {
        RenderTexture renderTex = RenderTexture.GetTemporary( source.width, source.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        Graphics.Blit(source, renderTex);
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTex;
        Texture2D readableText = new Texture2D(source.width, source.height);
        readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
        readableText.Apply();
        // The previously active RenderTexture is restored so later rendering is not left targeting
        // the released temporary texture.
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTex);
        return readableText;
    }

	private IEnumerator AddUserNewMaterial(Texture2D m_tex)
    {
		print("aaaaaaaaaaaaaaa");
		Texture2D readableTexture = DuplicateTexture(m_tex);
        // The thumbnail is the readable copy reduced by GameMain.CompressTexture to 400 by 400 and
        // encoded as PNG.
        byte[] thumbnailImg = GameMain.GetInstance().CompressTexture(readableTexture, 400, 400).EncodeToPNG();
		print("bbbbbbbbbbbbbb");
		// The material name is URL-escaped so spaces or & in the user's text cannot break the
		// query string.
		string url = string.Format("{0}/app/house/add_house_material.php?userid={1}&title={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), UnityWebRequest.EscapeURL(_inputMyMaterialNameObj.text));
		print(url);

		WWWForm form = new WWWForm ();
		form.AddField ("action", "Upload Data");
		// The server receives two files: the full image as JPG bytes in uploadedFile and the
		// thumbnail in uploadedImg.
		form.AddBinaryData ("uploadedFile", readableTexture.EncodeToJPG (), "0001.jpg", "image/jpg");
		form.AddBinaryData ("uploadedImg", thumbnailImg, "0001.jpg", "image/jpg");
		using (UnityWebRequest upload = UnityWebRequest.Post (url, form)) {
			yield return upload.Send ();
			if (upload.error != null) {
				Debug.Log (upload.error);
			} else {
				string resultData = Encoding.UTF8.GetString (upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
				print(resultData);
				Dictionary<string, object> jsonDic = Json.Deserialize (resultData) as Dictionary<string, object>;
				// The server's "body" field decides the outcome: "0" logs failure, "1" caches both
				// images under the returned itemid and applies the material, and any other value
				// is ignored.
				string status = jsonDic ["body"].ToString().Trim();
				if (status == "0") {
					Debug.Log ("提交用户素材失败");
					Debug.Log (jsonDic ["msg"].ToString().Trim());
				} else if (status == "1") {
					Debug.Log ("提交用户素材成功");
					Debug.Log (jsonDic ["msg"].ToString().Trim());

					SaveMyMaterialImg(jsonDic["itemid"].ToString().Trim(), thumbnailImg);
					SaveMyMaterialFile(jsonDic["itemid"].ToString().Trim(), readableTexture.EncodeToPNG());
					gameObject.GetComponent<MaterialControl>()._myMaterialInit = false;
					gameObject.GetComponent<MaterialControl>().BtnMyMaterialOnClicked();
				}
			}
		}
		// This runs after the request is disposed, on success, failure or network error alike.
		_savingMyMaterialPanelObj.SetActive(false);
    }

	/// <summary>
	/// Saves the thumbnail as MyMaterialImg/&lt;UserId&gt;/&lt;itemId&gt;.png, beside the full
	/// image that SaveMyMaterialFile stores under MyMaterialFile.
	/// </summary>
	private void SaveMyMaterialImg(string itemId, byte[] info){
		String path = string.Format("{0}/MyMaterialImg/{1}", _rootPath, PlayerPrefs.GetString("UserId"));
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        //文件流信息
        FileInfo file = new FileInfo(path + "/" + itemId + ".png");
		using (var stream = file.Create())
        {
            stream.Write(info, 0, info.Length);
        }

	}
	private void SaveMyMaterialFile(string itemId, byte[] info){
		String path = string.Format("{0}/MyMaterialFile/{1}", _rootPath, PlayerPrefs.GetString("UserId"));
		if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        //文件流信息
        FileInfo file = new FileInfo(path + "/" + itemId + ".png");
		using (var stream = file.Create())
        {
            stream.Write(info, 0, info.Length);
        }
		
		// Besides caching the full image, a successful save also applies myMaterialTex to the
		// selected mesh and records itemId as its user material, so saving and choosing happen in
		// one step.
		Material copymat = new Material(_materialObj);
		copymat.mainTexture = myMaterialTex;

		Material[] newMaterials = gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials;
        newMaterials[0].CopyPropertiesFromMaterial(copymat);
		newMaterials[2] = gameObject.GetComponent<MaterialControl>()._normalMaterial;
		gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<MeshRenderer>().materials = newMaterials;
		gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex = "";
		gameObject.GetComponent<MaterialControl>()._sellectMeshRenderObj.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex = itemId;
		_chooseMyMaterialPanelObj.SetActive(false);

		gameObject.GetComponent<MaterialControl>().BtnMyMaterialOnClicked();
	}


	/// <summary>
	/// Keeps the texture for the choose and save buttons and previews it as a sprite covering the
	/// whole texture with a centred pivot. It then swaps from the add panel to the choose panel.
	/// </summary>
	private void LoadImg(Texture2D fileTexture)
	{
		print("ffffffffffffff");

		myMaterialTex = fileTexture;
		_chooseMyMaterialMainTexObj.sprite = Sprite.Create(myMaterialTex,new Rect(0, 0, myMaterialTex.width, myMaterialTex.height), new Vector2(0.5f, 0.5f));

		gameObject.GetComponent<MaterialControl>()._addMyMaterialPanelObj.SetActive(false);
		_chooseMyMaterialPanelObj.SetActive(true);
		print("eeeeeeeeeeeeeee");
	}


	public void TxtStaffValueOnChange(){

		print("ddddddddddddddd");

	}


	private void PickImage(int maxSize)
	{
		// The callback runs when the picker closes; path is null when the user cancels, and a
		// texture that fails to load is only logged.
		NativeGallery.Permission permission = NativeGallery.GetImageFromGallery((path) =>
		{
			Debug.Log("Image path: " + path);
			if (path != null)
			{
				// Create Texture from selected image
				Texture2D texture = NativeGallery.LoadImageAtPath(path, maxSize, true, true, false);
				
				if (texture == null)
				{
					Debug.Log("Couldn't load texture from " + path);
					return;
				}

				LoadImg(texture);
				print("1111111111111");

			}
		}, "Select a PNG image", "image/png");

		Debug.Log("Permission result: " + permission);
		// The returned permission is checked after the picker call; Denied shows a tip telling the
		// user to allow photo access for this app in the device's privacy settings.
		if(permission == NativeGallery.Permission.Denied) {
			_permissionTipsObj.GetComponent<PermissionTips>()._tipsObj.text = "请在ipad的\"设置-隐私-照片\"选项中，允许" + Application.productName + "访问你的手机相册。"; 
			_permissionTipsObj.SetActive(true);
		}        
	}
	public void BtnNativeCameraOnClicked()
	{
		// 2048 limits both the captured picture and the texture loaded from it.
		TakePicture(2048);
	}
	private void TakePicture(int maxSize)
	{
		// Mirrors PickImage for the camera: a captured photo goes through LoadImg, while a cancel
		// or a failed load stops without changing anything.
		NativeCamera.Permission permission = NativeCamera.TakePicture((path) =>
		{
			Debug.Log("Image path: " + path);
			if (path != null)
			{
				// Create Texture from selected image
                Texture2D texture = NativeCamera.LoadImageAtPath(path, maxSize, true, true, false);
				if (texture == null)
				{
					Debug.Log("Couldn't load texture from " + path);
					return;
				}

				LoadImg(texture);

			}
		}, maxSize, true, NativeCamera.PreferredCamera.Default);

		Debug.Log("Permission result: " + permission);
		// Denied shows a tip telling the user to allow camera access for this app in the device's
		// privacy settings.
		if(permission == NativeCamera.Permission.Denied) {
			_permissionTipsObj.GetComponent<PermissionTips>()._tipsObj.text = "请在ipad的\"设置-隐私-相机\"选项中，允许" + Application.productName + "访问你的摄像头。";
			_permissionTipsObj.SetActive(true);
		}
	}
}
