/*
 * Lets the user move a project into another category. Clicking a project's button shows a chooser
 * panel and fills its grid with one button per category from a JSON list cached in PlayerPrefs.
 * Each button carries the category id, and the clicked object's name as the project id. Choosing a
 * button sends a GET request with the user, project and category ids. When the JSON reply has body
 * "1", the panel is hidden, its buttons are destroyed and Menu.UpdateInit is called on this
 * GameObject; closing the panel destroys the buttons the same way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using MiniJSON;

public class ProjectClassManage : MonoBehaviour
{
    public GameObject _projectClassChooseObj;
    public GameObject _projectClassChooseGridObj;
    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// o.name is taken as the project id. Buttons are only ever added here, so closing or a
    /// successful update must remove them before the next opening, or a second set joins the grid.
    /// </summary>
    public void BtnProjectClassManageOnClicked(GameObject o)
    {
        _projectClassChooseObj.SetActive(true);
        // The category list is read from the per-user PlayerPrefs key; if that key is missing, classes
        // is null and the loop below throws.
        var classes = Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}", PlayerPrefs.GetString("UserId")))) as List<object>;
        print(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}", PlayerPrefs.GetString("UserId"))));
        int index = 0;
        foreach (object item in classes)
        {
            // 取出单个的包
            Dictionary<string, object> classInfo = item as Dictionary<string, object>;
            print(classInfo["id"].ToString().Trim());
            // The prefab must hold a UILabel in its children plus UIButton and ProjectClassChoose
            // components, since each is fetched without a null check.
            GameObject chooseBtn = Instantiate(Resources.Load("ProjectClassChoose")) as GameObject;
            chooseBtn.transform.parent = _projectClassChooseGridObj.transform;
            chooseBtn.transform.localScale = Vector3.one;
            // Buttons are named by their zero-based place in the list, so the third entry is named
            // "2".
            chooseBtn.name = index.ToString();
            chooseBtn.transform.GetComponentInChildren<UILabel>().text = classInfo["classname"].ToString().Trim();
            chooseBtn.GetComponent<ProjectClassChoose>()._projectClassId = classInfo["id"].ToString().Trim();
            chooseBtn.GetComponent<ProjectClassChoose>()._projectId = o.name;
            // The handler takes one GameObject parameter, so each button passes its own chooseBtn to
            // say which category was chosen.
            EventDelegate chooseOnClicked = new EventDelegate(GetComponent<ProjectClassManage>(), "BtnProjectClassChooseOnClicked");
            chooseOnClicked.parameters[0].obj = chooseBtn;
            chooseBtn.GetComponent<UIButton>().onClick.Add(chooseOnClicked);

            index++;
        }
        // Forces the grid to lay out the new children now instead of waiting for its own update.
        _projectClassChooseGridObj.GetComponent<UIGrid>().repositionNow = true;
        _projectClassChooseGridObj.GetComponent<UIGrid>().Reposition();
    }
    public void BtnCloseProjectClassManageOnClicked()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and every button is reached.
        for (int i = 0; i < _projectClassChooseGridObj.transform.childCount; i++)
        {
            print("dsdsdsd");
            Destroy(_projectClassChooseGridObj.transform.GetChild(i).gameObject);
        }
        _projectClassChooseObj.SetActive(false);
    }
    public void BtnProjectClassChooseOnClicked(GameObject o)
    {
        print(o.GetComponent<ProjectClassChoose>()._projectClassId);
        StartCoroutine(UpdateProjectClass(o.GetComponent<ProjectClassChoose>()._projectId, o.GetComponent<ProjectClassChoose>()._projectClassId));

    }
    IEnumerator UpdateProjectClass(string projectId, string projectClassId)
    {
        // The query carries the stored user id, the project id as itemid and the category id as
        // classid, after the root URL from UserActivation.
        string url = string.Format("{0}/app/fangan/edit_fangan.php?userid={1}&itemid={2}&classid={3}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), projectId, projectClassId);
        print(url);        
        UnityWebRequest upload = UnityWebRequest.Get(url);
        yield return upload.Send();

        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            print("aaaaaaaaaaaaaaaaa");
            string updateResult = System.Text.Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(updateResult);
            var result = Json.Deserialize(updateResult) as Dictionary<string, object>;
            // Only "0" and "1" are handled; any other body leaves the panel open and logs nothing
            // more.
            string body = result["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("修改方案的分类失败");
                Debug.Log(result["msg"].ToString().Trim());
            }
            else if (body == "1")
            {
                Debug.Log("修改方案的分类成功");
                _projectClassChooseObj.SetActive(false);
                for (int i = 0; i < _projectClassChooseGridObj.transform.childCount; i++)
                {
                    print("dsdsdsd");
                    Destroy(_projectClassChooseGridObj.transform.GetChild(i).gameObject);
                }
                // Needs a Menu component on this same GameObject to refresh the project list.
                gameObject.GetComponent<Menu>().UpdateInit();
            }
        }

        if (upload.error != null)
        {
            Debug.Log("Error during upload: " + upload.error);
        }
    }
}
