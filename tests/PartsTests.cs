// L1-L5: parts that scenes host or other classes call (lists, layout, XML readers, resampling,
// safe area and occlusion, the scene bundle scaffold).
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : JobTest
{
    [Fact]
    public void PooledListBindsItemsByIndexAndRebindsOnScroll()
    {
        Host.Load("UIListTest");
        var content = Host.Find("UIListTest/Horizontal/Viewport/Content").transform;
        Assert.Equal(10, content.childCount);   // a pool of 10 cells for 19 entries
        Assert.Equal("2002", content.Find("1/Text").GetComponent<Text>().text);
        Assert.Equal(new Vector3(200, 0, 0), content.Find("1").localPosition);   // x steps by the cell width (200), not its height (160)
        Assert.Equal(19 * 200, ((RectTransform)content).sizeDelta.x);   // the content holds all 19 columns

        Run("drag UIListTest/Horizontal -600 0");
        Assert.Equal("20011", content.Find("10/Text").GetComponent<Text>().text);   // cells scrolled out are bound to later entries
        Assert.DoesNotContain(content.Cast<Transform>(), t => t.name == "0");
    }

    [Fact]
    public void InitDataAgainDoesNotStackScrollListeners()
    {
        Host.Load("UIListTest");
        var list = Host.Component<UIHorizontal>();
        int bound = 0;
        list.InitData();
        list.InitList(19, (item, index) => bound++);
        bound = 0;
        Run("drag UIListTest/Horizontal -600 0");
        Assert.Equal(2, bound);   // each scroll step rebinds once, not once per InitData call
    }

    [Fact]
    public void GenericListMakesOneSpacedItemPerElement()
    {
        Host.Load("UIController");
        var root = Host.Find("UIController").transform;
        Assert.Equal(101, root.childCount);   // the hidden template and 100 people
        Assert.Equal("张三7", root.Find("7/Name").GetComponent<Text>().text);
        Assert.Equal("7", root.Find("7/Level").GetComponent<Text>().text);
        Assert.Equal(-60f * 7, root.Find("7").localPosition.y - root.Find("0").localPosition.y, 3);
    }

    [Fact]
    public void XmlReadersReadTheEffectLayout()
    {
        var path = Path.Combine(Dir, "plan.xml");
        File.WriteAllText(path, new HttpClient().GetStringAsync(Root + "/files/plan.xml").Result);
        XMLControl.xmlUrl = path;
        var renders = XMLControl.GetInstance().GetAllNodes("meshRender", "name");
        Assert.Equal(3, renders.Count);
        Assert.Equal("311", renders[2]["sellectedMaterialIndex"].InnerText);
        var classes = Path.Combine(Dir, "classes.xml");
        File.WriteAllText(classes, "<roles><role><id>22</id><catname>墙面</catname></role><role><id>24</id><catname>地面</catname></role><role><id>23</id><catname>墙面偏乏</catname></role></roles>");
        XMLControlFurnitureClasses.xmlUrl = classes;
        Assert.Equal("地面", XMLControlFurnitureClasses.GetInstance().GetXMLNodeValue("24", "catname"));
        Assert.Equal(2, XMLControlFurnitureClasses.GetInstance().GetXMLNodeListValue("catname", "墙面").Count);
        Assert.Equal(3, XMLControlFurnitureClasses.GetInstance().GetAllNodes("//role").Count);

        // an update is written to the file; a node asked for that the file lacks is no error
        var roles = Path.Combine(Dir, "roles.xml");
        File.WriteAllText(roles, "<roles><role><activateId>7</activateId><state>0</state></role></roles>");
        XMLControl.xmlUrl = roles;
        XMLControl.GetInstance().UpdateXMLNodeValue("7", "state", "1");
        Assert.Equal("1", XMLControl.GetInstance().GetXMLNodeValue("activateId", "7", "state"));
        Assert.True(XMLControl.GetInstance().IsIncludeNode("role", "state"));
        Assert.False(XMLControl.GetInstance().IsIncludeNode("user", "state"));
        XMLControlFurnitureClasses.xmlUrl = roles;
        XMLControlFurnitureClasses.GetInstance().UpdateXMLNodeValue("7", "state", "2");
        Assert.Equal("2", XMLControlFurnitureClasses.GetInstance().GetXMLNodeValue("activateId", "7", "state"));
        Assert.False(XMLControlFurnitureClasses.GetInstance().IsIncludeNode("8", "state"));
    }

    [Fact]
    public void CompressTextureKeepsFlatColourAndAveragesAnEdge()
    {
        var flat = new Texture2D(8, 8);
        flat.SetPixels(Enumerable.Repeat(new Color(0.2f, 0.4f, 0.6f), 64).ToArray());
        var small = GameMain.GetInstance().CompressTexture(flat, 4, 4);
        Assert.All(small.GetPixels(), c => Assert.Equal(0.4f, c.g, 2));

        var half = new Texture2D(8, 8);
        half.SetPixels(Enumerable.Range(0, 64).Select(i => i % 8 < 4 ? Color.black : Color.white).ToArray());
        var blurred = GameMain.GetInstance().CompressTexture(half, 5, 5);
        var middle = blurred.GetPixel(2, 2).r;
        Assert.InRange(middle, 0.3f, 0.7f);   // the edge column mixes both sides
        Assert.Equal(0f, blurred.GetPixel(0, 2).r, 2);
        Assert.Equal(1f, blurred.GetPixel(4, 2).r, 2);
    }

    [Fact]
    public void ViewerCameraKeepsTheSafeAreaAndSurfacesGetTheirDetailMap()
    {
        OpenMain();
        Assert.Equal(new Rect(0, 0, 1, 1), Camera.main.rect);   // the whole screen is safe here
        var wall = Host.Find("101/Wall_A").GetComponent<MeshRenderer>().materials[0];
        Assert.True(wall.IsKeywordEnabled("_DETAIL_MULX2"));
        Assert.Equal(new Vector2(4, 4), wall.GetTextureScale("_DetailAlbedoMap"));
        Assert.Equal(1f, wall.GetFloat("_UVSec"));
    }

    [Fact]
    public void SceneScaffoldLoadsTheBundleSceneAndItsDayButtonReloads()
    {
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "000.uphom"), new HttpClient().GetByteArrayAsync(Root + "/files/000.uphom").Result);
        Host.Load("demo");
        var bundleRoots = UnityEngine.SceneManagement.SceneManager.GetSceneByName("000").GetRootGameObjects();
        Assert.NotEmpty(bundleRoots);
        var bundle = BundleSceneLoader.bundle;
        Run("gui Day", "wait");
        Assert.False(bundle);   // the old scaffold's bundle was unloaded with its scene
        Assert.True(BundleSceneLoader.bundle);
        Assert.DoesNotContain(bundleRoots[0], Engine.Roots());   // the bundle's scene was unloaded with the old scaffold
        Assert.Single(Object.FindObjectsOfType<BundleSceneLoader>());   // "demo" loaded again, with its own scaffold
    }
}
