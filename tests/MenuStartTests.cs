// M1, M12, M17: the Menu scene signing in again with the stored account.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test stores an account through SignedIn and loads a scene through Host. It then reads the
/// results back as show text from Run, from PlayerPrefs, from files in the persistent folder and
/// from Host.Errors.
/// </summary>
public class MenuStartTests : JobTest
{

    [Fact]
    public void SignsInAgainAndFillsThePrefs()
    {
        // SignedIn comes before Host.Load so that the Menu starts with a stored account it can
        // sign in with again.
        SignedIn();
        Host.Load("Menu");
        var screen = Run("show Menu");
        Assert.Contains("_lblLogNameObj [label \"demo\"]", screen);
        Assert.Equal("演示用户", PlayerPrefs.GetString("NickName"));
        Assert.Equal("13800000001", PlayerPrefs.GetString("Mobile"));
        Assert.Equal("103", PlayerPrefs.GetString("BrandId"));
        // CompanyInfo only has to contain the first company picture's address, while LoadLogo must
        // end with the logo file name.
        Assert.Contains("/files/company_1.jpg", PlayerPrefs.GetString("CompanyInfo"));
        Assert.EndsWith("/files/loadlogo_103.png", PlayerPrefs.GetString("LoadLogo"));
        Assert.Contains("103 [label \"优家墙饰\"]", screen);   // own-brand buttons named and labelled by the brand
        Assert.DoesNotContain("有效期", screen);                 // oftime is years away
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void WrongPasswordShowsTheServerMessageAndClearsThePrefs()
    {
        SignedIn();
        // Overwriting UserPwd after SignedIn makes the Menu's sign-in at start send a password the
        // server refuses.
        PlayerPrefs.SetString("UserPwd", "654321");
        Host.Load("Menu");
        var tip = Run("show Menu/_loginTipObj");
        Assert.Contains("_loginTipObj", tip);
        Assert.Contains("[label \"密码错误\"]", Run("show Menu/_loginTipMsgObj"));
        // A refused sign-in must leave each of these stored account fields as an empty string.
        foreach (var k in new[] { "UserId", "NickName", "Mobile", "UserPwd", "CompanyInfo" }) Assert.Equal("", PlayerPrefs.GetString(k));
        Run("call Menu.BtnCloseLoginTipOnClicked");
        // Closing the tip sends the player back to the LoginAndRegister scene.
        Assert.Equal("LoginAndRegister", SceneManager.GetActiveScene().name);
    }

    [Fact]   // a password changed to one with a space, '&' or '+' still signs in again at the next start
    public void SignsInAgainWithAPasswordOfReservedCharacters()
    {
        // The request list is taken before anything runs, so the password change and the later
        // sign-in are both recorded in it.
        var requests = Requests();
        SignedIn();
        Host.Load("PersonHome");
        Run("call PersonHomeSetting.BtnOpenSettingPanelOnClicked", "call PersonHomeSetting.BtnOpenUpdatePwdOnClicked",
            "type _txbOldPwd 123456", "type _txbNewPwd a&b +12", "type _txbComfirmPwd a&b +12", "call PersonHomeSetting.BtnUpdateOnClicked", "wait");
        Assert.Equal("a&b +12", PlayerPrefs.GetString("UserPwd"));
        Host.Load("Menu");
        Assert.Equal("", Run("show Menu/_loginTipObj"));
        Assert.Equal("演示用户", PlayerPrefs.GetString("NickName"));
        Assert.Empty(Host.Errors);
        // The recorded request list is read under a lock on itself.
        lock (requests)
        {
            Assert.Contains(requests, r => r.StartsWith("POST /app/member/changePassword.php"));
            Assert.Contains(requests, r => r.StartsWith("POST /app/member/login.php"));
            Assert.DoesNotContain(requests, r => r.Contains("password"));   // the passwords travel in the body
        }
    }

    [Fact]
    public void ExpiryUnderFifteenDaysShowsThePanelOnce()
    {
        // This account's Offtime falls under fifteen days from now.
        SignedIn("short", "2");
        Host.Load("Menu");
        // The expected date is rebuilt from Offtime, read as Unix seconds and formatted as a local
        // yyyy-MM-dd date, which is the text the label must show.
        var date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(PlayerPrefs.GetString("Offtime"))).LocalDateTime.ToString("yyyy-MM-dd");
        Assert.Contains("_oftimePanelObj", Run("show Menu/_oftimePanelObj"));
        var screen = Run("show Menu");
        Assert.Contains("_lblOftimeObj [label \"有效期：" + date + "\"]", screen);
        Assert.DoesNotContain("[label \"美墅家居\"]", screen);   // the 美墅 brand has no own-brand buttons
        // Loading the Menu a second time must no longer show the panel.
        Host.Load("Menu");
        Assert.Equal("", Run("show Menu/_oftimePanelObj"));
    }

    [Fact]
    public void CompanyPicturesAreCachedAndShownOfflineFromTheCache()
    {
        SignedIn();
        Host.Load("Menu");            // the first start has no company content stored yet
        // The second start uses the company content stored by the first one.
        Host.Load("Menu");
        var tiles = Run("show Menu/_companyInfoImgContentObj");
        // The show text has one line per cloned tile, so counting the matching lines counts the
        // tiles.
        Assert.Equal(3, tiles.Split('\n').Count(l => l.Contains("CompanyInfoImg(Clone) [image 4x4]")));
        foreach (var n in new[] { "company_1.jpg", "company_2.jpg", "company_3.jpg" })
            Assert.True(File.Exists(Persistent("CompanyInfoImg/1/" + n)), n);

        // With the network off, everything shown after this reload comes from the prefs and files
        // that the online starts stored.
        Run("offline on");
        Host.Load("Menu");
        var screen = Run("show Menu");
        Assert.Contains("_lblLogNameObj [label \"demo\"]", screen);
        Assert.Contains("103 [label \"优家墙饰\"]", screen);
        Assert.Equal(3, screen.Split('\n').Count(l => l.Contains("CompanyInfoImg(Clone) [image 4x4]")));
        Assert.Contains("HouseModelGrid(Clone)", screen);        // my projects from the cached list
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LogosAndTips()
    {
        SignedIn();
        Host.Load("Menu");
        Assert.Equal("_defaultTex", Host.Find("UserLogo").GetComponent<UITexture>().mainTexture.name);   // no logo address yet
        // The second start has the logo addresses, loads the logos and saves them under the
        // persistent Logo folder.
        Host.Load("Menu");
        foreach (var (o, f) in new[] { ("LoadLogo", "loadlogo_103.png"), ("UserLogo", "logo_103.png") })
        {
            Assert.NotEqual("_defaultTex", Host.Find(o).GetComponent<UITexture>().mainTexture.name);
            Assert.True(File.Exists(Persistent("Logo/" + f)), f);
        }

        var auto = Host.Find("UnInternetTipsAuto");
        // Once shown again at about 3.1 s, the tip is still on 2 s later and off 1.5 s after that,
        // so it hides itself again within 3.5 s of being shown.
        Run("wait 3.1");
        Assert.False(auto.activeSelf);      // it hides itself 3 s after the start
        auto.SetActive(true);
        Run("wait 2");
        Assert.True(auto.activeSelf);
        Run("wait 1.5");
        Assert.False(auto.activeSelf);
        Run("call UnInternetTip.BtnCloseUnInternetTip");
        Assert.Equal("", Run("show UnInternetTip"));

        var toggle = Host.Find("BtnSearchToggle");
        // Each tap followed by the toggle call switches the button's sprite, from btn-search to
        // btn-close and back.
        Run("tap BtnSearchToggle", "call ToggleButton.BtnToggleOnClicked");
        Assert.Equal("btn-close", toggle.GetComponent<UIButton>().normalSprite);
        Run("tap BtnSearchToggle", "call ToggleButton.BtnToggleOnClicked");
        Assert.Equal("btn-search", toggle.GetComponent<UIButton>().normalSprite);
    }
}
