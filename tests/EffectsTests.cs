// V5-V7: my effects, my materials and overlay (PingFa) materials in the house viewer (Main scene).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectsTests : JobTest
{
    /// <summary>
    /// Host path prefix for the effect tiles. A child index follows it, and in call commands a
    /// colon, the component and the method, as in "0:EffectGrid.BtnSellectMyEffect".
    /// </summary>
    const string Effects = "_myEffectPanelGridObj/Viewport/Content/";
    const string Mats = "_myMaterialPanelGridObj/Viewport/Content/";
    const string Overlays = "_pingFaPanelGridObj/Viewport/Content/";

    /// <summary>Signed in, the first house of the Menu clicked twice: downloads, then opens Main.</summary>
    string[] Titles(string content) => Host.Find(content.TrimEnd('/')).transform.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy)
        .Select(t => t.Find("_titleObj").GetComponent<Text>().text).ToArray();
    /// <summary>
    /// Renderer material slots by index. The tests read slot 0 as the base material, 1 as the
    /// overlay, 2 as the normal or outline material, and 3 as the extra part some materials bring.
    /// </summary>
    static Material[] Slots(GameObject g) => g.GetComponent<MeshRenderer>().materials;
    /// <summary>
    /// Component that records which material, overlay, my-material and variant a surface carries;
    /// these are the values that end up in a saved effect.
    /// </summary>
    static FurnitureResourceInfoMeshRender Surface(GameObject g) => g.GetComponent<FurnitureResourceInfoMeshRender>();

    [Fact]
    public void MyEffects_ApplySaveAsSaveAndDelete()   // V5
    {
        // Signs in, loads Menu and calls the first house tile's handler twice, so that Main is
        // open with house 101 loaded.
        OpenMain();
        // A "wait" after each call lets the panel's downloads and coroutines finish before
        // anything is asserted.
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait");
        Assert.Equal(new[] { "暖色效果" }, Titles(Effects));   // the open house's effects only

        // Tile 0 is the only listed effect here, the seed's 暖色效果 for house 101.
        Run($"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");
        var wall = Host.Find("101/Wall_A");
        Assert.Equal("暖色效果", Host.Component<MaterialControl>()._lblTitleObj.text);
        // Both of the wall's indexes are compared as one tuple, so a single failure message shows
        // both values.
        Assert.Equal(("301", "401"), (Surface(wall).SellectedMaterialIndex, Surface(wall).SellectedPingFaIndex));
        // Colors are compared to three decimal places because material colors are floats.
        Assert.Equal(0.95f, Slots(wall)[0].color.r, 3);                    // mat_a on slot 0, overlay_a on slot 1
        Assert.Equal(0.6f, Slots(wall)[1].color.a, 3);
        Assert.Equal(4, Slots(Host.Find("101/Floor")).Length);            // 311 brings its slot-3 part
        Assert.True(Host.Find("41").activeInHierarchy);                   // outdoor model, placed object and skybox of the XML
        // Applying the effect adds exactly one placed object, model 50, to RPCList.
        Assert.Equal("50", GameMain.GetInstance().RPCList.Single().name);
        Assert.Equal(("41", "61", "601"), (GameMain.GetInstance().OutDoorModelId, GameMain.GetInstance().OutdoorSkyboxId, GameMain.GetInstance().EffectId));

        Run("call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait", "call PingFaControl.BtnChangeMainTextureTilingMin");   // an overlay tiling step to save
        // The mesh the overlay step went to is remembered by name so its record can be found in
        // the saved XML below.
        var stepped = GameMain.GetInstance().SellectedChangeMesh.name;
        var project = Host.Component<MyProject>();
        Run("call MyProject.BtnSaveProjectOnClicked");
        // The suggested name for a new effect ends with the chosen material titles.
        Assert.EndsWith("-米白墙纸-橡木地板", project._inputMyEffectNameObj.text);
        // Because an effect is open, the save button shows the modify label rather than the save
        // label.
        Assert.Equal("修　　改", project._btnSaveOrUpdateObj.GetComponent<Text>().text);
        // The name contains a space and an ampersand, to check that it reaches the server row and
        // the list unchanged. Save-as makes a new row and moves EffectId to it.
        Run("type _inputMyEffectNameObj 新 效果&1", "call MyProject.BtnSaveAnotherProjectComfirmOnClicked", "wait");
        var id = GameMain.GetInstance().EffectId;
        var row = Table("effects").Single(r => (string)r["itemid"] == id);
        Assert.Equal(("新 效果&1", "101"), ((string)row["title"], (string)row["houseid"]));
        // Saved effects are written under MyProject/<user id>/. The user id is 1, the one SignedIn
        // stores.
        var xml = System.Xml.Linq.XDocument.Load(Persistent($"MyProject/1/{id}.xml"));
        // One entry per surface, in model order. The middle surface has no material and is saved
        // as an empty string.
        Assert.Equal(new[] { "301", "", "311" }, xml.Descendants("sellectedMaterialIndex").Select(e => e.Value));
        // Each of the three elements appears once, and the id of each is read from its child
        // element.
        Assert.Equal(new[] { "41", "50", "61" }, new[] { "outDoorModel", "RPC", "Skybox" }.Select(n => xml.Descendants(n).Single().Element("id").Value));
        // meshRender records are named by the renderer's index in the model's
        // _furnitureMeshRenderer list, not by object name, so the name is turned into that index
        // first.
        var index = GameMain.GetInstance().Model.GetComponent<FurnitureResourceInfo>()._furnitureMeshRenderer.FindIndex(r => r.name == stepped).ToString();
        // A tiling of 1.1 shows the overlay step was saved with the effect.
        Assert.Equal(1.1f, float.Parse(xml.Descendants("meshRender").Single(m => m.Element("name").Value == index).Element("pingFaTextureTiling").Element("x").Value), 3);
        // The 2×2 size is only a starting value. LoadImage resizes the texture to the PNG it
        // decodes, so the next check reads the saved thumbnail's real size.
        var thumb = new Texture2D(2, 2);
        Assert.True(thumb.LoadImage(File.ReadAllBytes(Persistent($"MyProject/1/{id}.png"))));
        Assert.Equal((400, 400), (thumb.width, thumb.height));
        // The new effect is listed ahead of the older one.
        Assert.Equal(new[] { "新 效果&1", "暖色效果" }, Titles(Effects));
        // Tile 0 is now the saved effect.
        Run($"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");   // the saved effect applied again: the step is restored
        Assert.Equal(1.1f, Slots(Host.Find("101/" + stepped))[1].mainTextureScale.x, 3);
        Assert.Equal("301", Surface(Host.Find("101/Wall_A")).SellectedMaterialIndex);

        // Save followed by the plain confirm, not save-another, renames the open effect's row in
        // place, so no row is added.
        Run("call MyProject.BtnSaveProjectOnClicked", "type _inputMyEffectNameObj 改名 效果&2", "call MyProject.BtnSaveProjectComfirmOnClicked", "wait");
        Assert.Equal("改名 效果&2", (string)Table("effects").Single(r => (string)r["itemid"] == id)["title"]);   // the open effect edited
        Assert.Equal(new[] { "改名 效果&2", "暖色效果" }, Titles(Effects));

        // Tile 0 is the renamed effect. Its delete button only opens the confirmation tip; the row
        // is removed on confirm.
        Run($"tap {Effects}0/_btnDeleteObj");
        Assert.True(Host.Component<MaterialControl>()._deleteMyEffectTipsObj.activeSelf);
        Run("tap _btnDeleteMyEffectComfirmObj", "wait");
        Assert.DoesNotContain(Table("effects"), r => (string)r["itemid"] == id);
        Assert.Equal(new[] { "暖色效果" }, Titles(Effects));
        // The deleted effect was the open one, so EffectId goes back to empty.
        Assert.Equal("", GameMain.GetInstance().EffectId);

        // StopAsync also runs in Dispose; stopping here only makes the following save fail.
        Server.StopAsync().Wait();   // the server unreachable while saving: the saving tip does not stay up
        Run("call MyProject.BtnSaveProjectOnClicked", "call MyProject.BtnSaveAnotherProjectComfirmOnClicked", "wait");
        Assert.False(project._savingTipObj.activeSelf);
    }

    [Fact]
    public void MyEffects_MissingFilesAndRowsOnTheServerStillReload()   // V5
    {
        // The server's live store. Changes to it are seen by later requests without a restart.
        var store = Server.Services.GetRequiredService<Store>();
        // Rows are removed under the store's lock because the server's request threads use the
        // same store.
        void Drop(string table, params string[] ids) { lock (store) foreach (var id in ids) store.T(table).Remove(store.Row(table, "itemid", id)); }
        OpenMain();
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait");
        var loading = Host.Component<MaterialControl>()._reloadModelLoadingObj;
        // gone.uphom is not among the server's files, so the download of material 311 answers 404.
        Serve("materials", "311", "gone.uphom");                  // answered with 404
        Serve("houses", "50", "gone.uphom");
        Run($"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");
        // Failed downloads leave no file in the cache.
        Assert.False(File.Exists(Persistent("ProductMaterial/311.uphom")) || File.Exists(Persistent("Model/50.uphom")));
        Assert.Equal("301", Surface(Host.Find("101/Wall_A")).SellectedMaterialIndex);   // reloaded without them
        Assert.False(loading.activeSelf);
        // With the material rows removed, the effect's references to them point at nothing, and
        // the reload must still end with the loading indicator hidden.
        Drop("materials", "301", "401", "311");                   // no rows for the effect's materials
        Run($"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");
        Assert.False(loading.activeSelf);
        Drop("houses", "41", "50", "61");                         // nor for its models
        Run($"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");
        Assert.False(loading.activeSelf);
        Assert.Equal("301", Surface(Host.Find("101/Wall_A")).SellectedMaterialIndex);
    }

    [Fact]
    public void MyEffects_ASecondChoiceWhileTheFirstLoadsWins()   // V5
    {
        var store = Server.Services.GetRequiredService<Store>();
        lock (store)
        {
            // A house XML with no surfaces or objects, so applying it sets nothing.
            store.D["files"]["empty.xml"] = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Data><House></House></Data>";
            // This row has the same {ROOT} form that Serve writes for download URLs.
            store.T("effects").Add(new JsonObject { ["itemid"] = "603", ["userid"] = "1", ["houseid"] = "101", ["title"] = "空白效果", ["imgurl"] = "{ROOT}/files/e603.png", ["fileurl"] = "{ROOT}/files/empty.xml" });
        }
        OpenMain();
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait");
        Assert.Equal(new[] { "空白效果", "暖色效果" }, Titles(Effects));
        // Tile 1 is 暖色效果 and tile 0 the new empty effect. Both calls run before any wait, so the
        // second choice is made while the first is still downloading.
        Run($"call {Effects}1:EffectGrid.BtnSellectMyEffect", $"call {Effects}0:EffectGrid.BtnSellectMyEffect", "wait");   // the first still downloading
        Assert.Equal("603", GameMain.GetInstance().EffectId);
        // Nothing from the first choice is left behind: no material on the wall and no placed
        // object.
        Assert.Equal("", Surface(Host.Find("101/Wall_A")).SellectedMaterialIndex);
        Assert.Empty(GameMain.GetInstance().RPCList);
    }

    [Fact]
    public void MyMaterials_FilterAddUseSaveApplyAndDelete()   // V6
    {
        // Writes a blank PNG of the given size to <folder>/pick.png under the test folder and
        // returns the folder. The environment variables point the gallery and camera pickers at
        // it.
        string Picture(string folder, int w, int h)
        {
            var dir = Path.Combine(Dir, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "pick.png"), new Texture2D(w, h).EncodeToPNG());
            return dir;
        }
        // The two pictures have different widths, 64 and 48, so the width of slot 0's texture
        // shows which picker supplied it.
        Environment.SetEnvironmentVariable("NATIVE_GALLERY_PICK", Picture("gallery", 64, 32));
        Environment.SetEnvironmentVariable("NATIVE_CAMERA_PICK", Picture("camera", 48, 48));
        try
        {
            OpenMain();
            Run("call MaterialControl.BtnMyMaterialOnClicked", "wait");
            // The add tile has no title, hence the empty first entry.
            Assert.Equal(new[] { "", "我的布艺", "我的石材", "我的木纹" }, Titles(Mats));   // the "add" tile first
            // Series 1 keeps only 我的木纹. Series 0 shows every series again.
            Run("tap _myMaterialSeriesObj/Viewport/Content/1", "wait");
            Assert.Equal(new[] { "", "我的木纹" }, Titles(Mats));
            Run("tap _myMaterialSeriesObj/Viewport/Content/0", "wait");

            var wall = Host.Find("101/Wall_A");
            // Tap the add tile, open the gallery pick and use it on the wall without saving it.
            Run($"tap {Mats}0", "call FileBrowser.OpenSingleFile", "call FileBrowser.BtnChooseMyMaterialOnClicked");   // gallery, used without saving
            Assert.Equal(64, Slots(wall)[0].mainTexture.width);

            // Category 1 is the floor and 0 the wall. Switching away and back reselects the wall,
            // which puts the outline in slot 2.
            Run("tap _meshesCategoryMyMaterialObj/Viewport/Content/1", "tap _meshesCategoryMyMaterialObj/Viewport/Content/0");   // the wall picked again: outlined
            Assert.Equal("outline (Instance)", Slots(wall)[2].name);
            // The camera pick is named, saved as a my-material and applied.
            Run($"tap {Mats}0", "call FileBrowser.BtnNativeCameraOnClicked", "type _inputMyMaterialNameObj 新素材", "call FileBrowser.BtnSaveAndChooseMyMaterialOnClicked", "wait");
            // The id is given by the server, so it is looked up by title.
            var id = (string)Table("mymaterials").Single(r => (string)r["title"] == "新素材")["itemid"];
            Assert.Equal(48, Slots(wall)[0].mainTexture.width);
            Assert.Equal(Host.Component<MaterialControl>()._normalMaterial.name + " (Instance)", Slots(wall)[2].name);   // the outline dropped, as on the other paths
            Assert.Equal(id, Surface(wall).SellectedMyMaterialIndex);     // recorded on the surface for saved effects
            // Saving keeps two files per material: MyMaterialFile and MyMaterialImg, both under
            // user 1.
            Assert.True(File.Exists(Persistent($"MyMaterialFile/1/{id}.png")) && File.Exists(Persistent($"MyMaterialImg/1/{id}.png")));
            Assert.Equal(new[] { "", "新素材", "我的布艺", "我的石材", "我的木纹" }, Titles(Mats));

            // The new tile went in at index 1, so 我的木纹 is now tile 4. It is not cached yet and is
            // downloaded first.
            Run("tap _meshesCategoryMyMaterialObj/Viewport/Content/1", $"tap {Mats}4", "wait");   // the floor gets 我的木纹, downloaded
            Assert.Equal("501", Surface(Host.Find("101/Floor")).SellectedMyMaterialIndex);
            Assert.True(File.Exists(Persistent("MyMaterialFile/1/501.png")));

            // Tile 1 is the new material.
            Run($"tap {Mats}1/_btnDeleteObj", "tap _btnDeleteMyMaterialComfirmObj", "wait");
            Assert.DoesNotContain(Table("mymaterials"), r => (string)r["itemid"] == id);
            Assert.Equal(new[] { "", "我的布艺", "我的石材", "我的木纹" }, Titles(Mats));   // the deleted tile is gone
        }
        finally
        {
            // Cleared even when an assertion fails, so later tests get no picker folder from this
            // one.
            Environment.SetEnvironmentVariable("NATIVE_GALLERY_PICK", null);
            Environment.SetEnvironmentVariable("NATIVE_CAMERA_PICK", null);
        }
    }

    [Fact]
    public void Overlays_SeriesApplyStepsFavouriteVariantsAndTint()   // V7
    {
        OpenMain();
        Run("call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait");
        // The wall selected on opening the panel gets the outline in slot 2.
        var wall = GameMain.GetInstance().SellectedChangeMesh;           // the panel works on the selected (outlined) surface
        Assert.Equal("outline (Instance)", Slots(wall)[2].name);
        Assert.Equal(new[] { "全部", "经典品法", "时尚品法" }, Host.Find("_pingFaMaterialPanelObj/_materialSeriesObj/Viewport/Content").transform.Cast<Transform>()
            .Select(t => t.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { "无", "经典品法", "斜纹品法", "人字品法", "鱼骨品法" }, Titles(Overlays));
        // The toggle sprite shows the tile's state. "无" starts with the selected sprite because
        // there is nothing to download.
        Assert.Equal("btn-furniture-sellect-bg", Host.Find($"{Overlays}0/_btnToggleObj").GetComponent<Image>().sprite.name);   // "无" is no download
        // Series 2 keeps only its two overlays, with "无" still first.
        Run("tap _pingFaMaterialPanelObj/_materialSeriesObj/Viewport/Content/2", "wait");
        Assert.Equal(new[] { "无", "人字品法", "鱼骨品法" }, Titles(Overlays));
        Run("tap _pingFaMaterialPanelObj/_materialSeriesObj/Viewport/Content/0", "wait");

        // The first call on tile 1 downloads overlay 401 and the second applies it.
        Run($"call {Overlays}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait", $"call {Overlays}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait");
        Assert.Equal("401", Surface(wall).SellectedPingFaIndex);       // downloaded, then on slot 1
        Assert.Equal((0.6f, 4f), (Slots(wall)[1].color.a, Slots(wall)[1].mainTextureScale.x));
        // Each step changes the overlay by 0.1. Tiling goes from 4 to 4.1, left moves the offset x
        // to 0.1 and up moves y to -0.1. The short wait lets the steps take effect.
        Run("call PingFaControl.BtnChangeMainTextureTilingMin", "call PingFaControl.BtnChangeMainTextureOffsetLeft", "call PingFaControl.BtnChangeMainTextureOffsetUp", "wait 0.2");
        Assert.Equal(4.1f, Slots(wall)[1].mainTextureScale.x, 3);
        Assert.Equal((0.1f, -0.1f), (Slots(wall)[1].mainTextureOffset.x, Slots(wall)[1].mainTextureOffset.y));
        // Tile 2 is overlay 402, and the favourite is stored as a material.
        Run($"tap {Overlays}2/_btnFavorObj", "wait");
        Assert.Contains(Table("favorites"), r => (string)r["kind"] == "material" && (string)r["infoid"] == "402");

        // named variants and tint need a system material with them (302) and its slot-3 part
        const string sys = "_systemMaterialPanelGridObj/Viewport/Content/1:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked";
        // Tile 1 of the system material panel is called twice, once to download material 302 and
        // once to apply it. Then the overlay panel is opened again.
        Run("call MaterialControl.BtnChangeMaterialOnClicked", "wait", $"call {sys}", "wait", $"call {sys}", "wait", "call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait");
        // Read again because the selected surface can change when the panels are switched.
        wall = GameMain.GetInstance().SellectedChangeMesh;
        Assert.Equal("302", Surface(wall).SellectedMaterialIndex);
        Assert.True(Host.Component<MaterialControl>()._pingFaMaterialPanelObj_panel1.activeSelf);   // four slots: the variant panel
        // The argument picks a named variant. "gong" gives PuFaId 2 and changes both slot 0 and
        // slot 3.
        Run($"call {Overlays}1:PingFaMaterial.BtnChangePingFaFromMaterialOnClicked gong", "wait");
        Assert.Equal(("2", 0.6f, 0.7f), (Surface(wall).PuFaId, Slots(wall)[0].color.r, Slots(wall)[3].color.r));
        Run($"call {Overlays}1:PingFaMaterial.BtnChangePingFaFromMaterialOnClicked 37", "wait");
        Assert.Equal(("3", 0.4f, 0.5f), (Surface(wall).PuFaId, Slots(wall)[0].color.r, Slots(wall)[3].color.r));
        // The tint command below is given the object name Red, and the wall's slot 3 ends up with
        // the color of this object's Image.
        new GameObject("Red").AddComponent<Image>().color = Color.red;
        Run("call PingFaControl.BtnChangePingFaColorOnClicked Red");
        Assert.Equal(Color.red, Slots(wall)[3].color);
    }

    [Fact]
    public void Overlays_AFailedDownloadIsOfferedAgainAndAnOverlayChangedBackApplies()   // V7
    {
        // Tile 1 is overlay 401.
        const string tile = Overlays + "1:PingFaMaterial.BtnChangePingFaMaterialOnClicked";
        Serve("materials", "401", "gone.uphom");   // answered with 404
        OpenMain();
        Run("call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait", $"call {tile}", "wait");
        Assert.False(File.Exists(Persistent("ProductMaterial/401.uphom")));
        // After the 404 the tile shows the download sprite again instead of counting as
        // downloaded.
        Assert.Equal("btn-furniture-download", Host.Find($"{Overlays}1/_btnToggleObj").GetComponent<Image>().sprite.name);
        var wall = GameMain.GetInstance().SellectedChangeMesh;
        // Each pass points 401 at a different file. 4 and 6 are the tilings of the two overlays,
        // and returning to overlay_a checks that the latest download is the one applied.
        foreach (var (file, scale) in new[] { ("overlay_a.uphom", 4f), ("overlay_b.uphom", 6f), ("overlay_a.uphom", 4f) })   // on the server, changed, then back
        {
            Serve("materials", "401", file);
            // Each pass reopens the panel so the tile is listed again, then calls it twice: the
            // first call downloads and the second applies.
            Run("swipe 0 0", "call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait", $"call {tile}", "wait", $"call {tile}", "wait");   // listed again, downloaded, applied
            Assert.Equal(scale, Slots(wall)[1].mainTextureScale.x, 3);
        }
    }

    [Fact]
    public void Overlays_StepsOnAHouseOfModelScaleTwo()   // V7: each step moves the overlay's base, the model scale applied once
    {
        // The seed house bundle with its model scale raised from 1 to 2, written as the server's
        // house.uphom so OpenMain downloads this version.
        var house = System.Text.Encoding.UTF8.GetString(StandInServer.Store.Resource("bundles/house.json")).Replace("\"_scale\": 1,", "\"_scale\": 2,");
        File.WriteAllText(Path.Combine(Dir, "server", "files", "house.uphom"), house);
        OpenMain();
        Run("call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait");
        var wall = GameMain.GetInstance().SellectedChangeMesh;
        Run($"call {Overlays}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait", $"call {Overlays}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait");
        // The overlay's tiling of 4 multiplied by the model scale of 2.
        Assert.Equal(8f, Slots(wall)[1].mainTextureScale.x, 3);   // the overlay's 4, twice
        Run("call PingFaControl.BtnChangeMainTextureTilingMin", "call PingFaControl.BtnChangeMainTextureTilingMin");
        Run("call PingFaControl.BtnChangeMainTextureOffsetLeft", "call PingFaControl.BtnChangeMainTextureOffsetLeft");
        Run("call PingFaControl.BtnChangeMainTextureOffsetUp", "call PingFaControl.BtnChangeMainTextureOffsetUp", "wait 0.2");
        // The stored tiling holds the overlay's own value, 4 + 2 × 0.1 = 4.2, without the model
        // scale.
        Assert.Equal(new Vector2(4.2f, 4.2f), Surface(wall)._pingFaMainTextureTiling);
        // The scale is applied once on top: 4.2 × 2 = 8.4.
        Assert.Equal(8.4f, Slots(wall)[1].mainTextureScale.x, 3);
        // Two offset steps of 0.1 at model scale 2: 2 × 0.1 × 2 = 0.4.
        Assert.Equal((0.4f, -0.4f), (Slots(wall)[1].mainTextureOffset.x, Slots(wall)[1].mainTextureOffset.y));
    }

    [Fact]
    public void Offline_SaveAndDeleteAreRefusedAndListsComeFromTheCache()
    {
        OpenMain();
        // Both lists are loaded online first so they are cached. Only then is the network cut.
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait", "call MaterialControl.BtnMyMaterialOnClicked", "wait", "offline on");
        var project = Host.Component<MyProject>();
        Run("call MyProject.BtnSaveProjectOnClicked", "call MyProject.BtnSaveAnotherProjectComfirmOnClicked", "wait");
        Assert.True(project._unInternetTipObj.activeSelf);
        Assert.False(project._savingTipObj.activeSelf);                  // no "saving" tip left behind
        // The seed's two effect rows are unchanged, so the save was refused before any request.
        Assert.Equal(2, Table("effects").Count);

        Run($"tap {Mats}1/_btnDeleteObj", "tap _btnDeleteMyMaterialComfirmObj", "wait 0.5");
        // The tile's own no-internet marker shows, and the seed's three my-material rows stay.
        Assert.True(Host.Find($"{Mats}1/_unInternetObj").activeSelf);
        Assert.Equal(3, Table("mymaterials").Count);

        // Reopening offline lists the effects from the cache, still limited to the open house.
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait");
        Assert.Equal(new[] { "暖色效果" }, Titles(Effects));
    }
}
