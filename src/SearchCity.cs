/*
 * Fills two NGUI grids with the provinces and the cities from the service's area endpoint and
 * tracks the selected id of each. At start, with internet available, the province list is fetched
 * and shown. Its first entry is then selected and that province's cities are fetched, whose first
 * entry is also selected. Clicking a province rebuilds the city grid for it, and clicking a row
 * stores its id, which is taken from the row's name. The raw JSON arrays are also saved to
 * PlayerPrefs under "Prince" and "City".
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using MiniJSON;

public class SearchCity : MonoBehaviour
{
    /// <summary>
    /// Id of the chosen province, copied from a row name; empty until the first list arrives.
    /// </summary>
    public string _sellectedPrinceId = "";
    /// <summary>
    /// Id of the chosen city, set to the first city after each city fetch and to the clicked row's
    /// id afterwards.
    /// </summary>
    public string _sellectedCityId = "";

    public GameObject _UIPrinceObj;
    public GameObject _UICityObj;
    public UIGrid _sellectPrinceGridObj;
    public UIGrid _sellectCityGridObj;
    public GameObject _sellectedPrinceObj;
    public GameObject _sellectedCityObj;

    // Use this for initialization
    void Start()
    {
        // Without a connection nothing is requested, and both grids stay empty.
        if (GameMain.CheckInternet())
            StartCoroutine(GetPrinceList());
    }

    // Update is called once per frame
    void Update()
    {

    }


    IEnumerator GetPrinceList()
    {
        // Requests page 1 with up to 1000 rows, so the whole list comes in one response.
        string url = string.Format("{0}/app/area/area.php?page={1}&rows={2}", UserActivation.GetInstance().ServiceRootURL, 1, 1000);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string infoText = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(infoText);
            Dictionary<string, object> dic = Json.Deserialize(infoText) as Dictionary<string, object>;
            // "0" means failure, with the reason in "msg", and "1" means success; any other value
            // is ignored.
            string bodyType = dic["body"].ToString().Trim();
            if (bodyType == "0")
            {
                Debug.Log("获取省列表失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (bodyType == "1")
            {
                Debug.Log("获取省列表成功");
                // The rows are serialized back to JSON so the same text can be stored in
                // PlayerPrefs and parsed into a list.
                string items = Json.Serialize(dic["rows"]);
                print(items);
                PlayerPrefs.SetString("Prince", items);
                List<object> objList = Json.Deserialize(items) as List<object>;

                foreach (var obj in objList)
                {
                    Dictionary<string, object> areaInfo = obj as Dictionary<string, object>;
                    GameObject areaRow = Instantiate(Resources.Load("PersonHome/CityGrid")) as GameObject;
                    areaRow.transform.parent = _sellectPrinceGridObj.transform;
                    areaRow.transform.localScale = Vector3.one;
                    // The area id is kept as the row name, and the click handlers read the
                    // selection from it.
                    areaRow.name = areaInfo["areaid"].ToString().Trim();
                    areaRow.GetComponentInChildren<UILabel>().text = areaInfo["areaname"].ToString().Trim();
                    EventDelegate onRowClick = new EventDelegate(this, "BtnSelletPrinceOnClicked");
                    onRowClick.parameters[0].obj = areaRow;
                    areaRow.GetComponent<UIButton>().onClick.Add(onRowClick);
                }
                _sellectPrinceGridObj.repositionNow = true;
                _sellectPrinceGridObj.Reposition();


                // The first province is selected automatically, and its cities are fetched so both
                // selectors start filled.
                Dictionary<string, object> firstArea = objList[0] as Dictionary<string, object>;
                _sellectedPrinceId = firstArea["areaid"].ToString().Trim();
                _sellectedPrinceObj.GetComponentInChildren<UILabel>().text = firstArea["areaname"].ToString().Trim();
                StartCoroutine(GetCityList(firstArea["areaid"].ToString().Trim()));

            }
        }
    }

    IEnumerator GetCityList(string areaid)
    {
        // Same endpoint as the province list; adding areaid asks for that province's cities.
        string url = string.Format("{0}/app/area/area.php?page={1}&rows={2}&areaid={3}", UserActivation.GetInstance().ServiceRootURL, 1, 1000, areaid);
        print(url);
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            string infoText = Encoding.UTF8.GetString(www.downloadHandler.data, 0, www.downloadHandler.data.Length);
            print(infoText);
            Dictionary<string, object> dic = Json.Deserialize(infoText) as Dictionary<string, object>;
            string bodyType = dic["body"].ToString().Trim();
            if (bodyType == "0")
            {
                Debug.Log("获取省列表失败");
                Debug.Log(dic["msg"].ToString().Trim());
            }
            else if (bodyType == "1")
            {
                Debug.Log("获取市列表成功");
                string items = Json.Serialize(dic["rows"]);
                print(items);
                PlayerPrefs.SetString("City", items);
                List<object> objList = Json.Deserialize(items) as List<object>;
                foreach (var obj in objList)
                {
                    Dictionary<string, object> areaInfo = obj as Dictionary<string, object>;
                    GameObject areaRow = Instantiate(Resources.Load("PersonHome/CityGrid")) as GameObject;
                    areaRow.transform.parent = _sellectCityGridObj.transform;
                    areaRow.transform.localScale = Vector3.one;
                    areaRow.name = areaInfo["areaid"].ToString().Trim();
                    areaRow.GetComponentInChildren<UILabel>().text = areaInfo["areaname"].ToString().Trim();
                    EventDelegate onRowClick = new EventDelegate(this, "BtnSelletCityOnClicked");
                    onRowClick.parameters[0].obj = areaRow;
                    areaRow.GetComponent<UIButton>().onClick.Add(onRowClick);

                }
                _sellectCityGridObj.repositionNow = true;
                _sellectCityGridObj.Reposition();

                Dictionary<string, object> firstArea = objList[0] as Dictionary<string, object>;
                _sellectedCityId = firstArea["areaid"].ToString().Trim();
                _sellectedCityObj.GetComponentInChildren<UILabel>().text = firstArea["areaname"].ToString().Trim();
            }
        }
    }


    /// <summary>
    /// Switches to the clicked province and removes the current city rows. Destroy takes effect at
    /// the end of the frame, before the fetched city rows are added after the request yields. The
    /// province panel is then closed.
    /// </summary>
    public void BtnSelletPrinceOnClicked(GameObject o)
    {
        _sellectedPrinceId = o.name;
        _sellectedPrinceObj.GetComponentInChildren<UILabel>().text = o.GetComponent<UILabel>().text;

        for (int i = 0; i < _sellectCityGridObj.transform.childCount; i++)
        {

            Destroy(_sellectCityGridObj.transform.GetChild(i).gameObject);
        }
        StartCoroutine(GetCityList(o.name));
        _UIPrinceObj.SetActive(false);
    }

    public void BtnSelletCityOnClicked(GameObject o)
    {
        _sellectedCityId = o.name;
        _sellectedCityObj.GetComponentInChildren<UILabel>().text = o.GetComponent<UILabel>().text;
        _UICityObj.SetActive(false);
    }

    /// <summary>
    /// Toggles the province list and always hides the city list, so at most one of them is open.
    /// </summary>
    public void BtnOpenSellectPrinceOnClicked()
    {
        _UIPrinceObj.SetActive(!_UIPrinceObj.activeSelf);
        _UICityObj.SetActive(false);
    }

    /// <summary>
    /// Toggles the city list and always hides the province list.
    /// </summary>
    public void BtnOpenSellectCityOnClicked()
    {
        _UICityObj.SetActive(!_UICityObj.activeSelf);
        _UIPrinceObj.SetActive(false);
    }

}
