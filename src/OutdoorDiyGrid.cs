/*
 * Shows one saved outdoor DIY project as a grid entry and rebuilds its scene when the entry is
 * selected. On start it loads a thumbnail and keeps the project XML cached under
 * persistentDataPath/MyOutdoorDiy/<UserId>/, downloading either file when it is missing or its MD5
 * differs from the expected hash. On selection it destroys the current scene objects. Online,
 * CheckUpdate asks the server which model bundles the project needs and redownloads stale ones
 * before rebuilding; offline, it rebuilds straight from cached files. The rebuild reads the XML
 * through XMLControl, then loads the outdoor model, each RPC node's bundle at its saved transform,
 * and the skybox. The coroutines share the _modelCount/_modelProgress counters, and the rebuild
 * waits until progress reaches the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OutdoorDiyGrid : MonoBehaviour
{
    /// <summary>
    /// Entry id, used as the base file name for both the cached .png thumbnail and the .xml project
    /// file.
    /// </summary>
    public string ID;
    /// <summary>
    /// Server URL and expected MD5 of the thumbnail; a cached file whose hash differs counts as
    /// stale.
    /// </summary>
    public string _imgUrl;
    public string _imgMD5;
    /// <summary>
    /// Server URL and expected MD5 of the project XML, compared the same way as the thumbnail hash.
    /// </summary>
    public string _fileurl;
    public string _fileurlMD5;
    public Text _titleObj;
    public Image _mainTexObj;
    public GameObject _btnDeleteObj;
    /// <summary>
    /// Notice that Update hides again after it has been visible for more than 3 seconds.
    /// </summary>
    public GameObject _unInternetObj;
    public GameObject _materialControlObj;
    /// <summary>
    /// Progress overlay whose Image fillAmount shows the fraction of model bundles still pending.
    /// </summary>
    public GameObject _alphaObj;
    /// <summary>
    /// Seconds the notice has been visible, accumulated only while it is active.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Number of bundles the server reported for this project, and how many are ready; when equal,
    /// the scene is rebuilt.
    /// </summary>
    private int _modelCount;
    private int _modelProgress;
    /// <summary>
    /// Distinct model ids collected from the project XML and sent to the server.
    /// </summary>
    List<string> productModelList = new List<string>();

    // Start is called before the first frame update
    void Start()
    {

        InitImg();
    }

    /// <summary>
    /// Picks a thumbnail source: if no cached file exists, download it; if it exists and matches
    /// _imgMD5, load it locally; if it is stale, download when online and otherwise show the stale
    /// copy.
    /// </summary>
    public void InitImg()
    {
        // Cancels every coroutine this component started, including a running CheckUpdate or model
        // download, so a repeated call never leaves two image loads racing for the sprite.
        StopAllCoroutines();
        this.gameObject.SetActive(true);
        if (!ISImgAssetExists(ID + ".png"))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
        }
        else
        {
            print("本地");
            // Cached thumbnail path: persistentDataPath/MyOutdoorDiy/<UserId>/<ID>.png.
            string newPath = string.Format("{0}/MyOutdoorDiy/{1}/{2}.png", Application.persistentDataPath,  PlayerPrefs.GetString("UserId"), ID);
            if (_imgMD5 != MD5Control.GetInstance().GetFileHash(newPath))
            {
                if (GameMain.CheckInternet())
                {
                    StartCoroutine(DownloadImgAssetFromServe(_imgUrl));
                }
                else
                {
                    StartCoroutine(DownloadImgAssetFromDevice(String.Format("file://{0}", newPath)));
                }
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", newPath)));
            }
        }
        string fileUrl = string.Format("{0}/MyOutdoorDiy/{1}/{2}.xml", Application.persistentDataPath,  PlayerPrefs.GetString("UserId"), ID);
        // Short-circuit order means the hash is computed only when the XML exists. There is no
        // connectivity check here, so offline a stale project triggers a request that just logs
        // its error.
        if (!IsProjectExists(ID) || _fileurlMD5 != MD5Control.GetInstance().GetFileHash(fileUrl))
        {
            StartCoroutine(DownloadProjectFileFromServe(_fileurl, ID));
        }
    }

    void Update()
    {
        // Counts time only while the notice is shown; after 3 seconds it resets the timer and
        // hides the notice, so the next showing gets a full 3 seconds.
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
    /// 方案文件是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool IsProjectExists(string item)
    {
        // Creates the per-user folder as a side effect, so later writes there need no separate
        // check.
        string path = string.Format("{0}/MyOutdoorDiy/{1}", Application.persistentDataPath, PlayerPrefs.GetString("UserId"));

        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item + ".xml");
        if (!new FileInfo(path + "//" + item + ".xml").Exists)
        {
            Debug.Log(item + "方案未下载");
            return false;
        }
        return true;
    }


    /// <summary>
    /// 方案文件
    /// </summary>
    /// <param name="url"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    IEnumerator DownloadProjectFileFromServe(string url,string id)
    {
        print(url);
        // The download is awaited outside the try block because C# forbids yield return inside a
        // try that has a catch clause.
        WWW www = new WWW(url);
        yield return www;

        print("tttttttttttttttt");
        try
        {
            // Only an error-free response is written; it replaces any cached <id>.xml through
            // CreateModelFile. Errors and exceptions are only logged.
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] bytes = www.bytes;
                    int length = bytes.Length;
                    CreateModelFile(string.Format("{0}/MyOutdoorDiy/{1}", Application.persistentDataPath,  PlayerPrefs.GetString("UserId")), id + ".xml", bytes, length);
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
                        byte[] bytes = www.bytes;
                        int length = bytes.Length;
                        // Bytes are saved before the sprite is built, so the next InitImg can use
                        // the local copy and compare its hash with _imgMD5.
                        CreateModelFile(Application.persistentDataPath + "/MyOutdoorDiy/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png", bytes, length);

                        // Uses the whole texture as the sprite rectangle with a centred pivot.
                        _mainTexObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                        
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

    /// <summary>
    /// 创建到本地
    /// </summary>
    /// <param name="path">路径</param>
    /// <param name="name">名字</param>
    /// <param name="info">内容</param>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create truncates any existing file of that name, so the new bytes fully replace
        // an old copy; only the first length bytes of info are written, and callers pass the full
        // array length.
        FileStream fs = new FileInfo(path + "//" + name).Create();

        fs.Write(info, 0, length);

        // The stream is closed explicitly because it is not wrapped in a using block.
        fs.Close();
        fs.Dispose();
    }


    /// <summary>
    /// Same check as IsProjectExists but for an arbitrary file name in the user folder; it also
    /// creates that folder when missing.
    /// </summary>
    private bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/MyOutdoorDiy/" + PlayerPrefs.GetString("UserId") + "/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        if (!new FileInfo(path + "//" + item).Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }


    /// <summary>
    /// 从设备中下载www图片
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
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
                        _mainTexObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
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



    public void BtnSellectMyOutdoorDiy()
    {
        // Records the selection globally. The skybox id is cleared here and set again only after
        // ChangeSkybox has applied a new skybox.
        GameMain.GetInstance().OutdoorDiyId = ID;
        GameMain.GetInstance().OutdoorSkyboxId = "";

        // Destroys every object created by earlier RPCInit calls before the new scene is loaded.
        foreach (GameObject obj in GameMain.GetInstance().RPCList)
        {
            Destroy(obj);
        }
        Destroy(MaterialControl._aroundModelObj);
        MaterialControl._aroundModelObj = null;
        Resources.UnloadUnusedAssets();
        // Offline, the scene is rebuilt from whatever is cached; online, bundles are first checked
        // against the server.
        if (!GameMain.CheckInternet())
        {
           
            MyOutdoorDiyInit();
        }
        else
        {
            
            StartCoroutine(CheckUpdate());
        }
    }

    private void MyOutdoorDiyInit()
    {

        // Points the shared static XMLControl.xmlUrl at this entry's project file before any query
        // below is made.
        XMLControl.xmlUrl = string.Format("{0}/{1}", Application.persistentDataPath, string.Format("MyOutdoorDiy/{0}/{1}.xml", PlayerPrefs.GetString("UserId"), ID));
        //材质初始化
        XmlNodeList _outDoorModelNodeList = XMLControl.GetInstance().GetAllNodes("outDoorModel", "id");
        // Only the first outDoorModel node is used, and only when its bundle file already exists;
        // a missing bundle is silently skipped.
        if (_outDoorModelNodeList.Count > 0)
        {
            string outDoorModelId = _outDoorModelNodeList[0]["id"].InnerText.ToString().Trim();
            string fileModelName = string.Format("{0}.uphom", outDoorModelId);
            if (ISModelAssetExists(Application.persistentDataPath + "/Model/", fileModelName))
            {
                StartCoroutine(_materialControlObj.GetComponent<MaterialControl>().ChangeOutdoor(outDoorModelId));
            }
        }


        XmlNodeList rpcModelNodeList = XMLControl.GetInstance().GetAllNodes("RPC", "id");
        foreach (XmlNode modelNode in rpcModelNodeList)
        {
            string modelId = modelNode["id"].InnerText.ToString().Trim();
            // InvariantCulture makes "1.5" parse as 1.5 even on devices whose locale uses a comma
            // decimal. A node missing pos, rotation or scale, or one of their x/y/z children,
            // throws NullReferenceException.
            Vector3 modelPos = new Vector3(float.Parse(modelNode["pos"]["x"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["pos"]["y"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["pos"]["z"].InnerText.ToString(), CultureInfo.InvariantCulture));
            Vector3 modelRotation = new Vector3(float.Parse(modelNode["rotation"]["x"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["rotation"]["y"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["rotation"]["z"].InnerText.ToString(), CultureInfo.InvariantCulture));
            Vector3 modelScale = new Vector3(float.Parse(modelNode["scale"]["x"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["scale"]["y"].InnerText.ToString(), CultureInfo.InvariantCulture), float.Parse(modelNode["scale"]["z"].InnerText.ToString(), CultureInfo.InvariantCulture));
            if (ISModelAssetExists(Application.persistentDataPath + "/Model/",string.Format("{0}.uphom", modelId)))
            {
                // Each model gets its own coroutine; they run concurrently and finish in any
                // order.
                StartCoroutine(RPCInit(modelId, modelPos, modelRotation, modelScale));
            }
        }


        // As with the outdoor model, only the first Skybox node counts, and only when its bundle
        // is cached.
        XmlNodeList skyboxNodeList = XMLControl.GetInstance().GetAllNodes("Skybox", "id");
        if (skyboxNodeList.Count > 0)
        {
            string skyboxId = skyboxNodeList[0]["id"].InnerText.ToString().Trim();
            string fileModelName = string.Format("{0}.uphom", skyboxId);
            if (ISModelAssetExists(Application.persistentDataPath + "/Model/", fileModelName))
            {
                StartCoroutine(ChangeSkybox(skyboxId));

            }
        }
    }


    /// <summary>
    /// 天空球初始化
    /// </summary>
    /// <returns></returns>
    public IEnumerator ChangeSkybox(string ID)
    {
        string fileUrl = Application.persistentDataPath + "/Model/" + ID + ".uphom";
        
        print(fileUrl);
        using (WWW asset = new WWW("file://" + fileUrl))
        {
            yield return asset;

            // A bundle that fails to load is deleted so a later update check sees it as missing
            // and downloads it again. IsInsideFolder restricts deletion to the Model folder; an id
            // like "../x" resolves outside it and is left alone.
            if (asset.error != null)
            {
                //如果资源加载失败
                Debug.LogError(asset.error);
                //1.释放www资源
                asset.Dispose();
                //2.删除文件
                if (IsInsideFolder(Application.persistentDataPath + "/Model/", fileUrl))
                {
                    new FileInfo(fileUrl).Delete();
                }
                yield break;
            }

            AssetBundle assetbundle;
            //加载已加载的资源包
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetbundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];

            }
            //加载未加载的资源包
            else
            {
                assetbundle = asset.assetBundle;
                // A file that is not a valid bundle ends the coroutine without changing the
                // skybox.
                if (assetbundle == null)
                {
                    yield break;
                }
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetbundle);

            }
            // The bundle must contain a Material asset named "Skybox"; it is applied to the main
            // camera's Skybox component.
            AssetBundleRequest request = assetbundle.LoadAssetAsync("Skybox", typeof(Material));
            yield return request;

            Camera.main.GetComponent<Skybox>().material = request.asset as Material;


            // The id is recorded only after the material is applied, so OutdoorSkyboxId names the
            // skybox actually shown.
            GameMain.GetInstance().OutdoorSkyboxId = ID;
            asset.Dispose();
        }
        Resources.UnloadUnusedAssets();
    }




    public IEnumerator RPCInit(string ID,Vector3 pos,Vector3 rotation ,Vector3 scale)
    {
        string fileUrl = Application.persistentDataPath + "/Model/" + ID + ".uphom";
        print(fileUrl);
        using (WWW asset = new WWW("file://" + fileUrl))
        {
            yield return asset;
            // Failure handling matches ChangeSkybox: log, release, delete the bad file only inside
            // the Model folder, and stop.
            if (asset.error != null)
            {
                //如果资源加载失败
                Debug.LogError(asset.error);
                //1.释放www资源
                asset.Dispose();
                //2.删除文件
                if (IsInsideFolder(Application.persistentDataPath + "/Model/", fileUrl))
                {
                    new FileInfo(fileUrl).Delete();
                }
                yield break;
            }
  
            AssetBundle assetbundle;
            //加载已加载的资源包
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetbundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
                
            }
            //加载未加载的资源包
            else
            {
                assetbundle = asset.assetBundle;
                if (assetbundle == null)
                {
                    yield break;
                }
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetbundle);

            }
            // The bundle must contain a GameObject asset named "Model".
            AssetBundleRequest request = assetbundle.LoadAssetAsync("Model", typeof(GameObject));
            yield return request;

            //加载物体
            GameObject go = Instantiate(request.asset) as GameObject;
            go.transform.name = ID;
            // An OutlineCube from Resources is parented to the model and given the BoxCollider's
            // centre and size, so the outline matches the collider bounds. It starts disabled, and
            // a prefab without a BoxCollider throws here.
            GameObject outlineGO= Instantiate(Resources.Load("OutlineCube")) as GameObject;
            outlineGO.transform.parent = go.transform;
            outlineGO.transform.localPosition = go.GetComponent<BoxCollider>().center;
            outlineGO.transform.localScale = go.GetComponent<BoxCollider>().size;
            outlineGO.GetComponent<Outline>().enabled = false;
            // The model has no parent, so setting localScale here applies the saved scale in world
            // terms; the rotation is rebuilt from saved Euler angles in degrees.
            go.transform.position = pos;
            go.transform.localScale = scale;
            go.transform.rotation = Quaternion.Euler(rotation);
            // The RPC component receives the id, and the object joins GameMain's RPCList so the
            // next selection can destroy it.
            go.AddComponent<RPC>();
            go.GetComponent<RPC>().ID = ID;
            GameMain.GetInstance().RPCList.Add(go);
            asset.Dispose();
        }
        Resources.UnloadUnusedAssets();

    }


    /// <summary>
    /// 模型资源文件是否存在
    /// </summary>
    /// <param name="modelAssetPath"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private bool ISModelAssetExists(string modelAssetPath, string fileName)
    {
        // Creates the model folder when missing, then reports whether the named bundle file is
        // present.
        if (!Directory.Exists(modelAssetPath))
        {
            Directory.CreateDirectory(modelAssetPath);
        }
        print(modelAssetPath + "//" + fileName);
        if (!new FileInfo(modelAssetPath + "//" + fileName).Exists)
        {
            Debug.Log(fileName + "模型Asset未下载");
            return false;
        }
        return true;
    }


    IEnumerator CheckUpdate()
    {
        // Resets the id list and both counters so progress from an earlier selection cannot
        // trigger this rebuild.
        productModelList.Clear(); _modelCount = 0; _modelProgress = 0;
        XMLControl.xmlUrl = string.Format("{0}/{1}", Application.persistentDataPath, string.Format("MyOutdoorDiy/{0}/{1}.xml", PlayerPrefs.GetString("UserId"), this.gameObject.GetComponent<OutdoorDiyGrid>().ID));
     
        XmlNodeList rpcModelNodeList = XMLControl.GetInstance().GetAllNodes("RPC", "id");
        foreach (XmlNode modelNode in rpcModelNodeList)
        {

            string modelId = modelNode["id"].InnerText.ToString().Trim();
            
            // RPC ids are deduplicated and empty ids skipped; the outdoor and skybox ids below are
            // appended without that check.
            if (!productModelList.Contains(modelId) && !string.IsNullOrEmpty(modelId))
            {
                print("333333333333333");
                print(modelNode.ParentNode.ParentNode.Name);
                productModelList.Add(modelId);
            }
        }
        XmlNodeList _outDoorModelNodeList = XMLControl.GetInstance().GetAllNodes("outDoorModel", "id");
        if (_outDoorModelNodeList.Count > 0)
        {
            string outDoorModelId = _outDoorModelNodeList[0]["id"].InnerText.ToString().Trim();
            productModelList.Add(outDoorModelId);
        }
        XmlNodeList _skyboxNodeList = XMLControl.GetInstance().GetAllNodes("Skybox", "id");
        if (_skyboxNodeList.Count > 0)
        {
            string skyboxId = _skyboxNodeList[0]["id"].InnerText.ToString().Trim();
            productModelList.Add(skyboxId);
        }


        // Joins ids with commas and no trailing comma, e.g. ["a","b","c"] becomes "a,b,c".
        string productModelIdStr = "";
        for (int i = 0; i < productModelList.Count; i++)
        {
            print(productModelList[i]);
            if (i != productModelList.Count - 1)
            {
                productModelIdStr += productModelList[i] + ",";
            }
            else
            {
                productModelIdStr += productModelList[i];
            }
        }
        print(productModelIdStr);
        // With no ids at all, no request is made and the scene is rebuilt directly.
        if (productModelList.Count > 0)
        {
            List<object> listModel = new List<object>();
            //3、访问模型列表
            string postAddressModelInformation = string.Format("{0}/app/house/list_house_info.php", UserActivation.GetInstance().ServiceRootURL);
            print(postAddressModelInformation);
            WWWForm modelForm = new WWWForm();
            modelForm.AddField("itemid", productModelIdStr);
            // Sends the joined ids as the itemid field to ServiceRootURL +
            // /app/house/list_house_info.php.
            UnityWebRequest www_model = UnityWebRequest.Post(postAddressModelInformation, modelForm);
            yield return www_model.Send();
            if (www_model.error != null)
            {
                Debug.Log(www_model.error);

            }
            else
            {
                //解析模型列表json
                string jsonString = System.Text.Encoding.UTF8.GetString(www_model.downloadHandler.data, 0, www_model.downloadHandler.data.Length);
                print(jsonString);

                //解析json
                Dictionary<string, object> deserialized = Json.Deserialize(jsonString) as Dictionary<string, object>;

                // The "body" field is a status: "0" logs the server's msg, and "1" reads rows and
                // adds their count to _modelCount. On a network error or any other status,
                // listModel stays empty and no rebuild happens.
                string serviceCode = deserialized["body"].ToString().Trim();
                if (serviceCode == "0")
                {
                    Debug.Log("获取场景DIY模型更新失败");
                    Debug.Log(deserialized["msg"].ToString().Trim());
                }
                else if (serviceCode == "1")
                {
                    Debug.Log("获取场景DIY模型更新成功");
                    listModel = deserialized["rows"] as List<object>;

                    _modelCount += listModel.Count;
                }
            }
            if (listModel.Count != 0)
            {

                foreach (var item in listModel)
                {
                    Dictionary<string, object> deserialized = item as Dictionary<string, object>;
                    print(deserialized["itemid"].ToString().Trim());
                    print(_modelProgress + "......." + _modelCount);
                    // A bundle is fetched when it is missing or its local MD5 differs from
                    // new_androidmodel_md5; otherwise it counts as ready immediately.
                    if (!ISModelAssetExists(Application.persistentDataPath + "/Model/", string.Format("{0}.uphom", deserialized["itemid"].ToString().Trim())) || MD5Control.GetInstance().GetFileHash(string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, deserialized["itemid"].ToString().Trim())) != deserialized["new_androidmodel_md5"].ToString().Trim())
                    {
                        print("sssssssssssssssssss");
                        // The old bundle is removed first, so a failed download leaves it missing
                        // rather than stale.
                        DeleteProductModelRes(deserialized["itemid"].ToString().Trim());
                        print("cccccccccccccc");
                        // Downloads start without being awaited, so the loop keeps checking rows
                        // while they run.
                        StartCoroutine(ProductModelLoadAsset(deserialized["new_androidmodel"].ToString().Trim(), string.Format("{0}.uphom", deserialized["itemid"].ToString().Trim())));

                    }
                    else
                    {
                        _modelProgress++;
                        // Fill shows the remaining fraction: with 3 rows, 2 already current, fill
                        // goes 2/3 then 1/3, and the third download brings it to 0 and starts the
                        // rebuild.
                        _alphaObj.GetComponent<Image>().fillAmount = (float)(_modelCount - _modelProgress) / _modelCount;
                        if (_modelProgress == _modelCount)
                        {
                            _alphaObj.SetActive(false);
                            MyOutdoorDiyInit();
                        }
                    }
                }

            }
        }
        else
        {
            MyOutdoorDiyInit();
        }

    }


    IEnumerator ProductModelLoadAsset(string url, string assetName)
    {
        string _modelAssetPath = Application.persistentDataPath + "/Model/";
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        // Downloads land under a ".downloading" name and only take the final ".uphom" name once
        // the request has succeeded, so ISModelAssetExists never sees a half-written bundle as
        // present. A failed rename leaves the partial file behind and does not advance the
        // progress count.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        // Both the temporary and the final path must resolve inside the Model folder; otherwise
        // the download is skipped and progress never advances.
        if (!IsInsideFolder(_modelAssetPath, savePath) || !IsInsideFolder(_modelAssetPath, _modelAssetPath + "//" + assetName))
        {
            Debug.Log(assetName + "模型Asset路径无效");
            yield break;
        }
        UnityWebRequest request;
        using (request = new UnityWebRequest(url))
        {
            // The response body is streamed by ToFileDownloadHandler to the temporary path, using
            // a 65536-byte buffer.
            request.downloadHandler = new ToFileDownloadHandler(new byte[65536], savePath);
            yield return request.Send();
            // Success means neither a network error nor an HTTP error status.
            bool downloaded = !request.isNetworkError && !request.isHttpError;

            // Clearing the variable does not affect disposal: the using statement disposes the
            // request object it captured on entry.
            request = null;
            // Progress advances only when the request succeeded and the rename succeeds. If any
            // download fails, _modelProgress never reaches _modelCount and the scene is not
            // rebuilt from this path.
            if (downloaded && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
                _modelProgress++;
                // The overlay is shown here, because it may still be hidden if no earlier row was
                // already up to date.
                _alphaObj.SetActive(true);
                _alphaObj.GetComponent<Image>().fillAmount = (float)(_modelCount - _modelProgress) / _modelCount;
                if (_modelProgress == _modelCount)
                {
                    _alphaObj.SetActive(false);
                    MyOutdoorDiyInit();
                }

            }
            else
            {
                print("修改名称失败");
            }
        }
    }


    /// <summary>
    /// 产品材质资源文件是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool ISProductMaterialAssetExists(string item)
    {
        // Same existence check as ISModelAssetExists, but for the ProductMaterial folder.
        string path = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        if (!new FileInfo(path + "//" + item).Exists)
        {
            Debug.Log(item + "模型Asset未下载");
            return false;
        }
        return true;
    }



    private void DeleteProductModelRes(string id)
    {
        // Deletion is limited to files that resolve inside the Model folder; any exception is
        // swallowed so one locked file does not abort the update loop.
        string oldFile = string.Format("{0}/Model/{1}.uphom", Application.persistentDataPath, id);
        try
        {
            if (!IsInsideFolder(Application.persistentDataPath + "/Model/", oldFile))
            {
                return;
            }
            if (File.Exists(oldFile))
            {
                File.Delete(oldFile);
            }
        }
        catch (Exception)
        {
            return;
        }
    }


    private static bool IsInsideFolder(string folder, string filePath)
    {
        try
        {
            // A trailing separator is added before the prefix test so folder "/d/Model" does not
            // match "/d/ModelX/a". The comparison is ordinal and case-sensitive. Any path error
            // counts as outside.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(filePath);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }


    private bool ChangeFileName(string strRelativePath, string desRelativePath)
    {
        try
        {
            // Returns false when the source is missing or File.Move throws, for example because
            // the destination already exists, and true only after a completed move.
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
}
