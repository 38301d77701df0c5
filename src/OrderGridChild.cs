using UnityEngine;

/// <summary>
/// The same as OrderGrid, but without the buyer fields or the delete button.
/// </summary>
public class OrderGridChild : MonoBehaviour {
    public GameObject _lblOrderId;
    public GameObject _lblOrderTimeObj;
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
