/*
 * Holds one difficulty of one song. It keeps the values read from the song file, plus the player's
 * saved results, which are read from and written to conf.m_cdMusic under keys of the form
 * "M{ID}_{Hard}_{Field}". Load fills the values and the saved stats, then computes the unlock
 * state and the grade. Play decrypts the song file again and builds the list of falling segments,
 * choosing each one's shown type and button. The game then calls GetSeg each frame with the play
 * time to release segments in order. RePlay rewinds the list and Exit empties it. Save, also
 * called by the UseBomb setter, writes the stats back and flushes the store.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// 音乐对象配置的每面音乐配置项
/// </summary>
public class MusicConfItem
{
    private int m_iID = 0;
    private string m_strFile;// 文件名
    private int m_iHard = 0;
    private int m_iSegCount = 0;
    private bool m_bOpen = false;// 是否解开
    private bool m_bBomb = false;// 是否拥有炸弹
    private bool m_bUseBomb = false;// 是否启用炸弹

    // 保存到config.dat中的
    private SafeNumber m_Score = new SafeNumber(20);// 最高分数
    private SafeNumber m_Mis = new SafeNumber(10);// 错误数
    private SafeNumber m_Hit = new SafeNumber(20);// 最高命中数
    private SafeNumber m_MaxHit = new SafeNumber(20);// 最高连击数
    private int m_iValue = 0;// 最终评分
    private int m_iAchievement = 0;// 要求达成分数
    private int m_iConfVer = 0;// config.ini的Ver
    private int m_iStore = 0;// 是否商铺: 0是Free, 1是Store, 2是Pro
    /// <summary>
    /// Slot 0 is always 0, so every non-negative score reaches at least index 0. Slots 1 to 5 hold
    /// the Level0 to Level4 thresholds from the song file.
    /// </summary>
    private int[] m_iLevels = new int[6];// 不开锁，D，C，B，A，S
    private bool m_bPlayed = false;// 是否开始玩过
    /// <summary>
    /// Filled only by Play. It is empty after Exit, so GetSeg and Get return nothing until Play
    /// runs again.
    /// </summary>
    List<MusicSeg> m_arSegs = new List<MusicSeg>();// 音乐中下落举行数组
    /// <summary>
    /// Cursor into m_arSegs where GetSeg starts scanning. It is reset to 0 by Play and RePlay.
    /// </summary>
    int m_iSegPos = 0;// 当前下落方块列表

    /// <summary>
    /// ID
    /// </summary>
    public int ID
    {
        get { return m_iID; }
    }

    /// <summary>
    /// 文件名
    /// </summary>
    public string File
    {
        get { return m_strFile; }
    }

    /// <summary>
    /// 难度，0简单，1中级，2上级
    /// </summary>
    public int Hard
    {
        get { return m_iHard; }
    }

    /// <summary>
    /// 总方块数
    /// </summary>
    public int SegCount
    {
        get { return m_iSegCount; }
    }

    /// <summary>
    /// 是否解开
    /// </summary>
    public bool Open
    {
        get { return m_bOpen; }
        set { m_bOpen = value; }
    }

    /// <summary>
    /// 玩家取得的分数
    /// </summary>
    public int Score
    {
        get { return m_Score.Get(); }
        set { m_Score.Set(value); }
    }

    public int Mis
    {
        get { return m_Mis.Get(); }
        set { m_Mis.Set(value); }
    }

    public int Hit
    {
        get { return m_Hit.Get(); }
        set { m_Hit.Set(value); }
    }

    public int MaxHit
    {
        get { return m_MaxHit.Get(); }
        set { m_MaxHit.Set(value); }
    }

    /// <summary>
    /// 是否拥有炸弹
    /// </summary>
    public bool Bomb
    {
        get { return m_bBomb; }
        set { m_bBomb = value; }
    }

    /// <summary>
    /// 是否启用炸弹
    /// </summary>
    public bool UseBomb
    {
        get { return m_bUseBomb; }
        set
        {
            // Setting this also persists every saved field at once, not only the bomb flag.
            m_bUseBomb = value;
            Save();
        }
    }

    /// <summary>
    /// 玩家最后评分
    /// </summary>
    public int Value
    {
        get { return m_iValue; }
        set { m_iValue = value; }
    }

    /// <summary>
    /// 达成条件分数
    /// </summary>
    public int Achievement
    {
        get { return m_iAchievement; }
        set { m_iAchievement = value; }
    }

    /// <summary>
    /// config.ini文件版本
    /// </summary>
    public int ConfVer
    {
        get { return m_iConfVer; }
    }

    /// <summary>
    /// 是否商铺
    /// </summary>
    public int Store
    {
        get 
        {
            return m_iStore;
        }
    }

    public bool Played
    {
        get { return m_bPlayed; }
        set { m_bPlayed = value; }
    }

    /// <summary>
    /// 加载配置文件
    /// </summary>
    public bool Load(Conf conf, string strFile, int iID, int iHard, int iAchievement, int iConfVer, int iStore, int iLevels0, int iLevels1, int iLevels2, int iLevels3, int iLevels4, int iSegCount)
    {
        // Always returns true. Every value is copied from the caller, and the saved stats are read
        // from conf rather than from Conf.Instance.
        m_strFile = strFile;
        m_iID = iID;
        m_iHard = iHard;
        m_iAchievement = iAchievement;
        m_iConfVer = iConfVer;
        m_iStore = iStore;

        m_iSegCount = iSegCount;

        m_iLevels[0] = 0;
        m_iLevels[1] = iLevels0;
        m_iLevels[2] = iLevels1;
        m_iLevels[3] = iLevels2;
        m_iLevels[4] = iLevels3;
        m_iLevels[5] = iLevels4;

        // For ID 7 at difficulty 1, this reads "M7_1_Score", with 0 when the key is absent.
        m_Score.Set(conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_Score", 0));

        m_Hit.Set(conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_Hit", 0));

        m_MaxHit.Set(conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_MaxHit", 0));

        m_Mis.Set(conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_Mis", 0));

        // The two bomb flags default to on when nothing is saved; Played defaults to off.
        m_bBomb = (conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_Bomb", 1) == 1 ? true : false);

        m_bUseBomb = (conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_UseBomb", 1) == 1 ? true : false);

        m_bPlayed = (conf.m_cdMusic.GetInt("M" + m_iID + "_" + m_iHard + "_Played", 0) == 1 ? true : false);

        // The item unlocks once the achievement pool score reaches this item's required score.
        if (m_iAchievement <= conf.m_AchievementPool.Score)
        {
            m_bOpen = true;
        }
        else
        {
            m_bOpen = false;
        }

        // A saved hit count more than 50 above the segment total is treated as invalid, and all
        // four stats are cleared. For example, with 300 segments a saved Hit of 351 resets Score,
        // Hit, MaxHit and Mis to 0.
        if (m_Hit.Get() > m_iSegCount + 50)
        {
            m_Score.Set(0);
            m_Hit.Set(0);
            m_MaxHit.Set(0);
            m_Mis.Set(0);
        }

        // Any positive saved score marks the item as played, even if the Played key was 0.
        if (m_Score.Get() > 0)
        {
            m_bPlayed = true;
        }

        InitValue();

        return true;
    }

    // 保存配置到config.dat
    public void Save()
    {
        // The grade is recomputed first, so Value matches the Score being saved.
        InitValue();

        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_Score", Score);
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_Hit", Hit);
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_MaxHit", MaxHit);
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_Mis", Mis);
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_Bomb", (Bomb ? 1 : 0));
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_UseBomb", (UseBomb ? 1 : 0));
        Conf.Instance.m_cdMusic.SetInt("M" + m_iID + "_" + m_iHard + "_Played", (Played ? 1 : 0));
        Conf.Instance.m_cdMusic.Write();
    }

    public void InitValue()
    {
        m_iValue = 0;

        // Scans from the highest threshold down and keeps the first index the score meets. With
        // levels [0,100,200,300,400,500], a score of 250 gives 2.
        for (int i = m_iLevels.Length - 1; i >= 0; i--)
        {
            if (Score >= m_iLevels[i])
            {
                m_iValue = i;
                break;
            }
        }

        // A score that meets only index 0, or none, is lifted to 1, so Value ranges from 1 to 5.
        if (m_iValue == 0)
        {
            m_iValue = 1;
        }
    }

    /// <summary>
    /// Same grading as InitValue but for any score, without changing this item's state.
    /// </summary>
    public int GetSocreValue(int iSocre)
    {
        int iValue = 0;
        for (int i = m_iLevels.Length - 1; i >= 0; i--)
        {
            if (iSocre >= m_iLevels[i])
            {
                iValue = i;
                break;
            }
        }

        if (iValue == 0)
        {
            iValue = 1;
        }

        return iValue;
    }

    public bool Pass()
    {
        // Recomputes the unlock state in both directions, so a lower pool score can lock the item
        // again.
        if (m_iAchievement <= Conf.Instance.m_AchievementPool.Score)
        {
            m_bOpen = true;
        }
        else
        {
            m_bOpen = false;
        }

        return m_bOpen;
    }

    /// <summary>
    /// Returns a resource key: "Lock" when locked, "Value0" when open but never played, and
    /// otherwise "Value" followed by the grade (1 to 5).
    /// </summary>
    public string GetValue()
    {
        if (false == m_bOpen)
        {
            return "Lock";
        }
        else
        {
            if (false == m_bPlayed)
            {
                return "Value0";
            }
            else
            {
                return "Value" + m_iValue;
            }
        }
        
    }

    /// <summary>
    ///  开始玩音乐
    /// </summary>
    public bool Play()
    {
        // Any previous segment list is discarded, so each Play builds fresh random choices.
        m_arSegs.Clear();

        string strXML = string.Empty;

        try
        {
            // Any failure opening, reading or decrypting the file makes Play return false, with
            // the list still empty.
            FileStream fs = new FileStream(m_strFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buf = new byte[fs.Length];
            fs.Read(buf, 0, buf.Length);
            fs.Close();
            strXML = MusicBox.ConfSecret.Decrypt(buf);
        }
        catch
        {
            return false;
        }

        if (strXML.Length == 0)
		{
			return false;
		}
		
		XmlTextReader xmlInst = new XmlTextReader(new StringReader(strXML));
		// Clearing the resolver stops the reader from fetching external resources named in the
		// decrypted XML.
		xmlInst.XmlResolver = null;
		
		while( xmlInst.Read() )
        {
            if (xmlInst.NodeType == XmlNodeType.Element && xmlInst.Name.CompareTo("Seg") == 0)
            {
                MusicSeg seg = new MusicSeg();
                // The file gives start times in milliseconds; the segment stores seconds.
                seg.TimeStart = Parse.str2int(xmlInst.GetAttribute("Time")) / 1000.0f;
                seg.TimeSpan = Parse.str2int(xmlInst.GetAttribute("TimeSpan"));
                seg.Score = Parse.str2int(xmlInst.GetAttribute("Score"));
                seg.CritPer = Parse.str2int(xmlInst.GetAttribute("CritPer"));
                seg.CritScore = Parse.str2int(xmlInst.GetAttribute("CritScore"));
                seg.ButtonID = Parse.str2int(xmlInst.GetAttribute("ButtonID"));

                seg.Type = (BeatType)Parse.str2int(xmlInst.GetAttribute("Type"));
                // 有炸弹对象时候，这个存的是炸弹的出现比例
                seg.TypeValue = Parse.str2int(xmlInst.GetAttribute("BombPer"));
                m_arSegs.Add(seg);
            }
        }

        // Buttons already used nearby are held in these two arrays, and -1 marks an empty entry
        // that no random pick can match.
        int[] iIDWasteCan = new int[6];
        for (int j = 0; j < iIDWasteCan.Length; j++)
        {
            iIDWasteCan[j] = -1;
        }

        int[] iIDNext = new int[6];
        for (int j = 0; j < iIDNext.Length; j++)
        {
            iIDNext[j] = -1;
        }

        // Segments are handled in file order, so earlier segments already carry their final,
        // possibly randomized, ButtonID when later ones look back at them.
        for (int i = 0; i < m_arSegs.Count; i++)
        {
            MusicSeg seg = m_arSegs[i];
            seg.ID = i;

            for (int j = 0; j < iIDWasteCan.Length; j++)
            {
                iIDWasteCan[j] = -1;
            }
               
            // Collects the ButtonIDs of up to six previous segments, nearest first. For i = 2,
            // only entries 0 and 1 are filled.
            for (int j = i - 1; j >= Mathf.Max(0, i - 6); j--)
            {
                MusicSeg wasteSeg = m_arSegs[j];
                iIDWasteCan[i - 1 - j] = wasteSeg.ButtonID;
            }
                
            for (int j = 0; j < iIDNext.Length; j++)
            {
                iIDNext[j] = -1;
            }
               
            // The exclusive bound i + 6 collects at most five following segments, so the last
            // entry of iIDNext stays -1. These are still the ButtonIDs read from the file.
            for (int j = i + 1; j < Mathf.Min(m_arSegs.Count, i + 6); j++)
            {
                MusicSeg nextSeg = m_arSegs[j];
                iIDNext[j - (i + 1)] = nextSeg.ButtonID;
            }
                
            seg.Start();// 初始化一个方块类型

            // 根据数据来确定一个方块类型
            if (seg.Type == BeatType.Normal)
            {
                seg.ShowType = BeatType.Normal;
            }
            else if (seg.Type == BeatType.RandNormal)
            {
                while (true)
                {
                    // Picks a button from 0 to 17 and retries until it differs from every nearby
                    // button collected above.
                    int iRand = Random.Range(0, 18);

                    if (iRand != iIDWasteCan[0] && iRand != iIDWasteCan[1] && iRand != iIDWasteCan[2] && iRand != iIDWasteCan[3] && iRand != iIDWasteCan[4] && iRand != iIDWasteCan[5]
                        && iRand != iIDNext[0] && iRand != iIDNext[1] && iRand != iIDNext[2] && iRand != iIDNext[3] && iRand != iIDNext[4] && iRand != iIDNext[5])
                    {
                        seg.ButtonID = iRand;
                        break;
                    }
                }
                seg.ShowType = BeatType.Normal;
            }
            else if (seg.Type == BeatType.Bomb)
            {
                // With bombs turned off, a bomb segment is shown as normal and flagged NoGreate.
                if (false == m_bUseBomb)
                {
                    seg.ShowType = BeatType.Normal;
                    seg.NoGreate = true;
                }
                else
                {
                    seg.ShowType = BeatType.Bomb;
                }

            }
            else if (seg.Type == BeatType.RandBomb)
            {
                if (false == m_bUseBomb)
                {
                    seg.ShowType = BeatType.Normal;
                    seg.NoGreate = true;
                }
                else
                {
                    // Range(0, 100) gives 0 to 99, so BombPer is a percent chance. A value of 30
                    // makes a bomb about 30% of the time, 0 never does, and 100 or more always
                    // does.
                    int iRand = Random.Range(0, 100);
                    if (iRand < seg.TypeValue)
                    {
                        seg.ShowType = BeatType.Bomb;
                    }
                    else
                    {
                        seg.ShowType = BeatType.Normal;
                    }
                }
                
            }
            else if (seg.Type == BeatType.RandNormalBomb)
            {
                if (false == m_bUseBomb)
                {
                    seg.ShowType = BeatType.Normal;
                    seg.NoGreate = true;
                }
                else
                {
                    int iRand = Random.Range(0, 100);
                    if (iRand < seg.TypeValue)
                    {
                        seg.ShowType = BeatType.Bomb;
                    }
                    else
                    {
                        seg.ShowType = BeatType.Normal;
                    }
                }
                
                // This type also gets a random button using the same rule as RandNormal, whether
                // or not it became a bomb.
                while (true)
                {
                    int iRand = Random.Range(0, 18);

                    if (iRand != iIDWasteCan[0] && iRand != iIDWasteCan[1] && iRand != iIDWasteCan[2] && iRand != iIDWasteCan[3] && iRand != iIDWasteCan[4] && iRand != iIDWasteCan[5]
                        && iRand != iIDNext[0] && iRand != iIDNext[1] && iRand != iIDNext[2] && iRand != iIDNext[3] && iRand != iIDNext[4] && iRand != iIDNext[5])
                    {
                        seg.ButtonID = iRand;
                        break;
                    }
                }
            }
            else if (seg.Type == BeatType.Glide)
            {
                seg.ShowType = BeatType.Glide;
                seg.Param = 1; // 加快方块下降速度
            }
            else if (seg.Type == BeatType.Time)
            {
                seg.ShowType = BeatType.Time;
            }
            else if (seg.Type == BeatType.Fury)
            {
                seg.ShowType = BeatType.Fury;
            }
            else if (seg.Type == BeatType.Cut)
            {
                seg.ShowType = BeatType.Cut;
            } 
            else
            {
                seg.ShowType = BeatType.Normal;
            }
        }

        // Played is set only in memory here and is persisted by the next Save.
        m_bPlayed = true;
        m_iSegPos = 0;
        return true;
    }
    
    // 暂停玩
    public void Stop()
    {
    }

    // 退出玩音乐的主介面
    public void Exit()
    {
        m_arSegs.Clear();
    }

    // 重玩
    public void RePlay()
    {
        // Resets the existing segments without new random choices, so a replay keeps the same
        // buttons and bomb picks.
        for (int i = 0; i < m_arSegs.Count; i++)
        {
            MusicSeg seg = m_arSegs[i];
            seg.Restart();
        }
        m_iSegPos = 0;
    }

    /// <summary>
    /// Returns at most one segment per call: the first unshown one whose start time has been
    /// reached, which it marks as shown. The caller has to call again in the same frame to get
    /// further due segments. It returns null when none is due.
    /// </summary>
    public MusicSeg GetSeg(float fGameTime)
    {
        bool bFindOne = false;

        for (int i = m_iSegPos; i < m_arSegs.Count; i++)
        {
            MusicSeg seg = m_arSegs[i];

            // Approximately treats start times within float error of the game time as reached.
            if (seg.TimeStart < fGameTime || Mathf.Approximately(seg.TimeStart, fGameTime))
            {
                if (false == seg.Show)
                {
                    seg.Show = true;

                    if (false == bFindOne)
                    {
                        // When no earlier unshown segment was passed, the cursor moves past the
                        // one being returned.
                        m_iSegPos = i + 1;
                    }

                    return seg;
                }
            }

            // The first unshown segment that is not yet due becomes the new cursor. For example,
            // with starts at 1.0, 2.0 and 3.0 and a game time of 2.0, the first two calls return
            // the segments at 1.0 and 2.0. The third call returns null and leaves the cursor on
            // the segment at 3.0.
            if (false == seg.Show && false == bFindOne)
            {
                m_iSegPos = i;
                bFindOne = true;
            }
        }

        return null;
    }

    /// <summary>
    /// 获取音乐的统计数据
    /// </summary>
    public void Get(ref int iAllScore, ref int iAllSeg, 
        ref int iAllSegNormal, ref int iAllSegBomb, 
        ref int iAllSegGlide, ref int iAllSegTime,
        ref int iAllSegFury, ref int iAllSegCut)
    {
        // Counts the segments built by the last Play by their shown type. The result is all zeros
        // after Exit or before any Play.
        iAllScore = 0;
        iAllSeg = m_arSegs.Count;
        iAllSegNormal = 0;
        iAllSegBomb = 0;
        iAllSegGlide = 0;
        iAllSegTime = 0;
        iAllSegFury = 0;
        iAllSegCut = 0;

        foreach (MusicSeg seg in m_arSegs)
        {
            if (BeatType.Normal == seg.ShowType)
            {
                iAllSegNormal++;
            }
            else if (BeatType.Bomb == seg.ShowType)
            {
                iAllSegBomb++;
            }
            else if (BeatType.Glide == seg.ShowType)
            {
                iAllSegGlide++;
            }
            else if (BeatType.Time == seg.ShowType)
            {
                iAllSegTime++;
            }
            else if (BeatType.Fury == seg.ShowType)
            {
                iAllSegFury++;
            }
            else if (BeatType.Cut == seg.ShowType)
            {
                iAllSegCut++;
            }

            // Bomb segments are left out of the total score; every other shown type adds its
            // Score.
            if (BeatType.Bomb != seg.ShowType)
            {
                iAllScore += seg.Score;
            }
        }
    }
}
