/*
 * Controls a material tile: it shows a thumbnail, downloads a material asset bundle and applies it
 * to the selected furniture mesh, toggles a favorite on the server and opens a picture detail
 * panel. Thumbnails and bundles share the folder persistentDataPath/ProductMaterial/, named by
 * _materialIndex with .png and .uphom. The button's sprite name holds the tile's state:
 * "btn-furniture-download" or "btn-furniture-update" mean the bundle must be fetched first, any
 * other value means it is read from disk. Loaded bundles are kept in GameMain's LoadedAssetbundle,
 * keyed by the MD5 of the bundle file, so one file is loaded once and then reused.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/*
其他界面小预览图控制脚本，原因改动界面需要更改，目前专门分出来
*/
public class ProductGridInfo : MonoBehaviour
{
    public delegate void EventHandler(Texture materialTex, string materialId, string materialTitle, string catid);

    public static GameObject SpecilicationFurniture;

    public GameObject _unInternetObj;
    public string _catid = "";
    public string _materialIndex = "";
    public string _materialTitle = "";
    public string _imgUrl;
    /// <summary>
    /// Expected hash of the thumbnail; when online, a local file whose MD5Control hash differs is
    /// downloaded again.
    /// </summary>
    public string _imgMD5;
    public string _resServicePath;
    public UILabel _titleObj;
    public UITexture _imgObj;
    public UIButton _btnToggleObj;
    public Sprite _btnFurnitureSellectBgTex;
    public Sprite _btnFurnitureDownloadTex;
    public Sprite _btnFurnitureUpdateTex;
    public GameObject _downloading;
    public UIToggle _btnFavorObj;

    public GameObject _UIProductDetailObj;
    public string _content;
    /// <summary>
    /// Set in Start; DownLoadModelAsset and loadasset build paths from it, so a download started
    /// before Start has run gets no folder prefix.
    /// </summary>
    private string _modelAssetPath;

    /// <summary>
    /// Holds the bundle request only while it runs so Update can show its progress; loadasset sets
    /// it back to null when the request finishes.
    /// </summary>
    private UnityWebRequest wwwDownloadAsset;
    /// <summary>
    /// Seconds the no-network notice has been shown; Update hides the notice after 3.
    /// </summary>
    private float _timer;

    public static event EventHandler MaterialSellected;

    // Use this for initialization
    private void Start()
    {
        _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        print(_modelAssetPath);
        InitImg();
    }

    public void InitImg()
    {
        gameObject.SetActive(true);
        _titleObj.text = _materialTitle;
        // Cleared first so a reused tile does not keep the previous thumbnail while the new one
        // loads.
        _imgObj.mainTexture = null;
        // Order of choice: no local png means download; a local png when online is downloaded
        // again only if its hash differs; offline the local file is used.
        if (!ISImgAssetExists(_materialIndex + ".png")) //如果没有图片资源，那么就赋值为服务器连接
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else //否则赋值为本地的连接
        {
            print("本地");
            string localImagePath = string.Format("{0}/ProductMaterial/{1}.png", Application.persistentDataPath,
                _materialIndex);
            if (GameMain.CheckInternet()) //在有网络的时候，检查图片md5是否一致
            {
                if (_imgMD5 != (MD5Control.GetInstance().GetFileHash(localImagePath)))
                    StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                else
                    StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", localImagePath)));
            }
            else
            {
                StartCoroutine(
                    DownloadImgAssetFromDevice(
                        string.Format("file://{0}", localImagePath)));
            }
        }
    }

    private bool ISImgAssetExists(string item) //检查本地固定目录下是否有此类产品的图片（小图）
    {
        var path = Application.persistentDataPath + "/ProductMaterial/";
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
        } //是否有图片

        return true;
    }

    private IEnumerator DownloadImgAssetFromDevice(string url)
    {
        using (var www = new WWW(url)
        )
        {
            yield return www;
            print("tttttttttttttttt");
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        // Each read of www.texture makes a new texture, so this destroys a copy,
                        // not the one shown.
                        _imgObj.mainTexture = www.texture;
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
            catch (System.Exception e)
            {
                Debug.Log(e.Data);
            }
        }
    }

    /// <summary>
    /// Like DownloadImgAssetFromDevice, but also writes the downloaded bytes to
    /// ProductMaterial/&lt;_materialIndex&gt;.png, so the next InitImg finds a local file.
    /// </summary>
    private IEnumerator DownloadImgAssetFromServe(string url)
    {
        print(url);
        using (var www = new WWW(url)
        )
        {
            yield return www;
            print("tttttttttttttttt");
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (www.isDone)
                    {
                        var bytes = www.bytes;
                        var length = bytes.Length;
                        CreateModelFile(Application.persistentDataPath + "/ProductMaterial/", _materialIndex + ".png", bytes, length); //保存一份
                        _imgObj.mainTexture = www.texture;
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
            catch (System.Exception e)
            {
                Debug.Log(e.Data);
            }
        }
    }


    /// <summary>
    /// Creates or truncates path/name and writes the first length bytes of info; FileInfo.Create
    /// overwrites a file that already exists.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        var sw = new FileInfo(path + "//" + name).Create();

        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();
    }


    //改变为某种指定材质
    public void BtnChangeFurnitureSpecilicationOnClicked()
    {
        // SellectedChangeMesh is the mesh the material is for; with none selected the click does
        // nothing.
        if (GameMain.GetInstance().SellectedChangeMesh)
        {
            if (_btnToggleObj.GetComponent<UIButton>().normalSprite == "btn-furniture-download" ||
                _btnToggleObj.GetComponent<UIButton>().normalSprite == "btn-furniture-update")
            {
                // Offline, being stopped here depends on the notice object being assigned; the
                // notice is shown and Update hides it after 3 seconds.
                if (!GameMain.CheckInternet() && _unInternetObj)
                {
                    _unInternetObj.SetActive(true);
                    return;
                }

                //如果是更新清理缓存
                string assetBundlePath = Application.persistentDataPath + "/ProductMaterial/" + _materialIndex + ".uphom";
                // The old bundle is found by the MD5 of the file still on disk, so this has to run
                // before DeleteModelRes removes the file and the hash can no longer be taken;
                // Unload(false) frees the bundle but leaves materials already taken from it on
                // meshes.
                if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(
                    MD5Control.GetInstance().GetFileHash(assetBundlePath)))
                {
                    print("清理旧assetbunddle");
                    if (GameMain.GetInstance().LoadedAssetbundle[
                        MD5Control.GetInstance().GetFileHash(assetBundlePath)])
                    {
                        GameMain.GetInstance().LoadedAssetbundle[
                                MD5Control.GetInstance().GetFileHash(assetBundlePath)]
                            .Unload(false);
                        // The key goes too, so a new file of the same content loads its bundle again.
                        GameMain.GetInstance().LoadedAssetbundle.Remove(
                            MD5Control.GetInstance().GetFileHash(assetBundlePath));
                    }
                }

                // The sprite is switched to the present state before the download, is set again
                // after a successful rename and goes back to download when the download fails.
                _btnToggleObj.GetComponent<UIButton>().normalSprite = "btn-furniture-sellect-bg";
                //如果可能更新，清理一下缓存
                DeleteModelRes(_materialIndex.Trim());

                // Shown at once; from then on Update keeps it in step with wwwDownloadAsset.
                _downloading.SetActive(true);

                // _resServicePath is the bundle URL; the file is saved as <_materialIndex>.uphom,
                // the name ChangeFurnitureSpecilication reads.
                DownLoadModelAsset(_resServicePath,
                    string.Format("{0}.uphom", _materialIndex));
            }
            else //加载物品
            {
                // The bundle is already on disk, so it is applied straight to the selected mesh.
                StartCoroutine(ChangeFurnitureSpecilication(_materialIndex.Trim(),
                    GameMain.GetInstance().SellectedChangeMesh));
            }
        }
    }

    /// <summary>
    /// Applies ID.uphom to meshRender: loads the file, or reuses the bundle cached for its hash,
    /// reads every asset as a Material keyed by its name without folder or extension, copies
    /// "material" onto the mesh's first material and, when "material_1" exists, adds it as a fourth
    /// slot. It then records the chosen index and title on FurnitureResourceInfoMeshRender.
    /// </summary>
    public IEnumerator ChangeFurnitureSpecilication(string ID, GameObject meshRender)
    {
        var fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + ".uphom";
        print(fileUrl);
        using (var asset = new WWW("file://" + fileUrl)
        )
        {
            yield return asset;

            // A file that cannot be read is deleted so it is not read again.
            if (asset.error != null)
            {
                Debug.LogError(asset.error);
                asset.Dispose();
                FileInfo fileInfo = new FileInfo(fileUrl);
                fileInfo.Delete();
                yield break;
            }
            AssetBundle assetBundle;
            // Reusing the loaded bundle avoids a second load of the same bundle, which Unity
            // rejects while the first is still loaded.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                // A file that reads but holds no bundle (e.g. a saved error page) is deleted too.
                if (!assetBundle)
                {
                    asset.Dispose();
                    new FileInfo(fileUrl).Delete();
                    yield break;
                }
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle); //添加引用
            }

            // All materials are loaded first; the loads by name below then read from this bundle.
            var loadMaterialAsset = assetBundle.LoadAllAssetsAsync(typeof(Material));
            yield return loadMaterialAsset;

            print("aaaaaaaaaaaaa");

            Dictionary<string, Material> material = new Dictionary<string, Material>();
            foreach (string assetName in assetBundle.GetAllAssetNames()) //获取当前 资源文件内所有的 资源名
            {
                // Example: "assets/x/material_1.mat" gives "material_1"; a name with several dots
                // keeps only the part before the first.
                var tempAssetName =
                    assetName.Substring(assetName.LastIndexOf('/') + 1).Split('.')[0]; //解析出完整的名称 只要名称 不要路径
                print(tempAssetName);
                //材质
                var loadtextureAsset = assetBundle.LoadAssetAsync(tempAssetName);
                material.Add(tempAssetName, loadtextureAsset.asset as Material);
                yield return null;
            }

            // The bundle must hold an asset named "material"; its main texture tiling is stored on
            // FurnitureResourceInfoMeshRender.
            meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling =
                material["material"].GetTextureScale("_MainTex"); //获得 平铺

            var materials = meshRender.gameObject.GetComponent<MeshRenderer>().materials;
            Material[] materialDeal;
            // The mesh's first three material slots are kept, so the renderer needs at least
            // three; a fourth slot comes only from "material_1", so an earlier fourth slot is
            // dropped when the new bundle has none.
            if (material.ContainsKey("material_1"))
            {
                materialDeal = new Material[4];
                for (int i = 0; i < 3; i++)
                {
                    materialDeal[i] = materials[i];
                }

                materialDeal[3] = material["material_1"];
            }
            else
            {
                materialDeal = new Material[3];
                for (int i = 0; i < 3; i++)
                {
                    materialDeal[i] = materials[i];
                }
            }

            materialDeal[0].CopyPropertiesFromMaterial(material["material"]); //将贴图，颜色数据移到原来有的主材质上
            meshRender.gameObject.GetComponent<MeshRenderer>().materials = materialDeal;
            meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex =
                _materialIndex;
            meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle =
                _materialTitle;
            // Choosing a bundle material clears SellectedMyMaterialIndex and SellectedPingFaIndex,
            // so only this selection stays recorded.
            meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex =
                "";
            meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = "";
            print(meshRender.name);
            asset.Dispose();
        }
    }


    /// <summary>
    /// 指定下载URL DownLoadUrl
    /// </summary>
    /// <param name="modelServiceAssetPath">URL.</param>
    public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
    {
        // Creates the target folder and starts loadasset; the caller sets the sprite and the
        // progress indicator beforehand.
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }

        print(modelServiceAssetPath);

        StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }

    /// <summary>
    /// Removes ProductMaterial/&lt;id&gt;.uphom if present; any exception is swallowed, so the
    /// download that follows still starts.
    /// </summary>
    private void DeleteModelRes(string id)
    {
        var localFile = string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, id);

        try
        {
            if (File.Exists(localFile))
            {
                File.Delete(localFile);
            }
        }
        catch (System.Exception)
        {
        }
    }

    private IEnumerator loadasset(string url, string assetName)
    {
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }

        // The file is written under a ".downloading" name and renamed only after a request that
        // succeeded, so a partial file or an error body never carries the name the bundle loader
        // reads.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        using (wwwDownloadAsset = new UnityWebRequest(url))
        {
            // The handler gets a buffer of 65536 bytes and the temporary .downloading path, never
            // the final name.
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            yield return wwwDownloadAsset.Send();
            // Read before the field is cleared; network errors and HTTP error statuses both count
            // as failure, so an error body stays under the temporary name.
            var failed = wwwDownloadAsset.isNetworkError || wwwDownloadAsset.isHttpError;
            // Clearing the field makes Update hide the progress bar on the next frame.
            wwwDownloadAsset = null;
            if (!failed && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                _btnToggleObj.GetComponent<UIButton>().normalSprite = "btn-furniture-sellect-bg";
            }
            else
            {
                print("修改名称失败");
                // The old file was deleted before the download, so the tile offers it again.
                _btnToggleObj.GetComponent<UIButton>().normalSprite = "btn-furniture-download";
            }
        }
    }

    /// <summary>
    /// Renames the temporary file; returns false when it is missing or File.Move throws, which it
    /// does if the destination exists, hence DeleteModelRes runs before the download.
    /// </summary>
    private bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        try
        {
            if (File.Exists(strRelativePath))
            {
                File.Move(strRelativePath, desRelativePath);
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
    private void Update()
    {
        // Progress shows only while a request is held and unfinished; otherwise the bar is hidden
        // every frame.
        if (wwwDownloadAsset != null && !wwwDownloadAsset.isDone)
        {
            _downloading.gameObject.SetActive(true);
            _downloading.GetComponent<UISlider>().value = wwwDownloadAsset.downloadProgress;
        }
        else
        {
            _downloading.gameObject.SetActive(false);
        }

        if (_unInternetObj && _unInternetObj.activeSelf)
        {
            _timer += Time.deltaTime;
            // _timer resets on hiding, so the next time the notice is shown it stays the full 3
            // seconds.
            if (_timer > 3f)
            {
                _timer = 0;
                _unInternetObj.SetActive(false);
            }
        }
    }
    ////////////////---------------收藏相关------------------------///////////////////

    public void BtnFavorOnClicked()
    {
        // Offline, the toggle is turned back off and the notice shown, so the favorite never looks
        // set without the server.
        if (!GameMain.CheckInternet())
        {
            _unInternetObj.SetActive(true);
            _btnFavorObj.GetComponent<UIToggle>().value = false;
            return;
        }

        // The toggle's new value picks the request: on adds the favorite, off removes it.
        if (_btnFavorObj.GetComponent<UIToggle>().value)
        {
            StartCoroutine(AddFavor());
        }
        else
        {
            StartCoroutine(RemoveFavor());
        }
    }

    private IEnumerator AddFavor()
    {
        string url = string.Format("{0}/app/material/add_material_favorite.php?userid={1}&title={2}&infoid={3}&note={4}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _titleObj.text, _materialIndex,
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
            var outputData = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0,
                www_instance.downloadHandler.data.Length); //返回值 可能是错误的

            print(outputData);
            Dictionary<string, object> message = MiniJSON.Json.Deserialize(outputData) as Dictionary<string, object>;
            // Same reply format as the product reply: body "0" means failure with msg, "1"
            // success.
            var bodyInfo = message["body"].ToString().Trim();
            if (bodyInfo == "0")
            {
                Debug.Log("收藏失败");
                Debug.Log(message["msg"].ToString().Trim());
            }
            else if (bodyInfo == "1")
            {
                Debug.Log("收藏成功");
                Debug.Log(message["msg"].ToString().Trim());
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    /// <summary>
    /// Same request and reply handling as AddFavor, sent to the delete endpoint with only the user
    /// id and material index.
    /// </summary>
    private IEnumerator RemoveFavor()
    {
        string url = string.Format("{0}/app/material/del_material_favorite.php?userid={1}&infoid={2}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), _materialIndex);
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);

        yield return www_instance.Send();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            var outputData = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0,
                www_instance.downloadHandler.data.Length); //返回值 可能是错误的

            print(outputData);
            Dictionary<string, object> message = MiniJSON.Json.Deserialize(outputData) as Dictionary<string, object>;
            var bodyInfo = message["body"].ToString().Trim();
            if (bodyInfo == "0")
            {
                Debug.Log("取消收藏失败");
                Debug.Log(message["msg"].ToString().Trim());
            }
            else if (bodyInfo == "1")
            {
                Debug.Log("取消收藏成功");
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }
    ///////////---------------------详情--------

    public void BtnFurnitureDetailOnClicked()
    {
        print("打开家具详情");

        print(_content);
        string[] picUrlArray = GetHtmlImageUrlList(_content != null ? _content.Trim() : "");
        // Unlike ProductGrid, the panel opens only when there is at least one picture, and no
        // camera is hidden.
        if (picUrlArray.Length != 0) _UIProductDetailObj.SetActive(true);

        foreach (string item in picUrlArray)
        {
            string[] itemAttr = item.Split('/');

            GameObject goPic = Instantiate(Resources.Load("ProductDetailImg")) as GameObject;
            goPic.transform.parent = _UIProductDetailObj.GetComponent<UIProductDetail>()._contentObj.transform;
            goPic.GetComponent<ProductDetailImg>()._imgUrl = item;
            goPic.GetComponent<ProductDetailImg>()._localFileUrl = string.Format("{0}/ProductDetail/",
                Application.persistentDataPath);
            goPic.GetComponent<ProductDetailImg>()._imgFileName = itemAttr[itemAttr.Length - 1];
            // Set after reparenting, because assigning transform.parent keeps the world position,
            // so the local position would otherwise depend on where the prefab was made.
            goPic.GetComponent<RectTransform>().localPosition = new Vector3(0, 540, 0);
        }
    }

    /// <summary>
    /// Same pattern as ProductGrid.GetHtmlImageUrlList; content with no img tags gives an empty
    /// array.
    /// </summary>
    public static string[] GetHtmlImageUrlList(string sHtmlText)
    {
        // 定义正则表达式用来匹配 img 标签
        Regex regImg =
            new Regex(
                @"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>",
                RegexOptions.IgnoreCase);
        // 搜索匹配的字符串
        MatchCollection matches = regImg.Matches(sHtmlText);
        int i = 0;
        string[] sUrlList = new string[matches.Count];

        // 取得匹配项列表
        foreach (Match match in matches)
            sUrlList[i++] = match.Groups["imgUrl"].Value;
        return sUrlList;
    }
}
