using System;
using System.Collections.Generic;
using System.Linq;
using anysdk;
using FairyGUI;
using UnityEngine;
using Xunit;

// One test for each job in jobs.md, from its start.
public class JobTests : GameTest
{
    [Fact]
    public void Job01_StartShowsLogoThenMenuAndHelpOnce()
    {
        // Program.Start is called directly, without the firstenter pref that GameTest.Start
        // writes, so this is a first launch and the help window is expected.
        Program.Start();
        Program.Wait(0.5f);
        // Half a second in, the logo's n13 is expected at an alpha between 0.4 and 0.6, and the
        // main menu is not created yet.
        Assert.InRange(Root("logo").asCom.GetChild("n13").alpha, 0.4f, 0.6f);
        Assert.Null(Root("主界面"));
        // At 0.5 + 1.7 = 2.2 seconds, the same wait GameTest.Start uses, the logo is gone and the
        // menu and the help window are up.
        Program.Wait(1.7f);
        Assert.Null(Root("logo"));
        Assert.NotNull(Root("主界面"));
        Assert.NotNull(Root("帮助窗口"));
        Assert.Contains("[ad] banner Banner at bottom centre", Output);
        Assert.Contains("[sound] GameStart plays music (loop)", Output);
        // firstLaunch leaves firstenter as the first run left it, so the missing help window shows
        // that the game recorded the first visit itself.
        Start(firstLaunch: true);
        Assert.Null(Root("帮助窗口"));
    }

    [Fact]
    public void Job02_NormalGamePlaysWithTheButtons()
    {
        // The record's 800 is expected in txtScoreHigh, with score 0 and level 1.
        PlayerPrefs.SetString("recordbt_Nomal", "Ann:800");
        Start();
        Run("click btnStart", "wait 1");
        // One second after the start click no piece is in play yet; at 1.6 seconds one is.
        Assert.Null(Private<Block>("currentBlock"));
        Assert.Equal(new[] { "800", "0", "1" }, new[] { Find("txtScoreHigh").text, Find("txtScore").text, Find("txtLevel").text });
        Run("wait 0.6");
        var block = Private<Block>("currentBlock");
        int x = block.FieldPosX, y = block.FieldPosY;
        Assert.True(block.BlockUI.visible);
        Assert.Equal(1, Find("Next").asCom.numChildren);
        // Only shadows that are visible and translucent count, and the lowest is expected at y =
        // 19 * 68 = 1292.
        var shadows = Array.FindAll(Find("shadowContainer").asCom.GetChildren(), s => s.visible && s.alpha < 1);
        Assert.Equal(19 * 68, shadows.Max(s => s.y));
        Run("click btnLeft");
        Assert.Equal(x - 1, block.FieldPosX);
        // After the left click the piece is at x - 1, so holding right for 0.6 seconds must give
        // three steps to reach x + 2.
        Run("press btnRight", "wait 0.6", "release");
        Assert.Equal(x + 2, block.FieldPosX);
        Run("click btnRotate", "wait 0.5");
        Assert.Contains("[sound] Stage plays round", Output);
        // The half second after rotating also lets the piece fall below the row y it started on.
        Assert.True(block.FieldPosY > y);
        Run("click btnDown", "wait 0.1");
        Assert.Contains("[sound] Stage plays land", Output);
        // Within 0.1 s of btnDown the piece has landed, and its four bricks are the only ones in
        // BrickContainer.
        Assert.Equal(4, M.BrickContainer.numChildren);
    }

    [Fact]
    public void Job03_GameOverOffersAdThenKeepsNewRecord()
    {
        PausedGame();
        // The row cleared while paused scores 10, which is the score the window shows at the end.
        ClearRow();
        M.Pause = false;
        ClearOutput();
        // Drops pieces until the ad offer appears; the 300 rounds stop the loop if it never does.
        for (int i = 0; i < 300 && Root("询问是否看广告窗口") == null; i++)
        {
            Run("click btnDown", "wait 0.1");
        }
        // 200 bricks = 10 columns × 20 rows, so the field is full when the offer appears.
        Assert.Equal(200, M.BrickContainer.numChildren);
        // Declining the ad ends the game, and the menu music starts again.
        Run("click btnClose");
        Assert.Contains("[sound] GameStart plays music", Output);
        var window = Root("得分窗口").asCom;
        // No record is saved in this test, so any score counts as new: c1 is expected at page 1
        // with the name box title1.
        Assert.Equal(1, window.GetController("c1").selectedIndex);
        Assert.Equal("10", window.GetChild("title3").text);
        Run("type title1 Ann", "click n26");
        // Saving under the name Ann stores the record as Ann:10, returns to the menu and shows an
        // interstitial.
        Assert.Equal("Ann:10", PlayerPrefs.GetString("recordbt_Nomal"));
        Assert.Null(Root("Game"));
        Assert.NotNull(Root("主界面"));
        Assert.Contains("[ad] interstitial", Output);
        Assert.NotEqual(0x33 / 255.0, Find("n9/background").asGraph.color.r, 3);
    }

    [Fact]
    public void Job04_SpecialWindowStartsFourteenBlocks()
    {
        // This is the record PausedGame also saves before entering a special mode; the special
        // window is opened with it in place.
        PlayerPrefs.SetString("recordbt_Nomal", "Ann:5000");
        Start();
        ClearOutput();
        // Opening the special window removes the banners, and closing it brings the banner back.
        Run("click btnSpecial");
        Assert.Contains("[ad] banners removed", Output);
        Run("click btnClose");
        Assert.Null(Root("特殊窗口"));
        Assert.Contains("[ad] banner Banner", Output);
        Run("click btnSpecial", "click btnForteen", "wait 0.1");
        Assert.Equal(GameType.FourteenBlock, M.GameType);
        Assert.Equal(5 + 14, Find("shadowContainer").asCom.numChildren);
    }

    [Fact]
    public void Job05_PauseStopsTheFallAndGoesOnOrHome()
    {
        Start();
        // The first piece appears at 1.6 s, so two seconds are enough. Clicking n18 is then
        // expected to pause.
        Run("click btnStart", "wait 2", "click n18");
        var block = Private<Block>("currentBlock");
        int y = block.FieldPosY;
        // A full second while paused must leave FieldPosY unchanged.
        Run("wait 1");
        Assert.True(M.Pause);
        Assert.Equal(y, block.FieldPosY);
        Run("click btnGo", "wait 1");
        Assert.False(M.Pause);
        Assert.Null(Root("Pause"));
        Assert.True(block.FieldPosY > y);
        ClearOutput();
        // Going home from the pause destroys the Manager and leaves only the main menu under
        // GRoot.
        Run("click n18", "click btnHome");
        Assert.Null(M);
        Assert.Equal(new[] { "主界面" }, Array.ConvertAll(GRoot.inst.GetChildren(), c => c.name));
        Assert.Contains("[sound] GameStart plays music", Output);
        // A start at once after home: the old game is gone at the click's frame end, so the new one gets pieces.
        Run("click btnStart", "wait 2");
        Assert.NotNull(Private<Block>("currentBlock"));
    }

    [Fact]
    public void Job06_HelpOpensAndGoesBack()
    {
        Start();
        ClearOutput();
        Run("click btnHelp");
        Assert.NotNull(Root("帮助窗口"));
        Assert.Contains("[ad] banners removed", Output);
        Run("click btnBack");
        Assert.Null(Root("帮助窗口"));
        Assert.Contains("[ad] banner Banner", Output);
    }

    [Fact]
    public void Job07_RanksShowRecordsAndGlobalBoardOnIos()
    {
        PlayerPrefs.SetString("recordbt_Nomal", "Ann:1500");
        PlayerPrefs.SetString("recordbt_Dark", "Bob:300");
        Start();
        Run("click btnRank");
        Assert.Equal("Ann 1500", Find("recordbt_Nomal/name").text + " " + Find("recordbt_Nomal/score").text);
        Assert.Equal("Bob 300", Find("recordbt_Dark/name").text + " " + Find("recordbt_Dark/score").text);
        // A mode with no saved record is expected to show a score of 0.
        Assert.Equal("0", Find("recordbt_Wave/score").text);
        // btnGlobal is hidden on the default platform; the IPhonePlayer run below clicks it and
        // expects a Game Center sign-in and leaderboard list.
        Assert.False(Root("排名窗口").asCom.GetChild("btnGlobal").visible);
        Run("click btnBack");
        Assert.Null(Root("排名窗口"));
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "IPhonePlayer");
        Start();
        Run("click btnRank", "click btnGlobal");
        Assert.Contains("[gamecenter] signed in", Output);
        Assert.Contains("[gamecenter] leaderboards:", Output);
    }

    [Fact]
    public void Job08_MoreGamesOpensTheChannelsStore()
    {
        Start();
        // Each bundle id maps to text expected in the output. The empty id expects no [browser]
        // line at all.
        var stores = new Dictionary<string, string>
        {
            { "a.official", "studio-games" }, { "a.google", "play.google.com" }, { "a.ios", "itunes.apple.com" }, { "", null },
        };
        foreach (var store in stores)
        {
            // The id changes between clicks without a restart, so the test expects the store to be
            // chosen at each click.
            Environment.SetEnvironmentVariable("UNITY_BUNDLE_ID", store.Key);
            ClearOutput();
            Run("click btnMoreGame", "click n6");
            Assert.Null(Root("询问跳转窗口"));
            Assert.Equal(store.Value != null, Output.Contains("[browser] "));
            // For the empty id this check passes on any output; the [browser] check above covers
            // that case.
            Assert.Contains(store.Value ?? "", Output);
        }
        Run("click btnMoreGame", "click btnClose");
        Assert.Null(Root("询问跳转窗口"));
    }

    [Fact]
    public void Job09_LanguageSwitchesIsKeptAndReloads()
    {
        Start();
        // Waits 2.2 s, as long as a launch, before opening help in the new language.
        Run("click btnLan", "wait 2.2", "click btnHelp");
        Assert.Equal("_zh", PlayerPrefs.GetString("lan"));
        Assert.StartsWith("移动", Find("帮助窗口/n1").text);
        Assert.Equal(1, Find("btnLan").asCom.GetController("c1").selectedIndex);
        // A restart keeps the language chosen through the lan pref.
        Start();
        Assert.Equal("开始", Find("btnStart").text);
        // A second click switches back and stores _en.
        Run("click btnLan", "wait 2.2", "click btnHelp");
        Assert.Equal("_en", PlayerPrefs.GetString("lan"));
        Assert.StartsWith("Move", Find("帮助窗口/n1").text);
    }

    [Fact]
    public void Job10_SoundSwitchesMusicAndEffects()
    {
        Start();
        ClearOutput();
        // Turning sound off switches off the GameStart music source.
        Run("click btnSound");
        Assert.Contains("[sound] GameStart off", Output);
        ClearOutput();
        Run("click btnHelp");
        // With sound off, opening help plays nothing, and both the sound pref and the button's
        // controller read 0.
        Assert.DoesNotContain("plays", Output);
        Assert.Equal(0, PlayerPrefs.GetInt("sound"));
        Assert.Equal(0, Find("btnSound").asCom.GetController("c1").selectedIndex);
        // Turned back on, the music loops again and the pref returns to 1.
        Run("click btnBack", "click btnSound");
        Assert.Contains("[sound] GameStart plays music (loop)", Output);
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
    }

    [Fact]
    public void Job11_AdsShowHideAndCallBack()
    {
        Start();
        ClearOutput();
        var results = new List<string>();
        Admanager.Instance.ShowBannerAd(1);
        Admanager.Instance.ShowBannerAd(2);
        Admanager.Instance.HideBannerAD(2);
        Admanager.Instance.ShowFullScreenAd(ok => results.Add("full " + ok));
        Assert.Empty(results);
        Run("wait 0.1");
        Admanager.Instance.ShowVideoAd(ok => results.Add("video " + ok));
        Run("wait 0.1");
        // Asked again with no wait between, both calls have already reported False, and no further
        // [ad] line is printed.
        Admanager.Instance.ShowFullScreenAd(ok => results.Add("full again " + ok));
        Admanager.Instance.ShowVideoAd(ok => results.Add("video again " + ok));
        Assert.Equal(new[] { "full True", "video True", "full again False", "video again False" }, results);
        Assert.Equal(new[]
        {
            "[ad] banner Banner at bottom centre", "[ad] banner MediumRectangle at bottom centre", "[ad] banners removed",
            "[ad] interstitial YOUR_ADMOB_INTERSTITIAL_ID", "[ad] rewarded video YOUR_ADMOB_REWARDED_VIDEO_ID",
        }, Array.FindAll(Output.Split(Environment.NewLine), l => l.StartsWith("[ad]")));
        admob.Admob.Instance().ClosesVideoEarly = true;
        Admanager.Instance.ShowVideoAd(ok => results.Add("video closed early " + ok));
        Run("wait 0.1");
        Assert.Equal("video closed early False", results.Last());
    }

    [Fact]
    public void Job12_AnalyticsReportSessionsAccountAndEvents()
    {
        Start();
        string account = PlayerPrefs.GetString("accountkey");
        // The first launch stores a GUID as the account key and reports it as both the account id
        // and the account name.
        Assert.True(Guid.TryParse(account, out _));
        Assert.Contains("[analytics] startSession", Output);
        Assert.Contains("[analytics] setAccount Account_Id=" + account + " Account_Name=" + account, Output);
        Start();
        // A second launch reuses the stored key.
        Assert.Equal(account, PlayerPrefs.GetString("accountkey"));
        ClearOutput();
        // Losing and regaining focus stops the session and then starts it again, giving the first
        // two expected lines.
        Run("focus off", "focus on");
        Admanager.LogError("e1", "bad");
        Admanager.LogEvent("ev", new Dictionary<string, string> { { "k", "v" } });
        Admanager.LogTimedEventBegin("t1");
        Admanager.LogTimedEventEnd("t1");
        Admanager.SubmitLoginGameRole();
        Admanager.OnChargeRequest("o1", 6, 60);
        Admanager.OnChargeOnlySuccess("o2");
        Admanager.OnChargeSuccess("o3");
        Admanager.OnChargeFail();
        Admanager.OnPurchase("sword", "weapon", 2, 30, "coin");
        Admanager.OnUse("sword", "weapon", 1, "fight");
        Admanager.OnReward("gem", "gift", 3, "daily");
        Admanager.StartLevel("L1");
        Admanager.FinishLevel("L1");
        Admanager.FailLevel("L2", "time");
        Admanager.StartTask("T1", TaskType.Main);
        Admanager.FinishTask("T1");
        Admanager.FailTask("T2", "quit");
        var expected = new[]
        {
            "stopSession", "startSession", "logError e1 bad", "logEvent ev k=v", "logTimedEventBegin t1", "logTimedEventEnd t1",
            "submitLoginGameRole dataType=1 roleId=1", "onChargeRequest Order_Id=o1 Product_Name=coin charge Currency_Amount=6",
            "onChargeOnlySuccess Order_Id=o2", "onChargeSuccess o3", "onChargeFail Order_Id=123456 Fail_Reason=test",
            "onPurchase Item_Id=sword Item_Type=weapon Item_Count=2 Virtual_Currency=30", "onUse Item_Id=sword Item_Type=weapon Item_Count=1 Use_Reason=fight",
            "onReward Item_Id=gem Item_Type=gift Item_Count=3 Use_Reason=daily", "startLevel Level_Id=L1 Seq_Num=1", "finishLevel L1",
            "failLevel Level_Id=L2 Fail_Reason=time", "startTask Task_Id=T1 Task_Type=1", "finishTask T1", "failTask Task_Id=T2 Fail_Reason=quit",
        };
        var lines = Output.Trim().Split(Environment.NewLine);
        // Equal counts mean every printed line is one of these reports, in this order. StartsWith
        // allows extra text after each report.
        Assert.Equal(expected.Length, lines.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            Assert.StartsWith("[analytics] " + expected[i], lines[i]);
        }
    }

    [Fact]
    public void Job13_SoundManagerPlaysMusicAndEffects()
    {
        SoundManager.Init();
        // On a fresh prefs file, Init stores 1 for both music and sound.
        Assert.Equal(new[] { 1, 1 }, new[] { PlayerPrefs.GetInt("music"), PlayerPrefs.GetInt("sound") });
        SoundManager.PlayBackGroundMusic("Sound/btn");
        SoundManager.PlaySound(Resources.Load<AudioClip>("Sound/land"));
        var music = Assert.Single(GameObject.FindGameObjectsWithTag("Sound")).GetComponent<AudioSource>();
        SoundManager.PlaySound(Resources.Load<AudioClip>("Sound/round"), false);
        // Without a second argument PlaySound loops, as the music does; with false it plays once.
        // All three lines name the source sound.
        Assert.Equal("[sound] sound plays btn (loop)\n[sound] sound plays land (loop)\n[sound] sound plays round\n", Output.Replace("\r", ""));
        // The one-shot source is tagged sound and is gone within 0.1 s. The music source is the
        // single object tagged Sound.
        Assert.Single(GameObject.FindGameObjectsWithTag("sound"));
        Program.Wait(0.1f);
        Assert.Empty(GameObject.FindGameObjectsWithTag("sound"));
        // Stopping fades: 0.1 s later the clip is still set, and 0.25 s later it is cleared and
        // the volume is 0.
        SoundManager.StopBackGroundMusic();
        Program.Wait(0.1f);
        Assert.NotNull(music.clip);
        Program.Wait(0.15f);
        Assert.Null(music.clip);
        Assert.Equal(0f, music.volume);
        SoundManager.PlayBackGroundMusic("Sound/btn");
        // Here a stop is followed by a new play within 0.1 s, and 0.15 s later the new clip land
        // is expected at full volume.
        SoundManager.StopBackGroundMusic();
        Program.Wait(0.1f);
        SoundManager.PlayBackGroundMusic("Sound/land");
        Program.Wait(0.15f);
        Assert.Equal("land", music.clip.name);
        Assert.Equal(1f, music.volume);
        ClearOutput();
        SoundManager.SoundEnable = false;
        SoundManager.MusicEnable = false;
        Program.Wait(0.02f);
        // Turning music off destroys the music object, which then tests false.
        Assert.False(music);
        SoundManager.PlaySound(Resources.Load<AudioClip>("Sound/round"), false);
        SoundManager.PlayBackGroundMusic("Sound/btn");
        // Once disabled, neither effects nor music print anything.
        Assert.Equal("", Output);
        Engine.Quit();
        // After the engine quits, Init reads back the stored off settings, and FairyGUI's stage
        // sound is off too.
        SoundManager.Init();
        Assert.False(SoundManager.MusicEnable);
        Assert.False(Stage.inst.soundEnabled);
    }

    [Fact]
    public void Job14_ToolsMaskAndFingerFollowTheTarget()
    {
        // The menu is fitted to full screen at 1080×1920. The scale then changes to 1080×2000, and
        // the menu is expected to follow.
        GRoot.inst.SetContentScaleFactor(1080, 1920);
        UIPackage.AddPackage("UI/Main");
        var menu = UIPackage.CreateObject("Main", "主界面").asCom;
        Tools.SetComponentFullScreen(menu);
        GRoot.inst.AddChild(menu);
        GRoot.inst.SetContentScaleFactor(1080, 2000);
        Assert.Equal(new Vector2(1080, 2000), menu.size);
        var target = menu.GetChild("btnStart");
        int calls = 0;
        Tools.CreateFingerAndClickMask(target, () => calls++);
        var mask = Root("guildfinger").asCom;
        // The mask's window is expected over btnStart at (340, 700), 400 by 120, and the finger at
        // (480, 700).
        Assert.Equal(new Rect(340, 700, 400, 120), new Rect(mask.GetChild("window").x, mask.GetChild("window").y, mask.GetChild("window").width, mask.GetChild("window").height));
        Assert.Equal(new Vector2(480, 700), mask.GetChild("fingerslide").xy);
        Run("click btnStart", "click btnStart");
        // Two clicks through the mask call back once, and the mask is gone afterwards.
        Assert.Equal(1, calls);
        Assert.Null(Root("guildfinger"));
        Assert.Equal(new Vector2(340, 700), Tools.CreateMask(target).GetChild("window").xy);
        Tools.CreateFinger(target);
        Assert.Equal(new Vector2(480, 700), Root("fingerslide").xy);
        // A finger created on its own is expected to go away when another button, here btnHelp, is
        // clicked.
        Run("click btnHelp");
        Assert.Null(Root("fingerslide"));
    }

    [Fact]
    public void Job15_DragGesturFiresOnceForADrag()
    {
        var host = new GComponent();
        var events = DragEvents(host);
        Stage.inst.TouchDown(host, new Vector2(100, 100));
        // The first move is (30, 10) from the touch point, mostly sideways, so a horizontal start
        // fires. The later move of (0, 190) in the same drag fires nothing more.
        Stage.inst.TouchMove(new Vector2(130, 110));
        Stage.inst.TouchMove(new Vector2(130, 300));
        Stage.inst.TouchUp();
        Stage.inst.TouchDown(host, new Vector2(100, 100));
        // A move of (-10, 50) is mostly downward, so this second drag starts vertical.
        Stage.inst.TouchMove(new Vector2(90, 150));
        Stage.inst.TouchUp();
        Assert.Equal(new[] { "h", "v" }, events);
    }
}
