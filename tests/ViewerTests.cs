// V1-V4, V8-V10: the house viewer (Main scene): surfaces, system materials, undo, drag a swatch, texture and light, camera, screen.
using System.IO;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the running app through Run commands (tap, show, call, wait, swipe and others)
/// and then checks Unity objects directly. Run, Host, Persistent, Serve and Dir are not declared in
/// this class.
/// </summary>
public class ViewerTests : JobTest
{
    /// <summary>
    /// Path to the swatch grid's content. The swatches are its children, named by index, so Grid/0
    /// is the first swatch and Grid/1 the second.
    /// </summary>
    const string Grid = "_systemMaterialPanelGridObj/Viewport/Content";

    /// <summary>Signed in, the first house tile of the Menu clicked twice: the first click downloads, the second opens Main.</summary>
    /// <summary>The system materials panel open (on a wall), then the given swatches' bundles downloaded.</summary>
    void OpenMaterials(params int[] download)
    {
        // OpenMain has to come first, because the material panel button lives in the Main scene.
        OpenMain();
        Run("call MaterialControl.BtnChangeMaterialOnClicked", "wait");
        // Each listed index calls the swatch handler once. On a swatch with no bundle that call
        // downloads it, so OpenMaterials(1) leaves the second swatch (302) cached but not applied.
        foreach (var i in download) Run($"call {Grid}/{i}:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait");
    }

    /// <summary>
    /// Takes the named surface under the house root "101" and returns its renderer's material
    /// slots. The names carry " (Instance)" because Renderer.materials hands back per-renderer
    /// instances.
    /// </summary>
    static Material[] Slots(string surface) => GameObject.Find("101").transform.Find(surface).GetComponent<MeshRenderer>().materials;
    static FurnitureResourceInfoMeshRender Info(string surface) => GameObject.Find("101").transform.Find(surface).GetComponent<FurnitureResourceInfoMeshRender>();
    /// <summary>
    /// Gives the surfaces whose third slot is the outline material, joined by commas. It gives ""
    /// when no surface is selected, and "Wall_A" after a single tap on the wall category.
    /// </summary>
    static string Outlined() => string.Join(",", new[] { "Wall_A", "Wall_B", "Floor" }.Where(s => Slots(s)[2].name == "outline (Instance)"));

    [Fact]   // V1
    public void OpensTheHouseWithItsSurfaceStrips()
    {
        OpenMain();
        // The house model is the object named "101", which the helpers above also search for.
        Assert.Equal("101", GameMain.GetInstance().Model.name);
        Assert.NotNull(GameObject.Find("40"));   // the outdoor model, its sky on the camera
        Assert.Equal("skybox_garden", Camera.main.GetComponent<Skybox>().material.name);
        foreach (var strip in new[] { "_meshesCategoryObj", "_meshesCategoryPingFaObj", "_meshesCategoryMyMaterialObj" })
        {
            // Every strip has to list the same two categories, at index 0 and 1, both starting
            // unselected.
            var screen = Run("show " + strip);
            Assert.Contains("0 [off] [text \"墙面\"]", screen);
            Assert.Contains("1 [off] [text \"地面\"]", screen);
        }
        var wall = GameObject.Find("101").transform.Find("Wall_B").gameObject;
        // The wall must be on the MeshRender layer and carry a MeshCollider. The pointing tests
        // below aim at these surfaces.
        Assert.Equal(LayerMask.NameToLayer("MeshRender"), wall.layer);
        Assert.NotNull(wall.GetComponent<MeshCollider>());
        // Opening the house must log no errors at all.
        Assert.Empty(Host.Errors);
    }

    [Fact]   // V1: the outdoor bundle gone from the cache: the house opens without it
    public void OpensTheHouseWithoutItsOutdoorBundle()
    {
        OpenMain();
        // The test quits to the Menu before deleting the cached outdoor bundle, so that the next
        // load of Main has to look for the file again.
        Run("call MaterialControl.BtnQuitComfirmOnClicked", "wait");
        File.Delete(Persistent("Model/40.uphom"));
        Run("load Main", "wait");
        Assert.NotNull(GameObject.Find("101"));
        // A hidden loading overlay shows the load completed without the missing bundle.
        Assert.False(Host.Component<MaterialControl>()._loadingObj.activeSelf);
    }

    [Fact]   // V2
    public void SelectsASurfaceCyclesWithinItsCategoryAndHidesOnATap()
    {
        OpenMain();
        const string walls = "_meshesCategoryObj/Viewport/Content/0";
        // Nothing is outlined right after opening.
        Assert.Equal("", Outlined());
        // Tapping the wall category twice goes from Wall_A to Wall_B, and only one surface is
        // outlined at a time.
        Run("tap " + walls);
        Assert.Equal("Wall_A", Outlined());
        Run("tap " + walls);
        Assert.Equal("Wall_B", Outlined());                  // the same category again: its next surface, the old one back to normal
        Run("tap _meshesCategoryObj/Viewport/Content/1");
        // A selected surface keeps its two own slots and gains the outline as a third slot, which
        // is the index Outlined checks.
        Assert.Contains("Floor [materials Floor_base (Instance), Floor_pingfa (Instance), outline (Instance)]", Run("show 101"));
        Assert.Equal("Floor", Outlined());
        Assert.Equal("Floor", GameMain.GetInstance().SellectedChangeMesh.name);
        Run("call MaterialControl.BtnChangeMaterialOnClicked", "wait");
        Assert.Contains("_systemMaterialPanelObj", Run("show MaterialControl"));
        Run("swipe 0 0");                                      // a tap on the view
        // The zero-length swipe clears the selection and also closes the open material panel.
        Assert.Equal("", Outlined());
        Assert.DoesNotContain("_systemMaterialPanelObj", Run("show MaterialControl"));
    }

    [Fact]   // V3
    public void SystemMaterialsDownloadApplyFavouriteDetailAndUndo()
    {
        OpenMaterials();
        var wall = GameMain.GetInstance().SellectedChangeMesh.name;
        // The first slot's colour is saved so it can be compared after undo.
        var before = Slots(wall)[0].color;
        var categories = Run("show _materialCategoryObj");
        Assert.Contains("0 [off] [text \"墙纸\"]", categories);
        Assert.Contains("1 [off] [text \"涂料\"]", categories);
        Assert.Contains("[text \"田园系列\"]", Run("show _materialSeriesObj"));
        var grid = Run("show " + Grid);
        Assert.Contains("_btnToggleObj [image btn-furniture-download]", grid);
        // 10 is the 6 wallpaper titles (see the check after the 全部 tap) plus the 4 paint titles.
        Assert.Equal(10, Titles().Length);                       // both categories of the surface
        Run("tap _materialSeriesObj/Viewport/Content/2");        // 田园系列: 304, 305, 306
        Assert.Equal(new[] { "条纹墙纸", "木纹墙纸", "星空墙纸" }, Titles());
        // Switching category swaps the series list as well as the swatches, so the wallpaper-only
        // series is gone.
        Run("tap _materialCategoryObj/Viewport/Content/1", "wait");   // 涂料: its series and materials only
        Assert.DoesNotContain("田园系列", Run("show _materialSeriesObj"));
        Assert.Equal(new[] { "乳白涂料", "雾蓝涂料", "暖黄涂料", "艺术肌理" }, Titles());
        Run("tap _materialCategoryObj/Viewport/Content/0", "wait", "tap _materialSeriesObj/Viewport/Content/0");   // 墙纸, 全部
        Assert.Equal(6, Titles().Length);

        // Downloading and applying use the same handler. The first call stores
        // ProductMaterial/301.uphom and turns the icon to the selected state, and the second call
        // applies it.
        Run($"call {Grid}/0:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait");   // download
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "ProductMaterial", "301.uphom")));
        Assert.Contains("_btnToggleObj [image btn-furniture-sellect-bg]", Run($"show {Grid}/0"));
        Run($"call {Grid}/0:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait");   // apply
        Assert.Equal(new Color(0.95f, 0.93f, 0.88f, 1), Slots(wall)[0].color);
        // Applying also records the swatch's index, title and tiling on the surface's
        // FurnitureResourceInfoMeshRender.
        Assert.Equal("301", Info(wall).SellectedMaterialIndex);
        Assert.Equal("米白墙纸", Info(wall).SellectedMaterialTitle);
        Assert.Equal(new Vector2(2, 2), Info(wall)._mainTextureTiling);

        Run($"tap {Grid}/1/_btnFavorObj", "wait");             // favourite 302, unfavourite 301
        Run($"tap {Grid}/0/_btnFavorObj", "wait");
        // Favourites go to the test server's data.json under Dir, so toggling is checked in that
        // file.
        var favs = File.ReadAllText(Path.Combine(Dir, "server", "data.json"));
        Assert.Contains("\"infoid\": \"302\"", favs);
        Assert.DoesNotContain("\"infoid\": \"301\"", favs);
        Run($"call {Grid}/0:FurnitureSpecilications.BtnFurnitureDetailOnClicked", "wait");
        // The detail panel builds one ProductDetailImg for each image, which is two for this
        // material.
        Assert.Equal(2, Host.Component<MaterialControl>()._UIProductDetailObj.GetComponentsInChildren<ProductDetailImg>().Length);

        Run("call MaterialControl.BtnCancelStep", "wait");      // undo: the wall as it was
        // Undo puts back the colour and clears the recorded index.
        Assert.Equal(before, Slots(wall)[0].color);
        Assert.Equal("", Info(wall).SellectedMaterialIndex);
        // A second undo, with the stack already empty, must leave the wall as it is and must not
        // fail.
        Run("call MaterialControl.BtnCancelStep", "wait");      // nothing left to undo
        Assert.Equal(before, Slots(wall)[0].color);
    }
    /// <summary>
    /// Reads the title text of every swatch under Grid, in hierarchy order.
    /// </summary>
    string[] Titles() => Host.Find(Grid).GetComponentsInChildren<FurnitureSpecilications>().Select(f => f._titleObj.text).ToArray();

    [Fact]   // V3: the states a swatch shows, and what the code refuses
    public void MarksAnOutdatedBundleAndRefusesToDownloadOffline()
    {
        OpenMaterials(1);
        var bundle = Path.Combine(Application.persistentDataPath, "ProductMaterial", "302.uphom");
        // The trailing space makes the cached bundle differ from the server's copy.
        File.AppendAllText(bundle, " ");                         // the server's bundle changed since
        // Reloading the list compares cached and server bundles and marks 302 for update.
        Run("call MaterialControl.BtnReinitMaterialListOnlicked", "wait");
        Assert.Contains("_btnToggleObj [image btn-furniture-update]", Run($"show {Grid}/1"));
        // While offline, pressing the swatch shows the no-connection mark and leaves the stale
        // file as it is.
        Run("offline on", $"call {Grid}/1:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait");
        Assert.Contains("_unInternetObj", Run($"show {Grid}/1"));
        Assert.EndsWith(" ", File.ReadAllText(bundle));          // not deleted, not downloaded
        // Back online, the same press downloads again, which replaces the file and removes the
        // space.
        Run("offline off", $"call {Grid}/1:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait");
        Assert.False(File.ReadAllText(bundle).EndsWith(" "));
    }

    [Fact]   // V3: a package the server does not hold is offered again; a package changed and changed back applies
    public void AFailedDownloadIsOfferedAgainAndAPackageChangedBackApplies()
    {
        const string tile = Grid + "/0:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked";
        // The failed download leaves no file behind, and the swatch still offers the download
        // icon.
        Serve("materials", "301", "gone.uphom");   // answered with 404
        OpenMaterials(0);
        Assert.False(File.Exists(Persistent("ProductMaterial/301.uphom")));
        Assert.Contains("_btnToggleObj [image btn-furniture-download]", Run($"show {Grid}/0"));
        var wall = GameMain.GetInstance().SellectedChangeMesh.name;
        // Each round serves a bundle, reloads the list, then downloads and applies. The red
        // channel is checked to 3 decimals, and the third round must give 0.95 again after mat_b.
        foreach (var (file, red) in new[] { ("mat_a.uphom", 0.95f), ("mat_b.uphom", 0.8f), ("mat_a.uphom", 0.95f) })   // on the server, changed, then back
        {
            Serve("materials", "301", file);
            Run("call MaterialControl.BtnReinitMaterialListOnlicked", "wait", $"call {tile}", "wait", $"call {tile}", "wait");   // downloaded, applied
            Assert.Equal(red, Slots(wall)[0].color.r, 3);
        }
    }

    [Fact]   // V4
    public void DropsALongPressedSwatchOnTheSurfaceUnderTheFinger()
    {
        OpenMaterials(1);                                        // 302: a bundle with an overlay slot
        // The undo stack size is recorded so the number of added steps can be counted.
        var undo = GameMain.stackMaterials.Count;
        // Pointing at Wall_B and holding the swatch for 1.5 s starts a drag that drops the swatch
        // on that wall.
        Run("point 101/Wall_B", $"hold {Grid}/1/Swatch 1.5", "wait");
        Assert.Equal(4, Slots("Wall_B").Length);
        Assert.Equal(new Color(0.8f, 0.2f, 0.2f, 1), Slots("Wall_B")[0].color);
        Assert.Equal("302", Info("Wall_B").SellectedMaterialIndex);
        Assert.Equal(undo + 1, GameMain.stackMaterials.Count);   // one apply, one undo step
        // After a successful drop the floating DragDropItem is hidden.
        Assert.False(Host.Find("DragDropItem").activeSelf);
        Run("point 101/Floor", $"hold {Grid}/1/Swatch 1.5", "wait");
        Assert.Equal(undo + 1, GameMain.stackMaterials.Count);   // the floor takes no wallpaper, and the wall is not done again
        Assert.Equal("", Info("Floor").SellectedMaterialIndex);
        Assert.True(Host.Find("DragDropItem").activeSelf);       // released over no part that takes it, the swatch stays
        Run("point 101/Wall_A", "drag DragDropItem 5 5", "wait");   // pressed again and dropped on the other wall
        Assert.Equal("302", Info("Wall_A").SellectedMaterialIndex);
        Assert.False(Host.Find("DragDropItem").activeSelf);
    }

    [Fact]   // V8
    public void StepsTilingAndOffsetAndSetsScaleAndLight()
    {
        OpenMain();
        Run("call MaterialControl.BtnChangeMainTextureTilingChange 1");   // no surface chosen yet: nothing changes
        Assert.All(new[] { "Wall_A", "Wall_B", "Floor" }, s => Assert.Equal(Vector2.one, Info(s)._mainTextureTiling));
        Run("tap _meshesCategoryObj/Viewport/Content/1");       // the floor
        const string wall = "Floor";
        // A 50-unit drag sets MaterialScale to 0.5, and the label shows its inverse, x2.0.
        Run("drag MaterialControl/BtnSliderMaterialScale 50 0");   // slider 0.5: textures at half scale
        Assert.Equal(0.5f, GameMain.GetInstance().MaterialScale, 3);
        Assert.Contains("[text \"x2.0\"]", Run("show BtnSliderMaterialScaleInfo"));
        // Tiling steps from 1 to 2, and the texture scale shown is tiling × MaterialScale: 2 × 0.5
        // = 1.
        Run("call MaterialControl.BtnChangeMainTextureTilingChange 1");
        Assert.Equal(new Vector2(2, 2), Info(wall)._mainTextureTiling);
        Assert.Equal(new Vector2(1, 1), Slots(wall)[0].GetTextureScale("_MainTex"));
        // 2 − 5 would give −3, so the step is refused and tiling stays at 2.
        Run("call MaterialControl.BtnChangeMainTextureTilingChange -5");   // would go below zero: refused
        Assert.Equal(new Vector2(2, 2), Info(wall)._mainTextureTiling);
        // One step left and one step up give offsets of +0.1 on x and −0.1 on y.
        Run("call MaterialControl.BtnChangeMainTextureOffsetLeft", "call MaterialControl.BtnChangeMainTextureOffsetUp");
        Assert.Equal(new Vector2(0.1f, -0.1f), Slots(wall)[0].GetTextureOffset("_MainTex"));
        // The leftward drag on the light slider sets the directional light to intensity 0.5.
        Run("drag MaterialControl/BtnSliderLight -50 0");
        Assert.Equal(0.5f, Host.Find("Directional Light").GetComponent<Light>().intensity, 3);
        Assert.Empty(Host.Errors);
    }

    [Fact]   // V9
    public void OrbitsZoomsPansAndSwitchesEditorViews()
    {
        OpenMain();
        var cam = Camera.main.transform;
        var control = cam.GetComponent<TouchControl>();
        var rotation = cam.rotation;
        Run("swipe 200 0", "wait 1");
        // A horizontal swipe turns the camera's yaw, compared to one decimal.
        Assert.NotEqual(rotation.eulerAngles.y, cam.rotation.eulerAngles.y, 1);
        var distance = control.distance;
        // Pinching moves the camera closer by reducing TouchControl.distance.
        Run("pinch 200", "wait 1");
        Assert.True(control.distance < distance);
        Run("swipe 0 200 2", "wait 1");
        Assert.NotEqual(Vector3.zero, control._moveVec);
        // This button resets the pan on x and z.
        Run("call TouchControl.BtnGuiWeiOnClicked");
        Assert.Equal(0, control._moveVec.x, 3);
        Assert.Equal(0, control._moveVec.z, 3);

        // The editor button cycles through three views: top, then front, then the full view.
        Run("call TouchControl.BtnFurnitureEditorOnClicked");   // top view
        Assert.True(Camera.main.orthographic);
        Assert.Equal(90, cam.eulerAngles.x, 1);
        // In the top view the main camera is added to EasyTouch.Cameras, and going back to the
        // full view removes it again.
        Assert.Contains(Camera.main, EasyTouch.Cameras);
        Run("call TouchControl.BtnFurnitureEditorOnClicked");   // front view
        // The front view sets the camera 3 units beyond the model on z.
        Assert.Equal(GameMain.GetInstance().Model.transform.position.z + 3, cam.position.z, 2);
        Run("call TouchControl.BtnFurnitureEditorOnClicked");   // back to the full view
        Assert.False(Camera.main.orthographic);
        Assert.DoesNotContain(Camera.main, EasyTouch.Cameras);
    }

    [Fact]   // V10
    public void HidesTheBarsTurnsTheScreenAndQuitsToTheMenu()
    {
        OpenMain();
        var top = Host.Find("MaterialControl/TopBar").transform;
        // Each press slides the top bar; the wait of 1.5 s lets it reach y 150, and the next press
        // brings it back to 0.
        Run("tap MaterialControl/BtnWholeScreen", "wait 1.5");
        Assert.Equal(150, top.localPosition.y, 1);
        Run("tap MaterialControl/BtnWholeScreen", "wait 1.5");
        Assert.Equal(0, top.localPosition.y, 1);
        var orientation = Screen.orientation;
        Run("call MaterialControl.BtnSwitchOrientationOnClicked");
        // The button flips the screen orientation away from its current value.
        Assert.NotEqual(orientation, Screen.orientation);
        Run("call MaterialControl.BtnCloseOnClicked");
        // Closing first shows a quit prompt, and only the confirm button leaves the scene.
        Assert.Contains("_quitTipsObj", Run("show MaterialControl"));
        Run("call MaterialControl.BtnQuitComfirmOnClicked", "wait");
        Assert.NotNull(GameObject.Find("Menu"));
        Assert.Null(GameObject.Find("MaterialControl"));
        Assert.Null(GameObject.Find("101"));
        // Quitting unloads the Main objects and sets the screen back to Portrait.
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
    }
}
