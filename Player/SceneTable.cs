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
            Placeholders.Values["UIHorizontal.itemHeight"] = 200;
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
            foreach (var k in new[] { "MaterialControl._sellectMeshRenderObj", "MaterialControl._groundPlaneStageObj", "RPCControl._pickedRPCObj", "RPCControl._moveRPCObj", "DragDropItem._sellectedMeshRenderObj" })
                Placeholders.Values[k] = null;

            // names the code compares (cells' button sprites; slot 2 of a highlighted surface reads "outline (Instance)")
            Placeholders.AssetNames["_btnFurnitureDownloadTex"] = "btn-furniture-download";
            Placeholders.AssetNames["_btnFurnitureUpdateTex"] = "btn-furniture-update";
            Placeholders.AssetNames["_btnFurnitureSellectBgTex"] = "btn-furniture-sellect-bg";
            Placeholders.AssetNames["MaterialControl._outlineMaterial"] = "outline";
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
                case "demo": case "aaaa": Root("aaaa", typeof(aaaa)); break;   // the bundle-scene scaffold; its Day button reloads "demo"
                case "UIListTest": Root("UIListTest", typeof(UIListTest)); break;   // child "Horizontal" made on demand
                case "UIController":
                    Placeholders.Child(Root("UIController", typeof(MList), typeof(UIController)), "Item");   // BaseList's template
                    break;
                case "MenuControl": Root("MenuControl", typeof(MenuControl)); break;   // the stand-alone house list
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
            Root("ModelHouseThumb", typeof(ModelHouseThumb)).SetActive(false);   // Init shows it
            Root("LoadLogo", typeof(LoadLogo));
            Root("UserLogo", typeof(UserLogo));
            Root("UnInternetTip", typeof(UnInternetTip));
            Root("UnInternetTipsAuto", typeof(UnInternetTipsAuto));
            Root("BtnSearchToggle", typeof(ToggleButton));
            // the page panels that every page handler switches are one set of objects
            var pages = new Component[] { menu.GetComponent<Menu>(), menu.GetComponent<SystemProjectPanel>(), menu.GetComponent<CompanyInfo>(), menu.GetComponent<ModelHouseProjectPanel>(), product, sample, order };
            foreach (var f in new[] { "_mainMenuObj", "_systemProjectPanelObj", "_modelHouseProjectPanelObj", "_companyInfoPanleObj", "_productPanleObj", "_samplePanleObj" })
                Share(menu, f, true, pages);
            // Menu_Class builds the class bar and Menu selects in it
            foreach (var f in new[] { "_menuMainClassGridObj", "_menuMainProjectGridObj" })
                Share(menu, f, true, menu.GetComponent<Menu>(), menu.GetComponent<Menu_Class>());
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
            Set("_pingFaPanelObj", Share(ui, "_pingFaMaterialPanelObj", false, mc), ui.GetComponent<PingFaControl>());
            Share(ui, "_outdoorPanelObj", false, mc, ui.GetComponent<OutdoorControl>());
            // bars hidden by the whole-screen toggle (each gets its TweenPosition on demand); nothing kept across loads
            mc._wholeScreenHideUI = new List<GameObject> { Placeholders.Child(ui, "TopBar"), Placeholders.Child(ui, "BottomBar") };
            mc._dontDestroyObj = new List<GameObject>();

            var poster = Root("PosterControl", typeof(PosterControl), typeof(ScreenshotCapture360), typeof(Panoramic360Control), typeof(cn.sharesdk.unity3d.ShareSDK), typeof(cn.sharesdk.unity3d.MobSDK));
            var tip = Root("PanoramicTip", typeof(PanoramicTip));   // found by PosterControl/VrGridControl._panoramicTipObj
            tip.SetActive(false);
            var capture = poster.GetComponent<ScreenshotCapture360>();
            capture._panoramicTipPanelObj = tip;
            capture._playerCamera = cam.GetComponent<Camera>();
            var code = Root("VrCode", typeof(VrCode));   // the code panel; VrCode loads its picture when shown
            code.SetActive(false);
            ui.GetComponent<VrGridControl>()._vrCodePanelObj = code;
            var shot = Root("ScreenShootControl", typeof(ScreenShootControl), typeof(Redspots.Plugins.PhotoBehavior));
            var mark = Root("Watermark", typeof(Watermark));
            Share(mark, "_watermarkObj", false, mark.GetComponent<Watermark>(), shot.GetComponent<ScreenShootControl>());
            var toast = Root("SaveScreenshotSuccessTips", typeof(SaveScreenshotSuccessTips));
            toast.SetActive(false);
            Set("_saveScreenshotSuccessTipsObj", toast, poster.GetComponent<PosterControl>(), shot.GetComponent<ScreenShootControl>());
            Root("ScreenShotRect", typeof(ScreenShotRect));
            Root("BtnSliderMaterialScaleInfo", typeof(BtnSliderMaterialScaleInfo));
            Root("NguiSafeAreaBg", typeof(NguiSafeAreaBg));
            Root("NguiSafeAreaPatch", typeof(NguiSafeAreaPatch));
            Root("SafeAreaPanel", typeof(SafeAreaPanel));
        }

        static void PersonHomeScene()
        {
            Root("PersonHome", typeof(PersonHome));
            Root("PersonHomeSetting", typeof(PersonHomeSetting));
            Root("PersonHomeCleanData", typeof(PersonHomeCleanData));
            var city = Root("SearchCity", typeof(SearchCity));
            foreach (var f in new[] { "_UIPrinceObj", "_UICityObj" }) Share(city, f, false, city.GetComponent<SearchCity>());   // drop-downs the buttons toggle
        }

        /// <summary>Pop-up panels that handlers open (besides the tips, by their field names).</summary>
        static bool Hidden(string field) => field.Contains("Tip") || field.Contains("unInternet") || Popups.Contains(field);
        static readonly HashSet<string> Popups = new HashSet<string> { "_oftimePanelObj", "_logoutPanelObj", "_deleteAccountPanelObj", "_quitAcountPanelObj", "_userAgreementObj", "_userPrivateObj", "_uiHelpObj", "_uiAboutObj", "_uiContactObj",
            "_downloading", "_stateObj" };   // progress and state marks of the list cells, shown by the code while it works

        /// <summary>After the references are filled, before Awake: the tips and pop-ups that the load made
        /// (GameObject fields named *Tip*, *unInternet* or listed above) start hidden, as the code shows them.</summary>
        public static void AfterLoad(string scene) { }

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
