using UnityEngine;

public class MeshesCategory : MonoBehaviour
{
    /// <summary>
    /// Declared as a new field, so it hides the inherited Object.name; writing it does not rename
    /// the GameObject.
    /// </summary>
    public string name;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
