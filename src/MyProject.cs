/*
 * Saves the current furnished-house layout as a named scheme. A button opens a naming panel
 * prefilled from the chosen materials. Confirming it captures a square screenshot, serialises the
 * scene state into XML, and uploads both to the service. Normal saves add when GameMain's EffectId
 * is empty and edit otherwise, while the save-as path always adds. A successful reply's itemid
 * becomes the new EffectId and names the local XML and PNG copies under
 * persistentDataPath/MyProject/<UserId>, with coroutines carrying the steps across frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Reflection.Emit;
using MiniJSON;
using UnityEngine.Networking;

/// <summary>
/// 我的方案
/// </summary>
public class MyProject : MonoBehaviour
{
    public TouchControl _touchControlObj;//主摄像机
    /// <summary>
    /// Set in Start to Application.persistentDataPath, and every local save path is built as
    /// _rootPath/MyProject/&lt;UserId&gt;, so saving needs Start to have run first.
    /// </summary>
    string _rootPath;//本地根目录
    /// <summary>
    /// Naming panel opened by BtnSaveProjectOnClicked and closed again by the confirm, save-as and
    /// cancel handlers before any other work starts.
    /// </summary>
    public GameObject _saveProjectPanelObj;
    /// <summary>
    /// Holds the Text whose label switches between the save and modify wording, depending on
    /// whether a saved scheme is already open.
    /// </summary>
    public GameObject _btnSaveOrUpdateObj;
    /// <summary>
    /// Shown whenever a connectivity check fails, either on confirm or just before the request
    /// coroutine would start.
    /// </summary>
    public GameObject _unInternetTipObj;
    /// <summary>
    /// Prefilled with the proposed name; its text at upload time is escaped into the title query
    /// parameter and, on success, copied to MaterialControl's title label.
    /// </summary>
    public InputField _inputMyEffectNameObj;
    /// <summary>
    /// Shown right after the screenshot is taken, and hidden when the request coroutine ends, when
    /// the image file is written, or when the save-as path finds no connection.
    /// </summary>
    public GameObject _savingTipObj;
    private void Start()
    {
        _rootPath = Application.persistentDataPath;
    }


    private void Update()
    {

    }

    /// <summary>
    /// 编辑/保存按钮点击事件
    /// </summary>
    public void BtnSaveProjectOnClicked()
    {
        gameObject.GetComponent<MaterialControl>().TouchBackHideUI();

        // An empty EffectId means no saved scheme is open, so confirming will add a new one; a
        // non-empty id means it will be edited, and the label reflects that choice.
        if (string.IsNullOrEmpty(GameMain.GetInstance().EffectId))
        {
            _btnSaveOrUpdateObj.GetComponent<Text>().text = "保　　存";
        }
        else
        {
            _btnSaveOrUpdateObj.GetComponent<Text>().text = "修　　改";
        }

        // Builds a suffix of "-<title>" per distinct material, e.g. renderers selecting index 3
        // (Oak), 3 again and 5 (Red) give "-Oak-Red"; duplicates are judged by index, not by
        // title.
        string saveName = "";
        List<string> tempIdList = new List<string>();
        foreach (MeshRenderer meshRender in GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer)
        {
            // Skips null renderers, renderers without FurnitureResourceInfoMeshRender, and those
            // with no selected material index.
            if (meshRender && meshRender.GetComponent<FurnitureResourceInfoMeshRender>() && !string.IsNullOrEmpty(meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
            {
                print(meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex);
                // A title is required too, so a renderer with an index but an empty title adds
                // nothing and its index is not recorded either.
                if (!string.IsNullOrEmpty(meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle) && !tempIdList.Contains(meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex))
                {
                    tempIdList.Add(meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex);

                    saveName += string.Format("-{0}", meshRender.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle); ;
                }
            }
        }
        // The proposed name is the opened project's name plus the suffix; the InputField lets it
        // be edited before confirming.
        _inputMyEffectNameObj.text = GameMain.GetInstance().OpenProjectName + saveName;
        _saveProjectPanelObj.SetActive(true);






    }
    public void BtnSaveProjectComfirmOnClicked()
    {
        // Hiding the panel before the coroutine waits for the end of frame keeps it out of the
        // captured thumbnail.
        _saveProjectPanelObj.SetActive(false);
        // Checked here before any capture; SaveProjectFile checks again later because the capture
        // coroutine resumes a frame afterwards.
        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            _unInternetTipObj.SetActive(true);
            return;

        }
        /////保存配置文件
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            // Run as a coroutine because the capture has to wait for the end of the frame.
            StartCoroutine(SaveProject());
        }

    }
    /// <summary>
    /// 保存另存
    /// </summary>
    public void BtnSaveAnotherProjectComfirmOnClicked()
    {
        // Unlike the normal save, this path does not check connectivity before capturing;
        // SaveProjectFileAsNew checks it later, after the screenshot has been taken.
        _saveProjectPanelObj.SetActive(false);
        /////保存配置文件
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
        {
            StartCoroutine(SaveProjectAsNew());
        }

    }

    /// <summary>
    /// Closes the naming panel without saving; EffectId and the input text keep their current
    /// values.
    /// </summary>
    public void BtnCancelSaveOnClicked()
    {
        _saveProjectPanelObj.SetActive(false);

    }
    /// <summary>
    /// Captures the thumbnail and hands it to SaveProjectFile, which chooses between add and edit.
    /// </summary>
    IEnumerator SaveProject()
    {
        // ReadPixels reads the rendered frame, so it must run after rendering has finished, which
        // WaitForEndOfFrame provides.
        yield return new WaitForEndOfFrame();
        //设置需要截图的尺寸
        int outWidth = (int)(Screen.width * 0.8f);
        // The square side is 80% of the screen width and is centred: on a 1080x1920 screen
        // outWidth is 864, the rect starts at x=108 and y=(1920-864)/2=528.
        Texture2D m_tex = new Texture2D(outWidth, outWidth, TextureFormat.RGB24, false);
        m_tex.ReadPixels(new Rect((int)(Screen.width * 0.1f), (int)((Screen.height - outWidth) / 2f), outWidth, outWidth), 0, 0);
        // Apply commits the pixels that ReadPixels wrote into the texture.
        m_tex.Apply();
        // Yielding a plain object just resumes on the next frame and adds no other wait.
        yield return m_tex;
        _savingTipObj.SetActive(true);
        // The upload and the local PNG use the 400x400 texture returned by CompressTexture, not
        // the full-size capture.
        SaveProjectFile(GameMain.GetInstance().CompressTexture(m_tex, 400, 400));
    }
    /// <summary>
    /// Same capture as SaveProject, including the 80% centred square and the 400x400 compression.
    /// </summary>
    IEnumerator SaveProjectAsNew()
    {
        yield return new WaitForEndOfFrame();
        //设置需要截图的尺寸
        int outWidth = (int)(Screen.width * 0.8f);
        Texture2D m_tex = new Texture2D(outWidth, outWidth, TextureFormat.RGB24, false);
        m_tex.ReadPixels(new Rect((int)(Screen.width * 0.1f), (int)((Screen.height - outWidth) / 2f), outWidth, outWidth), 0, 0);
        m_tex.Apply();
        yield return m_tex;
        _savingTipObj.SetActive(true);
        // Routes to SaveProjectFileAsNew, which never looks at EffectId, so the current layout is
        // saved as a separate scheme even when one is already open.
        SaveProjectFileAsNew(GameMain.GetInstance().CompressTexture(m_tex, 400, 400));
    }
    /// <summary>
    /// Serialises the scene first, then checks connectivity, then starts exactly one request
    /// coroutine chosen by EffectId.
    /// </summary>
    void SaveProjectFile(Texture2D m_tex)
    {
        XmlDocument xmlDoc = GetXML();

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            _unInternetTipObj.SetActive(true);
            return;

        }
        // No EffectId means the scheme was never saved, so the add endpoint is used; a successful
        // add sets EffectId, and later saves take the edit branch.
        if (string.IsNullOrEmpty(GameMain.GetInstance().EffectId))
        {

            // The document is passed along with its OuterXml string: the string is uploaded, and
            // the document itself is saved to disk only if the server accepts it.
            StartCoroutine(AddNewProject(xmlDoc.OuterXml, xmlDoc,
                m_tex));

        }
        else
        {

            // Editing sends EffectId as itemid, so the server updates that scheme instead of
            // creating another.
            StartCoroutine(UpdateProject(xmlDoc.OuterXml, xmlDoc, m_tex));
        }
    }
    /// <summary>
    /// On success AddNewProject overwrites EffectId with the new itemid, so the new copy becomes
    /// the open scheme and later normal saves edit it rather than the earlier one.
    /// </summary>
    void SaveProjectFileAsNew(Texture2D m_tex)
    {
        XmlDocument xmlDoc = GetXML();

        if (!GameMain.CheckInternet())
        {
            print("未链接网络，提示链接网络");
            _unInternetTipObj.SetActive(true);
            // Hides the saving tip shown by SaveProjectAsNew, since no request coroutine will run
            // to hide it.
            _savingTipObj.SetActive(false);
            return;

        }
        {
            StartCoroutine(AddNewProject(xmlDoc.OuterXml, xmlDoc,
                m_tex));
        }
    }

    /// <summary>
    /// Builds Data/House containing, in order, an optional meshRenderes list, one outDoorModel, one
    /// RPC element per non-null RPCList entry, and one Skybox, reading values live at call time.
    /// </summary>
    public XmlDocument GetXML()
    {
        XmlDocument xmlDoc = new XmlDocument();

        // Create the XML Declaration, and append it to XML document  
        XmlNode nodeDeclare = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        // The declaration is appended before the root so it comes first in the output.
        xmlDoc.AppendChild(nodeDeclare);
        // Create the root element  
        XmlElement nodeData = xmlDoc.CreateElement("Data");
        xmlDoc.AppendChild(nodeData);//为文档添加一个根元素     
        print("sssssssssssssss");
        XmlElement nodeHouse = xmlDoc.CreateElement("House");

        nodeData.AppendChild(nodeHouse);

        // meshRenderes is written only when the model lists at least one renderer; with none,
        // House starts directly with outDoorModel.
        if (GameMain.GetInstance().Model.gameObject.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer.Count > 0)
        {
            XmlElement nodemeshRenderes = xmlDoc.CreateElement("meshRenderes");
            nodeHouse.AppendChild(nodemeshRenderes);
            List<MeshRenderer> meshRenderer = GameMain.GetInstance().Model.gameObject.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer;
            for (int i = 0; i < meshRenderer.Count; i++)
            {


                // Null renderers or ones without FurnitureResourceInfoMeshRender are skipped but
                // still use up their index.
                if (meshRenderer[i] && meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>())
                {

                    {
                        XmlElement nodemeshRender = xmlDoc.CreateElement("meshRender");
                        nodemeshRenderes.AppendChild(nodemeshRender);
                        XmlElement noderenderId = xmlDoc.CreateElement("name");
                        nodemeshRender.AppendChild(noderenderId);
                        // name holds the list index i, so gaps remain: with entries 0 and 2 valid
                        // and 1 null, the names are 0 and 2, keeping each record tied to its slot
                        // in _furnitureMeshRenderer.
                        noderenderId.InnerText = i.ToString();

                        XmlElement nodematerialId = xmlDoc.CreateElement("catid");
                        nodemeshRender.AppendChild(nodematerialId);
                        // catid carries MaterialId; several element names differ from the field
                        // names, so anything reading this XML must use the element names.
                        nodematerialId.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().MaterialId.ToString();

                        XmlElement nodesellectedMaterialIndex = xmlDoc.CreateElement("sellectedMaterialIndex");
                        nodemeshRender.AppendChild(nodesellectedMaterialIndex);
                        nodesellectedMaterialIndex.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex.ToString();



                        XmlElement nodesellectedMaterialTitle = xmlDoc.CreateElement("sellectedMaterialTitle");
                        nodemeshRender.AppendChild(nodesellectedMaterialTitle);
                        nodesellectedMaterialTitle.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialTitle.ToString();

                        XmlElement nodesellectedMyMaterialIndex = xmlDoc.CreateElement("sellectedMyMaterialIndex");
                        nodemeshRender.AppendChild(nodesellectedMyMaterialIndex);
                        nodesellectedMyMaterialIndex.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex.ToString();

                        XmlElement nodesellectedPingFaIndex = xmlDoc.CreateElement("sellectedPingFaIndex");
                        nodemeshRender.AppendChild(nodesellectedPingFaIndex);
                        nodesellectedPingFaIndex.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex.ToString();


                        // Tiling and offset are each split into x and y children; the same pattern
                        // repeats for the pingFa tiling and offset below.
                        XmlElement nodematerialTextureTiling = xmlDoc.CreateElement("materialTextureTiling");
                        nodemeshRender.AppendChild(nodematerialTextureTiling);

                        XmlElement nodematerialTextureTilingX = xmlDoc.CreateElement("x");
                        nodematerialTextureTiling.AppendChild(nodematerialTextureTilingX);
                        nodematerialTextureTilingX.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling.x.ToString().Trim();
                        XmlElement nodematerialTextureTilingY = xmlDoc.CreateElement("y");
                        nodematerialTextureTiling.AppendChild(nodematerialTextureTilingY);
                        nodematerialTextureTilingY.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureTiling.y.ToString().Trim();



                        XmlElement nodematerialTextureOffset = xmlDoc.CreateElement("materialTextureOffset");
                        nodemeshRender.AppendChild(nodematerialTextureOffset);

                        XmlElement nodematerialTextureOffsetX = xmlDoc.CreateElement("x");
                        nodematerialTextureOffset.AppendChild(nodematerialTextureOffsetX);
                        nodematerialTextureOffsetX.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureOffset.x.ToString().Trim();
                        XmlElement nodematerialTextureOffsetY = xmlDoc.CreateElement("y");
                        nodematerialTextureOffset.AppendChild(nodematerialTextureOffsetY);
                        nodematerialTextureOffsetY.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._mainTextureOffset.y.ToString().Trim();



                        XmlElement pingFaTextureTiling = xmlDoc.CreateElement("pingFaTextureTiling");
                        nodemeshRender.AppendChild(pingFaTextureTiling);

                        XmlElement pingFaTextureTilingX = xmlDoc.CreateElement("x");
                        pingFaTextureTiling.AppendChild(pingFaTextureTilingX);
                        pingFaTextureTilingX.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureTiling.x.ToString().Trim();
                        XmlElement pingFaTextureTilingY = xmlDoc.CreateElement("y");
                        pingFaTextureTiling.AppendChild(pingFaTextureTilingY);
                        pingFaTextureTilingY.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureTiling.y.ToString().Trim();



                        XmlElement pingFaTextureOffset = xmlDoc.CreateElement("pingFaTextureOffset");
                        nodemeshRender.AppendChild(pingFaTextureOffset);

                        XmlElement pingFaTextureOffsetX = xmlDoc.CreateElement("x");
                        pingFaTextureOffset.AppendChild(pingFaTextureOffsetX);
                        pingFaTextureOffsetX.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureOffset.x.ToString().Trim();
                        XmlElement pingFaTextureOffsetY = xmlDoc.CreateElement("y");
                        pingFaTextureOffset.AppendChild(pingFaTextureOffsetY);
                        pingFaTextureOffsetY.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureOffset.y.ToString().Trim();

                        // puFaId is the last child of each meshRender element.
                        XmlElement puFaId = xmlDoc.CreateElement("puFaId");
                        nodemeshRender.AppendChild(puFaId);
                        puFaId.InnerText = meshRenderer[i].gameObject.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId.ToString();

                    }
                }

            }




        }

        //external model
        {
            // outDoorModel is always written, holding whatever OutDoorModelId converts to as text.
            XmlElement nodeOutDoorModel = xmlDoc.CreateElement("outDoorModel");
            nodeHouse.AppendChild(nodeOutDoorModel);

            XmlElement nodeOutDoorModelID = xmlDoc.CreateElement("id");
            nodeOutDoorModel.AppendChild(nodeOutDoorModelID);
            nodeOutDoorModelID.InnerText = GameMain.GetInstance().OutDoorModelId.ToString().Trim();

        }




        // Each non-null RPCList entry adds its own RPC element directly under House; null entries
        // are skipped without a placeholder.
        for (int i = 0; i < GameMain.GetInstance().RPCList.Count; i++)
        {
            if (GameMain.GetInstance().RPCList[i])
            {
                XmlElement nodeRPC = xmlDoc.CreateElement("RPC");
                nodeHouse.AppendChild(nodeRPC);


                XmlElement nodeRPCID = xmlDoc.CreateElement("id");
                nodeRPC.AppendChild(nodeRPCID);
                nodeRPCID.InnerText = GameMain.GetInstance().RPCList[i].GetComponent<RPC>().ID.ToString();

                // position

                XmlElement nodeRPCPosition = xmlDoc.CreateElement("pos");
                nodeRPC.AppendChild(nodeRPCPosition);

                XmlElement nodeRPCTransformPositionX = xmlDoc.CreateElement("x");
                nodeRPCPosition.AppendChild(nodeRPCTransformPositionX);
                // Position is the world-space transform.position.
                nodeRPCTransformPositionX.InnerText = GameMain.GetInstance().RPCList[i].transform.position.x.ToString().Trim();


                XmlElement nodeRPCTransformPositionY = xmlDoc.CreateElement("y");
                nodeRPCPosition.AppendChild(nodeRPCTransformPositionY);
                nodeRPCTransformPositionY.InnerText = GameMain.GetInstance().RPCList[i].transform.position.y.ToString().Trim();


                XmlElement nodeRPCTransformPositionZ = xmlDoc.CreateElement("z");
                nodeRPCPosition.AppendChild(nodeRPCTransformPositionZ);
                nodeRPCTransformPositionZ.InnerText = GameMain.GetInstance().RPCList[i].transform.position.z.ToString().Trim();





                // rotation
                XmlElement nodeRPCRotation = xmlDoc.CreateElement("rotation");
                nodeRPC.AppendChild(nodeRPCRotation);

                XmlElement nodeRPCTransformRotationX = xmlDoc.CreateElement("x");
                nodeRPCRotation.AppendChild(nodeRPCTransformRotationX);
                // Rotation is stored as world-space Euler angles in degrees, which Unity reports
                // in the 0 to 360 range.
                nodeRPCTransformRotationX.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.x.ToString().Trim();


                XmlElement nodeRPCTransformRotationY = xmlDoc.CreateElement("y");
                nodeRPCRotation.AppendChild(nodeRPCTransformRotationY);
                nodeRPCTransformRotationY.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.y.ToString().Trim();


                XmlElement nodeRPCTransformRotationZ = xmlDoc.CreateElement("z");
                nodeRPCRotation.AppendChild(nodeRPCTransformRotationZ);
                nodeRPCTransformRotationZ.InnerText = GameMain.GetInstance().RPCList[i].transform.rotation.eulerAngles.z.ToString().Trim();






                // scale
                XmlElement nodeRPCScale = xmlDoc.CreateElement("scale");
                nodeRPC.AppendChild(nodeRPCScale);


                XmlElement nodeRPCTransformScaleX = xmlDoc.CreateElement("x");
                nodeRPCScale.AppendChild(nodeRPCTransformScaleX);
                // Scale uses localScale, unlike the world-space position and rotation, so a
                // parented object stores its scale relative to its parent.
                nodeRPCTransformScaleX.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.x.ToString().Trim();


                XmlElement nodeRPCTransformScaleY = xmlDoc.CreateElement("y");
                nodeRPCScale.AppendChild(nodeRPCTransformScaleY);
                nodeRPCTransformScaleY.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.y.ToString().Trim();


                XmlElement nodeRPCTransformScaleZ = xmlDoc.CreateElement("z");
                nodeRPCScale.AppendChild(nodeRPCTransformScaleZ);
                nodeRPCTransformScaleZ.InnerText = GameMain.GetInstance().RPCList[i].transform.localScale.z.ToString().Trim();






            }

        }







        //Skybox 天空盒
        XmlElement nodeskybox = xmlDoc.CreateElement("Skybox");
        nodeHouse.AppendChild(nodeskybox);

        XmlElement nodeskyboxID = xmlDoc.CreateElement("id");
        nodeskybox.AppendChild(nodeskyboxID);
        // Skybox is always the last child of House.
        nodeskyboxID.InnerText = GameMain.GetInstance().OutdoorSkyboxId.ToString().Trim();

        print(xmlDoc.OuterXml);
        // Returned without being written anywhere; it reaches disk only after the server accepts
        // the upload.
        return xmlDoc;






    }


    /// <summary>
    /// Posts a multipart form holding the XML and the PNG thumbnail to the add endpoint, then acts
    /// on the JSON reply.
    /// </summary>
    private IEnumerator AddNewProject(string XMLRequest, XmlDocument xmlDoc, Texture2D m_tex)
    {
        // The XML string is encoded as UTF-8 bytes, matching the encoding named in the declaration
        // from GetXML.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(XMLRequest);

        // Only the title is URL-escaped; userid comes from PlayerPrefs and houseid from the ID on
        // the model's FurnitureResourceInfo.
        string url = string.Format("{0}/app/house/add_house_effect.php?userid={1}&title={2}&houseid={3}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), UnityWebRequest.EscapeURL(_inputMyEffectNameObj.text), GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>().ID);

        print(url);

        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        // Both parts use the same fixed file names on every upload; the local files are named by
        // the itemid in the reply instead.
        form.AddBinaryData("uploadedFile", bytes, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", m_tex.EncodeToPNG(), "0001.png", "image/png");
        UnityWebRequest upload = UnityWebRequest.Post(url, form);

        // 等待上传完成.
        yield return upload.Send();

        // 打印结果.
        if (upload.error != null)
        {
            // An error is only logged and execution falls through to hide the saving tip, with no
            // local files written.
            Debug.Log(upload.error);
        }
        else
        {
            string str = System.Text.Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(str);

            // MiniJSON yields the top-level object as a Dictionary<string, object>, and body is
            // compared as a trimmed string.
            Dictionary<string, object> json = Json.Deserialize(str) as Dictionary<string, object>;
            string feedback = json["body"].ToString().Trim();
            // body "0" means rejected and "1" accepted; any other value does nothing except hide
            // the saving tip.
            if (feedback == "0")
            {

                Debug.Log("提交方案失败");
                Debug.Log(json["msg"].ToString().Trim());


            }
            else if (feedback == "1")
            {

                Debug.Log("提交方案成功");
                Debug.Log(json["msg"].ToString().Trim());

                // Creates MyProject/<UserId> under the persistent data folder on the first
                // successful save.
                string projectDataPath = string.Format("{0}/MyProject/{1}", _rootPath, PlayerPrefs.GetString("UserId"));
                if (!Directory.Exists(projectDataPath))
                {
                    Directory.CreateDirectory(projectDataPath);

                }

                // The returned itemid names the local XML, e.g. itemid 57 gives
                // .../MyProject/<UserId>/57.xml, and XmlDocument.Save overwrites an existing file
                // of that name.
                string xmlFileName = projectDataPath + "/" + json["itemid"].ToString().Trim() + ".xml";

                xmlDoc.Save(xmlFileName);
                print(json["itemid"].ToString().Trim());
                // Storing the new id switches later normal saves to the edit endpoint.
                GameMain.GetInstance().EffectId = json["itemid"].ToString().Trim();
                //修改显示的名称
                gameObject.GetComponent<MaterialControl>()._lblTitleObj.text = _inputMyEffectNameObj.text;
                // Writes the thumbnail next to the XML under the same id; this runs synchronously,
                // so the tip is hidden there before the line below runs.
                PhotoTaken(json["itemid"].ToString().Trim(), m_tex);

            }

        }
        // Reached on every branch that does not throw, so the tip is cleared after rejections and
        // errors too.
        _savingTipObj.SetActive(false);

    }

    /// <summary>
    /// Mirrors AddNewProject but calls the edit endpoint with itemid=EffectId and no houseid; the
    /// reply is handled the same way.
    /// </summary>
    private IEnumerator UpdateProject(string XMLRequest, XmlDocument xmlDoc, Texture2D m_tex)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(XMLRequest);

        // EffectId is non-empty here, since SaveProjectFile only calls this when it is set.
        string url = string.Format("{0}/app/house/edit_house_effect.php?userid={1}&title={2}&itemid={3}", UserActivation.GetInstance().ServiceRootURL, PlayerPrefs.GetString("UserId"), UnityWebRequest.EscapeURL(_inputMyEffectNameObj.text), GameMain.GetInstance().EffectId);

        print(url);

        WWWForm form = new WWWForm();
        form.AddField("action", "Upload Data");
        form.AddBinaryData("uploadedFile", bytes, "0001.xml", "text/xml");
        form.AddBinaryData("uploadedImg", m_tex.EncodeToPNG(), "0001.png", "image/png");
        UnityWebRequest upload = UnityWebRequest.Post(url, form);

        // 等待上传完成.
        yield return upload.Send();

        // 打印结果.
        if (upload.error != null)
        {
            Debug.Log(upload.error);
        }
        else
        {
            string str = System.Text.Encoding.UTF8.GetString(upload.downloadHandler.data, 0, upload.downloadHandler.data.Length);
            print(str);

            Dictionary<string, object> json = Json.Deserialize(str) as Dictionary<string, object>;
            string feedback = json["body"].ToString().Trim();
            if (feedback == "0")
            {

                Debug.Log("提交方案失败");
                Debug.Log(json["msg"].ToString().Trim());


            }
            else if (feedback == "1")
            {

                Debug.Log("提交方案成功");
                Debug.Log(json["msg"].ToString().Trim());

                string projectDataPath = string.Format("{0}/MyProject/{1}", _rootPath, PlayerPrefs.GetString("UserId"));
                if (!Directory.Exists(projectDataPath))
                {
                    Directory.CreateDirectory(projectDataPath);

                }

                string xmlFileName = projectDataPath + "/" + json["itemid"].ToString().Trim() + ".xml";

                xmlDoc.Save(xmlFileName);
                print(json["itemid"].ToString().Trim());
                // EffectId is reassigned from the reply, so the local files and later edits follow
                // whatever itemid the server returns.
                GameMain.GetInstance().EffectId = json["itemid"].ToString().Trim();
                //修改显示的名称
                gameObject.GetComponent<MaterialControl>()._lblTitleObj.text = _inputMyEffectNameObj.text;
                // Re-saving an existing scheme overwrites its XML and PNG under the same id.
                PhotoTaken(json["itemid"].ToString().Trim(), m_tex);

            }

        }
        _savingTipObj.SetActive(false);






    }








    /// <summary>
    /// 照片截图
    /// </summary>
    private void PhotoTaken(string projectId, Texture2D m_tex)
    {





        // Encodes the compressed texture to PNG again, so the bytes written locally match the
        // uploaded image.
        SaveProjectImg(projectId, m_tex.EncodeToPNG());

    }


    /// <summary>
    /// Writes &lt;projectId&gt;.png into the same per-user folder as the XML, creating the folder
    /// if needed.
    /// </summary>
    void SaveProjectImg(string projectId, byte[] info)
    {
        string projectDataPath = string.Format("{0}/MyProject/{1}", _rootPath, PlayerPrefs.GetString("UserId"));
        if (!Directory.Exists(projectDataPath))
        {
            Directory.CreateDirectory(projectDataPath);

        }

        // FileInfo.Create truncates an existing file, so re-saving a scheme replaces its old
        // thumbnail.
        FileInfo file = new FileInfo(projectDataPath + "/" + projectId + ".png");


        // The using block closes the stream even if Write throws.
        using (FileStream fs = file.Create())
        {
            fs.Write(info, 0, info.Length);
        }
        _savingTipObj.SetActive(false);
        // Hands control to MaterialControl.BtnMyEffectOnClicked only once both the XML and the PNG
        // for the scheme are on disk.
        gameObject.GetComponent<MaterialControl>().BtnMyEffectOnClicked();





    }
}
