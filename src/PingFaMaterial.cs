/*
 * Drives one material entry in a list. It shows the entry's title and preview image, downloads the
 * entry's asset bundle, applies materials from downloaded bundles to the mesh selected in
 * GameMain, and adds or removes the entry as a favorite on the server. The preview is a PNG cached
 * under persistentDataPath/ProductMaterial. It is fetched again when missing or, when online, when
 * its MD5 differs from _imgMD5. Bundles are stored as <_materialIndex>.uphom in the same folder
 * and shared through GameMain's LoadedAssetbundle dictionary, keyed by the file's content hash.
 * The toggle button's sprite doubles as the entry's state: a download or update sprite means the
 * bundle must be fetched first, and any other sprite means a click applies it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using MiniJSON;
using UnityEngine.Events;

public class PingFaMaterial : MonoBehaviour
{
    public static GameObject SpecilicationFurniture;

    public string _catid = "";


    /// <summary>
    /// Notice shown when a network action is tried offline; Update hides it again after about three
    /// seconds.
    /// </summary>
    public GameObject _unInternetObj;

    /// <summary>
    /// Id of this entry, used as the base name of its cached .png preview and .uphom bundle; an
    /// empty id marks the entry that resets the mesh to the normal material.
    /// </summary>
    public string _materialIndex = "";
    public string _materialTitle = "";
    public string _imgUrl = "";
    /// <summary>
    /// Expected MD5 of the preview; when online, a cached PNG with a different hash is downloaded
    /// again.
    /// </summary>
    public string _imgMD5 = "";

   
    public string _resServicePath=""; //资源文件下载连接

    public Text _titleObj; //偏乏名称
    public Image _imgObj;//偏乏预览图
    /// <summary>
    /// The name of this button's Image sprite, "btn-furniture-download" or "btn-furniture-update",
    /// is what marks the entry as not yet downloaded.
    /// </summary>
    public Button _btnToggleObj; //偏乏下载按钮
    public Sprite _btnFurnitureSellectBgTex;
    public Sprite _btnFurnitureDownloadTex;
    public Sprite _btnFurnitureUpdateTex;

    public GameObject _downloading; //下载进度

    public Toggle _btnFavorObj;


    /// <summary>
    /// Set in Start, so DownLoadModelAsset and loadasset depend on Start having run.
    /// </summary>
    private string _modelAssetPath;  //资源文件存储路径

    /// <summary>
    /// Supplies _normalMaterial, which fills the slots that a material change resets.
    /// </summary>
    public MaterialControl _materialControlObj;


    /// <summary>
    /// The bundle download in progress; Update reads its progress while it is set, and loadasset
    /// clears it once the request finishes.
    /// </summary>
    UnityWebRequest wwwDownloadAsset = null;
    public static event EventHandler MaterialSellected;
    public delegate void EventHandler(Texture materialTex, string materialId, string materialTitle, string catid);


    float _timer;
    void Start()
    {
        _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        print(_modelAssetPath);
        InitImg();
    }
    public void InitImg()
    {
        // Stops any image load from an earlier call, so it cannot overwrite the preview set up
        // now.
        StopAllCoroutines();
        this.gameObject.SetActive(true);

        _titleObj.text = _materialTitle;
        if (_imgObj)
        {
            // Cleared so the previous preview does not show while the new one loads.
            _imgObj.sprite = null;
        }



        //偏乏材质


        if (string.IsNullOrEmpty(_materialIndex))
        {
            // An entry with no id has nothing to favor or download: its favor toggle is hidden,
            // and the select sprite makes a click apply the normal material.
            _btnFavorObj.gameObject.SetActive(false);
            _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
            return;
        }
        // ISImgAssetExists also creates the cache folder when it is missing.
        if (!ISImgAssetExists(_materialIndex + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            //比对
            print("本地");
            string localfileUrl = string.Format("{0}/ProductMaterial/{1}.png", Application.persistentDataPath, _materialIndex);
            // Offline, a cached preview is always shown as is; online, it is replaced only when
            // its hash differs from _imgMD5.
            if (GameMain.CheckInternet() && _imgMD5 != MD5Control.GetInstance().GetFileHash(localfileUrl))
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                return;
            }
            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", localfileUrl)));

        }
    }
    /// <summary>
    /// Checks for a file named item in the preview cache folder, creating the folder first if
    /// needed.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        string filepath = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists(filepath))
            Directory.CreateDirectory(filepath);
        print(filepath+"//"+item);
        FileInfo info = new FileInfo(filepath+"//"+ item);
        if (!info.Exists)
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
                    _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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
        catch (System.Exception e )
        {

          Debug.Log( e.Data);
        }
    }
    /// <summary>
    /// Downloads the preview from url, writes the bytes to &lt;_materialIndex&gt;.png in the cache
    /// folder, then shows it the same way DownloadImgAssetFromDevice does.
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
                    byte[] info = www.bytes;
                    int length = info.Length;
                    // The file name comes from _materialIndex, not from url, so the lookup in
                    // InitImg finds it next time.
                    CreateModelFile(Application.persistentDataPath + "/ProductMaterial/", _materialIndex + ".png", info, length);
                    _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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

    /// <summary>
    /// Writes the first length bytes of info to path/name, replacing any file already there.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        FileStream fs = new FileInfo(path + "//" + name).Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }
    /// <summary>
    /// 按钮改变偏乏材质
    /// </summary>
    public void BtnChangePingFaMaterialOnClicked()

    {
        // Nothing happens unless GameMain has a mesh selected.
        if (GameMain.GetInstance().SellectedChangeMesh)
        {

            // The sprite name decides the action: the download or update sprite fetches the
            // bundle, and any other sprite applies it.
            if (_btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-download" || _btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-update")//下载
            {
                if (!GameMain.CheckInternet() && _unInternetObj)
                {
                    _unInternetObj.SetActive(true);
                    return;
                }

                //先清理原来在内存中的偏乏包
                string UrlLocalPath = Application.persistentDataPath + "/ProductMaterial/" + _materialIndex + ".uphom";
                // The cache is keyed by the MD5 of the file on disk, so the old file's hash must
                // be taken here, before DeleteModelRes removes it.
                if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(UrlLocalPath)))
                {
                    print("清理旧assetbunddle");
                    if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(UrlLocalPath)])
                    {
                        // Unload(false) frees the bundle but leaves materials already taken from
                        // it in place.
                        GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(UrlLocalPath)].Unload(false);
                        // The key goes too, so a new file of the same content loads its bundle
                        // again.
                        GameMain.GetInstance().LoadedAssetbundle.Remove(MD5Control.GetInstance().GetFileHash(UrlLocalPath));
                    }
                }


                // The select sprite is set before the download starts, so a second click during
                // the download applies instead of starting another download. A failed download
                // sets the download sprite back.
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
                // Removing the old file also clears the way for the rename in loadasset, since
                // File.Move fails when the target exists.
                DeleteModelRes(_materialIndex.ToString().Trim());//删除原来的偏乏资源包
                _downloading.SetActive(true);
                // loadasset sets the select or download sprite again when the request ends.
                DownLoadModelAsset(_resServicePath, string.Format("{0}.uphom", _materialIndex));

            }
            else//更改材质
            if (string.IsNullOrEmpty(_materialIndex) )  //空偏乏 为涂料 灰水泥墙
            {

                // Renderer.materials returns an array, so changes take effect through the
                // assignment below; slot 1 is the slot this entry's bundle fills.
                Material[] materials = GameMain.GetInstance().SellectedChangeMesh.gameObject.GetComponent<MeshRenderer>().materials;

                materials[1].CopyPropertiesFromMaterial(_materialControlObj._normalMaterial);
                GameMain.GetInstance().SellectedChangeMesh.GetComponent<MeshRenderer>().materials = materials;
                // An empty SellectedPingFaIndex records that no bundle material is applied to slot
                // 1.
                GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = "";


            }
            else
            {
                StartCoroutine(ChangePingFaMaterial(_materialIndex.ToString().Trim(), GameMain.GetInstance().SellectedChangeMesh));
            }
        }
    }


    /// <summary>
    /// 改变产品材质 父级材质
    /// </summary>
    /// <param name="strMaterial"></param>
    public void BtnChangePingFaFromMaterialOnClicked(string strMaterial)
    {
        // Needs a selected mesh that already records a SellectedMaterialIndex, since that id names
        // the bundle whose materials are used.
        if (GameMain.GetInstance().SellectedChangeMesh && !string.IsNullOrEmpty(GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
        {
            StartCoroutine(ChangePingFaFromMaterial(GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex, strMaterial));
        }
    }

    /// <summary>
    /// Loads the bundle &lt;ID&gt;.uphom, collects its materials by short name and copies the one
    /// named strMaterial into slot 0 of the selected mesh, with slot 2 set to the normal material.
    /// </summary>
    public IEnumerator ChangePingFaFromMaterial(string ID, string strMaterial)
    {
        //遍历每个材质。
        string fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + ".uphom";
        print(fileUrl);

        WWW asset = new WWW("file://" + fileUrl);
        yield return asset;
        // A bundle file that fails to load is deleted and nothing is applied.
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();
            new FileInfo(fileUrl).Delete();
            yield break;
        }
        AssetBundle assetBundle;
        // A bundle already loaded from a file of the same content is reused, so it is not loaded a
        // second time.
        if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
        {
            assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
        }
        else
        {

            assetBundle = asset.assetBundle;
            GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetBundle);
           
        }

        
            // Waits for all materials of the bundle to load before they are looked up by name.
            AssetBundleRequest request = assetBundle.LoadAllAssetsAsync(typeof(Material));
            yield return request;
            print("aaaaaaaaaaaaa");
            Dictionary<string, Material> material = new Dictionary<string, Material>();

        foreach (var  assetName in assetBundle.GetAllAssetNames())
        {
            // The key is the file name without folder or extension: "assets/mats/gong.mat" gives
            // "gong". Everything after the first dot is dropped, and two assets with the same key
            // would make Add throw.
            string key = assetName.Substring(assetName.LastIndexOf('/') + 1).Split('.')[0];

            print(key);

            AssetBundleRequest assetRequest = assetBundle.LoadAssetAsync(key);

            material.Add(key, assetRequest.asset as Material);

            // Yields a frame after each asset, so a large bundle is spread over several frames.
            yield return null;
        }

        print("11111111111111");
        // material[strMaterial] throws when the bundle has no material of that name, which ends
        // the coroutine before anything is applied.
        GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling = material[strMaterial].GetTextureScale("_MainTex");
        print("22222222222222");
        Material[] materials = GameMain.GetInstance().SellectedChangeMesh.gameObject.GetComponent<MeshRenderer>().materials;
        // Slots 0 and 2 are written, so the mesh needs at least three materials.
        materials[0].CopyPropertiesFromMaterial(material[strMaterial]);

        materials[2] = _materialControlObj._normalMaterial;
        // A variant named strMaterial + "_1" goes into slot 3 only on meshes with more than three
        // slots; slot 1 is then reset to the normal material.
        if (material.ContainsKey(strMaterial + "_1") && materials.Length > 3)
        {
            materials[1].CopyPropertiesFromMaterial(_materialControlObj._normalMaterial);
            materials[3].CopyPropertiesFromMaterial(material[strMaterial + "_1"]);
        }
        
        
        GameMain.GetInstance().SellectedChangeMesh.GetComponent<MeshRenderer>().materials = materials;
        // Records which known name was applied: "material" gives PuFaId "1", "gong" gives "2" and
        // "37" gives "3"; any other name leaves PuFaId as it was.
        switch (strMaterial)
        {
            case "material":

                GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId = "1";
                break;
            case "gong":
                GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId = "2";
                break;
            case "37":
                GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId = "3";
                break;
        }

        // Only the WWW is disposed; the bundle stays loaded in LoadedAssetbundle for later calls.
        asset.Dispose();
        

    }


    /// <summary>
    /// 按钮改变偏乏颜色
    /// </summary>
    /// <param name="o"></param>
    public void BtnChangePingFaColorOnClicked(GameObject o)  
    {
        // Same precondition as BtnChangePingFaFromMaterialOnClicked; the tint is read from the
        // clicked object's Image color and set as _Color on slot 2.
        if (GameMain.GetInstance().SellectedChangeMesh && !string.IsNullOrEmpty(GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
        {

            Material[] materials = GameMain.GetInstance().SellectedChangeMesh.gameObject.GetComponent<MeshRenderer>().materials;

            materials[2].SetColor("_Color", o.GetComponent<Image>().color);

            GameMain.GetInstance().SellectedChangeMesh.GetComponent<MeshRenderer>().materials = materials;
        }
    }

    /// <summary>
    /// Loads the bundle &lt;ID&gt;.uphom, reusing a cached one as ChangePingFaFromMaterial does,
    /// and copies its asset named "material" into slot 1 of meshRender, with slot 2 set to the
    /// normal material.
    /// </summary>
    public IEnumerator ChangePingFaMaterial(string ID,GameObject meshRender)
    {
        //遍历每个材质。
        string fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + ".uphom";
        print(fileUrl);

        WWW asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();
            new FileInfo(fileUrl).Delete();
            yield break;
        }
        AssetBundle assetBundle;
        if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
        {
            assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
        }
        else
        {

            assetBundle = asset.assetBundle;
            GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetBundle);

        }
        AssetBundleRequest request = assetBundle.LoadAssetAsync("material", typeof(Material));
        yield return request;
        Material material = request.asset as Material;
        Material[] materials = meshRender.gameObject.GetComponent<MeshRenderer>().materials;
        materials[1].CopyPropertiesFromMaterial(material);
        materials[2] = _materialControlObj._normalMaterial;
        meshRender.gameObject.GetComponent<MeshRenderer>().materials = materials;
        // The applied id and the material's _MainTex tiling and offset are stored on the mesh's
        // FurnitureResourceInfoMeshRender.
        meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = ID;
        meshRender.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureTiling = material.GetTextureScale("_MainTex");
        meshRender.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureOffset = material.GetTextureOffset("_MainTex");
        print(meshRender.name);
        asset.Dispose();


    }


    ////////////////////////////////////////下载资源包////////////////////

    public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
            Directory.CreateDirectory(_modelAssetPath);

        print(modelServiceAssetPath);

        // StartCoroutine runs loadasset up to its first yield at once, so wwwDownloadAsset is
        // already set when Update next runs.
        StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }



    /// <summary>
    /// Deletes the cached bundle for id if present; any failure is ignored.
    /// </summary>
    void DeleteModelRes(string id)
    {
        string urlLocalPath = string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, id);

        try
        {
            if (File.Exists(urlLocalPath))
            {
                File.Delete(urlLocalPath);
            }

        }
        catch (System.Exception)
        {
        }

    }

    IEnumerator loadasset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
            Directory.CreateDirectory(_modelAssetPath);


        // The download is written to a ".downloading" file and renamed only at the end of a
        // request that succeeded, so a partial file or an error body is never taken for a
        // finished bundle.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";

        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            // Hands ToFileDownloadHandler a 65536-byte buffer and savePath to receive the response
            // body.
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            yield return wwwDownloadAsset.Send();

            // HTTP error statuses as well as network errors count as failure.
            bool failed = wwwDownloadAsset.isNetworkError || wwwDownloadAsset.isHttpError;
                // Clearing the field stops Update from showing progress; the using block still
                // disposes the request through its own reference.
                wwwDownloadAsset = null;
            if (!failed && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                //下载成功
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
            }
            else
            {
                print("修改名称失败");
                // The old bundle was deleted before the download, so the entry offers it again.
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureDownloadTex;
            }
        }
    }

    bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        try
        {
            if (!File.Exists(strRelativePath))
                return false;

            File.Move(strRelativePath, desRelativePath);

            return true;
        }
        catch
        {
            return false;
        }
    }
    void Update()
    {
        // While a bundle download runs, the fill of _downloading follows its progress from 0 to 1;
        // otherwise the indicator is hidden.
        if (wwwDownloadAsset != null && !wwwDownloadAsset.isDone)
        {
            _downloading.gameObject.SetActive(true);
            _downloading.GetComponent<Image>().fillAmount = wwwDownloadAsset.downloadProgress;
        }
        else
        {
            _downloading.gameObject.SetActive(false);
        }


        // _timer grows only while the notice is active and is zeroed when it is hidden here, so
        // each showing lasts a little over three seconds.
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

    ///收藏

    public void BtnFavorOnClicked()
    {
        
        print("aaaaaaaaa");
        // Offline, the notice is shown and the toggle is turned back off, so the entry does not
        // stay marked as favored.
        if (!GameMain.CheckInternet())
        {
            _unInternetObj.SetActive(true);
            _btnFavorObj.GetComponent<Toggle>().isOn = false;
            return;
        }


        // The toggle's new state picks the request: on adds the favorite, off removes it.
        if (_btnFavorObj.GetComponent<Toggle>().isOn)
        {
            StartCoroutine(AddFavor());
        }
        else
        {
            StartCoroutine(RemoveFavor());
        }

    }

    IEnumerator AddFavor()
    {

        // Sends the user id from PlayerPrefs "UserId", the displayed title, this entry's id and
        // the note "APP" as query parameters.
        string url = string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _titleObj.text, _materialIndex, "APP");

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

            // The reply must be a JSON object with a "body" field: "0" means the request failed
            // and "1" that it succeeded, with "msg" logged in both cases.
            Dictionary<string, object> dictResponsove = Json.Deserialize(json) as Dictionary<string, object>;

            string status = dictResponsove["body"].ToString().Trim();
            if (status == "0")
            {
                Debug.Log("收藏失败");


                Debug.Log(dictResponsove["msg"].ToString().Trim());
            }
            else if (status == "1")
            {
                Debug.Log("收藏成功");

                Debug.Log(dictResponsove["msg"].ToString().Trim());





            }
            else
            {

                Debug.Log("报错");
            }
        }
    }

    IEnumerator RemoveFavor()
    {

        // Sends the user id and this entry's id; a reply "body" of "0" logs the failure and its
        // "msg", and "1" only logs success.
        string url = string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _materialIndex);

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

            Dictionary<string, object> dictResponsove = Json.Deserialize(json) as Dictionary<string, object>;

            string status = dictResponsove["body"].ToString().Trim();
            if (status == "0")
            {
                Debug.Log("取消收藏失败");


                Debug.Log(dictResponsove["msg"].ToString().Trim());
            }
            else if (status == "1")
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
