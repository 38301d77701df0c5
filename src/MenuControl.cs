/*
 * Fetches the house model list from the service root that UserActivation reports and builds one
 * HouseModelGrid row per entry under _houseModelGridObj. Start launches the download coroutine
 * once. Each row gets its id, title, model download URL and MD5, thumbnail URL and MD5, favourite
 * state, and up to five thumbnail URLs, all copied from the response. A row's thumbnail button is
 * wired to BtnOpenThumbListOnClicked, which hands that row's thumbnail list to
 * _modelHouseThumbObj.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.Networking;

public class MenuControl: MonoBehaviour {

		/// <summary>
		/// Parent of the generated rows; it must carry a UIGrid, which is repositioned once all
		/// rows are added.
		/// </summary>
		public GameObject _houseModelGridObj;

		public ModelHouseThumb _modelHouseThumbObj;

		void Start () 
		{

				StartCoroutine(GetHouseListFromServe());
		}

		void Update () 
		{


		}

		/// <summary>
		/// The yield on Send suspends the coroutine until the GET finishes. The reply is decoded as
		/// UTF-8 JSON whose body field is "1" on success or "0" on failure with a msg; any other
		/// value logs a generic error.
		/// </summary>
		private IEnumerator GetHouseListFromServe() //获取房型列表
		{		

				string urlPath=string.Format("{0}/app/house/list_house.php",UserActivation.GetInstance().ServiceRootURL);

				print(urlPath);

				UnityWebRequest www_instance = UnityWebRequest.Get(urlPath);

				yield return www_instance.Send();
		

				if (www_instance.error != null) {
						Debug.Log (www_instance.error);
				} else {
						string callback_str = System.Text.Encoding.UTF8.GetString (www_instance.downloadHandler.data,0, www_instance.downloadHandler.data.Length);
						print(callback_str);
						var callback = Json.Deserialize(callback_str) as Dictionary<string, object>;

						string body=callback["body"].ToString().Trim();

						if(body=="0")
						{

								Debug.Log("获取产品详情失败");

								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("获取产品详情成功");
								// rows is serialized and parsed again so it can be read as a
								// List<object> of entries.
								string jsonStr=Json.Serialize(callback["rows"]);
								print(jsonStr);

								List<object> jsonData = Json.Deserialize(jsonStr) as List<object>;

								foreach(var item in jsonData)
						{
								// Each entry is round-tripped the same way to get a dictionary of
								// its fields; every key read below must be present in every entry.
								var houseInfo = (Json.Deserialize(Json.Serialize(item)) as Dictionary<string, object>);
								GameObject grid = Instantiate(Resources.Load("HouseModelGrid")) as GameObject;
								// Assigning parent keeps world scale, so local scale is reset to
								// one to make each row match the grid's scale.
								grid.transform.parent=_houseModelGridObj.transform;
								grid.transform.localScale=Vector3.one;
								grid.GetComponent<HouseModelGrid>().ID=houseInfo["itemid"].ToString().Trim();
								grid.GetComponent<HouseModelGrid>().Name=houseInfo["title"].ToString().Trim();

								grid.GetComponent<HouseModelGrid>()._fileurl=houseInfo["new_androidmodel"].ToString().Trim();

								grid.GetComponent<HouseModelGrid>()._fileurlMD5=houseInfo["new_androidmodel_md5"].ToString().Trim();

							    grid.GetComponent<HouseModelGrid>()._imgUrl=houseInfo["thumb"].ToString().Trim();

								grid.GetComponent<HouseModelGrid>()._imgMD5=houseInfo["thumb_md5"].ToString().Trim();

								// A thumbnail slot counts only when its trimmed text is non-empty
								// and not the literal False, so the list holds zero to five URLs
								// in slot order.
								if(!string.IsNullOrEmpty(houseInfo["thumb"].ToString().Trim())&&houseInfo["thumb"].ToString().Trim()!="False")
								{
										grid.GetComponent<HouseModelGrid>()._thumbes.Add(houseInfo["thumb"].ToString().Trim());
								}

								if(!string.IsNullOrEmpty(houseInfo["thumb1"].ToString().Trim())&&houseInfo["thumb1"].ToString().Trim()!="False")
								{
										grid.GetComponent<HouseModelGrid>()._thumbes.Add(houseInfo["thumb1"].ToString().Trim());
								}

								if(!string.IsNullOrEmpty(houseInfo["thumb2"].ToString().Trim())&&houseInfo["thumb2"].ToString().Trim()!="False")
								{
										grid.GetComponent<HouseModelGrid>()._thumbes.Add(houseInfo["thumb2"].ToString().Trim());
								}

								if(!string.IsNullOrEmpty(houseInfo["thumb3"].ToString().Trim())&&houseInfo["thumb3"].ToString().Trim()!="False")
								{
										grid.GetComponent<HouseModelGrid>()._thumbes.Add(houseInfo["thumb3"].ToString().Trim());
								}

								if(!string.IsNullOrEmpty(houseInfo["thumb4"].ToString().Trim())&&houseInfo["thumb4"].ToString().Trim()!="False")
								{
										grid.GetComponent<HouseModelGrid>()._thumbes.Add(houseInfo["thumb4"].ToString().Trim());
								}

								grid.GetComponent<HouseModelGrid>()._lblTitle.text=houseInfo["title"].ToString().Trim();

								// Any non-empty favoriteid turns the favourite toggle on.
								if(!string.IsNullOrEmpty(houseInfo["favoriteid"].ToString().Trim()))
								{
										grid.GetComponent<HouseModelGrid>()._btnFavorObj.value=true;
								}
								else
								{
										grid.GetComponent<HouseModelGrid>()._btnFavorObj.value=false;
								}
								// The delegate's single parameter is bound to this row, so a click
								// calls BtnOpenThumbListOnClicked with the row whose thumbnails
								// should open.
								EventDelegate evnentDelegate=new EventDelegate(this,"BtnOpenThumbListOnClicked");
								evnentDelegate.parameters[0].obj=grid;
								grid.GetComponent<HouseModelGrid>()._btnOpenThumbObj.GetComponent<UIButton>().onClick.Add(evnentDelegate);


						}




							

						this._houseModelGridObj.GetComponent<UIGrid>().repositionNow=true;

						this._houseModelGridObj.GetComponent<UIGrid>().Reposition();

						}
						else
						{
								Debug.Log("报错");
					
								
						}
				}
		}

		public void BtnOpenThumbListOnClicked(GameObject o)
		{
				_modelHouseThumbObj.Init(o.GetComponent<HouseModelGrid>()._thumbes);
		}
}
