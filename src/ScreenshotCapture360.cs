/*
 * Takes a six-face panoramic capture of the scene plus a square screen thumbnail, collects the
 * material selections of the current furniture model, uploads everything in one multipart form,
 * and shows the image the server returns. The button handler positions a second camera at the
 * player camera, copies its skybox, hides the UI and starts TakeMainTex. TakeMainTex turns that
 * camera face by face and waits on GetPanoramicMainTex1 for each face, which hands its JPEG back
 * through the shared renderedFaceBytes field. The encoded faces, thumbnail and material strings
 * then go to AddPanoramicNew, which posts them and on success starts LoadPanoramicCode.
 * Reflection-based component copying, a cubemap-to-equirectangular capture and a file writer sit
 * alongside.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ScreenshotCapture360 : MonoBehaviour {
    public Camera _playerCamera;
    public Camera _panoramicCameraObj;
    /// <summary>
    /// Only the number of elements is used: each element drives one face-capture iteration and its
    /// vector is never read. AddPanoramicNew indexes faces 0 to 5, so at least six entries are
    /// needed.
    /// </summary>
    public Vector3[] _panoramicCameraLocalRotation;
    public GameObject _panoramicTipPanelObj;
    public Image _panoramicCodeObj;
    public Text _panoramicTipTextObj;
    public GameObject _screenshotCapture360ProjectPanelObj;
    public InputField _inputPanoramicNameObj;
    /// <summary>
    /// The four share fields start empty and are filled only from a successful upload response.
    /// </summary>
    public string _shareItemId = "";
    public string _shareTitle = "";
    public string _shareMainImgUrl = "";
    public string _shareWebisteUrl = "";

    public GameObject _uiRootObj;
    public GameObject _unInternetTipObj;
    /// <summary>
    /// CreateModelFile takes its own path parameter, which hides this field.
    /// </summary>
    private string path;
    /// <summary>
    /// Holds the result of the latest face render. TakeMainTex reads it right after each face
    /// coroutine finishes and clears it at the end, so the next render must not start before the
    /// previous read.
    /// </summary>
    private byte[] renderedFaceBytes;

    /// <summary>
    /// Created on the first Capture call and reused by later calls.
    /// </summary>
    private Material equirectangularConverter;

    //相册
    [DllImport("__Internal", EntryPoint = "ScreenImage")]
    private static extern void ScreenImage();

    //拍照
    [DllImport("__Internal", EntryPoint = "LocalPhoto")]
    private static extern void LocalPhoto();

    //保存的图片路径
    [DllImport("__Internal", EntryPoint = "GetPicPath")]
    private static extern string GetPicPath();

    //保存到相册
    [DllImport("__Internal", EntryPoint = "SaveWallpaper")]
    private static extern void SaveWallpaper();
    // Use this for initialization
    void Start () {
        path = Application.persistentDataPath + "/";
    }

    // Update is called once per frame
    void Update () {

    }

    public void BtnOpenScreenshotCapture360PanelOnClicked()
    {
        _screenshotCapture360ProjectPanelObj.SetActive(true);
    }

    public void BtnCloseScreenshotCapture360PanelOnClicked()
    {
        _screenshotCapture360ProjectPanelObj.SetActive(false);
    }

    /// <summary>
    /// Always closes the project panel first. Without internet it only shows the tip, and no camera
    /// or UI state changes.
    /// </summary>
    public void BtnScreenshotCapture360OnClicked()
    {
        _screenshotCapture360ProjectPanelObj.SetActive(false);
        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            _unInternetTipObj.SetActive(true);
            return;
        }
        _panoramicCameraObj.gameObject.SetActive(true);
        // The panoramic camera is aligned with the player camera, then pitch is zeroed while yaw
        // and roll are kept. For example, a player rotation of (30, 45, 0) becomes (0, 45, 0), so
        // the first face looks level.
        _panoramicCameraObj.transform.localPosition = _playerCamera.transform.localPosition;
        _panoramicCameraObj.transform.localRotation = _playerCamera.transform.localRotation;
        _panoramicCameraObj.transform.localRotation = Quaternion.Euler(new Vector3(0, _panoramicCameraObj.transform.localRotation.eulerAngles.y, _panoramicCameraObj.transform.localRotation.eulerAngles.z));
        // Both branches assign the player camera's skybox material, so the faces show the same
        // sky. A Skybox component on the player camera is required.
        if (!_panoramicCameraObj.gameObject.GetComponent<Skybox>())
        {
            _panoramicCameraObj.gameObject.AddComponent<Skybox>();
            _panoramicCameraObj.gameObject.GetComponent<Skybox>().material = _playerCamera.GetComponent<Skybox>().material;
        }
        else
        {
            _panoramicCameraObj.gameObject.GetComponent<Skybox>().material = _playerCamera.GetComponent<Skybox>().material;
        }
        // UI is hidden before TakeMainTex waits for end of frame, so the thumbnail read from the
        // screen contains no UI.
        _uiRootObj.SetActive(false);
        StartCoroutine(TakeMainTex());
    }

    //拷贝父Component给子Component
    public static T CopyComponent<T>(T original, GameObject destination) where T : Component
    {
        // Uses the runtime type of original, not T, so a derived component is copied as its own
        // type. An existing component of that type on destination is reused, and one is added only
        // if none exists.
        System.Type type = original.GetType();
        T copy = destination.GetComponent(type) as T;
        if (!copy)
        {
            copy = destination.AddComponent(type) as T;
        }
        foreach (FieldInfo field in GetAllFields(type))
        {
            // Static fields are shared across instances, so copying them would have no
            // per-component effect. The engine's base classes hold the object's own identity
            // (its native object, its GameObject), which the copy must keep.
            if (field.IsStatic || field.DeclaringType.IsAssignableFrom(typeof(MonoBehaviour))) continue;
            // SetValue assigns the value, so reference-type fields end up pointing to the same
            // objects in both components.
            field.SetValue(copy, field.GetValue(original));
        }
        // Only public instance properties are visited, and name is skipped so the copy keeps its
        // own object name.
        foreach (PropertyInfo prop in type.GetProperties())
        {
            if (!prop.CanWrite || !prop.CanWrite || prop.Name == "name") continue;
            prop.SetValue(copy, prop.GetValue(original, null), null);
        }
        return copy;
    }

    //获取所有相关字段
    public static IEnumerable<FieldInfo> GetAllFields(System.Type t)
    {
        // The recursion walks up BaseType until it becomes null above System.Object. DeclaredOnly
        // makes each level add only its own fields, so inherited fields appear once and private
        // base-class fields are still reached.
        if (t == null)
            return System.Linq.Enumerable.Empty<FieldInfo>();
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                             BindingFlags.Static | BindingFlags.Instance |
                             BindingFlags.DeclaredOnly;
        return t.GetFields(flags).Concat(GetAllFields(t.BaseType));
    }

    /// <summary>
    /// Maps a selected material index to the part names that use it. Both maps are cleared and
    /// rebuilt on every TakeMainTex run.
    /// </summary>
    public Dictionary<string, List<string>> materialClass = new Dictionary<string, List<string>>();
    public Dictionary<string, List<string>> myMaterialClass = new Dictionary<string, List<string>>();

    public IEnumerator TakeMainTex()
    {
        // ReadPixels reads the back buffer, which holds the finished frame only after end of
        // frame.
        yield return new WaitForEndOfFrame();
        TextureFormat format = TextureFormat.ARGB32;
        Texture2D m_tex;
        // Takes the centred square of the screen. On 1920x1080 this is a 1080x1080 region starting
        // at x = (1920-1080)/2 = 420; on a portrait 1080x1920 screen it starts at y = 420.
        if (Screen.width > Screen.height)
        {
            m_tex = new Texture2D(Screen.height, Screen.height, format, false);
            m_tex.ReadPixels(new Rect((Screen.width - Screen.height) / 2, 0, Screen.height, Screen.height), 0, 0);
        }
        else
        {
            m_tex = new Texture2D(Screen.width, Screen.width, format, false);
            m_tex.ReadPixels(new Rect(0, (Screen.height - Screen.width) / 2, Screen.width, Screen.width), 0, 0);
        }
        m_tex.Apply();

        // Yielding an ordinary object waits one frame before the UI is shown again.
        yield return m_tex;
        _uiRootObj.SetActive(true);
        _panoramicTipPanelObj.SetActive(true);
        _panoramicTipPanelObj.GetComponent<PanoramicTip>()._panoramicType = 1;
        _panoramicTipTextObj.text = "生成全景图...";
        _panoramicTipTextObj.gameObject.SetActive(true);
        _panoramicCodeObj.gameObject.SetActive(false);

        List<byte[]> panoramicMainTex = new List<byte[]>();
        int index = 0;
        // Rotations add up because each RotateAround acts on the current orientation. Face 0 keeps
        // the level start, faces 1 to 3 each add 90 degrees of yaw, matching the form's right,
        // back and left slots. Face 4 adds one more 90-degree turn back to the front, then pitches
        // and rolls for the top slot. Face 5 turns 180 degrees about the right axis for the bottom
        // slot. Indexes above 5 add no rotation.
        foreach (Vector3 tem in _panoramicCameraLocalRotation)
        {
            switch (index)
            {
                case 0:
                    break;
                case 1:
                case 2:
                case 3:
                    _panoramicCameraObj.transform.RotateAround(_panoramicCameraObj.transform.position, _panoramicCameraObj.transform.up, 90);
                    break;
                case 4:
                    _panoramicCameraObj.transform.RotateAround(_panoramicCameraObj.transform.position, _panoramicCameraObj.transform.up, 90);
                    _panoramicCameraObj.transform.RotateAround(_panoramicCameraObj.transform.position, _panoramicCameraObj.transform.right, -90);
                    _panoramicCameraObj.transform.RotateAround(_panoramicCameraObj.transform.position, _panoramicCameraObj.transform.forward, 180);
                    break;
                case 5:
                    _panoramicCameraObj.transform.RotateAround(_panoramicCameraObj.transform.position, _panoramicCameraObj.transform.right, 180);
                    break;

            }
            // faceRotation is only printed for logging.
            Quaternion faceRotation = _panoramicCameraObj.transform.localRotation;
            print(faceRotation.eulerAngles);
            // Waiting on the nested coroutine keeps renderedFaceBytes from being read before the
            // face is encoded.
            yield return StartCoroutine(GetPanoramicMainTex1(_panoramicCameraObj, index.ToString()));
            panoramicMainTex.Add(renderedFaceBytes);
            index++;
        }
        _panoramicCameraObj.gameObject.SetActive(false);
        string materialId = "";
        string myMaterialId = "";
        materialClass.Clear();
        myMaterialClass.Clear();
        // Destroyed or missing renderers and empty indexes are skipped. materialId joins indexes
        // in renderer order and keeps duplicates, while materialClass lists each part name once
        // per index. With parts A and B on index 7 and C on index 9, materialId is "7,7,9" and
        // materialClass is {7:[A,B], 9:[C]}.
        foreach (var partRenderer in GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer)
        {
            if (partRenderer && partRenderer.GetComponent<FurnitureResourceInfoMeshRender>() && !string.IsNullOrEmpty(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
            {
                print(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex);
                if (string.IsNullOrEmpty(materialId))
                {
                    materialId = partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex;
                }
                else
                {
                    materialId += "," + partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex;
                }
                if (materialClass.ContainsKey(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
                {
                    if (!materialClass[partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex].Contains(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name))
                    {
                        materialClass[partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex].Add(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name);
                    }
                }
                else
                {
                    materialClass.Add(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex, new List<string>() { partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name });
                }
            }
            // The own-material index is handled the same way but on its own, so one part can add
            // to both lists.
            if (partRenderer && partRenderer.GetComponent<FurnitureResourceInfoMeshRender>() && !string.IsNullOrEmpty(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex))
            {
                print(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex);
                if (string.IsNullOrEmpty(myMaterialId))
                {
                    myMaterialId = partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex;
                }
                else
                {
                    myMaterialId += "," + partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex;
                }
                if (myMaterialClass.ContainsKey(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex))
                {
                    if (!myMaterialClass[partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex].Contains(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name))
                    {
                        myMaterialClass[partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex].Add(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name);
                    }
                }
                else
                {
                    myMaterialClass.Add(partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex, new List<string>() { partRenderer.GetComponent<FurnitureResourceInfoMeshRender>().name });
                }
            }
        }
        print(materialId);
        print(myMaterialId);
        string materialClassText = "";
        string myMaterialClassText = "";
        // Each entry becomes "key:name1,name2;" with a trailing semicolon, so the example above
        // gives "7:A,B;9:C;". Empty maps give empty strings, and the order follows the
        // dictionary's enumeration.
        foreach (KeyValuePair<string, List<string>> classEntry in materialClass)
        {
            materialClassText += classEntry.Key + ":";
            for (int i = 0; i < classEntry.Value.Count; i++)
            {
                if (i != classEntry.Value.Count - 1)
                {
                    materialClassText += classEntry.Value[i] + ",";
                }
                else
                {
                    materialClassText += classEntry.Value[i];
                }
            }
            materialClassText += ";";
        }
        // Uses the same format as materialClassText.
        foreach (KeyValuePair<string, List<string>> classEntry in myMaterialClass)
        {
            myMaterialClassText += classEntry.Key + ":";
            for (int i = 0; i < classEntry.Value.Count; i++)
            {
                if (i != classEntry.Value.Count - 1)
                {
                    myMaterialClassText += classEntry.Value[i] + ",";
                }
                else
                {
                    myMaterialClassText += classEntry.Value[i];
                }
            }
            myMaterialClassText += ";";
        }
        print(materialClassText);
        // The thumbnail is scaled to 512x512 and encoded before the call, so destroying m_tex just
        // after is harmless. The upload runs on its own, and this coroutine ends without waiting
        // for it.
        StartCoroutine(AddPanoramicNew(panoramicMainTex, GameMain.GetInstance().CompressTexture(m_tex, 512, 512).EncodeToJPG(), materialId, myMaterialId, materialClassText, myMaterialClassText));
        // Only the shared field is cleared, while the list passed to the upload still holds every
        // face.
        renderedFaceBytes = null;
        Destroy(m_tex);
        Resources.UnloadUnusedAssets();
    }

    public IEnumerator GetPanoramicMainTex1(Camera camera,string fileName)
    {
        // Face size is fixed at 2560x2560 whatever the screen size.
        int width = 2560;
        int height = 2560;
        yield return new WaitForEndOfFrame();
        Rect rect = new Rect(0, 0, width, height);
        RenderTexture render = new RenderTexture(width, height, 24);
        Texture2D capture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        // Rendering into the texture and making it active makes ReadPixels read the camera's image
        // instead of the screen.
        camera.targetTexture = render;
        camera.Render();
        RenderTexture.active = render;
        capture.ReadPixels(rect, 0, 0);
        capture.Apply();
        byte[] bytes = capture.EncodeToJPG();
        Destroy(capture);
        renderedFaceBytes = bytes;
        // Resetting both means the camera draws to the screen again and later ReadPixels calls
        // read the back buffer.
        camera.targetTexture = null;
        RenderTexture.active = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Requires camera.targetTexture to be set beforehand. It reads a square whose side is the
    /// target's height from the bottom-left corner, and it restores whichever render texture was
    /// active before.
    /// </summary>
    public IEnumerator GetPanoramicMainTex(Camera camera,string fileName)
    {
        yield return new WaitForEndOfFrame();
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = camera.targetTexture;
        camera.Render();
        Texture2D shotPicTex = new Texture2D(camera.targetTexture.height, camera.targetTexture.height, TextureFormat.ARGB32, false);
        shotPicTex.ReadPixels(new Rect(0, 0, camera.targetTexture.height, camera.targetTexture.height), 0, 0);
        shotPicTex.Apply();
        /* 还原活动渲染纹理 */
        RenderTexture.active = currentRT;
        byte[] bytes = shotPicTex.EncodeToJPG();
        Destroy(shotPicTex);
        renderedFaceBytes = bytes;
    }

    private IEnumerator AddPanoramicNew(List<byte[]> panoramicTex, byte[] mainTex, string material_id, string my_material_id, string material_class, string my_material_class)
    {
        // The user id comes from PlayerPrefs, the plan id from GameMain.EffectId and the type from
        // GameMain._panoramicType. Only the title from the name input is passed through EscapeURL.
        string url = string.Format("{0}/app/fangan/add_fangan_new_panoramic.php?userid={1}&planId={2}&panoramic_type={3}&material_id={4}&title={5}&my_material_id={6}&material_class={7}&my_material_class={8}",
            UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), GameMain.GetInstance().EffectId, GameMain._panoramicType, material_id, UnityWebRequest.EscapeURL(_inputPanoramicNameObj.text), my_material_id, material_class, my_material_class);
        print(url);
        // 建立表单
        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");

        // 文件类型必须是二进制数据
        form.AddBinaryData("uploaded", mainTex, "0001.jpg", "image/jpg");

        // Face slots follow capture order: index 0 front, 1 right, 2 back, 3 left, 4 top, 5
        // bottom.
        form.AddBinaryData("uploadedFront", panoramicTex[0], "0000.jpg", "image/jpg");
        form.AddBinaryData("uploadedRight", panoramicTex[1], "0001.jpg", "image/jpg");
        form.AddBinaryData("uploadedBack", panoramicTex[2], "0002.jpg", "image/jpg");
        form.AddBinaryData("uploadedLeft", panoramicTex[3], "0003.jpg", "image/jpg");
        form.AddBinaryData("uploadedTop", panoramicTex[4], "0004.jpg", "image/jpg");
        form.AddBinaryData("uploadedBottom", panoramicTex[5], "0005.jpg", "image/jpg");

        // 发送请求
        var upload = UnityWebRequest.Post(url, form);
        yield return upload.Send();
        // A non-null error shows the retry text and skips response parsing.
        if (upload.error != null)
        {

            Debug.Log(upload.error);
            _panoramicTipTextObj.text = "生成全景图失败，请重试！";
        }
        else
        {
            string responseText = Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);//返回状态说明
            print(responseText);

            // body "0" means failure and logs msg; body "1" means success. Any other body leaves
            // the tip text as "生成全景图..." with no further change. The keys read on each branch must
            // be present in the JSON.
            Dictionary<string, object> analysis = Json.Deserialize(responseText) as Dictionary<string, object>;//解析返回内容
            string body = analysis["body"].ToString().Trim();
            if (body == "0")
            {
                Debug.Log("生成全景图失败");
                Debug.Log(analysis["msg"].ToString().Trim());
                _panoramicTipTextObj.text = "生成全景图失败，请重试！";
            }
            else if (body == "1")
            {
                Debug.Log("生成全景图成功");
                print(analysis["panoramicCode"].ToString().Trim());
                _shareItemId = analysis["itemid"].ToString().Trim();
                _shareTitle = _inputPanoramicNameObj.text.ToString().Trim();
                _shareMainImgUrl = analysis["mainImgUrl"].ToString().Trim();
                _shareWebisteUrl = analysis["websiteurl"].ToString().Trim();
                // panoramicCode is treated as an image URL and shown once downloaded.
                StartCoroutine(LoadPanoramicCode(analysis["panoramicCode"].ToString().Trim()));
            }
        }


        Resources.UnloadUnusedAssets();
    }

    private IEnumerator LoadPanoramicCode(string url)
    {

        using (WWW www = new WWW(url))
        {
            yield return www;
                // The sprite covers the whole downloaded texture with its pivot at the centre.
                _panoramicCodeObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            DestroyImmediate(www.texture);
            www.Dispose();
        }
        Resources.UnloadUnusedAssets();
        // The progress text is swapped for the code image only after the download finishes.
        _panoramicTipTextObj.gameObject.SetActive(false);
        _panoramicCodeObj.gameObject.SetActive(true);
    }

    public void BtnClosePanoramicTipPanelOnClicked()
    {
        _panoramicTipPanelObj.SetActive(false);
    }

    /// <summary>
    /// Renders all six cube faces from one camera and converts them to a 2:1 equirectangular image.
    /// A width of 1000 gives size 1024, a 1024 cubemap and a 1024x512 output, and any request above
    /// 8192 is held at 8192.
    /// </summary>
    IEnumerator Capture(int width = 1024, bool encodeAsJPEG = true, Camera renderCam = null)
    {
        if (renderCam == null)
        {
            renderCam = Camera.main;
            if (renderCam == null)
            {
                Debug.LogError("Error: no camera detected");
            }
        }
        RenderTexture camTarget = renderCam.targetTexture;
        if (equirectangularConverter == null)
        {
            equirectangularConverter = new Material(Shader.Find("Hidden/CubemapToEquirectangular"));
        }
        print(width);
        int size = Mathf.Min(Mathf.NextPowerOfTwo(width), 8192); // cap at GPU max texture size
        print(size);
        print("aaaaaaaaaaaa");
        RenderTexture cubemap = RenderTexture.GetTemporary(Mathf.NextPowerOfTwo(size), Mathf.NextPowerOfTwo(size), 0);
        cubemap.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        cubemap.filterMode = FilterMode.Point;
        cubemap.wrapMode = TextureWrapMode.Clamp;
        cubemap.antiAliasing = 1;
        print("bbbbbbbbbbbb");
        RenderTexture equirectangularTexture = RenderTexture.GetTemporary((size), (size) / 2, 0);
        print(size);
        equirectangularTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
        // Mask 63 sets bits 0 to 5, which selects all six cube faces.
        if (!renderCam.RenderToCubemap(cubemap, 63))
        {
            Debug.LogError("Rendering to cubemap is not supported on device/platform!");
        }
        Graphics.Blit(cubemap, equirectangularTexture, equirectangularConverter);
        equirectangularTexture.filterMode = FilterMode.Point;
        equirectangularTexture.wrapMode = TextureWrapMode.Clamp;
        equirectangularTexture.antiAliasing = 8;
        print(equirectangularTexture);
        print("3333333333333");
        // The previously active render texture is saved so it can be restored once the pixels are
        // read.
        RenderTexture SaveRT = RenderTexture.active;
        print("4444444444444");
        RenderTexture.active = equirectangularTexture;
        print("5555555555");
        Texture2D output = new Texture2D(equirectangularTexture.width, equirectangularTexture.height, TextureFormat.ARGB32, false);
        print("6666666666");
        output.filterMode = FilterMode.Point;
        output.wrapMode = TextureWrapMode.Clamp;
        output.ReadPixels(new Rect(0, 0, equirectangularTexture.width, equirectangularTexture.height), 0, 0);
        print("77777777");
        RenderTexture.active = (SaveRT);

        print("a111111111111111");
        print(output.width);

        // The PNG bytes become the enumerator's Current. Under StartCoroutine this only delays one
        // frame.
        yield return output.EncodeToPNG();
        print("22222222222222");
        output.EncodeToPNG();

        // Both temporary textures are released and the camera's own target is put back, so
        // repeated calls do not keep textures.
        renderCam.targetTexture = camTarget;     // restore target RenderTexture
        if (cubemap != null) RenderTexture.ReleaseTemporary(cubemap);
        if (equirectangularTexture != null) RenderTexture.ReleaseTemporary(equirectangularTexture);
        if (output != null) DestroyImmediate(output);
    }

    /// <summary>
    /// The file name is joined to path with "//". Create truncates any existing file, and length
    /// must not exceed info.Length or Write throws.
    /// </summary>
    void CreateModelFile(string path, string name, byte[] info, int length)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        FileStream fs = new FileInfo(path + "//" + name).Create();

        fs.Write(info, 0, length);

        fs.Close();

        fs.Dispose();
        // Called only after the stream is closed, so the written bytes are on disk before the
        // native ScreenImage call runs.
        ScreenImage();
    }
}
