using UnityEngine;
using UnityEngine.UI;
public class BtnSliderMaterialScaleInfo : MonoBehaviour
{
    public Text _lblTextObj;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The label shows the reciprocal of MaterialScale, so a scale of 0.5 reads "x2.0".
        _lblTextObj.text = string.Format("x{0}", (1d / GameMain.GetInstance().MaterialScale).ToString("0.0").Trim());
    }
}
