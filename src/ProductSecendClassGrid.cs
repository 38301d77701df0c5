using UnityEngine;


/*
 * 产品二级目录格子
 * 
 * */

public class ProductSecendClassGrid : MonoBehaviour
{
    /// <summary>
    /// The ids are kept as strings; "0" is the default before they are assigned.
    /// </summary>
    public string _catid = "0";
    public string _rzsxid = "0"; //fitmentMaterialId
    public string _materialId = "0"; //materialId
    public string _materialSeriesId = "0"; //materialClassId
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
