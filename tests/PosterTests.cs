using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PosterTests : JobTest
{
    readonly ITestOutputHelper o;
    public PosterTests(ITestOutputHelper o) { this.o = o; }

    void OpenMain()
    {
        SignedIn();
        Host.Load("Menu");
        for (int i = 0; i < 2; i++)
            Run("call Menu/_menuMainProjectGridObj/HouseModelGrid(Clone):HouseModelGrid.BtnDownloadModelFromServe Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)", "wait");
    }

    [Fact]
    public void Prof()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var t = new Texture2D(2560, 2560, TextureFormat.RGBA32, false); o.WriteLine("new " + sw.ElapsedMilliseconds); sw.Restart();
        RenderTexture.active = new RenderTexture(2560, 2560, 24);
        t.ReadPixels(new Rect(0, 0, 2560, 2560), 0, 0); o.WriteLine("read " + sw.ElapsedMilliseconds); sw.Restart();
        var b = t.EncodeToJPG(); o.WriteLine("jpg " + sw.ElapsedMilliseconds + " " + b.Length); sw.Restart();
        var c = GameMain.GetInstance().CompressTexture(t, 512, 512); o.WriteLine("compress " + sw.ElapsedMilliseconds); sw.Restart();
    }
    [Fact]
    public void Explore()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        OpenMain();
        o.WriteLine("main " + sw.ElapsedMilliseconds);
        o.WriteLine(Run("call ScreenshotCapture360.BtnOpenScreenshotCapture360PanelOnClicked", "type _inputPanoramicNameObj 客厅 全景#1", "call ScreenshotCapture360.BtnScreenshotCapture360OnClicked", "wait", "show PosterControl", "show PanoramicTip"));
        o.WriteLine("cap " + sw.ElapsedMilliseconds);
        foreach (var e in Host.Errors) o.WriteLine(e.ToString());
    }
}
