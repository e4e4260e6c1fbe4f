// The rules, branches and error paths the jobs rest on: chart beats and timing, grades, achievements, combo and
// hearts, saves, replays, store items and Buy, rank parsing/paging and the TCP rank net, the menu indexes, server down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the game through GameTest helpers (Wait, Load, Find, Host, ServerUp, Saw) and
/// reads results from the Conf.Instance singleton. Host.Reset is used as a reboot, so a value that
/// must survive a restart is checked after it. Order inside a test matters: achievements are won
/// once, GetSeg consumes beats, and store or rank state builds on earlier calls in the same test.
/// </summary>
public class RuleTests : GameTest
{
    #region helpers
    /// <summary>
    /// A getter rather than a cached field, so each access reaches whatever Conf.Instance holds at
    /// that moment, including after Host.Reset.
    /// </summary>
    static MusicConfPool Pool
    {
        get { return Conf.Instance.m_MusicConfPool; }
    }

    // 一个拍子 (TimeSpan 1000, Score 100, 不暴击)
    static string Seg(int iTime, BeatType type, int iButton, int iPer = 0)
    {
        // Time and TimeSpan are in milliseconds, while GetSeg and TimeStart use seconds, so
        // Seg(3800, ...) is due at GetSeg(3.8f). Type is the BeatType's integer value. BombPer is
        // the percent chance the random bomb types turn into a bomb; 0 leaves them plain.
        return string.Format("<Seg Time=\"{0}\" TimeSpan=\"1000\" Score=\"100\" CritPer=\"-1\" CritScore=\"150\" ButtonID=\"{1}\" Type=\"{2}\" BombPer=\"{3}\"/>",
            iTime, iButton, (int)type, iPer);
    }

    // 把谱子加密 (ConfSecret 的反向) 写进歌曲目录, 由歌曲库载入, 返回那一面 (等级线 100..500)
    static MusicConfItem Chart(int iID, int iHard, string strSegs)
    {
        // The chart is added to the song library, so the library has to be loaded before Pool.Add
        // is called.
        Wait(PoolReady);
        // Same iID and iHard give the same file name, so a second Chart call for one side
        // overwrites the earlier file.
        string strFile = Conf.Instance.m_ConfAndroid.Path + "Test" + iID + "_" + iHard + ".jar";
        // Level0..Level4 are the grade thresholds read by GetSocreValue; here they are 100..500.
        string strXML = "<Music><Set ID=\"" + iID + "\" Name=\"Name1\" Sound=\"Sound1\" Logo=\"Logo1\" Time=\"30000\" Hard=\"" + iHard
            + "\" Achievement=\"0\" Level0=\"100\" Level1=\"200\" Level2=\"300\" Level3=\"400\" Level4=\"500\" Ver=\"152\" ConfVer=\"1\" Store=\"0\"/>"
            + strSegs + "</Music>";
        File.WriteAllBytes(strFile, EncryptChart(strXML));
        // Pool.Add reads the file back through the game's own decryption, so a chart that does not
        // round-trip fails here, not later.
        Assert.True(Pool.Add(strFile));
        return Pool.GetMusicConfItem(iID, iHard);
    }

    // 当前放出的所有拍子 (游戏用 GetSeg 取)
    static List<MusicSeg> Segs(MusicConfItem item)
    {
        List<MusicSeg> segs = new List<MusicSeg>();
        // 1e6 seconds lies past any beat, so each call hands out the next pending beat until
        // GetSeg returns null. The beats are consumed: a later GetSeg returns null until Play or
        // RePlay starts over.
        for (MusicSeg seg = item.GetSeg(1e6f); seg != null; seg = item.GetSeg(1e6f))
        {
            segs.Add(seg);
        }
        return segs;
    }

    // 成就判断: 默认是一局什么都不达成的 (等级1, 满分, 无连击, 无炸弹/特殊格, 简单难度)
    static int Won(int iHard = 0, int iValue = 1, int iScore = 1000, int iMaxHit = 0, int iMis = 0, int iHitBomb = 0, int iAllBomb = 0,
        int iCut = 0, int iAllCut = 0, int iFury = 0, int iAllFury = 0, int iTime = 0, int iAllTime = 0, bool b12 = false)
    {
        Wait(PoolReady);
        // Returns the id of the badge this result earns, or -1. Badges are won once, so the same
        // arguments can give an id first and -1 on the next call. The fixed 10, 1000, 10, 10 and 0
        // arguments are the same for every call in this file.
        return Conf.Instance.m_AchievementPool.Result(iHard, iValue, iScore, 10, iMaxHit, iMis, iHitBomb, 0, iTime, iFury, iCut,
            1000, 10, 10, iAllBomb, 0, iAllTime, iAllFury, iAllCut, b12);
    }

    // 歌曲1简单进入游戏, 等到开始计时 (第一个拍子在 3 秒)
    static Game PlayGame()
    {
        Wait(PoolReady);
        // global:: is needed because GameTest's Load method hides the Load type here. The scene
        // and song have to be set before Load("Game") so that Game picks up song 1, easy.
        global::Load.m_Scence = Scence.Game;
        Pool.ID = 1;
        Pool.Hard = 0;
        Load("Game");
        Game game = Find<Game>("/UI Root (3D)");
        // Waits for Run so that callers start from a game whose timer is running.
        Wait(() => game.Run);
        return game;
    }

    static int Hearts()
    {
        // Counts the enabled heart sprites Heard1..Heard4. The result is 0 while hearts are
        // hidden, as at the start of a game.
        int iCount = 0;
        for (int i = 1; i <= 4; i++)
        {
            iCount += Find<UISprite>("/UI Root (3D)/PanelUI/Heard/Heard" + i).enabled ? 1 : 0;
        }
        return iCount;
    }

    static T Child<T>(Component parent, string strName) where T : Component
    {
        // Finds a component by name anywhere under the parent, not only among its direct children.
        return Unitil.FindChildTransformComponent<T>(parent.gameObject, strName);
    }

    static bool Active(Component parent, string strName)
    {
        // Reads the child's own active flag, which the rank and buy dialogs toggle to show or hide
        // buttons.
        return Unitil.FindChildGameObject(parent.gameObject, strName).active;
    }

    // 商店: 等 iID 出现在第 iItem 张卡片上, 点它打开购买框
    static Buy OpenBuy(int iTab, int iItem, int iID)
    {
        // Only loads the scene when it is not already open, so a second OpenBuy in the same test
        // keeps the store state, and the LePoint it shows, from the first.
        if (Application.loadedLevelName != "Store")
        {
            Load("Store");
        }
        StoreGlidePanel sgp = Find<StoreGlidePanel>("/UI Root (3D)/Panel/StoreGlide");
        StorePool sp = Find<StorePool>("/UI Root (3D)");
        // iTab is zero-based and the handlers are one-based: iTab 3 sends OnType4Click. Tab 0
        // needs no message.
        if (iTab > 0)
        {
            Wait(() => sgp.m_Items[0].InitSucess);          // the first tab has loaded
            sgp.gameObject.SendMessage("OnType" + (iTab + 1) + "Click");
        }
        // Both the pool slot and its card must be ready; without the ID check, a card still
        // showing a previous tab's item could be clicked.
        Wait(() => sp.Get(iItem) != null && sp.Get(iItem).ID == iID && sgp.m_Items[iItem].InitSucess);
        sgp.gameObject.SendMessage("OnItem" + iItem + "Click");
        // The Buy dialog appears only after a short run. FindObjectOfType gives null if no dialog
        // was created.
        Host.Run(0.1f);
        return (Buy)UnityEngine.Object.FindObjectOfType(typeof(Buy));
    }

    static void ClickOK(Buy buy)
    {
        Player.Click(Unitil.FindChildGameObject(buy.gameObject, "OK"));
    }
    #endregion

    #region MusicConfItem: beats and timing
    [Fact]
    public void Play_WithBombsOff_EveryBombTypeIsAPlainBeatWithoutGreat_WithBombsOn_TheyAreBombs()
    {
        BeatType[] types = { BeatType.Bomb, BeatType.RandBomb, BeatType.RandNormalBomb, BeatType.Normal, BeatType.Glide, BeatType.Time, BeatType.Fury, BeatType.Cut };
        string strSegs = string.Empty;
        for (int i = 0; i < types.Length; i++)
        {
            strSegs += Seg(3000 + i * 500, types[i], i, 100);
        }
        MusicConfItem item = Chart(9, 0, strSegs);
        int iScore = 0, iSeg = 0, iNormal = 0, iBomb = 0, iGlide = 0, iTime = 0, iFury = 0, iCut = 0;

        // UseBomb must be set before Play, which decides each beat's ShowType.
        item.UseBomb = false;
        Assert.True(item.Play());
        List<MusicSeg> segs = Segs(item);
        BeatType[] off = { BeatType.Normal, BeatType.Normal, BeatType.Normal, BeatType.Normal, BeatType.Glide, BeatType.Time, BeatType.Fury, BeatType.Cut };
        Assert.Equal(off, segs.ConvertAll(s => s.ShowType).ToArray());
        Assert.Equal(new[] { true, true, true, false, false, false, false, false }, segs.ConvertAll(s => s.NoGreate).ToArray());
        // Get fills, in order, total score, beat count and the counts per type. With bombs off
        // that is 8 beats × 100 = 800, and 4 Normal beats (three turned bombs plus the Normal
        // one).
        item.Get(ref iScore, ref iSeg, ref iNormal, ref iBomb, ref iGlide, ref iTime, ref iFury, ref iCut);
        Assert.Equal(new[] { 800, 8, 4, 0, 1, 1, 1, 1 }, new[] { iScore, iSeg, iNormal, iBomb, iGlide, iTime, iFury, iCut });

        // BombPer 100: Random.Range(0,100) < 100 is always a bomb
        item.UseBomb = true;
        item.Play();
        segs = Segs(item);
        // BombPer 100 turns all three bomb types into bombs. Bombs carry no score, so the total
        // drops to 5 × 100 = 500, with 1 Normal and 3 Bomb.
        Assert.Equal(new[] { BeatType.Bomb, BeatType.Bomb, BeatType.Bomb, BeatType.Normal }, segs.GetRange(0, 4).ConvertAll(s => s.ShowType).ToArray());
        Assert.DoesNotContain(segs, s => s.NoGreate);
        item.Get(ref iScore, ref iSeg, ref iNormal, ref iBomb, ref iGlide, ref iTime, ref iFury, ref iCut);
        Assert.Equal(new[] { 500, 1, 3 }, new[] { iScore, iNormal, iBomb });
    }

    [Fact]
    public void Play_RandBombsAreBombsAtTheirBombPerChance_AndOnlyRandNormalBombMovesItsButton()
    {
        string strSegs = string.Empty;
        for (int i = 0; i < 400; i++)
        {
            // 200 RandBomb at BombPer 29 and 200 RandNormalBomb at BombPer 69, all on button 5, 50
            // ms apart.
            strSegs += i % 2 == 0 ? Seg(3000 + i * 50, BeatType.RandBomb, 5, 29) : Seg(3000 + i * 50, BeatType.RandNormalBomb, 5, 69);
        }
        MusicConfItem item = Chart(9, 0, strSegs);
        item.Play();
        List<MusicSeg> segs = Segs(item);
        List<MusicSeg> rb = segs.FindAll(s => s.Type == BeatType.RandBomb);
        List<MusicSeg> rnb = segs.FindAll(s => s.Type == BeatType.RandNormalBomb);
        // BombPer 29 / 69 -> 29% / 69% bombs (< BombPer out of 0..99)
        Assert.InRange(rb.FindAll(s => s.ShowType == BeatType.Bomb).Count, 40, 80);
        Assert.InRange(rnb.FindAll(s => s.ShowType == BeatType.Bomb).Count, 120, 160);
        Assert.DoesNotContain(segs, s => s.ShowType != BeatType.Bomb && s.ShowType != BeatType.Normal);
        Assert.True(rb.TrueForAll(s => s.ButtonID == 5));
        // RandBomb keeps its button, while RandNormalBomb draws a new one. More than 150 of its
        // 200 beats must have moved off button 5.
        Assert.True(rnb.FindAll(s => s.ButtonID != 5).Count > 150);
    }

    [Fact]
    public void Play_RandomButtonsAvoidThePreviousSixAndTheNextFiveBeats()
    {
        // 固定拍子的按钮 i*7%18, 每三个拍子有一个随机位置的 (RandNormal / RandNormalBomb)
        List<int> chart = new List<int>();
        string strSegs = string.Empty;
        for (int i = 0; i < 150; i++)
        {
            // i%3==1 marks the random beats. Even i gives RandNormal and odd i gives
            // RandNormalBomb: i=1 is RandNormalBomb, i=4 is RandNormal. Their chart button 17 is
            // only a placeholder.
            BeatType type = i % 3 != 1 ? BeatType.Normal : i % 2 == 0 ? BeatType.RandNormal : BeatType.RandNormalBomb;
            chart.Add(type == BeatType.Normal ? i * 7 % 18 : 17);
            strSegs += Seg(3000 + i * 100, type, chart[i], 50);
        }
        MusicConfItem item = Chart(9, 0, strSegs);
        item.Play();
        List<MusicSeg> segs = Segs(item);
        HashSet<int> picked = new HashSet<int>();
        for (int i = 0; i < segs.Count; i++)
        {
            if (i % 3 != 1)
            {
                Assert.Equal(chart[i], segs[i].ButtonID);
                continue;
            }
            int iButton = segs[i].ButtonID;
            picked.Add(iButton);
            Assert.InRange(iButton, 0, 17);
            // Looks back at the six shown buttons before beat i, which already include earlier
            // random picks.
            for (int j = Math.Max(0, i - 6); j < i; j++)
            {
                Assert.NotEqual(segs[j].ButtonID, iButton);
            }
            // The upper bound is exclusive, so beats i+1..i+5 are checked against their chart
            // buttons; a later random beat is compared with its 17.
            for (int j = i + 1; j < Math.Min(segs.Count, i + 6); j++)
            {
                Assert.NotEqual(chart[j], iButton);
            }
        }
        // More than six distinct picks shows the random choice varies and does not settle on one
        // free button.
        Assert.True(picked.Count > 6);
    }

    [Fact]
    public void GetSeg_GivesEachBeatOnceWhenItsTimeComes_AndRePlayStartsOver()
    {
        MusicConfItem item = Chart(9, 0, Seg(3000, BeatType.Normal, 0) + Seg(3000, BeatType.Normal, 1) + Seg(3800, BeatType.Normal, 2) + Seg(5000, BeatType.Normal, 3));
        item.Play();
        // The first beats are at 3000 ms, so nothing is due at 2.98 s.
        Assert.Null(item.GetSeg(2.98f));
        // Two beats share 3.0 s; each call returns one of them, in chart order, and a third call
        // gets null.
        Assert.Equal(0, item.GetSeg(3.0f).ButtonID);
        Assert.Equal(1, item.GetSeg(3.0f).ButtonID);
        Assert.Null(item.GetSeg(3.0f));
        MusicSeg seg = item.GetSeg(4.0f);
        Assert.Equal(2, seg.ButtonID);
        // TimeStart is converted to seconds (3800 → 3.8), while TimeSpan stays in milliseconds.
        Assert.Equal(3.8f, seg.TimeStart, 3);
        Assert.Equal(1000, seg.TimeSpan);
        // The last beat is at 5.0 s, so 4.9 s gives nothing.
        Assert.Null(item.GetSeg(4.9f));

        item.RePlay();
        Assert.Equal(new[] { 0, 1, 2, 3 }, Segs(item).ConvertAll(s => s.ButtonID).ToArray());
        Assert.Null(item.GetSeg(100f));
    }

    [Fact]
    public void Grades_RiseAtEachLevelThreshold_AndShowLockOrUnplayed()
    {
        Wait(PoolReady);
        MusicConfItem item = Pool.GetMusicConfItem(1, 0);   // Level0-4: 660/1320/1980/2640/3300
        int[] scores = { 0, 660, 1319, 1320, 1979, 1980, 2639, 2640, 3299, 3300, 99999 };
        int[] grades = { 1, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 };
        // A score below Level1 gives grade 1, even 0 or 660 (Level0). Each of Level1..Level4
        // reached adds one, so 1320 gives 2 and 3300 gives 5.
        Assert.Equal(grades, Array.ConvertAll(scores, s => item.GetSocreValue(s)));

        item.Score = 2700;
        // Value is set only by InitValue; 2700 lies between Level3 2640 and Level4 3300, so it
        // gives 4.
        item.InitValue();
        Assert.Equal(4, item.Value);
        item.Open = true;
        item.Played = true;
        // GetValue gives "Value" plus the grade when the song is open and played, Value0 when open
        // but unplayed, and Lock when closed.
        Assert.Equal("Value4", item.GetValue());
        item.Played = false;
        Assert.Equal("Value0", item.GetValue());
        item.Open = false;
        Assert.Equal("Lock", item.GetValue());
    }
    #endregion

    #region AchievementPool.Result
    [Fact]
    public void Achievements_GradeBadges_WinOnceEach_PayLePoint_AndStayWonAfterABoot()
    {
        Assert.Equal(-1, Won());
        // Grades 2..5 earn badges 0..3, each once; grade 1 earns none.
        Assert.Equal(0, Won(iValue: 2));
        Assert.Equal(-1, Won(iValue: 2));
        Assert.Equal(1, Won(iValue: 3));
        Assert.Equal(2, Won(iValue: 4));
        Assert.Equal(3, Won(iValue: 5));
        Assert.Equal(-1, Won(iValue: 5));
        // Each grade badge pays LePoint, 700 in all.
        Assert.Equal(100 + 150 + 200 + 250, Conf.Instance.m_cdGlobal.GetLePoint());

        Host.Reset();
        // After the reboot the pool's Score is rebuilt from the four saved badges, and badge 1 is
        // not won a second time.
        Assert.Equal(10 + 15 + 20 + 25, Conf.Instance.m_AchievementPool.Score);
        Assert.Equal(-1, Won(iValue: 3));
    }

    [Fact]
    public void Achievements_GoldAndDiamondInFiveSongs_NeedEverySongOpenAndEachDifficultyGraded()
    {
        // Adds songs 4 and 5 to the library so that the five-song badges count them.
        Chart(4, 0, Seg(3000, BeatType.Normal, 0));
        Chart(5, 0, Seg(3000, BeatType.Normal, 0));
        // GetItem returns null for a side a song lacks. All other sides are opened and scored past
        // every threshold, so they are top graded before song 1 hard is lowered.
        for (int i = 0; i < Pool.GetCount(); i++)
        {
            for (int h = 0; h < 3; h++)
            {
                MusicConfItem mi = Pool.GetItem(i, h);
                if (mi != null)
                {
                    mi.Open = true;
                    mi.Score = 100000;
                    mi.InitValue();
                }
            }
        }
        MusicConfItem item = Pool.GetMusicConfItem(1, 2);   // Level2 7080, Level3 9440, Level4 11800
        // 7080 is Level2, grade 3 on song 1 hard, which is too low for badge 4.
        item.Score = 7080;
        item.InitValue();
        Assert.Equal(-1, Won());
        item.Score = 9440;
        item.InitValue();
        // Badge 4 needs every song open: with song 3 easy closed it stays -1 even at grade 4.
        Pool.GetMusicConfItem(3, 0).Open = false;
        Assert.Equal(-1, Won());
        Pool.GetMusicConfItem(3, 0).Open = true;
        Assert.Equal(4, Won());
        Assert.Equal(-1, Won());
        // 11800 reaches Level4, grade 5, which earns badge 5.
        item.Score = 11800;
        item.InitValue();
        Assert.Equal(5, Won());
        Assert.Equal(-1, Won());
    }

    [Fact]
    public void Achievements_ScoreAndMisses_LowScore_DiamondWithManyMisses_NoMissNormalAndHard()
    {
        Assert.Equal(-1, Won(iScore: 101));                 // 10.1% of the total
        Assert.Equal(6, Won(iScore: 100));
        Assert.Equal(-1, Won(iScore: 100));
        // With grade 5 and misses, two badges qualify; the call returns 3 and leaves 7 for later.
        Assert.Equal(3, Won(iValue: 5, iMis: 3));           // the diamond badge comes first
        Assert.Equal(-1, Won(iHard: 2, iValue: 5, iMis: 2)); // 20% misses
        Assert.Equal(-1, Won(iHard: 1, iValue: 5, iMis: 3)); // 30% in a normal song
        Assert.Equal(7, Won(iHard: 2, iValue: 5, iMis: 3));  // 30% in a hard song
        Assert.Equal(-1, Won(iHard: 2, iValue: 5, iMis: 3));
        Assert.Equal(-1, Won(iHard: 1, iMis: 1));
        // Badges 19 and 20 need a miss-free result in a normal (1) or hard (2) song.
        Assert.Equal(19, Won(iHard: 1));
        Assert.Equal(-1, Won(iHard: 1));
        Assert.Equal(-1, Won(iHard: 2, iMis: 1));
        Assert.Equal(20, Won(iHard: 2));
        Assert.Equal(-1, Won(iHard: 2));
    }

    [Fact]
    public void Achievements_Combos_100To400And500To900_OnePerResultInOrder()
    {
        Assert.Equal(-1, Won(iMaxHit: 99));
        Assert.Equal(8, Won(iMaxHit: 100));
        // 199 earns nothing new because 100's badge 8 is already won.
        Assert.Equal(-1, Won(iMaxHit: 199));
        // 900 qualifies for every remaining combo badge, but each result returns only one, lowest
        // threshold first: 9, 10, 11, then 21..25.
        foreach (int iID in new[] { 9, 10, 11, 21, 22, 23, 24, 25 })
        {
            Assert.Equal(iID, Won(iMaxHit: 900));
        }
        Assert.Equal(-1, Won(iMaxHit: 900));
    }

    [Fact]
    public void Achievements_TwoHundredHitsWithinAMinute_RestartsOnAMiss()
    {
        AchievementPool pool = Conf.Instance.m_AchievementPool;
        // One frame is stepped first, so the minute's start time comes from a running clock.
        Host.Step();
        Assert.False(pool.Achievement12(true, 1));          // the minute starts
        Host.Run(59);
        // At 59 s, 199 hits fall short and 200 hits meet the rule.
        Assert.False(pool.Achievement12(true, 199));
        Assert.True(pool.Achievement12(true, 200));
        // At 61 s the window has passed, so even 300 hits report false.
        Host.Run(2);
        Assert.False(pool.Achievement12(true, 300));        // past the minute
        // A call with false is a miss and clears the window. The next hit starts a new minute, and
        // 300 hits 30 s later count.
        pool.Achievement12(false, 0);
        Assert.False(pool.Achievement12(true, 100));        // a miss starts a new minute
        Host.Run(30);
        Assert.True(pool.Achievement12(true, 300));

        Assert.Equal(-1, Won(b12: false));
        Assert.Equal(12, Won(b12: true));
        Assert.Equal(-1, Won(b12: true));
        // Once badge 12 is won, Achievement12 reports false for hits that met the rule a moment
        // earlier.
        Assert.False(pool.Achievement12(true, 300));
    }

    [Fact]
    public void Achievements_Bombs_AllHit_TenHit_NoneHitInHard()
    {
        Assert.Equal(-1, Won(iHitBomb: 2, iAllBomb: 3));
        // Badge 13 needs every bomb in the chart hit (3 of 3); 2 of 3 earns nothing.
        Assert.Equal(13, Won(iHitBomb: 3, iAllBomb: 3));
        Assert.Equal(-1, Won(iHitBomb: 3, iAllBomb: 3));
        Assert.Equal(-1, Won(iHitBomb: 9, iAllBomb: 20));
        // Badge 14 needs at least ten bombs hit.
        Assert.Equal(14, Won(iHitBomb: 10, iAllBomb: 20));
        Assert.Equal(-1, Won(iHitBomb: 10, iAllBomb: 20));
        Assert.Equal(-1, Won(iHard: 1, iMis: 1, iAllBomb: 4));
        Assert.Equal(-1, Won(iHard: 2, iMis: 1));            // no bombs in the chart
        // Badge 15 needs a hard song whose chart has bombs and where none was hit; easy or normal
        // does not count.
        Assert.Equal(15, Won(iHard: 2, iMis: 1, iAllBomb: 4));
        Assert.Equal(-1, Won(iHard: 2, iMis: 1, iAllBomb: 4));
    }

    [Fact]
    public void Achievements_BeatTypes_EveryCutFuryAndHoldOfASong()
    {
        // Every count falls one short of its total, so no badge.
        Assert.Equal(-1, Won(iCut: 3, iAllCut: 4, iFury: 1, iAllFury: 2, iTime: 0, iAllTime: 1));
        Assert.Equal(16, Won(iCut: 4, iAllCut: 4));
        Assert.Equal(17, Won(iFury: 2, iAllFury: 2));
        Assert.Equal(18, Won(iTime: 1, iAllTime: 1));
        // All three totals are met, but 16, 17 and 18 are already won.
        Assert.Equal(-1, Won(iCut: 4, iAllCut: 4, iFury: 2, iAllFury: 2, iTime: 1, iAllTime: 1));
    }
    #endregion

    #region Hit: combo, multiplier, hearts
    [Fact]
    public void Hit_ComboCountsFromSix_ScoreGrows5PercentPer100Combo_BombBreaksIt()
    {
        Game game = PlayGame();
        Hit hit = Find<Hit>("/UI Root (3D)/PanelHit/Hit");
        Score score = Find<Score>("/UI Root (3D)/PanelScore/Score");
        Vector2 vPos = new Vector2(97, 329);
        // Each BeatSuccess is a coroutine; two frames let them finish before the score and combo
        // are read.
        Action<int> hits = n =>
        {
            for (int i = 0; i < n; i++)
            {
                game.StartCoroutine(game.BeatSuccess(BeatType.Normal, vPos, false, 150, false));
            }
            Host.Step();
            Host.Step();
        };
        hits(5);
        // Five hits show a combo of 0: GetHitCount starts showing at six, while GetMaxHitCount
        // includes the first five.
        Assert.Equal(0, hit.GetHitCount());
        hits(1);
        Assert.Equal(6, hit.GetHitCount());
        hits(94);
        Assert.Equal(100, hit.GetMaxHitCount());
        // Below 100 combo each 150-point beat counts in full: 100 × 150 = 15000.
        Assert.Equal(100 * 150, score.CurrentScore);
        hits(100);                                          // at 100..199 combo: x1.05 (157.5 -> 157)
        Assert.Equal(100 * 150 + 100 * 157, score.CurrentScore);
        hits(1);                                            // at 200: x1.10
        // The 201st beat is scored at 200 combo: 150 × 1.10 = 165, total 15000 + 15700 + 165 =
        // 30865.
        Assert.Equal(100 * 150 + 100 * 157 + 165, score.CurrentScore);

        game.StartCoroutine(game.BeatBomb(vPos, 200));
        Host.Step();
        Host.Step();
        // The bomb takes 200 off the score, resets the combo, counts as both a bomb and a miss,
        // and hides the hearts. The best combo of 201 is kept.
        Assert.Equal(30865 - 200, score.CurrentScore);
        Assert.Equal(0, hit.Count);
        Assert.Equal(201, hit.GetMaxHitCount());
        Assert.Equal(1, hit.BombCount);
        Assert.Equal(1, hit.MisCount);
        Assert.Equal(0, Hearts());
        // An empty Exceptions list means nothing was logged as an exception while these coroutines
        // ran.
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(false, 3)]
    [InlineData(true, 4)]
    public void Hit_HeartsShowFromCombo6_ThreeOrFourWithProp103_LastOneLostBreaksTheCombo(bool bProp, int iHearts)
    {
        if (bProp)
        {
            // Installed before the game starts so that it raises the heart count from 3 to 4.
            Conf.Instance.m_cdGlobal.m_PropStarAdd1.SetInstall(true);
        }
        PlayGame();
        Hit hit = Find<Hit>("/UI Root (3D)/PanelHit/Hit");
        Assert.Equal(iHearts, hit.GetMaxUnClickCount());
        // Starting the game uninstalls the prop; with it off from the start this reads false as
        // well.
        Assert.False(Conf.Instance.m_cdGlobal.m_PropStarAdd1.IsInstall());   // used up by this game
        // Hearts stay hidden until the combo reaches six.
        Assert.Equal(0, Hearts());
        for (int i = 0; i < 6; i++)
        {
            hit.BeatSuccess(BeatType.Normal);
        }
        Assert.Equal(iHearts, Hearts());
        hit.BeatFaild(BeatType.Bomb);                       // a bomb left alone costs nothing
        Assert.Equal(iHearts, Hearts());
        // With four hearts this first miss is not counted (MisCount 0); with three it counts 1.
        hit.BeatFaild(BeatType.Normal);
        Assert.Equal(iHearts - 1, Hearts());
        Assert.Equal(bProp ? 0 : 1, hit.MisCount);          // the fourth heart is a free miss
        // Removes hearts until one is left: one more miss with three hearts, two with four.
        for (int i = 2; i < iHearts; i++)
        {
            hit.BeatFaild(BeatType.Normal);
        }
        Assert.Equal(1, Hearts());
        // Losing hearts keeps the combo at 6; only losing the last one breaks it.
        Assert.Equal(6, hit.Count);
        hit.BeatFaild(BeatType.Normal);
        Assert.Equal(0, Hearts());
        Assert.Equal(0, hit.Count);
        // Both cases end with three counted misses: 1 + 1 + 1 with three hearts, 0 + 2 + 1 with
        // four.
        Assert.Equal(3, hit.MisCount);
    }
    #endregion

    #region saves and replays
    [Fact]
    public void ConfData_SavesReadBackAfterABoot_AnotherDevicesKeyReadsNothing()
    {
        Conf.Instance.m_cdGlobal.AddLePoint(123);
        Conf.Instance.m_cdStore.Install(5);
        Conf.Instance.m_cdMusic.SetInt("M2_1_Score", 4321);
        // Music and achievement data are written explicitly; the global and store values are saved
        // without a Write call here.
        Conf.Instance.m_cdMusic.Write();
        Conf.Instance.m_cdAchievement.SetString("A3_Time", "2013-05-02");
        Conf.Instance.m_cdAchievement.Write();
        string strData = Conf.Instance.m_ConfAndroid.DataPath;
        // The save file does not contain the key name as plain text.
        Assert.DoesNotContain("Global_LePoint", File.ReadAllText(strData + "Common2.MPQ"));

        Host.Reset();
        Assert.Equal(123, Conf.Instance.m_cdGlobal.GetLePoint());
        Assert.True(Conf.Instance.m_cdStore.IsInstall(5));
        Assert.Equal(4321, Conf.Instance.m_cdMusic.GetInt("M2_1_Score", 0));
        Assert.Equal("2013-05-02", Conf.Instance.m_cdAchievement.GetString("A3_Time", ""));

        // With a different device id, the reboot reads back none of the values saved above: the
        // stored data is tied to the device id.
        Environment.SetEnvironmentVariable("MUSICBOX_DEVID", "devid-other");
        try
        {
            Host.Reset();
            Assert.Equal(0, Conf.Instance.m_cdGlobal.GetLePoint());
            Assert.False(Conf.Instance.m_cdStore.IsInstall(5));
            Assert.Equal(0, Conf.Instance.m_cdMusic.GetInt("M2_1_Score", 0));
            Assert.Equal("", Conf.Instance.m_cdAchievement.GetString("A3_Time", ""));
        }
        finally
        {
            // Cleared in finally so that later tests start with the default device id even if an
            // assertion fails.
            Environment.SetEnvironmentVariable("MUSICBOX_DEVID", null);
        }
    }

    [Fact]
    public void Replay_OfAGameWithACritAndABomb_ReadsBackAsScoreCritAndBombRecords()
    {
        Game game = PlayGame();
        // A crit beat worth 300 and a bomb costing 100 leave a score of 200.
        game.StartCoroutine(game.BeatSuccess(BeatType.Normal, new Vector2(97, 329), true, 300, false));
        game.StartCoroutine(game.BeatBomb(new Vector2(229, 329), 100));
        Host.Step();
        Host.Step();
        // The drag is added straight to the replay with a start position, to check that StartPos
        // is written and read back.
        Conf.Instance.m_RePlay.AddRecord(0.5f, RecordType.FingerDragBegin, 1, Vector2.zero, new Vector2(-66, 89));
        game.StopGame();                                    // a new best (200): Result writes the replay

        string strFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game1A.gpy";
        Assert.True(File.Exists(strFile));
        RePlay rp = new RePlay();
        Assert.True(rp.Read(strFile));
        // The file keeps the header values, including one bomb and the three hearts of a game
        // without the prop.
        Assert.Equal(new[] { 1, 1, 0, 200, 1, 3 }, new[] { rp.Ver, rp.ID, rp.Hard, rp.Score, rp.Bomb, rp.MaxUnClickCount });
        rp.StartGame(GameType.RePlayOther);
        List<RecordItem> items = new List<RecordItem>();
        // GetRecord returns the records due by the given time, one per call, then null.
        for (RecordItem ri = rp.GetRecord(0.4f); ri != null; ri = rp.GetRecord(0.4f))
        {
            items.Add(ri);
        }
        Assert.Equal(2, items.Count);                       // the drag at 0.5 s is not due yet
        items.Add(rp.GetRecord(1f));
        Assert.Null(rp.GetRecord(1f));
        Assert.Equal(new[] { RecordType.ScoreCrit, RecordType.Bomb, RecordType.FingerDragBegin }, items.ConvertAll(r => r.Type).ToArray());
        // Index holds the score for ScoreCrit (300), the negative cost for Bomb (-100) and the
        // value 1 for the drag.
        Assert.Equal(new[] { 300, -100, 1 }, items.ConvertAll(r => r.Index).ToArray());
        Assert.Equal(-198f, items[1].Pos.x, 1);             // screen x 229 -> UI x -198
        Assert.Equal(new Vector2(-66, 89), items[2].StartPos);
    }
    #endregion

    #region store
    [Fact]
    public void StoreItem_InstallNewAndBuyFollowThePoolTheSavesAndTheProps()
    {
        Wait(PoolReady);
        Func<int, int, int, bool, StoreItem> item = (iID, iPriceType, iConf2Ver, bNew) =>
        {
            StoreItem si = new StoreItem();
            si.ID = iID;
            si.PriceType = iPriceType;
            si.New = bNew;
            si.Hard0File = "Game" + iID + "A_E.jar";
            si.Hard2File = "Game" + iID + "C_E.jar";
            si.Conf0Ver = 1;
            si.Conf2Ver = iConf2Ver;
            // InitInstall, InitNew and InitBuy derive Install, FileNew and Buy from the pool, the
            // saves and the props, so each case builds a fresh item.
            si.InitInstall();
            si.InitNew();
            si.InitBuy();
            return si;
        };
        Func<StoreItem, bool[]> states = si => new[] { si.Install, si.FileNew, si.Buy };
        Assert.Equal(new[] { true, false, true }, states(item(1, 0, 1, true)));     // installed, up to date
        // Conf2Ver 2 is newer than the installed hard chart, so FileNew is true even though New is
        // false.
        Assert.Equal(new[] { true, true, true }, states(item(1, 0, 2, false)));     // a newer hard chart
        Assert.Equal(new[] { false, true, false }, states(item(5, 1, 1, true)));
        // For an item not installed, FileNew follows New, and Buy stays false until it is paid.
        Assert.Equal(new[] { false, false, false }, states(item(5, 1, 1, false)));
        Conf.Instance.m_cdStore.Install(5);
        // After m_cdStore.Install(5), Buy is true while Install stays false because the song's
        // files are not in the pool.
        Assert.Equal(new[] { false, false, true }, states(item(5, 1, 1, false)));   // paid, files missing
        Assert.Equal(new[] { false, true, false }, states(item(103, 103, 0, true)));
        Conf.Instance.m_cdGlobal.m_PropStarAdd1.SetInstall(true);
        // For prop 103, Install and Buy follow m_PropStarAdd1; prop 101 is separate and stays
        // uninstalled.
        Assert.Equal(new[] { true, false, true }, states(item(103, 103, 0, true)));
        Assert.Equal(new[] { false, true, false }, states(item(101, 101, 0, true)));
    }

    [Theory]
    [InlineData(0, 0, 4, 0, "确定要安装歌曲吗?", true, false)]
    [InlineData(0, 1, 5, 50, "您有50乐币,安装歌曲需要花费50乐币,确定要安装歌曲吗?", true, false)]
    [InlineData(0, 1, 5, 49, "歌曲安装需要50乐币,您的乐币不足.", false, true)]
    [InlineData(0, 2, 6, 100, "歌曲需要安装最新版游戏,请升级您的游戏.", false, false)]
    [InlineData(3, 2, 103, 100, "您有100乐币,购买此道具需要花费20乐币,确定要购买吗?", true, false)]
    public void Buy_OffersWhatThePriceTheLePointAndTheGameVersionAllow(int iTab, int iItem, int iID, int iLePoint, string strInfo, bool bOK, bool bGetLePoint)
    {
        ServerUp();
        Conf.Instance.m_cdGlobal.AddLePoint(iLePoint);
        Buy buy = OpenBuy(iTab, iItem, iID);
        // Rows: free song 4; song 5 at 50 LePoint with enough and with one short; song 6 needing a
        // newer game; prop 103 at 20 on tab 3. OK shows only when the purchase can go ahead, and
        // the LePoint button only when points are short.
        Assert.Equal(strInfo, Child<UILabel>(buy, "Info").text);
        Assert.Equal(bOK, Active(buy, "OK"));
        Assert.Equal(bGetLePoint, Active(buy, "Lepoint"));
    }

    [Fact]
    public void Buy_ALePointSongCostsItsPriceAndJoinsThePool_APropIsInstalled()
    {
        ServerUp();
        Conf.Instance.m_cdGlobal.AddLePoint(100);
        Buy buy = OpenBuy(0, 1, 5);
        ClickOK(buy);
        // A destroyed Unity object compares equal to null, so this waits until the dialog closes.
        Wait(() => buy == null);
        Assert.Equal(50, Conf.Instance.m_cdGlobal.GetLePoint());
        // 100 − 50 leaves 50, and the store's LePoint label shows it.
        Assert.Equal("50", Text("/UI Root (3D)/Panel/LePoint/LePoint"));
        Assert.True(Conf.Instance.m_cdStore.IsInstall(5));
        // The hard side of song 5 is in the pool right after the purchase, and its card switches
        // from the LePoint sprite to the Install sprite.
        Assert.NotNull(Pool.GetMusicConfItem(5, 2));
        StoreGlideItem card = Find<StoreGlidePanel>("/UI Root (3D)/Panel/StoreGlide").m_Items[1];
        Assert.True(Child<UISprite>(card, "Sprite (Install)").enabled);
        Assert.False(Child<UISprite>(card, "Sprite (LePoint)").enabled);

        buy = OpenBuy(3, 2, 103);
        ClickOK(buy);
        Wait(() => buy == null);
        // The prop costs 20 of the remaining 50; it stays installed across the reboot.
        Assert.Equal(30, Conf.Instance.m_cdGlobal.GetLePoint());
        Assert.True(Conf.Instance.m_cdGlobal.m_PropStarAdd1.IsInstall());
        Assert.Empty(Host.Exceptions);
        Host.Reset();
        Assert.True(Conf.Instance.m_cdGlobal.m_PropStarAdd1.IsInstall());
    }

    [Fact]
    public void Buy_FetchesAHardChartNewerByConf2Ver_AndLeavesTheUnchangedNormalChart()
    {
        ServerUp();
        Wait(PoolReady);
        string strPath = Conf.Instance.m_ConfAndroid.Path;
        string strFiles = Path.Combine(MusicBoxServer.DataDir, "files") + "/";
        File.Copy(strFiles + "Logo4.png", strPath + "Logo4.mbx");
        File.Copy(strFiles + "Name4.png", strPath + "Name4.mbx");
        File.Copy(strFiles + "Sound4.mp3", strPath + "Sound4.mp3");
        foreach (string strHard in new[] { "A", "B", "C" })
        {
            File.Copy(strFiles + "Game4" + strHard + "_E.jar", strPath + "Game4" + strHard + "_E.jar");
            Assert.True(Pool.Add(strPath + "Game4" + strHard + "_E.jar"));
            // Backdating each chart file lets the check below tell which file the purchase
            // rewrote.
            File.SetLastWriteTimeUtc(strPath + "Game4" + strHard + "_E.jar", new DateTime(2000, 1, 1));
        }
        Buy buy = OpenBuy(0, 0, 4);
        StoreItem si = Find<StorePool>("/UI Root (3D)").Get(0);
        Assert.Equal(1, Pool.GetMusicConfItem(4, 2).ConfVer);
        // Only the hard side's Conf2Ver is raised above the pool's ConfVer 1; Conf0Ver is left as
        // the store gave it.
        si.Conf2Ver = 2;                                    // the store has a newer hard chart only
        ClickOK(buy);
        Wait(() => buy == null);
        // Only Game4C_E.jar (Hard2File) gets a new write time; the A and B files keep year 2000.
        Assert.NotEqual(2000, File.GetLastWriteTimeUtc(strPath + "Game4C_E.jar").Year);
        Assert.Equal(2000, File.GetLastWriteTimeUtc(strPath + "Game4B_E.jar").Year);
        Assert.Equal(2000, File.GetLastWriteTimeUtc(strPath + "Game4A_E.jar").Year);
    }

    [Fact]
    public void Store_WithTheServerDown_OffersRetryOrCancel_AndABuyFailsWithoutCharging()
    {
        Func<string, GameObject> load = s => Find("/UI Root (3D)/LoadStore(Clone)/" + s);
        // LoadTip2 is the sprite the store's loading panel shows once loading has failed.
        Func<bool> failed = () => load("LoadTip") != null && load("LoadTip").GetComponent<UISprite>().spriteName == "LoadTip2";
        Load("Store");
        Wait(failed);
        // On failure the panel shows OK, Cancel and the bomb sprite and removes the loop sprite.
        Assert.True(load("OK") != null && load("Cancel") != null && load("Sprite (GetStoreBomb)") != null);
        Assert.Null(load("Sprite (Loop)"));
        Click("/UI Root (3D)/LoadStore(Clone)/Cancel");
        Wait(() => Application.loadedLevelName == "Menu");

        Load("Store");
        Wait(failed);
        ServerUp();
        // The server is started before OK, so the retry loads the store, the loading panel is
        // removed and the second page is marked.
        Click("/UI Root (3D)/LoadStore(Clone)/OK");
        StoreGlidePanel sgp = Find<StoreGlidePanel>("/UI Root (3D)/Panel/StoreGlide");
        Wait(() => sgp.m_Items[1].InitSucess);
        Assert.Null(Find("/UI Root (3D)/LoadStore(Clone)"));
        Assert.Equal("2", Text("/UI Root (3D)/Panel/Page2"));

        Conf.Instance.m_cdGlobal.AddLePoint(100);
        Buy buy = OpenBuy(0, 1, 5);
        // The server stops after the dialog is open, so the failure happens during the purchase
        // itself.
        MusicBoxServer.Stop();
        ClickOK(buy);
        Wait(() => Child<UILabel>(buy, "Info").text == "歌曲下载安装失败.");
        // A failed download charges nothing and installs nothing.
        Assert.Equal(100, Conf.Instance.m_cdGlobal.GetLePoint());
        Assert.False(Conf.Instance.m_cdStore.IsInstall(5));
        Player.Click(Unitil.FindChildGameObject(buy.gameObject, "Cancel"));
        Wait(() => buy == null);

        Click("/UI Root (3D)/Panel/Back");
        Wait(() => Application.loadedLevelName == "Menu");
    }

    [Fact]
    public void GetLePoint_OpensTheOfferWall_OrSaysTheNetworkFailedWhenTheServerIsDown()
    {
        ServerUp();
        // The game URL is fetched first, and the log line confirms the reply arrived before
        // OnGetLePoing is called.
        Conf.Instance.StartCoroutine(Conf.Instance.GetGameUrl());
        Wait(() => Saw("recv - GetGameUrl"));
        Conf.Instance.OnGetLePoing();
        Wait(() => Saw("[activity] application()"));
        Assert.False(Saw("网络连接失败"));
        MusicBoxServer.Stop();
        Conf.Instance.OnGetLePoing();
        // With the server stopped, OnGetLePoing logs a network-failure dialog instead of opening
        // the activity.
        Wait(() => Saw("[dialog] 提示: 网络连接失败,请检查网络后重试! [确定]"));
    }
    #endregion

    #region rank
    [Fact]
    public void Rank_RetriesWhenTheServerIsDown_ThenParsesTheBoardAndPagesItByFive()
    {
        ToMenu();
        MusicDraggablePanel mdp = Find<MusicDraggablePanel>("/UI Root (3D)/PanelMusic");
        Rank rank = Unitil.AddChild<Rank>(Find("/UI Root (3D)"), mdp.m_PrefabRank, -500f);
        // Arguments as MusicDraggablePanel.OnRankClick passes them for song 1, easy.
        rank.Show(1, 0, 0, 0, 0, 0, 0, false, -1, -1, -5f, false);      // as MusicDraggablePanel.OnRankClick
        Wait(() => Child<UISprite>(rank, "LoadTip").spriteName == "LoadTip2");
        // While loading has failed, the board panel stays hidden and OK/Cancel offer a retry.
        Assert.True(Active(rank, "OK") && Active(rank, "Cancel") && !Active(rank, "PanelUI"));

        ServerUp();
        // One own row at 1000 with a bomb and eight other rows at 90..720.
        RankServer.UpLoad(1, 0, new RankRow { m_strUuid = "uuid-0001", m_iScore = 1000, m_bBomb = true }, null, "");
        for (int i = 1; i <= 8; i++)
        {
            RankServer.UpLoad(1, 0, new RankRow { m_strUuid = "p" + i, m_iScore = 90 * i }, null, "");
        }
        Player.Click(Unitil.FindChildGameObject(rank.gameObject, "OK"));
        Wait(() => Active(rank, "PanelUI"));
        // 11 rows means two rows were already on the board besides the nine uploaded. They are
        // sorted by score, highest first, which puts the own 1000 at position 2.
        Assert.Equal(11, rank.m_Ranks.Count);
        Assert.Equal(new[] { "1500", "1000", "720", "630" }, rank.m_Ranks.GetRange(0, 4).ConvertAll(r => r.Score).ToArray());
        Assert.Equal("player-lin", rank.m_Ranks[0].UserUuid);
        Assert.True(rank.m_Ranks[1].Bomb && !rank.m_Ranks[0].Bomb);
        Assert.Equal("2", Text("/UI Root (3D)/Rank(Clone)/PanelUI/PanelPos/Pos"));

        List<GameObject> rows = new List<GameObject>();
        Transform ui = Unitil.FindChildTransform(rank.gameObject, "PanelUI");
        for (int i = 0; i < ui.childCount; i++)
        {
            if (ui.GetChild(i).name.StartsWith("RankItem"))
            {
                rows.Add(ui.GetChild(i).gameObject);
            }
        }
        Func<int, string, bool> shown = (i, s) => Unitil.FindChildTransformComponent<UISprite>(rows[i], s).enabled;
        // Hidden rows give "-", so an empty slot on the last page can be compared like a position.
        Func<int, string> pos = i => rows[i].active ? Unitil.FindChildTransformComponent<UILabel>(rows[i], "Pos").text : "-";
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, new[] { pos(0), pos(1), pos(2), pos(3), pos(4) });
        // Only the own row shows the Uuid mark; the bomb mark shows on rows without a bomb, and
        // the replay background only on the row that has one.
        Assert.True(shown(1, "Uuid") && !shown(0, "Uuid"));                          // own entry marked
        Assert.True(!shown(1, "BombForbit") && shown(0, "BombForbit"));
        Assert.True(shown(0, "GPYBackground") && !shown(1, "GPYBackground"));         // player-lin has a replay

        rank.OnRightClick();
        Assert.Equal(new[] { "6", "10" }, new[] { pos(0), pos(4) });
        rank.OnRightClick();
        // The third page holds only position 11; its other four slots are hidden.
        Assert.Equal(new[] { "11", "-", "-" }, new[] { pos(0), pos(1), pos(4) });
        rank.OnRightClick();                                // past the last page: stays, Right hides
        Assert.Equal("11", pos(0));
        // At the last page Right is hidden and Left shown; at the first page the reverse.
        Assert.True(Active(rank, "Left") && !Active(rank, "Right"));
        rank.OnLeftClick();
        rank.OnLeftClick();
        Assert.Equal(new[] { "1", "5" }, new[] { pos(0), pos(4) });
        rank.OnLeftClick();
        Assert.Equal("1", pos(0));
        Assert.True(!Active(rank, "Left") && Active(rank, "Right"));
        rank.OnCloseClick();
        // Destroy takes effect at the end of a frame, so one step is needed before the panel is
        // gone.
        Host.Step();
        Assert.Null(Find("/UI Root (3D)/Rank(Clone)"));
    }

    [Fact]
    public void RankNet_LogsIn_UploadsAReplayAndGetsPositionLePointAndRows_OrFailsWhenNobodyListens()
    {
        ServerUp();
        List<RankItem> ranks = new List<RankItem>();
        Assert.True(new RankNet("127.0.0.1", 6100, "uuid-0001", ranks).Login());
        // Nobody listens on this port, so Login returns false.
        Assert.False(new RankNet("127.0.0.1", 6199, "uuid-0001", ranks).Login());

        RePlay rp = Conf.Instance.m_RePlay;
        rp.StartGame(GameType.Normal);
        for (int i = 0; i < 300; i++)
        {
            rp.AddRecord(i * 0.1f, RecordType.ScoreCrit, 150, new Vector2(i, -i));
        }
        // The replay must be stopped before UpLoad produces the bytes to send.
        rp.StopGame(2, 1, 1000, 9, 9, 0, 1, 3);
        byte[] gpy = rp.UpLoad();
        Assert.True(gpy.Length > 4000);                     // sent in several chunks
        RankNet net = new RankNet("127.0.0.1", 6100, "uuid-0001", ranks);
        net.UpRankLoad(2, 1, 1000, 9, 9, 0, 1, gpy);
        // UpRankLoad works in the background. Progress reaches 10 on success and goes negative on
        // failure; the wait gives up after 10 s.
        Assert.True(SpinWait.SpinUntil(() => net.Progress >= 10 || net.Progress < 0, 10000));
        Assert.Equal(10, net.Progress);
        // The reply gives the board position, the uploaded result's position and LePoint, and
        // refills ranks with three rows, the own one second.
        Assert.Equal(new[] { 2, 2, 45 }, new[] { net.Pos, net.UploadPos, net.LePoint });
        Assert.Equal(new[] { "player-lin", "uuid-0001", "player-wang" }, ranks.ConvertAll(r => r.UserUuid).ToArray());
        Assert.Equal("1000", ranks[1].Score);
        Assert.True(ranks[1].Bomb);
        // The server stores the replay file named in the row, and its bytes equal what was sent.
        Assert.Equal(gpy, File.ReadAllBytes(Path.Combine(MusicBoxServer.RunDir, ranks[1].GPY)));

        MusicBoxServer.Stop();
        RankNet down = new RankNet("127.0.0.1", 6100, "uuid-0001", ranks);
        down.UpRankLoad(2, 1, 1200, 9, 9, 0, 1, gpy);
        // Progress starts at 1 and ends at -1 when the connection fails.
        Assert.True(SpinWait.SpinUntil(() => down.Progress != 1, 10000));
        Assert.Equal(-1, down.Progress);
    }
    #endregion

    #region menu
    [Fact]
    public void MenuIndexes_StepThroughTheSongsAndTheEmptySlot()
    {
        ToMenu();
        Pool.InitMenuItemIndex();
        // Eight slots cycle through the empty slot (-1) and songs 0..2.
        Assert.Equal(new[] { -1, 0, 1, 2, -1, 0, 1, 2 }, Pool.m_MenuItemIDs);
        Pool.SaveMenuItemIndex(0);
        // SaveMenuItemIndex rotates the cycle so the saved id sits in slot 3: 0 there after saving
        // 0, -1 there after saving -1, matching 2 there at the start.
        Assert.Equal(new[] { 1, 2, -1, 0, 1, 2, -1, 0 }, Pool.m_MenuItemIDs);
        Pool.SaveMenuItemIndex(-1);
        Assert.Equal(new[] { 0, 1, 2, -1, 0, 1, 2, -1 }, Pool.m_MenuItemIDs);

        MusicDraggableItem item = Find<MusicDraggableItem>("/UI Root (3D)/PanelMusic/Items/item0");
        int[] ups = { 2, -1, 0 };
        int[] downs = { 0, -1, 1 };
        // Up moves to the next id in the cycle, wrapping from 2 to the empty slot; Down moves to
        // the previous one, from the empty slot back to 2.
        Assert.Equal(new[] { -1, 0, 1 }, Array.ConvertAll(ups, i => { item.Up(i); return item.Index; }));
        Assert.Equal(new[] { -1, 2, 0 }, Array.ConvertAll(downs, i => { item.Down(i); return item.Index; }));

        // 买到一首歌后按原来的选中项重排
        Pool.SaveMenuItemIndex(2);
        Chart(4, 0, Seg(3000, BeatType.Normal, 0));
        // After song 4 joins, the cycle becomes -1, 0, 1, 2, 3, and the earlier choice 2 is put
        // back in slot 3.
        Pool.ReSaveMenuItemIndex();
        Assert.Equal(new[] { -1, 0, 1, 2, 3, -1, 0, 1 }, Pool.m_MenuItemIDs);
        // Half a second of frames checks that the rebuilt menu runs without logging exceptions.
        Host.Run(0.5f);
        Assert.Empty(Host.Exceptions);
    }
    #endregion
}
