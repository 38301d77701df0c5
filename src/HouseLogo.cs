/*
 * Loads a house logo texture from the URL stored under the "ShowStage" PlayerPrefs key, caching
 * the file under persistentDataPath/Logo/ by the URL's last path segment. Start uses a cached file
 * whenever one exists, online or not. When there is no cached file, it downloads from the URL if
 * online and otherwise falls back to _defaultTex; it also uses _defaultTex when no URL is stored.
 * The download coroutine writes the bytes to the cache before taking the texture, so later runs
 * find the file locally.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class HouseLogo : MonoBehaviour
{
	private string _imgFileName;
	private string _localFileUrl;
	private string _imgUrl;

	public Texture2D _houseLogo;
    public Texture2D _defaultTex;
	// Use this for initialization
	void Start ()
	{
		// A missing key returns an empty string, which sends Start to the default texture.
		string showStage= PlayerPrefs.GetString("ShowStage");

		print (showStage);
		if(!string.IsNullOrEmpty(showStage))
		{
			var arrlogo = showStage.Split (new char[]{ '/' });

			// The cache name is the text after the last '/', so "x/y/logo.png" is stored as
			// "logo.png".
			_imgFileName = arrlogo [arrlogo.Length - 1];

			// The trailing slash lets the existence check join the folder and file name directly.
			_localFileUrl = string.Format ("{0}/Logo/", Application.persistentDataPath);

			_imgUrl = showStage;



			// When offline with no cached file, the default texture is used and no request is
			// made.
			if (!GameMain.CheckInternet()) {

				print ("未链接网络，提示链接网络");
				print(_localFileUrl);
				print (_imgFileName);
				if (ISImgAssetExists (_localFileUrl + _imgFileName))
					StartCoroutine (DownloadImgAssetFromDevice (string.Format ("file://{0}/{1}", _localFileUrl, _imgFileName)));
				else
					_houseLogo=_defaultTex;

			} else {

				print (_localFileUrl);
				if (ISImgAssetExists (_localFileUrl + _imgFileName))
					StartCoroutine (DownloadImgAssetFromDevice (string.Format ("file://{0}/{1}", _localFileUrl, _imgFileName)));
				else
					StartCoroutine (DownloadLogoImgFromServe (_imgUrl, _imgFileName));
			}
		}else
		{
			
			_houseLogo=_defaultTex;
		}


	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	//检测本地是否已经存在图片文件
	private bool ISImgAssetExists (string item)
	{
		// Exists reports false for a missing file, so an absent cache is handled without an
		// exception.
		FileInfo fileInfo = new FileInfo(item);  //filename:字符串，如：test.text

		if (!fileInfo.Exists)     //判断文件是否存在
		{
			Debug.Log(item.ToString() + "图片未下载");
			return  false;
		}
		return true;
	}
	//下载图片
	IEnumerator DownloadLogoImgFromServe (string url, string fileName)
	{

		print (url);
		print (fileName);
		WWW www = new WWW (url);
		// The coroutine waits here until the request finishes before checking its error.
		yield return www;
		print ("hhhhhhhhhhhhhhh");
		if (string.IsNullOrEmpty (www.error)) {
			if (www.isDone) {

				byte[] bt = www.bytes;

				int bytesLength = bt.Length;

				// The downloaded bytes are saved before the texture is used, so the next Start can
				// load the logo from the device.
				CreateModelFile (_localFileUrl, fileName, bt, bytesLength);

				float _aspectRatio = (float)www.texture.width / www.texture.height;



				_houseLogo = www.texture;

				Object.DestroyImmediate (www.texture);

				www.Dispose ();
				//这里进行调用才能释放内存
				Resources.UnloadUnusedAssets ();

			}
		} else {
			print (www.error);
		}

	
	}


	/// <summary>
	/// Creates the Logo folder when needed; FileInfo.Create replaces any existing file of the same
	/// name.
	/// </summary>
	void CreateModelFile (string path, string name, byte[] info, int length)
	{

		//如果文件夹不存在的话，就创建这个文件夹
		if (!Directory.Exists (path)) {
			Directory.CreateDirectory (path);
		}
		print (path + "//" + name);

		//文件流创建文件
		FileStream fs = new FileInfo (path + "//" + name).Create ();

		fs.Write (info, 0, length);

		fs.Close ();

		fs.Dispose ();

	}
		
	IEnumerator DownloadImgAssetFromDevice (string url)
	{
		WWW www = new WWW (url);
		yield return www;
		print ("tttttttttttttttt");
		try {

			if (string.IsNullOrEmpty (www.error)) {
				if (www.isDone) {
					print ("aaaaaaa");
				
					_houseLogo = www.texture;

					Object.DestroyImmediate (www.texture);

					www.Dispose ();
					//这里进行调用才能释放内存
					Resources.UnloadUnusedAssets ();
					yield break;
				}
			} else {
				print (www.error);

			}
		} catch (System.Exception ex) {
			// Exceptions thrown while handling the loaded texture are logged through ex.Data and
			// not rethrown.
			Debug.Log (ex.Data);
		}

	}

}
