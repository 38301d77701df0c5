/*
 * Shows a seller's orders in an NGUI grid and lets the seller delete one. BtnOrderListOnClicked
 * switches to the order panel and clears the grid. When GameMain.CheckInternet reports no
 * connection, it draws from the JSON cached in PlayerPrefs under "OrderList". Otherwise it starts
 * GetSellerOrderList, which fetches the list, caches it under that same key and draws the same
 * rows. Both paths group line items by order number within each top-level key. The first group
 * becomes an OrderGrid row with buyer details and a delete button, and later groups become
 * OrderGridChild rows. The delete button runs DeleteOrder, which asks the server to remove the
 * order and destroys the row when the server reports success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;
using System;
using System.Text;

public class SellerOrder : MonoBehaviour {

    /// <summary>
    /// Hidden whenever the order list is opened.
    /// </summary>
    public GameObject _mainMenuObj;

    /// <summary>
    /// The one panel that BtnOrderListOnClicked leaves active. The five panels below are switched
    /// off.
    /// </summary>
    public GameObject _orderPanelObj;
    public GameObject _systemProjectPanelObj;
    public GameObject _modelHouseProjectPanelObj;
    public GameObject _companyInfoPanleObj;
    public GameObject _productPanleObj;
    public GameObject _samplePanleObj;

    /// <summary>
    /// UIGrid holding every order row. It is emptied at the start of each list load and laid out
    /// again after rows are added or removed.
    /// </summary>
    public GameObject _orderListGridObj;

    void Start () 
	{
        
    }
	
	void Update () 
	{
		
	}

    /// <summary>
    /// The old rows are destroyed before either drawing path runs, because both paths only add
    /// rows. The network path adds its rows later, when its request completes.
    /// </summary>
    public void BtnOrderListOnClicked()
    {
        for (int i = 0; i < _orderListGridObj.transform.childCount; i++)
        {
            Destroy(_orderListGridObj.transform.GetChild(i).gameObject);
        }

        _mainMenuObj.SetActive(false);

        _systemProjectPanelObj.SetActive(false);
        _modelHouseProjectPanelObj.SetActive(false);
        _orderPanelObj.SetActive(true);
        _companyInfoPanleObj.SetActive(false);
        _productPanleObj.SetActive(false);
        _samplePanleObj.SetActive(false);

        // Offline, the list comes only from the last successful online load. If nothing was
        // cached, the panel stays empty.
        if (GameMain.CheckInternet() == false)
        {
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("OrderList")))
            {
                // The cached text is a JSON object whose values are arrays of line items. Each
                // line item must hold order_num, itemid, addtime, buyer_name, buyer_mobile,
                // number, amount and mallid, because they are read by indexer and a missing key
                // throws KeyNotFoundException.
                Dictionary<string, object> d = Json.Deserialize(PlayerPrefs.GetString("OrderList")) as Dictionary<string, object>;
                Dictionary<string, Dictionary<string, List<object>>> orderGroup = new Dictionary<string, Dictionary<string, List<object>>>();

                // Each top-level value must be a list of line-item dictionaries. A copy that isn't
                // an object (a seller with no orders saves an empty array) draws no rows.
                foreach (KeyValuePair<string, object> o in d ?? new Dictionary<string, object>())
                {
                    List<object> l = o.Value as List<object>;
                    // Groups line items that share a trimmed order_num. Three items with order
                    // numbers A, B, A give two groups: A with two items and B with one.
                    Dictionary<string, List<object>> childGroupDic = new Dictionary<string, List<object>>();

                    foreach (var item in l)
                    {
                        Dictionary<string, object> lineItem = item as Dictionary<string, object>;

                        if (childGroupDic.ContainsKey(lineItem["order_num"].ToString().Trim()))
                        {
                            childGroupDic[lineItem["order_num"].ToString().Trim()].Add(item);
                        }
                        else
                        {
                            childGroupDic.Add(lineItem["order_num"].ToString().Trim(), new List<object>() { item });
                        }
                    }

                    // Keys come from the dictionary d, so they are distinct and Add cannot
                    // collide.
                    orderGroup.Add(o.Key, childGroupDic);
                }

                //生成UI
                foreach (KeyValuePair<string, Dictionary<string, List<object>>> o in orderGroup)
                {
                    // index picks out the first order group under each top-level key. Only that
                    // group gets an OrderGrid row with buyer name, mobile and a delete button, and
                    // the rest are drawn after it as OrderGridChild rows.
                    int index = 0;

                    foreach (KeyValuePair<string, List<object>> p in o.Value)
                    {
                        if (index == 0)
                        {
                            // Header fields come from the group's first line item. A group is
                            // never empty, because each is created holding the item that opened
                            // it.
                            Dictionary<string, object> firstItem = p.Value[0] as Dictionary<string, object>;

                            GameObject orderRow = Instantiate(Resources.Load("Menu/OrderGrid")) as GameObject;
                            orderRow.transform.parent = _orderListGridObj.transform;
                            orderRow.transform.localPosition = Vector3.zero;
                            orderRow.transform.localScale = Vector3.one;
                            // _orderId is the itemid of the first line item in the first group.
                            // DeleteOrder sends this value, so it decides what the delete request
                            // names.
                            orderRow.GetComponent<OrderGrid>()._orderId = firstItem["itemid"].ToString().Trim();
                            orderRow.GetComponent<OrderGrid>()._lblOrderId.GetComponent<UILabel>().text = firstItem["order_num"].ToString().Trim();
                            // addtime must be a whole number of seconds. ConvertStringToDateTime
                            // turns it into a local date, and ToShortDateString formats it in the
                            // current culture.
                            orderRow.GetComponent<OrderGrid>()._lblOrderTimeObj.GetComponent<UILabel>().text = ConvertStringToDateTime(firstItem["addtime"].ToString().Trim()).ToShortDateString();
                            orderRow.GetComponent<OrderGrid>()._lblOrderBuyerNameObj.GetComponent<UILabel>().text = firstItem["buyer_name"].ToString().Trim();
                            orderRow.GetComponent<OrderGrid>()._lblOrderBuyerMobileObj.GetComponent<UILabel>().text = firstItem["buyer_mobile"].ToString().Trim();

                            int orderNumber = 0;
                            float orderAmount = 0f;

                            foreach (var pp in p.Value)
                            {
                                Dictionary<string, object> lineItem = pp as Dictionary<string, object>;
                                // int.Parse and float.Parse throw on text that isn't a number;
                                // the dot-decimal amounts read the same in every culture. Items 2
                                // and 3 with amounts 5.5 and 4 give a count of 5 and a total of 9.5.
                                orderNumber += int.Parse(lineItem["number"].ToString());
                                orderAmount += float.Parse(lineItem["amount"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                // Adds one product thumbnail per line item, tagged with its
                                // mallid, so an order of three items gets three thumbnails.
                                GameObject go = Instantiate(Resources.Load("Menu/OrderGridProductImg")) as GameObject;
                                go.transform.parent = orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.transform;
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localScale = Vector3.one;
                                go.GetComponent<OrderGridProductImg>()._productId = lineItem["mallid"].ToString();
                            }

                            // Lays out the thumbnails once all of them are parented to the row's
                            // inner grid.
                            orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.GetComponent<UIGrid>().repositionNow = true;
                            orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.GetComponent<UIGrid>().Reposition();

                            orderRow.GetComponent<OrderGrid>()._lblOrderAllCountObj.GetComponent<UILabel>().text = orderNumber.ToString().Trim();
                            // The float total is formatted with the current culture, so 9.5 can
                            // show as 9,5 on a device that uses comma decimals.
                            orderRow.GetComponent<OrderGrid>()._lblOrderAllPriceObj.GetComponent<UILabel>().text = orderAmount.ToString().Trim();

                            // NGUI calls BtnDeleteOrderOnClicked with this row as its argument.
                            // That is how DeleteOrder reaches the OrderGrid and its _orderId.
                            EventDelegate em = new EventDelegate(this, "BtnDeleteOrderOnClicked");
                            em.parameters[0].obj = orderRow;
                            orderRow.GetComponent<OrderGrid>()._btnDeleteOrder.GetComponent<UIButton>().onClick.Add(em);
                        }
                        else
                        {
                            Dictionary<string, object> firstItem = p.Value[0] as Dictionary<string, object>;

                            // Child rows show only order number, date, count and total. They have
                            // no delete button and no _orderId.
                            GameObject orderRow = Instantiate(Resources.Load("Menu/OrderGridChild")) as GameObject;
                            orderRow.transform.parent = _orderListGridObj.transform;
                            orderRow.transform.localPosition = Vector3.zero;
                            orderRow.transform.localScale = Vector3.one;
                            orderRow.GetComponent<OrderGridChild>()._lblOrderId.GetComponent<UILabel>().text = firstItem["order_num"].ToString().Trim();
                            orderRow.GetComponent<OrderGridChild>()._lblOrderTimeObj.GetComponent<UILabel>().text = ConvertStringToDateTime(firstItem["addtime"].ToString().Trim()).ToShortDateString();


                            int orderNumber = 0;
                            float orderAmount = 0f;

                            foreach (var pp in p.Value)
                            {
                                Dictionary<string, object> lineItem = pp as Dictionary<string, object>;
                                orderNumber += int.Parse(lineItem["number"].ToString());
                                orderAmount += float.Parse(lineItem["amount"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                GameObject go = Instantiate(Resources.Load("Menu/OrderGridProductImg")) as GameObject;
                                go.transform.parent = orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.transform;
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localScale = Vector3.one;
                                go.GetComponent<OrderGridProductImg>()._productId = lineItem["mallid"].ToString();
                            }

                            orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.GetComponent<UIGrid>().repositionNow = true;
                            orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.GetComponent<UIGrid>().Reposition();

                            orderRow.GetComponent<OrderGridChild>()._lblOrderAllCountObj.GetComponent<UILabel>().text = orderNumber.ToString().Trim();
                            orderRow.GetComponent<OrderGridChild>()._lblOrderAllPriceObj.GetComponent<UILabel>().text = orderAmount.ToString().Trim();
                        }

                        index++;
                    }
                }

                // Lays out the outer grid once, after the rows for every top-level key have been
                // added.
                _orderListGridObj.GetComponent<UIGrid>().repositionNow = true;
                _orderListGridObj.GetComponent<UIGrid>().Reposition();
            }
        }
        else
        {
            StartCoroutine(GetSellerOrderList());
        }
    }


    /// <summary>
    /// Asks for page 1 with rows set to 1000 for the stored UserId and makes no further page
    /// requests. The reply must be a JSON object with a body field. A body of 0 logs the server's
    /// msg, 1 caches and draws the rows, and any other value does nothing.
    /// </summary>
    IEnumerator GetSellerOrderList()
    {
        string url = string.Format("{0}/app/order/list_order.php?userid={1}&page={2}&rows={3}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), 1, 1000);

        print(url);

        UnityWebRequest www_instance = UnityWebRequest.Get(url);

        // The coroutine resumes here only after the request finishes. A transport error leaves
        // error set and skips parsing.
        yield return www_instance.Send();

        if (www_instance.error == null)
        {
            // Decodes the raw response bytes as UTF-8 before MiniJSON parses the text.
            string json = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);

            print(json);

            Dictionary<string, object> d = Json.Deserialize(json) as Dictionary<string, object>;
            string body = d["body"].ToString().Trim();

            if (body == "0")
            {
                Debug.Log("获取订单列表失败");
                Debug.Log(d["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("获取订单列表成功");

                // rows is serialized back to JSON and stored under OrderList, the text the offline
                // path reads. It is then parsed again, so both paths group the same structure.
                string rows = Json.Serialize(d["rows"]);
                print(rows);

                PlayerPrefs.SetString("OrderList", rows);

                Dictionary<string, object> dd = Json.Deserialize(rows) as Dictionary<string, object>;
                Dictionary<string, Dictionary<string, List<object>>> orderGroup = new Dictionary<string, Dictionary<string, List<object>>>();

                // dd is null when rows is not a JSON object. Grouping is then skipped and no rows
                // are drawn.
                if(dd != null)
                {
                    foreach (KeyValuePair<string, object> o in dd)
                    {
                        List<object> l = o.Value as List<object>;
                        Dictionary<string, List<object>> childGroupDic = new Dictionary<string, List<object>>();

                        foreach (var item in l)
                        {
                            Dictionary<string, object> lineItem = item as Dictionary<string, object>;

                            if (childGroupDic.ContainsKey(lineItem["order_num"].ToString().Trim()))
                            {
                                childGroupDic[lineItem["order_num"].ToString().Trim()].Add(item);
                            }
                            else
                            {
                                childGroupDic.Add(lineItem["order_num"].ToString().Trim(), new List<object>() { item });
                            }
                        }

                        orderGroup.Add(o.Key, childGroupDic);
                    }
                }

                //生成UI
                if(orderGroup != null)
                {
                    foreach (KeyValuePair<string, Dictionary<string, List<object>>> o in orderGroup)
                    {
                        int index = 0;

                        foreach (KeyValuePair<string, List<object>> p in o.Value)
                        {
                            // Same first-group rule as the offline path: an OrderGrid with buyer
                            // details and delete button for the first order number, and
                            // OrderGridChild rows for the rest.
                            if (index == 0)
                            {
                                Dictionary<string, object> firstItem = p.Value[0] as Dictionary<string, object>;

                                GameObject orderRow = Instantiate(Resources.Load("Menu/OrderGrid")) as GameObject;
                                orderRow.transform.parent = _orderListGridObj.transform;
                                orderRow.transform.localPosition = Vector3.zero;
                                orderRow.transform.localScale = Vector3.one;
                                orderRow.GetComponent<OrderGrid>()._orderId = firstItem["itemid"].ToString().Trim();
                                orderRow.GetComponent<OrderGrid>()._lblOrderId.GetComponent<UILabel>().text = firstItem["order_num"].ToString().Trim();
                                orderRow.GetComponent<OrderGrid>()._lblOrderTimeObj.GetComponent<UILabel>().text = ConvertStringToDateTime(firstItem["addtime"].ToString().Trim()).ToShortDateString();
                                orderRow.GetComponent<OrderGrid>()._lblOrderBuyerNameObj.GetComponent<UILabel>().text = firstItem["buyer_name"].ToString().Trim();
                                orderRow.GetComponent<OrderGrid>()._lblOrderBuyerMobileObj.GetComponent<UILabel>().text = firstItem["buyer_mobile"].ToString().Trim();

                                int orderNumber = 0;
                                float orderAmount = 0f;

                                foreach (var pp in p.Value)
                                {
                                    Dictionary<string, object> lineItem = pp as Dictionary<string, object>;
                                    orderNumber += int.Parse(lineItem["number"].ToString());
                                    orderAmount += float.Parse(lineItem["amount"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                    GameObject go = Instantiate(Resources.Load("Menu/OrderGridProductImg")) as GameObject;
                                    go.transform.parent = orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.transform;
                                    go.transform.localPosition = Vector3.zero;
                                    go.transform.localScale = Vector3.one;
                                    go.GetComponent<OrderGridProductImg>()._productId = lineItem["mallid"].ToString();
                                }

                                orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.GetComponent<UIGrid>().repositionNow = true;
                                orderRow.GetComponent<OrderGrid>()._orderGridProductImgGridObj.GetComponent<UIGrid>().Reposition();

                                orderRow.GetComponent<OrderGrid>()._lblOrderAllCountObj.GetComponent<UILabel>().text = orderNumber.ToString().Trim();
                                orderRow.GetComponent<OrderGrid>()._lblOrderAllPriceObj.GetComponent<UILabel>().text = orderAmount.ToString().Trim();

                                EventDelegate em = new EventDelegate(this, "BtnDeleteOrderOnClicked");
                                em.parameters[0].obj = orderRow;
                                orderRow.GetComponent<OrderGrid>()._btnDeleteOrder.GetComponent<UIButton>().onClick.Add(em);
                            }
                            else
                            {
                                Dictionary<string, object> firstItem = p.Value[0] as Dictionary<string, object>;

                                GameObject orderRow = Instantiate(Resources.Load("Menu/OrderGridChild")) as GameObject;
                                orderRow.transform.parent = _orderListGridObj.transform;
                                orderRow.transform.localPosition = Vector3.zero;
                                orderRow.transform.localScale = Vector3.one;
                                orderRow.GetComponent<OrderGridChild>()._lblOrderId.GetComponent<UILabel>().text = firstItem["order_num"].ToString().Trim();
                                orderRow.GetComponent<OrderGridChild>()._lblOrderTimeObj.GetComponent<UILabel>().text = ConvertStringToDateTime(firstItem["addtime"].ToString().Trim()).ToShortDateString();


                                int orderNumber = 0;
                                float orderAmount = 0f;

                                foreach (var pp in p.Value)
                                {
                                    Dictionary<string, object> lineItem = pp as Dictionary<string, object>;
                                    orderNumber += int.Parse(lineItem["number"].ToString());
                                    orderAmount += float.Parse(lineItem["amount"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                                    GameObject go = Instantiate(Resources.Load("Menu/OrderGridProductImg")) as GameObject;
                                    go.transform.parent = orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.transform;
                                    go.transform.localPosition = Vector3.zero;
                                    go.transform.localScale = Vector3.one;
                                    go.GetComponent<OrderGridProductImg>()._productId = lineItem["mallid"].ToString();
                                }

                                orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.GetComponent<UIGrid>().repositionNow = true;
                                orderRow.GetComponent<OrderGridChild>()._orderGridProductImgGridObj.GetComponent<UIGrid>().Reposition();

                                orderRow.GetComponent<OrderGridChild>()._lblOrderAllCountObj.GetComponent<UILabel>().text = orderNumber.ToString().Trim();
                                orderRow.GetComponent<OrderGridChild>()._lblOrderAllPriceObj.GetComponent<UILabel>().text = orderAmount.ToString().Trim();
                            }

                            index++;
                        }
                    }
                }

                _orderListGridObj.GetComponent<UIGrid>().repositionNow = true;
                _orderListGridObj.GetComponent<UIGrid>().Reposition();
            }
        }
        else
        {

            // Only the transport error is logged. The cached list in PlayerPrefs is left as it
            // was.
            Debug.Log("Error during upload: " + www_instance.error);
        }
    }

    /// <summary>
    /// Reads timeStamp as whole seconds and adds them to the Unix epoch converted to the device's
    /// local time. The result is local, so one stamp can fall on different dates in different
    /// zones, and "86400" is one day after the local epoch. long.Parse throws on empty or
    /// non-numeric text.
    /// </summary>
    private DateTime ConvertStringToDateTime(string timeStamp)
    {
        long lTime = long.Parse(timeStamp);

        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        return dtStart.AddSeconds(lTime);
    }

    /// <summary>
    /// Target of each OrderGrid delete button's EventDelegate. o is the row bound in parameters[0].
    /// The request runs as a coroutine so the click returns at once.
    /// </summary>
    public void BtnDeleteOrderOnClicked(GameObject o)
    {
        StartCoroutine(DeleteOrder(o));
    }

    /// <summary>
    /// Sends the row's itemid as the order to delete, with the stored UserId passed as companyid.
    /// The row is destroyed and the grid laid out again only when the reply's body is 1.
    /// </summary>
    IEnumerator DeleteOrder(GameObject o)
    {
        // o must carry an OrderGrid component. Only OrderGrid rows are given this handler, since
        // child rows have no delete button.
        string orderId = o.GetComponent<OrderGrid>()._orderId;
        print(this.gameObject.transform.name);
        string url = string.Format("{0}/app/order/del_order.php?companyid={1}&itemid={2}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), orderId);
        print(url);

        UnityWebRequest www_instance = UnityWebRequest.Get(url);

        yield return www_instance.Send();

        if(www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            string data = Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0, www_instance.downloadHandler.data.Length);

            print(data);

            Dictionary<string, object> d = Json.Deserialize(data) as Dictionary<string, object>;

            string body = d["body"].ToString().Trim();

            if(body == "0")
            {
                Debug.Log("删除订单失败");
                Debug.Log(d["msg"].ToString().Trim());
            }
            else if(body == "1")
            {
                Debug.Log("删除订单成功");
                // Only this OrderGrid row is removed. OrderGridChild rows drawn after it stay, and
                // the OrderList cache in PlayerPrefs is not changed, so the offline view still
                // shows the order until the next online load.
                Destroy(o);

                _orderListGridObj.GetComponent<UIGrid>().repositionNow = true;
                _orderListGridObj.GetComponent<UIGrid>().Reposition();
            }
            else
            {
                // Any body other than 0 or 1 is logged, and the row is kept.
                Debug.Log("报错");
            }

        }
    }
}
