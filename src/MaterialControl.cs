/*
 * Runs the material-editing screen for one house model. Start loads an optional outdoor bundle and
 * the house scene bundle from persistentDataPath/Model, finds the scene root carrying
 * FurnitureResourceInfo, stores it in GameMain as Model, groups its mesh renderers by name into
 * _meshRenderes, and fills three category toggle lists from those group names. Picking a group
 * puts _outlineMaterial in slot 2 of one renderer and opens the system, PingFa or user-material
 * panel. Those panels' lists come from the service root URL and are cached as JSON in PlayerPrefs,
 * so the same panels can be rebuilt from cache when GameMain.CheckInternet is false. Saved effects
 * are replayed from an XML file read through XMLControl, and every bundle opened here is first
 * looked up in GameMain's LoadedAssetbundle, keyed by the file's MD5 hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using HedgehogTeam.EasyTouch;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MaterialControl : MonoBehaviour
{
    /// <summary>
    /// Parameterless callback type; SwitchOrientationEvent is declared with it.
    /// </summary>
    public delegate void EventHandler();

    /// <summary>
    /// Static event, so handlers attach to the class as a whole rather than to one MaterialControl
    /// instance.
    /// </summary>
    public static event EventHandler SwitchOrientationEvent;

    /// <summary>
    /// Optional stage parent. When it is assigned, Start skips the outdoor bundle and loads the
    /// house scene directly, and OutDoorModelInit and Download parent their new instances under it,
    /// inactive and scaled to 0.01.
    /// </summary>
    public GameObject _groundPlaneStageObj;

    /// <summary>
    /// Maps each renderer group name to the renderers sharing it, in _furnitureMeshRenderer order.
    /// For example, renderers named A, B, A give A:[r0, r2] and B:[r1]. LoadModelScene and Download
    /// add to it without clearing; ReloadModel clears it first. The key order also fixes the order
    /// of all three category lists.
    /// </summary>
    public Dictionary<string, List<MeshRenderer>> _meshRenderes = new Dictionary<string, List<MeshRenderer>>();


    /// <summary>
    /// Name of the chosen renderer group. An empty string means nothing has been chosen yet, and
    /// the panel buttons then fall back to the group of renderer 0.
    /// </summary>
    private string _meshMaterialKey = "";
    /// <summary>
    /// Renderer that currently shows the outline. While it is set, its slot 2 holds the outline
    /// instance. TouchBackHideUI and the category handlers put _normalMaterial back before clearing
    /// or replacing it.
    /// </summary>
    public GameObject _sellectMeshRenderObj;
    public Vector3 _startPos = Vector3.zero;

    /// <summary>
    /// Put back into slot 2 when a renderer stops being the highlighted one.
    /// </summary>
    public Material _normalMaterial;

    /// <summary>
    /// Put into slot 2 to mark the selection. Selection is detected by comparing slot 2's name with
    /// "outline (Instance)". Reading renderer.materials returns instances whose names carry "
    /// (Instance)", so the check only recognises this material if its asset is named outline.
    /// </summary>
    public Material _outlineMaterial;
    /// <summary>
    /// InitCamera is called on it once the house model and category lists are ready.
    /// </summary>
    public TouchControl _touchControlObj;
    /// <summary>
    /// Its intensity follows the light slider.
    /// </summary>
    public Light _lightObj;

    //材质
    public GameObject _meshesCategoryObj;

    /// <summary>
    /// Category list whose toggles route to BtnSellectMeshesCategoryMyMaterialOnClicked. It is
    /// built from the same keys as the other two category lists.
    /// </summary>
    public GameObject _meshesCategoryMyMaterialObj;

    /// <summary>
    /// Sprite shown on the first tile of the user-material grid, the tile that opens the add panel.
    /// </summary>
    public Sprite _btnAddMyMaterialTex;
    /// <summary>
    /// Category list whose toggles route to BtnSellectMeshesCategoryPingFaOnClicked.
    /// </summary>
    public GameObject _meshesCategoryPingFaObj;

    /// <summary>
    /// Grid of system material categories that InitMaterialCategory fills.
    /// </summary>
    public GameObject _materialCategoryObj;

    /// <summary>
    /// Series list for the system materials. Its first child is kept and later children are
    /// destroyed whenever a category changes.
    /// </summary>
    public GameObject _materialSeriesObj;

    public float _distance;

    /// <summary>
    /// Unfiltered system material rows for the current category, from the server or from cache. The
    /// series filter always reads from this list, so choosing a series never narrows an
    /// already-narrowed list.
    /// </summary>
    private List<object> _scrollViewControlData;
    private Vector3 _furnitureSpecilicationsGridParentStartLocalPos;
    private Vector2 _furnitureSpecilicationsGridParentClippingOffset;
    public int _scrollViewControlPerNum;
    public int _scrollViewControlCurrentItem;
    /// <summary>
    /// Rows the system material grid callbacks index into. ProductMaterialesLoad replaces it with
    /// only the rows that have a non-empty new_androidmodel.
    /// </summary>
    public List<object> _productData;
    /// <summary>
    /// PingFa panel root. The two children below are shown one at a time, depending on whether the
    /// selected renderer has fewer than four materials.
    /// </summary>
    public GameObject _pingFaMaterialPanelObj;
    public GameObject _pingFaMaterialPanelObj_panel;
    public GameObject _pingFaMaterialPanelObj_panel1;
    public GameObject _systemMaterialPanelObj;
    /// <summary>
    /// Grid of system materials. It is hidden outright when the filtered list is empty.
    /// </summary>
    public GameObject _systemMaterialPanelGridObj;
    public Text _lblTitleObj;
    /// <summary>
    /// Overlay shown while a saved effect is replayed. ReloadModel hides it at the end, and a close
    /// button can hide it as well.
    /// </summary>
    public GameObject _reloadModelLoadingObj;


    //我的效果
    public GameObject _myEffectPanelObj;
    /// <summary>
    /// Grid of saved effects that MyEffectLoad fills.
    /// </summary>
    public GameObject _myEffectPanelGridObj;

    /// <summary>
    /// Confirmation tip for deleting an effect. Its confirm button gets a listener per delete
    /// request, and both cancel and confirm clear the listeners.
    /// </summary>
    public GameObject _deleteMyEffectTipsObj;
    public Button _btnDeleteMyEffectComfirmObj;
    //我的素材
    public GameObject _myMaterialPanelObj;
    /// <summary>
    /// Grid of user materials. Index 0 is the add tile and the rows follow it.
    /// </summary>
    public GameObject _myMaterialPanelGridObj;
    public GameObject _deleteMyMaterialTipsObj;
    public Button _btnDeleteMyMaterialComfirmObj;
    /// <summary>
    /// Set on the first open of the user-material panel, so later opens reuse the built grid
    /// without fetching again.
    /// </summary>
    public bool _myMaterialInit;
    /// <summary>
    /// Series list for user materials, built by InitMyMaterialSeries.
    /// </summary>
    public GameObject _myMaterialSeriesObj;
    /// <summary>
    /// User-material rows in the order received. MyMaterialLoad reverses only a copy, so the series
    /// filter works on this original order.
    /// </summary>
    public List<object> _scrollViewControlDataMyMaterial;

    //品柜详情
    public GameObject _UIProductDetailObj;
    /// <summary>
    /// Panel that BtnAddMyMaterialOnClicked shows and BtnCancelAddMyMaterialOnClicked hides.
    /// </summary>
    public GameObject _addMyMaterialPanelObj;
    public GameObject _outdoorPanelObj;
    public GameObject _vrPanelObj;

    //退出
    public GameObject _quitTipsObj;
    /// <summary>
    /// Instantiated outdoor model. Because the field is static, it is shared by every
    /// MaterialControl instance. ChangeOutdoor and OutDoorModelInit destroy the previous one before
    /// instantiating the next.
    /// </summary>
    public static GameObject _aroundModelObj;

    /// <summary>
    /// Loading overlay, hidden once LoadModelScene or Download has set up the model and its lists.
    /// </summary>
    public GameObject _loadingObj;

    /// <summary>
    /// Elements that slide off screen. Each entry needs a TweenPosition: Awake adjusts its target
    /// by the safe-area inset, and the whole-screen toggle plays it forward or in reverse.
    /// </summary>
    public List<GameObject> _wholeScreenHideUI;

    /// <summary>
    /// Start marks these objects DontDestroyOnLoad, and OnDestroy destroys them.
    /// </summary>
    public List<GameObject> _dontDestroyObj;

    /// <summary>
    /// Holds the running request only while loadasset is waiting on it; it is set back to null as
    /// soon as the send finishes.
    /// </summary>
    private UnityWebRequest wwwDownloadAsset;

    /// <summary>
    /// Static handle on the house scene bundle, set by LoadModelScene from the cache or from the
    /// fresh load.
    /// </summary>
    public static AssetBundle bundle;

    /// <summary>
    /// Position within _meshRenderes[_meshMaterialKey]. Tapping the same category again advances it
    /// and wraps; for a group of three it goes 0, 1, 2, 0.
    /// </summary>
    private int _meshMaterialIndex = 0;
    /// <summary>
    /// Lets BtnSellectMaterial skip a new category fetch when the renderer being selected has the
    /// same MaterialId as the current SellectedChangeMesh. Clearing it forces the next fetch.
    /// </summary>
    private bool _systemMaterialInit;

    private void Awake()
    {
        // Empties the undo stack that BtnCancelStep pops, so no steps from an earlier visit to
        // this screen can be undone here.
        GameMain.stackMaterials.Clear();
        // Safe-area insets, applied below to the tween targets.
        var topOffsetY = SafeAreaScreen.GetTopOffsetY();
        var bottomOffsetY = SafeAreaScreen.GetBottomOffsetY();
        foreach (var o in _wholeScreenHideUI)
        {
            // Objects without a RectTransform keep offset 0, so their target stays unchanged.
            var offset = 0;
            //改判断是RectTransform组件还是Transform组件
            if (o.GetComponent<RectTransform>())
            {
                // The sign of the target decides which edge the element moves toward. For example,
                // to.y 120 with a top inset of 44 becomes 164, and to.y -80 with a bottom inset of
                // 34 becomes -114.
                if (o.GetComponent<TweenPosition>().to.y > 0)
                {
                    offset = topOffsetY;
                }
                else
                {
                    offset = -bottomOffsetY;
                }
            }

            // Runs for every entry, including those with offset 0, so every entry must carry a
            // TweenPosition.
            o.GetComponent<TweenPosition>().to.y += offset;
        }
    }

    /// <summary>
    /// Pairs with RemoveTouchEvent in OnDisable and OnDestroy, so each enable adds one subscription
    /// and each disable removes it. Any touch release then runs TouchBackHideUI.
    /// </summary>
    void OnEnable()
    {
        //监听是否单击了屏幕
        EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
    }

    //我的效果相关方法
    //==========================================================================================================
    public void BtnMyEffectOnClicked()
    {
        // Shows only the effect panel. Unlike the user-material panel, it rebuilds the effect list
        // on every click because there is no init flag.
        _pingFaMaterialPanelObj.SetActive(false);
        _systemMaterialPanelObj.SetActive(false);
        _myMaterialPanelObj.SetActive(false);
        _myEffectPanelObj.SetActive(true);
        _outdoorPanelObj.SetActive(false);
        _vrPanelObj.SetActive(false);
        InitMyEffect();
    }

    private void InitMyEffect()
    {
        // Online, the list comes from the server. Offline, it comes from the cache that
        // GetMyEffectList writes. When the cache is empty, the grid is left as it was.
        if (GameMain.CheckInternet())
        {
            StartCoroutine(GetMyEffectList());
        }
        else
        {
            // Cache key is MyEffect_{UserId}_{OpenProjectId}, the same key GetMyEffectList writes,
            // so each user and project has its own list.
            var json = PlayerPrefs.GetString(string.Format("MyEffect_{0}_{1}",
                PlayerPrefs.GetString("UserId"), GameMain.GetInstance().OpenProjectId));
            if (!string.IsNullOrEmpty(json))
            {
                print(json);
                var listData = Json.Deserialize(json) as List<object>;
                // Both the online and offline paths reverse the rows, so the grid shows them in
                // the reverse of stored order.
                listData.Reverse();
                MyEffectLoad(listData);
            }
        }
    }

    private IEnumerator GetMyEffectList()
    {
        // Asks for page 1 with 1000 rows, so at most the first 1000 effects can be listed.
        var url = string.Format("{0}/app/house/list_house_effect.php?userid={1}&houseid={2}&page={3}&rows={4}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), GameMain.GetInstance().OpenProjectId,1,1000);
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        // A network error is only logged, and the grid keeps its previous content.
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            // A body of "0" logs the server message. "1" caches and shows the rows. Any other
            // value is ignored.
            if (body == "0")
            {
                Debug.Log("获取效果列表失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取效果列表成功");
                PlayerPrefs.SetString(string.Format("MyEffect_{0}_{1}",
                    PlayerPrefs.GetString("UserId"), GameMain.GetInstance().OpenProjectId), Json.Serialize(dataDictionary["rows"]));
                // The serialize and deserialize round trip yields a fresh list, so the Reverse
                // below does not reorder dataDictionary's rows.
                var listData = Json.Deserialize(Json.Serialize(dataDictionary["rows"])) as List<object>;
                print(dataDictionary["rows"]);
                listData.Reverse();
                MyEffectLoad(listData);
            }
        }
    }

    private void MyEffectLoad(List<object> effectList)
    {
        // InitData runs before InitList each time. InitList is given the row count and a callback
        // that binds the item at each index to effectList[index].
        var effectGrid = _myEffectPanelGridObj.GetComponent<UIHorizontal>();
        effectGrid.InitData();
        effectGrid.InitList(effectList.Count, (item, index) =>
        {
            // Earlier delete listeners are removed first, so a rebound item does not also fire for
            // a row it showed before.
            item.GetComponent<EffectGrid>()._btnDeleteObj.GetComponent<Button>().onClick
                .RemoveAllListeners();
            var dic = effectList[index] as Dictionary<string, object>;
            item.name = index.ToString();
            //序列的ID
            item.GetComponent<EffectGrid>().ID = dic["itemid"].ToString()
                .Trim();
            item.GetComponent<EffectGrid>()._titleObj.text = dic["title"].ToString()
                .Trim();
            item.GetComponent<EffectGrid>()._imgUrl = dic["imgurl"]
                .ToString().Trim();
            item.GetComponent<EffectGrid>()._imgMD5 =
                dic["imgurl_md5"].ToString().Trim();
            item.GetComponent<EffectGrid>()._fileurl = dic["fileurl"]
                .ToString().Trim();
            item.GetComponent<EffectGrid>()._fileurlMD5 =
                dic["fileurl_md5"].ToString().Trim();
            // Gives the grid item a reference back to this object.
            item.GetComponent<EffectGrid>()._materialControlObj = gameObject;
            item.GetComponent<EffectGrid>()._btnDeleteObj.GetComponent<Button>().onClick
                .AddListener(() => { BtnDeleteMyEffectOnClicked(item.gameObject); });
            // An exception from image setup is swallowed, so it does not escape into the grid's
            // InitList call.
            try
            {
                item.GetComponent<EffectGrid>().InitImg();
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Adds a listener that captures this item and then shows the tip. Cancel or confirm clears the
    /// listeners, so the next request starts with an empty button.
    /// </summary>
    public void BtnDeleteMyEffectOnClicked(GameObject o)
    {
        _btnDeleteMyEffectComfirmObj.onClick.AddListener(() => { BtnDeleteMyEffectComfirmOnClicked(o); });
        _deleteMyEffectTipsObj.SetActive(true);
    }

    /// <summary>
    /// Clears the pending delete listener and hides the tip without deleting anything.
    /// </summary>
    public void BtnCancelDeleteMyEffectOnClicked()
    {
        _btnDeleteMyEffectComfirmObj.onClick.RemoveAllListeners();
        _deleteMyEffectTipsObj.SetActive(false);
    }

    public void BtnDeleteMyEffectComfirmOnClicked(GameObject o)
    {
        // Offline, nothing is deleted and the item shows its no-internet marker instead.
        if (GameMain.CheckInternet())
        {
            StartCoroutine(DeleteMyEffect(o));
        }
        else
        {
            o.GetComponent<EffectGrid>()._unInternetObj.SetActive(true);
        }

        // Runs on both branches, so the confirm button is empty again before another item can be
        // queued.
        _btnDeleteMyEffectComfirmObj.onClick.RemoveAllListeners();
        _deleteMyEffectTipsObj.SetActive(false);
    }

    private IEnumerator DeleteMyEffect(GameObject o)
    {
        // Deletes by item ID through a GET request that carries the user ID.
        var url = string.Format("{0}/app/house/del_house_effect.php?userid={1}&itemid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), o.GetComponent<EffectGrid>().ID);
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("删除效果失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("删除效果成功");
                GameMain.GetInstance().EffectId = "";
                BtnMyEffectOnClicked();
            }
        }
    }

    /// <summary>
    /// Replays one saved effect onto a freshly loaded house. The order is: unload "Scene", load it
    /// additively again, pick the model root, regroup renderers, rebuild the three category lists,
    /// then apply the XML file for this effect to the outdoor model, each renderer, the placed RPC
    /// objects and the skybox. The loads started from the XML run as separate coroutines.
    /// </summary>
    public IEnumerator ReloadModel(GameObject effectMaterial)
    {
        var modelFileName = string.Format("{0}.uphom", GameMain.GetInstance().OpenProjectId);
        print(modelFileName);

        // Waits until the old copy is gone, so GetSceneByName below can only find the newly loaded
        // one.
        yield return SceneManager.UnloadSceneAsync("Scene");
        //这里是模型资源
        var fileUrl = Application.persistentDataPath + "/Model/" + modelFileName;
        print(GameMain.GetInstance().LoadedAssetbundle.Count);
        foreach (var keyValuePair in GameMain.GetInstance().LoadedAssetbundle)
        {
            print(keyValuePair.Key);
        }

        // The house bundle must already be in LoadedAssetbundle under its file hash, as
        // LoadModelScene leaves it; the dictionary indexer throws otherwise. The loop only logs
        // the scene paths.
        foreach (var scenePath in GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)].GetAllScenePaths())
        {
            Debug.Log(scenePath);
        }

        print("dddddddddddd");
        // Additive mode keeps the scene holding this UI loaded.
        yield return SceneManager.LoadSceneAsync("Scene", LoadSceneMode.Additive);
        print("file://" + Application.persistentDataPath + "/Model/" +
              modelFileName);

        print("aaaaaaaaaaaaa");
        var modeles = SceneManager.GetSceneByName("Scene").GetRootGameObjects();
        // Yielding a value that is not a yield instruction only waits one frame.
        yield return modeles;

        // The first root with FurnitureResourceInfo wins. If none has it, Model keeps its previous
        // value.
        foreach (var o in modeles)
        {
            print(o.name);
            if (o.GetComponent<FurnitureResourceInfo>())
            {
                print("444444");
                print(o.name);
                GameMain.GetInstance().Model = o;
                break;
            }

            print("33333333");
        }

        print("5555555555");
        print(GameMain.GetInstance().Model);
        GameMain.GetInstance().Model.transform.name =
            GameMain.GetInstance().OpenProjectId;
        GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>().ID =
            GameMain.GetInstance().OpenProjectId;
        print("6666666666");
        // Cleared here because the renderers in the old lists were destroyed with the unloaded
        // scene.
        _meshRenderes.Clear();

        print("77777777777777");
        foreach (var meshRenderer in GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                     ._furnitureMeshRenderer)
        {
            print(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name);
            // Groups by name as in LoadModelScene: a new name gets a list, and an existing name
            // gets the renderer appended.
            if (!_meshRenderes.ContainsKey(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>()
                    .name))
            {
                _meshRenderes.Add(
                    meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name,
                    new List<MeshRenderer>());
                _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                    .Add(meshRenderer);
            }
            else
            {
                _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                    .Add(meshRenderer);
            }

            //为物体添加碰撞盒子
            meshRenderer.gameObject.AddComponent<MeshCollider>();
            //为物体添加renderer层级
            meshRenderer.gameObject.layer = LayerMask.NameToLayer("MeshRender");
        }

        print("888888888888888888");
        var meshesCategoryControl = _meshesCategoryObj.GetComponent<UIHorizontal>();
        // Keys are copied into a list so the index-based callbacks below read them in a fixed
        // order.
        var meshRenderesKeys = new List<string>();
        foreach (var key in _meshRenderes.Keys)
        {
            meshRenderesKeys.Add(key);
        }

        meshesCategoryControl.InitData();

        // All three lists use the same keys. Only the handler differs: system materials, PingFa,
        // or user materials.
        meshesCategoryControl.InitList(meshRenderesKeys.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
            var materialType = meshRenderesKeys[index];
            item.name = index.ToString();
            item.GetComponent<MeshesCategory>().name = materialType;
            item.GetComponentInChildren<Text>().text = materialType;
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    // The selected toggle's text turns red, and deselected text goes back to the
                    // dark grey used throughout.
                    if (ifselect)
                    {
                        //常规材质
                        BtnSellectMeshesCategoryOnClicked(item.GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });
        var meshesCategoryPingFaControl = _meshesCategoryPingFaObj.GetComponent<UIHorizontal>();
        meshesCategoryPingFaControl.InitData();

        meshesCategoryPingFaControl.InitList(meshRenderesKeys.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
            var materialType = meshRenderesKeys[index];
            item.name = index.ToString();
            item.GetComponent<MeshesCategory>().name = materialType;
            item.GetComponentInChildren<Text>().text = materialType;
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    if (ifselect)
                    {
                        BtnSellectMeshesCategoryPingFaOnClicked(item
                            .GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });
        //我的素材
        var meshesCategoryMyMaterialControl = _meshesCategoryMyMaterialObj.GetComponent<UIHorizontal>();
        meshesCategoryMyMaterialControl.InitData();

        meshesCategoryMyMaterialControl.InitList(meshRenderesKeys.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
            var materialType = meshRenderesKeys[index];
            item.name = index.ToString();
            item.GetComponent<MeshesCategory>().name = materialType;
            item.GetComponentInChildren<Text>().text = materialType;
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    if (ifselect)
                    {
                        BtnSellectMeshesCategoryMyMaterialOnClicked(item
                            .GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });


        // XMLControl.xmlUrl is shared state and must be set before the GetAllNodes calls below. It
        // points to MyEffect/{UserId}/{effect ID}.xml under persistentDataPath.
        XMLControl.xmlUrl = string.Format("{0}/{1}", Application.persistentDataPath,
            string.Format("MyEffect/{0}/{1}.xml", PlayerPrefs.GetString("UserId"),
                effectMaterial.GetComponent<EffectGrid>().ID));
        //通过guid获取模型asset中的室外场景
        var outDoorModelNodes = XMLControl.GetInstance().GetAllNodes("outDoorModel", "id");
        // Only the first outDoorModel node is used. The outdoor model is swapped only when its ID
        // differs from the current one and its bundle is on disk.
        if (outDoorModelNodes.Count > 0)
        {
            var outDoorId = outDoorModelNodes[0]["id"].InnerText.ToString().Trim();
            var outDoorAssetBundleName = string.Format(@"{0}.uphom", outDoorId);
            if (outDoorId != GameMain.GetInstance().OutDoorModelId)
            {
                if (ISModelAssetExists(Application.persistentDataPath + "/Model/", outDoorAssetBundleName))
                {
                    StartCoroutine(ChangeOutdoor(outDoorId));
                }
            }
        }

        // Node i is applied to _furnitureMeshRenderer[i], so a saved effect only lines up with a
        // model whose renderers are in the same order.
        var meshRenderN = XMLControl.GetInstance().GetAllNodes("meshRender", "name");
        for (var i = 0; i < GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer
                 .Count;
             i++)
        {
            // A missing node leaves that renderer's materials as they are.
            if (meshRenderN[i] != null)
            {
                // A saved system material takes precedence over a saved user material. The PingFa
                // choice and the tiling and offset values below are applied independently of
                // either.
                if (!string.IsNullOrEmpty(meshRenderN[i]["sellectedMaterialIndex"].InnerText.ToString()
                        .Trim()))
                {
                    if (meshRenderN[i]["puFaId"] != null)
                    {
                        if (!string.IsNullOrEmpty(
                                meshRenderN[i]["puFaId"].InnerText.ToString().Trim()))
                        {
                            //pufaId 1默认普法 2物理普法 3遮罩普法
                            switch (meshRenderN[i]["puFaId"].InnerText.ToString().Trim())
                            {
                                case "1":
                                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                                        ._furnitureMeshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()
                                        .PuFaId = "1";
                                    break;
                                case "2":
                                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                                        ._furnitureMeshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()
                                        .PuFaId = "2";
                                    break;
                                case "3":
                                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                                        ._furnitureMeshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()
                                        .PuFaId = "3";
                                    break;
                            }
                        }
                    }

                    // The title node is optional, and an empty string is passed when it is
                    // missing.
                    StartCoroutine(FurnitureMaterialInit(
                        meshRenderN[i]["sellectedMaterialIndex"].InnerText.ToString().Trim(),
                        meshRenderN[i]["sellectedMaterialTitle"] != null
                            ? meshRenderN[i]["sellectedMaterialTitle"].InnerText.ToString().Trim()
                            : "",
                        GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].gameObject));
                }
                else if (meshRenderN[i]["sellectedMyMaterialIndex"] != null &&
                         !string.IsNullOrEmpty(
                             meshRenderN[i]["sellectedMyMaterialIndex"].InnerText.ToString().Trim()))
                {
                    // A user material whose png is already on disk is applied straight away;
                    // otherwise the code tries to download it first.
                    if (ISMyMaterialAssetExists(string.Format("{0}/MyMaterialFile/{1}/{2}.png",
                            Application.persistentDataPath, PlayerPrefs.GetString("UserId"),
                            meshRenderN[i]["sellectedMyMaterialIndex"].InnerText.ToString().Trim())))
                    {
                        StartCoroutine(FurnitureMyMaterialInit(
                            meshRenderN[i]["sellectedMyMaterialIndex"].InnerText.ToString().Trim(),
                            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                                .gameObject, null));
                    }
                    else
                    {
                        var id = meshRenderN[i]["sellectedMyMaterialIndex"].InnerText.ToString().Trim();
                        print(id + "未下载");
                        // The download URL is looked up by itemid in the cached user-material list
                        // that GetMyMaterialList writes.
                        var json = PlayerPrefs.GetString(string.Format("MyMaterial_{0}",
                            PlayerPrefs.GetString("UserId")));
                        print("aaa");
                        if (!string.IsNullOrEmpty(json))
                        {
                            var listData = Json.Deserialize(json) as List<object>;
                            print("bbbb");
                            print(json);
                            var url = "";
                            foreach (var o in listData)
                            {
                                var dic = o as Dictionary<string, object>;
                                if (dic["itemid"].ToString().Trim() == id)
                                {
                                    url = dic["fileurl"].ToString().Trim();
                                    break;
                                }
                            }

                            // With no cache or no matching row, the renderer is left unchanged.
                            if (!string.IsNullOrEmpty(url))
                                StartCoroutine(DownLoadMyMaterial(url, id,
                                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                                        ._furnitureMeshRenderer[i].gameObject));
                        }
                    }
                }

                if (meshRenderN[i]["sellectedPingFaIndex"] != null && !string.IsNullOrEmpty(
                        meshRenderN[i]["sellectedPingFaIndex"].InnerText.ToString().Trim()))
                {
                    StartCoroutine(PingFaMaterialInit(
                        meshRenderN[i]["sellectedPingFaIndex"].InnerText.ToString().Trim(),
                        GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                            .gameObject));
                }

                if (meshRenderN[i]["materialTextureTiling"] != null && !string.IsNullOrEmpty(
                        meshRenderN[i]["materialTextureTiling"].InnerText.ToString().Trim()))
                {
                    // The tiling is stored on the FurnitureResourceInfoMeshRender component and
                    // also applied to slot 0's main texture. The x and y child nodes must both
                    // exist.
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<FurnitureResourceInfoMeshRender>()
                        ._mainTextureTiling = new Vector2(
                        float.Parse(meshRenderN[i]["materialTextureTiling"]["x"].InnerText
                            .ToString()),
                        float.Parse(meshRenderN[i]["materialTextureTiling"]["y"].InnerText
                            .ToString()));
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<MeshRenderer>()
                        .materials[0]
                        .SetTextureScale("_MainTex",
                            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                                .GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling);
                }

                if (meshRenderN[i]["materialTextureOffset"] != null && !string.IsNullOrEmpty(
                        meshRenderN[i]["materialTextureOffset"].InnerText.ToString().Trim()))
                {
                    // Same as the tiling above, but for the main texture offset of slot 0.
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<FurnitureResourceInfoMeshRender>()
                        ._mainTextureOffset = new Vector2(
                        float.Parse(meshRenderN[i]["materialTextureOffset"]["x"].InnerText
                            .ToString()),
                        float.Parse(meshRenderN[i]["materialTextureOffset"]["y"].InnerText
                            .ToString()));
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<MeshRenderer>()
                        .materials[0]
                        .SetTextureOffset("_MainTex",
                            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                                .GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureOffset);
                    print(GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                        .GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureOffset);
                    print(GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<MeshRenderer>()
                        .materials[0]
                        .GetTextureOffset("_MainTex"));
                }

                // PingFa tiling and offset go to slot 1, so the renderer must have at least two
                // materials.
                if (meshRenderN[i]["pingFaTextureTiling"] != null && !string.IsNullOrEmpty(
                        meshRenderN[i]["pingFaTextureTiling"].InnerText.ToString().Trim()))
                {
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<FurnitureResourceInfoMeshRender>()
                        ._pingFaMainTextureTiling = new Vector2(
                        float.Parse(meshRenderN[i]["pingFaTextureTiling"]["x"].InnerText
                            .ToString()),
                        float.Parse(meshRenderN[i]["pingFaTextureTiling"]["y"].InnerText
                            .ToString()));
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<MeshRenderer>()
                        .materials[1]
                        .SetTextureScale("_MainTex",
                            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                                .GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureTiling);
                }

                if (meshRenderN[i]["pingFaTextureOffset"] != null && !string.IsNullOrEmpty(
                        meshRenderN[i]["pingFaTextureOffset"].InnerText.ToString().Trim()))
                {
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<FurnitureResourceInfoMeshRender>()
                        ._pingFaMainTextureOffset = new Vector2(
                        float.Parse(meshRenderN[i]["pingFaTextureOffset"]["x"].InnerText
                            .ToString()),
                        float.Parse(meshRenderN[i]["pingFaTextureOffset"]["y"].InnerText
                            .ToString()));
                    GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i].GetComponent<MeshRenderer>()
                        .materials[1]
                        .SetTextureOffset("_MainTex",
                            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[i]
                                .GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureOffset);
                }
            }
        }

        // Each RPC node needs an id plus pos, rotation and scale, each with x, y and z children.
        // An object is placed only if its bundle is on disk.
        var rpcNodes = XMLControl.GetInstance().GetAllNodes("RPC", "id");
        foreach (XmlNode rpcNode in rpcNodes)
        {
            var rpcId = rpcNode["id"].InnerText.ToString().Trim();
            var pos = new Vector3((float.Parse(rpcNode["pos"]["x"].InnerText.ToString())),(float.Parse(rpcNode["pos"]["y"].InnerText.ToString())),(float.Parse(rpcNode["pos"]["z"].InnerText.ToString())));
            var rotation = new Vector3((float.Parse(rpcNode["rotation"]["x"].InnerText.ToString())),(float.Parse(rpcNode["rotation"]["y"].InnerText.ToString())),(float.Parse(rpcNode["rotation"]["z"].InnerText.ToString())));
            var scale = new Vector3((float.Parse(rpcNode["scale"]["x"].InnerText.ToString())),(float.Parse(rpcNode["scale"]["y"].InnerText.ToString())),(float.Parse(rpcNode["scale"]["z"].InnerText.ToString())));
            if (ISModelAssetExists(Application.persistentDataPath + "/Model/", string.Format(@"{0}.uphom", rpcId)))
            {
                StartCoroutine(RPCInit(rpcId, pos,rotation,scale));
            }
        }

        // Only the first Skybox node is used, and only if its bundle is on disk.
        var skyboxNodes = XMLControl.GetInstance().GetAllNodes("Skybox", "id");
        if (skyboxNodes.Count > 0)
        {
            var skyboxId = skyboxNodes[0]["id"].InnerText
                .ToString().Trim();
            var skyboxAssetBundleName = string.Format("{0}.uphom",
                skyboxId);
            if (ISModelAssetExists(
                    Application.persistentDataPath + "/Model/",
                    skyboxAssetBundleName))
            {
                StartCoroutine(
                    ChangeSkybox(skyboxId));
            }
        }

        // StartCoroutine returns at the first yield of each loader, so the effect ID is stored and
        // the overlay is hidden before the outdoor, material, RPC and skybox loads have finished.
        GameMain.GetInstance().EffectId = effectMaterial.GetComponent<EffectGrid>().ID;
        _reloadModelLoadingObj.SetActive(false);
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Loads the material named Skybox from Model/{ID}.uphom and sets it on the main camera's
    /// Skybox. It also records OutdoorSkyboxId.
    /// </summary>
    public IEnumerator ChangeSkybox(string ID)
    {
        //这里是模型资源
        var fileUrl = Application.persistentDataPath + "/Model/" +
                      ID + @".uphom";
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        // A file that fails to load is deleted, so ISModelAssetExists reports it as missing next
        // time. The coroutine then ends without touching the skybox.
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
            yield break;
        }
        else
        {
            AssetBundle assetBundle;
            // The cache key is a hash of the file's contents. A bundle already in the cache is
            // reused, because Unity refuses to load the same bundle a second time; the fresh WWW
            // bundle is only read on a cache miss.
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            var request = assetBundle.LoadAssetAsync("Skybox",
                typeof(Material));
            yield return request;

            Camera.main.GetComponent<Skybox>().material = request.asset as Material;
            GameMain.GetInstance().OutdoorSkyboxId = ID;
            asset.Dispose();
        }

        // Runs after both branches except the early break.
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Instantiates the Model prefab from Model/{ID}.uphom at the saved world position, rotation
    /// and scale. It tags the instance with an RPC component and adds it to GameMain's RPCList.
    /// </summary>
    public IEnumerator RPCInit(string ID,Vector3 pos,Vector3 rotation,Vector3 scale)
    {
        //这里是模型资源
        var fileUrl = Application.persistentDataPath + "/Model/" +
                      ID + @".uphom";
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
            yield break;
        }
        else
        {
            AssetBundle assetBundle;
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            var request = assetBundle.LoadAssetAsync("Model",
                typeof(GameObject));
            yield return request;
            GameObject newModel = Instantiate(request.asset) as GameObject;
            newModel.transform.name = ID;
            // The outline cube is parented to the new object and sized to its BoxCollider's center
            // and size, so the prefab must carry a BoxCollider. The outline starts disabled.
            var outlineCube = Instantiate(Resources.Load("OutlineCube")) as GameObject;
            //设置旋转轴物体的父物体是旋转节点
            outlineCube.transform.parent = newModel.transform;
            outlineCube.transform.localPosition = newModel.GetComponent<BoxCollider>().center;
            outlineCube.transform.localScale = newModel.GetComponent<BoxCollider>().size;
            outlineCube.GetComponent<Outline>().enabled = false;
            newModel.transform.position = pos;
            newModel.transform.localScale = scale;
            // The rotation vector holds Euler angles in degrees.
            newModel.transform.rotation = Quaternion.Euler(rotation);
            newModel.AddComponent<RPC>();
            newModel.GetComponent<RPC>().ID = ID;
            GameMain.GetInstance().RPCList.Add(newModel);
            asset.Dispose();
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Replaces the outdoor model with the Model prefab from Model/{ID}.uphom. If the prefab has
    /// OutdoorModel, the house logo texture goes on its logo renderer and the prefab's skybox goes
    /// on the main camera.
    /// </summary>
    public IEnumerator ChangeOutdoor(string ID)
    {
        //这里是模型资源
        var fileUrl = Application.persistentDataPath + "/Model/" +
                      ID + @".uphom";
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
            yield break;
        }
        else
        {
            AssetBundle assetBundle;
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            var request = assetBundle.LoadAssetAsync("Model",
                typeof(GameObject));
            yield return request;
            // The previous outdoor instance is destroyed only once the new asset has loaded, so a
            // failed load keeps the old one.
            Destroy(_aroundModelObj);
            _aroundModelObj = null;
            GameObject aroundModel = Instantiate(request.asset) as GameObject;

            _aroundModelObj = aroundModel;
            if (_aroundModelObj.GetComponent<OutdoorModel>())
            {
                _aroundModelObj.GetComponent<OutdoorModel>()._logoObj.GetComponent<MeshRenderer>()
                        .material.mainTexture =
                    gameObject.GetComponent<HouseLogo>()._houseLogo;
                Camera.main.GetComponent<Skybox>().material = _aroundModelObj.GetComponent<OutdoorModel>()._skybox;
            }

            // Recording the ID lets ReloadModel skip a swap to the same outdoor model.
            GameMain.GetInstance().OutDoorModelId = ID;
            aroundModel.transform.name = GameMain.GetInstance().OutDoorModelId;
            aroundModel.transform.localScale = Vector3.one;
            asset.Dispose();
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Downloads a user material image, writes it to MyMaterialFile/{UserId}/{ID}.png, and then
    /// applies it by reading that file back through FurnitureMyMaterialInit.
    /// </summary>
    private IEnumerator DownLoadMyMaterial(string url, string ID, GameObject furnitureMeshRenderer)
    {
        print(url);
        var www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        // Exceptions thrown while writing the file or starting the next step are caught and only
        // their Data is logged.
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    var data = www.bytes;
                    var length = data.Length;
                    CreateModelFile(Application.persistentDataPath + "/MyMaterialFile/" + PlayerPrefs.GetString("UserId") + "/", ID + ".png",
                        data, length);

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    StartCoroutine(FurnitureMyMaterialInit(ID, furnitureMeshRenderer,null));
                    yield break;
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }

    /// <summary>
    /// Creates the folder if needed and writes the first length bytes. FileInfo.Create truncates
    /// any existing file, so a second download replaces the first. The path is joined with "//".
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        var fileInfo = new FileInfo(path + "//" + name);
        print(path);
        var fs = fileInfo.Create();
        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }

    /// <summary>
    /// Applies a system material from ProductMaterial/{ID}.uphom to renderer o. All materials in
    /// the bundle are collected under their file-name stems, a key is chosen from the renderer's
    /// PuFaId, and that material is copied into slot 0. The renderer also gets a fourth slot when
    /// the bundle has a material_1 entry. The renderer's state then records ID and title and clears
    /// any user material.
    /// </summary>
    private IEnumerator FurnitureMaterialInit(string ID, string title, GameObject o)
    {
        var fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + @".uphom";
        var fileName = ID + @".uphom";
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
        }
        else
        {
            // Checks once more that the file is still on disk before using the bundle.
            if (ISModelAssetExists(Application.persistentDataPath + "/ProductMaterial/", fileName))
            {
                AssetBundle assetBundle;
                if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
                {
                    assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
                }
                else
                {
                    assetBundle = asset.assetBundle;
                    GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                        assetBundle);
                }


                var request = assetBundle.LoadAllAssetsAsync(typeof(Material));
                yield return request;
                print("aaaaaaaaaaaaa");
                var material = new Dictionary<string, Material>();
                // Asset names are lowercase paths, and the stem is cut after the last slash and
                // before the first dot, so "assets/x/gong_1.mat" becomes "gong_1". Two assets with
                // the same stem would make the dictionary Add throw.
                foreach (var str in assetBundle.GetAllAssetNames())
                {
                    var names = str.Substring(str.LastIndexOf('/') + 1).Split('.');
                    print(names[0]);
                    var materialRequest = assetBundle.LoadAssetAsync(names[0]);
                    material.Add(names[0], materialRequest.asset as Material);
                    yield return null;
                }

                // The renderer may have been destroyed during the waits above; a destroyed object
                // tests false here.
                if (o && o.GetComponent<FurnitureResourceInfoMeshRender>())
                {
                    var materials = o.GetComponent<MeshRenderer>().materials;
                    Material[] newMaterial;
                    var puFaKey = "material";
                    // PuFaId "1" or any unlisted value uses "material", "2" uses "gong", and "3"
                    // uses "37". The chosen key must exist in the bundle, or the lookup below
                    // throws.
                    switch (o.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId)
                    {
                        case "1":
                            puFaKey = "material";
                            break;
                        case "2":
                            puFaKey = "gong";
                            break;
                        case "3":
                            puFaKey = "37";
                            break;
                    }

                    // With a material_1 entry the renderer gets four slots, and slot 3 takes key +
                    // "_1". For example, PuFaId "2" puts gong_1 in slot 3. Without that entry the
                    // renderer is cut to its first three slots, so it must already have at least
                    // three.
                    if (material.ContainsKey("material_1"))
                    {
                        newMaterial = new Material[4];
                        for (var i = 0; i < 3; i++)
                        {
                            newMaterial[i] = materials[i];
                        }

                        newMaterial[3] = material[puFaKey + "_1"];
                    }
                    else
                    {
                        newMaterial = new Material[3];
                        for (var i = 0; i < 3; i++)
                        {
                            newMaterial[i] = materials[i];
                        }
                    }


                    // Properties are copied into the existing slot 0 instance rather than
                    // replacing it, so slot 0 keeps its own object and name.
                    newMaterial[0].CopyPropertiesFromMaterial(material[puFaKey]);

                    o.GetComponent<MeshRenderer>().materials = newMaterial;
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex =
                        ID;
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle =
                        title;
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex =
                        "";
                }
            }

            asset.Dispose();
        }
    }

    /// <summary>
    /// Builds a material from FileBrowser's _materialObj template with the downloaded png as its
    /// main texture, then copies it into slot 0 of renderer o. The renderer's state records ID as
    /// its user material and clears the system material ID and title.
    /// </summary>
    private IEnumerator FurnitureMyMaterialInit(string ID, GameObject o, XmlNode mainTextureOffset)
    {
        var fileUrl =  string.Format("file://{0}/MyMaterialFile/{1}/{2}.png",
            Application.persistentDataPath,PlayerPrefs.GetString("UserId"), ID);
        print(fileUrl);
        var www = new WWW(fileUrl);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    var newMaterial = new Material(gameObject.GetComponent<FileBrowser>()._materialObj);
                    newMaterial.mainTexture = www.texture;
                    var materials = o.GetComponent<MeshRenderer>().materials;
                    materials[0].CopyPropertiesFromMaterial(newMaterial);
                    o.GetComponent<MeshRenderer>().materials = materials;
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex = "";
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle = "";
                    o.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex = ID;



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
        catch (Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }

    /// <summary>
    /// Loads the material named material from ProductMaterial/{ID}.uphom and copies it into slot 1
    /// of the renderer. SellectedPingFaIndex records the ID.
    /// </summary>
    public IEnumerator PingFaMaterialInit(string ID, GameObject meshRender)
    {
        var fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + @".uphom";
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
        }
        else
        {
            AssetBundle assetBundle;
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            var request = assetBundle.LoadAssetAsync("material",
                typeof(Material));
            yield return request;

            var pingFaMaterial = request.asset as Material;
            var materials = meshRender.gameObject.GetComponent<MeshRenderer>()
                .materials;
            materials[1].CopyPropertiesFromMaterial(pingFaMaterial);
            meshRender.gameObject.GetComponent<MeshRenderer>().materials = materials;
            meshRender.GetComponent<FurnitureResourceInfoMeshRender>()
                .SellectedPingFaIndex = ID;
            print(meshRender.name);
            asset.Dispose();
        }
    }

    public void BtnMyMaterialOnClicked()
    {
        print("fffffffffffffff");
        // The highlight is only set when the panel is hidden and a model exists. A click while the
        // panel is already open just shows it again.
        if (!_myMaterialPanelObj.activeSelf && GameMain.GetInstance().Model)
        {
            if (_meshMaterialKey == "")
            {
                _meshMaterialKey = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                    ._furnitureMeshRenderer[0].GetComponent<FurnitureResourceInfoMeshRender>().name;
                _meshMaterialIndex = 0;
            }

            // The group key and index must be valid; a destroyed renderer tests false and skips
            // the highlight.
            if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
            {
                _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex]
                    .gameObject;
                //设置选择模型mesh渲染器材质为普法材质
                if (!_sellectMeshRenderObj || !(_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials[2].name == "outline (Instance)"))
                {
                    var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials;
                    materials[2] = _outlineMaterial;
                    _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials = materials;
                }
            }
        }

        _pingFaMaterialPanelObj.SetActive(false);
        _systemMaterialPanelObj.SetActive(false);
        _myEffectPanelObj.SetActive(false);
        _myMaterialPanelObj.SetActive(true);
        _outdoorPanelObj.SetActive(false);
        _vrPanelObj.SetActive(false);
        print("ttttttttttttttttt");
        // The series and list are loaded on the first open only; a delete clears the flag so the
        // next open reloads.
        if (!_myMaterialInit)
        {
            _myMaterialInit = true;
            if (GameMain.CheckInternet())
            {
                StartCoroutine(GetMyMaterialSeries());
                StartCoroutine(GetMyMaterialList());
            }
            else
            {
                // Offline, the series and list come from the caches the fetch methods write.
                InitMyMaterialSeries();
                var json = PlayerPrefs.GetString(string.Format("MyMaterial_{0}",
                    PlayerPrefs.GetString("UserId")));
                print("aaa");
                if (!string.IsNullOrEmpty(json))
                {
                    var listData = Json.Deserialize(json) as List<object>;
                    print("bbbb");
                    print(json);
                    _scrollViewControlDataMyMaterial = listData;
                    MyMaterialLoad(listData);
                }
            }
        }
    }

    private IEnumerator GetMyMaterialList()
    {
        // Asks for page 1 with 1000 rows for this user and project.
        var url = string.Format("{0}/app/house//list_house_material.php?userid={1}&houseid={2}&page={3}&rows={4}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), GameMain.GetInstance().OpenProjectId,1,1000);
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取我的素材列表失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取我的素材列表成功");
                var listData = Json.Deserialize(Json.Serialize(dataDictionary["rows"])) as List<object>;
                print(dataDictionary["rows"]);
                // Cached under MyMaterial_{UserId}; ReloadModel reads the same key to find
                // download URLs.
                PlayerPrefs.SetString(string.Format("MyMaterial_{0}",
                    PlayerPrefs.GetString("UserId")), Json.Serialize(dataDictionary["rows"]));
                _scrollViewControlDataMyMaterial = listData;
                MyMaterialLoad(listData);
            }
        }
    }

    private void MyMaterialLoad(List<object> materialList)
    {
        // Copies the list before reversing, so the caller's list and
        // _scrollViewControlDataMyMaterial keep their order. A placeholder row is inserted at
        // index 0 for the add tile. For example, rows a, b, c show as add, c, b, a.
        var newMaterialList = new List<object>(materialList);
        newMaterialList.Reverse();
        newMaterialList.Insert(0,Json.Deserialize(@"{
		""itemid"": 0,
		""title"": """",
		""thumb"": """",
		""fileurl"": """",
		""thumb_md5"": """",
		""fileurl_md5"": """"
	,
		""seriesid"": 0}"));
        var myMaterialGrid = _myMaterialPanelGridObj.GetComponent<UIHorizontal>();
        myMaterialGrid.InitData();
        myMaterialGrid.InitList(newMaterialList.Count,
            (item, index) =>
            {
                item.GetComponent<Button>().onClick.RemoveAllListeners();
                item.GetComponent<MyMaterialGrid>()._btnDeleteObj.GetComponent<Button>()
                    .onClick.RemoveAllListeners();
                // The add tile only sets the sprite, empty title and add handler; it never reads
                // the placeholder's fields.
                if (index == 0)
                {   
                    item.GetComponent<MyMaterialGrid>()._btnDeleteObj.SetActive(false);
                    item.GetComponent<MyMaterialGrid>()._mainTexObj.sprite = _btnAddMyMaterialTex;
                    item.GetComponent<MyMaterialGrid>()._titleObj.text = "";
                    item.GetComponent<Button>().onClick.AddListener(() => { BtnAddMyMaterialOnClicked(); });
                }
                else
                {
                    item.GetComponent<MyMaterialGrid>()._btnDeleteObj.SetActive(true);
                    var dic = newMaterialList[index] as Dictionary<string, object>;
                    item.name = index.ToString();
                    //序列的ID
                    item.GetComponent<MyMaterialGrid>().ID = dic["itemid"].ToString()
                        .Trim();
                    item.GetComponent<MyMaterialGrid>()._titleObj.text = dic["title"].ToString()
                        .Trim();
                    item.GetComponent<MyMaterialGrid>()._imgUrl = dic["thumb"]
                        .ToString().Trim();
                    item.GetComponent<MyMaterialGrid>()._imgMD5 =
                        dic["thumb_md5"].ToString().Trim();
                    item.GetComponent<MyMaterialGrid>()._fileurl = dic["fileurl"]
                        .ToString().Trim();
                    item.GetComponent<MyMaterialGrid>()._fileurlMD5 =
                        dic["fileurl_md5"].ToString().Trim();
                    item.GetComponent<Button>().onClick
                        .AddListener(() =>
                        {
                            // Tapping a row hands the item to FileBrowser.BtnSellectMyMaterial.
                            gameObject.GetComponent<FileBrowser>().
                                BtnSellectMyMaterial(item.gameObject);
                        });

                    // The delete button is shown only for rows whose userid matches the current
                    // user, so every row needs a userid field.
                    if (dic["userid"].ToString().Trim() == PlayerPrefs.GetString("UserId"))
                    {
                        item.GetComponent<MyMaterialGrid>()._btnDeleteObj.SetActive(true);
                        item.GetComponent<MyMaterialGrid>()._btnDeleteObj.GetComponent<Button>()
                            .onClick.AddListener(() => { BtnDeleteMyMaterialOnClicked(item.gameObject); });
                    }
                    else
                    {
                        item.GetComponent<MyMaterialGrid>()._btnDeleteObj.SetActive(false);
                    }

                    // Image setup errors are swallowed, like in the effect grid.
                    try
                    {
                        item.GetComponent<MyMaterialGrid>().InitImg();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
    }

    //获取我的素材系列
    private IEnumerator GetMyMaterialSeries()
    {
        // Fetches the user's material series. On body "0" the list is still built from whatever is
        // cached, and on "1" the cache is replaced first.
        var url = string.Format("{0}/app/series/list_my_material_series.php?userid={1}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"));
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取我的素材系列失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
                InitMyMaterialSeries();
            }
            else if (body == "1")
            {
                Debug.Log("获取我的素材系列成功");
                var rows = Json.Serialize(dataDictionary["rows"]);
                print(rows);
                // The series cache key is MyMaterialSeries, without the user ID.
                PlayerPrefs.SetString("MyMaterialSeries", rows);
                InitMyMaterialSeries();
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    private void InitMyMaterialSeries()
    {
        print(PlayerPrefs.GetString("MyMaterialSeries"));

        // An empty cache gives an empty list, so the grid still shows the added entry for all.
        var productStyleList =
            string.IsNullOrEmpty(PlayerPrefs.GetString("MyMaterialSeries"))
                ? new List<object>()
                : Json.Deserialize(
                        PlayerPrefs.GetString("MyMaterialSeries")) as
                    List<object>;
        //添加全部
        productStyleList.Insert(0, Json.Deserialize(@"{
	""id"": 0,
	""materialid"": 0,
	""title"": ""全部""
}"));
        var productStyleGrid = _myMaterialSeriesObj.GetComponent<UIHorizontal>();
        productStyleGrid.InitData();
        productStyleGrid.InitList(productStyleList.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();

            // Each bound item starts in the unselected text color.
            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
            var dic = productStyleList[index] as Dictionary<string, object>;
            item.name = index.ToString();
            item.GetComponent<ProductStyle>()._styleId = dic["id"].ToString().Trim();
            item.GetComponentInChildren<Text>().text =
                dic["title"].ToString().Trim();
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    if (ifselect)
                    {
                        BtnSellectMyMaterialSeriesOnClicked(item
                            .GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });
    }

    public void BtnSellectMyMaterialSeriesOnClicked(Toggle toggle)
    {
        // The filter always starts from the full list. A series matches when its _styleId appears
        // in the row's comma-separated seriesid; for example "3,7" matches 3 or 7 but not 37.
        var oldProductMateriales = _scrollViewControlDataMyMaterial;
        var newProductMateriales = new List<object>();
        if (toggle.GetComponentInChildren<Text>().text != "全部")
        {
            foreach (var productMaterial in _scrollViewControlDataMyMaterial)
            {
                var dic = productMaterial as Dictionary<string, object>;
                // A null seriesid becomes an empty string, which matches no series unless the
                // series ID is empty too.
                var seriesids = (dic["seriesid"] != null ? dic["seriesid"].ToString().Trim() : "").Split(',').ToList();
                if (seriesids.Contains(toggle.GetComponent<ProductStyle>()._styleId))
                {
                    newProductMateriales.Add(productMaterial);
                }
            }
        }
        else
        {
            // The 全部 entry passes the full list itself, not a copy; MyMaterialLoad copies it
            // before reordering.
            newProductMateriales = oldProductMateriales;
        }

        MyMaterialLoad(newProductMateriales);
    }

    /// <summary>
    /// Same confirmation flow as the effect delete: the listener captures the item, and cancel or
    /// confirm clears it.
    /// </summary>
    public void BtnDeleteMyMaterialOnClicked(GameObject o)
    {
        _btnDeleteMyMaterialComfirmObj.onClick.AddListener(() => { BtnDeleteMyMaterialComfirmOnClicked(o); });
        _deleteMyMaterialTipsObj.SetActive(true);
    }

    public void BtnCancelDeleteMyMaterialOnClicked()
    {
        _btnDeleteMyMaterialComfirmObj.onClick.RemoveAllListeners();
        _deleteMyMaterialTipsObj.SetActive(false);
    }

    public void BtnDeleteMyMaterialComfirmOnClicked(GameObject o)
    {
        if (GameMain.CheckInternet())
        {
            StartCoroutine(DeleteMyMaterial(o));
        }
        else
        {
            o.GetComponent<MyMaterialGrid>()._unInternetObj.SetActive(true);
        }

        _btnDeleteMyMaterialComfirmObj.onClick.RemoveAllListeners();
        _deleteMyMaterialTipsObj.SetActive(false);
    }

    private IEnumerator DeleteMyMaterial(GameObject o)
    {
        // Deletes by the item's ID through a GET request that carries the user ID.
        var url = string.Format("{0}/app/house/del_house_material.php?userid={1}&itemid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            PlayerPrefs.GetString("UserId"), o.GetComponent<MyMaterialGrid>().ID);
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("删除效果失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("删除效果成功");
                // The load flag is cleared so that reopening the panel fetches the list again.
                _myMaterialInit = false;
                BtnMyMaterialOnClicked();
            }
        }
    }

    /// <summary>
    /// Opened by the add tile at index 0 of the user-material grid.
    /// </summary>
    public void BtnAddMyMaterialOnClicked()
    {
        print("ffffffff");
        _addMyMaterialPanelObj.SetActive(true);
    }

    public void BtnCancelAddMyMaterialOnClicked()
    {
        _addMyMaterialPanelObj.SetActive(false);
    }

    #region 删除模型资源

    /// <summary>
    /// Removes one cached system material bundle. Any exception from the check or the delete is
    /// ignored.
    /// </summary>
    private void DeleteModelRes(string id)
    {
        var path = string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath, id);
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion

    /// <summary>
    /// 下载产品Asset
    /// </summary>
    public void DownLoadModelAsset(string modelServiceAssetPath, string assetName)
    {
        // Makes sure the ProductMaterial folder exists, then streams the file there. The result is
        // stored as assetName inside that folder.
        var _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }
        print(modelServiceAssetPath);
        StartCoroutine(loadasset(modelServiceAssetPath, assetName));
    }

    private IEnumerator loadasset(string url, string assetName)
    {
        var _modelAssetPath = Application.persistentDataPath + "/ProductMaterial/";
        if (!Directory.Exists(_modelAssetPath))
        {
            Directory.CreateDirectory(_modelAssetPath);
        }

        // The download goes to a ".downloading" file and is renamed only after a request that
        // succeeded. Existence checks by final name therefore never see a partial file.
        var savePath = _modelAssetPath + "//" + assetName + ".downloading";
        using (wwwDownloadAsset = new UnityWebRequest(
                   url))
        {
            // Bytes are written to disk through a 65536-byte buffer rather than held in memory.
            wwwDownloadAsset.downloadHandler = new ToFileDownloadHandler(
                new byte[65536],
                savePath);
            yield return wwwDownloadAsset.Send();
            // The error flags are read before the field is cleared.
            var failed = wwwDownloadAsset.isNetworkError || wwwDownloadAsset.isHttpError;
            wwwDownloadAsset = null;

            // The rename only runs after a successful request. If a file with the final name
            // already exists, File.Move throws, ChangeFileName returns false, and the failure
            // message is printed.
            if (!failed && ChangeFileName(savePath, _modelAssetPath + "//" + assetName))
            {
                print("下载并修改名称成功");
            }
            else
            {
                print("修改名称失败");
            }
        }
    }

    /// <summary>
    /// Returns true only when the source exists and the move succeeds; any exception gives false.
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

    void OnDisable()
    {
        // Unsubscribes the touch handler that OnEnable added.
        RemoveTouchEvent();
    }

    void OnDestroy()
    {
        // Resets the screen to portrait and destroys the objects that Start kept across scene
        // loads.
        RemoveTouchEvent();
        Screen.orientation = ScreenOrientation.Portrait;
        foreach (var o in _dontDestroyObj)
        {
            if (o.gameObject)
            {
                DontDestroyOnLoad(o.gameObject);
                Destroy(o.gameObject);
            }
        }
    }

    private void RemoveTouchEvent()
    {
        //移除触控事件
        EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The objects are marked first so they stay alive through the scene changes that follow.
        foreach (var o in _dontDestroyObj)
        {
            DontDestroyOnLoad(o.gameObject);
        }

        //通过guid获取模型asset中的室外场景
        var assetBundleName = string.Format(@"{0}.uphom", GameMain.GetInstance().OutDoorModelId);
        // Three cases. If the outdoor bundle is present and there is no stage, OutDoorModelInit
        // runs and then loads the house. If the outdoor bundle is present and a stage is set, the
        // house loads directly. If the outdoor bundle is missing, the house loads on its own when
        // its bundle is present. When neither bundle is on disk, nothing loads and the loading
        // overlay stays up.
        if (ISModelAssetExists(Application.persistentDataPath + "/Model/", assetBundleName))
        {
            print("fffffff");
            if (!_groundPlaneStageObj)
            {
                StartCoroutine(OutDoorModelInit(assetBundleName));
            }
            else
            {
                var modelAssetBundleName = string.Format(@"{0}.uphom", GameMain.GetInstance().OpenProjectId);
                if (ISModelAssetExists(Application.persistentDataPath + "/Model/", modelAssetBundleName))
                {
                    StartCoroutine(LoadModelScene(modelAssetBundleName));
                }
            }
        }
        // Without the outdoor bundle on disk the house loads on its own.
        else if (ISModelAssetExists(Application.persistentDataPath + "/Model/", GameMain.GetInstance().OpenProjectId + ".uphom"))
        {
            StartCoroutine(LoadModelScene(GameMain.GetInstance().OpenProjectId + ".uphom"));
        }
    }

    private IEnumerator LoadModelScene(string modelFileName)
    {
        // Opens the house bundle, loads its "Scene" additively, and makes the first root with
        // FurnitureResourceInfo the Model. It then groups the renderers, gives each a MeshCollider
        // on the MeshRender layer, and builds the three category lists. Finally it sets up the
        // camera and hides the loading overlay.
        var fileUrl = Application.persistentDataPath + "/Model/" + modelFileName;
        print(fileUrl);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        // On a load error nothing else happens, and the loading overlay stays up.
        if (string.IsNullOrEmpty(asset.error))
        {
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                bundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                bundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), bundle);
            }

            foreach (var scenePath in bundle.GetAllScenePaths())
            {
                Debug.Log(scenePath);
            }

            print("dddddddddddd");
            // Loading a scene by name works because its bundle is held open above.
            yield return SceneManager.LoadSceneAsync("Scene", LoadSceneMode.Additive);
            var modeles = SceneManager.GetSceneByName("Scene").GetRootGameObjects();
            print(SceneManager.GetSceneByName("Scene").isLoaded);
            foreach (var o in modeles)
            {
                print(o.name);
                if (o.GetComponent<FurnitureResourceInfo>())
                {
                    GameMain.GetInstance().Model = o;
                    break;
                }
            }

            GameMain.GetInstance().Model.transform.name =
                GameMain.GetInstance().OpenProjectId;
            GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>().ID = GameMain.GetInstance().OpenProjectId;
            // Adds to _meshRenderes without clearing it first.
            foreach (var meshRenderer in GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                         ._furnitureMeshRenderer)
            {
                print(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name);
                if (!_meshRenderes.ContainsKey(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>()
                        .name))
                {
                    _meshRenderes.Add(
                        meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name,
                        new List<MeshRenderer>());
                    _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                        .Add(meshRenderer);
                }
                else
                {
                    _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                        .Add(meshRenderer);
                }

                //为物体添加碰撞盒子
                meshRenderer.gameObject.AddComponent<MeshCollider>();
                //为物体添加renderer层级
                meshRenderer.gameObject.layer = LayerMask.NameToLayer("MeshRender");
            }

            print("888888888888888888");
            var meshesCategoryControl = _meshesCategoryObj.GetComponent<UIHorizontal>();
            var meshRenderesKeys = new List<string>();
            foreach (var key in _meshRenderes.Keys)
            {
                meshRenderesKeys.Add(key);
            }

            meshesCategoryControl.InitData();

            meshesCategoryControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            //常规材质
                            BtnSellectMeshesCategoryOnClicked(item.GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });
            var meshesCategoryPingFaControl = _meshesCategoryPingFaObj.GetComponent<UIHorizontal>();
            meshesCategoryPingFaControl.InitData();

            meshesCategoryPingFaControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            BtnSellectMeshesCategoryPingFaOnClicked(item
                                .GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });
            //我的素材
            var meshesCategoryMyMaterialControl = _meshesCategoryMyMaterialObj.GetComponent<UIHorizontal>();
            meshesCategoryMyMaterialControl.InitData();

            meshesCategoryMyMaterialControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            BtnSellectMeshesCategoryMyMaterialOnClicked(item
                                .GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });

            _touchControlObj.InitCamera();
            _loadingObj.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    //触控回调方法，用于隐藏UI
    void EasyTouch_On_TouchUp(Gesture gesture)
    {
        // Every touch release clears the highlight and closes the panels.
        TouchBackHideUI();
    }

    public void TouchBackHideUI()
    {
        // Puts _normalMaterial back in slot 2 only when slot 2 holds the outline, then clears the
        // selection and hides all six panels.
        if (_sellectMeshRenderObj)
        {
            //设置选择模型mesh渲染器材质为普法材质
            if (_sellectMeshRenderObj.GetComponent<MeshRenderer>().materials[2].name ==
                "outline (Instance)")
            {
                var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>().materials;
                materials[2] = _normalMaterial;
                _sellectMeshRenderObj.GetComponent<MeshRenderer>().materials = materials;
            }
        }

        _sellectMeshRenderObj = null;
        _pingFaMaterialPanelObj.SetActive(false);
        _systemMaterialPanelObj.SetActive(false);
        _myEffectPanelObj.SetActive(false);
        _myMaterialPanelObj.SetActive(false);
        _outdoorPanelObj.SetActive(false);
        _vrPanelObj.SetActive(false);
    }

    public void BtnChangeMaterialOnClicked()
    {
        // Acts only when the system panel is hidden. It opens that panel, highlights the renderer
        // at the stored key and index (falling back to renderer 0's group), syncs the category
        // toggles, and loads materials for that renderer.
        if (!_systemMaterialPanelObj.activeSelf)
        {
            _pingFaMaterialPanelObj.SetActive(false);
            _systemMaterialPanelObj.SetActive(true);
            _myEffectPanelObj.SetActive(false);
            _myMaterialPanelObj.SetActive(false);
            _outdoorPanelObj.SetActive(false);
            _vrPanelObj.SetActive(false);
            if (GameMain.GetInstance().Model)
            {
                if (_meshMaterialKey == "")
                {
                    _meshMaterialKey = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                        ._furnitureMeshRenderer[0].GetComponent<FurnitureResourceInfoMeshRender>().name;
                    _meshMaterialIndex = 0;
                }

                print(_meshMaterialKey);
                print(_meshRenderes.Count);
                foreach (var keyValuePair in _meshRenderes)
                {
                    print(keyValuePair.Key);
                    print(keyValuePair.Value);
                }

                if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
                {
                    _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex]
                        .gameObject;
                    //设置选择模型mesh渲染器材质为普法材质
                    if (!_sellectMeshRenderObj || !(_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials[2].name == "outline (Instance)"))
                    {
                        var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials;
                        materials[2] = _outlineMaterial;
                        _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials = materials;
                    }

                    foreach (var toggle in _meshesCategoryObj.GetComponent<ScrollRect>().content
                                 .GetComponentsInChildren<Toggle>())
                    {
                        // When the matching toggle was off, the init flag is cleared so
                        // BtnSellectMaterial fetches categories again instead of returning early.
                        if (_meshMaterialKey == toggle.GetComponent<MeshesCategory>().name)
                        {
                            if (!toggle.isOn)
                            {
                                _systemMaterialInit = false;
                            }
                            toggle.isOn = true;
                        }
                        else
                        {
                            toggle.isOn = false;
                        }
                    }

                    BtnSellectMaterial(_sellectMeshRenderObj);
                }
            }
            else
            {
                _sellectMeshRenderObj = null;
                _pingFaMaterialPanelObj.SetActive(false);
                _systemMaterialPanelObj.SetActive(false);
                _myMaterialPanelObj.SetActive(false);
                _outdoorPanelObj.SetActive(false);
                _vrPanelObj.SetActive(false);
            }
        }
    }

    public void BtnSellectPingFaCategoryOnClicked()
    {
        // Acts only when PingFaControl's panel is hidden. It highlights the stored renderer,
        // clears old series entries, syncs the PingFa category toggles, and chooses a sub-panel by
        // the renderer's material count.
        if (!gameObject.GetComponent<PingFaControl>()._pingFaPanelObj.activeSelf)
        {
            _pingFaMaterialPanelObj.SetActive(true);
            _systemMaterialPanelObj.SetActive(false);
            _myEffectPanelObj.SetActive(false);
            _myMaterialPanelObj.SetActive(false);
            _outdoorPanelObj.SetActive(false);
            _vrPanelObj.SetActive(false);
            if (GameMain.GetInstance().Model)
            {
                if (_meshMaterialKey == "")
                {
                    _meshMaterialKey = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                        ._furnitureMeshRenderer[0].GetComponent<FurnitureResourceInfoMeshRender>().name;
                    _meshMaterialIndex = 0;
                }

                print(_meshMaterialKey);
                print(_meshMaterialIndex);
                if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
                {
                    _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex]
                        .gameObject;
                    //设置选择模型mesh渲染器材质为普法材质
                    if (!_sellectMeshRenderObj || !(_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                                .materials[2].name == "outline (Instance)"))
                    {
                        var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials;
                        materials[2] = _outlineMaterial;
                        _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials = materials;
                    }

                    //销毁第一个系列以外的系列列表
                    for (var i = 1; i < gameObject.GetComponent<PingFaControl>()
                             ._materialSeriesObj.transform.childCount;
                         i++)
                    {
                        Destroy(gameObject.GetComponent<PingFaControl>()
                            ._materialSeriesObj.transform.GetChild(i).gameObject);
                    }

                    // Shares the selected renderer with the other components through GameMain.
                    GameMain.GetInstance().SellectedChangeMesh = _sellectMeshRenderObj;
                    _systemMaterialPanelObj.SetActive(false);
                    _myEffectPanelObj.SetActive(false);
                    _myMaterialPanelObj.SetActive(false);
                    _outdoorPanelObj.SetActive(false);
                    gameObject.GetComponent<VrGridControl>()
                        ._vrListPanelObj.SetActive(false);
                    foreach (var toggle in _meshesCategoryPingFaObj.GetComponent<ScrollRect>().content
                                 .GetComponentsInChildren<Toggle>())
                    {
                        if (_meshMaterialKey == toggle.GetComponent<MeshesCategory>().name)
                        {
                            toggle.isOn = true;
                        }
                        else
                        {
                            toggle.isOn = false;
                        }
                    }

                    // With fewer than four materials the first sub-panel is shown and the series
                    // list is fetched or read from cache with the ID "23". With four or more
                    // materials the second sub-panel is shown instead.
                    if (_sellectMeshRenderObj && _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                            .materials.Length <
                        4)
                    {
                        _pingFaMaterialPanelObj_panel.SetActive(true);
                        _pingFaMaterialPanelObj_panel1.SetActive(false);
                        if (GameMain.CheckInternet())
                        {
                            //请求品法材质列表
                            StartCoroutine(gameObject.GetComponent<PingFaControl>()
                                .GetSeries("23"));
                        }
                        else
                        {
                            gameObject.GetComponent<PingFaControl>()
                                .InitSeries("23");
                        }
                    }
                    else
                    {
                        _pingFaMaterialPanelObj_panel.SetActive(false);
                        _pingFaMaterialPanelObj_panel1.SetActive(true);
                    }
                }
            }
            else
            {
                _sellectMeshRenderObj = null;
                _pingFaMaterialPanelObj.SetActive(false);
                _myEffectPanelObj.SetActive(false);
                _systemMaterialPanelObj.SetActive(false);
                _myMaterialPanelObj.SetActive(false);
                _outdoorPanelObj.SetActive(false);
                _vrPanelObj.SetActive(false);
            }
        }
    }

    public void BtnSellectOutdoorCategoryOnClicked()
    {
        // Acts only when OutdoorControl's panel is hidden, and only opens and fills that list when
        // a model exists; otherwise all panels are hidden.
        if (!gameObject.GetComponent<OutdoorControl>()._outdoorPanelObj.activeSelf)
        {
            if (GameMain.GetInstance().Model)
            {
                _pingFaMaterialPanelObj.SetActive(false);
                _systemMaterialPanelObj.SetActive(false);
                _myEffectPanelObj.SetActive(false);
                _myMaterialPanelObj.SetActive(false);
                _vrPanelObj.SetActive(false);
                gameObject.GetComponent<OutdoorControl>()._outdoorPanelObj.SetActive(true);
                gameObject.GetComponent<OutdoorControl>().OutdoorListInit();
            }
            else
            {
                _sellectMeshRenderObj = null;
                _pingFaMaterialPanelObj.SetActive(false);
                _myEffectPanelObj.SetActive(false);
                _systemMaterialPanelObj.SetActive(false);
                _myMaterialPanelObj.SetActive(false);
                _outdoorPanelObj.SetActive(false);
                _vrPanelObj.SetActive(false);
            }
        }
    }

    #region 家具移动

    //双指放大
    void EasyTouch_On_PinchOut(Gesture gesture)
    {
        // Pinching out lowers the orthographic size while it is above 0.5, then snaps it to 0.5.
        // For example, 0.55 minus 0.1 gives 0.45 for one call, and the next call sets 0.5.
        var pinch = Time.deltaTime * gesture.deltaPinch * 0.1f;
        if (Camera.main.orthographicSize > 0.5f)
        {
            Camera.main.orthographicSize -= pinch;
        }
        else
        {
            Camera.main.orthographicSize = 0.5f;
        }
    }

    //双指缩小
    void EasyTouch_On_PinchIn(Gesture gesture)
    {
        // Pinching in raises the size while it is below 2, then snaps it to 2, mirroring the
        // pinch-out limit.
        var pinch = Time.deltaTime * gesture.deltaPinch * 0.1f;
        if (Camera.main.orthographicSize < 2f)
        {
            Camera.main.orthographicSize += pinch;
        }
        else
        {
            Camera.main.orthographicSize = 2f;
        }
    }

    #endregion

    //点击了一个模型mesh渲染器显示模型显示界面
    public void BtnSellectMaterial(GameObject newMeshRender)
    {
        // Makes newMeshRender the renderer being edited. When the previous renderer has the same
        // MaterialId and categories are already loaded, it only swaps the reference. Otherwise it
        // loads categories for that MaterialId, online or from the MaterialCategory_{MaterialId}
        // cache.
        print("ttttttttttttttttt");
        if (GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId ==
            newMeshRender.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId && _systemMaterialInit)
        {
            GameMain.GetInstance().SellectedChangeMesh = newMeshRender;
            return;
        }

        GameMain.GetInstance().SellectedChangeMesh = newMeshRender;
        _systemMaterialInit = true;
        if (GameMain.CheckInternet())
        {
            //系统材质
            StartCoroutine(GetMaterialCategory(newMeshRender.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId));
        }
        else
        {
            print("22222222222");
            InitMaterialCategory(
                PlayerPrefs.GetString(string.Format("MaterialCategory_{0}",
                    newMeshRender.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId)));
        }
    }

    //获取系统材质分类
    private IEnumerator GetMaterialCategory(string materialIds)
    {
        // Caches the rows under MaterialCategory_{materialIds}, then builds the list from that
        // cached string so the online and offline paths take the same input.
        var url = string.Format("{0}/app/mall/list_material_category.php?catid={1}",
            UserActivation.GetInstance().ServiceRootURL, materialIds);
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取素材分类失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取素材分类成功");
                var rows = Json.Serialize(dataDictionary["rows"]);
                print(rows);
                PlayerPrefs.SetString(string.Format("MaterialCategory_{0}", materialIds), rows);
                print(PlayerPrefs.GetString(string.Format("MaterialCategory_{0}", materialIds)));
                InitMaterialCategory(PlayerPrefs.GetString(string.Format("MaterialCategory_{0}", materialIds)));
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    private void InitMaterialCategory(string materialCategory)
    {
        //系统材质
        var materialCategoryList =
            (string.IsNullOrEmpty(materialCategory)
                ? new List<object>()
                : Json.Deserialize(materialCategory)) as List<object>;
        var materialCategoryGrid = _materialCategoryObj.GetComponent<UIHorizontal>();
        materialCategoryGrid.InitData();

        materialCategoryGrid.InitList(materialCategoryList.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();

            var dic = materialCategoryList[index] as Dictionary<string, object>;
            item.name = index.ToString();
            item.GetComponent<MaterialCategory>()._categoryId = dic["catid"].ToString().Trim();
            item.GetComponentInChildren<Text>().text =
                dic["catname"].ToString().Trim();
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    if (ifselect)
                    {
                        BtnSellectMaterialCategoryOnClicked(item
                            .GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });
        // The category IDs are joined with commas, for example "4,9,12", and the series are loaded
        // for all of them at once.
        string ids = "";
        foreach (var o in materialCategoryList)
        {
            var dic = o as Dictionary<string, object>;
            if (string.IsNullOrEmpty(ids))
            {
                ids = dic["catid"].ToString().Trim();
            }
            else
            {
                ids = string.Format("{0},{1}", ids, dic["catid"].ToString().Trim());
            }
        }

        if (GameMain.CheckInternet())
        {
            //请求素材分类
            StartCoroutine(GetSeries(ids));
        }
        else
        {
            InitSeries(ids);
        }
    }

    //选择材料分类
    public void BtnSellectMaterialCategoryOnClicked(Toggle toggle)
    {
        // Loads the series for one category, after destroying every series entry except the first.
        print(toggle.GetComponent<MaterialCategory>()._categoryId);
        //销毁第一个系列以外的系列列表
        for (var i = 1; i < _materialSeriesObj.transform.childCount; i++)
        {
            Destroy(_materialSeriesObj.transform.GetChild(i).gameObject);
        }

        if (GameMain.CheckInternet())
        {
            //请求素材系列
            StartCoroutine(GetSeries(toggle.GetComponent<MaterialCategory>()._categoryId));
        }
        else
        {
            InitSeries(toggle.GetComponent<MaterialCategory>()._categoryId);
        }
    }

    //获取系统素材系列
    private IEnumerator GetSeries(string materialId)
    {
        // The companyid parameter is filled with the user ID. On body "0" the list is still built
        // from cache, and on "1" the cache is replaced first.
        var url = string.Format("{0}/app/series/list_material_series.php?catid={1}&companyid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            materialId, PlayerPrefs.GetString("UserId"));
        print(url);
        var www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取素材系列失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
                InitSeries(materialId);
            }
            else if (body == "1")
            {
                Debug.Log("获取素材系列成功");
                var rows = Json.Serialize(dataDictionary["rows"]);
                print(rows);
                PlayerPrefs.SetString(string.Format("MaterialSeries_{0}", materialId), rows);
                InitSeries(materialId);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    private void InitSeries(string materialId)
    {
        print(PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId)));

        // The cache key is MaterialSeries_{id}, where the id may be a comma-joined list.
        var productStyleList =
            string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId)))
                ? new List<object>()
                : Json.Deserialize(
                        PlayerPrefs.GetString(string.Format("MaterialSeries_{0}", materialId))) as
                    List<object>;
        //添加全部
        productStyleList.Insert(0, Json.Deserialize(@"{
	""id"": 0,
	""materialid"": 0,
	""sername"": ""全部""
}"));
        var productStyleGrid = _materialSeriesObj.GetComponent<UIHorizontal>();
        productStyleGrid.InitData();
        productStyleGrid.InitList(productStyleList.Count, (item, index) =>
        {
            item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();

            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
            var dic = productStyleList[index] as Dictionary<string, object>;
            item.name = index.ToString();
            item.GetComponent<ProductStyle>()._styleId = dic["id"].ToString().Trim();
            item.GetComponentInChildren<Text>().text =
                dic["sername"].ToString().Trim();
            item.GetComponent<Toggle>().group = item.transform.parent
                .GetComponent<ToggleGroup>();
            item.transform.GetComponentInChildren<Toggle>().onValueChanged
                .AddListener(delegate(bool ifselect)
                {
                    if (ifselect)
                    {
                        BtnSellectMaterialSeriesOnClicked(item
                            .GetComponent<Toggle>());
                        item.GetComponentInChildren<Text>().color = Color.red;
                    }
                    else
                    {
                        item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                    }
                });
        });
        // After the series list is built, the materials for the same ID are loaded.
        ProductMaterialesInit(materialId);
    }

    //选择材料系列
    public void BtnSellectMaterialSeriesOnClicked(Toggle toggle)
    {
        // The filter always starts from _scrollViewControlData, and the 全部 entry shows all of it.
        // Unlike the user-material filter, every row here must have a non-null seriesid.
        var oldProductMateriales = _scrollViewControlData;
        var newProductMateriales = new List<object>();
        if (toggle.GetComponentInChildren<Text>().text != "全部")
        {
            foreach (var productMaterial in _scrollViewControlData)
            {
                var seriesids = (productMaterial as Dictionary<string, object>)["seriesid"].ToString().Trim().Split(',')
                    .ToList();
                if (seriesids.Contains(toggle.GetComponent<ProductStyle>()._styleId))
                {
                    newProductMateriales.Add(productMaterial);
                }
            }
        }
        else
        {
            newProductMateriales = oldProductMateriales;
        }

        _productData = newProductMateriales;
        ProductMaterialesLoad(_productData);
    }

    //素材系列列表初始化
    private void ProductMaterialesInit(string materialId)
    {
        // The material list comes from the server when online and from cache otherwise.
        if (!GameMain.CheckInternet())
        {
            ProductMaterialDeviceInit(materialId);
        }
        else
        {
            StartCoroutine(GetProductMateriales(materialId));
        }
    }

    private void ProductMaterialDeviceInit(string mallid)
    {
        List<object> newProductMateriales = new List<object>();
        // The cache key is FurnitureMaterial{id}, with no separator, matching what
        // GetProductMateriales writes.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid))))
        {
            print(PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid)));
            newProductMateriales =
                Json.Deserialize(
                        PlayerPrefs.GetString(string.Format("FurnitureMaterial{0}", mallid))) as
                    List<object>;
        }

        // An empty cache stores and shows an empty list.
        _scrollViewControlData = newProductMateriales;
        ProductMaterialesLoad(newProductMateriales);
    }

    private void ProductMaterialesLoad(List<object> newProductMateriales)
    {
        //过滤没有模型素材的素材
        var downloadableMateriales = new List<object>();
        // Rows without a new_androidmodel path have no bundle to download, so they are dropped
        // before the grid is built.
        foreach (var productMaterial in newProductMateriales)
        {
            if (!string.IsNullOrEmpty((productMaterial as Dictionary<string, object>)["new_androidmodel"]
                    .ToString().Trim()))
            {
                downloadableMateriales.Add(productMaterial);
            }
        }

        _productData = downloadableMateriales;

        var furnitureGrid = _systemMaterialPanelGridObj.GetComponent<UIHorizontal>();
        // An empty result hides the grid and returns without rebinding it.
        if (_productData.Count == 0)
        {
            furnitureGrid.gameObject.SetActive(false);
            return;
        }

        furnitureGrid.gameObject.SetActive(true);
        furnitureGrid.InitData();
        furnitureGrid.InitList(_productData.Count,
            (item, index) =>
            {
                item.GetComponent<FurnitureSpecilications>()._btnFavorObj.onValueChanged
                    .RemoveAllListeners();
                var dic = _productData[index] as Dictionary<string, object>;
                item.transform.name = index.ToString();
                item.GetComponent<FurnitureSpecilications>()._catid = dic["catid"].ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._materialIndex =
                    dic["itemid"].ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._materialTitle =
                    dic["title"].ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._imgUrl = dic["thumb"]
                    .ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._imgMD5 =
                    dic["thumb_md5"].ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._content =
                    dic["content"].ToString().Trim();
                item.GetComponent<FurnitureSpecilications>()._UIProductDetailObj = _UIProductDetailObj;
                item.GetComponent<FurnitureSpecilications>()._resServicePath =
                    dic["new_androidmodel"].ToString().Trim();
                // The favorite field is optional, and 1 means on. The state is set before the
                // listener is added, so binding does not call BtnFavorOnClicked.
                if (dic.ContainsKey("favorite") && int.Parse(dic["favorite"].ToString().Trim()) == 1)
                {
                    item.GetComponent<FurnitureSpecilications>()._btnFavorObj.isOn = true;
                }
                else
                {
                    item.GetComponent<FurnitureSpecilications>()._btnFavorObj.isOn = false;
                }

                item.GetComponent<FurnitureSpecilications>()._btnFavorObj
                    .onValueChanged.AddListener(isOn =>
                    {
                        item.GetComponent<FurnitureSpecilications>().BtnFavorOnClicked();
                    });
                //判断下载状态
                var md5 = MD5Control.GetInstance()
                    .GetFileHash(string.Format("{0}/ProductMaterial/{1}.uphom", Application.persistentDataPath,
                        dic["itemid"].ToString().Trim()));
                // An empty hash is read as not downloaded. A hash different from
                // new_androidmodel_md5 shows the update sprite, and a matching hash shows the
                // selected background.
                if (md5 != "")
                {
                    if (md5 != dic["new_androidmodel_md5"].ToString().Trim())
                    {
                        //有更新
                        item.GetComponent<FurnitureSpecilications>()._btnToggleObj.GetComponent<Image>().sprite =
                            item.GetComponent<FurnitureSpecilications>()._btnFurnitureUpdateTex;
                    }
                    else
                    {
                        //没有更新
                        item.GetComponent<FurnitureSpecilications>()._btnToggleObj.GetComponent<Image>().sprite =
                            item.GetComponent<FurnitureSpecilications>()._btnFurnitureSellectBgTex;
                    }
                }
                else
                {
                    //未下载
                    item.GetComponent<FurnitureSpecilications>()._btnToggleObj.GetComponent<Image>().sprite =
                        item.GetComponent<FurnitureSpecilications>()._btnFurnitureDownloadTex;
                }

                try
                {
                    item.GetComponent<FurnitureSpecilications>().InitImg();
                }
                catch (Exception)
                {
                }

                //判断该系列是否被选中
                foreach (var meshRenderer in GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                             ._furnitureMeshRenderer)
                {
                    if (meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>() &&
                        meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>()
                            .SellectedMaterialIndex ==
                        dic["itemid"].ToString().Trim())
                    {
                        item.GetComponent<FurnitureSpecilications>()._btnToggleObj.GetComponent<Image>().color =
                            Color.green;
                        break;
                    }
                }
            });
    }

    //请求素材列表
    private IEnumerator GetProductMateriales(string mallid)
    {
        // Caches the rows under FurnitureMaterial{mallid} and shows them. On body "0" or a network
        // error the grid is left unchanged.
        print(string.Format("{0}/app/mall/list_materials.php?catid={1}&companyid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            mallid, PlayerPrefs.GetString("UserId")));
        var url = string.Format("{0}/app/mall/list_materials.php?catid={1}&companyid={2}",
            UserActivation.GetInstance().ServiceRootURL,
            mallid, PlayerPrefs.GetString("UserId"));
        var www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            var data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(data);
            var dataDictionary = Json.Deserialize(data) as Dictionary<string, object>;
            var body = dataDictionary["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("获取模型素材失败");
                Debug.Log(dataDictionary["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取模型素材成功");
                var rows = Json.Serialize(dataDictionary["rows"]);
                print(rows);
                var newProductMateriales = Json.Deserialize(rows) as List<object>;
                PlayerPrefs.SetString(string.Format("FurnitureMaterial{0}", mallid), rows);
                print(newProductMateriales.Count);
                _scrollViewControlData = newProductMateriales;
                ProductMaterialesLoad(_scrollViewControlData);
            }
            else
            {
                Debug.Log("报错");
            }
        }
    }

    private IEnumerator Download(string modelFileName)
    {
        // Like LoadModelScene, but it instantiates the Model prefab from the bundle instead of
        // loading a scene. It does not add colliders or layers, and it sets GameMain's Model only
        // after the category lists are built.
        var fileUrl = Application.persistentDataPath + "/Model/" + modelFileName;
        print("file://" + Application.persistentDataPath + "/Model/" +
              modelFileName);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
            yield break;
        }
        else
        {
            AssetBundle assetBundle;
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            print("aaaaaaaaaaaaa");
            var request = assetBundle.LoadAssetAsync("Model",
                typeof(GameObject));
            yield return request;
            GameObject model = Instantiate(request.asset) as GameObject;
            // With a stage, the instance is parented to it, left inactive and scaled to 0.01;
            // without one it keeps unit scale.
            if (_groundPlaneStageObj)
            {
                model.transform.parent = _groundPlaneStageObj.transform;
                model.SetActive(false);
                model.transform.localScale = Vector3.one * 0.01f;
            }
            else
            {
                model.transform.localScale = Vector3.one;
            }

            model.transform.name = GameMain.GetInstance().OpenProjectId;
            model.GetComponent<FurnitureResourceInfo>().ID = GameMain.GetInstance().OpenProjectId;
            foreach (var meshRenderer in model.GetComponent<FurnitureResourceInfo>()
                         ._furnitureMeshRenderer)
            {
                print(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name);
                if (!_meshRenderes.ContainsKey(meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>()
                        .name))
                {
                    _meshRenderes.Add(
                        meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name,
                        new List<MeshRenderer>());
                    _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                        .Add(meshRenderer);
                }
                else
                {
                    _meshRenderes[meshRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name]
                        .Add(meshRenderer);
                }
            }

            print("888888888888888888");
            var meshesCategoryControl = _meshesCategoryObj.GetComponent<UIHorizontal>();
            var meshRenderesKeys = new List<string>();
            foreach (var key in _meshRenderes.Keys)
            {
                meshRenderesKeys.Add(key);
            }

            meshesCategoryControl.InitData();

            meshesCategoryControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            //常规材质
                            BtnSellectMeshesCategoryOnClicked(item.GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });
            var meshesCategoryPingFaControl = _meshesCategoryPingFaObj.GetComponent<UIHorizontal>();
            meshesCategoryPingFaControl.InitData();

            meshesCategoryPingFaControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            BtnSellectMeshesCategoryPingFaOnClicked(item.GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });
            var meshesCategoryMyMaterialControl = _meshesCategoryMyMaterialObj.GetComponent<UIHorizontal>();
            meshesCategoryMyMaterialControl.InitData();

            meshesCategoryMyMaterialControl.InitList(meshRenderesKeys.Count, (item, index) =>
            {
                item.transform.GetComponentInChildren<Toggle>().onValueChanged.RemoveAllListeners();
                var materialType = meshRenderesKeys[index];
                item.name = index.ToString();
                item.GetComponent<MeshesCategory>().name = materialType;
                item.GetComponentInChildren<Text>().text = materialType;
                item.GetComponent<Toggle>().group = item.transform.parent
                    .GetComponent<ToggleGroup>();
                item.transform.GetComponentInChildren<Toggle>().onValueChanged
                    .AddListener(delegate(bool ifselect)
                    {
                        if (ifselect)
                        {
                            BtnSellectMeshesCategoryMyMaterialOnClicked(item
                                .GetComponent<Toggle>());
                            item.GetComponentInChildren<Text>().color = Color.red;
                        }
                        else
                        {
                            item.GetComponentInChildren<Text>().color = new Color(46 / 255f, 45 / 255f, 45 / 255f);
                        }
                    });
            });
            GameMain.GetInstance().Model = model;
            _touchControlObj.InitCamera();
            _loadingObj.SetActive(false);
            asset.Dispose();
        }

        Resources.UnloadUnusedAssets();
    }

    private IEnumerator OutDoorModelInit(string modelFileName)
    {
        // Loads the outdoor model from its bundle and then starts LoadModelScene, so the house
        // only loads after the outdoor model is in place.
        var fileUrl = Application.persistentDataPath + "/Model/" + modelFileName;
        print("file://" + Application.persistentDataPath + "/Model/" +
              modelFileName);
        var asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();

            var file = new FileInfo(fileUrl)
            {
            };
            file.Delete();
            yield break;
        }
        else
        {
            AssetBundle assetBundle;
            if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
            {
                assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
            }
            else
            {
                assetBundle = asset.assetBundle;
                GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl),
                    assetBundle);
            }

            print("aaaaaaaaaaaaa");
            var request = assetBundle.LoadAssetAsync("Model",
                typeof(GameObject));
            yield return request;
            // The previous outdoor instance, if any, is destroyed only after the new asset has
            // loaded.
            if (_aroundModelObj)
            {
                Destroy(_aroundModelObj);
                _aroundModelObj = null;
            }

            GameObject aroundModel = Instantiate(request.asset) as GameObject;
            if (_groundPlaneStageObj)
            {
                aroundModel.transform.parent = _groundPlaneStageObj.transform;
                aroundModel.SetActive(false);
                aroundModel.transform.localScale = Vector3.one * 0.01f;
            }
            else
            {
                aroundModel.transform.localScale = Vector3.one;
            }

            _aroundModelObj = aroundModel;
            if (_aroundModelObj.GetComponent<OutdoorModel>())
            {
                _aroundModelObj.GetComponent<OutdoorModel>()._logoObj.GetComponent<MeshRenderer>()
                        .material.mainTexture =
                    gameObject.GetComponent<HouseLogo>()._houseLogo;
                Camera.main.GetComponent<Skybox>().material = _aroundModelObj.GetComponent<OutdoorModel>()._skybox;
            }

            aroundModel.transform.name = GameMain.GetInstance().OutDoorModelId;
            string modelAssetBundleName = GameMain.GetInstance().OpenProjectId + ".uphom";
            if (ISModelAssetExists(Application.persistentDataPath + "/Model/", modelAssetBundleName))
            {
                StartCoroutine(LoadModelScene(modelAssetBundleName));
            }

            asset.Dispose();
        }

        Resources.UnloadUnusedAssets();
    }

    //选择材料分类
    public void BtnSellectMeshesCategoryOnClicked(Toggle toggle)
    {
        // Tapping a different group selects its first renderer, and tapping the same group moves
        // to the next one and wraps at the group size. The outline moves from the old renderer to
        // the new one, and materials are then loaded for it.
        var materialType = toggle.GetComponent<MeshesCategory>().name;
        print(materialType);
        if (materialType != _meshMaterialKey)
        {
            _meshMaterialIndex = 0;
            _meshMaterialKey = materialType;
        }
        else
        {
            _meshMaterialIndex++;
            // For a group of 3, the index goes 0, 1, 2 and then back to 0.
            if (_meshMaterialIndex >= _meshRenderes[_meshMaterialKey].Count)
            {
                _meshMaterialIndex = 0;
            }
        }

        if (GameMain.GetInstance().Model)
        {
            if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
            {
                //将之前有材质的设置到之前的材质
                if (_sellectMeshRenderObj && (_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials[2].name == "outline (Instance)"))
                {
                    var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials;
                    materials[2] = _normalMaterial;
                    _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials = materials;
                }
                _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex].gameObject;
                //设置选择模型mesh渲染器材质为普法材质
                var materials1 = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials;
                materials1[2] = _outlineMaterial;
                _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials = materials1;
                BtnSellectMaterial(_sellectMeshRenderObj);
            }
        }
        else
        {
            _sellectMeshRenderObj = null;
            _pingFaMaterialPanelObj.SetActive(false);
            _systemMaterialPanelObj.SetActive(false);
            _myMaterialPanelObj.SetActive(false);
            _outdoorPanelObj.SetActive(false);
            _vrPanelObj.SetActive(false);
        }
    }

    //选择材料分类
    public void BtnSellectMeshesCategoryMyMaterialOnClicked(Toggle toggle)
    {
        // Same cycling and outline swap as the system-material handler, but it only shares the
        // renderer through SellectedChangeMesh and loads no list.
        var materialType = toggle.GetComponent<MeshesCategory>().name;
        if (materialType != _meshMaterialKey)
        {
            _meshMaterialIndex = 0;
            _meshMaterialKey = materialType;
        }
        else
        {
            _meshMaterialIndex++;
            if (_meshMaterialIndex >= _meshRenderes[_meshMaterialKey].Count)
            {
                _meshMaterialIndex = 0;
            }
        }

        if (GameMain.GetInstance().Model)
        {
            if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
            {
                //将之前有材质的设置到之前的材质
                if (_sellectMeshRenderObj && (_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials[2].name == "outline (Instance)"))
                {
                    var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials;
                    materials[2] = _normalMaterial;
                    _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials = materials;
                }

                _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex].gameObject;
                //设置选择模型mesh渲染器材质为普法材质
                var materials1 = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials;
                materials1[2] = _outlineMaterial;
                _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials = materials1;
                GameMain.GetInstance().SellectedChangeMesh = _sellectMeshRenderObj;
            }
        }
        else
        {
            _sellectMeshRenderObj = null;
            _pingFaMaterialPanelObj.SetActive(false);
            _systemMaterialPanelObj.SetActive(false);
            _myMaterialPanelObj.SetActive(false);
            _outdoorPanelObj.SetActive(false);
            _vrPanelObj.SetActive(false);
        }
    }

    //选择材料分类
    public void BtnSellectMeshesCategoryPingFaOnClicked(Toggle toggle)
    {
        // Same cycling and outline swap, then chooses the PingFa sub-panel by material count:
        // fewer than four shows the first, four or more shows the second.
        var materialType = toggle.GetComponent<MeshesCategory>().name;
        print(materialType);
        if (materialType != _meshMaterialKey)
        {
            _meshMaterialIndex = 0;
            _meshMaterialKey = materialType;
        }
        else
        {
            _meshMaterialIndex++;
            if (_meshMaterialIndex >= _meshRenderes[_meshMaterialKey].Count)
            {
                _meshMaterialIndex = 0;
            }
        }

        if (GameMain.GetInstance().Model)
        {
            if (_meshRenderes[_meshMaterialKey][_meshMaterialIndex])
            {
                //将之前有材质的设置到之前的材质
                if (_sellectMeshRenderObj && (_sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials[2].name == "outline (Instance)"))
                {
                    var materials = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials;
                    materials[2] = _normalMaterial;
                    _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials = materials;
                }

                _sellectMeshRenderObj = _meshRenderes[_meshMaterialKey][_meshMaterialIndex].gameObject;
                //设置选择模型mesh渲染器材质为普法材质
                var materials1 = _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials;
                materials1[2] = _outlineMaterial;
                _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                    .materials = materials1;
                GameMain.GetInstance().SellectedChangeMesh = _sellectMeshRenderObj;
                //根据材质编号显示设置界面
                if (_sellectMeshRenderObj && _sellectMeshRenderObj.GetComponent<MeshRenderer>()
                        .materials.Length <
                    4)
                {
                    _pingFaMaterialPanelObj_panel.SetActive(true);
                    _pingFaMaterialPanelObj_panel1.SetActive(false);
                }
                else
                {
                    _pingFaMaterialPanelObj_panel.SetActive(false);
                    _pingFaMaterialPanelObj_panel1.SetActive(true);
                }
            }
        }
        else
        {
            _sellectMeshRenderObj = null;
            _pingFaMaterialPanelObj.SetActive(false);
            _systemMaterialPanelObj.SetActive(false);
            _myMaterialPanelObj.SetActive(false);
            _outdoorPanelObj.SetActive(false);
            _vrPanelObj.SetActive(false);
        }
    }

    private bool ISModelAssetExists(string modelAssetPath, string fileName)
    {
        // Creates the folder as a side effect, so later writes into it find it. The check is only
        // whether the file exists.
        if (!Directory.Exists(modelAssetPath))
        {
            Directory.CreateDirectory(modelAssetPath);
        }

        print(modelAssetPath + "//" + fileName);
        var path = new FileInfo(modelAssetPath + "//" + fileName);
        if (!path.Exists)
        {
            Debug.Log(fileName + "模型Asset未下载");
            return false;
        }

        return true;
    }

    public void BtnSwitchOrientationOnClicked()
    {
        // Any orientation other than portrait switches back to portrait.
        if (Screen.orientation == ScreenOrientation.Portrait)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }
    }

    public void BtnCloseOnClicked()
    {
        _quitTipsObj.SetActive(true);
    }

    public void BtnQuitCancelOnClicked()
    {
        _quitTipsObj.SetActive(false);
    }

    public void BtnQuitComfirmOnClicked()
    {
        // Resets the material scale, destroys root objects in "Scene" that carry a
        // LightProbeGroup, and then loads Menu in single mode, which replaces the loaded scenes.
        GameMain.GetInstance().MaterialScale = 1f;
        Scene lastScene = SceneManager.GetSceneByName("Scene");
        foreach (var o in lastScene.GetRootGameObjects())
        {
            print(o.name);
            //材质镜面反射探针剔除。避免测试时出现黑色模型
            if (o.GetComponent<LightProbeGroup>())
            {
                Destroy(o);
            }
        }

        SceneManager.LoadScene("Menu");
    }

    //隐藏显示整个屏幕UI
    public void BtnWholeScreenToggleOnClicked(GameObject o)
    {
        // The toggle is read per element, so all elements move in the same direction.
        foreach (var hideUI in _wholeScreenHideUI)
        {
            if (o.GetComponent<Toggle>().isOn)
            {
                hideUI.GetComponent<TweenPosition>().PlayForward();
            }
            else
            {
                hideUI.GetComponent<TweenPosition>().PlayReverse();
            }
        }
    }

    public void BtnSliderLightOnValueChanged(Slider o)
    {
        _lightObj.intensity = o.value;
    }

    public void BtnSliderMaterialScaleOnValueChanged(Slider o)
    {
        // The slider is inverted: a value of 0.25 gives a scale of 0.75.
        GameMain.GetInstance().MaterialScale = 1 - o.value;
    }

    public void BtnChangeMainTextureOffsetLeft()
    {
        // Each press shifts the selected renderer's offset by 0.1, and only when a model and a
        // selected renderer with FurnitureResourceInfoMeshRender exist.
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().MainTextureOffsetChangeLeft(0.1f);
        }
    }

    public void BtnChangeMainTextureOffsetUp()
    {
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().MainTextureOffsetChangeUp(0.1f);
        }
    }

    public void BtnChangeMainTextureTilingChange(float scale)
    {
        // Passes the scale on to the selected renderer under the same guard as the offset buttons.
        if (GameMain.GetInstance().Model && GameMain.GetInstance().SellectedChangeMesh && GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>())
        {
            GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().MainTextureTilingChange(scale);
        }
    }

    /// <summary>
    /// 取消步骤
    /// </summary>
    public void BtnCancelStep()
    {
        // Undoes one material step. An entry with an ID reloads that system material from its
        // bundle. An entry without an ID rebuilds the renderer with three slots and copies the
        // saved material into slot 0. The popped entry is not kept, so a step cannot be redone.
        if (GameMain.stackMaterials.Count == 0)
        {
            return;
        }

        var material = GameMain.stackMaterials.Pop();
        print(GameMain.stackMaterials.Count);
        if (!string.IsNullOrEmpty(material.id))
        {
            // meshRenderIndex must be a valid index into the current model's
            // _furnitureMeshRenderer.
            StartCoroutine(FurnitureMaterialInit(material.id, material.title,
                GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer[
                    material.meshRenderIndex]
                    .gameObject));
        }
        else
        {
            var meshRender = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                ._furnitureMeshRenderer[
                    material.meshRenderIndex].gameObject;
            var materials = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()
                ._furnitureMeshRenderer[
                    material.meshRenderIndex].materials;

            // Only the first three slots are kept, so a fourth slot added by FurnitureMaterialInit
            // is dropped.
            var newMaterial = new Material[3];
            for (var i = 0; i < 3; i++)
            {
                newMaterial[i] = materials[i];
            }

            newMaterial[0].CopyPropertiesFromMaterial(material.material);

            meshRender.GetComponent<MeshRenderer>().materials = newMaterial;
            meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex =
                material.id;
            meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle =
                material.title;
            meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex =
                "";
        }
    }

    /// <summary>
    /// Takes a full file path and only checks that the file exists; unlike ISModelAssetExists it
    /// creates no folder.
    /// </summary>
    private bool ISMyMaterialAssetExists(string item)
    {
        var path = new FileInfo(item);
        if (!path.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clears every series entry except the first, resets the init flag, and loads materials again
    /// for the highlighted renderer, so a renderer must be selected.
    /// </summary>
    public void BtnReinitMaterialListOnlicked()
    {
        //销毁第一个系列以外的系列列表
        for (var i = 1; i < _materialSeriesObj.GetComponent<ScrollRect>().content.transform.childCount; i++)
        {
            Destroy(_materialSeriesObj.GetComponent<ScrollRect>().content.transform.GetChild(i).gameObject);
        }

        _systemMaterialInit = false;
        BtnSellectMaterial(_sellectMeshRenderObj);
    }

    public void BtnCloseReloadModelLoadingOnClicked()
    {
        _reloadModelLoadingObj.SetActive(false);
    }
}
