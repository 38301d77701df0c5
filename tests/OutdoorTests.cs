// V11-V13: the outdoor panel of the Main scene (outdoor models, skyboxes, placed objects, my outdoor scenes).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact drives the Main scene through Run command strings, then checks scene objects, GameMain
/// fields, files under the persistent data path and the server Store's tables. Most facts start
/// from OpenOutdoorPanel and end with NoErrors.
/// </summary>
public class OutdoorTests : JobTest
{
    /// <summary>
    /// These are the content paths of the four grids. A cell is addressed by appending its child
    /// index, as in Outdoor + "1". "call" commands join that path to a component name after a
    /// colon.
    /// </summary>
    const string Outdoor = "_outdoorPanelGridObj/Viewport/Content/", Rpc = "_rpcPanelGridObj/Viewport/Content/",
        Sky = "_skyboxPanelGridObj/Viewport/Content/", Diy = "_myOutdoorDIYPanelGridObj/Viewport/Content/";

    /// <summary>Signed in, the first house of the Menu opened (downloaded, then loaded) and the outdoor panel open.</summary>
    void OpenOutdoorPanel()
    {
        OpenMain();
        // OpenMain must come first so the house and its around model exist before the outdoor
        // category is selected. The "wait" lets the list requests finish before any assertion
        // reads the grid.
        Run("call MaterialControl.BtnSellectOutdoorCategoryOnClicked", "wait");
    }
    /// <summary>Downloads a catalogue cell's bundle (first tap), then applies or places it (second tap).</summary>
    void DownloadAndUse(string cell, string grid)
    {
        // grid[..^4] drops the four-letter "Grid" suffix, so "SkyboxGrid" calls
        // BtnChangeSkyboxOnClicked. The call is issued twice because a cell that is not yet on the
        // device only downloads on its first tap. A single call is used where a test wants only
        // the download or only a refusal.
        Run($"call {cell}:{grid}.BtnChange{grid[..^4]}OnClicked", "wait");
        Run($"call {cell}:{grid}.BtnChange{grid[..^4]}OnClicked", "wait");
    }
    /// <summary>
    /// Host.Find throws ArgumentException when no object matches, so the tests use Assert.Throws on
    /// it to prove an object was destroyed.
    /// </summary>
    GameObject Obj(string path) => Host.Find(path);
    /// <summary>No exception from the outdoor code (other panels' faults belong to their own tests).</summary>
    void NoErrors() => Assert.DoesNotContain(Host.Errors, e => new[] { "Outdoor", "RPC", "Skybox" }.Any(e.StackTrace.Contains));
    /// <summary>
    /// The tests tell skyboxes apart by the red channel of this tint. For example, 0.95 follows the
    /// dusk sky (61) and 0.5 follows the clear sky (60).
    /// </summary>
    static Color SkyColor => Camera.main.GetComponent<Skybox>().material.color;
    /// <summary>Changes the server's rows of the given item ids.</summary>
    void SetRows(string table, string key, Action<JsonObject> change, params string[] ids)
    {
        // The store is locked while rows change because the server reads it from its own threads.
        // The download test below relies on that same lock to hold a response back.
        var st = Server.Services.GetRequiredService<Store>();
        // A row is changed when its key column, read through Store.S, equals any of the given ids.
        // Rows that match no id are left as they are.
        lock (st) foreach (var r in st.Rows(table).Where(r => ids.Contains(Store.S(r, key)))) change(r);
    }
    /// <summary>Puts a stand-in bundle on the server under another name (one that answered 404 so far).</summary>
    void ServerFile(string name, string bundle) =>
        File.WriteAllBytes(Path.Combine(Server.Services.GetRequiredService<Store>().FilesDir, name), Store.Resource("bundles/" + bundle + ".json"));

    [Fact]
    public void OutdoorModelsAndSkyboxesAreListedDownloadedAppliedAndFavoured()   // V11
    {
        OpenOutdoorPanel();
        var cells = Run("show _outdoorPanelGridObj");
        Assert.Contains("花园庭院", cells);
        Assert.Contains("湖畔草坪", cells);
        // Before the first tap, cell 1 (item 41) shows the download icon. After DownloadAndUse it
        // shows the selected background.
        Assert.Contains("_btnToggleObj [image btn-furniture-download]", Run("show " + Outdoor + "1"));

        DownloadAndUse(Outdoor + "1", "OutdoorGrid");
        // The downloaded bundle is cached as Model/<itemid>.uphom, here 41.
        Assert.True(File.Exists(Persistent("Model/41.uphom")));
        Assert.Contains("_btnToggleObj [image btn-furniture-sellect-bg]", Run("show " + Outdoor + "1"));
        Assert.Equal("41", MaterialControl._aroundModelObj.name);
        Assert.Throws<ArgumentException>(() => Obj("40"));   // the old around model is gone
        // The logo texture on the new around model must be the very instance that HouseLogo holds.
        // Assert.Same checks that the house logo is shared rather than loaded again.
        var logo = MaterialControl._aroundModelObj.GetComponent<OutdoorModel>()._logoObj.GetComponent<MeshRenderer>().material.mainTexture;
        Assert.NotNull(logo);
        Assert.Same(Host.Component<HouseLogo>()._houseLogo, logo);
        // Applying the lake model also switches the camera's skybox material to the lake one.
        Assert.Equal("skybox_lake", Camera.main.GetComponent<Skybox>().material.name);

        Run("tap " + Outdoor + "0/_btnFavorObj", "wait");
        // Tapping the favour button of cell 0 (item 40) adds a favorites row for user 1.
        Assert.Contains(Table("favorites"), f => (string)f["userid"] == "1" && (string)f["infoid"] == "40");

        // the series bar (catid 36 as the scene passes it): "全部" first, then the filter by the rows' seriesid
        Run("call OutdoorControl.GetSeries 36", "wait", "tap _outdoorPanelObj/_materialSeriesObj/Viewport/Content/1", "wait");
        // Series button 1 keeps only the rows of that series, so 现代庭院 stays and 花园庭院 leaves.
        // Button 0, "全部", brings the whole list back.
        cells = Run("show _outdoorPanelGridObj");
        Assert.Contains("现代庭院", cells);
        Assert.DoesNotContain("花园庭院", cells);
        Run("tap _outdoorPanelObj/_materialSeriesObj/Viewport/Content/0", "wait");
        Assert.Contains("花园庭院", Run("show _outdoorPanelGridObj"));

        Run("tap _outdoorPanelObj/BtnSkybox", "wait");
        Assert.Contains("黄昏", Run("show _skyboxPanelGridObj"));
        DownloadAndUse(Sky + "1", "SkyboxGrid");
        // Cell 1 of the sky grid is item 61. Once it is applied, its id is kept on GameMain and
        // the camera tint turns to 0.95 red.
        Assert.Equal("61", GameMain.GetInstance().OutdoorSkyboxId);
        Assert.Equal(0.95f, SkyColor.r, 3);

        NoErrors();
    }

    [Fact]
    public void ObjectsArePlacedPickedDraggedScaledRotatedCopiedAndDeleted()   // V12
    {
        OpenOutdoorPanel();
        Run("tap _outdoorPanelObj/BtnRPC", "wait");
        Assert.Contains("庭院路灯", Run("show _rpcPanelGridObj"));
        // Cells 0 and 1 are items 50 and 51. RPCList holds the placed objects in the order they
        // were placed.
        DownloadAndUse(Rpc + "0", "RPCGrid");
        DownloadAndUse(Rpc + "1", "RPCGrid");
        var list = GameMain.GetInstance().RPCList;
        Assert.Equal(new[] { "50", "51" }, list.Select(o => o.name));
        var tree = list[0].transform;
        var cam = Camera.main.transform;
        Assert.Equal(0, tree.position.y, 3);
        Assert.True(Vector3.Dot(tree.position - cam.position, cam.forward) > 0);   // in front of the camera
        // The outline cube child sized (1.2, 3, 1.2) marks the placed object's bounds for picking
        // and highlighting.
        Assert.Equal(new Vector3(1.2f, 3, 1.2f), tree.Find("OutlineCube(Clone)").localScale);
        var rpc = Host.Component<RPCControl>();
        Assert.Same(list[1], rpc._pickedRPCObj);   // the object placed last is picked, its panel open
        Assert.Contains("_rpcPanelObj", Run("show Main Camera"));

        Run("point 50", "swipe 0 0");   // a tap on the tree picks it
        Assert.Same(list[0], rpc._pickedRPCObj);
        // A picked object shows a red outline.
        Assert.Equal(Color.red, tree.GetComponentInChildren<Outline>().OutlineColor);
        var at = tree.position; var view = cam.position;
        Run("swipe 150 0");            // dragged on the ground; the camera stays
        Assert.NotEqual(at, tree.position);
        Assert.Equal(0, tree.position.y, 3);
        Assert.Equal(view, cam.position);

        // Dragging the rotation slider 25 to the right gives a yaw of 90°. Dragging the scale
        // slider 50 to the left halves the scale from 1 to 0.5.
        Run("drag _btnSliderRPCRotationObj 25 0", "drag _btnSliderRPCScaleObj -50 0");
        Assert.Equal(90, tree.localEulerAngles.y, 1);
        Assert.Equal(0.5f, tree.localScale.x, 3);
        Run("call RPCControl.BtnCopyRPCOnClicked");
        Assert.Equal(3, list.Count);
        // The copy is added to RPCList as a third entry, placed 1.2 units from the picked tree.
        Assert.Equal(1.2f, Vector3.Distance(tree.position, list[2].transform.position), 3);
        Run("call RPCControl.BtnDeleteRPCOnClicked");
        // Deleting removes the picked object from the list and from the scene, and closes its
        // panel.
        Assert.Equal(2, list.Count);
        Assert.DoesNotContain("_rpcPanelObj", Run("show Main Camera"));
        Assert.Throws<ArgumentException>(() => Obj("50"));

        Run("point", "swipe 150 0");   // nothing picked: the camera turns
        // One frame is run so that the camera's turn shows in its position before the comparison.
        Host.Frames(1);
        Assert.NotEqual(view, cam.position);
        NoErrors();
    }

    [Fact]
    public void MyOutdoorScenesAreSavedUpdatedListedAppliedAndDeleted()   // V13
    {
        OpenOutdoorPanel();
        Run("tap _outdoorPanelObj/BtnRPC", "wait");
        DownloadAndUse(Rpc + "0", "RPCGrid");

        Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked");
        var screen = Run("show MaterialControl");
        Assert.Contains("_saveOutdoorDiyPanelObj", screen);
        Assert.Contains("_btnSaveOrUpdateObj [text \"保　　存\"]", screen);
        Run("type _inputMyOutdoorDiyNameObj 我的庭院", "call OutdoorControl.BtnSaveOutdoorDiyComfirmOnClicked", "wait");
        var row = Table("outdoordiy").Last();
        var id = (string)row["itemid"];
        Assert.Equal("我的庭院", (string)row["title"]);
        Assert.Equal(id, GameMain.GetInstance().OutdoorDiyId);
        // Newlines and spaces are stripped so the match does not depend on how the XML is
        // indented. The scene file and its picture are named by the new row's itemid, under the
        // folder of user 1.
        Assert.Contains("<RPC><id>50</id>", File.ReadAllText(Persistent($"MyOutdoorDiy/1/{id}.xml")).Replace("\n", "").Replace(" ", ""));
        Assert.True(File.Exists(Persistent($"MyOutdoorDiy/1/{id}.png")));

        Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked");
        Assert.Contains("_btnSaveOrUpdateObj [text \"修　　改\"]", Run("show MaterialControl"));
        // The plain confirm renames the current row from 我的庭院 to 前院. The save-another confirm on
        // the next line adds a new row, 后院.
        Run("type _inputMyOutdoorDiyNameObj 前院", "call OutdoorControl.BtnSaveOutdoorDiyComfirmOnClicked", "wait");
        Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked", "type _inputMyOutdoorDiyNameObj 后院", "call OutdoorControl.BtnSaveAnotherOutdoorDiyComfirmOnClicked", "wait");
        // 庭院布置 is the row the server started with, so three rows result rather than four.
        Assert.Equal(new[] { "庭院布置", "前院", "后院" }, Table("outdoordiy").Select(r => (string)r["title"]));

        Run("call MaterialControl.BtnSellectOutdoorCategoryOnClicked", "tap _outdoorPanelObj/_btnOpenMyOutdoorDIYPanelObj", "wait");
        var cells = Run("show _myOutdoorDIYPanelGridObj");
        // Because the list is newest first, cell 0 is 后院 and cell 2 is 庭院布置.
        Assert.True(cells.IndexOf("后院") < cells.IndexOf("前院") && cells.IndexOf("前院") < cells.IndexOf("庭院布置"));   // newest first

        Run($"call {Diy}2:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");   // 庭院布置: garden, bench, lamp, clear sky
        // RPCList can keep entries whose objects were destroyed. Unity's bool conversion is false
        // for those, so Where(o => o) keeps only live objects.
        var live = GameMain.GetInstance().RPCList.Where(o => o).ToList();
        Assert.Equal(new[] { "51", "52" }, live.Select(o => o.name));
        // The bench is placed at the saved position and yaw. The saved around model (40) and clear
        // sky (60) are applied too, and the earlier tree (50) is gone.
        Assert.Equal(new Vector3(-2, 0, 4), live[0].transform.position);
        Assert.Equal(90, live[0].transform.eulerAngles.y, 1);
        Assert.Equal("40", MaterialControl._aroundModelObj.name);
        Assert.Equal("60", GameMain.GetInstance().OutdoorSkyboxId);
        Assert.Equal(0.5f, SkyColor.r, 3);
        Assert.Throws<ArgumentException>(() => Obj("50"));

        Run($"call {Diy}0:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");   // 后院, saved without a sky: saved as, it has none
        Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked", "type _inputMyOutdoorDiyNameObj 无天空", "call OutdoorControl.BtnSaveAnotherOutdoorDiyComfirmOnClicked", "wait");
        // Saving from a scene that had no sky writes no skybox id.
        Assert.DoesNotContain("<Skybox><id>", File.ReadAllText(Persistent($"MyOutdoorDiy/1/{Table("outdoordiy").Last()["itemid"]}.xml")).Replace("\n", "").Replace(" ", ""));

        Run($"tap {Diy}0/_btnDeleteObj");
        Assert.Contains("_deleteMyOutdoorDIYTipsObj", Run("show MaterialControl"));
        Run("tap _btnDeleteMyOutdoorDIYComfirmObj", "wait");
        // The deleted cell was 无天空, the newest row, so the table is back to its three titles.
        Assert.Equal(new[] { "庭院布置", "前院", "后院" }, Table("outdoordiy").Select(r => (string)r["title"]));
        Assert.DoesNotContain("无天空", Run("show _myOutdoorDIYPanelGridObj"));
        NoErrors();
    }

    [Fact]
    public void OfflineTheListsComeFromTheCacheAndDownloadsAreRefused()   // V11, V12 offline
    {
        OpenOutdoorPanel();
        // Visiting the series, object and sky lists online caches them for the offline reload.
        Run("call OutdoorControl.GetSeries 36", "wait", "tap _outdoorPanelObj/BtnRPC", "wait", "tap _outdoorPanelObj/BtnSkybox", "wait");
        Run("offline on");
        // Reloading Main gives fresh controllers, so every list shown after this point must come
        // from the cache.
        Host.Load("Main");
        Run("call MaterialControl.BtnSellectOutdoorCategoryOnClicked", "wait", "call OutdoorControl.InitSeries 36", "wait");
        Assert.Contains("湖畔草坪", Run("show _outdoorPanelGridObj"));
        Run($"call {Outdoor}1:OutdoorGrid.BtnChangeOutdoorOnClicked");
        // A download refused offline marks the cell with _unInternetObj and writes no model file.
        Assert.Contains("_unInternetObj", Run("show " + Outdoor + "1"));
        Assert.False(File.Exists(Persistent("Model/41.uphom")));

        Run("tap _outdoorPanelObj/BtnRPC", "wait");
        Assert.Contains("庭院路灯", Run("show _rpcPanelGridObj"));
        Run($"call {Rpc}0:RPCGrid.BtnChangeRPCOnClicked");
        Assert.Contains("_unInternetObj", Run("show " + Rpc + "0"));
        // Since nothing was downloaded, nothing is placed.
        Assert.Empty(GameMain.GetInstance().RPCList);
        Run("tap _outdoorPanelObj/BtnSkybox", "wait");
        Assert.Contains("晴空", Run("show _skyboxPanelGridObj"));

        // "全部" again after the cached object and sky lists were shown: still the outdoor models
        Run("tap _outdoorPanelObj/BtnOutdoor", "tap _outdoorPanelObj/_materialSeriesObj/Viewport/Content/1", "tap _outdoorPanelObj/_materialSeriesObj/Viewport/Content/0");
        var cells = Run("show _outdoorPanelGridObj");
        Assert.Contains("花园庭院", cells);
        Assert.DoesNotContain("晴空", cells);
        NoErrors();
    }

    [Fact]
    public void OfflineSavingAndDeletingAreRefusedAndALayoutIsBuiltFromWhatIsCached()   // V13 offline
    {
        OpenOutdoorPanel();
        // The scene list is opened before going offline so that its cells exist.
        Run("tap _outdoorPanelObj/_btnOpenMyOutdoorDIYPanelObj", "wait", "offline on");
        Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked", "call OutdoorControl.BtnSaveAnotherOutdoorDiyComfirmOnClicked", "wait");
        var screen = Run("show MaterialControl");
        Assert.Contains("_unInternetTipObj", screen);
        // Offline, neither confirm starts a save; only the offline tip is shown.
        Assert.DoesNotContain("_savingTipObj", screen);   // nothing is being saved

        Run($"tap {Diy}0/_btnDeleteObj", "tap _btnDeleteMyOutdoorDIYComfirmObj", "wait 0.5");
        // The delete is refused and the server keeps its single row.
        Assert.Contains("_unInternetObj", Run("show " + Diy + "0"));
        Assert.Single(Table("outdoordiy"));

        Run($"call {Diy}0:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");   // garden (on the device), bench and lamp (not)
        Assert.Equal("40", MaterialControl._aroundModelObj.name);
        // The bench and lamp bundles are not on the device, so no live object is placed.
        Assert.DoesNotContain(GameMain.GetInstance().RPCList, o => o);
        NoErrors();
    }

    [Fact]
    public void DownloadsThatFailOrAreNoBundleAreNotTakenAsModelsAndCanBeTriedAgain()   // V11, V12
    {
        // Items 41, 50 and 61 are pointed at files/later<id>.uphom, which answer 404 until
        // ServerFile writes them.
        SetRows("houses", "itemid", r => r["new_androidmodel"] = "{ROOT}/files/later" + Store.S(r, "itemid") + ".uphom", "41", "50", "61");
        // Items 42, 52 and 60 are pointed at PNG files, which download but are no bundles.
        SetRows("houses", "itemid", r => r["new_androidmodel"] = "{ROOT}/files/o" + Store.S(r, "itemid") + ".png", "42", "52", "60");   // pictures, not bundles
        OpenOutdoorPanel();
        // Each tuple gives the cell path, its grid, the item id, the bundle resource served later,
        // and the tab that shows the grid.
        var cells = new[] { (Outdoor + "1", "OutdoorGrid", "41", "outdoor_lake", "BtnOutdoor"), (Rpc + "0", "RPCGrid", "50", "rpc_tree", "BtnRPC"), (Sky + "1", "SkyboxGrid", "61", "sky_dusk", "BtnSkybox") };
        foreach (var (cell, grid, id, bundle, tab) in cells)
        {
            Run($"tap _outdoorPanelObj/{tab}", "wait");
            Run($"call {cell}:{grid}.BtnChange{grid[..^4]}OnClicked", "wait");   // the server answers 404
            Assert.False(File.Exists(Persistent($"Model/{id}.uphom")));
            // After a 404 no file is kept and the cell still shows the download icon, so it can be
            // tried again.
            Assert.Contains("_btnToggleObj [image btn-furniture-download]", Run("show " + cell));
            ServerFile($"later{id}.uphom", bundle);
            DownloadAndUse(cell, grid);   // downloaded this time, then used
            Assert.True(File.Exists(Persistent($"Model/{id}.uphom")));
        }
        // Each retried model ends up applied or placed exactly once.
        Assert.Equal("41", MaterialControl._aroundModelObj.name);
        Assert.Equal(new[] { "50" }, GameMain.GetInstance().RPCList.Select(o => o.name));
        Assert.Equal("61", GameMain.GetInstance().OutdoorSkyboxId);

        // Sky cell 0 is item 60. The third tap on the next line checks that a picture already on
        // the device still applies nothing.
        DownloadAndUse(Sky + "0", "SkyboxGrid");   // the pictures are downloaded, but apply or place nothing, now or later
        Run($"call {Sky}0:SkyboxGrid.BtnChangeSkyboxOnClicked", "wait");
        Assert.Equal("61", GameMain.GetInstance().OutdoorSkyboxId);
        Run("tap _outdoorPanelObj/BtnRPC", "wait");
        // RPC cell 2 is item 52 and outdoor cell 2 is item 42, both pictures.
        DownloadAndUse(Rpc + "2", "RPCGrid");
        Assert.Equal(new[] { "50" }, GameMain.GetInstance().RPCList.Select(o => o.name));
        Run("tap _outdoorPanelObj/BtnOutdoor", "wait");
        DownloadAndUse(Outdoor + "2", "OutdoorGrid");
        Assert.Equal("41", MaterialControl._aroundModelObj.name);
        NoErrors();
    }

    [Fact]
    public void DownloadsGoOnWhileAnotherListOfThePanelIsOpen()   // V11, V12
    {
        OpenOutdoorPanel();
        var store = Server.Services.GetRequiredService<Store>();
        // Each tuple gives a cell, its grid, its own tab and another tab shown while the download
        // is held back.
        foreach (var (cell, grid, tab, other) in new[] { (Outdoor + "1", "OutdoorGrid", "BtnOutdoor", "BtnRPC"), (Rpc + "0", "RPCGrid", "BtnRPC", "BtnSkybox"), (Sky + "1", "SkyboxGrid", "BtnSkybox", "BtnOutdoor") })
        {
            Run($"tap _outdoorPanelObj/{tab}", "wait");
            lock (store) Run($"call {cell}:{grid}.BtnChange{grid[..^4]}OnClicked", $"tap _outdoorPanelObj/{other}");   // the server holds the file until the list is hidden
            // After the lock is released, the download finishes. Back on the tab, one more tap
            // applies or places the item.
            Run("wait", $"tap _outdoorPanelObj/{tab}", "wait", $"call {cell}:{grid}.BtnChange{grid[..^4]}OnClicked", "wait");
        }
        Assert.Equal("41", MaterialControl._aroundModelObj.name);
        Assert.Equal(new[] { "50" }, GameMain.GetInstance().RPCList.Select(o => o.name));
        Assert.Equal("61", GameMain.GetInstance().OutdoorSkyboxId);
        NoErrors();
    }

    [Fact]
    public void ModelsDownloadedAgainWithTheSameContentAreApplied()   // V11, V12: the server's MD5 differs from the file's, so each shows "update"
    {
        OpenMain();   // the server's MD5s change only once the viewer is open: the Menu's tile would download the garden again at each tap
        // With each MD5 set to "0", items 40, 50 and 60 always differ from their files on the
        // device.
        SetRows("houses", "itemid", r => r["new_androidmodel_md5"] = "0", "40", "50", "60");
        Run("call MaterialControl.BtnSellectOutdoorCategoryOnClicked", "wait");
        DownloadAndUse(Outdoor + "1", "OutdoorGrid");
        // Once another model (41) is applied, cell 0 (item 40) shows the update icon.
        Assert.Contains("_btnToggleObj [image btn-furniture-update]", Run("show " + Outdoor + "0"));
        DownloadAndUse(Outdoor + "0", "OutdoorGrid");   // the garden that the viewer loaded at start
        // The garden is applied again after its identical content is downloaded once more.
        Assert.Equal("40", MaterialControl._aroundModelObj.name);
        Run("tap _outdoorPanelObj/BtnRPC", "wait");
        DownloadAndUse(Rpc + "0", "RPCGrid");
        Run("tap _outdoorPanelObj/BtnSkybox", "wait");
        DownloadAndUse(Sky + "1", "SkyboxGrid");
        // The sky cells are tapped 1 then 0 so that item 60 is applied last.
        DownloadAndUse(Sky + "0", "SkyboxGrid");

        Host.Load("Main");   // the tree and the clear sky are loaded; both now show "update"
        Run("call MaterialControl.BtnSellectOutdoorCategoryOnClicked", "wait", "tap _outdoorPanelObj/BtnRPC", "wait");
        Assert.Contains("_btnToggleObj [image btn-furniture-update]", Run("show " + Rpc + "0"));
        DownloadAndUse(Rpc + "0", "RPCGrid");
        // After the reload, the re-downloaded tree is placed as one live object.
        Assert.Equal(new[] { "50" }, GameMain.GetInstance().RPCList.Where(o => o).Select(o => o.name));
        Run("tap _outdoorPanelObj/BtnSkybox", "wait");
        DownloadAndUse(Sky + "1", "SkyboxGrid");
        DownloadAndUse(Sky + "0", "SkyboxGrid");
        Assert.Equal("60", GameMain.GetInstance().OutdoorSkyboxId);
        // The clear sky (60) is applied again, and its tint of 0.5 red confirms it.
        Assert.Equal(0.5f, SkyColor.r, 3);
        NoErrors();
    }

    [Fact]
    public void AMyOutdoorSceneWhoseModelFailsToDownloadIsBuiltOnceItArrives()   // V13; a model that is no bundle is left out
    {
        // The lamp (52) points at a file that is missing until ServerFile writes it.
        SetRows("houses", "itemid", r => r["new_androidmodel"] = "{ROOT}/files/later52.uphom", "52");
        // The bench (51) and clear sky (60) point at pictures.
        SetRows("houses", "itemid", r => r["new_androidmodel"] = "{ROOT}/files/o" + Store.S(r, "itemid") + ".png", "51", "60");   // pictures, not bundles
        OpenOutdoorPanel();
        Run("tap _outdoorPanelObj/_btnOpenMyOutdoorDIYPanelObj", "wait");
        // Cell 0 is the server's only scene, 庭院布置.
        Run($"call {Diy}0:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");   // the lamp: 404
        Assert.False(File.Exists(Persistent("Model/52.uphom")));
        ServerFile("later52.uphom", "rpc_lamp");
        // Applying the scene again fetches the lamp, which has now arrived, and places it.
        Run($"call {Diy}0:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");
        Assert.Equal(new[] { "52" }, GameMain.GetInstance().RPCList.Where(o => o).Select(o => o.name));   // the bench's picture places nothing
        NoErrors();
    }

    [Fact]
    public void MyOutdoorScenesReadAndWriteDotDecimalsOnACommaDecimalDevice()   // V13
    {
        var st = Server.Services.GetRequiredService<Store>();
        // The served outdoor.xml has the bench's x changed from -2 to -2.5, so a decimal value
        // must be parsed.
        lock (st) st.D["files"]["outdoor.xml"] = ((string)st.D["files"]["outdoor.xml"]).Replace("<x>-2</x>", "<x>-2.5</x>");
        OpenOutdoorPanel();
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE a comma is the decimal separator. The finally block restores the culture so
        // later tests run as before.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Run("tap _outdoorPanelObj/_btnOpenMyOutdoorDIYPanelObj", "wait", $"call {Diy}0:OutdoorDiyGrid.BtnSellectMyOutdoorDiy", "wait");
            var bench = GameMain.GetInstance().RPCList.Where(o => o).First();
            // -2.5 is read as -2.5 under the comma culture.
            Assert.Equal(new Vector3(-2.5f, 0, 4), bench.transform.position);
            Run("call OutdoorControl.BtnSaveOutdoorDiyOnClicked", "type _inputMyOutdoorDiyNameObj 副本", "call OutdoorControl.BtnSaveAnotherOutdoorDiyComfirmOnClicked", "wait");
        }
        finally { CultureInfo.CurrentCulture = culture; }
        var xml = File.ReadAllText(Persistent($"MyOutdoorDiy/1/{Table("outdoordiy").Last()["itemid"]}.xml")).Replace("\n", "").Replace(" ", "");
        // The scene saved under de-DE still writes -2.5 with a dot.
        Assert.Contains("<pos><x>-2.5</x>", xml);
        NoErrors();
    }
}
