/*
 * Runs one play session of a rhythm chart on an 18-cell grid of beat buttons, either live or by
 * replaying a stored input record. Start loads the selected chart and the UI components and
 * schedules ReadyGo. StartGame then resets the buttons, score, hit counter and replay recorder,
 * subscribes to FingerGestures only in Normal mode, and sets Run. Each LateUpdate advances the
 * game clock, starts every chart segment that has come due, and in replay modes feeds due records
 * through the same finger handlers that live input uses. The finger handlers map points to grid
 * cells with GetBeatID, forward presses, moves and holds to the buttons, and in Normal mode append
 * each event to the recorder. StopGame ends the session once the clock reaches the music length
 * and shows the result dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MusicBox;

public class Game : IgnoreTimeScale
{
    /// <summary>
    /// LateUpdate does nothing while this is false; only StartGame and ResumeGame set it true.
    /// </summary>
    public bool Run { get; set; }                                       // 游戏是否在运行

    public GameObject m_PrefabBeatButton;
    public GameObject m_PrefabBeatReadyGo;
    public GameObject m_PrefabStar;
    public GameObject m_PrefabBomb;
    public GameObject m_PrefabAddScore;
    public GameObject m_PrefabAchievementDlg;
    public GameObject m_PrefabCut;
    public GameObject m_PrefabPause;
    public GameObject m_PrefabResult;
    public GameObject m_PrefabBloom;
    public GameObject m_PrefabTouch;

    public GameType m_GameType;                                         // 游戏模式

    float m_fGameTime;                                                  // 游戏时间

    List<BeatButton> m_BeatButtons = new List<BeatButton>();

    MusicConf m_MusicConf;                                              // 音乐配置
    MusicConfItem m_MusicConfItem;                                      // 音乐谱子

    Score m_Score;
    Progress m_Progress;
    Hit m_Hit;
    GameBK m_GameBK;

    /// <summary>
    /// Centres of the 6 columns and 3 rows of the button grid; a button index i sits at column i %
    /// 6 and row i / 6, in the same space GetBeatID tests against.
    /// </summary>
    static float[] m_fButtonX = { -330f, -198f, -66f, 66f, 198f, 330f };
    static float[] m_fButtonY = { 89f, -42f, -174f };

    /// <summary>
    /// Button index each finger is currently pressing, indexed by finger, with -1 for none; sized
    /// to FingerGestures.MaxFingers in Start and reset in RegFinger.
    /// </summary>
    int[] m_iTouchButtons;

    /// <summary>
    /// Per-finger move tracking: whether a move has begun, the last button the move was in (-1 for
    /// none) and the screen point where that button was last entered.
    /// </summary>
    bool[] m_bTouchMove;
    int[] m_iTouchMoveButtons;
    Vector2[] m_vTouchMovePoss;

    /// <summary>
    /// Cut effect object following each dragging finger, or null when that finger is not dragging.
    /// </summary>
    GameObject[] m_goCuts;

    /// <summary>
    /// Four base positions for achievement popups; the z value is pushed further back per popup
    /// already shown in that slot.
    /// </summary>
    static Vector3[] m_vAchievementTip = { new Vector3(0, -180+124, -600), new Vector3(0, 68, -600), new Vector3(0, 68 + 124, -600), new Vector3(0, -180, -600) };
    /// <summary>
    /// Number of popups placed in each of the four slots, used by Achievement to pick the
    /// least-used slot.
    /// </summary>
    public int[] m_iAchievementTips = new int[4];

    /// <summary>
    /// Parent object for score popups, stars, bombs, blooms, cuts and touch markers.
    /// </summary>
    GameObject m_goPlaneAddScore;

    void Awake()
    {
        // Builds the 18 buttons as siblings of the prefab, row by row; for example i = 7 gives
        // column 1 and row 1, so it is placed at (-198, -42).
        for (int i = 0; i < 18; i++)
        {
            int iX = i % 6;
            int iY = i / 6;

            m_BeatButtons.Add(Unitil.AddChild<BeatButton>(m_PrefabBeatButton.transform.parent.gameObject, m_PrefabBeatButton, m_fButtonX[iX], m_fButtonY[iY], 0));
        }
    }

    IEnumerator Start()
    {
        // Loads the chart chosen by the pool's ID and Hard settings; if either lookup fails the
        // coroutine stops here and Run stays false, so LateUpdate never runs the game.
        Conf.Instance.InitGame();

        m_MusicConf = Conf.Instance.m_MusicConfPool.GetMusicConf(Conf.Instance.m_MusicConfPool.ID);
        if (m_MusicConf == null)
            yield break;

        m_MusicConfItem = m_MusicConf.Get(Conf.Instance.m_MusicConfPool.Hard);
        if (m_MusicConfItem == null)
            yield break;

        m_MusicConfItem.Play();

        UITexture uttName = Unitil.FindChildTransformComponent<UITexture>(gameObject, "Name");

        // Waits for the name texture to be filled before the rest of the scene setup continues.
        yield return StartCoroutine(m_MusicConf.GetName(uttName));

        m_Score = Unitil.FindComponent<Score>("/UI Root (3D)/PanelScore/Score");
        m_Hit = Unitil.FindComponent<Hit>("/UI Root (3D)/PanelHit/Hit");
        m_Progress = Unitil.FindComponent<Progress>("/UI Root (3D)/PanelUI/Progress");
        m_GameBK = Unitil.FindComponent<GameBK>("/UI Root (3D)/PanelBK");

        m_goPlaneAddScore = GameObject.Find("/UI Root (3D)/PanelAddScore");

        // All per-finger arrays are sized by FingerGestures.MaxFingers, so every finger index
        // arriving from input or from a replay record must be below that count.
        m_iTouchButtons = new int[FingerGestures.Instance.MaxFingers];

        m_bTouchMove = new bool[FingerGestures.Instance.MaxFingers];
        m_iTouchMoveButtons = new int[FingerGestures.Instance.MaxFingers];
        m_vTouchMovePoss = new Vector2[FingerGestures.Instance.MaxFingers];

        m_goCuts = new GameObject[FingerGestures.Instance.MaxFingers];

        // Difficulty 0, 1 and 2 tint the name green, yellow and red; any other value leaves the
        // texture's existing colour.
        switch (m_MusicConfItem.Hard)
        {
            case 0:
                uttName.color = new Color(0, 1, 0);
                break;
            case 1:
                uttName.color = new Color(1, 1, 0);
                break;
            case 2:
                uttName.color = new Color(1, 0, 0);
                break;
        }

        // Waits one frame before choosing the mode and scheduling ReadyGo one second later.
        yield return 0;

        m_GameType = GameType.Normal;

        // Any scene other than the two replay scenes keeps the Normal mode set just above.
        switch (Load.m_Scence)
        {
            case Scence.Game:
                m_GameType = GameType.Normal;
                break;
            case Scence.GameReplaySelf:
                m_GameType = GameType.RePlaySelf;
                break;
            case Scence.GameReplayOther:
                m_GameType = GameType.RePlayOther;
                break;
        }

        Invoke("ReadyGo", 1);
    }

    /// <summary>
    /// Set by ReadyGo and cleared at the end of StartGame.
    /// </summary>
    public bool Ready { get; set; }

    void LateUpdate()
    {
        if (!Run)
            return;

        // The clock only advances while Run is true, so time spent before StartGame or while
        // paused is not counted here.
        float fDelta = UpdateRealTimeDelta();
        m_fGameTime += fDelta;

        // GetSeg is called again with the same time until it returns null, so several segments
        // that fall due within one frame are all started in this frame.
        MusicSeg Seg = m_MusicConfItem.GetSeg(m_fGameTime);
        while (Seg != null)
        {
            // Segments whose ButtonID is outside 0 to 17 are skipped.
            if (Seg.ButtonID >= 0 && Seg.ButtonID < 18)
            {
                BeatButton bb = m_BeatButtons[Seg.ButtonID];

                // A button still playing an earlier beat is finished first, so the new segment
                // always starts from a completed state.
                if (bb.Playing)
                    bb.AnimCompleted();

                bb.Start(Seg.ShowType, Seg.TypeValue, Seg.TimeSpan, Seg.Score, Seg.ShowCrit, Seg.ShowCritScore, Seg.NoGreate, 0);
            }

            Seg = m_MusicConfItem.GetSeg(m_fGameTime);
        }

        // Progress is clock over music length clamped to 0..1; for example 30 s into a 120 s track
        // gives 0.25, and anything past the end gives 1.
        m_Progress.SetValue(Mathf.Clamp01(m_fGameTime / m_MusicConf.Time));

        // In replay modes live input is not subscribed, so the recorded events stand in for it and
        // drive the same handlers in time order.
        if (m_GameType != GameType.Normal)
        {
            RecordItem RecItem = Conf.Instance.m_RePlay.GetRecord(m_fGameTime);
            while (RecItem != null)
            {
                if (RecItem.Type == RecordType.FingerDown)
                {
                    Vector2 vPos = RecItem.Pos;
                    // Version 1 records hold the world points stored by the handlers, so they are
                    // turned back into screen points before the handlers convert them again; other
                    // versions use the stored point as it is.
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerDown(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerUp)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerUp(RecItem.Index, vPos, 0);
                }
                else if (RecItem.Type == RecordType.FingerDragBegin)
                {
                    Vector2 vStartPos = RecItem.StartPos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vStartPos = Unitil.NuiWorldToScreenPoint(RecItem.StartPos);

                    // The recorded drag start travels in StartPos, matching how
                    // FingerGestures_OnFingerDragBegin stores it.
                    FingerGestures_OnFingerDragBegin(RecItem.Index, RecItem.Pos, vStartPos);
                }
                else if (RecItem.Type == RecordType.FingerDragMove)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerDragMove(RecItem.Index, vPos, Vector2.zero);
                }
                else if (RecItem.Type == RecordType.FingerDragEnd)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerDragEnd(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerMoveBegin)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerMoveBegin(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerMove)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerMove(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerMoveEnd)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerMoveEnd(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerStationaryBegin)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerStationaryBegin(RecItem.Index, vPos);
                }
                else if (RecItem.Type == RecordType.FingerStationary)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerStationary(RecItem.Index, vPos, 0);
                }
                else if(RecItem.Type == RecordType.FingerStationaryEnd)
                {
                    Vector2 vPos = RecItem.Pos;
                    if (Conf.Instance.m_RePlay.Ver == 1)
                        vPos = Unitil.NuiWorldToScreenPoint(RecItem.Pos);

                    FingerGestures_OnFingerStationaryEnd(RecItem.Index, vPos, 0);
                }
                else if (RecItem.Type == RecordType.Score)
                {
                    m_Score.AddValue(RecItem.Index);
                    AddScore AddScoreUI = Unitil.AddChild<AddScore>(m_goPlaneAddScore, m_PrefabAddScore, new Vector3(RecItem.Pos.x, RecItem.Pos.y, -600));
                    AddScoreUI.Move(RecItem.Index, false);
                }
                else if (RecItem.Type == RecordType.ScoreCrit)
                {
                    m_Score.AddValue(RecItem.Index);
                    AddScore AddScoreUI = Unitil.AddChild<AddScore>(m_goPlaneAddScore, m_PrefabAddScore, new Vector3(RecItem.Pos.x, RecItem.Pos.y, -600));
                    AddScoreUI.Move(RecItem.Index, true);
                }
                else if (RecItem.Type == RecordType.Bomb)
                {
                    m_Score.AddValue(RecItem.Index);
                    AddScore AddScoreUI = Unitil.AddChild<AddScore>(m_goPlaneAddScore, m_PrefabAddScore, new Vector3(RecItem.Pos.x, RecItem.Pos.y, -600));
                    AddScoreUI.Move(RecItem.Index, true);
                }
                RecItem = Conf.Instance.m_RePlay.GetRecord(m_fGameTime);
            }
        }

        // Checked after the replay loop, so the records due in the last frame are still applied
        // before the game stops.
        if (m_fGameTime >= m_MusicConf.Time)
        {
            StopGame();
        }
    }

    void OnDisable()
    {
        // Destroys each button component and any cut effect still attached to a finger.
        if (m_BeatButtons != null)
        {
            for (int i = 0, iLen = m_BeatButtons.Count; i < iLen; i++)
            {
                Destroy(m_BeatButtons[i]);
            }
        }

        if (m_goCuts != null)
        {
            for (int i = 0, iLen = m_goCuts.Length; i < iLen; i++)
            {
                if (m_goCuts[i] != null)
                    Destroy(m_goCuts[i]);
            }
        }
    }

    public void OnPauseClick()
    {
        // Pausing is only offered while the game is running.
        if (!Run)
            return;

        PauseGame();

        Pause PauseDlg = Unitil.AddChild<Pause>(gameObject, m_PrefabPause, -500);
        PauseDlg.Show();
    }

    public void ReadyGo()
    {
        // Does not start play itself; StartGame sets up the session and clears Ready when it
        // finishes.
        Ready = true;
        ReadyGo ReadyGoUI = Unitil.AddChild<ReadyGo>(gameObject, m_PrefabBeatReadyGo, -500);
        ReadyGoUI.Show(gameObject);

        m_GameBK.TranSpread(1);
    }

    public IEnumerator StartGame()
    {
        // 初始化 Record
        Conf.Instance.m_RePlay.StartGame(m_GameType);

        for (int i = 0, iLen = m_BeatButtons.Count; i < iLen; i++)
        {
            m_BeatButtons[i].Init();
        }

        // 初始化总分
        m_Score.StartGame(m_GameType);

        // 初始化进度条
        m_Progress.StartGame();

        // 初始化 命中次数
        if (m_GameType == GameType.Normal)
        {
            // In Normal mode an installed star prop is consumed on use, cleared and written back,
            // and raises the starting value passed to the hit counter from 3 to 4.
            if (Conf.Instance.m_cdGlobal.m_PropStarAdd1.IsInstall())
            {
                Conf.Instance.m_cdGlobal.m_PropStarAdd1.SetInstall(false);
                Conf.Instance.m_cdGlobal.WriteProp();

                m_Hit.StartGame(4);
            }
            else
            {
                m_Hit.StartGame(3);
            }

            m_Score.MaxScore = 0;
        }
        else
        {
            // Replays start the hit counter with the recorded MaxUnClickCount and set MaxScore to
            // the recorded score instead.
            m_Hit.StartGame(Conf.Instance.m_RePlay.MaxUnClickCount);
            m_Score.MaxScore = Conf.Instance.m_RePlay.Score;
        }

        // Subscribes input before the music starts; in replay modes this only resets the
        // per-finger state.
        RegFinger();

        m_MusicConfItem.RePlay();

        yield return StartCoroutine(m_MusicConf.StartMusic());

        yield return 0;

        m_GameBK.StartSpread();

        // The delta returned here is dropped and the clock is zeroed right after, so the wait for
        // the music to start is not counted as play time.
        UpdateRealTimeDelta();

        m_fGameTime = 0;

        // Set last, so LateUpdate only starts once every part of the session is ready.
        Run = true;

        if (Ready)
        {
            Ready = false;
        }
    }

    public void StopGame()
    {
        Conf.Instance.m_ConfAndroid.Adeasou();

        Run = false;

        m_GameBK.StopSpread();

        m_Progress.StopGame();
        m_Hit.StopGame();

        m_MusicConf.PauseSound();
        m_MusicConfItem.Stop();

        // Unsubscribes while m_GameType still has the value used by RegFinger; the mode must not
        // change between the two calls, or Normal-mode handlers would stay attached or never be
        // removed.
        UnRegFinger();

        for (int i = 0, iLen = m_BeatButtons.Count; i < iLen; i++)
        {
            m_BeatButtons[i].Init();
        }

        // Only a live Normal game saves a record, with the final score, hit counts, misses, bomb
        // flag and max unclicked count.
        if (m_GameType == GameType.Normal)
        {
            Conf.Instance.m_RePlay.StopGame(m_MusicConfItem.ID, m_MusicConfItem.Hard, m_Score.CurrentScore, m_Hit.GetHitCount(), m_Hit.GetMaxHitCount(), m_Hit.MisCount, m_MusicConfItem.UseBomb?1:0, m_Hit.GetMaxUnClickCount());
        }
        else
        {
            // In replays the final numbers shown come from the record rather than from what was
            // counted during playback.
            m_Score.CurrentScore = Conf.Instance.m_RePlay.Score;
            m_Hit.SetHitCount(Conf.Instance.m_RePlay.Hit);
            m_Hit.SetMaxHitCount(Conf.Instance.m_RePlay.MaxHit);
            m_Hit.MisCount = Conf.Instance.m_RePlay.Mis;
        }

        Result ResultDlg = Unitil.AddChild<Result>(gameObject, m_PrefabResult, -500);
        ResultDlg.Show(m_GameType, m_Score.CurrentScore, m_MusicConfItem.Score, m_Hit.GetHitCount(), m_Hit.GetMaxHitCount(), m_Hit.MisCount,
            m_MusicConfItem.UseBomb?1:0, m_Hit.BombCount, m_Hit.GlideCount, m_Hit.TimeCount, m_Hit.FuryCount, m_Hit.CutCount, m_Hit.Achievement12);
    }

    /// <summary>
    /// Stops the clock, music, background, progress and input; ResumeGame undoes the same steps in
    /// reverse order.
    /// </summary>
    public void PauseGame()
    {
        Run = false;

        m_MusicConf.PauseSound();
        m_GameBK.StopSpread();
        m_Progress.PauseGame();
        UnRegFinger();
    }

    public void ResumeGame()
    {
        RegFinger();
        m_Progress.ResumeGame();
        m_GameBK.StartSpread();
        m_MusicConf.PlaySound();
        // The delta is read and dropped before Run is set, the same pattern StartGame uses before
        // the clock starts.
        UpdateRealTimeDelta();
        Run = true;
    }

    /// <summary>
    /// Forces Normal mode, so a restart is always a live game that records a new run, whatever mode
    /// came before.
    /// </summary>
    public void RestartGame()
    {
        m_GameType = GameType.Normal;
        m_Progress.RestartGame();

        Invoke("ReadyGo", 1);
    }

    public void RePlayGame()
    {
        // A finished live game is replayed as RePlaySelf; RePlayOther stays as it is.
        if (m_GameType == GameType.Normal)
            m_GameType = GameType.RePlaySelf;

        m_GameBK.StopSpread();
        m_Progress.RestartGame();

        Invoke("ReadyGo", 1);
    }

    public void ExitGame()
    {
        // Removing handlers that StopGame already removed does nothing, so calling this after the
        // game has ended is harmless.
        Run = false;
        UnRegFinger();
        m_MusicConf.StopSound();
        m_MusicConfItem.Exit();
        Conf.Instance.m_RePlay.ExitGame();
        Load.LoadScence(Scence.Menu);
    }

    public void Star(Vector3 vPos)
    {
        // Three star effects are spawned at the same point for each successful beat.
        Unitil.AddChild(m_goPlaneAddScore, m_PrefabStar, vPos);
        Unitil.AddChild(m_goPlaneAddScore, m_PrefabStar, vPos);
        Unitil.AddChild(m_goPlaneAddScore, m_PrefabStar, vPos);
    }

    public void Boom(Vector3 vPos)
    {
        Unitil.AddChild(m_goPlaneAddScore, m_PrefabBomb, vPos);
    }

    public void Bloom(int iType)
    {
        GameObject goParticle = Unitil.AddChild(m_goPlaneAddScore, m_PrefabBloom, new Vector3(0, -40, -350));
        // Type 1 (used by BeatBomb) tints the bloom translucent red; other types keep the prefab's
        // material colour.
        if (iType == 1)
        {
            goParticle.renderer.material.color = new Color(1, 0, 0, 0.2f);
        }
    }

    public IEnumerator BeatSuccess(BeatType Type, Vector2 fingerPos, bool bCrit, int iAddScore, bool bBloom)
    {
        // Each beat callback waits one frame before acting.
        yield return 0;
        Vector3 vPos = Unitil.NuiScreenToWorldPoint(fingerPos, 300);

        if (m_GameType == GameType.Normal)
        {
            // The base score is scaled by the hit counter's multiplier and truncated; for example
            // 75 at a multiplier of 1.5 gives 112.
            iAddScore = (int)(iAddScore * m_Hit.AddScore);
            m_Score.AddValue(iAddScore);
            AddScore AddScoreUI = Unitil.AddChild<AddScore>(m_goPlaneAddScore, m_PrefabAddScore, vPos);
            AddScoreUI.Move(iAddScore, bCrit);

            // The record keeps the scaled points and the world position, which LateUpdate replays
            // through the ScoreCrit or Score branch.
            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, bCrit ? RecordType.ScoreCrit : RecordType.Score, iAddScore, vPos);
        }

        Star(vPos);

        if (bBloom)
            Bloom(0);

        m_Hit.BeatSuccess(Type);
    }

    public IEnumerator BeatFaild(BeatType Type)
    {
        yield return 0;
        m_Hit.BeatFaild(Type);
    }

    public IEnumerator BeatBomb(Vector2 fingerPos, int iAddScore)
    {
        yield return 0;
        Vector3 vPos = Unitil.NuiScreenToWorldPoint(fingerPos, 300);

        if (m_GameType == GameType.Normal)
        {
            // A bomb subtracts its points, and the negative value is recorded so a replay
            // subtracts the same amount.
            m_Score.AddValue(-iAddScore);
            AddScore AddScoreUI = Unitil.AddChild<AddScore>(m_goPlaneAddScore, m_PrefabAddScore, vPos);
            AddScoreUI.Move(-iAddScore, true);

            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.Bomb, -iAddScore, vPos);
        }
        Boom(vPos);
        Bloom(1);
        m_Hit.BeatBomb();
    }

    public void Achievement(int iAchievementID)
    {
        int iIndex = 0;
        int iMin = 100;
        // Picks the slot with the fewest popups, the lowest index on a tie; because iMin starts at
        // 100, slot 0 is chosen once every slot has 100 or more.
        for (int i = 0; i < m_iAchievementTips.Length; i++)
        {
            if (m_iAchievementTips[i] < iMin)
            {
                iIndex = i;
                iMin = m_iAchievementTips[i];
            }
        }

        // Each earlier popup in the slot pushes this one 10 units further back; for example slot 1
        // with 2 earlier popups gives (0, 68, -620).
        Vector3 vPos = m_vAchievementTip[iIndex] + new Vector3(0, 0, -m_iAchievementTips[iIndex] * 10);

        m_iAchievementTips[iIndex]++;

        AchievementDlg Dlg = Unitil.AddChild<AchievementDlg>(GameObject.Find("/UI Root (3D)"), m_PrefabAchievementDlg, vPos);
        Dlg.Show(iAchievementID, true, iIndex);
    }

    /// <summary>
    /// Tests the point against a 134 by 134 square around each button centre and returns the first
    /// hit, or -1 for none. Neighbouring squares overlap slightly, so the lower index wins; for
    /// example (0, 0) misses row 0 and is first caught by index 8 (column -66, row -42).
    /// </summary>
    public int GetBeatID(Vector2 vPos)
    {
        int iX = 0;
        int iY = 0;

        for (int i = 0; i < 18; i++)
        {
            iX = i % 6;
            iY = i / 6;

            if (Rect.MinMaxRect(m_fButtonX[iX] - 67, m_fButtonY[iY] - 67, m_fButtonX[iX] + 67, m_fButtonY[iY] + 67).Contains(vPos))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Clears per-finger state left from a previous session and destroys leftover cuts; the null
    /// checks cover a Start that ended before the arrays were created.
    /// </summary>
    void RegFinger()
    {
        if (m_iTouchButtons != null)
        {
            for (int i = 0, iLen = m_iTouchButtons.Length; i < iLen; i++)
            {
                m_iTouchButtons[i] = -1;
            }
        }

        if (m_goCuts != null)
        {
            for (int i = 0, iLen = m_goCuts.Length; i < iLen; i++)
            {
                if (m_goCuts[i] != null)
                {
                    Destroy(m_goCuts[i]);
                    m_goCuts[i] = null;
                }
            }
        }

        if (m_bTouchMove != null)
        {
            for (int i = 0, iLen = m_bTouchMove.Length; i < iLen; i++)
            {
                m_bTouchMove[i] = false;
            }
        }

        if (m_iTouchMoveButtons != null)
        {
            for (int i = 0, iLen = m_iTouchMoveButtons.Length; i < iLen; i++)
            {
                m_iTouchMoveButtons[i] = -1;
            }
        }

        // Only Normal mode listens to live input; the stationary begin and end handlers are never
        // subscribed and are reached only from replay records.
        if (m_GameType == GameType.Normal)
        {
            FingerGestures.OnFingerDown += FingerGestures_OnFingerDown;
            FingerGestures.OnFingerUp += FingerGestures_OnFingerUp;

            FingerGestures.OnFingerDragBegin += FingerGestures_OnFingerDragBegin;
            FingerGestures.OnFingerDragMove += FingerGestures_OnFingerDragMove;
            FingerGestures.OnFingerDragEnd += FingerGestures_OnFingerDragEnd;

            FingerGestures.OnFingerMoveBegin += FingerGestures_OnFingerMoveBegin;
            FingerGestures.OnFingerMove += FingerGestures_OnFingerMove;
            FingerGestures.OnFingerMoveEnd += FingerGestures_OnFingerMoveEnd;

            FingerGestures.OnFingerStationary += FingerGestures_OnFingerStationary;
        }
    }

    void UnRegFinger()
    {
        if (m_GameType == GameType.Normal)
        {
            FingerGestures.OnFingerDown -= FingerGestures_OnFingerDown;
            FingerGestures.OnFingerUp -= FingerGestures_OnFingerUp;

            FingerGestures.OnFingerDragBegin -= FingerGestures_OnFingerDragBegin;
            FingerGestures.OnFingerDragMove -= FingerGestures_OnFingerDragMove;
            FingerGestures.OnFingerDragEnd -= FingerGestures_OnFingerDragEnd;

            FingerGestures.OnFingerMoveBegin -= FingerGestures_OnFingerMoveBegin;
            FingerGestures.OnFingerMove -= FingerGestures_OnFingerMove;
            FingerGestures.OnFingerMoveEnd -= FingerGestures_OnFingerMoveEnd;

            FingerGestures.OnFingerStationary -= FingerGestures_OnFingerStationary;
        }
    }

    void FingerGestures_OnFingerDown(int fingerIndex, Vector2 fingerPos)
    {
        // Button hit tests use the world point, while the buttons themselves receive the original
        // screen point.
        Vector2 Pos = Unitil.NuiScreenToWorldPoint(fingerPos);

        int iButton = GetBeatID(Pos);

        // Only a change of button for this finger does anything: the old button is released, the
        // new one pressed, and the event recorded. A down on the same button, or on no button
        // twice, is ignored and not recorded.
        if (m_iTouchButtons[fingerIndex] != iButton)
        {
            if (m_iTouchButtons[fingerIndex] >= 0)
            {
                m_BeatButtons[m_iTouchButtons[fingerIndex]].ClickUp(fingerPos);
            }
            if (iButton >= 0)
            {
                m_BeatButtons[iButton].ClickDown(fingerPos);
            }

            m_iTouchButtons[fingerIndex] = iButton;

            if (m_GameType == GameType.Normal)
            {
                Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerDown, fingerIndex, Pos, Vector2.zero);
            }
            else
            {
                // In replay modes a touch marker shows where the recorded finger pressed.
                Unitil.AddChild(m_goPlaneAddScore, m_PrefabTouch, Unitil.NuiScreenToWorldPoint(fingerPos, 100));
            }
        }
    }

    void FingerGestures_OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
    {
        // A finger that is not holding a button produces no release and no record.
        if (m_iTouchButtons[fingerIndex] >= 0)
        {
            m_BeatButtons[m_iTouchButtons[fingerIndex]].ClickUp(fingerPos);
            m_iTouchButtons[fingerIndex] = -1;
            if (m_GameType == GameType.Normal)
            {
                Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerUp, fingerIndex, Unitil.NuiScreenToWorldPoint(fingerPos), Vector2.zero);
            }
        }
    }

    void FingerGestures_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos)
    {
        // An earlier cut on the same finger is deleted before a new one is spawned at the drag
        // start point.
        if (m_goCuts[fingerIndex] != null)
        {
            ParticleCut pc = m_goCuts[fingerIndex].GetComponent(typeof(ParticleCut)) as ParticleCut;
            pc.Delete();
            m_goCuts[fingerIndex] = null;
        }

        Vector3 Pos = Unitil.NuiScreenToWorldPoint(startPos, 210);

        if (m_goCuts[fingerIndex] == null)
        {
            m_goCuts[fingerIndex] = Unitil.AddChild(m_goPlaneAddScore, m_PrefabCut, Pos);
        }
        if (m_GameType == GameType.Normal)
        {
            // The cut position goes into the record's start-position slot, which LateUpdate reads
            // back as StartPos.
            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerDragBegin, fingerIndex, Vector2.zero, Pos);
        }
    }

    void FingerGestures_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta)
    {
        // Moves are only applied and recorded while this finger has a live cut.
        if (m_goCuts[fingerIndex] != null)
        {
            Vector3 Pos = Unitil.NuiScreenToWorldPoint(fingerPos, 210);
            m_goCuts[fingerIndex].transform.localPosition = Pos;
            if (m_GameType == GameType.Normal)
            {
                Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerDragMove, fingerIndex, Pos, Vector2.zero);
            }
        }
    }

    void FingerGestures_OnFingerDragEnd(int fingerIndex, Vector2 fingerPos)
    {
        if (m_goCuts[fingerIndex] != null)
        {
            // The cut is stopped and the finger is forgotten; the stopped cut is not destroyed
            // here.
            ParticleCut pc = m_goCuts[fingerIndex].GetComponent(typeof(ParticleCut)) as ParticleCut;
            pc.Stop();
            m_goCuts[fingerIndex] = null;

            if (m_GameType == GameType.Normal)
            {
                Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerDragEnd, fingerIndex, Vector2.zero, Vector2.zero);
            }
        }
    }

    void FingerGestures_OnFingerMoveBegin(int fingerIndex, Vector2 fingerPos)
    {
        Vector2 Pos = Unitil.NuiScreenToWorldPoint(fingerPos);

        int iButton = GetBeatID(Pos);

        // Starts move tracking from this point: the button under it gets MoveIn, and later moves
        // are measured from this screen point.
        m_bTouchMove[fingerIndex] = true;
        m_iTouchMoveButtons[fingerIndex] = iButton;
        m_vTouchMovePoss[fingerIndex] = fingerPos;
        if (iButton >= 0)
        {
            m_BeatButtons[iButton].MoveIn(fingerPos);
        }

        if (m_GameType == GameType.Normal)
        {
            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerMoveBegin, fingerIndex, Pos, Vector2.zero);
        }
    }

    void FingerGestures_OnFingerMove(int fingerIndex, Vector2 fingerPos)
    {
        // Moves without a preceding MoveBegin are ignored.
        if (!m_bTouchMove[fingerIndex])
        {
            return ;
        }


        Vector3 CurrPos = Unitil.NuiScreenToWorldPoint(fingerPos);

        int iButton2 = GetBeatID(CurrPos);

        float fMoveX = fingerPos.x - m_vTouchMovePoss[fingerIndex].x;
        float fMoveY = fingerPos.y - m_vTouchMovePoss[fingerIndex].y;

        float fMoveXAbs = Mathf.Abs(fMoveX);
        float fMoveYAbs = Mathf.Abs(fMoveY);

        // While the finger stays in the same button nothing is updated or recorded, so the stored
        // point stays where that button was entered.
        if (m_iTouchMoveButtons[fingerIndex] == iButton2)
        {
            return;
        }

        // A jump of more than 560 in either axis goes straight to the new button with MoveIn only;
        // the button it leaves gets no MoveOut.
        if (fMoveXAbs > 560 || fMoveYAbs > 560)
        {
            m_iTouchMoveButtons[fingerIndex] = iButton2;
            m_vTouchMovePoss[fingerIndex] = fingerPos;
            if (iButton2 >= 0)
            {
                m_BeatButtons[iButton2].MoveIn(fingerPos);
            }
        }
        else
        {
            // Shorter moves are split into steps so that every cell crossed in one frame is
            // entered and left in order. For dx = 130 and dy = 20 the counts are 2 and 0, giving 3
            // steps of about (43.3, 6.7); each step adds to the stored point, and the last step
            // uses the exact finger point.
            int iFloatCountX = (int)(Mathf.Abs(fMoveX) / 60);
            int iFloatCountY = (int)(Mathf.Abs(fMoveY) / 55);

            int iAllCount = Mathf.Max(iFloatCountX, iFloatCountY) + 1;

            float fStepX = fMoveX / iAllCount;
            float fStepY = fMoveY / iAllCount;

            for (int i = 1; i <= iAllCount; i++)
            {
                Vector2 vPos;
                int iButton;

                if (i == iAllCount)
                {
                    vPos = fingerPos;
                    iButton = iButton2;
                }
                else
                {
                    vPos = new Vector2(m_vTouchMovePoss[fingerIndex].x + fStepX, m_vTouchMovePoss[fingerIndex].y + fStepY);
                    iButton = GetBeatID(Unitil.NuiScreenToWorldPoint(vPos));
                }

                // On each change of cell the old button gets MoveOut and the new one MoveIn.
                if (m_iTouchMoveButtons[fingerIndex] != iButton)
                {
                    if (m_iTouchMoveButtons[fingerIndex] >= 0)
                    {
                        m_BeatButtons[m_iTouchMoveButtons[fingerIndex]].MoveOut(vPos);
                    }
                    if (iButton >= 0)
                    {
                        m_BeatButtons[iButton].MoveIn(vPos);
                    }
                    m_iTouchMoveButtons[fingerIndex] = iButton;
                }
                m_vTouchMovePoss[fingerIndex] = vPos;
            }
        }

        if (m_GameType == GameType.Normal)
        {
            // Only moves that changed the button reach this point, so only those are recorded.
            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerMove, fingerIndex, CurrPos, Vector2.zero);
        }
    }

    void FingerGestures_OnFingerMoveEnd(int fingerIndex, Vector2 fingerPos)
    {
        Vector3 Pos = Unitil.NuiScreenToWorldPoint(fingerPos);

        // The end is reported to whichever button is under the end point, which need not be the
        // last tracked button.
        int iButton = GetBeatID(Pos);

        if (iButton >= 0)
        {
            m_BeatButtons[iButton].MoveEnd(fingerPos);
        }

        m_bTouchMove[fingerIndex] = false;
        m_iTouchMoveButtons[fingerIndex] = -1;

        if (m_GameType == GameType.Normal)
        {
            Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerMoveEnd, fingerIndex, Pos, Vector2.zero);
        }
    }

    /// <summary>
    /// Has no body; replayed FingerStationaryBegin records reach here and change nothing.
    /// </summary>
    void FingerGestures_OnFingerStationaryBegin(int fingerIndex, Vector2 fingerPos)
    {
    }

    void FingerGestures_OnFingerStationary(int fingerIndex, Vector2 fingerPos, float elapsedTime)
    {
        // Only a finger holding a button is checked, and the event is recorded only when the
        // button's Stationary returns true in Normal mode.
        if (m_iTouchButtons[fingerIndex] >= 0)
        {
            if ( m_BeatButtons[m_iTouchButtons[fingerIndex]].Stationary(fingerPos) && m_GameType == GameType.Normal)
            {
                Conf.Instance.m_RePlay.AddRecord(m_fGameTime, RecordType.FingerStationary, fingerIndex, Unitil.NuiScreenToWorldPoint(fingerPos), Vector2.zero);
            }
        }
    }

    /// <summary>
    /// Has no body; replayed FingerStationaryEnd records reach here and change nothing.
    /// </summary>
    void FingerGestures_OnFingerStationaryEnd(int fingerIndex, Vector2 fingerPos, float elapsedTime)
    {
    }
}
