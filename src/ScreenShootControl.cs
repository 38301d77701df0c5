/*
 * Captures the screen with a watermark shown and the main UI hidden, saves the capture to the
 * device gallery through NativeGallery, and then shows either a permission tip or a success tip.
 * BtnScreenshootOnClicked switches the watermark on and the UI off before it starts the coroutine.
 * The coroutine waits for end of frame, so the capture shows that state. FinishStorePic restores
 * the UI. It is called at the end of each save and also from the ScreenshotFinished events of the
 * PhotoEditor, PhotoAndroid and PhotoIOS classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;					//使用了文件，所以要加上这个命名空间
using UnityEngine;
using Redspots.Plugins;


public class ScreenShootControl : MonoBehaviour
{
    public GameObject _watermarkObj;

    public GameObject _rootUIObjs;

    public GameObject _permissionTipsObj;

    public GameObject _saveScreenshotSuccessTipsObj;

    private PhotoBehavior _photoBahavior;

    // Use this for initialization
    void Start () {
		
	}

    void Awake()
    {
        _photoBahavior = GetComponent<PhotoBehavior>();
        // These are static events, so they are removed in OnDestroy to keep a destroyed instance
        // from being called.
        PhotoEditor.ScreenshotFinished += PhotoEditor_ScreenshotFinished;
        PhotoAndroid.ScreenshotFinished += PhotoAndroid_ScreenshotFinished;
        PhotoIOS.ScreenshotFinished += PhotoIOS_ScreenshotFinished;
    }

    void OnDestroy()
    {
        PhotoEditor.ScreenshotFinished -= PhotoEditor_ScreenshotFinished;
        PhotoAndroid.ScreenshotFinished -= PhotoAndroid_ScreenshotFinished;
        PhotoIOS.ScreenshotFinished -= PhotoIOS_ScreenshotFinished;
    }

    void PhotoIOS_ScreenshotFinished()
    {
        FinishStorePic();
    }

    void PhotoEditor_ScreenshotFinished()
    {
        FinishStorePic();
    }

    void PhotoAndroid_ScreenshotFinished()
    {
        FinishStorePic();
    }

    public void FinishStorePic()
    {

        Debug.Log("dddddddddddd");

        _watermarkObj.SetActive(false);

        _rootUIObjs.SetActive(true);

    }

    public void BtnScreenshootOnClicked()
    {

        _watermarkObj.SetActive(true);

        _rootUIObjs.SetActive(false);

        // If starting the coroutine throws, the catch puts the UI back as it was before the click.
        try
        {
            StartCoroutine(TakeScreenshotAndSave());
        }
        catch(Exception ex)
        {
            print(ex.Data);

            _rootUIObjs.SetActive(true);

            _watermarkObj.SetActive(false);

        }

    }


    private IEnumerator TakeScreenshotAndSave()
    {
        // At end of frame the finished frame is ready to read, including the UI changes made in
        // the click handler.
        yield return new WaitForEndOfFrame();

        // RGB24 stores no alpha, so the saved image is opaque.
        Texture2D _texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        _texture.ReadPixels(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 0, 0);

        _texture.Apply();

        //Native 保存图片到相册适配
        NativeGallery.Permission permission = NativeGallery.SaveImageToGallery(_texture, Application.productName, "My img {0}.png", null);

        // SaveImageToGallery has already returned, so the texture can be released here.
        Destroy(_texture);

        // Unless access was granted (Denied or ShouldAsk: nothing was saved) the tip tells the
        // user where to allow photo access; Granted is treated as saved.
        if (permission != NativeGallery.Permission.Granted)
        {
            _permissionTipsObj.GetComponent<PermissionTips>()._tipsObj.text = "请在系统的\"设置-隐私-照片\"选项中，允许" + Application.productName + "访问你的手机相册。";
            _permissionTipsObj.SetActive(true);
        }
        else
        {
            _saveScreenshotSuccessTipsObj.SetActive(true);
        }

        // Runs after both outcomes so the UI always comes back.
        FinishStorePic();
    }


    /// <summary>
    /// Desktop variant: it encodes a PNG with alpha and writes it under a folder named after the
    /// product.
    /// </summary>
    private IEnumerator SaveToPC()
    {
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);

        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);

        tex.Apply();

        //Encode to png
        byte[] byt = tex.EncodeToPNG();

        //Destroy
        UnityEngine.Object.Destroy(tex);

        //Save
        string _path = "d:\\" + Application.productName;

        if (!System.IO.Directory.Exists(_path))
        {
            System.IO.Directory.CreateDirectory(_path);
        }

        // ToFileTime gives a count of 100-nanosecond intervals, so each capture gets a numeric
        // name that differs from earlier ones.
        _path = _path + "\\" + System.DateTime.Now.ToFileTime().ToString().Trim() + ".png";

        print(_path);

        System.IO.File.WriteAllBytes(_path, byt);

        _saveScreenshotSuccessTipsObj.SetActive(true);

        FinishStorePic();
    }

    // Update is called once per frame
    void Update () {
		
	}
}
