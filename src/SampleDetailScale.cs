using UnityEngine;

/// <summary>
/// Closes the full-screen sample view.
/// </summary>
public class SampleDetailScale : MonoBehaviour
{
    public GameObject _contentObj;
    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }
    private void OnEnable()
    {
    }
    public void BtnCloseProductDetailOnClicked()
    {
        // The copied images are removed so the next opening starts with an empty content area.
        for (int i = 0; i < _contentObj.transform.childCount; i++)
        {
            Destroy(_contentObj.transform.GetChild(i).gameObject);
        }
        gameObject.SetActive(false);
    }
}
