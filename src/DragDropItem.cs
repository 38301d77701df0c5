/*
 * Lets a material swatch icon be dragged out of a scroll list onto a 3D furniture part to apply
 * that material. Pressing disables the scroll list and records the pointer offset. While a touch
 * or the left mouse button is held, Update moves the icon and raycasts into the scene, outlining
 * the part under the pointer when its MaterialId list contains _catid. On release over an outlined
 * part, ChangeFurnitureSpecilication loads the material bundle from the device, applies it, pushes
 * the part's previous material onto GameMain.stackMaterials and hides the icon. The scroll list is
 * re-enabled on release and again when the object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class DragDropItem : MonoBehaviour,IPointerDownHandler, IDragHandler, IPointerUpHandler, IEndDragHandler, IPointerEnterHandler,  IPointerExitHandler
{
    //材质面料
    public string _materialid;
    //品类
    public string _catid;
    /// <summary>
    /// This swatch's button is marked green once the material is applied, and the grandparent of
    /// that button is searched for the other swatches.
    /// </summary>
    public FurnitureSpecilications _furnitureSpecilicationsObj;
    /// <summary>
    /// Supplies the outline material placed in slot 2 while a part is hovered, and the normal
    /// material that replaces it afterwards.
    /// </summary>
    public MaterialControl _materialControl;
    /// <summary>
    /// The part currently outlined, or null when there is none. It is set only by Update's raycast
    /// and cleared when the apply starts.
    /// </summary>
    public MeshRenderer _sellectedMeshRenderObj;
    public RectTransform canvas;
    public Camera _cameraObj;
    //ScrollRec
    public ScrollRect _scrollRect;
    RectTransform imgRect;
    /// <summary>
    /// Pointer data from the last OnPointerDown. Update reads its position and camera, so a press
    /// must reach this object before a held button is handled.
    /// </summary>
    PointerEventData _eventData;
    /// <summary>
    /// 缩小时的缩放比
    /// </summary>
    Vector3 imgReduceScale = new Vector3(0.8f, 0.8f, 1f);
    /// <summary>
    /// 正常时候的缩放比  
    /// </summary>
    Vector3 imgNormalScale = new Vector3(1f, 1f, 1f);
    // Start is called before the first frame update
    void Start()
    {
        imgRect=GetComponent<RectTransform>();
    }
    private void OnDisable()
    {
        // Restores scrolling if the icon is hidden while a press had it disabled.
        _scrollRect.gameObject.GetComponent<ScrollRect>().enabled = true;
    }
    // Update is called once per frame
    void Update()
    {
        print(Input.touchCount);
        print(Input.GetMouseButton(0));
        // Held input drives both the icon movement and the hover highlighting; every other frame
        // counts as a release.
        if (( Input.touchCount==1)||Input.GetMouseButton(0))
        {
            Vector3 origin = _eventData.position;
            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
              canvas, origin, _eventData.enterEventCamera, out localPoint))
            {
                // Keeps the grab point under the pointer. The offset was taken at press as the
                // anchor minus the pointer position, so adding it back restores the same relative
                // spot.
                imgRect.anchoredPosition = offset + localPoint;
            }
            // The first touch takes priority over the mouse whenever any touch exists.
            Vector3 screenPoint = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            Ray ray = _cameraObj.ScreenPointToRay(screenPoint);
            RaycastHit hit;
            // Bit mask for that single layer, so the raycast below can only hit colliders on it
            // within 1000 units.
            LayerMask layerMask = 1 << LayerMask.NameToLayer("MeshRender");
            Debug.DrawLine(_cameraObj.transform.position, _cameraObj.transform.position + transform.forward * 100, Color.red);
            if (Physics.Raycast(ray, out hit, 1000f, layerMask))
            {
                print(hit.collider.gameObject.name);
                // MaterialId is a comma list matched exactly against _catid: "3,7" splits into "3"
                // and "7". No trimming is done, so "3, 7" yields " 7".
                List<string> categoryIds = new List<string>(hit.collider.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId.Split(','));
                // Acts only when the hit part differs from the outlined one, so hovering over the
                // same part frame after frame changes nothing.
                if (!_sellectedMeshRenderObj || _sellectedMeshRenderObj!= hit.collider.gameObject.GetComponent<MeshRenderer>())
                {
                    if (categoryIds.Contains(_catid))
                    {
                        if (_sellectedMeshRenderObj)
                        {
                                // Reading materials returns an array, so the slot is changed on
                                // that array and the array is assigned back. Slot 2 holds the
                                // outline, which requires at least three slots.
                                Material[] previousMaterials = _sellectedMeshRenderObj.materials;
                                previousMaterials[2] = _materialControl._normalMaterial;
                                _sellectedMeshRenderObj.materials = previousMaterials;
                        }
                        _sellectedMeshRenderObj = hit.collider.gameObject.GetComponent<MeshRenderer>();
                        Material[] materials1 = _sellectedMeshRenderObj.materials;
                        materials1[2] = _materialControl._outlineMaterial;
                        _sellectedMeshRenderObj.materials = materials1;
                    }
                }
            }
        }
        else
        {
            // Releasing with nothing outlined, or with no material id, applies nothing. The
            // selection is cleared right away so the next frame does not start a second apply.
            if (_sellectedMeshRenderObj&&!string.IsNullOrEmpty(_materialid))
            {
                StartCoroutine(ChangeFurnitureSpecilication(_materialid,_sellectedMeshRenderObj.gameObject));
                _sellectedMeshRenderObj = null;
            }
            _scrollRect.gameObject.GetComponent<ScrollRect>().enabled = true;
        }
    }
    public IEnumerator ChangeFurnitureSpecilication(string ID, GameObject meshRender)
    {
        FurnitureSpecilications[] swatches = _furnitureSpecilicationsObj._btnToggleObj.transform.parent.parent.GetComponentsInChildren <FurnitureSpecilications>();
        foreach (FurnitureSpecilications swatch in swatches)
        {
            // Finds the swatch matching the material currently recorded on GameMain's
            // SellectedChangeMesh, comparing trimmed string forms. The search stops at the first
            // match.
            if (!string.IsNullOrEmpty(GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim()) && swatch._materialIndex.ToString().Trim() == GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim())
            {
                int index = 0;
                List<MeshRenderer> meshRenders = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer;
                // If no other part still uses that material, index ends equal to Count and that
                // button's green mark is cleared.
                for (index = 0; index < meshRenders.Count; index++)
                {
                    if (meshRenders[index].gameObject != GameMain.GetInstance().SellectedChangeMesh && meshRenders[index].GetComponent<FurnitureResourceInfoMeshRender>() && meshRenders[index].GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim() == GameMain.GetInstance().SellectedChangeMesh.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString().Trim())
                    {
                        break;
                    }
                }
                print(index);
                if (index == meshRenders.Count)
                {
                    swatch._btnToggleObj.GetComponent<Image>().color = Color.white;
                }
                break;
            }
        }
        // This swatch is marked green before the bundle loads, so it stays green even if the load
        // below fails.
        _furnitureSpecilicationsObj._btnToggleObj.GetComponent<Image>().color = Color.green;
        // The bundle file is found by id, so id 42 gives
        // persistentDataPath/ProductMaterial/42.uphom.
        string fileUrl = Application.persistentDataPath + "/ProductMaterial/" + ID + ".uphom";
        print(fileUrl);
        WWW asset = new WWW("file://" + fileUrl);
        yield return asset;
        if (asset.error != null)
        {
            Debug.LogError(asset.error);
            asset.Dispose();
            FileInfo file = new FileInfo(fileUrl);
            // A file that fails to load is deleted from the device, so a later existence check for
            // it fails.
            file.Delete();
            yield break;
        }
        AssetBundle assetBundle;
        // Bundles are cached in GameMain.LoadedAssetbundle, keyed by the file's MD5 hash, so the
        // same file is not loaded as a bundle twice. The hash is recomputed on each lookup.
        if (GameMain.GetInstance().LoadedAssetbundle.ContainsKey(MD5Control.GetInstance().GetFileHash(fileUrl)))
        {
            assetBundle = GameMain.GetInstance().LoadedAssetbundle[MD5Control.GetInstance().GetFileHash(fileUrl)];
        }
        else
        {
            assetBundle = asset.assetBundle;
            GameMain.GetInstance().LoadedAssetbundle.Add(MD5Control.GetInstance().GetFileHash(fileUrl), assetBundle);
        }
        // Waits until every material in the bundle has loaded before the per-name loop below.
        AssetBundleRequest rq = assetBundle.LoadAllAssetsAsync(typeof(Material));
        yield return rq;
        print("aaaaaaaaaaaaa");
        //从assetbundle里边获取一个包
        Dictionary<string, Material> material = new Dictionary<string, Material>();
        foreach (var item in assetBundle.GetAllAssetNames())
        {
            // Strips the folder and the extension, so "assets/x/material_1.mat" gives
            // "material_1". Two names that match after stripping make Dictionary.Add throw.
            string name = item.Substring(item.LastIndexOf('/') + 1).Split('.')[0];
            print(name);
            rq = assetBundle.LoadAssetAsync(name);
            // Reading asset on an unfinished request waits for the load to complete, so the entry
            // is filled at once.
            material.Add(name, rq.asset as Material);
            yield return null;
        }
        print("11111111111111");
        // The bundle must contain a material named "material"; its main texture tiling is stored
        // on the part.
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling = material["material"].GetTextureScale("_MainTex");
        print("22222222222222");
        // A copy of the part's current slot 0 material, taken before any change and pushed below
        // as the undo value.
        Material changeMaterial =new Material( meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].shader);
        changeMaterial.CopyPropertiesFromMaterial(meshRender.gameObject.GetComponent<MeshRenderer>().materials[0]);
        // Parts using the ShaderDemo/MaskLayer shader only receive the bundle's main texture; all
        // other parts get their material slots rebuilt.
        if (meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].shader.name != "ShaderDemo/MaskLayer")
        {
            Material[] materialList = meshRender.gameObject.GetComponent<MeshRenderer>().materials;
            Material[] newMaterials;
            // A "material_1" entry adds a fourth slot. The first three slots are copied from the
            // current materials, which must number at least three.
            if (material.ContainsKey("material_1"))
            {
                newMaterials = new Material[4];
                for (int i=0;i<3;i++)
                {
                    newMaterials[i] = materialList[i];
                }
                newMaterials[3] = material["material_1"];
            }
            else
            { 
                newMaterials = new Material[3];
            for (int i = 0; i < 3; i++)
            {
                newMaterials[i] = materialList[i];
            }
            }
            // Slot 0 keeps its own instance and shader but takes the bundle material's properties.
            // Slot 2 drops the outline for the normal material.
            newMaterials[0].CopyPropertiesFromMaterial(material["material"]);
            newMaterials[2] = _materialControl._normalMaterial;
            newMaterials[1].CopyPropertiesFromMaterial(_materialControl._normalMaterial);
            meshRender.gameObject.GetComponent<MeshRenderer>().materials = newMaterials;
        }
        else
        {
            meshRender.gameObject.GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", material["material"].GetTexture("_MainTex"));
        }
        // Pushed before the part's ids are overwritten, so the record holds the previous id and
        // title. meshRenderIndex is -1 if the renderer is not in the model's list.
        GameMain.stackMaterials.Push(new GameMain.MaterialInfo
        {
            meshRenderIndex = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer.IndexOf(meshRender.gameObject.GetComponent<MeshRenderer>()),
            id = meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex,
            title=meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle,
            material= changeMaterial
        });
        // Uses the field _materialid rather than the parameter ID; Update passes _materialid, so
        // the two agree on that path.
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex = _materialid;
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle = _furnitureSpecilicationsObj._materialTitle;
        // Clearing these two indexes leaves this swatch's id as the only selection recorded on the
        // part.
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex = "";
        meshRender.gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex = "";
        print(meshRender.name);
        asset.Dispose();
        // Hiding the icon ends the drag, and OnDisable then re-enables scrolling.
        gameObject.SetActive(false);
    }
    Vector2 offset = Vector3.zero;
    #region 拖动功能
    public void OnPointerDown(PointerEventData eventData)
    {
        print("aaaaaaaaaaa");
        _scrollRect.gameObject.GetComponent<ScrollRect>().enabled = false;
        _eventData = eventData;
        imgRect = GetComponent<RectTransform>();
        Vector3 origin = eventData.position;
        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
             canvas, origin, eventData.enterEventCamera, out localPoint))
        {
            // Records how far the icon's anchor sits from the pressed point in canvas space, so
            // the icon does not snap its anchor to the pointer.
            offset = imgRect.anchoredPosition - localPoint;
        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        Vector3 origin = eventData.position;
        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
              canvas, origin, eventData.enterEventCamera, out localPoint))
        {
            imgRect.anchoredPosition = offset + localPoint;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Clears the grab offset before the next press.
        offset = Vector3.zero;
        print("aaaaaaaa");
        // Released over a highlighted part, Update applies the swatch and the apply hides it at
        // its end; hiding it here would stop that.
        if (!_sellectedMeshRenderObj || string.IsNullOrEmpty(_materialid))
        {
            gameObject.SetActive(false);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        offset = Vector3.zero;
    }
    #endregion

    #region 鼠标进入和离开时 放大和缩小
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Shrinks the icon to 0.8 while the pointer is over it; OnPointerExit restores a scale of
        // 1. The z scale stays 1 in both cases.
        imgRect.localScale = imgReduceScale;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        imgRect.localScale = imgNormalScale;
    }

    #endregion
}
