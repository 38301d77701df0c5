/*
 * Keeps one saved room scheme's thumbnail and XML file in step with the server, and reloads the
 * room from that scheme when it is selected. InitImg compares local files under MyEffect/<UserId>
 * with the server MD5 values and downloads the ones that are missing or changed. Selecting the
 * scheme runs a chain of coroutines on this grid: CheckMaterialUpdate, then CheckModelUpdate, then
 * MaterialControl.ReloadModel. Each stage sends the scheme's item ids to the server and downloads
 * bundles whose local MD5 differs. The shared counters and _alphaObj's fill amount track that
 * progress. The static _sellectedGrid lets a new selection stop the chain of the grid selected
 * before it.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EffectGrid : MonoBehaviour {
    /// <summary>
    /// Names this scheme's local files, MyEffect/&lt;UserId&gt;/&lt;ID&gt;.png and &lt;ID&gt;.xml,
    /// and becomes GameMain's EffectId on selection.
    /// </summary>
    public string ID;
    public string _imgUrl;
    /// <summary>
    /// Server hash of the thumbnail. A local PNG whose hash differs is downloaded again, but only
    /// while online.
    /// </summary>
    public string _imgMD5;
    public string _fileurl;
    /// <summary>
    /// Server hash of the scheme XML. A local file whose hash differs is downloaded again, with no
    /// internet check first.
    /// </summary>
    public string _fileurlMD5;
    public Text _titleObj;
    public Image _mainTexObj;
    public GameObject _btnDeleteObj;
    /// <summary>
    /// Update hides this object again about three seconds after it becomes active.
    /// </summary>
    public GameObject _unInternetObj;
    public GameObject _materialControlObj;
    /// <summary>
    /// The Image fillAmount on this object shows the fraction of items still pending, from 1 down
    /// to 0, during both update stages.
    /// </summary>
    public GameObject _alphaObj;
    /// <summary>
    /// Grows only while _unInternetObj is active and is reset to 0 when Update hides it.
    /// </summary>
    float _timer;

    /// <summary>
    /// Set from the number of rows the server returns. CheckMaterialUpdate and
    /// ProductMaterialLoadAsset both increment _materialProgress, and when it equals _materialCount
    /// the model stage starts.
    /// </summary>
    int _materialCount;
    int _materialProgress;
    /// <summary>
    /// Material ids from the scheme XML with duplicates and empty values removed. They are sent to
    /// the server as one comma-separated list.
    /// </summary>
    List<string> productMaterialList = new List<string> ();

    /// <summary>
    /// Counterparts of the material counters for the model stage. When _modelProgress reaches
    /// _modelCount, MaterialControl.ReloadModel starts.
    /// </summary>
    int _modelCount;
    int _modelProgress;
    List<string> productModelList = new List<string> ();
    /// <summary>
    /// Static, so every grid shares it. It points at the grid whose load chain is running, so the
    /// next selection can stop that chain.
    /// </summary>
    static EffectGrid _sellectedGrid;//正在加载的方案

    /// <summary>
    /// Runs InitImg once when the grid first becomes active, so thumbnail and scheme file checks
    /// start without a selection.
    /// </summary>
    void Start () {
        InitImg ();
    }

    public void InitImg () {
        // Cancels any downloads this grid already has running, so calling InitImg again does not
        // leave two writers on the same file.
        StopAllCoroutines ();
        gameObject.SetActive (true);
        /** 缩略图处理 **/
        if (!ISImgAssetExists (ID + ".png")) {
            print ("服务器");
            StartCoroutine (DownloadImgAssetFromServe (_imgUrl));
        } else {
            print ("本地");
            string imgUrl = string.Format ("{0}/MyEffect/{1}/{2}.png", Application.persistentDataPath, PlayerPrefs.GetString ("UserId"), ID);
            /* 判断有无网络 */
            if (GameMain.CheckInternet ()) {
                if (_imgMD5 != MD5Control.GetInstance ().GetFileHash (imgUrl)) {//md5对比
                    StartCoroutine (DownloadImgAssetFromServe (_imgUrl));//检测本地保存的云端下载的最新图片的md5，然后做对比
                } else {//无更新，加载本地图片
                    StartCoroutine (DownloadImgAssetFromDevice ("file://" + imgUrl));
                }
            } else {
                StartCoroutine (DownloadImgAssetFromDevice ("file://" + imgUrl));
            }
        }

        /* 方案文件处理 */
        string fileUrl = string.Format ("{0}/MyEffect/{1}/{2}.xml", Application.persistentDataPath, PlayerPrefs.GetString ("UserId"), ID);
        if (!IsProjectExists (ID)) {//1.本机未下载，云端获取
            StartCoroutine (DownloadProjectFileFromServe (_fileurl, ID));
        } else {//2.本机已下载，检测是否有更新 
            // An existing file that matches _fileurlMD5 needs no download, and nothing else is
            // done with it here.
            if (_fileurlMD5 != MD5Control.GetInstance ().GetFileHash (fileUrl)) {
                StartCoroutine (DownloadProjectFileFromServe (_fileurl, ID));
            }
        }
    }

    /// <summary>
    /// Hides the no-internet notice once it has been visible for more than 3 seconds, counting
    /// frame time in _timer.
    /// </summary>
    void Update () {
        if (_unInternetObj.activeSelf) {
            _timer += Time.deltaTime;
            if (_timer > 3) {
                _timer = 0;
                _unInternetObj.SetActive (false);
            }
        }
    }

    /// <summary>
    /// Creates the user's MyEffect folder as a side effect, so later writes into it find the folder
    /// present. Returns whether &lt;item&gt;.xml exists there.
    /// </summary>
    bool IsProjectExists (string item) {
        string path = string.Format ("{0}/MyEffect/{1}", Application.persistentDataPath, PlayerPrefs.GetString ("UserId"));
        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }
        print (path + "//" + item + ".xml");
        FileInfo fileInfo = new FileInfo (path + "//" + item + ".xml");
        if (!fileInfo.Exists) {//如果不存在此文件 
            Debug.Log (item + "方案未下载");
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Writes the downloaded bytes over MyEffect/&lt;UserId&gt;/&lt;id&gt;.xml. On a request error
    /// it only prints the error, so the old local file, if any, stays in place.
    /// </summary>
    private IEnumerator DownloadProjectFileFromServe (string url, string id) {//获取最新方案
        print (url);
        WWW www = new WWW (url);
        yield return www;
        print ("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty (www.error)) {
                if (www.isDone) {
                    byte[] data = www.bytes;
                    int length = www.bytes.Length;
                    CreateModelFile (string.Format ("{0}/MyEffect/{1}", Application.persistentDataPath, PlayerPrefs.GetString ("UserId")), id + ".xml", data, length);
                }
            } else {
                print (www.error);
            }
        } catch (Exception ex) {
            Debug.Log (ex.Data);
        }

    }

    /// <summary>
    /// Saves the server PNG under the scheme ID and shows it as a sprite with a centred pivot, so
    /// the next InitImg can use the local copy.
    /// </summary>
    private IEnumerator DownloadImgAssetFromServe (string url) {
        print (url);
        WWW www = new WWW (url);
        yield return www;
        print ("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty (www.error)) {
                if (www.isDone) {
                    byte[] data = www.bytes;
                    int length = www.bytes.Length;
                    CreateModelFile (Application.persistentDataPath + "/MyEffect/" + PlayerPrefs.GetString ("UserId") + "/", ID + ".png", data, length);
                    _mainTexObj.sprite = Sprite.Create (www.texture, new Rect (0, 0, www.texture.width, www.texture.height), new Vector2 (0.5f, 0.5f));
                    DestroyImmediate (www.texture);
                    www.Dispose ();
                    Resources.UnloadUnusedAssets ();
                }
            } else {
                print (www.error);
            }
        } catch (Exception ex) {
            Debug.Log (ex.Data);
        }
    }

    /// <summary>
    /// FileInfo.Create makes a new file or truncates an existing one, so the first length bytes of
    /// info replace the whole previous content. The folder is created first if missing.
    /// </summary>
    void CreateModelFile (string path, string name, byte[] info, int length) {
        if (!Directory.Exists (path)) {//检测文件夹是否存在
            Directory.CreateDirectory (path);
        }
        FileStream fs = new FileInfo (path + "//" + name).Create ();
        fs.Write (info, 0, length);
        fs.Close ();
        fs.Dispose ();
    }

    /// <summary>
    /// Like IsProjectExists, but for the thumbnail file name given in item. It also creates the
    /// user folder if missing.
    /// </summary>
    bool ISImgAssetExists (string item) {
        string path = Application.persistentDataPath + "/MyEffect/" + PlayerPrefs.GetString ("UserId") + "/";
        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }
        print (path + "//" + item);
        FileInfo fileInfo = new FileInfo (path + "//" + item);
        if (!fileInfo.Exists) {//如果不存在此文件 
            Debug.Log (item + "图片未下载");
            return false;
        } else {
            return true;
        }
    }

    private IEnumerator DownloadImgAssetFromDevice (string url) {
        WWW www = new WWW (url);
        yield return www;
        print ("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty (www.error)) {
                if (www.isDone) {
                    _mainTexObj.sprite = Sprite.Create (www.texture, new Rect (0, 0, www.texture.width, www.texture.height), new Vector2 (0.5f, 0.5f));
                    DestroyImmediate (www.texture);
                    www.Dispose ();
                    Resources.UnloadUnusedAssets ();
                }
            } else {
                print (www.error);
            }
        } catch (Exception ex) {
            Debug.Log (ex.Data);
        }
    }

    /// <summary>
    /// Clears the current room state and stops the coroutines of this grid, of the grid selected
    /// before it and of the material controller before loading, so downloads for an earlier
    /// selection do not complete into this one. When offline, only local assets are reloaded.
    /// </summary>
    public void BtnSellectMyEffect () {
        _materialControlObj.GetComponent<MaterialControl> ().StopAllCoroutines ();//上然停止自定义房间加载配置方案
        if (_sellectedGrid) _sellectedGrid.StopAllCoroutines ();//停止上一个方案的加载
        // Stored before this grid stops its own coroutines, so the next selection can stop this
        // load chain.
        _sellectedGrid = this;
        StopAllCoroutines ();//停止检测侧边按钮状态为自己的方案时的协程
        GameMain.stackMaterials.Clear ();
        print (GameMain.GetInstance ().LoadedAssetbundle.Count);
        // The room objects are destroyed and then the list is cleared, so RPCList holds no
        // references to destroyed objects when the scheme reloads.
        foreach (GameObject item in GameMain.GetInstance ().RPCList) {
            Destroy (item);
        }
        GameMain.GetInstance ().RPCList.Clear ();
        GameMain.GetInstance ().OutdoorDiyId = "";
        GameMain.GetInstance ().OutdoorSkyboxId = "";
        _materialControlObj.GetComponent<MaterialControl> ()._lblTitleObj.text = _titleObj.text;
        // Shows the loading indicator before the chain starts. It is turned off by code outside
        // this class.
        _materialControlObj.GetComponent<MaterialControl> ()._reloadModelLoadingObj.SetActive (true);
        GameMain.GetInstance ().EffectId = ID;
        if (!GameMain.CheckInternet ()) {
            print ("1111111111111");
            // ReloadModel is started on this grid rather than on MaterialControl, so
            // StopAllCoroutines on this grid also stops it.
            StartCoroutine (_materialControlObj.GetComponent<MaterialControl> ().ReloadModel (gameObject));//只加载本地的资源
        } else {
            StartCoroutine (CheckMaterialUpdate ());
        }
    }

    /********************************************材质模型包は方案更新 ***********************************************************/
    IEnumerator CheckMaterialUpdate () {
        // 如果已下里地的方案材质模型不是最新的，则重新加载本地的材质模型
        productMaterialList.Clear ();
        _materialCount = 0;
        _materialProgress = 0;
        // XMLControl reads whichever file its static xmlUrl names, so this must be set before
        // GetAllNodes to query this scheme's XML.
        XMLControl.xmlUrl = String.Format ("{0}/{1}", Application.persistentDataPath, String.Format ("MyEffect/{0}/{1}.xml", PlayerPrefs.GetString ("UserId"), gameObject.GetComponent<EffectGrid> ().ID));

        // Each meshRender node can carry a material index and a second index. Both are collected,
        // and empty or repeated values are skipped.
        foreach (XmlNode item in XMLControl.GetInstance ().GetAllNodes ("meshRender", "name")) {
            string sellectedMaterialIndex = item["sellectedMaterialIndex"].InnerText.ToString ().Trim ();
            string sellectedPingFaIndex = item["sellectedPingFaIndex"].InnerText.ToString ().Trim ();
            if (!productMaterialList.Contains (sellectedMaterialIndex) && !String.IsNullOrEmpty (sellectedMaterialIndex)) {
                print ("333333333333333");
                print (item.ParentNode.ParentNode.Name);
                productMaterialList.Add (sellectedMaterialIndex);
            }
            if (!productMaterialList.Contains (sellectedPingFaIndex) && !String.IsNullOrEmpty (sellectedPingFaIndex)) {
                print ("333333333333333");
                print (item.ParentNode.ParentNode.Name);
                productMaterialList.Add (sellectedPingFaIndex);
            }
        }
        // Joins the ids with commas and no trailing comma. For example, ids 12, 7 and 30 become
        // "12,7,30".
        string sellectedItemIds = "";
        for (int i = 0; i < productMaterialList.Count; i++) {
            print (productMaterialList[i]);
            if (i != (productMaterialList.Count - 1)) {
                sellectedItemIds += productMaterialList[i] + ",";
            } else {
                sellectedItemIds += productMaterialList[i];
            }
        }
        print (sellectedItemIds);
        /*************** 获取方案材质资源ID ***************/
        if (productMaterialList.Count > 0) {
            List<object> materiales = new List<object> ();

            // Posts the id list to the material info service. Each returned row is expected to
            // hold itemid, new_androidmodel (a download URL) and new_androidmodel_md5.
            string url = String.Format ("{0}/app/mall/list_material_info.php", UserActivation.GetInstance ().ServiceRootURL);
            print (url);
            WWWForm form = new WWWForm ();
            form.AddField ("itemid", sellectedItemIds);
            UnityWebRequest www_material = UnityWebRequest.Post (url, form);
            yield return www_material.Send ();
            if (www_material.error != null) {
                Debug.Log (www_material.error);
            } else {
                string resultData = Encoding.UTF8.GetString (www_material.downloadHandler.data, 0, www_material.downloadHandler.data.Length);
                print (resultData);
                // A body of "1" means success and supplies the rows. A body of "0" carries a msg
                // that is only logged.
                Dictionary<string, object> _resultDic = Json.Deserialize (resultData) as Dictionary<string, object>; //取返回状态
                string status = _resultDic["body"].ToString ().Trim ();
                if (status == "0") {
                    Debug.Log ("获取方案模型更新失败");
                    Debug.Log (_resultDic["msg"].ToString ().Trim ());
                } else if (status == "1") {
                    Debug.Log ("获取方案模型更新成功");
                    materiales = _resultDic["rows"] as List<object>;
                    _materialCount += materiales.Count;
                }
            }
            // When the request fails or the body is "0", the list stays empty and the model check
            // starts at once, so the room is reloaded from the local files.
            if (materiales.Count != 0) {
                foreach (object rd in materiales) {
                    Dictionary<string, object> resultItem = rd as Dictionary<string, object>;
                    //如果本地有同id但不同md5的文件下载之前要把之前的删掉，
                    // 如果本地没有id的，直接下载
                    print (resultItem["itemid"].ToString ().Trim ());
                    print (_materialProgress + "......." + _materialCount);
                    // A material is downloaded when ProductMaterial/<itemid>.uphom is missing or
                    // its hash differs from the server's new_androidmodel_md5. Otherwise it counts
                    // as done at once.
                    if (!ISProductMaterialAssetExists (string.Format ("{0}.uphom", resultItem["itemid"].ToString ().Trim ())) || MD5Control.GetInstance ().GetFileHash (string.Format ("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, resultItem["itemid"].ToString ().Trim ())) != resultItem["new_androidmodel_md5"].ToString ().Trim ()) {
                        print ("sssssssssssssssssss");
                        // Deleting the old bundle first clears the destination, because File.Move
                        // in ChangeFileName fails when the target file already exists.
                        DeleteProductMaterialRes (resultItem["itemid"].ToString ().Trim ());//先清除本地的，再下载
                        print ("cccccccccccccc");
                        StartCoroutine (ProductMaterialLoadAsset (resultItem["new_androidmodel"].ToString ().Trim (), string.Format ("{0}.uphom", resultItem["itemid"].ToString ().Trim ())));
                    } else {
                        _materialProgress++;
                        // Fill is remaining over total. With 4 rows, the first current item gives
                        // (4-1)/4 = 0.75, and the fourth gives 0.
                        _alphaObj.GetComponent<Image> ().fillAmount = (float) (_materialCount - _materialProgress) / _materialCount;
                        // Downloads started in this loop finish only after later yields, so only
                        // the download coroutines can complete the count when any item needs a
                        // download.
                        if (_materialProgress == _materialCount) {
                            _alphaObj.SetActive (false);
                            StartCoroutine (CheckModelUpdate ());
                        }
                    }
                }
            } else {
                StartCoroutine (CheckModelUpdate ());
            }
        } else {
            StartCoroutine (CheckModelUpdate ());
        }
    }

    /// <summary>
    /// Downloads one material bundle into ProductMaterial and counts it toward _materialProgress.
    /// The last one counted starts CheckModelUpdate.
    /// </summary>
    IEnumerator ProductMaterialLoadAsset (string url, string assetName) {
        string _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        /**1、创建 asset bundle   **/
        if (!Directory.Exists (_modelAssetPath)) {
            Directory.CreateDirectory (_modelAssetPath);
        }
        // Writing to a .downloading name keeps an unfinished file from ever being found under the
        // final .uphom name.
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        // Both paths must resolve inside the folder, so an asset name containing ".." segments
        // that leave it is rejected. This return does not advance _materialProgress.
        if (!IsInsideFolder (_modelAssetPath, savePath) || !IsInsideFolder (_modelAssetPath, _modelAssetPath + "//" + assetName)) {
            print ("资源名称无效: " + assetName);
            yield break;
        }
        using (UnityWebRequest www = new UnityWebRequest (url)) {
            // The handler writes the response to savePath through a 64 KB buffer (1024 * 64 =
            // 65536 bytes) instead of holding it in memory.
            www.downloadHandler = new ToFileDownloadHandler (new byte[1024 * 64], savePath);
            yield return www.Send ();
            // A failed download is not renamed into place. It still counts as done, so the room
            // is reloaded without it.
            //修改文件名
            if (www.isNetworkError || www.isHttpError || ChangeFileName (savePath, _modelAssetPath + "//" + assetName)) {
                print ("下载并修改名称成功");
                _materialProgress++;
                _alphaObj.SetActive (true);
                _alphaObj.GetComponent<Image> ().fillAmount = (float) (_materialCount - _materialProgress) / _materialCount;
                if (_materialProgress == _materialCount) {
                    _alphaObj.SetActive (false);
                    StartCoroutine (CheckModelUpdate ());
                }
            } else {
                print ("修改名称失败");
            }
        }
    }

    /// <summary>
    /// Reports whether a material bundle file exists in ProductMaterial, and creates that folder if
    /// it is missing.
    /// </summary>
    bool ISProductMaterialAssetExists (string item) {
        string path = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }
        print (path + "//" + item);
        FileInfo fileInfo = new FileInfo (path + "//" + item);
        if (!fileInfo.Exists) {//如果不存在此文件 
            Debug.Log (item + "模型Asset未下载");
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Removes ProductMaterial/&lt;id&gt;.uphom if it exists. A path outside the folder or a failed
    /// delete is silently skipped.
    /// </summary>
    void DeleteProductMaterialRes (string id) {
        string url = string.Format ("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, id);
        if (!IsInsideFolder (Application.persistentDataPath + "/ProductMaterial/", url)) {
            return;
        }
        try {
            if (System.IO.File.Exists (url)) {
                System.IO.File.Delete (url);
            }
        } catch (System.Exception) {
        }
    }

    /********************************************模型包检测更新 ***********************************************************/
    IEnumerator CheckModelUpdate () {
        // 如果已下里地的方案材质模型不是最新的，则重新加载本地的材质模型
        productModelList.Clear ();
        _modelCount = 0;
        _modelProgress = 0;
        // Resets the static XML path to this scheme, as in CheckMaterialUpdate, before reading
        // model ids.
        XMLControl.xmlUrl = String.Format ("{0}/{1}", Application.persistentDataPath, String.Format ("MyEffect/{0}/{1}.xml", PlayerPrefs.GetString ("UserId"), gameObject.GetComponent<EffectGrid> ().ID));
        // The ids come from every RPC node plus only the first outDoorModel and the first Skybox
        // node. Duplicates and empty ids are dropped.
        foreach (XmlNode item in XMLControl.GetInstance ().GetAllNodes ("RPC", "id")) {
            string rpcId = item["id"].InnerText.ToString ().Trim ();
            if (!productModelList.Contains (rpcId) && !String.IsNullOrEmpty (rpcId)) {
                print ("333333333333333");
                print (item.ParentNode.ParentNode.Name);
                productModelList.Add (rpcId);
            }
        }
        XmlNodeList outDoorModel = XMLControl.GetInstance ().GetAllNodes ("outDoorModel", "id");
        if (outDoorModel.Count > 0) {
            string outDoorModelId = outDoorModel[0]["id"].InnerText.ToString ().Trim ();
            if (!productModelList.Contains (outDoorModelId) && !String.IsNullOrEmpty (outDoorModelId)) {
                productModelList.Add (outDoorModelId);
            }
        }
        XmlNodeList Skybox = XMLControl.GetInstance ().GetAllNodes ("Skybox", "id");
        if (Skybox.Count > 0) {
            string SkyboxId = Skybox[0]["id"].InnerText.ToString ().Trim ();
            if (!productModelList.Contains (SkyboxId) && !String.IsNullOrEmpty (SkyboxId)) {
                productModelList.Add (SkyboxId);
            }
        }
        string sellectedItemIds = "";
        for (int i = 0; i < productModelList.Count; i++) {
            print (productModelList[i]);
            if (i != (productModelList.Count - 1)) {
                sellectedItemIds += productModelList[i] + ",";
            } else {
                sellectedItemIds += productModelList[i];
            }
        }
        print (sellectedItemIds);
        /*************** 获取方案模型资源ID ***************/
        if (productModelList.Count > 0) {
            List<object> modeles = new List<object> ();

            // Same request shape as the material stage, sent to the house info service. The rows
            // describe bundles kept under the Model folder.
            string url = String.Format ("{0}/app/house/list_house_info.php", UserActivation.GetInstance ().ServiceRootURL);
            print (url);
            WWWForm form = new WWWForm ();
            form.AddField ("itemid", sellectedItemIds);
            UnityWebRequest www_model = UnityWebRequest.Post (url, form);
            yield return www_model.Send ();
            if (www_model.error != null) {
                Debug.Log (www_model.error);
            } else {
                string resultData = Encoding.UTF8.GetString (www_model.downloadHandler.data, 0, www_model.downloadHandler.data.Length);
                print (resultData);
                Dictionary<string, object> _resultDic = Json.Deserialize (resultData) as Dictionary<string, object>; //取返回状态
                string status = _resultDic["body"].ToString ().Trim ();
                if (status == "0") {
                    Debug.Log ("获取场景DIY模型更新失败");
                    Debug.Log (_resultDic["msg"].ToString ().Trim ());
                } else if (status == "1") {
                    Debug.Log ("获取场景DIY模型更新成功");
                    modeles = _resultDic["rows"] as List<object>;
                    _modelCount += modeles.Count;
                }
            }
            // As with materials, a failed request or a "0" body leaves this list empty, and the
            // room is reloaded from the local files at once.
            if (modeles.Count != 0) {
                foreach (object rd in modeles) {
                    Dictionary<string, object> resultItem = rd as Dictionary<string, object>;
                    print (resultItem["itemid"].ToString ().Trim ());
                    print (_modelProgress + "......." + _modelCount);
                    //如果本地有同id但不同md5的文件下载之前要把之前的删掉，
                    // 如果本地没有id的，直接下载
                    if (!ISModelAssetExists (Application.persistentDataPath + "/Model/", string.Format ("{0}.uphom", resultItem["itemid"].ToString ().Trim ())) || MD5Control.GetInstance ().GetFileHash (string.Format ("{0}/Model/{1}.uphom", Application.persistentDataPath, resultItem["itemid"].ToString ().Trim ())) != resultItem["new_androidmodel_md5"].ToString ().Trim ()) {
                        print ("sssssssssssssssssss");
                        DeleteProductModelRes (resultItem["itemid"].ToString ().Trim ());//先清除本地的，再下载
                        print ("cccccccccccccc");
                        StartCoroutine (ProductModelLoadAsset (resultItem["new_androidmodel"].ToString ().Trim (), string.Format ("{0}.uphom", resultItem["itemid"].ToString ().Trim ())));
                    } else {
                        _modelProgress++;
                        _alphaObj.GetComponent<Image> ().fillAmount = (float) (_modelCount - _modelProgress) / _modelCount;
                        if (_modelProgress == _modelCount) {
                            _alphaObj.SetActive (false);
                            // All models were already current, so the room reloads at once from
                            // local files.
                            StartCoroutine (_materialControlObj.GetComponent<MaterialControl> ().ReloadModel (gameObject));
                        }
                    }
                }
            } else {
                StartCoroutine (_materialControlObj.GetComponent<MaterialControl> ().ReloadModel (gameObject));
            }
        } else {
            print ("33333333333");
            StartCoroutine (_materialControlObj.GetComponent<MaterialControl> ().ReloadModel (gameObject));
        }
    }
    /// <summary>
    /// Model bundle download. It mirrors ProductMaterialLoadAsset but saves into Model and, when
    /// the count completes, starts ReloadModel instead of another check.
    /// </summary>
    IEnumerator ProductModelLoadAsset (string url, string assetName) {
        string _modelAssetPath = Application.persistentDataPath + "/Model/";
        /**1、创建 asset bundle   **/
        if (!Directory.Exists (_modelAssetPath)) {
            Directory.CreateDirectory (_modelAssetPath);
        }
        string savePath = _modelAssetPath + "//" + assetName + ".downloading";
        if (!IsInsideFolder (_modelAssetPath, savePath) || !IsInsideFolder (_modelAssetPath, _modelAssetPath + "//" + assetName)) {
            print ("资源名称无效: " + assetName);
            yield break;
        }
        using (UnityWebRequest www = new UnityWebRequest (url)) {
            www.downloadHandler = new ToFileDownloadHandler (new byte[1024 * 64], savePath);
            yield return www.Send ();
            // A failed download is not renamed into place. It still counts as done, so the room
            // is reloaded without it.
            //修改文件名
            if (www.isNetworkError || www.isHttpError || ChangeFileName (savePath, _modelAssetPath + "//" + assetName)) {
                print ("下载并修改名称成功");
                _modelProgress++;
                _alphaObj.SetActive (true);
                _alphaObj.GetComponent<Image> ().fillAmount = (float) (_modelCount - _modelProgress) / _modelCount;
                if (_modelProgress == _modelCount) {
                    print ("33333333333");
                    _alphaObj.SetActive (false);
                    StartCoroutine (_materialControlObj.GetComponent<MaterialControl> ().ReloadModel (gameObject));
                }
            } else {
                print ("修改名称失败");
            }
        }
    }
    /// <summary>
    /// Removes Model/&lt;id&gt;.uphom if it exists, with the same folder guard and silent failure
    /// as DeleteProductMaterialRes.
    /// </summary>
    void DeleteProductModelRes (string id) {
        string url = string.Format ("{0}/Model/{1}.uphom", Application.persistentDataPath, id);
        if (!IsInsideFolder (Application.persistentDataPath + "/Model/", url)) {
            return;
        }
        try {
            if (System.IO.File.Exists (url)) {
                System.IO.File.Delete (url);
            }
        } catch (System.Exception) {
        }
    }
    /// <summary>
    /// Takes the folder as a parameter, unlike the other existence checks, and creates that folder
    /// if it is missing.
    /// </summary>
    bool ISModelAssetExists (string modelAssetPath, string fileName) {
        if (!Directory.Exists (modelAssetPath)) {
            Directory.CreateDirectory (modelAssetPath);
        }
        print (modelAssetPath + "//" + fileName);
        FileInfo fileInfo = new FileInfo (modelAssetPath + "//" + fileName);
        if (!fileInfo.Exists) {//如果不存在此文件 
            Debug.Log (fileName + "模型Asset未下载");
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Resolves both paths to full form and checks the prefix, so ".." segments are judged by where
    /// they really lead. An exception from an invalid path returns false.
    /// </summary>
    private static bool IsInsideFolder (string folder, string path) {
        try {
            // The trailing separator stops a sibling folder from passing. For example, with root
            // ".../Model/", the path ".../ModelX/a" does not match.
            string root = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath (path).StartsWith (root, StringComparison.Ordinal);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the source file exists and the move succeeds. A missing source or any
    /// exception from the move, such as an existing destination, returns false.
    /// </summary>
    bool ChangeFileName (string strRelativePath, string desRelativePath) {
        try {
            if (System.IO.File.Exists (strRelativePath)) {
                System.IO.File.Move (strRelativePath, desRelativePath);
                return true;
            } else
                return false;
        } catch {
            return false;
        }
    }
}
