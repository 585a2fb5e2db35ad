/*
 * Runs the game's main menu. Start loads saved best scores and fades a logo in. It then builds the
 * menu in the saved or system language, applies the saved sound setting, wires the buttons, and
 * fades the logo out over the menu. The special-mode, rank, help, more-games and tip windows are
 * created on demand, laid out full screen on GRoot and disposed by their own buttons; most of them
 * hide the banner ad while open and show it again on close. Starting a game adds a game window
 * with a Manager component and detaches the menu, which ShowHome adds back later.
 */
using FairyGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameStart :MonoBehaviour{
    GComponent _window;
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run; outside code
    /// reaches ShowHome, ShowTip and PlayBackMusic through it.
    /// </summary>
    public static GameStart Instance;
    AudioSource _audioSource;
    /// <summary>
    /// Holds "_zh" or "_en" once LoadLanguage has run. It is appended to "Text/UI" to pick the
    /// strings resource and is saved under the "lan" key.
    /// </summary>
    private string _languageSuffix;
    private bool _soundEnabled;
    /// <summary>
    /// PlayerPrefs key prefix; each mode's record key is this prefix plus the GameType value's
    /// string form. The same keys index RankOfPlayers and name the rows in the rank window.
    /// </summary>
    public static string RecordPrefix = "recordbt_";
    public Dictionary<string, Player> RankOfPlayers= new Dictionary<string, Player>();
    /// <summary>
    /// Minimum normal-mode record needed for each special mode. All four are compared against the
    /// same normal-mode score, never against the special mode's own record.
    /// </summary>
    int _specialFourteen = 1000;
    int _specialWave = 2000;
    int _specialDark = 3000;
    int _specialTower = 5000;
    /// <summary>
    /// Runs as a Unity coroutine; each "yield return 1" waits one frame before the fade loop
    /// continues.
    /// </summary>
    IEnumerator Start ()
    {
        Instance = this;
        _audioSource = GetComponent<AudioSource>();

        Admanager.Initialize();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;

        DG.Tweening.DOTween.Init(); 
        DG.Tweening.DOTween.defaultEaseType = DG.Tweening.Ease.Linear;

        // GetRanks must run before ShowSpecialLock and OnSpecial, which index RankOfPlayers
        // directly and would throw KeyNotFoundException if the entries were missing.
        GetRanks();
        UIConfig.defaultFont = "华文琥珀,黑体,方正粗圆_GBK,Gill Sans Ultra Bold,";
        UIConfig.buttonSound = Resources.Load<AudioClip>("Sound/btn");
        GRoot.inst.SetContentScaleFactor(1080, 1920);
        UIPackage.AddPackage("UI/Main");
        var logo = UIPackage.CreateObject("Main", "logo").asCom;
        var image = logo.GetChild("n13").asImage;
        image.alpha = 0;
        GRoot.inst.AddChild(logo);
        Tools.SetComponentFullScreen(logo);

        // Alpha grows by each frame's duration, so the fade-in takes about one second of real
        // time; at 60 fps each step adds about 0.0167 and the loop ends after about 60 frames.
        float alpha = 0;
        while (true)
        {
            alpha += Time.deltaTime;
            image.alpha = Mathf.Clamp01(alpha);
            if(alpha>= 1)
            {
                break;
            }
            yield return 1;
        }


        // The no-argument call creates _window, so it must come before every _window access below,
        // including the one inside LoadSound.
        LoadLanguage();
        LoadSound(true);
        _window.GetChild("btnStart").onClick.Add(OnGameStart);
        _window.GetChild("btnHelp").onClick.Add(OnHelp);
        _window.GetChild("btnRank").onClick.Add(OnRank);
        _window.GetChild("btnMoreGame").onClick.Add(OnMoreGame);

        ShowSpecialLock();
        _window.GetChild("btnSpecial").onClick.Add(OnSpecial);

        // Passing a suffix makes LoadLanguage save it and reload the GameStart scene, so this
        // Start runs again from the top.
        _window.GetChild("btnLan").onClick.Add(() =>
        {
            if (_languageSuffix == "_zh")
            {
                LoadLanguage("_en");
            }
            else
            {
                LoadLanguage("_zh");
            }
        });
        _window.GetChild("btnSound").onClick.Add(() =>
        {
            LoadSound();
        });

        Tools.SetComponentFullScreen(_window);
        // Index 0 puts the menu beneath the logo, so the fade-out below reveals the menu.
        GRoot.inst.AddChildAt(_window, 0);

        alpha = 1f;
        while (true)
        {
            alpha -= Time.deltaTime;
            image.alpha = Mathf.Clamp01(alpha);
            if (alpha <= 0)
            {
                break;
            }
            yield return 1;
        }

        logo.Dispose();


        // The key is written before help opens, so help opens by itself only on the first launch.
        if (!PlayerPrefs.HasKey("firstenter"))
        {
            PlayerPrefs.SetInt("firstenter", 1);
            OnHelp(null);
        }
    }

    /// <summary>
    /// Shows the special button's n4 child while the normal-mode record is below _specialFourteen.
    /// ShowHome calls this again so a new record is reflected.
    /// </summary>
    void ShowSpecialLock()
    {
        Player player = RankOfPlayers[RecordPrefix + GameType.Nomal];
        if (player.Score < _specialFourteen)
        {
            _window.GetChild("btnSpecial").asCom.GetChild("n4").visible = true;
        }
        else
        {
            _window.GetChild("btnSpecial").asCom.GetChild("n4").visible = false;
        }
    }

    /// <summary>
    /// With an empty suffix (startup), it uses the saved "lan" value or, if there is none, the
    /// system language, and always loads the strings. A non-empty suffix reloads strings only when
    /// it differs from the current one, but it always tears the UI down and reloads the scene.
    /// </summary>
    void LoadLanguage(string languageSuffix = "")
    {
        bool reload = false;
        if (string.IsNullOrEmpty(languageSuffix))
        {
            _languageSuffix = PlayerPrefs.GetString("lan");
            if (string.IsNullOrEmpty(_languageSuffix))
            {
                //第一次进入游戏，获取系统语言
                if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.ChineseSimplified)
                {
                    _languageSuffix = "_zh";
                }
                else
                {
                    _languageSuffix = "_en";
                }
            }
            reload = true;
        }
        else if (_languageSuffix != languageSuffix)
        {
            _languageSuffix = languageSuffix;
            reload = true;
        }
        if (reload)
        {
            PlayerPrefs.SetString("lan", _languageSuffix);
            // Loads strings from a resource named "Text/UI" plus the suffix, for example
            // Text/UI_zh. The strings source must be set before UI objects that use those strings
            // are created, so the startup call creates the menu only after it.
            var xml = new FairyGUI.Utils.XML(Resources.Load<TextAsset>("Text/UI" + _languageSuffix).text);
            UIPackage.SetStringsSource(xml);
            if (_window == null)
            {
                _window = UIPackage.CreateObject("Main", "主界面").asCom;
            }
            if (_languageSuffix == "_zh")
            {
                _window.GetChild("btnLan").asCom.GetController("c1").SetSelectedIndex(1);
            }
            else
            {
                _window.GetChild("btnLan").asCom.GetController("c1").SetSelectedIndex(0);
            }
        }
        if (!string.IsNullOrEmpty(languageSuffix))
        {
            // Removes and disposes every GRoot child and drops all packages before the scene
            // reloads; Start then adds the package and builds the UI again.
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            UIPackage.RemoveAllPackages();
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameStart");
        }
    }

    /// <summary>
    /// With isFirst, it reads the saved "sound" value, and a missing key counts as on. Otherwise it
    /// toggles: a stored 0 turns sound on and any other value turns it off; for example, a stored 1
    /// gives off. The result is written back as 1 or 0, so the next call flips it again.
    /// </summary>
    void LoadSound(bool isFirst = false)
    {
        if (isFirst)
        {
            if (PlayerPrefs.HasKey("sound"))
            {
                _soundEnabled = PlayerPrefs.GetInt("sound") > 0;
            }
            else
            {
                _soundEnabled = true;
            }
        }
        else
        {
            _soundEnabled = PlayerPrefs.GetInt("sound") == 0;
        }
        if (_soundEnabled)
        {
            // Controller index 1 marks the sound-on state and index 0 the sound-off state; the
            // language button uses index 1 for "_zh" in the same way.
            _window.GetChild("btnSound").asCom.GetController("c1").SetSelectedIndex(1);
            PlayerPrefs.SetInt("sound", 1);
            GRoot.inst.EnableSound();
            PlayBackMusic(true);
        }
        else
        {
            _window.GetChild("btnSound").asCom.GetController("c1").SetSelectedIndex(0);
            PlayerPrefs.SetInt("sound", 0);
            GRoot.inst.DisableSound();
            PlayBackMusic(false);
        }
    }

    /// <summary>
    /// Music plays only when the sound setting is on and the caller asks for it. In every other
    /// case the AudioSource is disabled, which stops playback.
    /// </summary>
    public void PlayBackMusic(bool play)
    {
        if(_soundEnabled && play)
        {
            _audioSource.enabled = true;
            _audioSource.Play();
        }
        else
        {
            _audioSource.enabled = false;
        }
    }

    void OnSpecial(EventContext context)
    {
        Player player = RankOfPlayers[RecordPrefix + GameType.Nomal];
        if (player.Score < _specialFourteen)
        {
            ShowTip(_specialFourteen);
            return;
        }
        // The early return above guarantees the record is at least _specialFourteen, so this mode
        // is unlocked whenever the window opens. A record of 2500 also unlocks wave (2000) but not
        // dark (3000) or tower (5000).
        bool fourteenOk = true;
        bool waveOk = RankOfPlayers[RecordPrefix + GameType.Nomal].Score >= _specialWave;
        bool darkOk = RankOfPlayers[RecordPrefix + GameType.Nomal].Score >= _specialDark;
        bool towerOk = RankOfPlayers[RecordPrefix + GameType.Nomal].Score >= _specialTower;
        // The banner stays hidden while this window is open. Only the close button shows it again;
        // starting a mode disposes the window without restoring the banner.
        Admanager.Instance.HideBannerAD(1);
        var specialWindow = UIPackage.CreateObject("Main", "特殊窗口").asCom;
        if (fourteenOk)
        {
            specialWindow.GetChild("btnForteen").asCom.GetChild("n6").visible = false;
        }
        if (waveOk)
        {
            specialWindow.GetChild("btnWave").asCom.GetChild("n6").visible = false;
        }
        if (darkOk)
        {
            specialWindow.GetChild("btnDark").asCom.GetChild("n6").visible = false;
        }
        if (towerOk)
        {
            specialWindow.GetChild("btnTower").asCom.GetChild("n6").visible = false;
        }
        // The unlock flags are captured when the window is created, so they do not change while it
        // stays open.
        specialWindow.GetChild("btnClose").onClick.Add(()=> {
            specialWindow.Dispose();
            Admanager.Instance.ShowBannerAd(1);
        });
        specialWindow.GetChild("btnForteen").onClick.Add(() =>
        {
            if(fourteenOk)
            {
                specialWindow.Dispose();
                StartGame(GameType.FourteenBlock);
            }
            else
            {
                ShowTip(_specialFourteen);
            }
        });
        specialWindow.GetChild("btnWave").onClick.Add(() =>
        {
            if (waveOk)
            {
                specialWindow.Dispose();
                StartGame(GameType.Wave);
            }
            else
            {
                ShowTip(_specialWave);
            }
        });
        specialWindow.GetChild("btnDark").onClick.Add(() =>
        {
            if (darkOk)
            {
                specialWindow.Dispose();
                StartGame(GameType.Dark);
            }
            else
            {
                ShowTip(_specialDark);
            }
        });
        specialWindow.GetChild("btnTower").onClick.Add(() =>
        {
            if (towerOk)
            {
                specialWindow.Dispose();
                StartGame(GameType.TwoTower);
            }
            else
            {
                ShowTip(_specialTower);
            }
        });
        Tools.SetComponentFullScreen(specialWindow);
        GRoot.inst.AddChild(specialWindow);
    }

    /// <summary>
    /// Unlike OnGameStart, this takes the mode as a parameter and leaves the banner state as it is.
    /// The menu is detached rather than disposed, so ShowHome can add it back.
    /// </summary>
    void StartGame(GameType gameType)
    {
        var gameWindow = UIPackage.CreateObject("Main", "游戏界面").asCom;
        gameWindow.name = "Game";
        Tools.SetComponentFullScreen(gameWindow);
        GRoot.inst.AddChild(gameWindow);
        var mgr = gameWindow.displayObject.gameObject.AddComponent<Manager>();
        mgr.GameType = gameType;
        _window.RemoveFromParent();
    }

    public void ShowTip(int score)
    {
        var tipWindow = UIPackage.CreateObject("Main", "提示窗口").asCom;
        Tools.SetComponentFullScreen(tipWindow);
        // The title text from the package is used as a format string, and the required score
        // replaces its {0}; a title without placeholders comes through unchanged.
        var text = tipWindow.GetChild("title").text;
        text = string.Format(text, score);
        tipWindow.GetChild("title").text = text;
        tipWindow.GetChild("n4").onClick.Add(() => {
            tipWindow.Dispose();
        });
        GRoot.inst.AddChild(tipWindow);
    }

    /// <summary>
    /// Creates one default Player per mode and then overwrites the entries that have saved values
    /// of the form "name:score". Splitting at the last colon keeps colons inside names, so
    /// "a:b:120" gives name "a:b" and score 120. A value with no colon keeps the defaults, and
    /// int.Parse throws on a non-numeric score. A second call would throw on the duplicate keys, so
    /// only Start calls it.
    /// </summary>
    void GetRanks()
    {
        RankOfPlayers.Add(RecordPrefix + GameType.Dark, new Player());
        RankOfPlayers.Add(RecordPrefix + GameType.TwoTower, new Player());
        RankOfPlayers.Add(RecordPrefix + GameType.FourteenBlock, new Player());
        RankOfPlayers.Add(RecordPrefix + GameType.Nomal, new Player());
        RankOfPlayers.Add(RecordPrefix + GameType.Wave, new Player());
        foreach (var item in RankOfPlayers.Keys)
        {
            if (PlayerPrefs.HasKey(item))
            {
                var data = PlayerPrefs.GetString(item);
                var num = data.LastIndexOf(":");
                if (num >= 0)
                {
                    var player = RankOfPlayers[item];
                    player.Name = data.Substring(0, num);
                    player.Score = int.Parse(data.Substring(num + 1));
                }
            }
        }
    }

    /// <summary>
    /// The confirm button opens a store page chosen by Admanager's platform checks. If none of them
    /// matches, the window just closes.
    /// </summary>
    void OnMoreGame(EventContext context)
    {
        var moreGameWindow = UIPackage.CreateObject("Main", "询问跳转窗口").asCom;
        Tools.SetComponentFullScreen(moreGameWindow);
        GRoot.inst.AddChild(moreGameWindow);
        moreGameWindow.GetChild("btnClose").onClick.Add(() =>
        {
            moreGameWindow.Dispose();
        });
        moreGameWindow.GetChild("n6").onClick.Add(() =>
        {
            if (Admanager.Instance.IsOfficial())
            {
                Application.OpenURL("http://www.studio-games.example/games.php");
            }
            else if (Admanager.Instance.IsGooglePlay())
            {
                Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
            }
            else if (Admanager.Instance.IsAppStore())
            {
                Application.OpenURL("https://itunes.apple.com/cn/developer/example-studio/id000000000");
            }
            moreGameWindow.Dispose();

        });
    }

    void OnRank(EventContext context)
    {
        var rankWindow = UIPackage.CreateObject("Main", "排名窗口").asCom;
        Tools.SetComponentFullScreen(rankWindow);
        // Each row is found by a child named after the record key, so the rank window needs a
        // child for every key in RankOfPlayers.
        foreach (var key in RankOfPlayers.Keys)
        {
            var player = RankOfPlayers[key];
            var item = rankWindow.GetChild(key).asCom;
            item.GetChild("name").text = player.Name;
            item.GetChild("score").text = player.Score.ToString();
        }
        // The global leaderboard is offered only on iOS, through Unity's Social API. An
        // unauthenticated user is asked to sign in first, and the leaderboard opens only if
        // sign-in succeeds.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            rankWindow.GetChild("btnGlobal").onClick.Add(() => {
                if (Social.localUser.authenticated)
                {
                    Social.ShowLeaderboardUI();
                }
                else
                {
                    Social.localUser.Authenticate((success) => {
                        if (success)
                        {
                            Social.ShowLeaderboardUI();
                        }
                    });
                }
            });
        }
        else
        {
            rankWindow.GetChild("btnGlobal").visible = false;
        }
        rankWindow.GetChild("btnBack").onClick.Add(() =>
        {
            Admanager.Instance.ShowBannerAd(1);
            rankWindow.Dispose();
        });
        Admanager.Instance.HideBannerAD(1);
        GRoot.inst.AddChild(rankWindow);
    }

    /// <summary>
    /// Also called from Start on the first launch with a null context, which is not read here.
    /// </summary>
    void OnHelp(EventContext context)
    {
        var helpWindow = UIPackage.CreateObject("Main", "帮助窗口").asCom;
        Tools.SetComponentFullScreen(helpWindow);
        helpWindow.GetChild("btnBack").onClick.Add(()=> {
            Admanager.Instance.ShowBannerAd(1);
            helpWindow.Dispose();
        });
        GRoot.inst.AddChild(helpWindow);
        Admanager.Instance.HideBannerAD(1);
    }

    void OnGameStart(EventContext context)
    {
        var gameWindow = UIPackage.CreateObject("Main", "游戏界面").asCom;
        gameWindow.name = "Game";
        Tools.SetComponentFullScreen(gameWindow);
        GRoot.inst.AddChild(gameWindow);
        var mgr = gameWindow.displayObject.gameObject.AddComponent<Manager>();
        mgr.GameType = GameType.Nomal;
        _window.RemoveFromParent();
        Admanager.Instance.HideBannerAD(1);
    }

    /// <summary>
    /// Returns to the menu by adding _window back and showing the banner. With changeColor, it
    /// refreshes the special-button state, picks one of the five colors at random (the integer
    /// Range excludes its upper bound, so indices 0 to 4), and shows a full-screen ad.
    /// </summary>
    public void ShowHome(bool changeColor =false)
    {
        GRoot.inst.AddChild(_window);
        Admanager.Instance.ShowBannerAd(1);
        if (changeColor)
        {
            ShowSpecialLock();
            string[] homeBgColors = new string[] { "#336699", "#cc6699", "#669966", "#66cc99", "#ff9966" };
            var background = _window.GetChild("n9").asCom.GetChild("background").asGraph;
            background.color = FairyGUI.Utils.ToolSet.ConvertFromHtmlColor(homeBgColors[UnityEngine.Random.Range(0, homeBgColors.Length)]);
            Admanager.Instance.ShowFullScreenAd(null);
        }
    }
}
