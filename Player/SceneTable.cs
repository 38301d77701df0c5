// The Player's scene table: the root objects of each scene the app loads and the app's components on
// them, the few scene objects that several components share, plus placeholder asset names and plain
// scene values (shared/DESIGN.md). Engine content (meshes, widgets, art) is not written: it is made
// on demand by the placeholders of the engine stand-in.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ShowroomPlayer
{
    public static class SceneTable
    {
        /// <summary>Scene names by build index.</summary>
        public static readonly string[] Names = { "LoginAndRegister", "Menu", "Main", "PersonHome", "demo", "UIListTest", "UIController", "MenuControl" };

        static SceneTable()
        {
            // layers the code names (LayerMask.NameToLayer): house surfaces (MaterialControl, DragDropItem), models (TouchControl)
            Placeholders.StartsHidden = Hidden;
            foreach (var l in new[] { "MeshRender", "Model" }) if (!LayerMask.Names.Contains(l)) LayerMask.Names.Add(l);

            // page sizes: the pagers divide by _perNumber and slice pages of that many tiles
            foreach (var t in new[] { "MenuMainProjectList", "SearchMenuMainProjectList", "SystemProjectList", "ModelHouseProjectList", "MenuProductList", "SampleList", "MenuMaterialGridUIControl" })
                Placeholders.Values[t + "._perNumber"] = 8;
            Placeholders.Values["PersonHomeCleanData._scrollViewControlPerNum"] = 10;   // rows listed per getInfo()
            // pooled lists: InitData stops on a 0 row/column count; a strip of 10 cells of 200 px
            Placeholders.Values["UIHorizontal.itemWidth"] = 200;
            Placeholders.Values["UIHorizontal.itemHeight"] = 160;
            Placeholders.Values["UIHorizontal.columnCount"] = 10;
            Placeholders.Values["UIHorizontal.rowCount"] = 1;
            Placeholders.Values["MList.rowDistance"] = 60f;                             // BaseList spaces rows by it
            // six cube faces: front, right, back, left, up, down (the capture walks ≥ 6 entries)
            Placeholders.Values["ScreenshotCapture360._panoramicCameraLocalRotation"] = new[]
                { Vector3.zero, new Vector3(0, 90, 0), new Vector3(0, 180, 0), new Vector3(0, 270, 0), new Vector3(-90, 0, 0), new Vector3(90, 0, 0) };
            // the search toggle shows "btn-close" when on (Menu.BtnSearchToggleOnClicked reads it)
            Placeholders.Values["ToggleButton._normalSprite"] = "btn-search";
            Placeholders.Values["ToggleButton._selectedSprite"] = "btn-close";
            // references that the code sets at run time and tests for null: they start empty
            foreach (var k in new[] { "MaterialControl._sellectMeshRenderObj", "MaterialControl._groundPlaneStageObj", "RPCControl._pickedRPCObj", "RPCControl._moveRPCObj", "DragDropItem._sellectedMeshRenderObj", "DragDropItem._furnitureSpecilicationsObj" })
                Placeholders.Values[k] = null;

            // names the code compares (cells' button sprites; slot 2 of a highlighted surface reads "outline (Instance)")
            Placeholders.AssetNames["_btnFurnitureDownloadTex"] = "btn-furniture-download";
            Placeholders.AssetNames["_btnFurnitureUpdateTex"] = "btn-furniture-update";
            Placeholders.AssetNames["_btnFurnitureSellectBgTex"] = "btn-furniture-sellect-bg";
            Placeholders.AssetNames["MaterialControl._outlineMaterial"] = "outline";
            // the outline box that a placed object gets (RPCGrid, OutdoorDiyGrid) carries the outline component
            Placeholders.PrefabComponents["OutlineCube"] = new[] { typeof(Outline) };
        }

        static readonly List<GameObject> _roots = new List<GameObject>();

        /// <summary>Builds the root objects of a scene of the app; false for a scene the app does not have.</summary>
        public static bool Build(string scene)
        {
            _roots.Clear();
            switch (scene)
            {
                case "LoginAndRegister": break;   // holds no script of this code
                case "Menu": MenuScene(); break;
                case "Main": MainScene(); break;
                case "PersonHome": PersonHomeScene(); break;
                case "demo": Root("BundleSceneLoader", typeof(BundleSceneLoader)); break;   // the bundle-scene scaffold; its Day button reloads "demo"
                case "UIListTest": Root("UIListTest", typeof(UIListTest)); break;   // child "Horizontal" made on demand
                case "UIController":
                    Placeholders.Child(Root("UIController", typeof(MList), typeof(UIController)), "Item");   // BaseList's template
                    break;
                case "MenuControl":   // the stand-alone house list and the picture viewer that its tiles open (Init shows it)
                    Root("MenuControl", typeof(MenuControl));
                    Root("ModelHouseThumb", typeof(ModelHouseThumb)).SetActive(false);
                    break;
                default: return false;
            }
            foreach (var r in _roots) r.isPlaceholder = true;   // only now, so that the load fills every reference
            return true;
        }

        static void MenuScene()
        {
            var menu = Root("Menu", typeof(Menu), typeof(Menu_Class), typeof(SystemProjectPanel), typeof(CompanyInfo), typeof(ProjectClassManage), typeof(ModelHouseProjectPanel));
            foreach (var t in new[] { typeof(MenuMainProjectList), typeof(SearchMenuMainProjectList), typeof(SystemProjectList), typeof(ModelHouseProjectList), typeof(MenuProductList), typeof(SampleList), typeof(MenuMaterialGridUIControl) })
                Root(t.Name, t);
            var product = Root("MenuProduct", typeof(MenuProduct)).GetComponent<MenuProduct>();
            var sample = Root("MenuSample", typeof(MenuSample)).GetComponent<MenuSample>();
            var order = Root("SellerOrder", typeof(SellerOrder)).GetComponent<SellerOrder>();
            ProductViews(product, sample);
            Root("ModelHouseThumb", typeof(ModelHouseThumb)).SetActive(false);   // Init shows it
            Root("LoadLogo", typeof(LoadLogo));
            Root("UserLogo", typeof(UserLogo));
            Root("UnInternetTip", typeof(UnInternetTip));
            Root("UnInternetTipsAuto", typeof(UnInternetTipsAuto));
            Root("BtnSearchToggle", typeof(ToggleButton), typeof(UIToggle));   // an NGUI toggle: ToggleButton reads its value
            // the search box and the new-class box are NGUI inputs (SearchMyProjectOnSubmited, BtnAddNewProjectComfirmOnClicked read them)
            Share(menu, "_searchMyProjectUIObj", true, menu.GetComponent<Menu>()).AddComponent<UIInput>();
            Share(menu, "_inputNewProjectClassNameObj", true, menu.GetComponent<Menu_Class>()).AddComponent<UIInput>();
            // the page panels that every page handler switches are one set of objects
            var pages = new Component[] { menu.GetComponent<Menu>(), menu.GetComponent<SystemProjectPanel>(), menu.GetComponent<CompanyInfo>(), menu.GetComponent<ModelHouseProjectPanel>(), product, sample, order };
            foreach (var f in new[] { "_mainMenuObj", "_systemProjectPanelObj", "_modelHouseProjectPanelObj", "_companyInfoPanleObj", "_productPanleObj", "_samplePanleObj" })
                Share(menu, f, true, pages);
            // Menu_Class builds the class bar and Menu selects in it
            foreach (var f in new[] { "_menuMainClassGridObj", "_menuMainProjectGridObj" })
                Share(menu, f, true, menu.GetComponent<Menu>(), menu.GetComponent<Menu_Class>());
            // the class editor's items are NGUI drag items with a collider on the UI layer (Menu_Class raycasts the UI camera for the drop slot)
            var classItem = (GameObject)Resources.Load("ClassesGrid");
            classItem.layer = LayerMask.NameToLayer("UI");
            classItem.GetComponent<ExampleDragDropItem>();
            classItem.GetComponent<BoxCollider>();
            // my projects' grids keep a fixed first cell (the code clears them from child 1; UpdateInit keeps "BtnAddNewProject")
            Placeholders.Child(menu.GetComponent<Menu>()._menuMainProjectGridObj, "BtnAddNewProject");
            Placeholders.Child(Share(menu, "_searchMenuMainProjectGridObj", true, menu.GetComponent<Menu>()), "BtnAddNewProject");
            // the order list of my projects: buttons named by orderid (newest, most viewed, oldest)
            var orderList = Share(menu, "_orderListPanelObj", false, menu.GetComponent<Menu>());
            foreach (var (id, label) in new[] { ("1", "最新"), ("2", "最热"), ("3", "最早") }) Placeholders.Child(orderList, id).GetComponent<UILabel>().text = label;
            // the system projects' own order list holds the same buttons
            var systemOrder = Share(menu, "_orderListPanelObj", false, menu.GetComponent<SystemProjectPanel>());
            foreach (var (id, label) in new[] { ("1", "最新"), ("2", "最热"), ("3", "最早") }) Placeholders.Child(systemOrder, id).GetComponent<UILabel>().text = label;
        }

        /// <summary>What the product and sample pages find in the scene: the camera under MenuProduct (ProductGrid hides it, the
        /// detail's close shows it again), the series bar's fixed first button "全部" (show all), and the views over the menu that
        /// tiles open: product pictures, the sample gallery (images under Content) and its zoom view, whose swipe steps through them.</summary>
        static void ProductViews(MenuProduct product, MenuSample sample)
        {
            var cam = Placeholders.Child(product.gameObject, "Camera");
            cam.AddComponent<Camera>();
            var detail = Root("UIProductDetail", typeof(UIProductDetail));
            detail.GetComponent<UIProductDetail>()._nguiCameraObj = cam;
            detail.SetActive(false);
            product._UIProductDetailObj = detail;
            product._materialSeriesObj = Placeholders.Child(product.gameObject, "_materialSeriesObj").AddComponent<UIGrid>();
            var all = Placeholders.Child(product._materialSeriesObj.gameObject, "BtnAll");
            all.AddComponent<ProductStyle>();
            Placeholders.Child(all, "Label").AddComponent<UILabel>().text = "全部";
            var onAll = new EventDelegate(product, "BtnSellectMaterialSeriesOnClicked");
            onAll.parameters[0].obj = all;
            all.AddComponent<UIButton>().onClick.Add(onAll);
            var gallery = Root("SampleDetail");
            gallery.SetActive(false);
            sample._sampleDetailPanelObj = gallery;
            sample._sampleImgContentObj = Placeholders.Child(gallery, "Content");
            var zoom = Root("SampleDetailScale", typeof(SampleDetailScale), typeof(SampleDetailScaleControl));
            zoom.SetActive(false);
            var zoomControl = zoom.GetComponent<SampleDetailScaleControl>();
            zoomControl._scalePanelObj = Placeholders.Child(zoom, "ScalePanel");
            zoom.GetComponent<SampleDetailScale>()._contentObj = Placeholders.Child(zoomControl._scalePanelObj, "Content");
            zoomControl._sampelDetailPanelContentObj = sample._sampleImgContentObj;
            sample._UISampleDetailScaleObj = zoom;
        }

        static void MainScene()
        {
            var ui = Root("MaterialControl", typeof(MaterialControl), typeof(FileBrowser), typeof(PingFaControl), typeof(VrGridControl), typeof(OutdoorControl), typeof(HouseLogo), typeof(MyProject));
            var mc = ui.GetComponent<MaterialControl>();
            var cam = Root("Main Camera", typeof(Camera), typeof(Skybox), typeof(TouchControl), typeof(RPCControl), typeof(SafeArea));
            cam.tag = "MainCamera";
            cam.GetComponent<RPCControl>()._cameraObj = cam.GetComponent<Camera>();
            mc._lightObj = Root("Directional Light", typeof(Light)).GetComponent<Light>();
            // tabs that open only while their panel is hidden (activeSelf checks); outdoor and overlay panels are one object each
            Share(ui, "_systemMaterialPanelObj", false, mc);
            Share(ui, "_myMaterialPanelObj", false, mc);
            var pingFa = Share(ui, "_pingFaMaterialPanelObj", false, mc);
            Set("_pingFaPanelObj", pingFa, ui.GetComponent<PingFaControl>());
            foreach (var f in new[] { "_materialSeriesObj", "_pingFaPanelGridObj" }) Share(pingFa, f, true, ui.GetComponent<PingFaControl>());   // the overlay panel's own series bar and list
            Placeholders.Child(Placeholders.Child(ui.GetComponent<PingFaControl>()._materialSeriesObj, "Viewport"), "Content").AddComponent<UnityEngine.UI.ToggleGroup>();   // the bar's group starts with the scene, as the strips' do
            Share(ui, "_outdoorPanelObj", false, mc, ui.GetComponent<OutdoorControl>());
            OutdoorPanel(ui.GetComponent<OutdoorControl>(), cam.GetComponent<RPCControl>());
            // bars hidden by the whole-screen toggle (each gets its TweenPosition on demand); nothing kept across loads
            mc._wholeScreenHideUI = new List<GameObject> { Placeholders.Child(ui, "TopBar"), Placeholders.Child(ui, "BottomBar") };
            mc._dontDestroyObj = new List<GameObject>();
            ViewerParts(ui, mc, cam.GetComponent<Camera>());

            var poster = Root("PosterControl", typeof(PosterControl), typeof(ScreenshotCapture360), typeof(Panoramic360Control), typeof(cn.sharesdk.unity3d.ShareSDK), typeof(cn.sharesdk.unity3d.MobSDK));
            var tip = Root("PanoramicTip", typeof(PanoramicTip));   // found by PosterControl/VrGridControl._panoramicTipObj
            tip.SetActive(false);
            var capture = poster.GetComponent<ScreenshotCapture360>();
            capture._panoramicTipPanelObj = tip;
            capture._playerCamera = cam.GetComponent<Camera>();
            // the result tip shows the progress text, then the code image
            capture._panoramicTipTextObj = Placeholders.Child(tip, "_panoramicTipTextObj").GetComponent<UnityEngine.UI.Text>();
            capture._panoramicCodeObj = Placeholders.Child(tip, "_panoramicCodeObj").GetComponent<UnityEngine.UI.Image>();
            PosterPanel(poster.GetComponent<PosterControl>());
            var code = Root("VrCode", typeof(VrCode));   // the code panel; VrCode loads its picture when shown
            code.SetActive(false);
            ui.GetComponent<VrGridControl>()._vrCodePanelObj = code;
            var shot = Root("ScreenShootControl", typeof(ScreenShootControl), typeof(Redspots.Plugins.PhotoBehavior));
            var mark = Root("Watermark", typeof(Watermark));
            Share(mark, "_watermarkObj", false, mark.GetComponent<Watermark>(), shot.GetComponent<ScreenShootControl>());
            var toast = Root("SaveScreenshotSuccessTips", typeof(SaveScreenshotSuccessTips));
            toast.SetActive(false);
            Set("_saveScreenshotSuccessTipsObj", toast, poster.GetComponent<PosterControl>(), shot.GetComponent<ScreenShootControl>());
            // the long panel: full screen, its scroll content 2500 high (captured a screen at a time)
            var longPanel = Root("ScreenShotRect", typeof(ScreenShotRect));
            ((RectTransform)longPanel.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            Placeholders.Child(longPanel, "Scroll").GetComponent<InfiniteVerticalScroll>().content.sizeDelta = new Vector2(Screen.width, 2500);
            Root("BtnSliderMaterialScaleInfo", typeof(BtnSliderMaterialScaleInfo));
            Root("NguiSafeAreaBg", typeof(NguiSafeAreaBg));
            Root("NguiSafeAreaPatch", typeof(NguiSafeAreaPatch));
            Root("SafeAreaPanel", typeof(SafeAreaPanel));
        }

        /// <summary>The poster: a hidden full-screen panel whose scroll content (_contentObj, 2500 high) keeps the main
        /// picture and the title as children 0 and 1 (BtnCloseOnClicked keeps those); a material row prefab holds a left
        /// and a right card, hidden until filled; the footer prefab carries its script.</summary>
        static void PosterPanel(PosterControl pc)
        {
            var panel = Share(pc.gameObject, "_posterUIObj", false, pc);
            ((RectTransform)panel.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            var scroll = Placeholders.Child(panel, "Scroll").GetComponent<InfiniteVerticalScroll>();
            scroll.content = (RectTransform)Share(scroll.gameObject, "_contentObj", true, pc).transform;
            scroll.content.sizeDelta = new Vector2(Screen.width, 2500);
            pc._mainTexPanelObj = Placeholders.Child(pc._contentObj, "_mainTexPanelObj").GetComponent<UnityEngine.UI.Image>();
            pc._mainTexObj = Placeholders.Child(pc._mainTexPanelObj.gameObject, "_mainTexObj").GetComponent<UnityEngine.UI.Image>();
            var title = Placeholders.Child(pc._contentObj, "Title");
            pc._inputTitleObj = Placeholders.Child(title, "_inputTitleObj").GetComponent<UnityEngine.UI.InputField>();
            pc._lblDateObj = Placeholders.Child(title, "_lblDateObj").GetComponent<UnityEngine.UI.Text>();
            var row = (GameObject)Resources.Load("PosterMaterialGrid");
            if (row.GetComponents<PosterMaterial>().Length == 0)
            {
                row.isPlaceholder = false;   // added bare: its two cards are its children, not itself
                var pm = row.AddComponent<PosterMaterial>();
                row.isPlaceholder = true;
                pm._posterMaterialGridLeft = Placeholders.Child(row, "Left").GetComponent<PosterMaterialGrid>();
                pm._posterMaterialGridRight = Placeholders.Child(row, "Right").GetComponent<PosterMaterialGrid>();
                pm._posterMaterialGridLeft.gameObject.SetActive(false);
                pm._posterMaterialGridRight.gameObject.SetActive(false);
            }
            ((GameObject)Resources.Load("PosterBottom")).GetComponent<PosterBottom>();
        }

        static void PersonHomeScene()
        {
            Root("PersonHome", typeof(PersonHome));
            Root("PersonHomeSetting", typeof(PersonHomeSetting));
            var clean = Root("PersonHomeCleanData", typeof(PersonHomeCleanData));
            // the sort popup that PopupListSortValueOnChanged is given, and the cache row prefab: a toggle (select-all reads it on the row root; the row's button reads its new value)
            Placeholders.Child(clean, "PopupListSort").AddComponent<UIPopupList>().items.AddRange(new[] { "大小", "时间顺序", "时间倒序" });
            var row = (GameObject)Resources.Load("CleanDataChild");
            if (row.GetComponents<UIToggle>().Length == 0) row.AddComponent<UIToggle>();
            var city = Root("SearchCity", typeof(SearchCity));
            foreach (var f in new[] { "_UIPrinceObj", "_UICityObj" }) Share(city, f, false, city.GetComponent<SearchCity>());   // drop-downs the buttons toggle
        }

        /// <summary>Pop-up panels that handlers open (besides the tips, by their field names).</summary>
        static bool Hidden(string field) => field.Contains("Tip") || field.Contains("unInternet") || Popups.Contains(field);
        static readonly HashSet<string> Popups = new HashSet<string> { "_oftimePanelObj", "_logoutPanelObj", "_deleteAccountPanelObj", "_quitAcountPanelObj", "_userAgreementObj", "_userPrivateObj", "_uiHelpObj", "_uiAboutObj", "_uiContactObj",
            "_settingPanelObj", "_updatePwdObj", "_cleanDataPanelObj",
            "_downloading", "_stateObj",   // progress and state marks of the list cells, shown by the code while it works
            "_screenshotCapture360ProjectPanelObj", "_vrListPanelObj", "_menuClassPanelObj", "_addNewProjectPanelObj", "_projectClassChooseObj", "_styleListPanelObj", "_orderListPanelObj", "_floorListPanelObj", "_searchMyProjectUIObj" };   // menu editors, pickers and filter lists that their buttons open

        /// <summary>After the references are filled, before Awake: the tips and pop-ups that the load made
        /// (GameObject fields named *Tip*, *unInternet* or listed above) start hidden, as the code shows them.</summary>
        public static void AfterLoad(string scene) { }

        /// <summary>The outdoor panel's four tabs (one toggle group), its series bar and save dialog, and the picked object's panel with its scale
        /// and rotation sliders (0..1, 0..360 degrees), wired to their handlers as the scene wires them.</summary>
        static void OutdoorPanel(OutdoorControl oc, RPCControl rpc)
        {
            var group = oc._outdoorPanelObj.AddComponent<UnityEngine.UI.ToggleGroup>();
            UnityEngine.UI.Toggle Tab(string name, Action<UnityEngine.UI.Toggle> handler)
            {
                var t = Placeholders.Child(oc._outdoorPanelObj, name).AddComponent<UnityEngine.UI.Toggle>();
                t.group = group;
                t.onValueChanged.AddListener(_ => handler(t));
                return t;
            }
            Tab("BtnOutdoor", oc.BtnOpenOutdoorPanelOnClicked);
            Tab("BtnRPC", oc.BtnOpenRPCPanelOnClicked);
            Tab("BtnSkybox", oc.BtnOpenSkyboxPanelOnClicked);
            oc._btnOpenMyOutdoorDIYPanelObj = Tab("_btnOpenMyOutdoorDIYPanelObj", oc.BtnOpenMyOutdoorDIYPanelOnClicked);
            Share(oc._outdoorPanelObj, "_materialSeriesObj", true, oc);   // the outdoor series bar (MaterialControl and PingFaControl have their own)
            Share(oc.gameObject, "_saveOutdoorDiyPanelObj", false, oc);
            var panel = Share(rpc.gameObject, "_rpcPanelObj", false, rpc);
            UnityEngine.UI.Slider Slider(string name, float max, Action<UnityEngine.UI.Slider> handler)
            {
                var s = Placeholders.Child(panel, name).AddComponent<UnityEngine.UI.Slider>();
                s.maxValue = max;
                s.onValueChanged.AddListener(_ => handler(s));
                return s;
            }
            rpc._btnSliderRPCScaleObj = Slider("_btnSliderRPCScaleObj", 1, rpc.BtnSliderRPCScaleOnValueChanged);
            rpc._btnSliderRPCRotationObj = Slider("_btnSliderRPCRotationObj", 360, rpc.BtnSliderRPCRotationOnValueChanged);
        }

        /// <summary>The viewer's own controls as the scene wires them: the bars that the whole-screen toggle slides out (150 px),
        /// that toggle, the light and texture-scale sliders (light starts at 1), the strips' toggle groups, and the system
        /// swatch cell's long-press child with the one drag image that it lifts.</summary>
        static void ViewerParts(GameObject ui, MaterialControl mc, Camera cam)
        {
            foreach (var bar in mc._wholeScreenHideUI)
            {
                var tween = bar.AddComponent<TweenPosition>();
                tween.to = new Vector3(0, bar.name == "TopBar" ? 150 : -150, 0);
                tween.enabled = false;
            }
            var whole = Placeholders.Child(ui, "BtnWholeScreen").AddComponent<UnityEngine.UI.Toggle>();
            whole.onValueChanged.AddListener(_ => mc.BtnWholeScreenToggleOnClicked(whole.gameObject));
            foreach (var (name, handler) in new (string, Action<UnityEngine.UI.Slider>)[] { ("BtnSliderLight", mc.BtnSliderLightOnValueChanged), ("BtnSliderMaterialScale", mc.BtnSliderMaterialScaleOnValueChanged) })
            {
                var s = Placeholders.Child(ui, name).AddComponent<UnityEngine.UI.Slider>();
                s.value = name == "BtnSliderLight" ? 1 : 0;
                s.onValueChanged.AddListener(_ => handler(s));
            }
            // the strips' toggle groups are the scene's own: they start with the scene, before any cell exists, so none switches a cell on
            foreach (var f in new[] { "_meshesCategoryObj", "_meshesCategoryPingFaObj", "_meshesCategoryMyMaterialObj", "_materialCategoryObj", "_materialSeriesObj", "_myMaterialSeriesObj" })
                Placeholders.Child(Placeholders.Child(Share(ui, f, true, mc), "Viewport"), "Content").AddComponent<UnityEngine.UI.ToggleGroup>();
            var drag = Root("DragDropItem", typeof(DragDropItem));
            drag.GetComponent<DragDropItem>()._cameraObj = cam;
            drag.SetActive(false);
            var item = Placeholders.Child(Placeholders.Child(Share(ui, "_systemMaterialPanelGridObj", true, mc), "Viewport"), "item");
            var swatch = Placeholders.Child(item, "Swatch");
            swatch.isPlaceholder = false;   // its own parts only: an image and the trigger
            swatch.AddComponent<UnityEngine.UI.Image>();
            swatch.AddComponent<LongPressOrClickEventTrigger>()._dragDropItemObj = drag;
        }

        static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            foreach (var t in components) go.AddComponent(t);
            _roots.Add(go);
            return go;
        }

        /// <summary>One scene object (a placeholder child named after the field) that several components refer to.</summary>
        static GameObject Share(GameObject parent, string field, bool active, params Component[] on)
        {
            var go = Placeholders.Child(parent, field);
            if (!active) go.SetActive(false);
            Set(field, go, on);
            return go;
        }

        static void Set(string field, object value, params Component[] on)
        {
            foreach (var c in on)
                (c.GetType().GetField(field) ?? throw new MissingFieldException(c.GetType().Name, field)).SetValue(c, value);
        }
    }
}
