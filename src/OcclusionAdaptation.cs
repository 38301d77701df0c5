/*
 * Sets up a detail albedo map on the first material of this object's MeshRenderer during Awake. It
 * turns on the _DETAIL_MULX2 keyword, assigns _detailAldedoMap, and selects the UV set from uvmap.
 * It then applies _detailAldedoMapScale as tiling. Objects without a MeshRenderer are left
 * unchanged.
 */
using System.Xml.Serialization;
using UnityEngine;

public class OcclusionAdaptation : MonoBehaviour
{   
  public Texture _detailAldedoMap;
    void Start()
    {        
    }

    private void Awake()
    {
        InitDetailAlbedoMap();
    }

    public void InitDetailAlbedoMap()
    {
        print("qqqqqqqqqqqqqqqqqq");
        print(_detailAldedoMapScale);
        print(this.name);
        if (this.gameObject.GetComponent<MeshRenderer>())
        {
            // Renderer.materials returns instanced copies, so the changes take effect only after
            // the array is assigned back below.
            Material[] mats = gameObject.GetComponent<MeshRenderer>().materials;
            mats[0].EnableKeyword("_DETAIL_MULX2");
            mats[0].SetTexture("_DetailAlbedoMap", _detailAldedoMap);
            // _UVSec 0 makes the detail map use UV0, and any other value sets 1 for UV1.
            if (uvmap == MODOUVMap.UV0)
            {
                mats[0].SetFloat("_UVSec", 0);
            }
            else
            {
                mats[0].SetFloat("_UVSec", 1);
            }
            mats[0].SetTextureScale("_DetailAlbedoMap", _detailAldedoMapScale);
            gameObject.GetComponent<MeshRenderer>().materials = mats;
            print(this.name);
        }
    }
    public Vector2 _detailAldedoMapScale = new Vector2(1, 1);

    
    [XmlAttribute("uvmap")]
    public MODOUVMap uvmap;
    public enum MODOUVMap
    {
        UV0 = 0, UV1 = 1
    }
    private void OnEnable()
    {
    }
    // Update is called once per frame
    void Update()
    {

    }
}
