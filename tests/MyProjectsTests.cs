// M2-M7: the Menu scene's own projects (list, pager, offline cache and upload, filters, search with
// rename and copy), project classes (editor, drag to reorder, move a project into a class) and sharing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using UnityEngine;
using Xunit;

public class MyProjectsTests : JobTest
{
    const string Grid = "Menu/_menuMainProjectGridObj", SearchGrid = "Menu/_searchMenuMainProjectGridObj", Xml = "<project><surface id=\"1\" material=\"7\" /></project>";

    string Local(string name) => Path.Combine(Application.persistentDataPath, "MyProject", "1", name);
    /// <summary>A project saved on this device by the viewer (MyProject/&lt;UserId&gt;/&lt;id&gt;.xml and .png).</summary>
    void SavedHere(string id)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Local(id)));
        File.WriteAllText(Local(id + ".xml"), Xml);
        File.WriteAllBytes(Local(id + ".png"), Store.Blank);
    }
    List<string> Titles(string grid = Grid) => Run("show " + grid).Split('\n').Where(l => l.Contains("_lblTitle")).Select(l => l.Split('"')[1]).ToList();
    string Pager() => string.Join(" ", Host.Find("MenuMainProjectList/_pagePanelObj").transform.Cast<Transform>()
        .Select(t => t.GetComponentInChildren<UILabel>().text + (t.GetComponents<UIToggle>().Any(g => g.value) ? "*" : "")));
    void TapPage(string label) { Host.Tap(Host.Find("MenuMainProjectList/_pagePanelObj").transform.Cast<Transform>().First(t => t.GetComponentInChildren<UILabel>().text == label).gameObject); Run("wait"); }
    IEnumerable<JsonObject> Rows(string table) => Table(table).OfType<JsonObject>();
    JsonObject House(string id) => Rows("houses").First(h => (string)h["itemid"] == id);
    List<Dictionary<string, object>> Cache() => ((List<object>)MiniJSON.Json.Deserialize(PlayerPrefs.GetString("MyProjectes_1"))).Cast<Dictionary<string, object>>().ToList();
    void ToggleSearch()
    {
        Run("tap BtnSearchToggle", "call ToggleButton.BtnToggleOnClicked", "call Menu.BtnSearchToggleOnClicked BtnSearchToggle");
    }
    void Search(string text)
    {
        Run("type _searchMyProjectUIObj " + text, "call Menu.SearchMyProjectOnSubmited _searchMyProjectUIObj", "wait");
    }
    int Results() => Host.Find(SearchGrid).transform.Cast<Transform>().Count(t => t.name != "BtnAddNewProject");

    [Fact]   // M2
    public void ListsPagesCachesAndUploadsOfflineProjects()
    {
        SignedIn();
        // an earlier offline run left a new project and a renamed one, and 102 saved here as it is on the server
        PlayerPrefs.SetString("MyProjectes_1", "[{\"itemid\":\"130001\",\"title\":\"离线新方案\",\"state\":\"OfflineNewProject\"},"
            + "{\"itemid\":\"101\",\"title\":\"三居改版\",\"state\":\"OfflineUpdateProject\"},{\"itemid\":\"102\",\"title\":\"新中式四居\"}]");
        foreach (var id in new[] { "130001", "101", "102" }) SavedHere(id);
        Host.Load("Menu");

        var added = Rows("houses").Where(h => (string)h["userid"] == "1" && (string)h["title"] == "方案").ToList();
        Assert.Single(added);
        Assert.Equal("三居改版", (string)House("101")["title"]);
        Assert.False(File.Exists(Local("130001.xml")));
        Assert.Contains("material=\"7\"", File.ReadAllText(Local(added[0]["itemid"] + ".xml")));
        Assert.Equal(new[] { "方案", "三居改版", "新中式四居", "北欧两居", "欧式别墅", "现代复式", "中式茶室", "北欧小户型" }, Titles());
        Assert.Equal("1* 2", Pager());
        Assert.Equal("", Run("show Menu/_uploadingTipObj"));

        TapPage("2");
        Assert.Equal(new[] { "新中式书房", "北欧儿童房", "现代厨房" }, Titles());
        Assert.Equal("1 2*", Pager());

        Run("offline on");
        Host.Load("Menu");   // the list from the cache, on the page left open
        Assert.Equal(new[] { "新中式书房", "北欧儿童房", "现代厨房" }, Titles());
        Assert.Empty(Host.Errors);
    }

    [Fact]   // the page bar past 10 pages: the middle layout offers the last page, the last page is marked, a reload keeps it
    public void PageBarBeyondTenPages()
    {
        var store = Server.Services.GetRequiredService<Store>();
        lock (store)
        {
            // all unclassified: the list is the same whether or not the class bar's default class has arrived when it is asked for
            foreach (var h in store.Rows("houses")) h["classid"] = "";
            for (int i = 0; i < 100; i++)
                store.T("houses").Add(new JsonObject { ["itemid"] = (5000 + i).ToString(), ["userid"] = "1", ["title"] = "方案" + i, ["new_androidmodel"] = "{ROOT}/files/house.uphom" });
        }
        SignedIn();
        Host.Load("Menu");
        Assert.Equal("1* 2 3 4 5 6 7 8 ... 14", Pager());
        TapPage("6");
        Assert.Equal("1 ... 2 3 4 5 6* 7 ... 14", Pager());
        TapPage("14");
        Assert.Equal("1 ... 7 8 9 10 11 12 13 14*", Pager());
        var last = Enumerable.Range(92, 8).Select(i => "方案" + i).ToList();
        Assert.Equal(last, Titles());
        Host.Load("Menu");   // back to the menu on page 14
        Assert.Equal(last, Titles());
        Assert.Equal("1 ... 7 8 9 10 11 12 13 14*", Pager());
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M3
    public void FiltersByStyleOrderFloorBrandAndClass()
    {
        SignedIn();
        Host.Load("Menu");
        const string Class = "Menu/_menuMainClassGridObj/btn_project_class(Clone)#";   // 未分类 客厅 卧室
        TapPage("2");
        Run("tap " + Class + "1", "wait");   // chosen on page 2: its one project on page 1
        Assert.Equal(new[] { "欧式客厅" }, Titles());
        Assert.Equal("1*", Pager());
        Run("tap " + Class + "0", "wait");   // the default class: the unclassified projects too
        Assert.Equal(new[] { "现代简约三居", "新中式四居", "北欧两居", "欧式别墅", "现代复式", "中式茶室", "北欧小户型", "新中式书房" }, Titles());
        Assert.Equal("1* 2", Pager());
        Run("call Menu.BtnOpenStyleListPanelOnClicked", "wait", "tap _styleListGridObj/4", "wait");
        var menu = Host.Component<Menu>();
        Assert.Equal("北欧", menu._btnOpenStylePanelObj.GetComponent<UILabel>().text);
        Assert.Equal(new[] { "北欧两居", "北欧小户型", "北欧儿童房", "现代厨房" }, Titles());
        Assert.Equal("", Run("show Menu/_styleListPanelObj"));

        Run("call Menu.BtnOpenOrderListPanelOnClicked", "call Menu.BtnSellectOrderIdOnClicked _orderListPanelObj/2", "wait");   // most viewed first
        Assert.Equal("最热", menu._btnOpenOrderPanelObj.GetComponent<UILabel>().text);
        Assert.Equal(new[] { "现代厨房", "北欧儿童房", "北欧小户型", "北欧两居" }, Titles());

        Run("call Menu.BtnOpenFloorListPanelOnClicked", "wait", "tap _floorListGridObj/3", "wait");
        Assert.Equal("复式", menu._btnOpenFloorPanelObj.GetComponent<UILabel>().text);
        Assert.Equal(new[] { "现代厨房", "北欧两居" }, Titles());

        Run("call Menu.BtnOwnerMenuProjectOnClicked Menu/103", "wait");   // own brand (优家墙饰, brand 103)
        Assert.Equal(new[] { "北欧两居" }, Titles());

        Run("tap " + Class + "2", "wait");   // 卧室 holds no 北欧 project
        Assert.Empty(Titles());
        Run("tap " + Class + "0", "wait");
        Assert.Equal(new[] { "北欧两居" }, Titles());   // reloaded from the server with the filters chosen
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M4: the search's page bar past 18 pages marks its last page when that page is shown
    public void SearchPageBarMarksTheLastPage()
    {
        var store = Server.Services.GetRequiredService<Store>();
        lock (store)
            for (int i = 0; i < 150; i++)
                store.T("houses").Add(new JsonObject { ["itemid"] = (5000 + i).ToString(), ["userid"] = "1", ["title"] = "方案" + i, ["new_androidmodel"] = "{ROOT}/files/house.uphom" });
        SignedIn();
        Host.Load("Menu");
        ToggleSearch();
        Search("方案");   // 150 found: 19 pages
        Host.Tap(Host.Find("SearchMenuMainProjectList/_pagePanelObj").transform.Cast<Transform>().First(t => t.GetComponentInChildren<UILabel>().text == "19").gameObject);
        Run("wait");
        Assert.Contains("BtnPage(Clone) [label \"19\"] [on]", Run("show SearchMenuMainProjectList"));
    }

    [Fact]   // M4, with an empty persistent folder: the listed projects' files are fetched
    public void SearchesRenamesAndCopiesOnline()
    {
        SignedIn();
        Host.Load("Menu");
        ToggleSearch();
        Search("北欧");
        var found = Run("show " + SearchGrid);
        foreach (var t in new[] { "103 [input \"北欧两居\"]", "107 [input \"北欧小户型\"]", "111 [input \"北欧儿童房\"]" }) Assert.Contains(t, found);
        Assert.Contains("_pagePanelObj\n    BtnPage(Clone) [label \"1\"] [on]", Run("show SearchMenuMainProjectList"));

        Run("type " + SearchGrid + "/103 北欧两居（改）", "wait");
        Assert.Equal("北欧两居（改）", (string)House("103")["title"]);
        Run("type " + SearchGrid + "/107 北欧 & 小户型", "wait");   // a title with a space and '&' reaches the server whole
        Assert.Equal("北欧 & 小户型", (string)House("107")["title"]);
        Run("tap " + SearchGrid + "/103/BtnCopyProject", "wait");
        var copy = Rows("houses").Single(h => (string)h["userid"] == "1" && (string)h["title"] == "方案");
        Assert.Equal(new System.Net.Http.HttpClient().GetStringAsync(Root + "/files/plan.xml").Result, File.ReadAllText(Path.Combine(Dir, "server", "files", ((string)copy["fileurl"]).Split('/').Last())));
        Assert.Equal("", Run("show Menu/_uploadingTipObj"));

        Search("不存在");   // no match: no results
        Assert.Equal(0, Results());
        ToggleSearch();
        Assert.Equal(new[] { "方案", "现代简约三居", "新中式四居", "北欧两居（改）" }, Titles().Take(4));
        Assert.Empty(Host.Errors);
    }

    [Fact]   // the offline branches of rename and copy: the cache stays a valid list, the edits are marked for upload, the copy is listed; the next online start uploads them
    public void RenamesAndCopiesOffline()
    {
        SignedIn();
        Host.Load("Menu");   // online: the listed projects' files are fetched
        Run("offline on");
        ToggleSearch();
        Search("北欧小");
        Run("type " + SearchGrid + "/107 小户型改", "tap " + SearchGrid + "/107/BtnCopyProject", "wait");
        var cache = Cache();
        Assert.Equal(11, cache.Count);
        var renamed = cache.Single(p => (string)p["itemid"] == "107");
        Assert.Equal(("小户型改", "OfflineUpdateProject"), ((string)renamed["title"], (string)renamed["state"]));
        var copy = cache[0];
        Assert.Equal(("小户型改", "OfflineNewProject"), ((string)copy["title"], (string)copy["state"]));
        Assert.Equal(File.ReadAllText(Local("107.xml")), File.ReadAllText(Local(copy["itemid"] + ".xml")));
        Assert.True(File.Exists(Local(copy["itemid"] + ".png")));
        ToggleSearch();
        Assert.Equal("小户型改", Titles()[0]);
        Assert.Equal("", Run("show Menu/_uploadingTipObj"));

        Run("offline off");
        Host.Load("Menu");
        Assert.Equal("小户型改", (string)House("107")["title"]);
        Assert.Equal("", Run("show Menu/_uploadingTipObj"));
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M5
    public void EditsProjectClasses()
    {
        SignedIn();
        Host.Load("Menu");
        const string Ed = "Menu/_menuClassGridObj";
        string Editor() => string.Join(" ", Host.Find(Ed).transform.Cast<Transform>().OrderBy(t => t.name).Select(t => t.GetComponentInChildren<UILabel>().text));
        string Bar() => string.Join(" ", Run("show Menu/_menuMainClassGridObj").Split('\n').Where(l => l.Contains("btn_project_class")).Select(l => l.Split('"')[1]));
        Run("call Menu_Class.BtnClassesEditorOnClicked");
        Assert.Equal("未分类 客厅 卧室", Editor());

        Run("call Menu_Class.BtnAddNewProjectClassOnClicked", "type _inputNewProjectClassNameObj", "call Menu_Class.BtnAddNewProjectComfirmOnClicked", "wait");
        Assert.NotEqual("", Run("show Menu/_addNewProjectPanelObj"));   // an empty name is refused: still adding
        Run("type _inputNewProjectClassNameObj 书房", "call Menu_Class.BtnAddNewProjectComfirmOnClicked", "wait");
        Assert.Equal("", Run("show Menu/_addNewProjectPanelObj"));
        Assert.Equal("未分类 客厅 卧室 书房", Editor());
        Assert.Equal("未分类 客厅 卧室 书房", Bar());

        Run("point " + Ed + "/3", "drag " + Ed + "/1 0 -200");   // 客厅 dropped on 书房: after 卧室
        Run("point " + Ed + "/1", "drag " + Ed + "/3 0 200");    // 书房 dropped on 卧室: before it
        Assert.Equal("未分类 书房 卧室 客厅", Editor());
        Assert.NotEqual("", Run("show Menu/_btnProjectClassOrderSaveObj"));
        Run("call Menu_Class.BtnUpdateProjectClassOrderOnClicked", "wait");
        Assert.Equal("未分类 书房 卧室 客厅", Bar());
        Assert.Equal("", Run("show Menu/_menuClassPanelObj"));

        Run("call Menu_Class.BtnClassesEditorOnClicked", "tap " + Ed + "/1/_btnDeleteObj", "wait");
        Assert.Equal("未分类 卧室 客厅", Editor());
        Assert.Equal("未分类 卧室 客厅", Bar());
        Assert.DoesNotContain(Rows("classes"), c => (string)c["classname"] == "书房");
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M5: classes made offline are uploaded once on the next online start; class names with a space or '&' reach the server whole
    public void UploadsOfflineClassesOnceAndKeepsNamesWhole()
    {
        SignedIn();
        PlayerPrefs.SetString("MyProjectesClasses_1", "[{\"id\":\"1\",\"classname\":\"未分类\",\"listorder\":\"0\",\"state\":\"Normal\"},"
            + "{\"id\":\"\",\"classname\":\"书房\",\"listorder\":\"1\",\"state\":\"OfflineNewProjectClass\"}]");
        Host.Load("Menu");
        string Bar() => string.Join(" ", Run("show Menu/_menuMainClassGridObj").Split('\n').Where(l => l.Contains("btn_project_class")).Select(l => l.Split('"')[1]));
        Assert.Equal("未分类 客厅 卧室 书房", Bar());
        Assert.Single(Rows("classes"), c => (string)c["classname"] == "书房");
        Assert.DoesNotContain("OfflineNewProjectClass", PlayerPrefs.GetString("MyProjectesClasses_1"));

        Run("call Menu_Class.BtnClassesEditorOnClicked", "call Menu_Class.BtnAddNewProjectClassOnClicked", "type _inputNewProjectClassNameObj 书房 & 茶室", "call Menu_Class.BtnAddNewProjectComfirmOnClicked", "wait");
        Assert.Contains(Rows("classes"), c => (string)c["classname"] == "书房 & 茶室");
        Assert.Equal("未分类 客厅 卧室 书房 书房 & 茶室", Bar());
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M2, M5: a start without network before any project, class, style or floor list was stored shows empty lists
    public void OfflineStartBeforeAnyListWasStored()
    {
        SignedIn();
        Run("offline on");
        Host.Load("Menu");
        Assert.Empty(Titles());
        Run("call Menu_Class.BtnClassesEditorOnClicked", "call Menu.BtnOpenStyleListPanelOnClicked", "call Menu.BtnOpenFloorListPanelOnClicked");
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M6
    public void MovesAProjectIntoAClass()
    {
        SignedIn();
        Host.Load("Menu");
        ToggleSearch();
        Search("三居");
        Run("tap " + SearchGrid + "/101/BtnProjectClassManage");
        Assert.NotEqual("", Run("show Menu/_projectClassChooseObj"));
        Assert.Contains("2 [label \"卧室\"]", Run("show Menu/_projectClassChooseGridObj"));
        Run("tap Menu/_projectClassChooseGridObj/2", "wait");
        Assert.Equal("3", (string)House("101")["classid"]);
        Assert.Equal("", Run("show Menu/_projectClassChooseObj"));
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M7, with the server's refusal of a second share and the offline tip
    public void SharesAProjectAsASample()
    {
        SignedIn();
        Host.Load("Menu");
        ToggleSearch();
        Search("三居");
        int schemes = Rows("schemes").Count();
        Run("tap " + SearchGrid + "/101/BtnShareProject", "call Menu.BtnShareProjectCancelOnClicked", "wait");
        Assert.Equal("", Run("show Menu/_shareProjectComfirmTipObj"));
        Assert.Equal(schemes, Rows("schemes").Count());
        Run("tap " + SearchGrid + "/101/BtnShareProject");
        Assert.NotEqual("", Run("show Menu/_shareProjectComfirmTipObj"));
        Run("call Menu.BtnShareProjectComfirmOnClicked", "wait");
        Assert.Contains("[label \"分享方案成功\"]", Run("show Menu/_resultTipObj"));
        Assert.Contains(Rows("schemes"), s => (string)s["fromid"] == "101");
        Run("tap " + SearchGrid + "/101/BtnShareProject", "call Menu.BtnShareProjectComfirmOnClicked", "wait");
        Assert.Contains("[label \"该方案已经分享过了\"]", Run("show Menu/_resultTipObj"));
        Run("offline on", "tap " + SearchGrid + "/101/BtnShareProject", "call Menu.BtnShareProjectComfirmOnClicked");
        Assert.NotEqual("", Run("show Menu/_unInternetObj"));
        Assert.Empty(Host.Errors);
    }
}
