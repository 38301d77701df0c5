/*
 * Builds a shareable poster for the current panorama and shares links and images through ShareSDK.
 * A create-poster button picks a title, collects material item ids, and starts GetMaterialInfo.
 * GetMaterialInfo queries two server lists, fills the scroll content with two-column material
 * grids, a code image and an optional footer, then starts TakeMainTex to capture the main
 * screenshot. Save and share both slice the scrolling poster into screen captures, passing each
 * one through the shared returnedTexture field, then join them with MergeImage. Sharing reads
 * titles, ids and URLs from either ScreenshotCapture360 or Panoramic360Control, depending on the
 * panoramic type flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// ShareSDK, MobSDK, ScreenshotCapture360 and Panoramic360Control are all fetched with GetComponent
/// from this same GameObject, so they must sit beside this component.
/// </summary>
public class PosterControl : MonoBehaviour
{
    public MaterialControl _materialControlObj;
    /// <summary>
    /// Hidden while the main screenshot is read and shown again afterwards, so it does not appear
    /// in the captured pixels.
    /// </summary>
    public GameObject _uiRootObj;
    /// <summary>
    /// The poster panel; its RectTransform height is the slice height used when the poster is
    /// captured in pieces.
    /// </summary>
    public GameObject _posterUIObj;
    /// <summary>
    /// Scroll content that receives the instantiated grids, code and footer; closing the poster
    /// destroys every child from index 2 on.
    /// </summary>
    public GameObject _contentObj;
    public PanoramicTip _panoramicTipObj;
    public InputField _inputTitleObj;
    public Text _lblDateObj;
    public Image _mainTexPanelObj;
    public Image _mainTexObj;
    public Image _panoramicCodeObj;

    public GameObject _btnCloseObj;
    public GameObject _btnSavePosterObj;
    public GameObject _btnSharePosterObj;
    public GameObject _permissionTipsObj;
    public GameObject _saveScreenshotSuccessTipsObj;

    private ShareSDK ssdk;

    public MobSDK mobsdk;

    /// <summary>
    /// Data source for the VR-panel paths: packed material strings, code sprite, id and URLs.
    /// </summary>
    public VrCode _vrCodeObj;
    
    // Use this for initialization
    void Start () {
        // Sets the share callback once; every later ShareContent or ShowPlatformList call on ssdk
        // reports through ShareResultHandler.
        ssdk = this.gameObject.GetComponent<ShareSDK>();
        ssdk.shareHandler = ShareResultHandler;
       
        mobsdk = this.gameObject.GetComponent<MobSDK>();
        //合规化mob sdk
        mobsdk.submitPolicyGrantResult(true);

    }

    // Update is called once per frame
    void Update () {

    }

    /// <summary>
    /// Fills the poster header and starts GetMaterialInfo with dictionaries that the active
    /// panoramic component already holds.
    /// </summary>
    public void BtnCreatPosterOnClicked()
    {
        // A non-empty material title wins; otherwise the name input of the active panoramic
        // component is used, with type 1 selecting ScreenshotCapture360 and any other value
        // selecting Panoramic360Control.
        if (!string.IsNullOrEmpty(_materialControlObj._lblTitleObj.text))
        {
            _inputTitleObj.text = _materialControlObj._lblTitleObj.text;
        }
        else
        {
            if (_panoramicTipObj._panoramicType == 1)
            {
                _inputTitleObj.text = this.gameObject.GetComponent<ScreenshotCapture360>()._inputPanoramicNameObj.text;
            }
            else
            {
                _inputTitleObj.text = this.gameObject.GetComponent<Panoramic360Control>()._inputPanoramic360NameObj.text;
            }
            
        }
        // Formats the current local date with a four-digit year and two-digit month and day,
        // separated by dashes.
        _lblDateObj.text = System.DateTime.Now.ToString("yyyy-MM-dd");

        // The same type flag picks the component that supplies both material dictionaries and the
        // code sprite, so the title and the data come from one source.
        if (_panoramicTipObj._panoramicType == 1)
        {
            StartCoroutine(
                GetMaterialInfo(this.gameObject.GetComponent<ScreenshotCapture360>().materialClass,
                    this.gameObject.GetComponent<ScreenshotCapture360>().myMaterialClass,
                    this.gameObject.GetComponent<ScreenshotCapture360>()._panoramicCodeObj.sprite));
        }
        else
        {
            StartCoroutine(
                GetMaterialInfo(this.gameObject.GetComponent<Panoramic360Control>().materialClass,
                    this.gameObject.GetComponent<Panoramic360Control>().myMaterialClass,
                    this.gameObject.GetComponent<Panoramic360Control>()._panoramic360CodeObj.sprite));
        }

    }

    /// <summary>
    /// Same as BtnCreatPosterOnClicked, but the material dictionaries are parsed from _vrCodeObj
    /// strings and the code sprite is _vrCodeObj's main image.
    /// </summary>
    public void BtnCreatPosterFromVrPanleOnClicked()
    {
        if (!string.IsNullOrEmpty(_materialControlObj._lblTitleObj.text))
        {
            _inputTitleObj.text = _materialControlObj._lblTitleObj.text;
        }
        else if (_panoramicTipObj._panoramicType == 1)
        {
            _inputTitleObj.text = this.gameObject.GetComponent<ScreenshotCapture360>()._inputPanoramicNameObj.text;
        }
        else
        {
            _inputTitleObj.text = this.gameObject.GetComponent<Panoramic360Control>()._inputPanoramic360NameObj.text;
        }
        _lblDateObj.text = System.DateTime.Now.ToString("yyyy-MM-dd");

        // Parses a string of the form "key:a,b;key2:c" into a key-to-list map. For example,
        // "5:x,y;9:z" gives {5:[x,y], 9:[z]}.
        string materialClassStr = _vrCodeObj._material_class;
        Dictionary<string, List<string>> materialClassData = new Dictionary<string, List<string>>();
        foreach (string type in materialClassStr.Split(';'))
        {
            string[] item = type.Split(':');
            // A segment with no colon, such as an empty trailing segment, is skipped. In "5:a:b"
            // only "a" is kept, because only item[1] is read.
            if (item.Length > 1)
            {
                // A repeated key adds to the existing list, so "5:x;5:y" gives {5:[x,y]}. "5:"
                // adds one empty string to key 5.
                if (!materialClassData.ContainsKey(item[0]))
                {
                    materialClassData.Add(item[0],new List<string>());
                }

                foreach (string material in item[1].Split(','))
                {
                    materialClassData[item[0]].Add(material);
                }
            }
        }

        // Same parsing for the second packed string, giving the dictionary that is checked against
        // the personal material list.
        string myMaterialClassStr = _vrCodeObj._my_material_class;
        Dictionary<string, List<string>> myMaterialClassData = new Dictionary<string, List<string>>();
        foreach (string type in myMaterialClassStr.Split(';'))
        {
            string[] item = type.Split(':');
            if (item.Length > 1)
            {
                if (!myMaterialClassData.ContainsKey(item[0]))
                {
                    myMaterialClassData.Add(item[0], new List<string>());
                }

                foreach (string material in item[1].Split(','))
                {
                    myMaterialClassData[item[0]].Add(material);
                }
            }
        }

        // The keys of both dictionaries become the item ids sent to the server; the lists become
        // each grid's structure text.
        StartCoroutine(GetMaterialInfo(materialClassData,myMaterialClassData,_vrCodeObj._mainTexObj.sprite));

    }

    /// <summary>
    /// Runs as a coroutine: two sequential POST requests, then grid building, then the screenshot.
    /// A failed request only logs, and the poster is still built from whatever rows were collected.
    /// </summary>
    IEnumerator GetMaterialInfo(Dictionary<string, List<string>> materialClass, Dictionary<string, List<string>> myMaterialClass, Sprite panoramicCodeSprite)
    {
        //获取材质商品信息
        string itemidStr = "";
        int index = 0;
        // Joins the keys with commas and no trailing comma. Keys "12" and "40" give "12,40", and
        // an empty dictionary gives "".
        foreach (KeyValuePair<string, List<string>> kv in materialClass)
        {
            print(kv.Key);
            if (index != materialClass.Count - 1)
            {
                itemidStr += kv.Key + ",";
            }
            else
            {
                itemidStr += kv.Key;

            }
            index++;
        }
        print(itemidStr);

        List<object> newMaterial = new List<object>();
        // With no keys the request is skipped and newMaterial stays empty.
        if (materialClass.Count>0)
        {
            //服务器获取
            List<object> newmaterialinfo = new List<object>();
            string URL = string.Format("{0}/app/mall/list_material_info.php", UserActivation.GetInstance().ServiceRootURL);
            print(URL);
            WWWForm postData = new WWWForm();
            postData.AddField("itemid", itemidStr);
            using (UnityWebRequest www =
                UnityWebRequest.Post(URL, postData))
            {
                // Suspends the coroutine until the request completes; the using block disposes the
                // request once the response has been read.
                yield return www.Send();
                if (www.error != null)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    string data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
                    print(data);
                    Dictionary<string, object> jsonObject = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
                    // The "body" field is a status: "0" logs the "msg" field, "1" reads "rows",
                    // and any other value adds nothing.
                    string Status = jsonObject["body"].ToString().Trim();
                    //更新失败事件
                    if (Status == "0")
                    {
                        Debug.Log("获取方案模型更新失败");
                        Debug.Log(jsonObject["msg"].ToString().Trim());
                    }
                    else if (Status == "1")
                    {
                        Debug.Log("获取方案模型更新成功");
                        newmaterialinfo = jsonObject["rows"] as List<object>;
                        print(newmaterialinfo.Count);

                        for (int i = 0; i < newmaterialinfo.Count; i++)
                        {
                            Dictionary<string, object> materialRow = newmaterialinfo[i] as Dictionary<string, object>;
                            // Rows from this first list whose catid is 26 or 27 are dropped; all
                            // others are kept in server order.
                            if (materialRow["catid"].ToString().Trim()!="26" && materialRow["catid"].ToString().Trim() != "27")
                            {
                                newMaterial.Add(newmaterialinfo[i]);

                            }
                        }
                    }
                }
            }
        }

        string itemidMyStr = "";
        int indexMy = 0;
        foreach (KeyValuePair<string, List<string>> kv in myMaterialClass)
        {
            print(kv.Key);
            if (indexMy != myMaterialClass.Count - 1)
            {
                itemidMyStr += kv.Key + ",";
            }
            else
            {
                itemidMyStr += kv.Key;

            }
            indexMy++;
        }
        print(itemidMyStr);

        // Rows from this second list are appended after the first list's rows with no filtering,
        // so they fill the later grid slots.
        if (myMaterialClass.Count > 0)
        {
            //服务器获取
            List<object> newmaterialinfo = new List<object>();
            string URL = string.Format("{0}/app/house/list_my_material_info.php", UserActivation.GetInstance().ServiceRootURL);
            print(URL);
            WWWForm postData = new WWWForm();
            postData.AddField("itemid", itemidMyStr);
            using (UnityWebRequest www =
                UnityWebRequest.Post(URL, postData))
            {
                yield return www.Send();
                if (www.error != null)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    string data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
                    print(data);
                    Dictionary<string, object> jsonObject = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
                    string Status = jsonObject["body"].ToString().Trim();
                    //更新失败事件
                    if (Status == "0")
                    {
                        Debug.Log("获取方案模型更新失败");
                        Debug.Log(jsonObject["msg"].ToString().Trim());
                    }
                    else if (Status == "1")
                    {
                        Debug.Log("获取方案模型更新成功");
                        newmaterialinfo = jsonObject["rows"] as List<object>;
                        print(newmaterialinfo.Count);

                        newMaterial.AddRange(newmaterialinfo);
                    }
                }
            }
        }

        // Each grid holds rows 2i and 2i+1, and passes where 2i is not below Count do nothing.
        // With 5 rows, i=0..2 create 3 grids, and the third has only its left half filled and
        // activated.
        for (int i = 0; i <= newMaterial.Count; i++)
        {
            if (2 * i < newMaterial.Count)
            {
                GameObject posterMaterialGrid = Instantiate(Resources.Load("PosterMaterialGrid")) as GameObject;
                posterMaterialGrid.transform.parent = _contentObj.transform;
                posterMaterialGrid.transform.GetComponent<RectTransform>().localScale = Vector3.one;
                // Each row must carry itemid, thumb, thumb_md5, title and sername, because they
                // are read by indexer without a key check.
                Dictionary<string, object> leftRow = newMaterial[2 * i] as Dictionary<string, object>;

                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._materialIndex =
                    leftRow["itemid"].ToString().Trim();
                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._imgUrl =
                        leftRow["thumb"].ToString().Trim();
                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._imgMD5 =
                    leftRow["thumb_md5"].ToString().Trim();
                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._lblTitleObj.text =
                    leftRow["title"].ToString().Trim();
                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._lblSeriesNameObj.text =
                    leftRow["sername"].ToString().Trim();
                string structureString = "";
                // A row that has a catid key is looked up in materialClass, any other in
                // myMaterialClass. A matching list is comma-joined, so [a,b] gives "a,b"; an id
                // with no match leaves the text empty.
                if (leftRow.ContainsKey("catid"))
                {
                    if (materialClass.ContainsKey(leftRow["itemid"].ToString().Trim()))
                    {
                        int structureIndex = 0;
                        foreach (string itemStr in materialClass[leftRow["itemid"].ToString().Trim()])
                        {
                            if (structureIndex != materialClass[leftRow["itemid"].ToString().Trim()].Count - 1)
                            {
                                structureString += itemStr + ",";
                            }
                            else
                            {
                                structureString += itemStr;

                            }
                            structureIndex++;
                        }
                    }

                }
                else
                {
                    if (myMaterialClass.ContainsKey(leftRow["itemid"].ToString().Trim()))
                    {
                        int structureIndex = 0;
                        foreach (string itemStr in myMaterialClass[leftRow["itemid"].ToString().Trim()])
                        {
                            if (structureIndex != myMaterialClass[leftRow["itemid"].ToString().Trim()].Count - 1)
                            {
                                structureString += itemStr + ",";
                            }
                            else
                            {
                                structureString += itemStr;

                            }
                            structureIndex++;
                        }
                    }
                }

                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft._lblStructureObj.text = structureString;
                posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridLeft.gameObject.SetActive(true);

                // The right half is filled only when an odd-indexed row exists; otherwise it is
                // left as the prefab provides it.
                if (2 * i + 1 < newMaterial.Count)
                {
                    Dictionary<string, object> rightRow = newMaterial[2 * i + 1] as Dictionary<string, object>;

                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight._materialIndex =
                        rightRow["itemid"].ToString().Trim();
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight._imgUrl =
                        rightRow["thumb"].ToString().Trim();
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight._imgMD5 =
                        rightRow["thumb_md5"].ToString().Trim();
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight._lblTitleObj.text =
                        rightRow["title"].ToString().Trim();
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight._lblSeriesNameObj.text =
                        rightRow["sername"].ToString().Trim();
                    string structureString1 = "";
                    if (rightRow.ContainsKey("catid"))
                    {
                        if (materialClass.ContainsKey(rightRow["itemid"].ToString().Trim()))
                        {
                            int structureIndex1 = 0;
                            foreach (string itemStr in materialClass[rightRow["itemid"].ToString().Trim()])
                            {
                                if (structureIndex1 != materialClass[rightRow["itemid"].ToString().Trim()].Count - 1)
                                {
                                    structureString1 += itemStr + ",";
                                }
                                else
                                {
                                    structureString1 += itemStr;

                                }
                                structureIndex1++;
                            }
                        }

                    }
                    else
                    {
                        if (myMaterialClass.ContainsKey(rightRow["itemid"].ToString().Trim()))
                        {
                            int structureIndex1 = 0;
                            foreach (string itemStr in myMaterialClass[rightRow["itemid"].ToString().Trim()])
                            {
                                if (structureIndex1 != myMaterialClass[rightRow["itemid"].ToString().Trim()].Count - 1)
                                {
                                    structureString1 += itemStr + ",";
                                }
                                else
                                {
                                    structureString1 += itemStr;

                                }
                                structureIndex1++;
                            }
                        }
                    }
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight
                            ._lblStructureObj.text = structureString1;
                    posterMaterialGrid.GetComponent<PosterMaterial>()._posterMaterialGridRight.gameObject
                        .SetActive(true);
                }
            }
        }

        // The code and footer are parented after the grids, so they follow them in the content's
        // child order.
        GameObject posterCode = Instantiate(Resources.Load("PosterCode")) as GameObject;
        posterCode.transform.parent = _contentObj.transform;
        posterCode.transform.GetComponent<RectTransform>().localScale = Vector3.one;
        posterCode.GetComponentInChildren<Image>().sprite = panoramicCodeSprite;

        // The footer prefab is added only when the "PosterBottom" preference holds a non-empty
        // string.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("PosterBottom")))
        {
            GameObject posterBottom = Instantiate(Resources.Load("PosterBottom")) as GameObject;
            posterBottom.transform.parent = _contentObj.transform;
            posterBottom.transform.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        // The UI root must be hidden before TakeMainTex reads the frame; TakeMainTex turns it back
        // on and then opens the poster panel.
        _uiRootObj.SetActive(false);
        StartCoroutine(TakeMainTex());

    }

    /// <summary>
    /// Waits for the end of the frame so that ReadPixels reads the fully rendered frame with the UI
    /// root hidden.
    /// </summary>
    IEnumerator TakeMainTex()
    {
        yield return new WaitForEndOfFrame();

        // Reads a full-width band that starts 350 pixel rows up and is 470 rows shorter than the
        // screen. On a 1080x1920 screen that is 1080x1450.
        Texture2D tex = new Texture2D(Screen.width, Screen.height - 120 - 350, TextureFormat.RGB24, false); //创建一个texture2d
        tex.ReadPixels(new Rect(0, 350, Screen.width, Screen.height - 120 - 350), 0, 0);
        tex.Apply();
        _mainTexObj.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

        // Keeps the aspect ratio at a fixed width of 1280. 1450/1080 is about 1.343, giving
        // 1280x1718.5, and the panel is 1360 wide and 1718.5*1.038, about 1783.8, high.
        float radio = (float) tex.height / tex.width;
        _mainTexObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 1280 * radio);
        _mainTexPanelObj.GetComponent<RectTransform>().sizeDelta = new Vector2(1360, _mainTexObj.GetComponent<RectTransform>().sizeDelta.y * 1.038f);

        _uiRootObj.SetActive(true);

        _posterUIObj.SetActive(true);
    }

    public void BtnCloseOnClicked()
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop. The first two children are kept and everything after them is removed.
        for (int i = 2; i < _contentObj.transform.childCount; i++)
        {
            Destroy(_contentObj.transform.GetChild(i).gameObject);
        }
        
        _posterUIObj.SetActive(false);
    }

    public void BtnSavePosterOnClicked()
    {
        StartCoroutine(CombineTex());

    }
    /// <summary>
    /// Saves the poster to the device gallery through NativeGallery, after capturing it in
    /// screen-height slices.
    /// </summary>
    IEnumerator CombineTex()
    {
        int width = Screen.width;
        print(_posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().sizeDelta);
        print(_posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().rect.size);
        print("---------");
        print(_posterUIObj.GetComponent<RectTransform>().sizeDelta);
        print(_posterUIObj.GetComponent<RectTransform>().rect.size);
        print("--------");
        print(Screen.height);

        // The buttons are hidden for the whole capture so they do not appear in the sliced pixels,
        // and they are restored before merging.
        _btnCloseObj.SetActive(false);
        _btnSavePosterObj.SetActive(false);
        _btnSharePosterObj.SetActive(false);

        // The scroll component is disabled and the content moved to 0 for the capture; both are
        // restored after the loop.
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().enabled = false;
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
            .localPosition = Vector3.zero;
        float totalHeight = _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().rect.size.y;
        float minHeight = _posterUIObj.GetComponent<RectTransform>().sizeDelta.y;
        // Integer slice count. The loop takes texCount+1 slices, and the last one holds only the
        // remainder. For example, total 3000 and panel 1280 give texCount 2 and disHeight
        // 1280*3-3000 = 840. The last slice is then (1280-840)=440 units, times screenScale
        // pixels. A total of exactly 2560 gives texCount 1, so the last slice is a full 1280.
        int texCount = ((int) totalHeight - 1) / (int) minHeight;
        List<Texture2D> combineTex = new List<Texture2D>();
        // Full slices read Screen.height rows. Only the last slice, index texCount, is cut to the
        // leftover height.
        for (int index = 0; index <= texCount; index++)
        {
            int tempScreenHeight = Screen.height;
            if (index == texCount)
            {
                // Converts UI units to pixels: Screen.width is an int, and dividing it by the
                // float width gives a float. A 1080-pixel screen and a 1440-unit panel give 0.75.
                float screenScale = (Screen.width / _posterUIObj.GetComponent<RectTransform>().sizeDelta.x);
                float disHeight = minHeight * (index + 1) -
                                  totalHeight;

                tempScreenHeight = (int)((minHeight - disHeight) * screenScale);
            }
            // Waits for the nested capture to finish, so returnedTexture holds this slice when it
            // is read on the next line.
            yield return StartCoroutine(TakePosterTex( tempScreenHeight));
            combineTex.Add(this.returnedTexture);
            // Scrolls the content up by one panel height, so the next end-of-frame capture shows
            // the next part of the poster.
            _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
                .localPosition = new Vector3(0, _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
                    .GetComponent<RectTransform>().localPosition.y + minHeight, 0);
        }
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
            .localPosition = Vector3.zero;
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().enabled = true;
        _btnCloseObj.SetActive(true);
        _btnSavePosterObj.SetActive(true);
        _btnSharePosterObj.SetActive(true);

        // Slices were taken top first. Texture rows count up from the bottom, so reversing puts
        // the poster's last slice at row 0 and its first at the top.
        combineTex.Reverse();
        Texture2D mergedPoster = MergeImage(combineTex);
        // The slices' pixels have been copied into mergedPoster, so the slice textures are
        // released here.
        foreach (Texture2D slice in combineTex) Destroy(slice);

        try
        {
            // A result other than Granted (Denied or ShouldAsk: nothing was saved) shows the
            // gallery-permission tip and ends the coroutine. Granted shows the success tip.
            // Exceptions are only printed. The merged texture is destroyed in every case.
            if (NativeGallery.SaveImageToGallery(mergedPoster, Application.productName,
                    "My img {0}.png", null) != NativeGallery.Permission.Granted)
            {
                _permissionTipsObj.GetComponent<PermissionTips>()._tipsObj.text =
                    "请在系统的\"设置-隐私-照片\"选项中，允许" + Application.productName + "访问你的手机相册。";
                _permissionTipsObj.SetActive(true);
                yield break;
            }
            else
            {
                _saveScreenshotSuccessTipsObj.SetActive(true);
            }
            
        }
        catch (Exception e)
        {
            print(e.Data);
        }
        finally
        {
            Destroy(mergedPoster);
        }
    }

    /// <summary>
    /// Handoff slot between TakePosterTex and the slicing coroutines; each capture overwrites it,
    /// so callers read it right after the yield.
    /// </summary>
    private Texture2D returnedTexture;

    /// <summary>
    /// Captures the top `height` pixel rows of the screen at full width, after the current frame
    /// has rendered.
    /// </summary>
    IEnumerator TakePosterTex(int height)
    {
        yield return new WaitForEndOfFrame();
        
        Texture2D tex = new Texture2D(Screen.width, height , TextureFormat.RGB24, false); //创建一个texture2d
        // Screen pixel rows count up from the bottom, so starting at Screen.height - height reads
        // the band that ends at the top edge.
        tex.ReadPixels(
            new Rect(0, Screen.height - height, Screen.width,
                height), 0, 0);
        tex.Apply();
        returnedTexture = tex;
    }

    /// <summary>
    /// Shares a WeChat mini program card for the VR panel. The page path depends on the type flag,
    /// for example type 1 and ID 42 give "pages/panoramic/panoramic?scene=42".
    /// </summary>
    public void BtnShareFromVrPanelOnClicked()
    {
        ShareContent content = new ShareContent();
        string shareTitle = "";
        if (!string.IsNullOrEmpty(_materialControlObj._lblTitleObj.text))
        {
            shareTitle = _materialControlObj._lblTitleObj.text;
        }
        else
        {
            if (_panoramicTipObj._panoramicType == 1)
            {
                shareTitle = this.gameObject.GetComponent<ScreenshotCapture360>()._inputPanoramicNameObj.text;
            }
            else
            {
                shareTitle = this.gameObject.GetComponent<Panoramic360Control>()._inputPanoramic360NameObj.text;
            }

        }
        content.SetTitle(shareTitle);
        content.SetUrl("https://www.panorama-studio.example");
        content.SetMiniProgramPath(_panoramicTipObj._panoramicType == 1 ? string.Format("pages/panoramic/panoramic?scene={0}", _vrCodeObj.ID) : string.Format("pages/panoramic360/panoramic360?scene={0}", _vrCodeObj.ID));
        content.SetImageUrl(_vrCodeObj._mainTexUrl);
        content.SetMiniProgramUserName("YOUR_MINI_PROGRAM_ID");
        content.SetMiniProgramType(0);
        content.SetShareType(11);
        
        content.SetEnableClientShare(true);
        ShareContent mShareContent = new ShareContent();
        // The card is wrapped as WeChat-specific customized content inside an outer ShareContent,
        // and that outer object is what is shared.
        mShareContent.SetShareContentCustomize(PlatformType.WeChat, content);
        ssdk.ShareContent(PlatformType.WeChat, mShareContent);
    }

    /// <summary>
    /// Opens the share platform list for WeChat and WeChat Moments with a web link from _vrCodeObj
    /// and the image stored under the "CompanyLogo" preference.
    /// </summary>
    public void BtnShareUrlFromVrPanelOnClicked()
    {
        ShareContent content = new ShareContent();
        string shareTitle = "";
        if (!string.IsNullOrEmpty(_materialControlObj._lblTitleObj.text))
        {
            shareTitle = _materialControlObj._lblTitleObj.text;
        }
        else
        {
            if (_panoramicTipObj._panoramicType == 1)
            {
                shareTitle = this.gameObject.GetComponent<ScreenshotCapture360>()._inputPanoramicNameObj.text;
            }
            else
            {
                shareTitle = this.gameObject.GetComponent<Panoramic360Control>()._inputPanoramic360NameObj.text;
            }

        }
        content.SetTitle(shareTitle);
        content.SetText("我设计的全景图");
        content.SetUrl(_vrCodeObj._websiteUrl);
        content.SetImageUrl(PlayerPrefs.GetString("CompanyLogo"));
        content.SetShareType(4);

        content.SetEnableClientShare(true);

        ssdk.ShowPlatformList(new PlatformType[] { PlatformType.WeChat, PlatformType.WeChatMoments }, content, 10, 150);
    }

    

    /// <summary>
    /// Same mini program card as the VR-panel version, but the title, scene id and image come from
    /// the active panoramic component's share fields.
    /// </summary>
    public void BtnShareOnClicked()
    {
        ShareContent content = new ShareContent();
        string shareTitle = _panoramicTipObj._panoramicType == 1? this.gameObject.GetComponent<ScreenshotCapture360>()._shareTitle: this.gameObject.GetComponent<Panoramic360Control>()._shareTitle;
        content.SetTitle(shareTitle);
        content.SetUrl("https://www.panorama-studio.example");
        content.SetMiniProgramPath(_panoramicTipObj._panoramicType == 1 ? string.Format("pages/panoramic/panoramic?scene={0}", this.gameObject.GetComponent<ScreenshotCapture360>()._shareItemId) : string.Format("pages/panoramic360/panoramic360?scene={0}", this.gameObject.GetComponent<Panoramic360Control>()._shareItemId));
        content.SetImageUrl(_panoramicTipObj._panoramicType == 1 ? this.gameObject.GetComponent<ScreenshotCapture360>()._shareMainImgUrl : this.gameObject.GetComponent<Panoramic360Control>()._shareMainImgUrl);
        content.SetMiniProgramUserName("YOUR_MINI_PROGRAM_ID");
        content.SetMiniProgramType(0);
        content.SetShareType(11);
        
        content.SetEnableClientShare(true);
        ShareContent mShareContent = new ShareContent();
        mShareContent.SetShareContentCustomize(PlatformType.WeChat, content);
        ssdk.ShareContent(PlatformType.WeChat, mShareContent);
    }


    /// <summary>
    /// Shares a link card directly to WeChat Moments without a platform list. Title and URL come
    /// from the active panoramic component, and the URL is set as both the title link and the main
    /// link.
    /// </summary>
    public void BtnShareUrlOnClicked()
    {
        string shareTitle = _panoramicTipObj._panoramicType == 1 ? this.gameObject.GetComponent<ScreenshotCapture360>()._shareTitle : this.gameObject.GetComponent<Panoramic360Control>()._shareTitle;
        string shareUrl = _panoramicTipObj._panoramicType == 1 ? this.gameObject.GetComponent<ScreenshotCapture360>()._shareWebisteUrl : this.gameObject.GetComponent<Panoramic360Control>()._shareWebisteUrl;
        ShareContent content = new ShareContent();
        content.SetText("我设计的全景图ce");
        content.SetImageUrl(PlayerPrefs.GetString("CompanyLogo"));
        content.SetTitle(shareTitle);
        content.SetTitleUrl(shareUrl);
        content.SetSite("示例家居");
        content.SetSiteUrl("https://www.panorama-studio.example");
        content.SetUrl(shareUrl);
        content.SetComment("test description");
        content.SetShareType(4);
        ssdk.ShareContent(PlatformType.WeChatMoments, content);
    }

    public void BtnSharePosterOnClicked()
    {
        StartCoroutine(CombineSharePosterTex());
    }
    /// <summary>
    /// Same slicing and merging as CombineTex, but the result is written to a PNG file and offered
    /// through the share platform list.
    /// </summary>
    IEnumerator CombineSharePosterTex()
    {
        int width = Screen.width;
        print(_posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().sizeDelta);
        print(_posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().rect.size);
        print("---------");
        print(_posterUIObj.GetComponent<RectTransform>().sizeDelta);
        print(_posterUIObj.GetComponent<RectTransform>().rect.size);
        print("--------");
        print(Screen.height);

        _btnCloseObj.SetActive(false);
        _btnSavePosterObj.SetActive(false);
        _btnSharePosterObj.SetActive(false);

        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().enabled = false;
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
            .localPosition = Vector3.zero;
        float totalHeight = _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
            .GetComponent<RectTransform>().rect.size.y;
        float minHeight = _posterUIObj.GetComponent<RectTransform>().sizeDelta.y;
        int texCount = ((int)totalHeight - 1) / (int)minHeight;
        List<Texture2D> combineTex = new List<Texture2D>();
        for (int index = 0; index <= texCount; index++)
        {
            int tempScreenHeight = Screen.height;
            if (index == texCount)
            {
                float screenScale = (Screen.width / _posterUIObj.GetComponent<RectTransform>().sizeDelta.x);
                float disHeight = minHeight * (index + 1) -
                                  totalHeight;

                tempScreenHeight = (int)((minHeight - disHeight) * screenScale);
            }
            yield return StartCoroutine(TakePosterTex(tempScreenHeight));
            combineTex.Add(this.returnedTexture);
            _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
                .localPosition = new Vector3(0, _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content
                    .GetComponent<RectTransform>().localPosition.y + minHeight, 0);
        }
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().content.GetComponent<RectTransform>()
            .localPosition = Vector3.zero;
        _posterUIObj.GetComponentInChildren<InfiniteVerticalScroll>().enabled = true;
        _btnCloseObj.SetActive(true);
        _btnSavePosterObj.SetActive(true);
        _btnSharePosterObj.SetActive(true);

        combineTex.Reverse();
        Texture2D mergedPoster = MergeImage(combineTex);
        foreach (Texture2D slice in combineTex) Destroy(slice);

        // EncodeToPNG returns its own byte array, so the merged texture can be destroyed before
        // the bytes are written.
        byte[] bytes = mergedPoster.EncodeToPNG();
        Destroy(mergedPoster);
        // Each share overwrites the same shareposter.png under persistentDataPath, and that path
        // is then set as the share image.
        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/shareposter.png", bytes);
        ShareContent content = new ShareContent();
        // The poster title input, trimmed, is used as both the text and the title of the image
        // share.
        content.SetText(this._inputTitleObj.text.Trim());
        content.SetImagePath(Application.persistentDataPath + "/shareposter.png");
        content.SetTitle(this._inputTitleObj.text.Trim());
        content.SetShareType(2);
        content.SetEnableClientShare(true);
        ssdk.ShowPlatformList(new PlatformType[] { PlatformType.WeChat, PlatformType.WeChatMoments }, content, 100, 100);
    }
    /// <summary>
    /// Receives the outcome of every share started through ssdk; success and cancel are only
    /// printed, and a failure prints the result's "stack" and "msg" entries.
    /// </summary>
    private void ShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            print("share result :");
        }
        else if (state == ResponseState.Fail)
        {
            print
            (
                 "fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]
            );
        } else if (state == ResponseState.Cancel)
        {
            print("cancel !");
        }
    }

    ///合并多图
    public Texture2D MergeImage(List<Texture2D> tex)
    {

        // Stacks equally wide textures bottom to top into one texture whose height is the sum of
        // all heights. An empty list returns null.
        if (tex.Count == 0)
        {
            return null;
        }

        // The output width is the screen width, which matches the full-width slices made by
        // TakePosterTex.
        int maxWidth = Screen.width;

        int totalHeight = 0;

        for (int i = 0; i < tex.Count; i++)
        {
            totalHeight += tex[i].height;

        }

        Texture2D combinedTexture = new Texture2D(maxWidth, totalHeight);

        int offsetX = 0;

        // offsetY is the running y offset: the sum of the heights of the slices before this one. For
        // slices of 440, 2400 and 2400, the offsets are 0, 440 and 2840, inside a 5240-high
        // texture.
        int offsetY = 0;

        for (int i = 0; i < tex.Count; i++)
        {

            Color32[] c = tex[i].GetPixels32(0);

            if (i > 0)
            {
                // offsetY is advanced by the previous slice's height inside the argument list, so
                // it is updated before this slice is written.
                combinedTexture.SetPixels32(offsetX, offsetY = offsetY + tex[i - 1].height, tex[i].width, tex[i].height, c);

            }

            else
            {

                combinedTexture.SetPixels32(offsetX, offsetY, tex[i].width, tex[i].height, c);

            }

        }

        // Apply uploads the pixels written by SetPixels32, so the texture is complete before it is
        // returned.
        combinedTexture.Apply();

        return combinedTexture;

    }
}
