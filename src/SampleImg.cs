using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SampleImg : MonoBehaviour
{
    /// <summary>
    /// Passed to the detail view's control so it knows which sample is open.
    /// </summary>
    public int _index;

    public string _imgFileName;

    /// <summary>
    /// Cache folder; CreateModelFile creates it if it does not exist.
    /// </summary>
    public string _localFileUrl;

    public string _imgUrl;

    public GameObject _UISampleDetailScaleObj;

    // Use this for initialization
    private void Start()
    {
        if(!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            // If the image was never cached, the offline path leaves the RawImage's current
            // texture unchanged.
            if (ISImgAssetExists(_localFileUrl + _imgFileName))
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format(@"file://{0}/{1}", _localFileUrl, _imgFileName)));
            }
        }
        else
        {
            print(_localFileUrl);
            if (!ISImgAssetExists(_localFileUrl + _imgFileName))
            {
                StartCoroutine(DownloadSampleImgFromServe(_imgUrl, _imgFileName));
            }
            else
            {
                StartCoroutine(DownloadImgAssetFromDevice(string.Format(@"file://{0}/{1}", _localFileUrl, _imgFileName)));
            }
        }

    }

    // Update is called once per frame
    private void Update()
    {

    }

    /// <summary>
    /// 判断图片资源是否存在
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool ISImgAssetExists(string item)
    {
        // FileInfo.Exists does not throw for a missing path; it reports false.
        FileInfo _file = new FileInfo(item);
        
        if (!_file.Exists)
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
    ///  下载商品详情的图片
    /// </summary>
    /// <returns></returns>
    private IEnumerator DownloadSampleImgFromServe(string url,string fileName)
    {
        print(url);
       
        WWW www = new WWW(url);
        yield return www;

        print("tttttttttttttttt");

        // Only yield break appears inside the try, because C# rejects yield return inside a try
        // that has a catch.
        try
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.isDone)
                {
                    byte[] bytes = www.bytes;
                    int length = bytes.Length;

                    // Writing the bytes first means the next Start finds the file cached and takes
                    // the local path.
                    CreateModelFile(_localFileUrl, fileName, bytes, length);

                    gameObject.GetComponent<RawImage>().texture = www.texture;

                    // Integer arithmetic: a 800x600 texture gives 600*1080/800 = 810, and 700x500
                    // gives 540000/700 = 771 after truncation.
                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080  / www.texture.width);


                    // Each read of www.texture makes a new texture, so this destroys a copy, not
                    // the one the RawImage shows.
                    DestroyImmediate(www.texture);
                    www.Dispose();
                    // Frees assets that nothing references any more, such as the texture copies
                    // made above.
                    Resources.UnloadUnusedAssets();

                    yield break;
                }
            }
            else
            {
                print(www.error);
            }
        }
        catch (System.Exception ex)
        {
            // 异常处理
            Debug.Log(ex.Data);
        }

    }

    private void CreateModelFile(string path, string name, byte[] info, int length)
    {
        //文件流信息
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // FileInfo.Create truncates an existing file, so a new download replaces the old copy.
        FileStream sw = new FileInfo(path + "//" + name).Create();
        sw.Write(info, 0, length);
        sw.Close();
        sw.Dispose();

    }

    private IEnumerator DownloadImgAssetFromDevice(string url)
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
                  
                    print("aaaaaaa");
                    gameObject.GetComponent<RawImage>().texture = www.texture;

                    gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, www.texture.height * 1080  / www.texture.width);


                    DestroyImmediate(www.texture);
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
        catch (System.Exception ex)
        {
            // 异常处理
            Debug.Log(ex.Data);
        }

    }

    public void BtnDetailOnClicked()
    {
        _UISampleDetailScaleObj.SetActive(true);
        GameObject scaleImg = Instantiate(Resources.Load("SampleDetailScaleImg")) as GameObject;
        // Assigning parent keeps the world transform, so scale and position are reset to local
        // values below.
        scaleImg.transform.parent = _UISampleDetailScaleObj.GetComponent<SampleDetailScale>()._contentObj.transform;
        scaleImg.GetComponent<RawImage>().texture = gameObject.GetComponent<RawImage>().texture;
        scaleImg.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, gameObject.GetComponent<RawImage>().texture.height * 1080  / gameObject.GetComponent<RawImage>().texture.width);

        scaleImg.GetComponent<RectTransform>().localScale = Vector3.one;
        // Raises the image by half its height, for example y = 405 for a rect 810 high.
        scaleImg.GetComponent<RectTransform>().localPosition = new Vector3(0, scaleImg.GetComponent<RectTransform>().sizeDelta.y / 2f , 0);

        // Set last, after the detail object is active and the image is in place.
        _UISampleDetailScaleObj.GetComponent<SampleDetailScaleControl>()._currentIndex = _index;
    }

}
