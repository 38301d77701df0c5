/*
 * Opens a product's picture detail from an order tile, using a cache of server replies kept as one
 * JSON object in PlayerPrefs under "ProductContent" and keyed by product id.
 * BtnFurnitureDetailOnClicked reads that cache and, when online, refetches through
 * GetProductContentFromServe; only when offline with a cached entry does it show the cached reply.
 * The coroutine stores the whole reply text under the reply's itemid, rewrites the cache string
 * and then calls ShowProductDetail. ShowProductDetail sets up a ProductGrid on the same GameObject
 * and hands it the reply's "content" HTML, from which the picture list is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

public class OrderGridProductImg : MonoBehaviour
{
    /// <summary>
    /// Key into the cache dictionary and the itemid query parameter; it must be set before a click,
    /// because Dictionary.ContainsKey throws on a null key.
    /// </summary>
    public string _productId;

    public GameObject _mainImgObj;
    private void Start()
    {
    }


    private void Update()
    {
    }

    public void BtnFurnitureDetailOnClicked()
    {
        print("打开家具详情");
        print(PlayerPrefs.GetString("ProductContent"));
        Dictionary<string, object> productContentDic;
        // An absent or empty cache gives an empty dictionary, so a first run goes to the download
        // path below.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ProductContent")))
        {
            productContentDic =
                Json.Deserialize(PlayerPrefs.GetString("ProductContent")) as Dictionary<string, object>;
        }
        else
        {
            productContentDic = new Dictionary<string, object>();
        }

        print(_productId);
        // With nothing cached there is nothing to show offline, so the method returns on both
        // branches and only the online one fetches.
        if (!productContentDic.ContainsKey(_productId)) //当前本地没有缓存这个产品的详情
        {
            //判断是否有网络
            if (GameMain.CheckInternet())
            {
                StartCoroutine(GetProductContentFromServe(_productId));
                return;
            }
            else
            {
                print("未链接网络，提示链接网络");
                return;
            }
        }


        //判断是否有网络
        if (GameMain.CheckInternet())
        {
            // Even with a cache hit, being online means the fresh server reply is shown and then
            // overwrites the cached one.
            StartCoroutine(GetProductContentFromServe(_productId));
        }
        else
        {
            print("读取缓存数据");
            // Each cache value is the full reply text stored by the coroutine, so it is parsed
            // again and its "content" field taken, the same field the online path passes on.
            var data = productContentDic[_productId];
            Dictionary<string, object> productContent = Json.Deserialize(data.ToString().Trim()) as Dictionary<string, object>;
            ShowProductDetail(productContent["content"].ToString());
        }
    }

    /// <summary>
    /// Shows the product's pictures in the detail view that the product tiles open (ProductGrid).
    /// </summary>
    void ShowProductDetail(string content)
    {
        MenuProduct menuProduct = FindObjectOfType<MenuProduct>();
        ProductGrid productGrid = gameObject.GetComponent<ProductGrid>();
        // The ProductGrid is added once and reused on later clicks; its camera, id, content and
        // panel are overwritten each time before its own click handler runs.
        if (!productGrid) productGrid = gameObject.AddComponent<ProductGrid>();
        // Needs a MenuProduct in the scene with a Camera among its children; ProductGrid hides
        // that camera's GameObject when it opens the panel.
        productGrid._uguiCamObj = menuProduct.gameObject.GetComponentInChildren<Camera>().gameObject;
        productGrid.ID = _productId;
        productGrid._content = content;
        productGrid._UIProductDetailObj = menuProduct._UIProductDetailObj;
        productGrid.BtnFurnitureDetailOnClicked();
    }

    /// <summary>
    /// Fetches the reply for productId and, when its body is "1", merges the raw reply into the
    /// cache under the reply's itemid, not the requested id, before showing it.
    /// </summary>
    IEnumerator GetProductContentFromServe(string productId)
    {
        String url = String.Format("{0}/app/product/product_content.php?itemid={1}&username={2}",
            UserActivation.GetInstance().ServiceRootURL, productId,
            PlayerPrefs.GetString("UserName"));
        print(url);
        UnityWebRequest www_instance = UnityWebRequest.Get(url);

        yield return www_instance.Send();
        var outputData = ""; //只要有返回值无论是否成功都不为空
        if (www_instance.error != null)
        {
            Debug.Log(www_instance.error);
        }
        else
        {
            outputData = System.Text.Encoding.UTF8.GetString(www_instance.downloadHandler.data, 0,
                www_instance.downloadHandler.data.Length); //返回值 可能是错误的

            print(outputData);
            Dictionary<string, object> message = Json.Deserialize(outputData) as Dictionary<string, object>;
            // The reply is read as a JSON object whose body is "0" with a msg on failure, or "1"
            // with itemid and content on success.
            var bodyInfo = message["body"].ToString().Trim();
            if (bodyInfo == "0")
            {
                Debug.Log("获取产品详情失败");
                Debug.Log(message["msg"].ToString().Trim());
            }
            else if (bodyInfo == "1") //获取产品详情
            {
                Debug.Log("获取产品详情成功");
                Dictionary<string, object> productContentDic;
                if (!string.IsNullOrEmpty(PlayerPrefs.GetString("ProductContent")))
                {
                    productContentDic =
                        Json.Deserialize(PlayerPrefs.GetString("ProductContent")) as Dictionary<string, object>;
                }
                else
                {
                    productContentDic = new Dictionary<string, object>();
                }


                if (productContentDic.ContainsKey(message["itemid"].ToString().Trim())) //当前缓存已经有此产品，直接覆盖
                {
                    productContentDic[message["itemid"].ToString().Trim()] =
                        outputData; //修改某一个值一般采用[]赋值的方法
                }
                else
                {
                    productContentDic.Add(message["itemid"].ToString().Trim(), outputData);
                }

                // The cache is rebuilt by hand: each key is quoted and each value, a reply string,
                // is serialized as a JSON string, with a comma after all but the last entry; e.g.
                // keys 12 and 15 give {"12":"<reply>","15":"<reply>"}.
                string productContent = "{";
                int i = 0;
                foreach (KeyValuePair<string, object> item in productContentDic)
                {
                    i++;
                    productContent = productContent + "\"" + item.Key + "\":" + Json.Serialize(item.Value);
                    if (i != productContentDic.Count) productContent += ",";
                }

                productContent += "}";
                print(productContent);
                // Saved before ShowProductDetail, so the reply stays cached even if showing it
                // throws.
                PlayerPrefs.SetString("ProductContent", productContent);
                ShowProductDetail(message["content"].ToString());
            }
            else //其他情况报错
            {
                Debug.Log("报错");
            }
        }
    }
}
