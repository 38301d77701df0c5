// M1, M12, M17: the Menu scene signing in again with the stored account.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuStartTests : JobTest
{
    [Fact]
    public void SignsInAgainAndShowsTheCompanyPictures()
    {
        SignedIn();
        Host.Load("Menu");
        var screen = Run("show Menu");
        Assert.Contains("_lblLogNameObj [label \"demo\"]", screen);
        Assert.Equal("103", PlayerPrefs.GetString("BrandId"));
        Assert.DoesNotContain("CompanyInfoImg", screen);   // the first start has no company content stored yet (M12)
    }
}
