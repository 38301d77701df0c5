/*
 * Each instance is one swatch in a material list. It shows a thumbnail that is cached as
 * "<index>.png" under persistentDataPath/ProductMaterial and fetched again when its MD5 differs
 * and the device is online. It downloads the swatch's ".uphom" asset bundle into the same folder
 * and applies that bundle's materials to the mesh stored in GameMain's SellectedChangeMesh. Loaded
 * bundles are shared through GameMain's LoadedAssetbundle, keyed by the file's hash, and each
 * change pushes the previous material state onto GameMain.stackMaterials. Start must run first,
 * because it sets the folder used by downloads. Update drives the progress bar and the offline
 * notice, and other handlers manage favorites and the detail panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FurnitureSpecilications : MonoBehaviour
{
    //主贴图设置界面
    public static event FurnitureSpecilications.EventHandler MaterialSellected;
    public static GameObject SpecilicationFurniture;
    /// <summary>
    /// Shown by the click handlers when offline; Update hides it again after about three seconds of
    /// being visible.
    /// </summary>
    public GameObject _unInternetObj;
    public string _catid = "";
    /// <summary>
    /// Names both cached files, "&lt;index&gt;.png" and "&lt;index&gt;.uphom", and is matched
    /// against the mesh's SellectedMaterialIndex to find the highlighted swatch.
    /// </summary>
    public string _materialIndex = "";//贴图ID
    public string _materialTitle = "";//贴图名字
    public string _imgUrl;//贴图URL
    /// <summary>
    /// Compared with the hash of the cached png; a mismatch while online makes InitImg download the
    /// thumbnail again.
    /// </summary>
    public string _imgMD5;//贴图MD5
    /// <summary>
    /// Source URL of the ".uphom" package that is handed to DownLoadModelAsset.
    /// </summary>
    public string _resServicePath; //贴图压缩包路径
    public Text _titleObj;//标题
    public Image _imgObj;//图片
    public Button _btnToggleObj;//主贴图选择按钮
    public Sprite _btnFurnitureSellectBgTex; //家具选择按钮背景
    public Sprite _btnFurnitureDownloadTex; //家具下载按钮背景
    public Sprite _btnFurnitureUpdateTex; //家具更新按钮背景
    /// <summary>
    /// Update shows or hides this object and writes the download progress into its Image
    /// fillAmount, so it needs an Image component.
    /// </summary>
    public GameObject _downloading;//贴图贴图时，下载进度条背景
    public Toggle _btnFavorObj; //贴图收藏按钮
    public GameObject _UIProductDetailObj;//贴图详情panel
    public string _content;//贴图详情内容
    /// <summary>
    /// Its _normalMaterial fills slot 2 and supplies the properties for slot 1 when a package is
    /// applied.
    /// </summary>
    public MaterialControl _materialControlObj;

    void Start()
    {
        // Downloads and renames rely on this path, so a download started before Start runs has no
        // target folder.
        _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        print(_modelAssetPath);
        InitImg();
    }

    public void InitImg()
    {
        // Stops every coroutine on this component, including a thumbnail load, a package download
        // or a material change still running, before the swatch shows its current fields.
        StopAllCoroutines();
        _btnToggleObj.
            GetComponent<Image>().
            color = Color.white;
        gameObject.SetActive(true);
        _titleObj.text = _materialTitle;
        _imgObj.sprite = null;
        // Three outcomes: there is no cached png, so it downloads; the png is cached but its hash
        // differs and the device is online, so it downloads and overwrites the file; otherwise it
        // loads the cached file, even a stale one when offline.
        if (!ISImgAssetExists(_materialIndex + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");
            string uri = string.Format("{0}/ProductMaterial/{1}.png", Application.persistentDataPath, _materialIndex);
            print(uri);
            // Example: a cached hash that differs from _imgMD5 while CheckInternet is false still
            // takes the local branch.
            if (_imgMD5 != MD5Control.GetInstance().GetFileHash(uri) && GameMain.CheckInternet())
            {
                StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", uri)));
            }
        }
    }

    /// <summary>
    /// Also creates the cache folder when it is missing, so the later file write has a place to go.
    /// </summary>
    bool ISImgAssetExists(string item)
    {
        string folderPath = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists(folderPath))
        {
            System.IO.Directory.CreateDirectory(folderPath);
        }
        print(folderPath + "//" + item);
        FileInfo fileInfo = new FileInfo(folderPath + "//" + item);
        if (!fileInfo.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }

    IEnumerator DownloadImgAssetFromDevice(string url)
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
                    print(url);
                    _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(.5f, .5f));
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
        catch (System.Exception Exception)
        {
            Debug.Log(Exception.Data);
        }

    }

    /// <summary>
    /// Saves the downloaded bytes as "&lt;index&gt;.png" before building the sprite, so the next
    /// InitImg can take the local branch; errors are only logged.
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
                    byte[] data = www.bytes;
                    int length = data.Length;
                    // FileInfo.Create overwrites an existing file, which replaces a stale
                    // thumbnail in place.
                    CreateModelFile(Application.persistentDataPath + "/ProductMaterial/", _materialIndex + ".png", data, length);
                    _imgObj.GetComponent<Image>().sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(.5f, .5f));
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
        catch (System.Exception Exception)
        {
            Debug.Log(Exception.Data);
        }

    }

    //创建文件 
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        // Creates the folder first, because FileInfo.Create fails when the directory does not
        // exist.
        if (!Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }

        //文件流信息
        FileStream fs = new FileInfo(path + "//" + name).Create();

        //开始写入
        fs.Write(info, 0, length);

        //关闭文件流
        fs.Close();
        fs.Dispose();
    }

    public void BtnChangeFurnitureSpecilicationOnClicked()
    {
        // Does nothing unless a mesh has been chosen for a material change.
        if (GameMain.GetInstance().SellectedChangeMesh)
        {
            //未下载，下载
            if (_btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-download"
                || _btnToggleObj.GetComponent<Image>().sprite.name == "btn-furniture-update"
            )
            {
                // When the notice object is unassigned, the offline check does not stop the
                // download.
                if (!GameMain.CheckInternet() && _unInternetObj)
                {
                    _unInternetObj.SetActive(true);
                    return;
                }
                // The cache key is the hash of the package file now on disk; Unload(false) frees
                // the bundle but keeps materials already taken from it.
                string modelAssetPath = Application.persistentDataPath + "/ProductMaterial/" + _materialIndex + ".uphom";
                if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(modelAssetPath)))
                {
                    print("清理旧assetbunddle");
                    // Unity's object test also fails for an entry whose bundle has been destroyed,
                    // in which case that key is left in the dictionary.
                    if (GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelAssetPath)])
                    {
                        GameMain.GetInstance().
                        LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(modelAssetPath)].
                        Unload(false);

                        // The key goes too, so that a new file of the same content loads its
                        // bundle again in ChangeFurnitureSpecilication.
                        GameMain.GetInstance().
                            LoadedAssetbundle.Remove(MD5Control.GetInstance().GetFileHash(modelAssetPath));
                    }

                }
                // The button switches to the select sprite before the download finishes. A second
                // click will therefore try to apply the package. A failed download sets the
                // download sprite back.
                _btnToggleObj.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
                //下载
                DeleteModelRes(_materialIndex.ToString().Trim());
                // The bar is shown at once, and Update then keeps it in step with the request's
                // progress.
                _downloading.SetActive(true);
                DownLoadModelAsset(_resServicePath, string.Format("{0}.uphom", _materialIndex));
            }
            else  //换贴图
            {
                // The sprite is not a download or update one, so the package is taken to be on
                // disk and is applied.
                StartCoroutine(ChangeFurnitureSpecilication(_materialIndex.ToString().Trim(), GameMain.GetInstance().SellectedChangeMesh));
            }
        }
    }
    /// <summary>
    /// Moves the highlight, loads this swatch's bundle from disk, copies its materials onto
    /// meshRender and records the previous state for undo. The bundle must hold an asset named
    /// "material"; "material_1" is optional.
    /// </summary>
    public IEnumerator ChangeFurnitureSpecilication(string ID, GameObject meshRender)
    {
        //更换前绿色状态改为白色
        foreach (var item in _btnToggleObj.transform.parent.parent.GetComponentsInChildren<FurnitureSpecilications>())
        {
            //找到ID对应的指定贴图物体
            if (!string.IsNullOrEmpty(GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim())
                && item._materialIndex.ToString().Trim() == GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim())
            {
                //判断是否切换过多个贴图中的一个,如果有的话，就不清除当前按钮的状态
                int index = 0;
                // Checks whether any other renderer on the model still uses that index; if one
                // does, the old swatch stays green.
                var list = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer;
                // The loop ends with index equal to Count only when no other renderer matches.
                // Example: with three renderers and renderer 1 matching, index stops at 1, so 1 !=
                // 3 and the old highlight is kept.
                for (index = 0; index < list.Count; index++)
                {
                    if (list[index].gameObject != GameMain.GetInstance().SellectedChangeMesh &&
                        list[index].GetComponent<FurnitureResourceInfoMeshRender>() &&
                        list[index].GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim() ==
                        GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim())
                    {
                        break;
                    }
                }
                print(index);
                if (index != list.Count)
                {
                    break;
                }

                item._btnToggleObj.
                    GetComponent<Image>().
                    color = Color.white;
                break;
            }
        }

        // Set before the file is read, so this swatch is green even if loading fails below.
        _btnToggleObj.
            GetComponent<Image>().
            color = Color.green;
        string fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + ".uphom";
        print(fileUrl);
        WWW asset = new WWW("file://" + fileUrl);
        yield return asset;
        // A package that cannot be read is deleted, and the coroutine ends before any material is
        // touched.
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();
            new FileInfo(fileUrl).Delete();
            yield break;
        }

        AssetBundle assetBundle;

        // Unity will not load a second copy of a bundle that is already loaded, so a bundle loaded
        // from the same bytes is reused from the shared cache.
        if (GameMain.GetInstance().
            LoadedAssetbundle.
            ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
        {
            assetBundle = GameMain.GetInstance().
            LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
        }
        else
        {
            assetBundle = asset.assetBundle;
            GameMain.GetInstance().
            LoadedAssetbundle.
            Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
        }


        // Loads every Material in the bundle and waits for it before the assets are read by name
        // below.
        AssetBundleRequest assetBundleRequest = assetBundle.LoadAllAssetsAsync(typeof(Material));
        yield return assetBundleRequest;
        print("aaaaaaaaaaaaa");
        Dictionary<string, Material> material = new Dictionary<string, Material>();

        foreach (string assetName in assetBundle.GetAllAssetNames())
        {
            // Keeps the file name without its folder or extension. Example:
            // "assets/x/material_1.mat" gives "material_1". Two assets with the same file name
            // would make Add throw.
            string name = assetName.Substring(
                assetName.LastIndexOf('/') + 1).Split('.')[0];
            print(name);
            AssetBundleRequest assetRequest = assetBundle.LoadAssetAsync(name);
            material.Add(name, assetRequest.asset as Material);
            yield return null;
        }

        print("11111111111111");
        // Keeps the tiling of the main texture from the package's base material on the mesh's info
        // component.
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling = material["material"].GetTextureScale("_MainTex");
        print("22222222222222");
        //记录栈信息
        Material previousMaterial = new Material(meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].shader);
        previousMaterial.CopyPropertiesFromMaterial(meshRender.gameObject.GetComponent<MeshRenderer>().materials[0]);
        // Renderers using the MaskLayer shader only get their main texture swapped; all others
        // have their slot array rebuilt, which needs at least three existing materials.
        if (meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].shader.name != "ShaderDemo/MaskLayer")
        {
            Material[] materialList = meshRender.gameObject.GetComponent<MeshRenderer>().materials;

            Material[] newMaterials;
            // Example: when "material_1" is present the result has four slots: 0 takes properties
            // from "material", 1 takes properties from the normal material, 2 is the normal
            // material itself and 3 is "material_1". Otherwise the result has slots 0 to 2.
            if (material.ContainsKey("material_1"))
            {
                newMaterials = new Material[4];
                for (int i = 0; i < 3; i++)
                {
                    newMaterials[i] = materialList[i];
                }
                newMaterials[3] = material["material_1"];
            }
            else
            {
                newMaterials = new Material[3];
                for (int i = 0; i < 3; i++)
                {
                    newMaterials[i] = materialList[i];
                }
            }
            newMaterials[0].CopyPropertiesFromMaterial(material["material"]);
            //最后一个材质应当都为 for user
            newMaterials[2] = _materialControlObj._normalMaterial;
            newMaterials[1].CopyPropertiesFromMaterial(_materialControlObj._normalMaterial);
            // The materials getter returns an array, so the rebuilt slots only take effect once
            // the array is assigned back.
            meshRender.gameObject.GetComponent<MeshRenderer>().materials = newMaterials;

        }
        // 只含有设置其中一个材质的时候
        else
        {
            meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", material["material"].GetTexture("_MainTex"));
        }
        //保存上一个材质情况
        GameMain.stackMaterials.
            Push(
                new GameMain.MaterialInfo
                {
                    //根据MR获{取所在位置
                    meshRenderIndex = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer.IndexOf(meshRender.gameObject.GetComponent<MeshRenderer>()),
                    //保存上一个主贴图材料ID
                    id = meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex,
                    title = meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle,
                    material = previousMaterial
                }
            );
        //设置当前选中的贴图材料信息
        //主
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex = _materialIndex;
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle = _materialTitle;
        //次
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex = "";
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = "";
        print(meshRender.name);
        // Only the request is disposed; the bundle stays loaded in the shared cache.
        asset.Dispose();
    }


    /// <summary>
    /// Makes sure the target folder exists and starts the transfer; the button sprite and progress
    /// bar are handled by loadasset and Update.
    /// </summary>
    public void DownLoadModelAsset(string modelServiceAssetPath, string
    assetName)
    {

        if (!Directory.Exists(_modelAssetPath))
        {
            System.IO.Directory.CreateDirectory(_modelAssetPath);
        }
        print(modelServiceAssetPath);
        StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }

    /// <summary>
    /// Removes the old package so that a new download can be renamed into place; any IO error is
    /// ignored.
    /// </summary>
    private void DeleteModelRes(string id)
    {
        string url = string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, id);
        try
        {
            if (File.Exists(url))
            {
                File.Delete(url);
            }
        }
        catch (System.Exception)
        {
        }
    }

    private string _modelAssetPath;
    /// <summary>
    /// Shared with Update, which reads its progress; it is non-null only while a request is
    /// running.
    /// </summary>
    UnityWebRequest wwwDownloadAsset;

    /// <summary>
    /// Streams the package into "&lt;name&gt;.downloading" and renames it to "&lt;name&gt;" only
    /// when the transfer succeeds, so a partial file is never opened as a package.
    /// </summary>
    IEnumerator loadasset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            System.IO.Directory.CreateDirectory(_modelAssetPath);
        }
        //先保存成中转文件
        var savePath = _modelAssetPath + "//" + assetName + ".downloading";
        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            // The handler gets a 64 KB (65536-byte) buffer and the temporary path to write to.
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[1024 * 64], savePath);
            yield return wwwDownloadAsset.Send();
            var failed = wwwDownloadAsset.isNetworkError || wwwDownloadAsset.isHttpError;
            // Cleared at once, so that Update hides the progress bar on its next frame.
            wwwDownloadAsset = null;
            // A failed transfer or an HTTP error status leaves the file under its ".downloading"
            // name; only a finished download is moved into place.
            if (!failed && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                // The select sprite makes the next click apply the package instead of downloading
                // it.
                _btnToggleObj.gameObject.GetComponent<Image>().sprite = _btnFurnitureSellectBgTex;
            }
            else
            {
                print("修改名称失败");
                // The old package was deleted before the download, so the swatch offers it again.
                _btnToggleObj.gameObject.GetComponent<Image>().sprite = _btnFurnitureDownloadTex;
            }
        }

    }

    //修改文件名
    private bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        // File.Move fails when the target already exists, which is why DeleteModelRes runs before
        // the download; any exception returns false.
        try
        {
            if (File.Exists(strRelativePath))
            {
                File.Move(strRelativePath,
                        desRelativePath);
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
    /// Seconds that the offline notice has been visible; it is reset only when the notice is
    /// hidden.
    /// </summary>
    float _timer = 0;
    /// <summary>
    /// Runs every frame: it mirrors the download progress onto the bar and hides the offline notice
    /// once more than three seconds have built up.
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
    /// The toggle's new state decides between adding and removing the favorite; when offline the
    /// toggle is forced off and no request is sent.
    /// </summary>
    public void BtnFavorOnClicked()
    {
        if (!GameMain.CheckInternet())
        {
            _unInternetObj.SetActive(true);
            _btnFavorObj.GetComponent<Toggle>().isOn = false;
            return;
        }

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
        // The user id comes from PlayerPrefs and falls back to an empty string when none is
        // stored.
        var url = string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId", ""),
            _titleObj.text,
            _materialIndex,
            "APP");
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {

            var jsonStr = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(jsonStr);
            // The reply must be a JSON object with a "body" of "0" (failure) or "1" (success),
            // plus a "msg"; a missing "body" key throws.
            var result = Json.Deserialize(jsonStr) as Dictionary<string, object>;
            var status = result["body"].ToString().Trim();
            if (status == "0")
            {
                Debug.Log("收藏失败");
                Debug.Log(result["msg"].ToString().Trim());
            }
            else if (status == "1")
            {
                Debug.Log("收藏成功");
                Debug.Log(result["msg"].ToString().Trim());
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    IEnumerator RemoveFavor()
    {
        var url = string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId", ""),
            _materialIndex);
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);
        yield return www_instance.Send();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {

            var jsonStr = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(jsonStr);
            var result = Json.Deserialize(jsonStr) as Dictionary<string, object>;
            // Same reply format as AddFavor; only a failure logs the message text.
            var status = result["body"].ToString().Trim();
            if (status == "0")
            {
                Debug.Log("取消收藏失败");
                Debug.Log(result["msg"].ToString().Trim());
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

    /// <summary>
    /// Creates one ProductDetailImg under the detail panel's content for each img src found in
    /// _content; the panel is opened only when at least one is found.
    /// </summary>
    public void BtnFurnitureDetailOnClicked()
    {
        print("打开家具详情");
        print(_content);
        var imageUrls = GetHtmlImageUrlList(_content != null ? _content.ToString().Trim() : "");
        if (imageUrls.Length > 0)
        {
            _UIProductDetailObj.SetActive(true);
        }

        foreach (var item in imageUrls)
        {
            var urlParts = item.Split('/');
            var detailImg = Instantiate(Resources.Load("ProductDetailImg")) as GameObject;
            detailImg.transform.parent = _UIProductDetailObj.GetComponent<UIProductDetail>()._contentObj.transform;
            detailImg.GetComponent<ProductDetailImg>()._imgUrl = item;
            detailImg.GetComponent<ProductDetailImg>()._localFileUrl = string.Format("{0}/ProductDetail/", Application.persistentDataPath);
            // The cached file name is the last path segment of the URL. Example: "a/b/c.jpg" gives
            // "c.jpg".
            detailImg.GetComponent<ProductDetailImg>()._imgFileName = urlParts[urlParts.Length - 1];
            detailImg.transform.localPosition = new Vector3(0, 540, 0);
        }
    }

    /// <summary>
    /// Returns the src value of each img tag, quoted or not, in document order. Example: "&lt;img
    /// class='x' src='a/b.png' /&gt;" yields "a/b.png"; the capture stops at whitespace, a quote or
    /// an angle bracket.
    /// </summary>
    public static string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签 
        Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

        // 搜索匹配的字符串   
        MatchCollection matches = regImg.Matches(sHtmlText);
        int i = 0;
        // The array is sized to the number of matches, so text with no img tag gives an empty
        // array instead of null.
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表   
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }

    /// <summary>
    /// Signature for the MaterialSellected event: the texture, the material id, the title and the
    /// category id.
    /// </summary>
    public delegate void EventHandler(Texture materialTex, string materialId, string materialTitle, string catid);
}
