// V5-V7: my effects, my materials and overlay materials in the house viewer (Main scene).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class EffectsTests : JobTest
{
    readonly ITestOutputHelper _out;
    public EffectsTests(ITestOutputHelper o) { _out = o; }
    const string Grid = "Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)";

    void OpenMain()
    {
        SignedIn();
        Host.Load("Menu");
        for (int i = 0; i < 2; i++) Run($"call {Grid}:HouseModelGrid.BtnDownloadModelFromServe {Grid}", "wait");
    }

    static string Slots(GameObject g) => string.Join(", ", g.GetComponent<MeshRenderer>().materials.Select(m => m.name + " " + m.color + " tex=" + (m.mainTexture ? m.mainTexture.width + "x" + m.mainTexture.height : "-") + " " + m.mainTextureScale+ " "+ m.mainTextureOffset))
        + " idx=" + g.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex + " my=" + g.GetComponent<FurnitureResourceInfoMeshRender>().SellectedMyMaterialIndex + " pf=" + g.GetComponent<FurnitureResourceInfoMeshRender>().SellectedPingFaIndex + " pu=" + g.GetComponent<FurnitureResourceInfoMeshRender>().PuFaId;

    [Fact]
    public void Explore7()
    {
        OpenMain();
        const string cell = "_pingFaPanelGridObj/Viewport/Content/";
        var wall = Host.Find("101/Wall_A");
        _out.WriteLine(Run("call MaterialControl.BtnSellectPingFaCategoryOnClicked", "wait", "show _pingFaMaterialPanelObj", "show _pingFaMaterialPanelObj_panel", "show _materialSeriesObj", $"show _pingFaPanelGridObj"));
        _out.WriteLine(Run("tap MaterialControl/_materialSeriesObj/Viewport/Content/2", "wait", "show _pingFaPanelGridObj"));
        _out.WriteLine(Run("tap MaterialControl/_materialSeriesObj/Viewport/Content/0", "wait", "show _pingFaPanelGridObj"));
        _out.WriteLine(Run($"call {cell}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait", $"show {cell}1", $"call {cell}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait"));
        _out.WriteLine(Slots(wall));
        _out.WriteLine(Run($"call {cell}0:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait"));
        _out.WriteLine(Slots(wall));
        _out.WriteLine(Run($"call {cell}1:PingFaMaterial.BtnChangePingFaMaterialOnClicked", "wait"));
        _out.WriteLine(Run("call PingFaControl.BtnChangeMainTextureTilingMin", "call PingFaControl.BtnChangeMainTextureOffsetLeft", "call PingFaControl.BtnChangeMainTextureOffsetUp", "wait 0.5"));
        _out.WriteLine(Slots(wall) + " " + wall.GetComponent<FurnitureResourceInfoMeshRender>()._pingFaMainTextureTiling);
        _out.WriteLine(Run($"tap {cell}2/_btnFavorObj", "wait"));
        _out.WriteLine(File.ReadAllText(Path.Combine(Dir, "server", "data.json")).Split("\"favorites\"")[1][..700]);
        foreach (var e in Host.Errors) _out.WriteLine(e.ToString());
    }

    [Fact]
    public void Explore6()
    {
        var pick = Path.Combine(Dir, "pick");
        Directory.CreateDirectory(pick);
        var t = new Texture2D(64, 32);
        File.WriteAllBytes(Path.Combine(pick, "a.png"), t.EncodeToPNG());
        Environment.SetEnvironmentVariable("NATIVE_GALLERY_PICK", pick);
        OpenMain();
        const string tile = "_myMaterialPanelGridObj/Viewport/Content/";
        _out.WriteLine(Run("call MaterialControl.BtnMyMaterialOnClicked", "wait", "show _myMaterialPanelObj", "show _myMaterialSeriesObj", "show _myMaterialPanelGridObj"));
        _out.WriteLine(Run("tap _myMaterialSeriesObj/Viewport/Content/1", "wait", "show _myMaterialPanelGridObj"));
        _out.WriteLine(Run("tap _myMaterialSeriesObj/Viewport/Content/0", "wait", "show _myMaterialPanelGridObj"));
        _out.WriteLine(Run($"tap {tile}0", "show _addMyMaterialPanelObj", "call FileBrowser.OpenSingleFile", "show _chooseMyMaterialPanelObj", "call FileBrowser.BtnChooseMyMaterialOnClicked"));
        var wall = Host.Find("101/Wall_A");
        _out.WriteLine(Slots(wall));
        _out.WriteLine(Run("call FileBrowser.BtnNativeCameraOnClicked", "type _inputMyMaterialNameObj 新素材", "call FileBrowser.BtnSaveAndChooseMyMaterialOnClicked", "wait", "show _myMaterialPanelGridObj"));
        _out.WriteLine(Slots(wall));
        _out.WriteLine(Run("tap _meshesCategoryMyMaterialObj/Viewport/Content/1", $"tap {tile}4", "wait"));
        _out.WriteLine(Slots(Host.Find("101/Floor")));
        _out.WriteLine(Run($"call MaterialControl.BtnDeleteMyMaterialOnClicked {tile}1", "tap _btnDeleteMyMaterialComfirmObj", "wait", "show _myMaterialPanelGridObj"));
        _out.WriteLine(string.Join(",", Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Select(f => f[Application.persistentDataPath.Length..])));
        foreach (var e in Host.Errors) _out.WriteLine(e.ToString());
    }

    [Fact]
    public void Explore()
    {
        OpenMain();
        const string tile = "_myEffectPanelGridObj/Viewport/Content/";
        _out.WriteLine(Run("call MaterialControl.BtnMyEffectOnClicked", "wait", $"call {tile}0:EffectGrid.BtnSellectMyEffect", "wait"));
        _out.WriteLine(Run("call MyProject.BtnSaveProjectOnClicked", "show _saveProjectPanelObj", "type _inputMyEffectNameObj 新效果", "call MyProject.BtnSaveAnotherProjectComfirmOnClicked", "wait", "show _myEffectPanelObj", "show _myEffectPanelGridObj"));
        _out.WriteLine(File.ReadAllText(Path.Combine(Dir, "server", "data.json")).Split("\"effects\"")[1][..900]);
        _out.WriteLine(string.Join(",", Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories).Select(f => f[Application.persistentDataPath.Length..])));
        _out.WriteLine("eff " + GameMain.GetInstance().EffectId);
        _out.WriteLine(Run("call MyProject.BtnSaveProjectOnClicked", "show _btnSaveOrUpdateObj", "type _inputMyEffectNameObj 改名效果", "call MyProject.BtnSaveProjectComfirmOnClicked", "wait", "show _myEffectPanelGridObj"));
        _out.WriteLine(Run($"call MaterialControl.BtnDeleteMyEffectOnClicked {tile}0", "show _deleteMyEffectTipsObj", "tap _btnDeleteMyEffectComfirmObj", "wait", "show _myEffectPanelGridObj"));
        _out.WriteLine(File.ReadAllText(Path.Combine(Dir, "server", "data.json")).Split("\"effects\"")[1][..900]);
        foreach (var e in Host.Errors) _out.WriteLine(e.ToString());
    }
}
