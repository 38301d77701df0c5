using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 全部项目 -- 场景编辑
/// SystemProject.cs
/// </summary>
public class SystemProject : MonoBehaviour {
    /// <summary>
    /// 多场景 编辑项目 项目唯一ID
    /// </summary>
    public string _projectId;

    /// <summary>
    /// 多场景 编辑项目
    /// </summary>
    public string _projectClass;
    /// <summary>
    /// 项目封面url
    /// </summary>
    public string _imgUrl;
    /// <summary>
    /// 父物体菜单列表
    /// </summary>
    public GameObject _menuObj;

    //项目图片
    public UITexture _projectImg;
    //项目菜单选择
    public GameObject _projectOtherEditorObj;
    //编辑菜单
    public GameObject _btnProjectClassManageObj;

    public GameObject _alphaObj;

    public UILabel _lblAreaNameObj;
    public UILabel _progressPerSecObj;
    int _modelCount, _modelProgress;
    // Use this for initialization
    void Start () {
        // The check also creates the folder, so the later save in DownloadImgAssetFromServe always
        // has a directory to write into.
        if (!ISImgAssetExists(_projectId + ".png")) {
            Debug.Log("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_projectId, _imgUrl));
        } else {
            Debug.Log("本地");
            // The local URL takes the GameObject's name as the file name, so this path finds the
            // saved image only when the object is named after _projectId.
            StartCoroutine(LoadProjectImg(string.Format("file://{0}/SystemProject/{1}.png", Application.persistentDataPath, transform.gameObject.transform.name)));
        }
	}
	


    // 项目图片是否已经存在本地
    private bool ISImgAssetExists(string item)
    {
        string path = Application.persistentDataPath + "/SystemProject/";
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        if (!new System.IO.FileInfo(path + "//" + item).Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// 下载项目图片
    /// </summary>
    IEnumerator DownloadImgAssetFromServe(string ID, string url)
    {
        print(url);
        WWW www = new WWW(url);
        // Yielding suspends the coroutine until the request finishes or fails; error is checked
        // before any bytes are read.
        yield return www;

        print("tttttttttttttttt");

        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] bytes = www.bytes;
                    int lenght = bytes.Length;
                    // The whole response body is written as-is, so a later Start finds the file
                    // and loads it from disk instead of the server.
                    CreateModelFile(Application.persistentDataPath + "/SystemProject/", ID + ".png", bytes, lenght);
                    _projectImg.mainTexture = www.texture;
                    //清除贴图的内存缓冲，已经存到本地了
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    www = null;
                    Resources.UnloadUnusedAssets();
                }

            }
            else
            {
                print(www.error);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }

    // 在本地创建文件
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }

        // FileInfo.Create replaces any file of the same name, so a repeated download overwrites
        // the old cover.
        System.IO.FileStream fs = new System.IO.FileInfo(path + "//" + name).Create();

        fs.Write(info, 0, length);
        fs.Close();
        fs.Dispose();
    }


    // 加载图片
    IEnumerator LoadProjectImg(string url)
    {
        print(url);
        WWW www = new WWW(url);
        yield return www;

        print("tttttttttttttttt");

        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    print("yyyyyyyyy");
                    _projectImg.mainTexture = www.texture;
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    www = null;
                    Resources.UnloadUnusedAssets();
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Data);
        }
    }
   

    /// <summary>
    /// 跳转到场景编辑主场景
    /// </summary>
    void GoToMainScene()
    {
        // The object's name serves as the project id handed to the Main scene. The project name is
        // read from the first UIInput among its children and trimmed.
        GameMain.GetInstance().OpenProjectId = transform.name;
        GameMain.GetInstance().OpenProjectName = gameObject.GetComponentInChildren<UIInput>().value.Trim();
        GameMain.GetInstance().Model = null;
        GameMain.GetInstance().SellectedChangeMesh = null;
        GameMain.GetInstance().EffectId = "";
        Application.LoadLevel("Main");
    }

    // Update is called once per frame
    void Update () {
		
	}

    /// <summary>
    /// 编辑项目
    /// </summary>
    public void BtnEditProjectOnClick()
    {
        print("hhhhhhhhhhhhhhhhh");
    }
    /// <summary>
    /// 其他编辑菜单
    /// </summary>
    public void BtnProjectOtherEditorOnClicked(GameObject o)
    {
        print(o.GetComponent<UIToggle>().value);
        // The editor menu stays shown while this toggle is on, or while this object's name matches
        // the editor id held in Menu_Class, so switching off the selected project's toggle leaves
        // the menu open.
        if (o.GetComponent<UIToggle>().value || Menu_Class.SelectedProjectEditorId== o.name)
        {
            _projectOtherEditorObj.SetActive(true);
        }
        else
        {
            _projectOtherEditorObj.SetActive(false);
        }
    }
}
