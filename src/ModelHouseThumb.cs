/*
 * Shows a set of pictures in three slots (previous, middle, next) and lets the user step through
 * them. Init takes a list of picture URLs. Online it downloads the first picture and saves each
 * download under persistentDataPath/HouseThumes by its last URL segment. Offline it keeps only
 * URLs with a saved copy and loads those from disk. Each load appends a texture to _thumbTex and
 * chains the load of the following picture, so the next button only moves onto pictures already
 * loaded. Touching the background or a system-project row closes the viewer.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

public class ModelHouseThumb : MonoBehaviour {
    public Camera _uiCameraObj;
    /// <summary>
    /// Picture URLs; a URL's local file name is its part after the last '/'.
    /// </summary>
    private List<string> _thumbes = new List<string>();
    private string _localFileUrl = "";
    /// <summary>
    /// Index of the picture in the middle slot; the slot code reads _thumbTex at this index and its
    /// neighbours.
    /// </summary>
    private int _currentThumbIndex;

    /// <summary>
    /// Textures appended as each load finishes; the slot code reads entry i as picture i.
    /// </summary>
    private List<Texture> _thumbTex = new List<Texture>();
    public UITexture _preThumb, _midThumb, _nextThumb;

    void OnEnable() {
    }
    // Use this for initialization
    void Awake() {
        // Ends with '/', so a file name is appended directly.
        _localFileUrl = string.Format("{0}/HouseThumes/", Application.persistentDataPath);
    }


    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Runs on every frame the pointer is held, not once per tap: one touch, or the left mouse
        // button.
        if (Input.touchCount == 1 || Input.GetMouseButton(0)) {
            // A touch's position is used when present; otherwise the mouse position is used.
            Vector3 _pointerPos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            Ray ray = _uiCameraObj.ScreenPointToRay(_pointerPos);
            RaycastHit hit;
            // NameToLayer gives the layer index; shifting 1 by it makes a mask that hits only the
            // UI layer.
            LayerMask _layer = 1 << LayerMask.NameToLayer("UI");
            if (Physics.Raycast(ray, out hit, 1000.0f, _layer)) {
                print(hit.collider.gameObject.name);
                // Only colliders with these exact names close the viewer; other UI hits are
                // printed and ignored.
                if (hit.collider.gameObject.name == "bg" || hit.collider.gameObject.name == "SystemProjectGrid(Clone)") {
                    EasyTouch_On_TouchUp();
                }
            }
        }
    }
    /// <summary>
    /// Resets the slots and texture list for a new picture set and starts loading the first
    /// picture. Online, the list must hold at least one URL, since _thumbes[0] is read without a
    /// check.
    /// </summary>
    public void Init(List<string> thumbes) {
        gameObject.SetActive(true);
        // Offline this reference is then replaced by a new filtered list, so the caller's list is
        // left unchanged.
        _thumbes = thumbes;
        _thumbTex.Clear();
        _preThumb.mainTexture = null;
        _nextThumb.mainTexture = null;
        _currentThumbIndex = 0;
        // A next-picture download stopped by an earlier close must not keep the next button shut.
        _loadImg = false;


        // Offline, URLs without a saved file are dropped. Example: of three URLs only the second
        // was saved, so one entry is left and that picture becomes index 0.
        if (!(GameMain.CheckInternet())) {
            List<string> _localThuems = new List<string>();
            foreach (string _fileUrl in _thumbes) {
                string[] _fileurls = _fileUrl.Split('/');
                if (ISImgAssetExists(_localFileUrl + _fileurls[_fileurls.Length - 1])) {//判断文件是否存在
                    _localThuems.Add(_fileUrl);
                }
            }
            _thumbes = _localThuems;
            if (_thumbes.Count > 0) {
                string[] _fileurls = _thumbes[0].Split('/');
                if (ISImgAssetExists(_localFileUrl + _fileurls[_fileurls.Length - 1])) {
                    StartCoroutine(DownloadImgAssetFromDevice(_localFileUrl + _fileurls[_fileurls.Length - 1]));
                }
            } else {
                // No saved picture at all: the viewer closes without showing anything.
                gameObject.SetActive(false);
                return;
            }
        } else {
            StartCoroutine(DownloadImgAssetFromServe(_thumbes[0]));
        }
    }
    //判断缩略图是否存在
    private bool ISImgAssetExists(string item) {
        if (!new FileInfo(item).Exists) {
            Debug.Log(item + "图片未下载");
            return false;
        }
        return true;
    }
    //第一次初始化时加载图片（引用本地）
    private IEnumerator DownloadImgAssetFromDevice(string url) {
        print(url);
        WWW www = new WWW("file://" + url);
        yield return www;
        print("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty(www.error)) {
                if (www.isDone) {
                    byte[] _bytes = www.bytes;
                    int _length = _bytes.Length;
                    // Each www.texture read makes a new texture, so this destroys a spare copy,
                    // not the one handed to the slot.
                    _thumbTex.Add(www.texture);
                    _midThumb.mainTexture = _thumbTex[_currentThumbIndex];

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    // Frees assets no longer referenced now that the request is disposed.
                    Resources.UnloadUnusedAssets();

                    // Preloads the following picture into the next slot when one remains and its
                    // file exists, so the next button has something to step onto.
                    if (_currentThumbIndex + 1 < _thumbes.Count) {
                        string[] _fileurls = _thumbes[_currentThumbIndex + 1].Split('/');
                        if (ISImgAssetExists(_localFileUrl + _fileurls[_fileurls.Length - 1])) {
                            StartCoroutine(DownloadNextImgAssetFromDevice(_localFileUrl + _fileurls[_fileurls.Length - 1]));
                        }

                    }
                    yield break;
                }
            } else {
                print(www.error);
            }
        } catch (Exception e) {
            Debug.Log(e.Data);
        }
    }
    //加载下一张图片（引用本地）
    private IEnumerator DownloadNextImgAssetFromDevice(string url) {
        // Fills only the next slot and leaves _loadImg alone, so only the _thumbTex.Count check
        // holds the next button back until this finishes.
        WWW www = new WWW("file://" + url);
        yield return www;
        print("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty(www.error)) {
                if (www.isDone) {
                    byte[] _bytes = www.bytes;
                    int _length = _bytes.Length;
                    _thumbTex.Add(www.texture);
                    _nextThumb.mainTexture = _thumbTex[_currentThumbIndex + 1];

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                    yield break;
                }
            } else {
                print(www.error);
            }
        } catch (Exception e) {
            Debug.Log(e.Data);
        }
    }
    //第一次初始化时从服务器下载图片并保存到本地
    private IEnumerator DownloadImgAssetFromServe(string url) {
        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty(www.error)) {
                if (www.isDone) {
                    byte[] _bytes = www.bytes;
                    int _length = _bytes.Length;

                    string[] _fileurls = url.Split('/');
                    // The file is saved before the texture is taken; if CreateModelFile throws,
                    // the catch logs e.Data and the picture is not shown.
                    CreateModelFile(_localFileUrl, _fileurls[_fileurls.Length - 1], _bytes, _length);

                    _thumbTex.Add(www.texture);
                    _midThumb.mainTexture = _thumbTex[_currentThumbIndex];

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();

                    // Online, the next picture is fetched from the server even when a saved copy
                    // exists.
                    if (_currentThumbIndex + 1 < _thumbes.Count) {
                        StartCoroutine(DownloadNextImgAssetFromServe(_thumbes[_currentThumbIndex + 1]));
                    }
                    yield break;
                }
            } else {
                print(www.error);
            }
        } catch (Exception e) {
            Debug.Log(e.Data);
        }
    }
    //第一次初始化之外，下载图片（显示图片时已经下载完毕）
    private bool _loadImg;
    private IEnumerator DownloadNextImgAssetFromServe(string url) {

        print(url);
        WWW www = new WWW(url);
        yield return www;
        print("tttttttttttttttt");
        try {
            if (string.IsNullOrEmpty(www.error)) {
                if (www.isDone) {
                    byte[] _bytes = www.bytes;
                    int _length = _bytes.Length;

                    string[] _fileurls = url.Split('/');
                    CreateModelFile(_localFileUrl, _fileurls[_fileurls.Length - 1], _bytes, _length);

                    _thumbTex.Add(www.texture);
                    _nextThumb.mainTexture = _thumbTex[_currentThumbIndex + 1];

                    DestroyImmediate(www.texture);
                    www.Dispose();
                    Resources.UnloadUnusedAssets();
                }
            } else {
                print(www.error);
            }
        } catch (Exception e) {
            Debug.Log(e.Data);
        }
        // Cleared after success, error or caught exception alike, so a failed download does not
        // lock the next button.
        _loadImg = false;
    }
    public void BtnPreThumbOnClicked() {
        // Nothing to show while the first picture is still loading.
        if (_thumbTex.Count == 0) {
            return;
        }
        // From index 2 or more it steps back and fills all three slots; for example, index 3
        // becomes 2, showing pictures 1, 2 and 3. From index 1 or 0 the else branch goes to index
        // 0 with an empty previous slot.
        if (_currentThumbIndex > 1) {
            print(_currentThumbIndex);
            _currentThumbIndex--;
            _nextThumb.mainTexture = _thumbTex[_currentThumbIndex + 1];
            _midThumb.mainTexture = _thumbTex[_currentThumbIndex];
            _preThumb.mainTexture = _thumbTex[_currentThumbIndex - 1];
        } else {
            _currentThumbIndex = 0;
            if (_currentThumbIndex + 1 < _thumbTex.Count) {
                _nextThumb.mainTexture = _thumbTex[_currentThumbIndex + 1];
            }

            _midThumb.mainTexture = _thumbTex[_currentThumbIndex];
            _preThumb.mainTexture = null;
        }
    }
    public void BtnNextThumbOnClicked() {
        // Waits while the picture that next would show is still loading.
        if (_loadImg || _currentThumbIndex + 1 >= _thumbTex.Count) {
            return;
        }
        // Example with 5 URLs and 4 textures loaded at index 2: 2 + 2 < 5, so the index becomes 3
        // and picture 4 is requested. On the next click at index 3, 3 + 2 < 5 fails, so the else
        // branch moves to the last picture.
        if (_currentThumbIndex + 2 < _thumbes.Count) {
            _currentThumbIndex++;
            _preThumb.mainTexture = _thumbTex[_currentThumbIndex - 1];
            _midThumb.mainTexture = _thumbTex[_currentThumbIndex];

            // When the picture after the new middle one is not loaded yet, it is fetched from disk
            // offline or from the server online; only the server path sets _loadImg.
            if (_currentThumbIndex + 1 >= _thumbTex.Count) {
                if (GameMain.CheckInternet() == false) {
                    string[] _fileurls = _thumbes[_currentThumbIndex + 1].Split('/');
                    if (ISImgAssetExists(_localFileUrl + _fileurls[_fileurls.Length - 1])) {//判断文件是否存在
                        StartCoroutine(DownloadNextImgAssetFromDevice(_localFileUrl + _fileurls[_fileurls.Length - 1]));
                    }
                } else {
                    _loadImg = true;
                    StartCoroutine(DownloadNextImgAssetFromServe(_thumbes[_currentThumbIndex + 1]));
                }
            } else {
                _nextThumb.mainTexture = _thumbTex[_currentThumbIndex + 1];
            }
        } else {
            // Last picture reached: the index is set to the final URL, whose texture the guard
            // above has already found loaded, and the next slot is emptied.
            _currentThumbIndex = _thumbes.Count - 1;
            if (_currentThumbIndex - 1 >= 0) {
                _preThumb.mainTexture = _thumbTex[_currentThumbIndex - 1];
            }
            _midThumb.mainTexture = _thumbTex[_currentThumbIndex];
            _nextThumb.mainTexture = null;
        }
        print(_currentThumbIndex);
    }
    /// <summary>
    /// Clears all three slots and hides the viewer; deactivating the GameObject stops its running
    /// load coroutines. _thumbTex keeps its textures until the next Init clears the list.
    /// </summary>
    public void BtnCloseOnClicked() {
        _preThumb.mainTexture = null;
        _midThumb.mainTexture = null;
        _nextThumb.mainTexture = null;
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Same closing steps as BtnCloseOnClicked, reached from Update when the background or a
    /// system-project row is touched.
    /// </summary>
    void EasyTouch_On_TouchUp() {
        print("uuuuuu");
        _preThumb.mainTexture = null;
        _midThumb.mainTexture = null;
        _nextThumb.mainTexture = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves downloaded bytes as path + name, creating the folder first and throwing IOException
    /// when the name resolves outside path.
    /// </summary>
    private void CreateModelFile(string path, string name, byte[] info, int length) {
        //文件夹不存在时先创建文件夹
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        string _filePath = path + "//" + name;
        if (!IsInsideFolder(path, _filePath)) {
            throw new IOException("Invalid file name: " + name);
        }
        FileStream fileStream = new FileInfo(_filePath).Create();
        fileStream.Write(info, 0, length);
        fileStream.Close();
        fileStream.Dispose();
    }
    /// <summary>
    /// True only when filePath resolves under folder; the added separator keeps a sibling folder
    /// sharing the prefix from matching.
    /// </summary>
    private static bool IsInsideFolder(string folder, string filePath) {
        string _root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(_root, StringComparison.Ordinal);
    }
}
