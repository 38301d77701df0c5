/*
 * Closing the product detail panel destroys every child under _contentObj, re-enables
 * _nguiCameraObj when one is assigned, and hides this panel. The other Unity callbacks are empty.
 */
using UnityEngine;
using MiniJSON;

public class UIProductDetail : MonoBehaviour
{

    public GameObject _nguiCameraObj;
    public GameObject _contentObj;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        

    }

   
    #region 事件处理
    //关闭产品详情面板
    public void BtnCloseProductDetailOnClicked()
    {
        for (int i = 0; i < _contentObj.transform.childCount; i++)
        {
            Destroy(_contentObj.transform.GetChild(i).gameObject);
        }
        if (_nguiCameraObj)
        {
            _nguiCameraObj.SetActive(true);
        }
        gameObject.SetActive(false);
    }
    #endregion
}
