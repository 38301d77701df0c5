/*
 * Shows one model-house project's screenshot and opens the project. On start the screenshot is
 * taken from persistentDataPath/ModelHouseProject/{id}.png when that file exists; otherwise it is
 * downloaded from _imgUrl, saved there and displayed. Opening a project copies its id and name
 * into the GameMain singleton, clears the model, mesh and effect selections, and loads the Main
 * scene. A toggle handler shows or hides the extra-editor panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Object = UnityEngine.Object;

public class ModelHouseProject : MonoBehaviour
{
    //当前项目ID
    public string _projectId;
    public string _projectClass;
    //截图Url
    public string _imgUrl;

    public GameObject _menuObj;
	public UITexture _projectImg;
    public GameObject _projectOtherEditorObj;
    public GameObject _btnProjectClassManageObj;
    public GameObject _alphaObj;
    public UILabel _lblAreaNameObj;
    public UILabel _progressPerSecObj;

    int _modelCount;
    int _modelProgress;
    // Use this for initialization
    void Start()
    {
		// The existence check uses _projectId, but the local load uses the GameObject's name. The
		// cached image is found only when the two are equal.
		if (!ISImgAssetExists(_projectId + ".png"))
		{
            Debug.Log("服务器");
			StartCoroutine(DownloadImgAssetFromServe(_projectId, _imgUrl));
		}
		else
		{
            Debug.Log("本地");
			StartCoroutine(LoadProjectImg(string.Format("file://{0}/ModelHouseProject/{1}.png", Application.persistentDataPath, gameObject.transform.name)));
		}
    }

    // Update is called once per frame
    void Update()
    {

    }

	/// <summary>
	///检验缓存文件
	/// </summary>
	/// <returns><c>true</c>, if file exists was ised, <c>false</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	bool ISImgAssetExists(string item)
	{	
		String fullPath = Application.persistentDataPath + "/ModelHouseProject/";

		// Also creates the cache folder when it is missing, so the file can later be written into
		// it.
		if (!Directory.Exists(fullPath))
		{
			Directory.CreateDirectory(fullPath);
		}
		print(fullPath + "//" + item);
		FileInfo file = new FileInfo(fullPath + "//" + item);
		if (!file.Exists)
		{
			Debug.Log(item + "图片未下载");
			return false;
		}
		else
		{
			return true;
		}
	}


	IEnumerator DownloadImgAssetFromServe(string ID, string url)
	{
        print(url);
		WWW www = new WWW(url);
		yield return www;
        print("tttttttttttttttt");
		// yield return cannot sit in a try block that has a catch, so the wait comes before it.
		// Exceptions from saving the file or reading the texture are caught and logged, and the
		// image stays unset.
		try
		{
			if (string.IsNullOrEmpty(www.error))
			{
				if (www.isDone)
				{
					byte[] bytes = www.bytes;
					int fileLength = bytes.Length;
					// Saves the downloaded bytes as {ID}.png so that the next Start finds them
					// through ISImgAssetExists.
					CreateModelFile(Application.persistentDataPath + "/ModelHouseProject/", ID + ".png", bytes, fileLength);
					_projectImg.mainTexture = www.texture;
					//使用资源后释放资源
					Object.DestroyImmediate(www.texture);
					www.Dispose();
					Resources.UnloadUnusedAssets();
					yield break;
				}
			}
			else
			{
				print(www.error);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Data);
		}
	}

    /// <summary>
    /// 创建文件
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="info"></param>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // FileInfo.Create overwrites any existing file of that name. Only the first length bytes
        // of info are written.
        FileStream fileStream = new FileInfo(path + "//" + name).Create();
        fileStream.Write(info, 0, length);
        fileStream.Close();
        fileStream.Dispose();
    }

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
                    //使用资源后释放资源
                    Object.DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    yield break;
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Data);
        }
    }

    void GoToMainScene()
    {
        // The project is identified by this GameObject's name and named by the trimmed text of its
        // child UIInput. These values and the cleared selections are set before LoadLevel so the
        // Main scene can read them.
        GameMain.GetInstance().OpenProjectId = gameObject.transform.name;
		GameMain.GetInstance().OpenProjectName = gameObject.GetComponentInChildren<UIInput>().value.Trim();
        GameMain.GetInstance().Model = null;
        GameMain.GetInstance().SellectedChangeMesh = null;
        GameMain.GetInstance().EffectId = "";
        Application.LoadLevel("Main");
    }

    public void BtnEditProjectOnClick()
    {
        print("hhhhhhhhhhhhhhhhh");
    }
    public void BtnProjectOtherEditorOnClicked(GameObject o)
    {
        print(o.GetComponent<UIToggle>().value);
        // The panel shows when the toggle is on, or when this object's name matches
        // Menu_Class.SelectedProjectEditorId even with the toggle off.
        if (o.GetComponent<UIToggle>().value || Menu_Class.SelectedProjectEditorId == o.name)
        {
            _projectOtherEditorObj.SetActive(true);
        }
        else
        {
            _projectOtherEditorObj.SetActive(false);
        }
    }
}
