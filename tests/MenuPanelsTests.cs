// M8 thumbnail viewer, M9 navigation and logout, M10 system projects, M11 sample-home schemes (Menu scene).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuPanelsTests : JobTest
{

    /// <summary>The labels of the objects named <paramref name="name"/> that the screen shows under a path.</summary>
    string Shown(string path, string name = "_lblTitle") =>
        string.Join(",", Regex.Matches(Run("show " + path), Regex.Escape(name) + " \\[label \"([^\"]*)\"\\]").Select(m => m.Groups[1].Value));

    /// <summary>A pager's buttons as shown, the marked one with a star: "1 2*".</summary>
    string Pages(string pager) =>
        string.Join(" ", Regex.Matches(Run("show " + pager), "BtnPage\\(Clone\\) \\[label \"([^\"]*)\"\\]( \\[on\\])?").Select(m => m.Groups[1].Value + (m.Groups[2].Success ? "*" : "")));

    void TapPage(string pager, string label)
    {
        Host.Tap(Host.Find(pager + "/_pagePanelObj").transform.Cast<Transform>().Select(t => t.gameObject).First(g => g.GetComponentInChildren<UILabel>().text == label));
        Run("wait");
    }

    /// <summary>The viewer button of the tile titled <paramref name="title"/> in a grid.</summary>
    void TapThumbs(string grid, string title)
    {
        var tile = Host.Find(grid).transform.Cast<Transform>().First(t => t.Cast<Transform>().Any(c => c.name == "_lblTitle" && c.GetComponent<UILabel>().text == title));
        Host.Tap(tile.Cast<Transform>().First(c => c.name == "_btnOpenThumbObj").gameObject);
        Run("wait");
    }

    void AddRows(string table, int n, Func<int, JsonObject> row)
    {
        var st = Server.Services.GetRequiredService<Store>();
        lock (st) { for (var i = 0; i < n; i++) st.T(table).Add(row(i)); st.Save(); }
    }

    [Fact]   // M8
    public void ThumbnailViewerBrowsesAndCachesThePictures()
    {
        SignedIn();
        Host.Load("Menu");
        TapThumbs("_menuMainProjectGridObj", "现代简约三居");   // three pictures
        Assert.Equal("_midThumb,_nextThumb", Slots());
        Assert.True(File.Exists(Persistent("HouseThumes/p101.jpg")) && File.Exists(Persistent("HouseThumes/p101_1.jpg")));
        Assert.False(File.Exists(Persistent("HouseThumes/p101_2.jpg")));

        Run("call ModelHouseThumb.BtnNextThumbOnClicked", "wait");
        Assert.Equal("_preThumb,_midThumb,_nextThumb", Slots());
        Assert.True(File.Exists(Persistent("HouseThumes/p101_2.jpg")));   // the next one is fetched ahead
        Run("call ModelHouseThumb.BtnNextThumbOnClicked", "wait");
        Assert.Equal("_preThumb,_midThumb", Slots());              // the last picture: nothing further
        Run("call ModelHouseThumb.BtnPreThumbOnClicked", "call ModelHouseThumb.BtnPreThumbOnClicked");
        Assert.Equal("_midThumb,_nextThumb", Slots());             // back at the first
        Run("call ModelHouseThumb.BtnCloseOnClicked");
        Assert.Equal("", Run("show ModelHouseThumb"));
    }
    string Slots() => string.Join(",", Regex.Matches(Run("show ModelHouseThumb"), "(_\\w+Thumb) \\[image").Select(m => m.Groups[1].Value));

    [Fact]   // M8: next and previous right after opening wait for the pictures; a close during a download leaves next working
    public void ThumbnailViewerButtonsWaitForThePictures()
    {
        SignedIn();
        Host.Load("Menu");
        var tile = Host.Find("_menuMainProjectGridObj").transform.Cast<Transform>().First(t => t.Cast<Transform>().Any(c => c.name == "_lblTitle" && c.GetComponent<UILabel>().text == "现代简约三居"));
        Host.Tap(tile.Find("_btnOpenThumbObj").gameObject);   // opened, its first picture still downloading
        Run("call ModelHouseThumb.BtnNextThumbOnClicked", "call ModelHouseThumb.BtnPreThumbOnClicked", "wait");
        Assert.Empty(Host.Errors);
        Assert.Equal("_midThumb,_nextThumb", Slots());

        Host.Component<ModelHouseThumb>().BtnNextThumbOnClicked();   // a tap on next: the third picture starts downloading
        Run("call ModelHouseThumb.BtnCloseOnClicked", "offline on");   // closed before it arrives
        TapThumbs("_menuMainProjectGridObj", "现代简约三居");          // the two cached pictures
        Run("call ModelHouseThumb.BtnNextThumbOnClicked", "wait");
        Assert.Equal("_preThumb,_midThumb", Slots());
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M8 offline: only cached pictures are offered; a house with none cached keeps the viewer closed
    public void ThumbnailViewerOfflineUsesTheCache()
    {
        SignedIn();
        Host.Load("Menu");
        TapThumbs("_menuMainProjectGridObj", "现代简约三居");   // caches the first two of three
        Run("call ModelHouseThumb.BtnCloseOnClicked", "offline on");
        TapThumbs("_menuMainProjectGridObj", "现代简约三居");
        Assert.Equal("_midThumb,_nextThumb", Slots());
        Run("call ModelHouseThumb.BtnNextThumbOnClicked", "wait");
        Assert.Equal("_preThumb,_midThumb", Slots());              // the uncached third is left out
        Run("call ModelHouseThumb.BtnCloseOnClicked");
        TapThumbs("_menuMainProjectGridObj", "新中式四居");
        Assert.Equal("", Run("show ModelHouseThumb"));
    }

    [Fact]   // M9
    public void NavigationSwitchesPanelsAndScenes()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait", "call Menu.BtnOpenMainMenuOnClicked");
        var menu = Host.Component<Menu>();
        Assert.True(menu._mainMenuObj.activeSelf);
        Assert.False(menu._systemProjectPanelObj.activeSelf);
        Assert.Equal(MenuPgae.MenuMain, Menu._currentMenuPage);

        Run("call Menu.BtnPersonHomeOnClicked", "wait");
        Assert.Equal("PersonHome", SceneManager.GetActiveScene().name);

        Host.Load("Menu");
        GameMain.GetInstance().OpenProjectId = "101";   // a project opened earlier
        Run("call Menu.BtnOpenMainOnClicked", "wait");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal("", GameMain.GetInstance().OpenProjectId);   // the viewer starts with a new project
    }

    [Fact]   // M9 logout, online (tells the server) and offline: the account is cleared either way
    public void LogoutClearsTheAccount()
    {
        foreach (var offline in new[] { "off", "on" })
        {
            SignedIn();
            PlayerPrefs.SetString("Mobile", "13800000001");
            Host.Load("Menu");
            Run("offline " + offline, "call Menu.BtnUnLoginOnClicked", "wait");
            Assert.Equal("LoginAndRegister", SceneManager.GetActiveScene().name);
            Assert.All(new[] { "UserId", "UserPwd", "Mobile", "NickName" }, k => Assert.Equal("", PlayerPrefs.GetString(k)));
            Run("offline off");
        }
    }

    [Fact]   // M10 list, pages, search (closing it brings the class bar back)
    public void SystemProjectsListPagesAndSearch()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait");
        Assert.Equal("都市雅居,东方韵味,北欧森林,欧式宫廷,极简公寓,禅意别院,暖阳小屋,古典庄园", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("1* 2", Pages("SystemProjectList"));
        TapPage("SystemProjectList", "2");
        Assert.Equal("轻奢大平层,江南园林,清新Loft,现代别墅", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("1 2*", Pages("SystemProjectList"));

        Run("call SystemProjectPanel.BtnSearchSystemProjectOnClicked", "type _inputSearchSystemProjectObj 别", "call SystemProjectPanel.InputSearchSystemProjectOnSubmited", "wait");
        Assert.Equal("禅意别院,现代别墅", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("1*", Pages("SystemProjectList"));
        Run("call SystemProjectPanel.BtnCloseSearchPanelOnClicked", "wait");
        Assert.Equal(8, Shown("Menu/_systemProjectListGridObj").Split(',').Length);
        var panel = Host.Component<SystemProjectPanel>();
        Assert.True(panel._classUIObj.activeSelf && !panel._searchPanelObj.activeSelf);
    }

    [Fact]   // M10 own brand, style, order and floor filters
    public void SystemProjectsFilters()
    {
        SignedIn();
        Host.Load("Menu");
        var panel = Host.Component<SystemProjectPanel>();
        Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait", "call SystemProjectPanel.BtnOwnerProjectOnClicked 103", "wait");
        Assert.Equal("都市雅居,北欧森林,欧式宫廷,禅意别院,暖阳小屋,轻奢大平层,江南园林,现代别墅", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("优家墙饰", panel._btnOpenStylePanelObj.GetComponent<UILabel>().text);

        Run("call SystemProjectPanel.BtnOpenStyleListPanelOnClicked", "wait", "tap _styleListGridObj/3", "wait");
        Assert.Equal("都市雅居,东方韵味,极简公寓", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("欧式", panel._btnOpenStylePanelObj.GetComponent<UILabel>().text);
        Run("call SystemProjectPanel.BtnOpenOrderListPanelOnClicked", "call SystemProjectPanel.BtnSellectOrderIdOnClicked _orderListPanelObj/2", "wait");
        Assert.Equal("极简公寓,东方韵味,都市雅居", Shown("Menu/_systemProjectListGridObj"));   // most viewed first
        Run("call SystemProjectPanel.BtnOpenFloorListPanelOnClicked", "wait", "tap _floorListGridObj/3", "wait");
        Assert.Equal("极简公寓,东方韵味", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("复式", panel._btnOpenFloorPanelObj.GetComponent<UILabel>().text);
        Assert.False(panel._floorListPanelObj.activeSelf);
    }

    [Fact]   // M10 style and floor lists opened offline before any was cached stay empty, and fill once opened online
    public void SystemProjectFilterListsOfflineWithNoCache()
    {
        SignedIn();
        Host.Load("Menu");
        Run("offline on", "call SystemProjectPanel.BtnOpenStyleListPanelOnClicked", "call SystemProjectPanel.BtnOpenFloorListPanelOnClicked", "wait");
        Assert.Empty(Host.Errors);
        Run("offline off", "call SystemProjectPanel.BtnOpenStyleListPanelOnClicked", "wait", "call SystemProjectPanel.BtnOpenFloorListPanelOnClicked", "wait");
        var panel = Host.Component<SystemProjectPanel>();
        Assert.True(panel._styleListGridObj.transform.childCount > 0 && panel._floorListGridObj.transform.childCount > 0);
    }

    [Fact]   // M10 on a device with a decimal comma and no dot separator (fr-FR) the list still reads its dot-decimal prices
    public void SystemProjectsListOnACommaCulture()
    {
        SignedIn();
        Host.Load("Menu");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
        try { Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait"); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        Assert.Equal("都市雅居,东方韵味,北欧森林,欧式宫廷,极简公寓,禅意别院,暖阳小屋,古典庄园", Shown("Menu/_systemProjectListGridObj"));
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M10 reload online takes the server's new rows; offline it only tips, filters use the cache and a search may find nothing
    public void SystemProjectsReloadAndOffline()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait", "call SystemProjectPanel.BtnOpenStyleListPanelOnClicked", "wait");
        AddRows("houses", 1, i => new JsonObject { ["itemid"] = "299", ["title"] = "新到方案", ["styleid"] = "3", ["thumb"] = "{ROOT}/files/s299.jpg", ["new_androidmodel"] = "{ROOT}/files/house.uphom" });
        TapPage("SystemProjectList", "2");
        Run("call SystemProjectPanel.BtnReInitSystemProjectList", "wait");
        Assert.Equal("1* 2", Pages("SystemProjectList"));
        TapPage("SystemProjectList", "2");
        Assert.Contains("新到方案", Shown("Menu/_systemProjectListGridObj"));

        var panel = Host.Component<SystemProjectPanel>();
        Run("offline on", "call SystemProjectPanel.BtnReInitSystemProjectList");
        Assert.True(panel._unInternetTipsObj.activeSelf);
        Run("tap _styleListGridObj/3", "wait");
        Assert.Equal("都市雅居,东方韵味,极简公寓,新到方案", Shown("Menu/_systemProjectListGridObj"));
        Run("type _inputSearchSystemProjectObj 没有这个", "call SystemProjectPanel.InputSearchSystemProjectOnSubmited", "wait");
        Assert.Equal("", Shown("Menu/_systemProjectListGridObj"));
        Assert.Equal("", Pages("SystemProjectList"));
    }

    [Fact]   // M11 list, pages, scheme XML cached; a cached XML whose MD5 changed is fetched again, its thumbnail kept
    public void SampleHomeSchemesCacheTheirXml()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call ModelHouseProjectPanel.BtnModelHouseProjectPanelOnClicked", "wait");
        var shown = Shown("Menu/_modelHouseProjectListGridObj", "_lblAreaNameObj");
        Assert.Equal(8, shown.Split(',').Length);
        Assert.Equal("1* 2", Pages("ModelHouseProjectList"));
        var plan = File.ReadAllText(Persistent("ModelHouseProject/901.xml"));
        Assert.StartsWith("<?xml", plan);
        Assert.True(File.Exists(Persistent("ModelHouseProject/908.xml")) && File.Exists(Persistent("ModelHouseProject/901.png")));

        TapPage("ModelHouseProjectList", "2");
        Assert.Equal(new[] { "909", "910", "911", "912" }, Regex.Matches(Run("show Menu/_modelHouseProjectListGridObj"), "^  (\\d+) \\[input \"样板间", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(x => x));
        Assert.Equal("1 2*", Pages("ModelHouseProjectList"));

        File.WriteAllText(Persistent("ModelHouseProject/901.xml"), "<Data/>");   // an older scheme
        var thumb = new Texture2D(2, 2).EncodeToPNG();
        File.WriteAllBytes(Persistent("ModelHouseProject/901.png"), thumb);
        TapPage("ModelHouseProjectList", "1");
        Assert.Equal(plan, File.ReadAllText(Persistent("ModelHouseProject/901.xml")));
        Assert.Equal(thumb, File.ReadAllBytes(Persistent("ModelHouseProject/901.png")));
        Assert.Contains("[image 2x2]", Run("show Menu/_modelHouseProjectListGridObj/901"));

        // page 2 tapped while page 1's schemes are still downloading: their rows stay off page 2
        foreach (var f in Directory.GetFiles(Persistent("ModelHouseProject"), "90?.xml")) File.Delete(f);
        Host.Tap(Host.Find("ModelHouseProjectList/_pagePanelObj").transform.Cast<Transform>().First(t => t.GetComponentInChildren<UILabel>().text == "1").gameObject);
        TapPage("ModelHouseProjectList", "2");
        Assert.Equal(new[] { "909", "910", "911", "912" }, Regex.Matches(Run("show Menu/_modelHouseProjectListGridObj"), "^  (\\d+) \\[input \"样板间", RegexOptions.Multiline).Select(m => m.Groups[1].Value).OrderBy(x => x));
        Assert.True(File.Exists(Persistent("ModelHouseProject/901.xml")));   // still cached
    }

    [Fact]   // M11 offline: the schemes come from the cached rows and files
    public void SampleHomeSchemesOffline()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call ModelHouseProjectPanel.BtnModelHouseProjectPanelOnClicked", "wait", "offline on");
        Host.Load("Menu");
        Run("call ModelHouseProjectPanel.BtnModelHouseProjectPanelOnClicked", "wait");
        Assert.Equal(8, Shown("Menu/_modelHouseProjectListGridObj", "_lblAreaNameObj").Split(',').Length);
        Assert.Equal("1* 2", Pages("ModelHouseProjectList"));
    }

    [Fact]   // page bars with many pages: the middle layout offers the last page; the last page is marked when shown
    public void PageBarsOfferAndMarkTheLastPage()
    {
        AddRows("houses", 92, i => new JsonObject { ["itemid"] = (3000 + i).ToString(), ["title"] = "方案" + i, ["styleid"] = "1", ["thumb"] = "{ROOT}/files/t.jpg", ["new_androidmodel"] = "{ROOT}/files/house.uphom" });
        AddRows("schemes", 140, i => new JsonObject { ["itemid"] = (4000 + i).ToString(), ["companyid"] = "1", ["title"] = "样板" + i, ["thumb"] = "{ROOT}/files/t.jpg", ["fileurl"] = "{ROOT}/files/plan.xml", ["areaname"] = "广州" });
        SignedIn();
        Host.Load("Menu");
        Run("call SystemProjectPanel.BtnSystemProjectPanelOnClicked", "wait");   // 104 rows: 13 pages
        Assert.Equal("1* 2 3 4 5 6 7 8 ... 13", Pages("SystemProjectList"));
        TapPage("SystemProjectList", "6");
        Assert.Equal("1 ... 2 3 4 5 6* 7 ... 13", Pages("SystemProjectList"));
        TapPage("SystemProjectList", "13");
        Assert.Equal("1 ... 6 7 8 9 10 11 12 13*", Pages("SystemProjectList"));

        Run("call ModelHouseProjectPanel.BtnModelHouseProjectPanelOnClicked", "wait");   // 152 rows: 19 pages
        TapPage("ModelHouseProjectList", "19");
        Assert.Equal("1 ... " + string.Join(" ", Enumerable.Range(4, 15)) + " 19*", Pages("ModelHouseProjectList"));
        Assert.Equal(8, Shown("Menu/_modelHouseProjectListGridObj", "_lblAreaNameObj").Split(',').Length);
    }
}
