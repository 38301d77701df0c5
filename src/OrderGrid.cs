/*
 * Holds the inspector references for one order row (its order id, delete button, label objects and
 * product image grid) and has no behaviour of its own.
 */
using UnityEngine;

public class OrderGrid : MonoBehaviour {
    public string _orderId;
    public GameObject _btnDeleteOrder;  

    public GameObject _lblOrderId;
    public GameObject _lblOrderTimeObj;
    public GameObject _lblOrderBuyerNameObj;
    public GameObject _lblOrderBuyerMobileObj;
    public GameObject _lblOrderAllCountObj;
    public GameObject _lblOrderAllPriceObj;
    public GameObject _orderGridProductImgGridObj;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
