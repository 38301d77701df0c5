// M13-M16, L6, L7: products, samples, seller orders, opening a house from its tile, the stand-alone house
// list and the 18-slot product page bar, run from the Player against the server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ProductsTests : JobTest
{
    /// <summary>
    /// The product tile grid and the page button bar under the product list.
    /// </summary>
    const string Tiles = "MenuProduct/_furnitureListGridObj", Bar = "MenuProductList/_pagePanelObj";

    /// <summary>The label texts under an object as the screen shows them; a label on a toggled-on object is put in brackets.</summary>
    string Labels(string path) => string.Join(" ", Run("show " + path).Split('\n').Where(l => l.Contains("[label \""))
        .Select(l => { var t = l.Split('"')[1]; return l.Contains("] [on]") ? "[" + t + "]" : t; }));
    /// <summary>
    /// activeInHierarchy counts an object as hidden when any of its parents is hidden.
    /// </summary>
    bool Shown(string path) => Host.Find(path).activeInHierarchy;
    string Persistent(string path) => Path.Combine(Application.persistentDataPath, path);

    /// <summary>A catalogue of n products of category 22 that an earlier run cached (the offline source).</summary>
    void CachedCatalogue(int n)
    {
        PlayerPrefs.SetString("MaterialCategory_21", "[{\"catid\":\"22\",\"catname\":\"墙面\"}]");
        // The product list key is "FurnitureMaterial" followed by the category id, as the
        // FurnitureMaterial24 check in the first test also shows.
        PlayerPrefs.SetString("FurnitureMaterial22", "[" + string.Join(",", Enumerable.Range(1, n).Select(i =>
            $"{{\"catid\":\"31\",\"itemid\":\"{1000 + i}\",\"title\":\"产品{i}\",\"thumb\":\"{Root}/files/c{i}.jpg\",\"thumb_md5\":\"\",\"new_androidmodel\":\"\",\"content\":\"\",\"seriesid\":\"1\"}}")) + "]");
    }

    [Fact]
    public void ProductsByCategorySeriesAndPageWithFavouriteAndDetailPictures()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call MenuProduct.BtnProductOnClicked", "wait");
        Assert.True(Shown("Menu/_productPanleObj"));
        Assert.Equal("墙面 地面", Labels("MenuProduct/_materialCategoryObj"));
        Assert.Equal("全部 简约系列 田园系列 艺术系列", Labels("MenuProduct/_materialSeriesObj"));
        Assert.Equal("米白墙纸 浅灰墙纸 碎花墙纸 条纹墙纸 木纹墙纸 星空墙纸 乳白涂料 雾蓝涂料", Labels(Tiles));
        // Ten wall products at 8 a page make two pages. The bracket marks the page that is toggled
        // on.
        Assert.Equal("[1] 2", Labels(Bar));
        // Clone indices count from 0, so #1 is the second page button.
        Run("tap " + Bar + "/BtnPage(Clone)#1", "wait");
        Assert.Equal("暖黄涂料 艺术肌理", Labels(Tiles));
        Assert.Equal("1 [2]", Labels(Bar));
        Run("tap MenuProduct/_materialSeriesObj/BtnMaterialSeries(Clone)#2", "wait");   // 艺术系列
        Assert.Equal("乳白涂料 雾蓝涂料 暖黄涂料 艺术肌理", Labels(Tiles));
        // BtnAll clears the series filter and returns to page 1.
        Run("tap MenuProduct/_materialSeriesObj/BtnAll", "wait");
        Assert.Equal("[1] 2", Labels(Bar));
        Run("tap MenuProduct/_materialCategoryObj/BtnMaterialCategory(Clone)#1", "wait");   // 地面
        Assert.Equal("全部 原木系列 石材系列", Labels("MenuProduct/_materialSeriesObj"));
        Assert.StartsWith("橡木地板 胡桃木地板", Labels(Tiles));
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("FurnitureMaterial24")));   // cached for offline

        var tile = Tiles + "/ProductGrid(Clone)";
        // For each of the first two tiles, the favourite toggle is tapped and its handler is
        // called.
        foreach (var t in new[] { tile, tile + "#1" }) Run($"tap {t}/_btnFavorObj", $"call {t}:ProductGridInfo.BtnFavorOnClicked", "wait");
        // A product favourite is stored with kind "material"; the first floor tile is product 311.
        Assert.Contains(Table("favorites"), f => (string)f["kind"] == "material" && (string)f["infoid"] == "311" && (string)f["userid"] == "1");
        Run("tap MenuProduct/_materialCategoryObj/BtnMaterialCategory(Clone)#1", "wait");   // listed again: the stored favourites are on
        // Exactly two favourite toggles are on after the list is rebuilt.
        Assert.Equal(2, Run("show " + Tiles).Split('\n').Count(l => l.Contains("_btnFavorObj [on]")));
        Run($"tap {tile}/_btnFavorObj", $"call {tile}:ProductGridInfo.BtnFavorOnClicked", "wait");   // one tap removes it
        Assert.DoesNotContain(Table("favorites"), f => (string)f["kind"] == "material" && (string)f["infoid"] == "311");
        // Turns the favourite back on, so the test ends with both tiles as favourites.
        Run($"tap {tile}/_btnFavorObj", $"call {tile}:ProductGridInfo.BtnFavorOnClicked", "wait");

        Run($"call {tile}:ProductGrid.BtnFurnitureDetailOnClicked", "wait");
        // Two detail pictures appear one under the other. The menu camera is hidden while the
        // detail is open.
        Assert.Contains("ProductDetailImg(Clone) [image 4x4]\n    ProductDetailImg(Clone) [image 4x4]", Run("show UIProductDetail"));
        Assert.False(Shown("MenuProduct/Camera"));
        // Detail pictures are cached under ProductDetail as d<itemid>_<n>.jpg.
        Assert.True(File.Exists(Persistent("ProductDetail/d311_2.jpg")));
        Run("call UIProductDetail.BtnCloseProductDetailOnClicked", "wait");
        Assert.False(Shown("UIProductDetail"));
        Assert.True(Shown("MenuProduct/Camera"));
        Run($"call {tile}:ProductGridInfo.BtnFurnitureDetailOnClicked", "wait");   // the tile's other detail button
        // Reopening the detail from the second button leaves exactly two pictures, with none kept
        // from the first opening.
        Assert.Equal(2, Host.Find("UIProductDetail/_contentObj").transform.childCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OfflineCatalogueOfManyPagesOffersAndMarksEveryPage()
    {
        SignedIn();
        CachedCatalogue(200);   // 25 pages of 8
        Host.Load("Menu");
        Run("offline on", "call MenuProduct.BtnProductOnClicked", "wait");
        // With 25 pages the bar shows pages 1 to 8, an ellipsis and the last page. The ellipses
        // are BtnPage clones too, so they take up indices.
        Assert.Equal("[1] 2 3 4 5 6 7 8 ... 25", Labels(Bar));
        // In "[1] 2 3 4 5 6 7 8 ... 25", index 4 is page 5, which gives the centred layout around
        // 5.
        Run("tap " + Bar + "/BtnPage(Clone)#4", "wait");
        Assert.Equal("1 ... 2 3 4 [5] 6 7 ... 25", Labels(Bar));
        // In "1 ... 2 3 4 [5] 6 7 ... 25", index 9 is page 25.
        Run("tap " + Bar + "/BtnPage(Clone)#9", "wait");
        Assert.Equal("1 ... 18 19 20 21 22 23 24 [25]", Labels(Bar));
        // Page 25 starts at product (25 - 1) × 8 + 1 = 193.
        Assert.StartsWith("产品193 ", Labels(Tiles));

        // offline, a favourite is refused: the notice shows and the toggle goes back off
        var tile = Tiles + "/ProductGrid(Clone)";
        // Offline, the favourite call shows the tile's notice and turns the toggle back off.
        Run($"tap {tile}/_btnFavorObj", $"call {tile}:ProductGridInfo.BtnFavorOnClicked");
        Assert.True(Shown(tile + "/_unInternetObj"));
        Assert.Contains("_btnFavorObj [off]", Run("show " + tile));

        // L7: the 18-slot twin offers the last page in its middle layout, and its button opens that page
        var twin = Host.Component<MenuMaterialGridUIControl>();
        twin._productData = Host.Component<MenuProduct>()._productData;   // nothing in the code hands it a list
        Run("call MenuMaterialGridUIControl.Init 9");
        // The 18 slots are 1, an ellipsis, 14 pages (5 to 18), another ellipsis and 25.
        Assert.Equal("1 ... 5 6 7 8 9 10 11 12 13 14 15 16 17 18 ... 25", Labels("MenuMaterialGridUIControl/_pagePanelObj"));
        // Index 17 is the last slot, page 25, so the product grid moves to that page.
        Run("tap MenuMaterialGridUIControl/_pagePanelObj/BtnPage(Clone)#17", "wait");
        Assert.StartsWith("产品193 ", Labels(Tiles));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MaterialGridPageBarOpensAProductPage()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call MenuProduct.BtnProductOnClicked", "wait");
        Host.Component<MenuMaterialGridUIControl>()._productData = Host.Component<MenuProduct>()._productData;   // nothing in the code hands it a list
        Run("call MenuMaterialGridUIControl.Init 1");
        // With only two pages the bar shows both with no ellipsis.
        Assert.Equal("1 2", Labels("MenuMaterialGridUIControl/_pagePanelObj"));
        // Index 1 is page 2, so the product grid and its own bar move to page 2.
        Run("tap MenuMaterialGridUIControl/_pagePanelObj/BtnPage(Clone)#1", "wait");
        Assert.Equal("暖黄涂料 艺术肌理", Labels(Tiles));
        Assert.Equal("1 [2]", Labels(Bar));
    }

    [Fact]
    public void SamplesPagesGalleryZoomSwipeAndPinch()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call MenuSample.BtnProductOnClicked", "wait");
        Assert.True(Shown("Menu/_samplePanleObj"));
        Assert.Equal("实景案例1 实景案例2 实景案例3 实景案例4 实景案例5 实景案例6 实景案例7 实景案例8", Labels("MenuSample/_furnitureListGridObj"));
        Run("tap SampleList/_pagePanelObj/BtnPage(Clone)#1", "wait");
        // Twelve samples at 8 a page leave four on page 2.
        Assert.Equal("实景案例9 实景案例10 实景案例11 实景案例12", Labels("MenuSample/_furnitureListGridObj"));
        Assert.Equal("1 [2]", Labels("SampleList/_pagePanelObj"));

        Run("tap MenuSample/_furnitureListGridObj/SampleGrid(Clone)#1", "wait");   // 实景案例10: three pictures
        var gallery = Host.Find("SampleDetail/Content").transform;
        Assert.Equal(3, gallery.childCount);
        Assert.False(Shown("MenuSample/_uguiCamObj"));
        // Gallery pictures are cached under Sample as sa<id>_<n>.jpg.
        Assert.True(File.Exists(Persistent("Sample/sa960_2.jpg")));
        Run("call SampleDetail/Content/SampleImg(Clone):SampleImg.BtnDetailOnClicked", "wait");
        var zoom = Host.Component<SampleDetailScaleControl>();
        Assert.True(zoom.gameObject.activeSelf);
        // A swipe of 300 pixels to the side moves the zoom view to index 1, the second picture.
        Run("swipe 300 0");
        Assert.Equal(1, zoom._currentIndex);
        // The zoom view reuses the gallery's texture object rather than loading it again.
        Assert.Same(gallery.GetChild(1).GetComponent<UnityEngine.UI.RawImage>().texture, Host.Find("SampleDetailScale/ScalePanel/Content/SampleDetailScaleImg(Clone)").GetComponent<UnityEngine.UI.RawImage>().texture);
        Run("pinch 150");
        // The scale is compared to 3 decimal places.
        Assert.Equal(2.5f, zoom._scalePanelObj.transform.localScale.x, 3);
        Run("call SampleDetailScale.BtnCloseProductDetailOnClicked", "call MenuSample.BtnCloseSampleDetailOnClicked", "wait");
        Assert.False(Shown("SampleDetailScale"));
        Assert.False(Shown("SampleDetail"));
        // Closing the detail empties the gallery and shows the sample camera again.
        Assert.Equal(0, gallery.childCount);
        Assert.True(Shown("MenuSample/_uguiCamObj"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SampleBarOffersAndMarksTheLastPage()
    {
        SignedIn();
        Host.Load("Menu");
        Host.Component<SampleList>()._perNumber = 1;   // a page a sample: 12 pages
        Run("call MenuSample.BtnProductOnClicked", "wait");
        // With one sample a page, the bar follows the same layouts as the product bar: index 4 is
        // page 5, and index 9 in the centred layout is the last page, 12.
        Assert.Equal("[1] 2 3 4 5 6 7 8 ... 12", Labels("SampleList/_pagePanelObj"));
        Run("tap SampleList/_pagePanelObj/BtnPage(Clone)#4", "wait");
        Assert.Equal("1 ... 2 3 4 [5] 6 7 ... 12", Labels("SampleList/_pagePanelObj"));
        Run("tap SampleList/_pagePanelObj/BtnPage(Clone)#9", "wait");
        Assert.Equal("1 ... 5 6 7 8 9 10 11 [12]", Labels("SampleList/_pagePanelObj"));
        Assert.Equal("实景案例12", Labels("MenuSample/_furnitureListGridObj"));
    }

    [Fact]
    public void SellerOrdersGroupedWithSumsProductDetailAndDelete()
    {
        SignedIn();
        Host.Load("Menu");
        Run("call SellerOrder.BtnOrderListOnClicked", "wait");
        var rows = "SellerOrder/_orderListGridObj/OrderGrid(Clone)";   // order number, date, buyer, mobile, count, amount
        // Labels read order number, date, buyer, mobile, count and amount. The amounts print as
        // 208.5 and 60, with no trailing zeros.
        Assert.Matches("^202405010001 .+ 张先生 13900000001 3 208.5$", Labels(rows + "#0"));
        Assert.Matches("^202405030002 .+ 李女士 13900000002 3 60$", Labels(rows + "#1"));
        Assert.Equal(2, Host.Find(rows + "#0/_orderGridProductImgGridObj").transform.childCount);

        var img = "SellerOrder/_orderListGridObj/OrderGrid(Clone)#0/_orderGridProductImgGridObj/OrderGridProductImg(Clone)";
        Run($"call {img}:OrderGridProductImg.BtnFurnitureDetailOnClicked", "wait");   // product 301: two pictures
        Assert.True(Shown("UIProductDetail"));
        Assert.Equal(2, Host.Find("UIProductDetail/_contentObj").transform.childCount);
        Run("call UIProductDetail.BtnCloseProductDetailOnClicked");

        // Deleting removes the first order from the screen and from the table, and the second
        // order stays.
        Run("tap SellerOrder/_orderListGridObj/OrderGrid(Clone)#0/_btnDeleteOrder", "wait");
        Assert.DoesNotContain("202405010001", Run("show SellerOrder"));
        Assert.DoesNotContain(Table("orders"), o => (string)o["order_num"] == "202405010001");
        Assert.Contains(Table("orders"), o => (string)o["order_num"] == "202405030002");
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OfflineOrdersAndTheirProductDetailComeFromTheCache()
    {
        SignedIn();
        Host.Load("Menu");
        var img = "SellerOrder/_orderListGridObj/OrderGrid(Clone)#1/_orderGridProductImgGridObj/OrderGridProductImg(Clone)";
        // An online visit caches the order list and the detail of product 305. The offline steps
        // below read these copies.
        Run("call SellerOrder.BtnOrderListOnClicked", "wait", $"call {img}:OrderGridProductImg.BtnFurnitureDetailOnClicked", "wait", "call UIProductDetail.BtnCloseProductDetailOnClicked", "wait");
        Run("offline on", "call SellerOrder.BtnOrderListOnClicked", "wait");
        Assert.Matches("^202405010001 .+ 张先生 13900000001 3 208.5$", Labels("SellerOrder/_orderListGridObj/OrderGrid(Clone)#0"));
        Run($"call {img}:OrderGridProductImg.BtnFurnitureDetailOnClicked", "wait");   // product 305, fetched online before
        Assert.Contains("ProductDetailImg(Clone) [image 4x4]\n    ProductDetailImg(Clone) [image 4x4]", Run("show UIProductDetail"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SellerOrderSumsOnACommaCultureAndAnEmptyOfflineCopy()
    {
        SignedIn();
        Host.Load("Menu");
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a device that writes 208,5
        try
        {
            Run("call SellerOrder.BtnOrderListOnClicked", "wait");
            // The sum uses the current culture's decimal comma both online and when read from the
            // offline copy.
            Assert.Matches(" 3 208,5$", Labels("SellerOrder/_orderListGridObj/OrderGrid(Clone)#0"));
            Run("offline on", "call SellerOrder.BtnOrderListOnClicked", "wait");
            Assert.Matches(" 3 208,5$", Labels("SellerOrder/_orderListGridObj/OrderGrid(Clone)#0"));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

        Run("pref OrderList []", "call SellerOrder.BtnOrderListOnClicked", "wait");   // the copy a seller with no orders gets: an empty array
        // An empty array gives an empty grid without errors.
        Assert.Equal(0, Host.Find("SellerOrder/_orderListGridObj").transform.childCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OpensAHouseFromItsTile()
    {
        SignedIn();
        Host.Load("Menu");
        var tile = "Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)";
        Assert.StartsWith("HouseModelGrid(Clone) [image 4x4]\n  _lblTitle [label \"现代简约三居\"]\n  _stateObj", Run("show " + tile));   // thumbnail, update flag
        // The tile thumbnail is cached under HouseMainImg as <itemid>.png.
        Assert.True(File.Exists(Persistent("HouseMainImg/101.png")));
        // A house favourite is stored with kind "exhibit".
        Run($"tap {tile}/_btnFavorObj", $"call {tile}:HouseModelGrid.BtnFavorOnClicked", "wait");
        Assert.Contains(Table("favorites"), f => (string)f["kind"] == "exhibit" && (string)f["infoid"] == "101");

        // The first call downloads house 101 and the shared scenery 40 but stays on Menu, with the
        // update and download markers hidden. The second call opens Main.
        Run($"call {tile}:HouseModelGrid.BtnDownloadModelFromServe {tile}", "wait");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.True(File.Exists(Persistent("Model/101.uphom")) && File.Exists(Persistent("Model/40.uphom")));
        Assert.False(Shown(tile + "/_stateObj"));
        Assert.False(Shown(tile + "/_downloading"));
        Run($"call {tile}:HouseModelGrid.BtnDownloadModelFromServe {tile}", "wait");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal("101", GameMain.GetInstance().OpenProjectId);
        Assert.Equal("现代简约三居", GameMain.GetInstance().OpenProjectName);
    }

    [Fact]
    public void OfflineHouseTileThatMustDownloadShowsTheNotice()
    {
        SignedIn();
        Host.Load("Menu");
        var tile = "Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)";
        Run("offline on", $"call {tile}:HouseModelGrid.BtnDownloadModelFromServe {tile}", "wait 1");
        Assert.True(Shown(tile + "/_unInternetObj"));
        // Offline, nothing is written under Model, whether or not the folder exists.
        Assert.False(Directory.Exists(Persistent("Model")) && Directory.EnumerateFiles(Persistent("Model")).Any());
        Run("wait 3");
        Assert.False(Shown(tile + "/_unInternetObj"));   // the notice hides itself
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StandAloneHouseListOpensATilesPictures()
    {
        Host.Load("MenuControl");
        var list = Labels("MenuControl/_houseModelGridObj");
        Assert.StartsWith("都市雅居 东方韵味 北欧森林", list);
        // Twelve houses; their titles contain no spaces, so counting the words counts the tiles.
        Assert.Equal(12, list.Split(' ').Length);
        Run("tap MenuControl/_houseModelGridObj/HouseModelGrid(Clone)#2/_btnOpenThumbObj", "wait");   // 北欧森林: two pictures
        Assert.Contains("_midThumb [image 4x4]", Run("show ModelHouseThumb"));
        Assert.True(File.Exists(Persistent("HouseThumes/s203.jpg")));
        Assert.Empty(Host.Errors);
    }

    [Fact]   // M16: the shared outdoor scenery, which one tile downloads for all
    public void ASceneryDownloadThatFailedOrIsUnderwayIsNotTakenAsDone()
    {
        var st = Server.Services.GetRequiredService<Store>();
        // The scenery's bytes. Their hash is given as the md5 so the file checks out once it is
        // served.
        var garden = Store.Resource("bundles/outdoor_garden.json");
        // Changes the model link and md5 of house 40, the scenery, under the store's lock.
        void Scenery(string url, string md5) { lock (st) { var r = st.Row("houses", "itemid", "40"); r["new_androidmodel"] = url; r["new_androidmodel_md5"] = md5; } }
        Scenery("{ROOT}/files/later.uphom", Store.Hex(garden));   // not on the server yet: 404
        // Every other ordinary house except 101 points to a missing file with md5 "0".
        lock (st) foreach (var h in st.Rows("houses").Where(h => Store.S(h, "house_type") is "" or "0" && Store.S(h, "itemid") != "101")) { h["new_androidmodel"] = "{ROOT}/files/nohouse.uphom"; h["new_androidmodel_md5"] = "0"; }   // 404 too
        SignedIn();
        Host.Load("Menu");
        var a = "Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)";
        // House 101 downloads, but the scenery answers 404, so nothing is saved for it.
        Run($"call {a}:HouseModelGrid.BtnDownloadModelFromServe {a}", "wait");
        Assert.True(File.Exists(Persistent("Model/101.uphom")));
        Assert.False(File.Exists(Persistent("Model/40.uphom")));
        Assert.False(Shown(a + "/_downloading"));   // the tile can be tapped again
        // Once the file exists on the server, tapping again downloads the scenery, and the tile
        // still stays on Menu.
        File.WriteAllBytes(Path.Combine(st.FilesDir, "later.uphom"), garden);
        Run($"call {a}:HouseModelGrid.BtnDownloadModelFromServe {a}", "wait");
        Assert.True(File.Exists(Persistent("Model/40.uphom")));
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        var c = a + "#1";   // a house that the server does not hold: its error answer is not taken as the model
        Run($"call {c}:HouseModelGrid.BtnDownloadModelFromServe {c}", "wait");
        // The file name follows the tile's own ID, so no model is saved for it.
        Assert.False(File.Exists(Persistent($"Model/{Host.Find(c).GetComponent<HouseModelGrid>().ID}.uphom")));
        Assert.False(Shown(c + "/_downloading"));

        // a newer scenery, whose server has not answered yet, is being downloaded by another tile: this house is current, but does not open
        var stall = new TcpListener(IPAddress.Loopback, 0);
        stall.Start();
        Scenery($"http://127.0.0.1:{((IPEndPoint)stall.LocalEndpoint).Port}/garden.uphom", "0");
        Host.Load("Menu");
        var b = a + "#1";
        // Tile b starts the scenery download, then tile a, which is current, is tapped while that
        // download is underway and does not open Main.
        Run($"call {b}:HouseModelGrid.BtnDownloadModelFromServe {b}", $"call {a}:HouseModelGrid.BtnDownloadModelFromServe {a}");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Stopping the listener ends the stalled download as a failure, and Menu stays active.
        stall.Stop();
        Run("wait");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Only 101.uphom exists afterwards: neither house b nor the scenery was saved.
        Assert.Equal(new[] { "101.uphom" }, Directory.EnumerateFiles(Persistent("Model"), "*.uphom").Select(Path.GetFileName));   // the other house failed too
    }
}
