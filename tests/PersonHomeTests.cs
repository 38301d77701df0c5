// P1-P5: the PersonHome scene (personal page, settings and password, clear cache, city picker, panels).
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each fact loads PersonHome, mostly after SignedIn, drives it with Run, and checks screen dumps,
/// PlayerPrefs, cached files and the server's accounts table.
/// </summary>
public class PersonHomeTests : JobTest
{
    /// <summary>
    /// Counts the dump lines that show a clone of the named image prefab holding a 4x4 image. Each
    /// such line is one loaded picture, so two help pictures give 2.
    /// </summary>
    static int Images(string screen, string name) => screen.Split('\n').Count(l => l.Contains(name + "(Clone) [image 4x4]"));
    /// <summary>
    /// Reads the password of the account row with that username. First throws if no row matches.
    /// </summary>
    string Password(string user) => Table("accounts")
        .First(a => (string)a["username"] == user)["password"].ToString();

    [Fact]
    public void HeaderHelpAboutAndContact()
    {
        SignedIn();
        Host.Load("PersonHome");
        var screen = Run("show PersonHome");
        Assert.Contains("_lblName [label \"demo\"]", screen);
        Assert.Contains("_lblVersionObj [label \"版本" + CurrentBundleVersion.version + "\"]", screen);

        Run("call PersonHome.BtnOpenHelpOnClicked", "wait");
        // The help page loads two pictures and caches them under BrandHelp.
        Assert.Equal(2, Images(Run("show PersonHome/_brandHelpContentObj"), "BrandHelpImg"));
        Assert.True(File.Exists(Persistent("BrandHelp/help_1.jpg")) && File.Exists(Persistent("BrandHelp/help_2.jpg")));
        Run("call PersonHome.BtnCloseHelpOnClicked", "call PersonHome.BtnOpenAboutOnClicked", "wait");
        Assert.Equal(1, Images(Run("show PersonHome/_brandAboutContentObj"), "BrandAboutImg"));
        // The about picture is cached in a folder numbered 1.
        Assert.True(File.Exists(Persistent("BrandAboutImg/1/about_103.jpg")));
        Run("call PersonHome.BtnCloseAboutOnClicked", "call PersonHome.BtnOpenContactOnClicked", "wait");
        screen = Run("show PersonHome");
        Assert.Contains("_lblPhoneObj [label \"400-000-0103\"]", screen);
        Assert.Contains("_lblAddressObj [label \"广州市天河区示例路1号\"]", screen);

        // offline, on a fresh page: help pictures, about picture and contact details from the cache
        Run("offline on");
        // A fresh page opened offline must take the pictures and contact details from those
        // caches.
        Host.Load("PersonHome");
        Run("call PersonHome.BtnOpenHelpOnClicked", "wait", "call PersonHome.BtnOpenAboutOnClicked", "wait", "call PersonHome.BtnOpenContactOnClicked");
        screen = Run("show PersonHome");
        Assert.Equal(2, Images(screen, "BrandHelpImg"));
        Assert.Equal(1, Images(screen, "BrandAboutImg"));
        Assert.Contains("_lblEmailObj [label \"service@localhost\"]", screen);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AboutOpenedOfflineBeforeAnyBrandInfoLoadsOnceOnline()
    {
        SignedIn();
        Run("offline on");
        Host.Load("PersonHome");
        // Opening and closing about and contact offline, with nothing cached, must log no error.
        Run("call PersonHome.BtnOpenAboutOnClicked", "wait", "call PersonHome.BtnCloseAboutOnClicked", "call PersonHome.BtnOpenContactOnClicked", "call PersonHome.BtnCloseContactOnClicked");
        Assert.Empty(Host.Errors);
        Run("offline off", "call PersonHome.BtnOpenAboutOnClicked", "wait");
        Assert.Equal(1, Images(Run("show PersonHome/_brandAboutContentObj"), "BrandAboutImg"));
    }

    [Fact]
    public void ChangePasswordWithItsChecksAndTheServersAnswer()
    {
        SignedIn();
        Host.Load("PersonHome");
        Run("call PersonHomeSetting.BtnOpenSettingPanelOnClicked", "call PersonHomeSetting.BtnOpenUpdatePwdOnClicked");
        Assert.Contains("_updatePwdObj", Run("show PersonHomeSetting"));
        // An empty dump means the object is hidden. Opening the password form hides the main
        // settings panel.
        Assert.Equal("", Run("show PersonHomeSetting/_mainObj"));
        string Warn() => Run("show PersonHomeSetting/_lblWarnTips");

        Run("type _txbOldPwd 123456", "type _txbNewPwd 12345", "call PersonHomeSetting.TxbNewPasswordOnSubmit");
        // A five-character new password fails the length check.
        Assert.Contains("密码长度不符", Warn());
        Run("type _txbNewPwd 新密码123456", "call PersonHomeSetting.BtnUpdateOnClicked");
        // A new password with Chinese characters is refused.
        Assert.Contains("不能含中文", Warn());
        var log = new StringWriter();
        // Debug output is captured in a StringWriter so the test can check that no password is
        // logged.
        UnityEngine.Debug.Out = log;
        Run("type _txbNewPwd 654321", "type _txbComfirmPwd 654322", "call PersonHomeSetting.TxbNewComfirmPasswordOnSubmit", "call PersonHomeSetting.BtnUpdateOnClicked");
        Assert.Contains("密码与确认密码不符", Warn());
        Assert.DoesNotContain("65432", log.ToString());               // the passwords are not logged
        // Local checks pass, so the server answers, and it rejects the wrong old password.
        Run("type _txbOldPwd 111111", "type _txbComfirmPwd 654321", "call PersonHomeSetting.BtnUpdateOnClicked", "wait");
        Assert.Contains("原密码错误", Warn());                      // the server's answer
        // The stored password stays 123456.
        Assert.Equal("123456", Password("demo"));

        Run("type _txbOldPwd 123456", "call PersonHomeSetting.BtnUpdateOnClicked", "wait");
        Assert.Equal("", Warn());
        Assert.Equal("", Run("show PersonHomeSetting/_updatePwdObj"));
        // On success, the new password is stored both in PlayerPrefs and on the server, and the
        // form closes.
        Assert.Equal("654321", PlayerPrefs.GetString("UserPwd"));
        Assert.Equal("654321", Password("demo"));
    }

    [Fact]
    public void OfflineTipHidesAfterThreeSecondsAndNotSignedInTip()
    {
        SignedIn();
        Host.Load("PersonHome");
        Run("offline on", "type _txbOldPwd 123456", "type _txbNewPwd 654321", "type _txbComfirmPwd 654321", "call PersonHomeSetting.BtnUpdateOnClicked");
        var tip = Host.Find("PersonHomeSetting/_unInternetTipsObj");
        Assert.True(tip.activeSelf);
        Run("wait 2.5");
        // At 2.5 s the tip is still shown; by 3.5 s it has hidden.
        Assert.True(tip.activeSelf);
        Run("wait 1");
        Assert.False(tip.activeSelf);                                // PersonHomeSetting.UnInternetTipsHide
        Assert.Equal("123456", PlayerPrefs.GetString("UserPwd"));

        // An empty UserId counts as signed out. Opening settings then shows the sign-in tip
        // instead of the panel.
        PlayerPrefs.SetString("UserId", "");
        Run("call PersonHomeSetting.BtnOpenSettingPanelOnClicked");
        Assert.Contains("_userUnloginTipsObj", Run("show PersonHomeSetting"));
        Assert.DoesNotContain("_settingPanelObj", Run("show PersonHomeSetting"));
    }

    [Fact]
    public void QuitAccountAndLogoutClearThePrefsAndOpenTheLogin()
    {
        SignedIn();
        // Mobile is set so the test can see that quitting clears it too.
        PlayerPrefs.SetString("Mobile", "13800000001");
        Host.Load("PersonHome");
        Run("call PersonHomeSetting.BtnOpenSettingPanelOnClicked", "call PersonHomeSetting.BtnQuitAcountOnClicked");
        Assert.Contains("_quitAcountPanelObj", Run("show PersonHomeSetting"));
        Run("call PersonHomeSetting.BtnQuitAcountComfirmOnClicked", "wait");
        Assert.Equal("LoginAndRegister", SceneManager.GetActiveScene().name);
        foreach (var k in new[] { "UserId", "UserName", "NickName", "Mobile", "UserPwd" }) Assert.Equal("", PlayerPrefs.GetString(k));

        SignedIn();
        Host.Load("PersonHome");
        Run("call PersonHome.BtnOpenLogoutPanelOnClicked");
        Assert.Contains("_logoutPanelObj", Run("show PersonHome"));
        Run("call PersonHome.BtnUnLoginOnClicked", "wait");
        Assert.Equal("LoginAndRegister", SceneManager.GetActiveScene().name);
        // Logging out clears only these two keys.
        foreach (var k in new[] { "UserId", "UserPwd" }) Assert.Equal("", PlayerPrefs.GetString(k));
    }

    [Fact]
    public void ClearCacheListsSortsSelectsAndDeletes()
    {
        var model = Persistent("Model");
        Directory.CreateDirectory(model);
        Directory.CreateDirectory(Persistent("HouseMainImg"));
        // The ten 10-byte files 300–309 are written first, then 201 (3000 bytes), 202 (100) and
        // 203 (2000). The 10 ms sleeps give each file a distinct write time, so 203 is newest and
        // 300 oldest.
        foreach (var (id, size) in Enumerable.Range(300, 10).Select(i => (i, 10)).Concat(new[] { (201, 3000), (202, 100), (203, 2000) }))
        {
            File.WriteAllBytes(Path.Combine(model, id + ".uphom"), new byte[size]);
            Thread.Sleep(10);
        }
        // The .downloading partner of 202 must be deleted together with 202.
        File.WriteAllBytes(Path.Combine(model, "202.uphom.downloading"), new byte[50]);
        // The PNG under HouseMainImg gives row 201 its thumbnail, shown as [image 4x4].
        File.WriteAllBytes(Persistent("HouseMainImg/201.png"), new Texture2D(4, 4).EncodeToPNG());
        string Row(int id) => Path.Combine(model, id + ".uphom");
        // The first dump line is the grid itself and is skipped.
        string[] Rows() => Run("show PersonHomeCleanData/_cleanDataGridObj").Split('\n').Skip(1).Where(l => l != "").Select(l => l.Trim()).ToArray();
        string Delete() => Run("show PersonHomeCleanData/_btnDeleteObj");

        Host.Load("PersonHome");
        Run("call PersonHomeCleanData.BtnOpenCleanDataPanelOnClicked");
        var rows = Rows();
        Assert.Equal(9, rows.Length);                    // a page of 10 files, largest first (the .downloading twin gets no row)
        // 3000 bytes / 1024 = 2.9297, shown as 2.93 KB; 2000 / 1024 = 1.953, shown as 1.95 KB.
        Assert.StartsWith(Row(201) + " [off] [label \"2.93 KB\"] [image 4x4]", rows[0]);
        Assert.StartsWith(Row(203) + " [off] [label \"1.95 KB\"]", rows[1]);
        Assert.StartsWith(Row(202) + " [off] [label \"100 B\"]", rows[2]);
        Run("drag PersonHomeCleanData 0 300");                                      // scrolled to the end: the next page
        // All 13 .uphom files are listed once the next page loads.
        Assert.Equal(13, Rows().Length);

        Run("tap " + Row(202), "tap " + Row(203));
        // Tapping a row toggles its selection, and the delete button shows the count.
        Assert.Contains("删除(2)", Delete());
        Run("tap " + Row(203));
        Assert.Contains("删除(1)", Delete());
        Run("call PersonHomeCleanData.BtnDeleteModelAssetOnClicked", "wait 0.1");
        Assert.False(File.Exists(Row(202)) || File.Exists(Row(202) + ".downloading"));
        Assert.True(File.Exists(Row(203)));
        Assert.Equal(12, Rows().Length);

        Run("call PersonHomeCleanData.BtnChooseAllOnClicked");
        Assert.Contains("删除(12)", Delete());
        Assert.Contains("取消全选", Run("show PersonHomeCleanData/_btnChooseAllObj"));
        Run("call PersonHomeCleanData.BtnCloseOpenCleanDataPanelOnClicked", "call PersonHomeCleanData.BtnOpenCleanDataPanelOnClicked");
        Run("call PersonHomeCleanData.BtnChooseAllOnClicked");                    // after reopening, select-all selects again
        // After reopening, only the first page of 10 rows is loaded, so select-all selects 10.
        Assert.Contains("删除(10)", Delete());

        Run("type PopupListSort 时间倒序", "call PersonHomeCleanData.PopupListSortValueOnChanged PopupListSort", "wait 0.3");
        rows = Rows();
        Assert.Equal(10, rows.Length);
        // Newest first: 203, then 201, since 202 was deleted. Re-sorting clears the selection.
        Assert.StartsWith(Row(203) + " [off]", rows[0]);
        Assert.StartsWith(Row(201), rows[1]);
        Run("type PopupListSort 时间顺序", "call PersonHomeCleanData.PopupListSortValueOnChanged PopupListSort", "wait 0.3");
        // Oldest first starts with 300, and nothing stays selected.
        Assert.StartsWith(Row(300), Rows()[0]);
        Assert.Contains("删除(0)", Delete());
    }

    [Fact]
    public void ProvinceAndCityPicker()
    {
        Host.Load("PersonHome");
        var screen = Run("show SearchCity");
        Assert.Contains("_sellectedPrinceObj [label \"广东省\"]", screen);
        // The picker opens on 广东省 and 广州.
        Assert.Contains("_sellectedCityObj [label \"广州\"]", screen);
        Run("call SearchCity.BtnOpenSellectPrinceOnClicked");
        Assert.Contains("_UIPrinceObj", Run("show SearchCity/_UIPrinceObj"));
        Assert.Contains("3 [label \"北京市\"]", screen);
        Run("tap SearchCity/_sellectPrinceGridObj/2", "wait");
        Assert.Equal("", Run("show SearchCity/_UIPrinceObj"));
        screen = Run("show SearchCity");
        Assert.Contains("_sellectedPrinceObj [label \"浙江省\"]", screen);
        // Choosing province cell 2, 浙江省, replaces the city list with its cities, such as 宁波 with
        // id 202, and drops 深圳.
        Assert.Contains("202 [label \"宁波\"]", screen);
        Assert.DoesNotContain("深圳", screen);
        Run("call SearchCity.BtnOpenSellectCityOnClicked", "tap SearchCity/_sellectCityGridObj/202");
        Assert.Contains("_sellectedCityObj [label \"宁波\"]", Run("show SearchCity"));
        // Picking a city also stores its id.
        Assert.Equal("202", Host.Component<SearchCity>()._sellectedCityId);
    }

    [Fact]
    public void AgreementPrivacyDeleteAccountAndBackToMenu()
    {
        SignedIn();
        Host.Load("PersonHome");
        var camera = Host.Find("PersonHome").GetComponentInChildren<UICamera>();
        foreach (var (open, close, panel) in new[] { ("BtnOpenUserAgreementOnclicked", "BtnCloseUserAgreementOnclicked", "_userAgreementObj"), ("BtnOpenUserPrivateOnclicked", "BtnCloseUserPrivateOnclicked", "_userPrivateObj") })
        {
            Run("call PersonHome." + open);
            Assert.Contains(panel, Run("show PersonHome"));
            // While an agreement or privacy panel is open, the page's UICamera is disabled, and it
            // is enabled again on close.
            Assert.False(camera.enabled);                                             // the page beneath takes no taps
            Run("call PersonHome." + close);
            Assert.DoesNotContain(panel, Run("show PersonHome"));
            Assert.True(camera.enabled);
        }
        Run("call PersonHome.BtnOpenDeleteAccountPanelOnclicked");
        Assert.Contains("_deleteAccountPanelObj", Run("show PersonHome"));
        Run("call PersonHome.BtnCloseDeleteAccountPanelOnclicked");
        Assert.DoesNotContain("_deleteAccountPanelObj", Run("show PersonHome"));
        Run("call PersonHome.BtnClosePersonHomeOnClicked", "wait");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Closing the personal page returns to Menu, which shows the signed-in name.
        Assert.Contains("_lblLogNameObj [label \"demo\"]", Run("show Menu"));
    }
}
