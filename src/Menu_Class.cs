/*
 * Keeps the user's project classes in step between the server and a JSON cache in PlayerPrefs,
 * keyed by MyProjectesClasses_ plus the stored UserId, and builds the main menu's class buttons
 * and the class editor's rows from it. Without a network, Init builds buttons straight from the
 * cache. With one, Init first uploads cached entries marked as offline additions or edits and
 * counts their completions. It then refetches the list, which rewrites the cache and calls
 * Menu.UpdateInit on the same GameObject. The editor adds, deletes and drag-reorders classes; the
 * drag handlers rename rows to their index, and the save button posts those indices.
 */
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using MiniJSON;
using System;
using UnityEngine.Networking;

public class Menu_Class : MonoBehaviour
{
		public Camera _uiCameraObj;

		public GameObject _menuMainPanelObj;

		public GameObject _menuClassPanelObj;

		public GameObject _menuMainProjectGridObj;

		public GameObject _menuMainClassGridObj;

		public GameObject _menuClassGridObj;

		public GameObject _projectClassEditorPanelObj;

		public GameObject _addNewProjectPanelObj;

		public GameObject _inputNewProjectClassNameObj;

		public GameObject _btnProjectClassOrderSaveObj;
	
		public string[]_classNames;

		/// <summary>
		/// Id of the class whose button starts selected; Init and GetProjectClassList set it to the
		/// first class in list order.
		/// </summary>
		public static string CurrentSelectedProjectClassId="";

		public static string SelectedProjectEditorId="";

		/// <summary>
		/// These four counters gate the offline upload round. The first and third count the cached
		/// new and edited classes that Init finds. The second and fourth count finished upload
		/// requests of each kind, incremented after each response is handled on success or error.
		/// </summary>
		private int _offlineNewProjectClassCount=0;

		private int _offlineNewPorjectClassUploadCount=0;

		private int _offlineUpdateProjectClassCount=0;

		private int _offlineUpdatePorjectClassUploadCount=0;
		

		void Start () {
		
				// The handlers are attached to the drag item type's events, so drags of any
				// ExampleDragDropItem reach this component.
				ExampleDragDropItem.Draging +=new ExampleDragDropItem.EventHandler(ExampleDragDropItem_Draging);
				ExampleDragDropItem.DragEnd +=new ExampleDragDropItem.EventHandler1(ExampleDragDropItem_DragEnd);
				Init();
		}

		/// <summary>
		/// Rebuilds the main menu's class buttons; callers clear the old buttons first through
		/// UpdateInit.
		/// </summary>
		public void Init()
		{	
				_btnProjectClassOrderSaveObj.SetActive(false);
				// This branch runs when CheckInternet reports no connection and uses only the
				// cache; a cache that does not parse to a list yields an empty list.
				if(!GameMain.CheckInternet()==true)
				{
						print("未链接网络，提示链接网络");

						List<object> jsonData = Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId")))) as List<object> ?? new List<object>();

						print(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId"))));

						int i=0;

						foreach(var item in jsonData)
						{
								var classInfo = (item as Dictionary<string, object>);

								print(classInfo["id"].ToString().Trim());

								GameObject btnClass = Instantiate(Resources.Load("btn_project_class")) as GameObject;

								btnClass.GetComponentInChildren<UILabel>().text=classInfo["classname"].ToString().Trim();

								btnClass.GetComponent<BtnProjectClass>()._projectClassId=classInfo["id"].ToString().Trim();

								// The first cached class is selected by default and becomes the
								// current class id.
								if(i==0)
								{

									CurrentSelectedProjectClassId=classInfo["id"].ToString().Trim();
									btnClass.GetComponent<UIToggle>().startsActive=true;

								}

								btnClass.transform.parent=this._menuMainClassGridObj.transform;

								btnClass.transform.localScale=Vector3.one;

								// Clicks are routed to the Menu component on this GameObject, with
								// the button itself bound as the argument.
								EventDelegate evnentDelegate=new EventDelegate(base.GetComponent<Menu>(),"BtnProjectClassOnClicked");

								evnentDelegate.parameters[0].obj=btnClass;

								btnClass.GetComponent<UIButton>().onClick.Add(evnentDelegate);

								i++;

						}

						base.gameObject.GetComponent<Menu>().UpdateInit();

				}
				else
				{
						// Example: with two cached additions and one edit, this call returns early
						// until the completion counters also sum to three, so UpdateInit calls
						// that AddNewProjectClass makes mid-round stop here.
						if(_offlineNewPorjectClassUploadCount+_offlineUpdatePorjectClassUploadCount<_offlineNewProjectClassCount+_offlineUpdateProjectClassCount) return;   // offline classes are still being uploaded
						// With no upload pending, the counters restart from zero so this call can
						// count the cache afresh.
						_offlineNewProjectClassCount=_offlineNewPorjectClassUploadCount=_offlineUpdateProjectClassCount=_offlineUpdatePorjectClassUploadCount=0;
						print(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId"))));

						if(!string.IsNullOrEmpty(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId")))))
						{

								List<object> jsonData = Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId")))) as List<object>;

								foreach(var item in jsonData)
								{
										var classInfo = (item as Dictionary<string, object>);
										print(classInfo["id"].ToString().Trim());
										// Entries written by GetProjectClassList carry state
										// Normal and are not counted; only the two offline states
										// add to the counters.
										if(classInfo.ContainsKey("state"))
										{
											if(classInfo["state"].ToString().Trim()=="OfflineNewProjectClass")
											{
												_offlineNewProjectClassCount++;
											}
											else if(classInfo["state"].ToString().Trim()=="OfflineUpdateProjectClass")
											{
												_offlineUpdateProjectClassCount++;
											}
										}

								}

								if(_offlineNewProjectClassCount!=0||_offlineUpdateProjectClassCount!=0)
								{
										// Each offline entry starts its own upload coroutine, and
										// they run side by side; the completion checks at the end
										// of AddNewProjectClass and UpdateProjectClass start the
										// refetch.
										foreach(var item in jsonData)
										{
												var classInfo = (item as Dictionary<string, object>);
												print(classInfo["id"].ToString().Trim());

												if(classInfo["state"].ToString().Trim()=="OfflineNewProjectClass")
												{
														StartCoroutine(AddNewProjectClass(classInfo["classname"].ToString().Trim()));
												}
												else if(classInfo["state"].ToString().Trim()=="OfflineUpdateProjectClass")
												{
														StartCoroutine(UpdateProjectClass(classInfo["id"].ToString().Trim(), classInfo["classname"].ToString().Trim()));
												}
										}
								}
								else
								{
										// With nothing to upload, the list is fetched directly,
										// but only when a UserId is stored.
										if(!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
										{
												StartCoroutine(GetProjectClassList());
										}
								}


						}
						else
						{
								if(!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId")))
								{
										StartCoroutine(GetProjectClassList());
								}
						}
				}
				



		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so childCount stays fixed while these loops
		/// run and every child is visited. Both the editor rows and the main menu buttons are
		/// cleared before Init rebuilds.
		/// </summary>
		public void UpdateInit()
		{
				for (int i = 0; i <this._menuClassGridObj.transform.childCount; i++) {
						Destroy(this._menuClassGridObj.transform.GetChild(i).gameObject);
				}
				for (int i = 0; i <this._menuMainClassGridObj.transform.childCount; i++) {
						Destroy(this._menuMainClassGridObj.transform.GetChild(i).gameObject);
				}


				Init();
		}
		/// <summary>
		/// Fetches up to 1000 classes from page 1, rebuilds the main menu buttons, and replaces the
		/// cache with the server's rows, each tagged as Normal.
		/// </summary>
		private IEnumerator GetProjectClassList() //获取方案分类
		{	

				string urlPath=string.Format("{0}/app/fangan/list_fangan_class.php?userid={1}&page={2}&rows={3}",UserActivation.GetInstance().ServiceRootURL,PlayerPrefs.GetString("UserId"),1,1000);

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
								Debug.Log("获取方案分类列表失败");
								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("获取方案分类列表成功");

								string jsonStr=Json.Serialize(callback["rows"]);
								print(jsonStr);
								List<object> jsonData = Json.Deserialize(jsonStr) as List<object>;

								print(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId"))));


								// The cache text is assembled by hand as a JSON array, one
								// serialized row per element.
								string myProjectClasses="[";

								int j=0;//循环计数器

								foreach(var item in jsonData)
								{
										j++;//循环计数器+1

										var itemdictionary = (item as Dictionary<string, object>);

										print(itemdictionary["id"].ToString().Trim());

										GameObject btnClass = Instantiate(Resources.Load("btn_project_class")) as GameObject;

										btnClass.GetComponentInChildren<UILabel>().text=itemdictionary["classname"].ToString().Trim();

										btnClass.GetComponent<BtnProjectClass>()._projectClassId=itemdictionary["id"].ToString().Trim();

										// j counts from 1, so the first row is selected by
										// default.
										if(j==1)//当循环计数器=1 默认选中该button
										{
												btnClass.GetComponent<UIToggle>().startsActive=true;

												CurrentSelectedProjectClassId=itemdictionary["id"].ToString().Trim();


										}




										btnClass.transform.parent=this._menuMainClassGridObj.transform;

										btnClass.transform.localScale=Vector3.one;

										EventDelegate evnentDelegate=new EventDelegate(base.GetComponent<Menu>(),"BtnProjectClassOnClicked");

										evnentDelegate.parameters[0].obj=btnClass;

										btnClass.GetComponent<UIButton>().onClick.Add(evnentDelegate);



										// Dropping the row's closing brace and appending a state
										// field relies on the serialized object ending in a brace.
										// For example, {"id":"3","classname":"A"} becomes
										// {"id":"3","classname":"A","state":"Normal"}, followed by
										// a comma unless it is the last row.
										string myProjectClassesItem=Json.Serialize(item);

										if(j!=jsonData.Count)
										{
												myProjectClassesItem=myProjectClassesItem.Substring(0, myProjectClassesItem.Length - 1)+",\"state\":\"Normal\"},";

										}
										else
										{
												myProjectClassesItem=myProjectClassesItem.Substring(0, myProjectClassesItem.Length - 1)+",\"state\":\"Normal\"}";

										}

										myProjectClasses+=myProjectClassesItem;

								}

								_menuMainClassGridObj.GetComponent<UIGrid>().repositionNow=true;

								_menuMainClassGridObj.GetComponent<UIGrid>().Reposition();

								// With no rows, the stored cache is just [].
								myProjectClasses+="]";

								print(myProjectClasses);

								PlayerPrefs.SetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId")),myProjectClasses);

								// If the class editor is open, its rows are rebuilt from the cache
								// just written.
								if(_menuClassPanelObj.activeSelf==true)
								{
										BtnClassesEditorOnClicked();
								}

								base.gameObject.GetComponent<Menu>().UpdateInit();
						}
						else
						{
								Debug.Log("报错");
						}
				}
		}

		/// <summary>
		/// Sends a new class name, URL-escaped, as a GET query. It serves both the editor's confirm
		/// button and offline additions found by Init. On success it closes the add panel, shows
		/// the editor again and rebuilds through UpdateInit.
		/// </summary>
		private IEnumerator AddNewProjectClass(string projectClassName) //新增方案分类
		{		
				string urlPath=string.Format("{0}/app/fangan/add_fangan_class.php?userid={1}&classname={2}",UserActivation.GetInstance().ServiceRootURL,PlayerPrefs.GetString("UserId"),UnityWebRequest.EscapeURL(projectClassName));

				print(urlPath);

				UnityWebRequest www_instance = UnityWebRequest.Get(urlPath);

				yield return www_instance.Send();

				if (www_instance.error == null) {
						string callback_str = System.Text.Encoding.UTF8.GetString (www_instance.downloadHandler.data,0, www_instance.downloadHandler.data.Length);
								print(callback_str);
						var callback = Json.Deserialize(callback_str) as Dictionary<string, object>;

						string body=callback["body"].ToString().Trim();

						if(body=="0")
						{
								Debug.Log("新增方案分类失败");
								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("新增方案分类成功");

								_addNewProjectPanelObj.SetActive(false);

								_projectClassEditorPanelObj.SetActive(true);

								UpdateInit();


						}
				}
				else {
						Debug.Log("Error during upload: "+www_instance.error);
				}

				// Counted after the response is handled, success or error; the refetch here starts
				// once every offline addition has been counted.
				_offlineNewPorjectClassUploadCount++;

				if(_offlineNewProjectClassCount==_offlineNewPorjectClassUploadCount&&(!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId"))))
				{
						StartCoroutine(GetProjectClassList());
				}
		}


		/// <summary>
		/// Uploads a renamed class by id; unlike AddNewProjectClass it refreshes nothing on success
		/// and leaves that to the counter check below.
		/// </summary>
		private IEnumerator UpdateProjectClass(string projectClassId,string projectClassName )
		{		

				string urlPath=string.Format("{0}/app/fangan/edit_fangan_class.php?userid={1}&id={2}&classname={3}",UserActivation.GetInstance().ServiceRootURL,PlayerPrefs.GetString("UserId"),projectClassId,UnityWebRequest.EscapeURL(projectClassName));

				print(urlPath);

				UnityWebRequest www_instance = UnityWebRequest.Get(urlPath);

				yield return www_instance.Send();

				if (www_instance.error == null) {
						string callback_str = System.Text.Encoding.UTF8.GetString (www_instance.downloadHandler.data,0, www_instance.downloadHandler.data.Length);
						print(callback_str);
						var callback = Json.Deserialize(callback_str) as Dictionary<string, object>;

						string body=callback["body"].ToString().Trim();

						if(body=="0")
						{

								Debug.Log("提交修改方案分类失败");

								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("提交修改方案分类成功");

						}
				}
				else {
						Debug.Log("Error during upload: "+www_instance.error);
				}

				_offlineUpdatePorjectClassUploadCount++;

				// Waits for both kinds of offline upload: with 2 additions and 1 edit, the refetch
				// runs when 3 completions have been counted in total.
				if(_offlineNewProjectClassCount+_offlineUpdateProjectClassCount==_offlineNewPorjectClassUploadCount+_offlineUpdatePorjectClassUploadCount&&(!string.IsNullOrEmpty(PlayerPrefs.GetString("UserId"))))
				{
						StartCoroutine(GetProjectClassList());
				}
		}


		/// <summary>
		/// Reads the editor rows in hierarchy order and sends each class id, written without
		/// quotes, with its row name, which the drag handlers keep equal to the row's index. For
		/// two rows the text is [{"id":5,"listorder":"0"},{"id":7,"listorder":"1"}], with only the
		/// last element lacking a trailing comma.
		/// </summary>
		public void BtnUpdateProjectClassOrderOnClicked() //更新方案排序
		{


				string orderList="[";

				var childCount=0;

				ClassesGrid[] childs=_menuClassGridObj.GetComponentsInChildren<ClassesGrid>();

				var lastCount=childs.Length;

				foreach(ClassesGrid child in childs)
				{
						childCount++;

						if(childCount!=lastCount)
						{
								orderList=orderList+"{\"id\":"+child._calssId+",\"listorder\":\""+child.name+"\"},";
						}
						else
						{
								orderList=orderList+"{\"id\":"+child._calssId+",\"listorder\":\""+child.name+"\"}";
						}



				}

				orderList+="]";

				print(orderList);

				StartCoroutine(UpdateProjectClassOrder(orderList));

		}

		/// <summary>
		/// Posts the list as the orderlist form field; on success the editor closes and UpdateInit
		/// rebuilds the menu.
		/// </summary>
		private IEnumerator UpdateProjectClassOrder(string orderList) //更新方案排序
		{		

				string urlPath=string.Format("{0}/app/fangan/edit_fan_class_order.php?userid={1}",UserActivation.GetInstance().ServiceRootURL,PlayerPrefs.GetString("UserId"));

				print(urlPath);

				WWWForm form = new WWWForm();

				form.AddField("orderlist", orderList);

				UnityWebRequest www_instance = UnityWebRequest.Post(urlPath, form);

				yield return www_instance.Send();

				if (www_instance.error == null) {
						string callback_str = System.Text.Encoding.UTF8.GetString (www_instance.downloadHandler.data,0, www_instance.downloadHandler.data.Length);
								print(callback_str);
						var callback = Json.Deserialize(callback_str) as Dictionary<string, object>;

						string body=callback["body"].ToString().Trim();

						if(body=="0")
						{
								Debug.Log("提交修改方案分类排序失败");

								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("提交修改方案分类排序成功");

								_menuClassPanelObj.SetActive(false);

								UpdateInit();

						}
				}
				else {
						Debug.Log("Error during upload: "+www_instance.error);
				}
		}

		/// <summary>
		/// The delete button's delegate was bound to its row, so the row's class id is what gets
		/// sent.
		/// </summary>
		public void BtnDeleteProjectClassOnClicked(GameObject o) //删除方案分类
		{
				StartCoroutine(DeleteProjectClass(o.GetComponent<ClassesGrid>()._calssId));
		}

		private IEnumerator DeleteProjectClass(string id) //删除方案分类
		{		
				string urlPath=string.Format("{0}/app/fangan/del_fangan_class.php?userid={1}&id={2}",UserActivation.GetInstance().ServiceRootURL,PlayerPrefs.GetString("UserId"),id);

				print(urlPath);

				UnityWebRequest www_instance = UnityWebRequest.Get(urlPath);

				yield return www_instance.Send();

				if (www_instance.error == null) {
						string callback_str = System.Text.Encoding.UTF8.GetString (www_instance.downloadHandler.data,0, www_instance.downloadHandler.data.Length);
								print(callback_str);
						var callback = Json.Deserialize(callback_str) as Dictionary<string, object>;

						string body=callback["body"].ToString().Trim();

						if(body=="0")
						{
								Debug.Log("删除方案分类失败");

								Debug.Log(callback["msg"].ToString().Trim());

						}
						else if(body=="1")
						{
								Debug.Log("删除方案分类成功");

								// The menu is rebuilt only on success; on failure the local rows
								// stay as they are.
								UpdateInit();

						}
				}
				else {
						Debug.Log("Error during upload: "+www_instance.error);
				}
		}



		private void BtnProjectTabOnClick()
		{
				this._menuMainPanelObj.SetActive(false);
				this._menuClassPanelObj.SetActive(true);
		}

		/// <summary>
		/// Builds one editor row per cached class and names each row by its zero-based position,
		/// the index that drag reordering and the order upload read.
		/// </summary>
		public void BtnClassesEditorOnClicked()
		{
				this._menuClassPanelObj.SetActive(true);

				List<object> jsonData = Json.Deserialize(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId")))) as List<object> ?? new List<object>();

				print(PlayerPrefs.GetString(string.Format("MyProjectesClasses_{0}",PlayerPrefs.GetString("UserId"))));

				int i=0;

				foreach(var item in jsonData)
				{
						var classInfo = (item as Dictionary<string, object>);

						print(classInfo["id"].ToString().Trim());

						print(classInfo["classname"].ToString().Trim());

						GameObject grid = Instantiate(Resources.Load("ClassesGrid")) as GameObject;

						grid.GetComponent<ClassesGrid>()._calssId=classInfo["id"].ToString().Trim();

			grid.GetComponent<ClassesGrid>()._order=classInfo["listorder"].ToString().Trim();

						grid.transform.parent=_menuClassGridObj.transform;

						grid.transform.localScale=Vector3.one;

						grid.transform.name=i.ToString();

						grid.transform.GetComponentInChildren<UILabel>().text=classInfo["classname"].ToString().Trim();

						// The class whose name equals this fixed literal is locked: its collider
						// is disabled, its label greyed and its delete button hidden.
						if(classInfo["classname"].ToString().Trim()=="未分类")
						{
								grid.GetComponent<BoxCollider>().enabled=false;

								grid.GetComponentInChildren<UILabel>().color=new Color(0.5f,0.5f,0.5f);

								grid.GetComponent<ClassesGrid>()._btnDeleteObj.SetActive(false);
						}

						EventDelegate evnentDelegate=new EventDelegate(this,"BtnDeleteProjectClassOnClicked");

						evnentDelegate.parameters[0].obj=grid;

						grid.GetComponent<ClassesGrid>()._btnDeleteObj.GetComponent<UIButton>().onClick.Add(evnentDelegate);

						i++;

				}

				_menuClassGridObj.GetComponent<UIGrid>().repositionNow=true;

				_menuClassGridObj.GetComponent<UIGrid>().Reposition();
		}

		/// <summary>
		/// Clearing the rows on leaving keeps the next BtnClassesEditorOnClicked from stacking a
		/// second set.
		/// </summary>
		public void BtnBackMenuMainOnClicked()
		{
				this._menuClassPanelObj.SetActive(false);

				for (int i = 0; i <this._menuClassGridObj.transform.childCount; i++) {
						Destroy(this._menuClassGridObj.transform.GetChild(i).gameObject);
				}

		}


		/// <summary>
		/// Moves the dropped row from its original index (realName) to the index that Draging wrote
		/// into its name and renumbers the rows in between. With old 1 and new 3, rows 2 and 3
		/// become 1 and 2. With old 3 and new 1, rows 2 and 1 become 3 and 2, found in that order
		/// so no name is matched twice.
		/// </summary>
		void ExampleDragDropItem_DragEnd(GameObject obj)
		{
				int newIndex=System.Convert.ToInt16(obj.name);  

				int oldIndex=System.Convert.ToInt16(obj.GetComponent<ExampleDragDropItem>().realName);  
				print(newIndex);
				print(oldIndex);
				// Clearing the dragged row's name first keeps transform.Find from matching it
				// while the other rows are renamed.
				obj.name="";
				if(newIndex>oldIndex)
				{
						for (int i = oldIndex; i <newIndex;i++) {  
								print(i.ToString());
								this._menuClassGridObj.transform.Find((i + 1).ToString()).name = i.ToString();  
						}  
				}
				else
				{
						print("ggggggggggg");

						for (int i = oldIndex; i >newIndex;i--) {  
								print(i);
								this._menuClassGridObj.transform.Find((i-1).ToString()).name = i.ToString();  
						}  
				}
				obj.name=newIndex.ToString();

				_menuClassGridObj.GetComponent<UIGrid>().repositionNow=true;

				_menuClassGridObj.GetComponent<UIGrid>().Reposition();


				// The save button appears only after a reorder; Init hides it again.
				_btnProjectClassOrderSaveObj.SetActive(true);
		}

		/// <summary>
		/// While a single touch or the left mouse button is held, a ray from the UI camera on the
		/// UI layer finds the row under the pointer, and the dragged row's name becomes its target
		/// index.
		/// </summary>
		void ExampleDragDropItem_Draging(GameObject obj)
		{
				if(Input.touchCount==1||Input.GetMouseButton(0))
				{
						Vector3 point=Input.touchCount==1?(Vector3)Input.GetTouch(0).position:Input.mousePosition;

						Ray ray=_uiCameraObj.ScreenPointToRay(point);

						RaycastHit hit; 

						LayerMask mask = (1 << LayerMask.NameToLayer("UI"));

						if (Physics.Raycast(ray, out hit, 1000f,mask)&&hit.collider.GetComponent<ExampleDragDropItem>() )
						{
								print(hit.collider.gameObject.name);

								// A target with a lower index than the original takes its own
								// index; any other takes one less, because removing the dragged
								// row shifts the later rows up. Dragging row 1 onto row 4 gives 3,
								// and onto row 0 gives 0.
								if(System.Convert.ToInt16(hit.collider.name)<System.Convert.ToInt16(obj.GetComponent<ExampleDragDropItem>().realName))
								{
										obj.transform.name=hit.collider.name;

								}
								else
								{

										obj.transform.name=(System.Convert.ToInt16(hit.collider.name)-1).ToString();
								}



						}
				}
		}

		void Update () 
		{

		}

		public void BtnAddNewProjectClassOnClicked()
		{
			this._projectClassEditorPanelObj.SetActive(false);

			this._addNewProjectPanelObj.SetActive(true);

		}
		/// <summary>
		/// The typed name is trimmed before upload; the add panel stays open until the server
		/// reports success.
		/// </summary>
		public void BtnAddNewProjectComfirmOnClicked()
		{
				StartCoroutine(AddNewProjectClass(_inputNewProjectClassNameObj.GetComponent<UIInput>().value.Trim()));
		}
		public void BtnAddNewProjectCancelOnClicked()
		{
				this._projectClassEditorPanelObj.SetActive(true);

				this._addNewProjectPanelObj.SetActive(false);

		}


}
