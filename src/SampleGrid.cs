using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using MiniJSON;

public class SampleGrid : MonoBehaviour
{
    public string ID;
    public UILabel _lblTitleObj;
    public List<string> _thumb = new List<string>();
    // Use this for initialization
    void Start()
    {

        // A URL ending in /thumbs/a.jpg yields the file name a.jpg, so different URLs that end in
        // the same name share one cached file.
        string[] strArray = _thumb[0].Split('/');
        if (!ISImgAssetExists(strArray[strArray.Length - 1]))
        {
            print("服务器");
            StartCoroutine(DownloadImgAssetFromServe(_thumb[0], strArray[strArray.Length - 1]));
        }
        else
        {
            print("本地");
            string url = string.Format("{0}/Sample/{1}", Application.persistentDataPath, strArray[strArray.Length - 1]);
            StartCoroutine(DownloadImgAssetFromDevice(string.Format("file://{0}", url)));
        }
    }
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Creates the Sample folder if it is absent, as a side effect, then reports whether the named
    /// file is in it.
    /// </summary>
    private bool ISImgAssetExists(string item)
    {
        //检测指定目录是否存在,如果不存在则创建.
        string path = Application.persistentDataPath + "/Sample/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        print(path + "//" + item);
        FileInfo fileInfo = new FileInfo(path + "//" + item);
        if (!fileInfo.Exists)
        {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }
    IEnumerator DownloadImgAssetFromDevice(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    GetComponent<UITexture>().mainTexture = www.texture;
                    UnityEngine.Object.DestroyImmediate(www.texture);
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
        catch (System.Exception e)
        {
            Debug.Log(e.Data);
        }
    }
    IEnumerator DownloadImgAssetFromServe(string url, string fileName)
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
                    // The bytes are saved before the texture is shown, so the next Start finds the
                    // file and skips the download.
                    byte[] result = www.bytes;
                    int length = result.Length;
                    CreateModelFile(Application.persistentDataPath + "/Sample/", fileName, result, length);
                    GetComponent<UITexture>().mainTexture = www.texture;
                    UnityEngine.Object.DestroyImmediate(www.texture);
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
        catch (System.Exception e)
        {
            Debug.Log(e.Data);
        }
    }
    /// <summary>
    /// 创建文件
    /// </summary>
    /// <param name="path">路径</param>
    /// <param name="name">文件名</param>
    /// <param name="info">写入的信息</param> 
    /// <param name="length">数据长度</param> 
    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //检测指定目录是否存在,如果不存在则创建.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // FileInfo.Create overwrites any existing file of that name.
        FileStream fsToWrite = new FileInfo(path + "//" + name).Create();
        // Writes the first length bytes; the caller passes the whole array's length.
        fsToWrite.Write(info, 0, length);
        fsToWrite.Close();
        fsToWrite.Dispose();

    }
}
