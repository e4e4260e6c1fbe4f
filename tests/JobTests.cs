// One test per job (shared/JOBS.md J1-J13), each driven as the player joins it: the player's scenes, clicks, sends and
// fingers, the server stand-in in-process where the job talks to it.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests that need the server call ServerUp themselves: J3 to J9 run without one, and J10 starts it
/// midway to exercise the retry path.
/// </summary>
public class JobTests : GameTest
{
    const string Ui = "/UI Root (3D)";
    /// <summary>
    /// Prefix for the selected song's record labels (Seg, Time, Score); the trailing slash lets the
    /// label name be appended.
    /// </summary>
    const string Count = Ui + "/PanelSong/PanelCount/";

    #region helpers
    // 重新启动: 新的引擎与 Conf, 同一个存储根目录
    static void Reboot()
    {
        // Only the host is reset, so Root and the environment stay; the new engine reads back what
        // the previous run saved and rescans the pool.
        Host.Reset();
        Wait(PoolReady);
    }

    // 直接开始一局 (开始的路径由 J6 覆盖)
    static Game Play(int iID, int iHard)
    {
        Wait(PoolReady);
        // Selection is set on the pool before the Game scene loads directly, skipping the Menu and
        // Load scenes.
        Conf.Instance.m_MusicConfPool.ID = iID;
        Conf.Instance.m_MusicConfPool.Hard = iHard;
        global::Load.LoadScence(Scence.Game);
        Until(() => Application.loadedLevelName == "Game");
        Game g = Find<Game>(Ui);
        Until(() => g.Run);
        return g;
    }

    /// <summary>
    /// Child 0 of PanelBeat isn't counted as a button, so button iID sits at child iID + 1.
    /// </summary>
    static BeatButton Beat(int iID) { return Find(Ui + "/PanelBeat").transform.GetChild(iID + 1).GetComponent<BeatButton>(); }

    // 按钮中心的屏幕点 (UI 点 + (427, 240))
    static Vector2 BeatPos(int iID)
    {
        float[] x = { -330f, -198f, -66f, 66f, 198f, 330f };
        float[] y = { 89f, -42f, -174f };
        // Six columns by three rows, so ids 0 to 17 are valid. Button 14 is column 2, row 2: (-66
        // + 427, -174 + 240) = (361, 66). Button 1 is (229, 329).
        return new Vector2(x[iID % 6] + 427, y[iID / 6] + 240);
    }

    // 等按钮亮起, 动画 (20 帧) 到第 iFrame 帧时点它 (12-17 帧是 great), 等分数加上
    static void TapBeat(int iID, int iFrame)
    {
        Until(() =>
        {
            // ps stays null until the normal animation has been spawned under the button, so both
            // Playing and the frame count are required.
            PackedSprite ps = Unitil.FindChildTransformComponent<PackedSprite>(Beat(iID).gameObject, "AnimBeatNormal(Clone)");
            return Beat(iID).Playing && ps != null && ps.CurFrame >= iFrame;
        });
        // Assumes the gesture instance is the touch-screen one, so fingers can be pressed
        // directly.
        TouchScreenGestures ts = (TouchScreenGestures)FingerGestures.Instance;
        ts.Down(0, BeatPos(iID));
        ts.Up(0, BeatPos(iID));
        // Down and Up land at the same point in the same frame; the following 0.06 s lets the
        // score label update.
        Host.Run(0.06f);
    }

    static int ScoreNow() { return int.Parse(Text(Ui + "/PanelScore/Score")); }
    static string Label(GameObject go, string strName) { return Unitil.FindChildTransformComponent<UILabel>(go, strName).text; }
    static string Sprite(string strPath) { return Find<UISprite>(strPath).spriteName; }

    static string Tex(UITexture ut)
    {
        // Empty when there is no UITexture or its material has no main texture, so a missing logo
        // compares as "".
        return ut != null && ut.material.mainTexture ? ut.material.mainTexture.name : string.Empty;
    }

    static void Command(string strLine)
    {
        int w = 0;
        // The ref value Player.Command fills is discarded.
        Player.Command(strLine, ref w);
    }

    // Title 菜单轮中间 (缩放为 1) 的一项
    static GameObject TitleCentre()
    {
        Transform t = Find(Ui + "/PanelMenu/Items").transform;
        for (int i = 0; i < t.childCount; i++)
        {
            // Exact scale 1 marks the centre item; when no child has exactly 1 (the wheel
            // mid-turn), null is returned.
            if (t.GetChild(i).localScale.x == 1) return t.GetChild(i).gameObject;
        }
        return null;
    }

    static string TitleCentreSprite() { return Unitil.FindChildTransformComponent<UISprite>(TitleCentre(), "Sprite").spriteName; }

    // 服务器替身的日志写在 Console 上: 测试期间收下来
    sealed class ServerLog : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor swaps Console.Out, so this holds the
        /// writer Dispose must put back.
        /// </summary>
        readonly TextWriter m_Old = Console.Out;
        readonly StringWriter m_Text = new StringWriter();
        readonly TextWriter m_Sync;

        public ServerLog()
        {
            // The synchronized wrapper locks on itself for every write, so the lock in Saw keeps
            // ToString from running during a write from another thread.
            m_Sync = TextWriter.Synchronized(m_Text);
            Console.SetOut(m_Sync);
        }

        public bool Saw(string s)
        {
            lock (m_Sync) return m_Text.ToString().Contains(s);
        }

        public void Dispose() { Console.SetOut(m_Old); }
    }
    #endregion

    [Fact]
    public void J1_StartAndTitle_BootMakesStorageAndPoolThenTheWheelTurnsAndOpens()
    {
        ServerUp();
        // Cleared so the later Wait sees the address filled during this test, not left over from
        // an earlier one.
        Conf.m_strWedIndex = string.Empty;
        Load("Title");
        Wait(PoolReady);
        Conf c = Conf.Instance;
        // These folders are the ones the Android bridge's getSDPath creates under the storage
        // root.
        foreach (string d in new string[] { "Musicbox", "Pic", "Temp", "Data", "GPY" })
        {
            Assert.True(Directory.Exists(Root + "MiteNo/" + d), d);
        }
        Assert.True(File.Exists(Root + "MiteNo/Musicbox/Game3C_E.jar"));
        Assert.True(File.Exists(Root + "MiteNo/Data/Common2.MPQ"));
        // The saved data file must not contain the plain text "LogonCount".
        Assert.DoesNotContain("LogonCount", File.ReadAllText(Root + "MiteNo/Data/Common2.MPQ"));
        Assert.Equal(3, c.m_MusicConfPool.GetCount());
        Assert.Equal(1, c.m_cdGlobal.GetLogonCount());
        Wait(() => Conf.m_strWedIndex.Length > 0);
        Assert.Equal("http://www.musicbox-service.example:8082", Conf.m_strWedIndex);
        Wait(() => Saw("Title.mp3") && Saw("[music] play"));

        // 轮: Help, Start, Exit; 中间是 Start, 拖一下换成 Exit, 拖回来再点开始
        List<string> items = new List<string>();
        Transform ti = Find(Ui + "/PanelMenu/Items").transform;
        for (int i = 0; i < ti.childCount; i++) items.Add(Unitil.FindChildTransformComponent<UISprite>(ti.GetChild(i).gameObject, "Sprite").spriteName);
        // Three items with a copy at each end, so the ring wraps: dragging +70 brings Exit to the
        // centre, and dragging -70 brings Help (as in J3).
        Assert.Equal(new string[] { "MenuExit", "MenuHelp", "MenuStart", "MenuExit", "MenuHelp" }, items);
        Assert.Equal("MenuStart", TitleCentreSprite());
        Player.Drag(TitleCentre(), new Vector2(0, 70));
        Assert.Equal("MenuExit", TitleCentreSprite());
        Player.Drag(TitleCentre(), new Vector2(0, -70));
        Assert.Equal("MenuStart", TitleCentreSprite());
        Player.Click(TitleCentre());
        Until(() => Application.loadedLevelName == "Menu");
        // Every test ends with this check: any exception the engine caught during the run fails
        // it.
        Assert.Empty(Host.Exceptions);

        // 下次启动读回存档: 登录次数加一
        Reboot();
        // Read back from the saved file by the new engine: first boot 1, second 2.
        Assert.Equal(2, Conf.Instance.m_cdGlobal.GetLogonCount());

        // 工作线程把 300 首歌加进歌曲库时, 主线程一直在读它
        string strXML = MusicBox.ConfSecret.Decrypt(File.ReadAllBytes(Root + "MiteNo/Musicbox/Game1A_E.jar"));
        for (int i = 100; i < 400; i++)
        {
            File.WriteAllBytes(Root + "MiteNo/Musicbox/Game" + i + "A_E.jar", EncryptChart(strXML.Replace("ID=\"1\"", "ID=\"" + i + "\"")));
        }
        // The reset starts a new scan while this thread keeps reading the pool.
        Host.Reset();
        MusicConfPool pool = Conf.Instance.m_MusicConfPool;
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        while (pool.GetCount() < 303 && sw.Elapsed.TotalSeconds < 20)
        {
            // ID 0 is never written, so this stays null; an exception from reading while the
            // worker adds songs would surface here.
            Assert.Null(pool.GetMusicConf(0));
        }
        Assert.Equal(303, pool.GetCount());
    }

    [Fact]
    public void J2_TitleExtras_StoreAdsQQLoginAndExitReportAndQuit()
    {
        ServerUp();
        using (ServerLog log = new ServerLog())
        {
            Load("Title");
            Wait(PoolReady);
            Click(Ui + "/PanelUI/Ad360");
            Assert.True(Saw("[url] http://openbox.mobilem.360.cn/"));
            Click(Ui + "/PanelUI/AdKw");
            Assert.True(Saw("[url] http://m.baidu.com/app"));
            // "uuid-0001" is the bridge's fallback when MUSICBOX_UUID is unset.
            Wait(() => log.Saw("/Admin/MusicBox.asmx/TitleAdsClick?strUserUuid=uuid-0001"));

            Click(Ui + "/Login/QQ");
            // The bridge formats an AndroidJavaObject argument as "activity", which shows the
            // current activity was passed.
            Assert.True(Saw("[activity] LoginAndSend(activity)"));
            // Plays the activity's success answer as a message to Conf_Singleton; after it the
            // login panel is gone and the nickname is shown.
            Command("send Conf_Singleton OnQQSuccess nick");
            Assert.Null(Find(Ui + "/Login"));
            Assert.Equal("nick", Text(Ui + "/PanelUI/Nick"));

            Click(Ui + "/PanelUI/Store");
            // showPoster is reported at the click, before the Store scene has loaded.
            Assert.True(Saw("[activity] showPoster()"));
            Until(() => Application.loadedLevelName == "Store");
            Host.Run(1);
            Click(Ui + "/Panel/Back");
            Until(() => Application.loadedLevelName == "Title");
            Host.Run(1);

            Host.KeyDown(KeyCode.Escape);
            // One step is enough for the key to be handled: the exit call and the quit request
            // follow at once.
            Host.Step();
            Assert.True(Saw("[activity] U3DExit()"));
            Assert.True(Host.QuitRequested);
            // The play-duration report reaches the server after quit is requested, so the test
            // waits in real time.
            Wait(() => log.Saw("/Admin/MusicBox.asmx/UserExitGame?strDuration="));
        }
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J3_Help_OpensFromTheWheelAndBackReturnsToTitle()
    {
        Load("Title");
        Player.Drag(TitleCentre(), new Vector2(0, -70));
        Assert.Equal("MenuHelp", TitleCentreSprite());
        // Set as a static before the click; one step after Help loads, the camera already uses it.
        ConfScreen.m_iOrthographicSize = 250;                           // Ver3 存过的屏幕设置
        Player.Click(TitleCentre());
        Until(() => Application.loadedLevelName == "Help");
        Host.Step();
        Assert.Equal(250f, Camera.main.orthographicSize);
        Assert.NotNull(Find(Ui + "/HelpPage"));
        Click(Ui + "/Back");
        Until(() => Application.loadedLevelName == "Title");
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J4_SongMenu_ShowsTheCentreSongSwitchesDifficultySavesBombAndGoesBack()
    {
        Wait(PoolReady);
        MusicConfItem item = Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 1);
        item.Score = 2100;
        item.Played = true;
        // Song 1, difficulty 1 gets a saved record before the menu opens, so the menu must read it
        // back from storage.
        item.Save();
        ToMenu();
        // Difficulty 0 is selected first: 30 segments and score 0, unlike the saved difficulty 1.
        Until(() => Text(Count + "Seg") == "30");
        Assert.Equal("00:30", Text(Count + "Time"));
        Assert.Equal("0", Text(Count + "Score"));
        Assert.Equal("Logo1", Tex(Find<UITexture>(Ui + "/PanelSong/PanelLogo/Logo")));
        Assert.NotNull(Find(Ui + "/PanelSong/Hard2"));
        // No recording exists yet, so there is no Replay button.
        Assert.Null(Find(Ui + "/PanelSong/Replay"));
        Assert.True(Saw("Sound1.mp3"));
        Assert.Equal("0", Text(Ui + "/PanelTopLeft/LePoint"));
        Assert.NotNull(Find("MenuHelp1(Clone)"));
        Assert.Equal("Value2", Sprite(Ui + "/PanelSong/Hard1/Value"));
        Transform items = Find(Ui + "/PanelMusic/Items").transform;
        for (int i = 0; i < items.childCount; i++)
        {
            // Items with Index -1 are empty wheel slots and show the "Wait" texture.
            if (items.GetChild(i).GetComponent<MusicDraggableItem>().Index == -1) Assert.Equal("Wait", Tex(Unitil.FindChildTransformComponent<UITexture>(items.GetChild(i).gameObject, "Name")));
        }

        // 难度按钮换记录; 炸弹开关按歌曲和难度存
        Click(Ui + "/PanelSong/Hard1");
        // Switching difficulty shows 55 segments and the 2100 saved above.
        Assert.Equal("55", Text(Count + "Seg"));
        Assert.Equal("2100", Text(Count + "Score"));
        Click(Ui + "/PanelSong/Bomb");
        Assert.True(Find<UISprite>(Ui + "/PanelSong/Bomb/Sprite (Forbit)").enabled);

        // 转两格到第三首: 未解锁
        Player.Drag(Find(Ui + "/PanelMusic/Items/item0"), new Vector2(0, 90));
        Host.Run(0.5f);
        Player.Drag(Find(Ui + "/PanelMusic/Items/item0"), new Vector2(0, 90));
        Until(() => Text(Count + "Seg") == "35");
        Assert.Equal("Lock", Sprite(Ui + "/PanelSong/Hard0/Value"));

        // 经过空位回到第三首, 再经过空位到第一首: 开始按钮和歌曲的 Logo 都回来
        foreach (int iDrag in new int[] { 90, -90, 90, 90 })
        {
            Player.Drag(Find(Ui + "/PanelMusic/Items/item0"), new Vector2(0, iDrag));
            Host.Run(0.5f);
            // Checked only after the backward drag (song 3, Logo3) or once song 1 (30 segments,
            // Logo1) is reached.
            if (iDrag < 0 || Text(Count + "Seg") == "30")
            {
                Assert.NotNull(Find(Ui + "/PanelStart/BtnChoise"));
                Assert.Equal(iDrag < 0 ? "Logo3" : "Logo1", Tex(Find<UITexture>(Ui + "/PanelSong/PanelLogo/Logo")));
            }
            // 大 Logo 用过的小 Logo 缓存没被销毁
            for (int i = 0; i < items.childCount; i++)
            {
                MusicDraggableItem mdi = items.GetChild(i).GetComponent<MusicDraggableItem>();
                // Each real item's small logo must still carry its own texture after the big logo
                // has shown it.
                if (mdi.Index >= 0) Assert.Equal("Logo" + (mdi.Index + 1), Tex(mdi.m_utLogoSmall));
            }
        }
        Assert.Equal("30", Text(Count + "Seg"));

        Click(Ui + "/Back");
        Until(() => Application.loadedLevelName == "Title");
        Assert.Empty(Host.Exceptions);

        Reboot();
        // The bomb toggle turned difficulty 1 off; difficulty 0 keeps its own true value, so the
        // flag is stored per song and difficulty.
        Assert.False(Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 1).UseBomb);
        Assert.True(Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 0).UseBomb);
    }

    [Fact]
    public void J5_Achievements_ListAll26AndTheDialogShowsTheWonOne()
    {
        Wait(PoolReady);
        // Won before the menu opens, so the list and the total are built from the stored result.
        Conf.Instance.m_AchievementPool.GetItem(6).Win();
        ToMenu();
        Transform grid = Find(Ui + "/PanelAchievement/Grid").transform;
        Assert.Equal(26, grid.childCount);
        Assert.Equal(new Color(1, 1, 1, 1), Find<UISprite>(Ui + "/PanelAchievement/Grid/item6/Sprite").color);
        Assert.NotEqual(new Color(1, 1, 1, 1), Find<UISprite>(Ui + "/PanelAchievement/Grid/item5/Sprite").color);
        // One won achievement gives a total of 10.
        Assert.Equal("10", Text(Ui + "/PanelTopRight/Achievement"));

        Click(Ui + "/PanelAchievement/Grid/item6");
        GameObject dlg = Find(Ui + "/AchievementDlg(Clone)");
        Assert.Equal("我从来不看分数", Label(dlg, "Name"));
        Assert.Equal("得分小于一首歌曲总分的10%.", Label(dlg, "Info"));
        Assert.Equal(Conf.Instance.m_AchievementPool.GetItem(6).Time, Label(dlg, "Time"));
        Assert.True(Unitil.FindChildTransformComponent<UILabel>(dlg, "Time").enabled);
        Assert.Equal("10", Label(dlg, "Score"));
        Assert.Equal("100", Label(dlg, "LePoint"));
        Click(Ui + "/AchievementDlg(Clone)/Close");
        // The dialog is gone only after a step, not at the click.
        Host.Step();
        Assert.Null(Find(Ui + "/AchievementDlg(Clone)"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J6_PlayASong_GreatTapScoresCritLateTapNormalAndMissesCostHeartsThenCombo()
    {
        Wait(PoolReady);
        ToMenu();
        Click(Ui + "/PanelStart/BtnChoise");
        Until(() => Application.loadedLevelName == "Load");
        Host.Step();
        // The Load scene shows song 1's logo before switching to Game on its own.
        Assert.Equal("Logo1", Tex(Find<UITexture>(Ui + "/PanelLoad/Logo")));
        Until(() => Application.loadedLevelName == "Game");
        Game g = Find<Game>(Ui);
        Until(() => g.Run);
        Assert.Equal(GameType.Normal, g.m_GameType);
        Hit hit = Find<Hit>(Ui + "/PanelHit/Hit");

        // 第一拍 (3 秒, 按钮 1) 在 great 区里按: 暴击分 (100..149)
        TapBeat(1, 14);
        Assert.NotNull(Unitil.FindChildGameObject(Beat(1).gameObject, "AnimBeatGreat(Clone)"));
        int iCrit = ScoreNow();
        Assert.InRange(iCrit, 100, 149);
        // 第二拍 (按钮 14) 晚按: 普通分 100
        TapBeat(14, 18);
        Assert.NotNull(Unitil.FindChildGameObject(Beat(14).gameObject, "AnimBeatCool(Clone)"));
        Assert.Equal(iCrit + 100, ScoreNow());

        // 连击到 6 才显示三颗心
        foreach (int b in new int[] { 16, 0, 7, 15 }) TapBeat(b, 14);
        Assert.Equal(6, hit.Count);
        // The label lags the counter, so it is awaited separately.
        Until(() => Text(Ui + "/PanelHit/Hit") == "6");
        UISprite h1 = Find<UISprite>(Ui + "/PanelUI/Heard/Heard1"), h3 = Find<UISprite>(Ui + "/PanelUI/Heard/Heard3");
        Assert.True(h1.enabled && h3.enabled);

        // 漏一拍少一颗心, 漏完三颗连击归零
        Until(() => !h3.enabled, 5);
        Assert.True(h1.enabled);
        Assert.Equal(1, hit.MisCount);
        Assert.Equal(6, hit.Count);
        Until(() => !h1.enabled, 5);
        // When heart 1 goes out, the combo resets to 0 and its label is cleared.
        Assert.Equal(0, hit.Count);
        Assert.Equal(string.Empty, Text(Ui + "/PanelHit/Hit"));
        Assert.True(Find<UISlider>(Ui + "/PanelUI/Progress/Progress Bar").sliderValue > 0.25f);

        // 切拍子落在放过动画的按钮上 (按钮 7 点过): 放自己的切动画, 到时没切就算漏
        BeatButton b7 = Beat(7);
        // Started directly instead of waiting for a cut beat in the chart; the arguments are
        // passed as they stand.
        b7.Start(BeatType.Cut, 0, 1000, 100, false, 150, false, 0);
        Host.Step();
        Assert.NotNull(Unitil.FindChildGameObject(b7.gameObject, "AnimBeatCut(Clone)"));
        Until(() => !b7.Playing, 2);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J7_PauseAndBackground_PauseFreezesTheGameResumeGoesOnAppPauseRestarts()
    {
        Game g = Play(1, 0);
        Host.Run(1);
        UISlider bar = Find<UISlider>(Ui + "/PanelUI/Progress/Progress Bar");
        Click(Ui + "/PanelUI/Pause");
        // Run and the music report change at the click, without a frame step.
        Assert.False(g.Run);
        Assert.True(Saw("[music] pause"));
        // The pause dialog appears one step later.
        Host.Step();
        GameObject dlg = Find(Ui + "/Pause(Clone)");
        Assert.Equal("Logo1", Tex(Unitil.FindChildTransformComponent<UITexture>(dlg, "Logo")));
        Assert.Equal("Hard0", Unitil.FindChildTransformComponent<UISprite>(dlg, "Hard").spriteName);

        // 暂停 3 秒: 进度不动, 第一拍 (3 秒) 不出现
        float fPaused = bar.sliderValue;
        Host.Run(3);
        Assert.Equal(fPaused, bar.sliderValue);
        Assert.False(Beat(1).Playing);

        int iPlays = Lines.FindAll(l => l == "[music] play").Count;
        Click(Ui + "/Pause(Clone)/UI/Resume");
        Until(() => g.Run);
        // Counted by whole-line equality, so resume must add exactly one play report.
        Assert.Equal(iPlays + 1, Lines.FindAll(l => l == "[music] play").Count);
        Until(() => Beat(1).Playing, 3);
        Assert.True(bar.sliderValue > fPaused);

        // 切到后台再回来: 重新开始
        float fBefore = bar.sliderValue;
        Host.ApplicationPause(true);
        Assert.False(g.Run);
        Host.Run(1);
        Host.ApplicationPause(false);
        Until(() => g.Run);
        // After the app returns from the background the song restarts, so progress is lower than
        // before.
        Assert.True(bar.sliderValue < fBefore);

        // 暂停框的退出回到菜单
        Click(Ui + "/PanelUI/Pause");
        Click(Ui + "/Pause(Clone)/UI/Exit");
        Until(() => Application.loadedLevelName == "Menu");
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J8_Result_ShowsTheFiguresSavesTheNewBestAndReplayAndWinsAnAchievement()
    {
        Play(1, 0);
        TapBeat(1, 14);
        int iScore = ScoreNow();
        // Up to 40 s for the song to end on its own after the single tap.
        Until(() => Find(Ui + "/Result(Clone)") != null, 40);
        GameObject res = Find(Ui + "/Result(Clone)");
        Assert.Equal(iScore.ToString(), Label(res, "Score"));
        // Reads 0 on this first play, although the new score is already saved in the item.
        Assert.Equal("0", Label(res, "BestScore"));
        Assert.Equal("Value1", Unitil.FindChildTransformComponent<UISprite>(res, "Value").spriteName);
        MusicConfItem item = Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 0);
        Assert.Equal(iScore, item.Score);
        Assert.Equal(Label(res, "Mis"), item.Mis.ToString());
        // The recording of this play is saved as a file in the GPY folder.
        Assert.True(File.Exists(Root + "MiteNo/GPY/Game1A.gpy"));

        // 得分不到 10%: 成就 6, 加 100 乐币, 成就分 10 解开第三首
        Assert.NotNull(Find(Ui + "/AchievementDlg(Clone)"));
        Assert.True(Conf.Instance.m_AchievementPool.GetItem(6).Success);
        Assert.Equal(100, Conf.Instance.m_cdGlobal.GetLePoint());
        Assert.True(Conf.Instance.m_MusicConfPool.GetMusicConfItem(3, 0).Open);
        Assert.Empty(Host.Exceptions);

        // 重新启动后菜单显示新纪录和回放按钮
        Reboot();
        ToMenu();
        // After a reboot the new best and the Replay button are rebuilt from the saved item and
        // recording.
        Until(() => Text(Count + "Score") == iScore.ToString());
        Assert.NotNull(Find(Ui + "/PanelSong/Replay"));
        Assert.Equal(iScore, Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 0).Score);
    }

    [Fact]
    public void J9_Replays_TheMenuReplayPlaysTheRecordingWithItsScores()
    {
        // 一局的录像: 第一拍按下, 记了 777 分, 4 颗心
        Wait(PoolReady);
        RePlay rp = Conf.Instance.m_RePlay;
        rp.StartGame(GameType.Normal);
        // (-198, 89) is button 1's UI point, i.e. BeatPos(1) minus (427, 240).
        rp.AddRecord(3.2f, RecordType.FingerDown, 0, new Vector2(-198, 89), Vector2.zero);
        rp.AddRecord(3.25f, RecordType.FingerUp, 0, new Vector2(-198, 89), Vector2.zero);
        rp.AddRecord(3.3f, RecordType.ScoreCrit, 777, new Vector2(-198, 89));
        // Song 1, difficulty 0, score 777; the Mis of 29 and the 4 hearts are what the result and
        // Hit show later.
        rp.StopGame(1, 0, 777, 0, 0, 29, 1, 4);
        rp.Write();
        rp.ExitGame();

        ToMenu();
        Until(() => Find(Ui + "/PanelSong/Replay") != null);
        Click(Ui + "/PanelSong/Replay");
        Until(() => Application.loadedLevelName == "Game");
        Game g = Find<Game>(Ui);
        Until(() => g.Run);
        // The menu's replay runs as RePlayOther, and Hit takes its heart count from the recording.
        Assert.Equal(GameType.RePlayOther, g.m_GameType);
        Assert.Equal(4, Find<Hit>(Ui + "/PanelHit/Hit").GetMaxUnClickCount());
        Until(() => ScoreNow() == 777, 5);
        // Replayed fingers spawn a visible touch marker.
        Assert.NotNull(Find("Touch(Clone)"));
        Until(() => Find(Ui + "/Result(Clone)") != null, 40);
        GameObject res = Find(Ui + "/Result(Clone)");
        Assert.Equal("777", Label(res, "Score"));
        Assert.Equal("29", Label(res, "Mis"));
        // Watching a replay leaves the saved best at 0.
        Assert.Equal(0, Conf.Instance.m_MusicConfPool.GetMusicConfItem(1, 0).Score);
        Assert.Empty(Host.Exceptions);
    }

    // 商店卡片已取到名字和图 (取到商品表前卡片是停用的)
    static bool Card(string strPath)
    {
        StoreGlideItem sgi = Find<StoreGlideItem>(strPath);
        // Null-safe: false until the card exists and has its name and image.
        return sgi != null && sgi.InitSucess;
    }

    static List<GameObject> RankRows(Rank r)
    {
        List<GameObject> rows = new List<GameObject>();
        Transform t = Unitil.FindChildGameObject(r.gameObject, "PanelUI").transform;
        for (int i = 0; i < t.childCount; i++)
        {
            // Only cloned rows are kept; inactive ones stay in the list, so callers check active.
            if (t.GetChild(i).name == "RankItem(Clone)") rows.Add(t.GetChild(i).gameObject);
        }
        return rows;
    }

    [Fact]
    public void J10_Rank_RetriesWhenDownListsTheBoardUploadsAndPlaysAnotherPlayersReplay()
    {
        // 服务器没开: 重试/取消; 开了再重试: 排行 (2 行, 有录像的行有回放按钮)
        Wait(PoolReady);
        ToMenu();
        Click(Ui + "/PanelSong/Rank");
        Rank r = Find<Rank>(Ui + "/Rank(Clone)");
        // No server yet, so the request fails and the retry/cancel prompt appears with the
        // LoadTip2 sprite.
        Wait(() => Unitil.FindChildGameObject(r.gameObject, "Cancel").active);
        Assert.Equal("LoadTip2", Unitil.FindChildTransformComponent<UISprite>(r.gameObject, "LoadTip").spriteName);
        ServerUp();
        // OK retries, this time against the started server.
        Player.Click(Unitil.FindChildGameObject(r.gameObject, "OK"));
        Wait(() => Unitil.FindChildGameObject(r.gameObject, "PanelUI").active);
        List<GameObject> rows = RankRows(r);
        Assert.True(rows[0].active && rows[1].active && !rows[2].active);
        Assert.Equal("1500", Label(rows[0], "Score"));
        Assert.Equal("600", Label(rows[1], "Score"));
        Assert.False(Unitil.FindChildTransformComponent<UISprite>(rows[0], "Uuid").enabled);
        // Only the row with a recording gets an enabled replay collider.
        Assert.True(Unitil.FindChildTransformComponent<BoxCollider>(rows[0], "GPY").enabled);
        Assert.False(Unitil.FindChildTransformComponent<BoxCollider>(rows[1], "GPY").enabled);
        Player.Click(Unitil.FindChildGameObject(r.gameObject, "Close"));
        Host.Step();
        Assert.Null(Find(Ui + "/Rank(Clone)"));

        // 上传 (结果框的排行, 不带录像: 网页服务 RankUpLoad): 名次和乐币奖励, 自己的一行
        Rank up = Unitil.AddChild<Rank>(Find(Ui), Find<MusicDraggablePanel>(Ui + "/PanelMusic").m_PrefabRank, -500);
        // Show's arguments are passed as they stand; 2000 is the score the uploaded row later
        // shows.
        up.Show(1, 0, 2000, 20, 10, 1, 1, true, -1, -1, -5f, false);
        Wait(() => Unitil.FindChildGameObject(up.gameObject, "UpLoad").active);
        Player.Click(Unitil.FindChildGameObject(up.gameObject, "UpLoad"));
        Player.Click(Unitil.FindChildGameObject(up.gameObject, "Cancel"));
        Wait(() => Unitil.FindChildGameObject(up.gameObject, "PanelUpLoadPos").active);
        Assert.Equal("1", Label(Unitil.FindChildGameObject(up.gameObject, "PanelUpLoadPos"), "Pos"));
        Assert.Equal("50", Label(Unitil.FindChildGameObject(up.gameObject, "PanelLePoint"), "LePoint"));
        // The upload reward is added to the stored LePoint total, starting from 0.
        Assert.Equal(50, Conf.Instance.m_cdGlobal.GetLePoint());
        rows = RankRows(up);
        Assert.Equal("2000", Label(rows[0], "Score"));
        // The player's own row carries the Uuid marker that the board rows above lacked.
        Assert.True(Unitil.FindChildTransformComponent<UISprite>(rows[0], "Uuid").enabled);

        // 别人的录像: 下载后回放
        Player.Click(Unitil.FindChildGameObject(rows[1], "GPY"));
        Wait(() => Application.loadedLevelName == "Game");
        Assert.Equal(1500, Conf.Instance.m_RePlay.Score);
        Game g = Find<Game>(Ui);
        Until(() => g.Run);
        Assert.Equal(GameType.RePlayOther, g.m_GameType);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J11_Store_BuysTheFreeSongAndALePointSongOnlyWithEnoughLePoint()
    {
        ServerUp();
        Wait(PoolReady);
        Load("Store");
        const string Glide = Ui + "/Panel/StoreGlide/";
        // Cards stay inactive until the store list arrives, so both must be ready before clicking.
        Wait(() => Card(Glide + "Item0") && Card(Glide + "Item1"));
        Assert.Equal("2", Text(Ui + "/Panel/Page2"));

        // 免费歌 4: 下载后进歌曲库
        Click(Glide + "Item0");
        Host.Step();
        Assert.Equal("确定要安装歌曲吗?", Text(Ui + "/Buy(Clone)/Tip/Info"));
        Click(Ui + "/Buy(Clone)/Tip/OK");
        // The dialog closes only after the download finishes, hence the real-time wait.
        Wait(() => Find(Ui + "/Buy(Clone)") == null, 20);
        Assert.NotNull(Conf.Instance.m_MusicConfPool.GetMusicConf(4));
        Assert.True(Find<UISprite>(Glide + "Item0/Sprite (Install)").enabled);

        // 乐币歌 5 (50): 乐币不够时给获取乐币按钮
        Click(Glide + "Item1");
        Host.Step();
        Assert.Equal("歌曲安装需要50乐币,您的乐币不足.", Text(Ui + "/Buy(Clone)/Tip/Info"));
        // With 0 LePoint the dialog has no OK button, only the way to earn more and Cancel.
        Assert.Null(Find(Ui + "/Buy(Clone)/Tip/OK"));
        Assert.NotNull(Find(Ui + "/Buy(Clone)/Tip/Lepoint"));
        Click(Ui + "/Buy(Clone)/Tip/Cancel");
        Wait(() => Find(Ui + "/Buy(Clone)") == null);
        Assert.Null(Conf.Instance.m_MusicConfPool.GetMusicConf(5));

        // 60 covers the price of 50 and leaves 10, which the label must show too.
        Conf.Instance.m_cdGlobal.AddLePoint(60);
        Click(Glide + "Item1");
        Host.Step();
        Click(Ui + "/Buy(Clone)/Tip/OK");
        Wait(() => Find(Ui + "/Buy(Clone)") == null, 20);
        Assert.Equal(10, Conf.Instance.m_cdGlobal.GetLePoint());
        Assert.Equal("10", Text(Ui + "/Panel/LePoint/LePoint"));
        Assert.True(Conf.Instance.m_cdStore.IsInstall(5));
        Assert.NotNull(Conf.Instance.m_MusicConfPool.GetMusicConf(5));
        Assert.Empty(Host.Exceptions);

        // 下次启动工作线程扫到两首新歌
        Reboot();
        // 3 bundled songs + the 2 bought = 5 after the rescan.
        Wait(() => Conf.Instance.m_MusicConfPool.GetCount() == 5);
    }

    [Fact]
    public void J12_LePointEarning_OfferWallAndTheActivityAnswersAddLePoint()
    {
        ServerUp();
        // Cleared for the same reason as in J1, so the wait below sees this run's address.
        Conf.m_strWedIndex = string.Empty;
        using (ServerLog log = new ServerLog())
        {
            Load("Title");
            Wait(() => PoolReady() && Conf.m_strWedIndex.Length > 0);
            ToMenu();
            Click(Ui + "/GetLePoint");
            Wait(() => Saw("[activity] application()"));

            // Plays the activity's answer: 100 is added at once, shown, announced in a dialog and
            // reported to the server.
            Command("send Conf_Singleton onAppActivatedResponse 100");
            Assert.Equal(100, Conf.Instance.m_cdGlobal.GetLePoint());
            Assert.Equal("100", Text(Ui + "/PanelTopLeft/LePoint"));
            Assert.True(Saw("[dialog] 提示: 恭喜你,获得100乐币."));
            Wait(() => log.Saw("/Admin/MusicBox.asmx/EarnLePoint?iLePoint=100"));

            // 自定义广告: 第一次给 30, 第二次说已经给过
            Command("send Conf_Singleton onAppResponse 30,7");
            Wait(() => Conf.Instance.m_cdGlobal.GetLePoint() == 130);
            Assert.Equal("130", Text(Ui + "/PanelTopLeft/LePoint"));
            Command("send Conf_Singleton onAppResponse 30,7");
            Wait(() => Saw("你已下载过此应用,并获得过乐币"));
            Assert.Equal(130, Conf.Instance.m_cdGlobal.GetLePoint());
        }
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J13_NoticeAndServerAds_UpdateBlocksStartScreenIsKeptAdsAndNoticeShow()
    {
        ServerUp();
        // With MinVer "153" starting is refused; the screen settings take effect only on the next
        // launch.
        MusicBoxServer.Settings["MinVer"] = "153";
        MusicBoxServer.Settings["OrthographicSize"] = "250";
        MusicBoxServer.Settings["OrthographicX"] = "0";
        MusicBoxServer.Settings["OrthographicY"] = "0";
        Load("Title");
        Wait(() => Conf.Instance.UpdateInfo.Length > 0 && File.Exists(Root + "MiteNo/Temp/VerAd.png"));
        Wait(PoolReady);
        Send(Ui, "OnMenuStartClick");
        Host.Run(1);
        // The start message leaves the game on Title and shows the update text in a dialog.
        Assert.Equal("Title", Application.loadedLevelName);
        Assert.True(Saw("[dialog] 提示: " + MusicBoxServer.Settings["UpdateInfo"]));
        // The notice images are still downloaded while starting is blocked.
        Wait(() => File.Exists(Root + "MiteNo/Temp/NoticeTitle.png") && File.Exists(Root + "MiteNo/Temp/NoticeInfo.png"));

        // 下次启动: 屏幕设置生效; 菜单显示公告图和菜单广告, 空位是公告图
        MusicBoxServer.Settings["MinVer"] = "152";
        // Reboot with a MinVer that lets start through; the images saved in Temp are kept.
        Host.Reset();
        Load("Title");
        Wait(() => PoolReady() && Conf.Instance.TitleURL.Length > 0);
        Send(Ui, "OnMenuStartClick");
        Until(() => Application.loadedLevelName == "Menu");
        Host.Run(1);
        // The server's screen size is now applied to the Menu camera.
        Assert.Equal(250f, Camera.main.orthographicSize);
        Assert.Equal("VerAd", Tex(Find<UITexture>(Ui + "/PanelServerTip/Tip")));
        Wait(() => Find(Ui + "/MenuAd(Clone)") != null);
        Assert.Equal("MenuAd", Tex(Unitil.FindChildTransformComponent<UITexture>(Find(Ui + "/MenuAd(Clone)"), "Tip")));
        // 空位的公告图只改大 Logo 自己那一次的大小
        UITexture logo = Find<UITexture>(Ui + "/PanelSong/PanelLogo/Logo");
        Assert.Equal("Logo1", Tex(logo));
        // On a song the big logo stays at 128 x 128.
        Assert.Equal(new Vector3(128, 128, 1), logo.transform.localScale);

        Player.Drag(Find(Ui + "/PanelMusic/Items/item0"), new Vector2(0, -90));
        Until(() => Find(Ui + "/PanelSong/Store/Ad") != null);
        Host.Run(0.5f);
        Assert.Equal("NoticeInfo", Tex(logo));
        // On the empty slot it shows NoticeInfo at 319.5 x 214.
        Assert.Equal(new Vector3(319.5f, 214, 1), logo.transform.localScale);
        Click(Ui + "/PanelSong/Store/Ad");
        // The ad click is reported as a url line once the ad page address is known.
        Wait(() => Saw("[url] http://www.musicbox-service.example:8080/files/baoad.html"));
        Assert.Empty(Host.Exceptions);
    }
}
