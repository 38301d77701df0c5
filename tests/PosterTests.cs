// V14-V17: panoramas, my panoramas, posters, screenshots and sharing in the house viewer (Main scene).
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PosterTests : JobTest
{
    /// <summary>
    /// Paths to the first cell (child "0") of the ordinary panorama grid and of the 360 grid; they
    /// serve as targets for show and type, and with a ":VrGrid." suffix as targets for call.
    /// </summary>
    const string Cell = "_vrListGridObj/Viewport/Content/0", Cell360 = "_vrList360GridObj/Viewport/Content/0";

    /// <summary>The viewer opened from the Menu: the first call downloads the house, the second opens Main.</summary>
    JsonArray Panoramas() => Table("panoramas");
    /// <summary>
    /// Reads the table again on every call, so it reflects renames and deletes made since; it
    /// yields null when no row has that itemid, which the delete check relies on.
    /// </summary>
    JsonNode Panorama(string id) => Panoramas().FirstOrDefault(p => (string)p["itemid"] == id);
    /// <summary>
    /// Stored links carry a {ROOT} placeholder; replacing it gives the address the client sees,
    /// e.g. "{ROOT}/files/a.png" becomes Root + "/files/a.png".
    /// </summary>
    string Url(JsonNode row, string key) => ((string)row[key]).Replace("{ROOT}", Root);

    /// <summary>
    /// Decodes a file so its size can be checked; LoadImage replaces the 2x2 starting size on
    /// success, and the assert names the path when decoding fails.
    /// </summary>
    static Texture2D Image(string path)
    {
        var t = new Texture2D(2, 2);
        Assert.True(t.LoadImage(File.ReadAllBytes(path)), path);
        return t;
    }
    /// <summary>
    /// Keeps only the part of the stored link after its last slash and looks for that name in the
    /// server's files folder, so "{ROOT}/files/a.jpg" maps to Dir/server/files/a.jpg.
    /// </summary>
    string ServerFile(JsonNode row, string key) => Path.Combine(Dir, "server", "files", ((string)row[key]).Split('/').Last());
    /// <summary>
    /// Takes the most recently recorded share, so each share assertion must come right after the
    /// call that made it.
    /// </summary>
    static ShareContent LastShare() => ShareSDK.Shared.Last().content;

    [Fact]
    public void PanoramaUploadsSixFacesWithTheMaterialsInUseAndShowsItsCode()   // V14 (and the live-view poster and card of V16)
    {
        OpenMain();
        Run("call MaterialControl.BtnMyEffectOnClicked", "wait", "call EffectGrid.BtnSellectMyEffect", "wait");   // a design: 301 on a wall, 311 on the floor
        Run("call ScreenshotCapture360.BtnOpenScreenshotCapture360PanelOnClicked");
        // The name input belongs to this panel, so the panel has to be open before the name is
        // typed.
        Assert.Contains("_screenshotCapture360ProjectPanelObj", Run("show PosterControl"));
        Run("type _inputPanoramicNameObj 客厅&餐厅 #1", "call ScreenshotCapture360.BtnScreenshotCapture360OnClicked", "wait");

        var tip = Run("show PanoramicTip");
        Assert.Contains("_panoramicCodeObj [image", tip);
        // Once the upload succeeds, the tip shows the code image and no longer shows its text
        // line.
        Assert.DoesNotContain("_panoramicTipTextObj", tip);
        Assert.DoesNotContain("_screenshotCapture360ProjectPanelObj", Run("show PosterControl"));
        // The new panorama is taken to be the last row appended to the table.
        var row = Panoramas().Last();
        Assert.Equal("客厅&餐厅 #1", (string)row["title"]);   // the whole name, escaped in the query
        // Ids are joined by commas, while the class field pairs each id with its class and ends
        // every pair with a semicolon.
        Assert.Equal("301,311", (string)row["material_id"]);
        Assert.Equal("301:墙面;311:地面;", (string)row["material_class"]);
        var front = Image(ServerFile(row, "front"));
        // The front face is a 2560 by 2560 square, and the other five faces only need to exist;
        // the imgurl thumbnail is 512 wide.
        Assert.Equal((2560, 2560), (front.width, front.height));
        foreach (var face in new[] { "right", "back", "left", "top", "bottom" }) Assert.True(File.Exists(ServerFile(row, face)), face);
        Assert.Equal(512, Image(ServerFile(row, "imgurl")).width);

        // the share values kept: the live panorama's mini-program card
        Run("call PosterControl.BtnShareOnClicked");
        // The WeChat entry of Customized holds the mini-program card, whose scene parameter is the
        // new row's itemid.
        var card = LastShare().Customized[PlatformType.WeChat];
        Assert.Equal("pages/panoramic/panoramic?scene=" + (string)row["itemid"], card.Get("MiniProgramPath"));
        Assert.Equal("客厅&餐厅 #1", card.Get("Title"));
        Assert.Equal(Url(row, "imgurl"), card.Get("ImageUrl"));
        Run("call PosterControl.BtnShareUrlOnClicked");   // the link: the panorama's own page
        Assert.Equal(Url(row, "websiteurl"), LastShare().Get("Url"));
        // Both the link and the title link point to the row's websiteurl.
        Assert.Equal(Url(row, "websiteurl"), LastShare().Get("TitleUrl"));

        // a poster from the live view lists the materials in use and the new code
        Run("call PosterControl.BtnCreatPosterOnClicked", "wait");
        // The content object's text lists the poster's items, so the material names and the code
        // clone can be matched as plain text.
        var poster = Run("show _contentObj");
        Assert.Contains("[input \"暖色效果\"]", poster);   // the applied design's title
        Assert.Contains("米白墙纸", poster);
        Assert.Contains("[text \"地面\"]", poster);
        Assert.Contains("PosterCode(Clone) [image", poster);
    }

    [Fact]
    public void MyPanoramasListRenameDeleteAndShowTheCode()   // V15
    {
        // The seeded lists hold 871 (客厅全景) as the first ordinary entry and 872 (卧室360) as the
        // first 360 entry.
        OpenMain();
        Run("call VrGridControl.BtnVrGridOnClicked", "wait");
        Assert.Contains("[input \"客厅全景\"]", Run("show _vrListGridObj"));
        Assert.Contains("[input \"卧室360\"]", Run("show _vrList360GridObj"));

        // Each list has its own submit handler on the cell's VrGrid. The new text is typed first
        // so the handler sends it.
        Run($"type {Cell}/_inputTitleObj 主卧全景", $"call {Cell}:VrGrid.InputEditorPanomaticOnSubmited", "wait");
        Run($"type {Cell360}/_inputTitleObj 书房360", $"call {Cell360}:VrGrid.InputEditorPanomatic360OnSubmited", "wait");
        Assert.Equal("主卧全景", (string)Panorama("871")["title"]);
        Assert.Equal("书房360", (string)Panorama("872")["title"]);

        Run($"tap {Cell}", "wait");
        Assert.Contains("_mainTexObj [image", Run("show VrCode"));
        // Opening the code caches its image under VRCode/1 with the item id as the file name.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "VRCode", "1", "871.png")));
        Run("call VrGridControl.BtnCloseVrCodePanelOnClicked");
        // An empty show result means the code panel is closed.
        Assert.Equal("", Run("show VrCode"));

        // The cell passed as an argument selects the entry to delete. The confirmation tip appears
        // under MaterialControl until it is answered.
        Run($"call VrGridControl.BtnOpenDeleteVr360CodeTipsOnClicked {Cell360}");
        Assert.Contains("_deleteMyVr360TipsObj", Run("show MaterialControl"));
        Run("tap _btnDeleteMyVr360ComfirmObj", "wait");
        Assert.Null(Panorama("872"));
        // The deletion removes only the 360 entry: its row and cell go, and the renamed ordinary
        // entry stays listed.
        Assert.DoesNotContain("书房360", Run("show _vrList360GridObj"));
        Assert.Contains("主卧全景", Run("show _vrListGridObj"));
        Assert.DoesNotContain("_deleteMyVr360TipsObj", Run("show MaterialControl"));
    }

    [Fact]
    public void MyPanoramasScrolledWhileAPictureDownloads()   // V15: a rebound cell keeps its entry's picture and cache
    {
        // The rows are written to the server's store and saved under a lock on the store, before
        // the Main scene asks for the list.
        var st = Server.Services.GetRequiredService<StandInServer.Store>();
        lock (st)
        {
            // Twelve rows, 900 to 911, each with a picture 10 + i pixels wide. That makes every
            // cached file identifiable by its width, e.g. vr10.png is 20 wide.
            for (var i = 0; i < 12; i++)
            {
                File.WriteAllBytes(Path.Combine(st.FilesDir, $"vr{i}.png"), new Texture2D(10 + i, 10 + i).EncodeToPNG());
                st.T("panoramas").Add(new JsonObject { ["itemid"] = (900 + i).ToString(), ["userid"] = "1", ["kind"] = "pano", ["title"] = "全景" + i, ["houseid"] = "",
                    ["imgurl"] = i == 0 ? "{ROOT}/files/vr0.tex" : $"{{ROOT}}/files/vr{i}.png",   // the first one's picture is missing on the server
                    ["panoramicCode"] = "{ROOT}/files/code871.png", ["material_class"] = "", ["my_material_class"] = "", ["websiteurl"] = "" });
            }
            st.Save();
        }
        OpenMain();
        Run("call VrGridControl.BtnVrGridOnClicked", "wait");   // 13 entries in a pool of 10 cells
        // Cell 1 holds entry 900, the second after 871, whose .tex picture is never written, so it
        // has no image.
        Assert.DoesNotContain("[image", Run($"show _vrListGridObj/Viewport/Content/1/_mainTexObj"));

        // scrolled on and back before the later entries' pictures arrive
        var scroll = Host.Find("_vrListGridObj").GetComponent<ScrollRect>();
        // Moving the content 600 to the left and raising onValueChanged by hand makes the pooled
        // cells rebind to later entries. Moving back to zero rebinds them to the first entries,
        // both before any wait lets the downloads finish.
        scroll.content.localPosition = new Vector3(-600, 0, 0);
        scroll.onValueChanged.Invoke(scroll.normalizedPosition);
        scroll.content.localPosition = Vector3.zero;
        scroll.onValueChanged.Invoke(scroll.normalizedPosition);
        Run("wait");
        // After the downloads finish, the rebound cell still has no image: a picture that arrives
        // for another entry is not put on it.
        Assert.DoesNotContain("[image", Run($"show _vrListGridObj/Viewport/Content/1/_mainTexObj"));
        // The failed download leaves no cache file behind under that entry's name.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "VR", "1", "vr0.tex")));
        // The file cached as vr10.png is 20 wide, so each cache name holds its own entry's
        // picture.
        Assert.Equal(20, Image(Path.Combine(Application.persistentDataPath, "VR", "1", "vr10.png")).width);
    }

    [Fact]
    public void PosterFromASavedPanoramaSavedToTheGalleryAndShared()   // V16
    {
        OpenMain();
        // Opens the list, taps entry 871 to open its code panel, and builds the poster from that
        // panel.
        Run("call VrGridControl.BtnVrGridOnClicked", "wait", $"tap {Cell}", "wait", "call PosterControl.BtnCreatPosterFromVrPanleOnClicked", "wait");
        var poster = Run("show PosterControl/_posterUIObj");
        Assert.Contains("米白墙纸", poster);
        Assert.Contains("橡木地板", poster);
        Assert.Contains("PosterCode(Clone) [image", poster);
        Assert.Contains("PosterBottom(Clone) [image", poster);   // the footer of the brand's poster_bottom

        Run("call PosterControl.BtnSavePosterOnClicked", "wait 0.5");
        // Single requires the save to put exactly one file in the gallery folder.
        var saved = Image(Directory.GetFiles(NativeGallery.SaveFolder).Single());
        Assert.Equal((Screen.width, 2500), (saved.width, saved.height));   // three screens of the 2500-high poster
        Assert.NotEqual("", Run("show SaveScreenshotSuccessTips"));

        Run("call PosterControl.BtnSharePosterOnClicked", "wait 0.5");
        // Both paths use forward slashes before comparing, so the separator style does not matter.
        Assert.Equal(Path.Combine(Application.persistentDataPath, "shareposter.png").Replace('\\', '/'), ((string)LastShare().Get("ImagePath")).Replace('\\', '/'));
        // The shared image is the full poster, 2500 high, like the one saved to the gallery.
        Assert.Equal(2500, Image((string)LastShare().Get("ImagePath")).height);
        Run("call PosterControl.BtnShareFromVrPanelOnClicked");
        Assert.Equal("pages/panoramic/panoramic?scene=871", LastShare().Customized[PlatformType.WeChat].Get("MiniProgramPath"));
        Run("call PosterControl.BtnShareUrlFromVrPanelOnClicked");
        // From the saved entry, the link is built as Root + "/vr/" + itemid, whereas the live view
        // used the row's websiteurl.
        Assert.Equal(Root + "/vr/871", LastShare().Get("Url"));

        Run("call PosterControl.BtnCloseOnClicked", "wait 0.1");
        Assert.Equal("", Run("show PosterControl/_posterUIObj"));
        // After closing, the content object is back to exactly two children, so the poster's added
        // items do not pile up across posters.
        Assert.Equal(2, Host.Find("_contentObj").transform.childCount);

        // the 360 entry's poster: the user's own material
        Run("call VrGridControl.BtnCloseVrCodePanelOnClicked", $"tap {Cell360}", "wait", "call PosterControl.BtnCreatPosterFromVrPanleOnClicked", "wait");
        poster = Run("show _contentObj");
        Assert.Contains("我的木纹", poster);
        // The 360 entry's poster lists the user's own material and not the wall paper that belongs
        // to entry 871.
        Assert.DoesNotContain("米白墙纸", poster);
    }

    [Fact]
    public void ScreenshotWithWatermarkAndLongPanelCapture()   // V17
    {
        OpenMain();
        Assert.NotNull(Host.Find("_watermarkObj").GetComponent<Image>().sprite);   // the brand's logo
        Run("call ScreenShootControl.BtnScreenshootOnClicked");
        // Single requires exactly one saved shot; it has the screen's size, unlike the 2500-high
        // long capture below.
        var shot = Image(Directory.GetFiles(NativeGallery.SaveFolder).Single());
        Assert.Equal((Screen.width, Screen.height), (shot.width, shot.height));
        Assert.NotEqual("", Run("show SaveScreenshotSuccessTips"));
        Assert.Equal("", Run("show Watermark/_watermarkObj"));   // the watermark only while capturing
        // After 3.2 seconds the success tip has hidden itself.
        Run("wait 3.2");
        Assert.Equal("", Run("show SaveScreenshotSuccessTips"));

        // Space starts the long capture, which is written to ScreenShotRect.png at the screen's
        // width and a height of 2500.
        Run("key Space", "wait 0.5");
        var page = Image(Path.Combine(Application.persistentDataPath, "ScreenShotRect.png"));
        Assert.Equal((Screen.width, 2500), (page.width, page.height));
    }

    [Fact]
    public void OfflineWatermarkWithOnlyTheCompanyLogoAndNoCopyShowsTheDefault()   // V17
    {
        OpenMain();
        // Main is reloaded offline, so the watermark can only come from what is cached.
        Run("pref LoadLogo", "offline on", "load Main");   // the company logo was never cached
        // The ?. turns a missing sprite into null, so the check fails on the name instead of
        // throwing.
        Assert.Equal("_defaultTex", Host.Find("_watermarkObj").GetComponent<Image>().sprite?.texture.name);
    }

    [Fact]
    public void OfflineTipsCachedListsAndARefusedUpload()
    {
        OpenMain();
        // Opening and closing the list online stores the 360 list in the VR_360_1 pref, and the
        // offline steps below rely on that copy.
        Run("call VrGridControl.BtnVrGridOnClicked", "wait", "call VrGridControl.BtnCloseVrListPanelOnClicked");
        Assert.Contains("872", PlayerPrefs.GetString("VR_360_1"));

        // Offline, the capture shows the no-internet tip and adds no row, so the count stays 2.
        Run("offline on", "call ScreenshotCapture360.BtnScreenshotCapture360OnClicked", "wait");
        Assert.Contains("_unInternetTipObj", Run("show PosterControl"));
        Assert.Equal(2, Panoramas().Count);
        // Offline, both lists are filled from the cached copies.
        Run("call VrGridControl.BtnVrGridOnClicked");
        Assert.Contains("客厅全景", Run("show _vrListGridObj"));
        Assert.Contains("卧室360", Run("show _vrList360GridObj"));
        // Deleting offline shows the notice on the cell, and row 871 stays on the server.
        Run($"call VrGridControl.BtnDeleteVROnClicked {Cell}");
        Assert.Contains("_unInternetObj", Run($"show {Cell}"));
        Assert.NotNull(Panorama("871"));

        // the server refuses an upload for an unknown account: the tip says so instead of waiting for ever
        Run("offline off", "pref UserId 99", "call ScreenshotCapture360.BtnScreenshotCapture360OnClicked", "wait");
        Assert.Contains("[text \"生成全景图失败，请重试！\"]", Run("show PanoramicTip"));
        // The refused upload adds no row.
        Assert.Equal(2, Panoramas().Count);
    }
}
