/*
 * Runs the panorama list screen. Opening it hides the material panels and fills two horizontally
 * scrolling grids of VrGrid cells: one for ordinary panoramas and one for 360 panoramas. Online,
 * the lists come from the server and are cached as JSON in PlayerPrefs per user; offline, that
 * cache is used instead. Clicking a cell copies its fields into the VrCode panel. Deleting goes
 * through a confirm dialog whose button is rebound to the chosen cell, and the list is reloaded on
 * success.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class VrGridControl : MonoBehaviour
{
    public GameObject _vrListPanelObj;

    public GameObject _vrListGridObj;

    public GameObject _vrList360GridObj;

    public GameObject _vrCodePanelObj;

    /// <summary>
    /// Confirm dialog and button for deleting an ordinary panorama. The button's listener is
    /// replaced each time the dialog opens.
    /// </summary>
    public GameObject _deleteMyVrTipsObj;
    public GameObject _btnDeleteMyVrComfirmObj;

    /// <summary>
    /// Same dialog and button pair for 360 entries.
    /// </summary>
    public GameObject _deleteMyVr360TipsObj;
    public GameObject _btnDeleteMyVr360ComfirmObj;

    public VrCode _vrCodeObj;

    /// <summary>
    /// Its _panoramicType is set to 1 or 2 when a cell is clicked, which tells ordinary entries
    /// from 360 entries.
    /// </summary>
    public PanoramicTip _panoramicTipObj; //全景提示框

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }


    /// <summary>
    /// Reads MaterialControl from this same GameObject, so both components must sit on one object.
    /// The material panels are hidden before the list panel is shown and filled.
    /// </summary>
    public void BtnVrGridOnClicked()
    {
        print("aaaaaa");

        //主界面的方案专场菜单

        gameObject.GetComponent<MaterialControl>()._pingFaMaterialPanelObj.SetActive(false);

        gameObject.GetComponent<MaterialControl>()._systemMaterialPanelObj.SetActive(false);

        gameObject.GetComponent<MaterialControl>()._myEffectPanelObj.SetActive(false);
        gameObject.GetComponent<MaterialControl>()._myMaterialPanelObj.SetActive(false);
        gameObject.GetComponent<MaterialControl>()._outdoorPanelObj.SetActive(false);


        _vrListPanelObj.gameObject.SetActive(true);
        print("bbbb");

        InitVrList();
    }
    private void InitVrList()
    {
        // Online, the lists are reloaded from the server; offline, the JSON that GetVrList last
        // cached for this user is used. With no ordinary cache, nothing is loaded and the grids
        // keep their previous contents.
        if (GameMain.CheckInternet())

            StartCoroutine(GetVrList());
        else
        {
            var vrs = PlayerPrefs.GetString(string.Format("VR_{0}", PlayerPrefs.GetString("UserId")));

            var vrs_360 = PlayerPrefs.GetString(string.Format("VR_360_{0}", PlayerPrefs.GetString("UserId")));


            if (!string.IsNullOrEmpty(vrs))
            {
                print(vrs);
                var panoramicList = Json.Deserialize(vrs) as List<object>;
                var panoramic360List = Json.Deserialize(vrs_360) as List<object>;


                VrGridLoad(panoramicList, panoramic360List);
            }
        }
    }
    private IEnumerator GetVrList()
    {
        // Requests page 1 with 1000 rows, so one request returns the whole list up to that size.
        // planId, panoramic_type and houseid come from GameMain state.
        var url =
            string.Format("{0}/app/fangan/list_fangan_panoramic.php?userid={1}&planId={2}&page={3}&rows={4}&panoramic_type={5}&houseid={6}",
                UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), GameMain.GetInstance().EffectId, 1,
                1000, GameMain._panoramicType,GameMain.GetInstance().OpenProjectId);
        print(url);

        var www_instance = UnityWebRequest.Get(url);

        yield return www_instance.SendWebRequest();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            var data = Encoding.UTF8.GetString(
                www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(data);
            var dic = Json.Deserialize(data) as Dictionary<string, object>;
            // A body of "1" means success. "0" logs msg and leaves the grids and cache untouched,
            // and any other value does nothing.
            var state = dic["body"].ToString().Trim();
            if (state == "0")
            {
                Debug.Log("获取全景列表失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (state == "1")
            {
                Debug.Log("获取全景列表成功");


                // Caches both lists under VR_<UserId> and VR_360_<UserId>, the keys InitVrList
                // reads when offline.
                PlayerPrefs.SetString(string.Format("VR_{0}", PlayerPrefs.GetString("UserId")),
                    Json.Serialize(dic["rows"]));
                

                PlayerPrefs.SetString(string.Format("VR_360_{0}", PlayerPrefs.GetString("UserId")),
                    Json.Serialize(dic["rows_360"]));
                // Round-trips through JSON so the lists handed to VrGridLoad come from
                // Json.Deserialize as List<object>, the same way the offline path builds them.
                var panoramicList = Json.Deserialize(Json.Serialize(dic["rows"])) as List<object>;

                var panoramic360List = Json.Deserialize(Json.Serialize(dic["rows_360"])) as List<object>;
             
               print(dic["rows"]);
                VrGridLoad(panoramicList ,panoramic360List);
            }
        }
    }

    private void VrGridLoad(List<object> panoramicList, List<object> panoramic360List)
    {
        print(panoramicList.Count);

        print(panoramic360List.Count);

        // InitList is given the entry count and a callback that binds a cell to the entry at its
        // index.
        var horizonalGrid = _vrListGridObj.GetComponent<UIHorizontal>();


        horizonalGrid.InitData();

        horizonalGrid.InitList(panoramicList.Count, (item, index) =>
        {

            // Listeners are cleared first so a cell bound more than once gets one click handler,
            // not one per binding.
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            // Each entry must carry itemid, title, imgurl, panoramicCode, material_class,
            // my_material_class and websiteurl; a missing key throws inside the callback.
            var dic = panoramicList[index] as Dictionary<string, object>;
            item.name = index.ToString();

            item.GetComponent<VrGrid>().ID = dic["itemid"].ToString().Trim();
            item.GetComponent<VrGrid>()._inputTitleObj.text = dic["title"].ToString().Trim();

            item.GetComponent<VrGrid>()._imgUrl = dic["imgurl"].ToString().Trim();

            item.GetComponent<VrGrid>()._panoramicCode = dic["panoramicCode"].ToString().Trim();

            item.GetComponent<VrGrid>()._material_class = dic["material_class"].ToString().Trim();
            item.GetComponent<VrGrid>()._my_material_class = dic["my_material_class"].ToString().Trim();
            item.GetComponent<VrGrid>()._websiteUrl = dic["websiteurl"].ToString().Trim();

            


            // The handler reads the cell's VrGrid fields when clicked, not when bound. It sets
            // type 1 first so the tip knows this is an ordinary panorama.
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
               
                _panoramicTipObj._panoramicType = 1;
                BtnSellectVRCode(item.gameObject);
                });

            // Image errors are swallowed so the cell keeps the data and click handler already set
            // above.
            try
            {
                item.GetComponent<VrGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }
        });





        var horizonal360Grid = _vrList360GridObj.GetComponent<UIHorizontal>();


        horizonal360Grid.InitData();


        horizonal360Grid.InitList(panoramic360List.Count, (item, index) =>
        {
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            var dic = panoramic360List[index] as Dictionary<string, object>;
            item.name = index.ToString();

            item.GetComponent<VrGrid>().ID = dic["itemid"].ToString().Trim();
            item.GetComponent<VrGrid>()._inputTitleObj.text = dic["title"].ToString().Trim();

            item.GetComponent<VrGrid>()._imgUrl = dic["imgurl"].ToString().Trim();

            // 360 entries take their code from panoramic360Code instead of panoramicCode.
            item.GetComponent<VrGrid>()._panoramicCode = dic["panoramic360Code"].ToString().Trim();

            item.GetComponent<VrGrid>()._material_class = dic["material_class"].ToString().Trim();
            item.GetComponent<VrGrid>()._my_material_class = dic["my_material_class"].ToString().Trim();
            item.GetComponent<VrGrid>()._websiteUrl = dic["websiteurl"].ToString().Trim();


            item.GetComponent<Button>().onClick.AddListener(() =>
            {

                // Type 2 marks a 360 entry for the tip.
                _panoramicTipObj._panoramicType = 2;
                BtnSellectVRCode(item.gameObject);


            });

            try
            {
                item.GetComponent<VrGrid>().InitImg();
            }
            catch (System.Exception)
            {
            }
        });
    }

    /// <summary>
    /// Because the confirm listener is replaced each time, confirming deletes only the cell that
    /// opened the dialog most recently.
    /// </summary>
    public void BtnOpenDeleteVrCodeTipsOnClicked(Transform item)
    {
        _deleteMyVrTipsObj.SetActive(true);

        _btnDeleteMyVrComfirmObj.GetComponent<Button>().onClick.RemoveAllListeners();
        _btnDeleteMyVrComfirmObj.GetComponent<Button>().onClick.AddListener(() =>
        {


            BtnDeleteVROnClicked(item.gameObject);
        });
    }

    public void BtnDeleteVROnClicked(GameObject o)
    {
        // Offline, the cell's no-internet marker is shown and nothing is sent.
        if (GameMain.CheckInternet()) StartCoroutine(DeleteVr(o));
        else
        {
            o.GetComponent<VrGrid>()._unInternetObj.SetActive(true);
        }
    }

    public void BtnCloseDeleteVrCodeTipsOnClicked()
    {
        _deleteMyVrTipsObj.SetActive(false);
    }

    private IEnumerator DeleteVr(GameObject o)
    {
        // Deletes by the cell's ID. On "1" the list is reloaded and the dialog closed; on "0" the
        // dialog stays open and msg is logged.
        var url =
            string.Format("{0}/app/fangan/del_fangan_panoramic.php?userid={1}&itemid={2}",
                UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), o.GetComponent<VrGrid>().ID);
        print(url);

        var www_instance = UnityWebRequest.Get(url);

        yield return www_instance.SendWebRequest();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            var data = Encoding.UTF8.GetString(
                www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(data);
            var dic = Json.Deserialize(data) as Dictionary<string, object>;
            var state = dic["body"].ToString().Trim();
            if (state == "0")
            {
                Debug.Log("删除全景失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (state == "1")
            {
                Debug.Log("删除全景成功");
                InitVrList();
                BtnCloseDeleteVrCodeTipsOnClicked();
            }
        }
    }

    /// <summary>
    /// Same confirm flow as for ordinary entries, bound to the 360 dialog and the 360 delete
    /// endpoint.
    /// </summary>
    public void BtnOpenDeleteVr360CodeTipsOnClicked(Transform item)
    {
        _deleteMyVr360TipsObj.SetActive(true);

        _btnDeleteMyVr360ComfirmObj.GetComponent<Button>().onClick.RemoveAllListeners();
        _btnDeleteMyVr360ComfirmObj.GetComponent<Button>().onClick.AddListener(() =>
        {


            BtnDeleteVR360OnClicked(item.gameObject);
        });
    }

    public void BtnCloseDeleteVr360CodeTipsOnClicked()
    {
        _deleteMyVr360TipsObj.SetActive(false);
    }

    public void BtnDeleteVR360OnClicked(GameObject o)
    {
        if (GameMain.CheckInternet()) StartCoroutine(DeleteVr360(o));
        else
        {
            o.GetComponent<VrGrid>()._unInternetObj.SetActive(true);
        }
    }

    private IEnumerator DeleteVr360(GameObject o)
    {
        var url =
            string.Format("{0}/app/fangan/del_fangan_360.php?userid={1}&itemid={2}",
                UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), o.GetComponent<VrGrid>().ID);
        print(url);

        var www_instance = UnityWebRequest.Get(url);

        yield return www_instance.SendWebRequest();
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            var data = Encoding.UTF8.GetString(
                www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);
            print(data);
            var dic = Json.Deserialize(data) as Dictionary<string, object>;
            var state = dic["body"].ToString().Trim();
            if (state == "0")
            {
                Debug.Log("删除全景失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (state == "1")
            {
                Debug.Log("删除全景成功");
                InitVrList();
                BtnCloseDeleteVr360CodeTipsOnClicked();
            }
        }
    }

    /// <summary>
    /// Fields are copied across under different names: the cell's panorama code becomes the panel's
    /// _imgUrl, and its preview URL becomes _mainTexUrl. The panel is shown only after all fields
    /// are set.
    /// </summary>
    public void BtnSellectVRCode(GameObject o)
    {
        _vrCodeObj.ID = o.GetComponent<VrGrid>().ID;

      _vrCodeObj._imgUrl  = o.GetComponent<VrGrid>()._panoramicCode   ;

     _vrCodeObj._material_class = o.GetComponent<VrGrid>()._material_class;
     _vrCodeObj._my_material_class = o.GetComponent<VrGrid>()._my_material_class;

     _vrCodeObj._mainTexUrl = o.GetComponent<VrGrid>()._imgUrl;
_vrCodeObj._websiteUrl = o.GetComponent<VrGrid>()._websiteUrl;

     _vrCodePanelObj.gameObject.SetActive(true);



    }

    public void BtnCloseVrCodePanelOnClicked()
    {
        _vrCodePanelObj.gameObject.SetActive(false);
    }


    public void BtnCloseVrListPanelOnClicked()
    {
        print("aaaaaaaaa");
        _vrListPanelObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// The two grids are exclusive: each button shows one and hides the other.
    /// </summary>
    public void BtnOpenVrListScrollViewOnClicked()
    {
        _vrListGridObj.SetActive(true);
        _vrList360GridObj.SetActive(false);
    }
    public void BtnOpenVrList360ScrollViewOnClicked()
    {
        _vrListGridObj.SetActive(false);
        _vrList360GridObj.SetActive(true);
    }


}
