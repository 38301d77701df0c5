using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Holds the two material grids shown side by side; it has no behaviour of its own.
/// </summary>
public class PosterMaterial : MonoBehaviour
{


	public PosterMaterialGrid _posterMaterialGridLeft;
	public PosterMaterialGrid _posterMaterialGridRight;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


}
