// V1-V4, V8-V10: the house viewer (Main scene).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ViewerTests : JobTest
{
    readonly ITestOutputHelper _out;
    public ViewerTests(ITestOutputHelper o) { _out = o; }

    /// <summary>Signed in, the first house tile of the Menu clicked twice: downloads, then opens Main.</summary>
    protected void OpenMain()
    {
        SignedIn();
        Host.Load("Menu");
        for (int i = 0; i < 2; i++)
            Run("call Menu/_menuMainProjectGridObj/HouseModelGrid(Clone):HouseModelGrid.BtnDownloadModelFromServe Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)", "wait");
    }

    [Fact]
    public void Explore()
    {
        OpenMain();
        const string cell = "_systemMaterialPanelGridObj/Viewport/Content/0";
        _out.WriteLine(Run("call MaterialControl.BtnChangeMaterialOnClicked", "wait", "show MaterialControl"));
        _out.WriteLine(Run($"call {cell}:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait", $"show {cell}"));
        _out.WriteLine(Run($"call {cell}:FurnitureSpecilications.BtnChangeFurnitureSpecilicationOnClicked", "wait", $"show {cell}"));
        var r = Host.Find("101/Wall_A").GetComponent<MeshRenderer>();
        _out.WriteLine(string.Join(",", r.materials.Select(m => m.name + ":" + m.color)));
        _out.WriteLine(string.Join(",", Host.Find("_meshesCategoryObj/Viewport/Content/0").GetComponents<Component>().Select(c => c.GetType().Name)));
        _out.WriteLine(Host.Find("101/Wall_A").GetComponent<FurnitureResourceInfoMeshRender>().SellectedMaterialIndex + " stack " + GameMain.stackMaterials.Count);
        _out.WriteLine(string.Join("\n", Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories)));
        foreach (var e in Host.Errors) _out.WriteLine(e.ToString());
    }
}
