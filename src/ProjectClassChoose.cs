using UnityEngine;


/// <summary>
/// Holds the project and project class ids for a selectable entry.
/// </summary>
public class ProjectClassChoose : MonoBehaviour
{
    public string _projectId;
    public string _projectClassId;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
