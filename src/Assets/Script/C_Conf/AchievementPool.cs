/*
 * Builds the achievement list from four parallel arrays, where an item's list index equals its ID
 * and its persisted key. Result checks the unlock rules in a fixed order and unlocks at most one
 * item per call, returning that item's index or -1. Achievement12 keeps a timer in m_fTime across
 * calls, and its answer is meant to be passed back into Result as bAchievement12. GetScore sums
 * the scores of achieved items into m_iScore, which the Score property returns.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// 成就池
/// </summary>
public class AchievementPool
{
    /// <summary>
    /// 成就池成就总分
    /// </summary>
    public int Score
    {
        get { return m_iScore; }
    }

    /// <summary>
    /// 初始化成就池
    /// </summary>
    public bool Init()
    {
        // The count comes from the names array, and the other three arrays are read with the same
        // i, so all four must stay the same length and in the same order. Moving an entry would
        // attach saved progress to a different achievement, because the saved keys use i.
        for (int i = 0, c = g_AchievementName.Length; i < c; ++i)
        {
            AchievementItem item = new AchievementItem();

            if (!item.Init(i, g_AchievementName[i], g_AchievementInfo[i], g_AchievementScore[i], g_AchievementLePoint[i]))
            {
                // The item Init shown always returns true; if it did fail, the list would be left
                // partly filled.
                return false;
            }

            m_ConfItems.Add(item);
        }

        // The return value is dropped; the call is here to fill m_iScore so that Score is valid
        // right after Init.
        GetScore();

        return true;
    }

    /// <summary>
    /// 得到成就池数量
    /// </summary>
    public int GetCount()
    {
        return m_ConfItems.Count;
    }

    /// <summary>
    /// 根据ID得到成就池条目
    /// </summary>
    public AchievementItem GetItem(int iID)
    {
        // The ID doubles as the list index because Init assigned ID = i. An ID outside 0 to 25
        // makes the ArrayList indexer throw.
        return m_ConfItems[iID] as AchievementItem;
    }

    /// <summary>
    /// 获得成就池分数
    /// </summary>
    public int GetScore()
    {
        // The reset keeps repeated calls from adding up. Win never updates m_iScore, so after an
        // unlock Score stays stale until GetScore runs again. For example, with only items 0 and 8
        // achieved, the total is 10 + 10 = 20.
        m_iScore = 0;

        for (int i = 0, c = m_ConfItems.Count; i < c; ++i)
        {
            AchievementItem item = m_ConfItems[i] as AchievementItem;

            if (item.Success)
            {
                m_iScore += item.Score;
            }
        }

        return m_iScore;
    }

    /// <summary>
    /// 获得专有的成就达成
    /// </summary>
    public bool Achievement12(bool bSuccess, int iHitCount)
    {
        AchievementItem get = m_ConfItems[12] as AchievementItem;
        // Once item 12 is unlocked, the timer is no longer updated and the method always returns
        // false.
        if (get.Success)
        {
            return false;
        }

        if (bSuccess)
        {
            // The first success of a streak stamps its start time; later successes leave that
            // stamp unchanged.
            if (m_fTime == 0.0f)
            {
                m_fTime = Time.time;
            }
        }
        else
        {
            // Any failure clears the streak, so the 60-second window restarts on the next success.
            m_fTime = 0.0f;
        }

        // For example, a streak starting at 30 s that reaches iHitCount 200 at 80 s gives 50 ≤ 60,
        // which returns true; reaching 200 only at 95 s gives 65 s, which returns false.
        if (iHitCount >= 200 && m_fTime != 0.0f && (Time.time - m_fTime) <= 60.0f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 成就判断
    /// </summary>
    public int Result(int iHard, int iValue, int iScore, int iHit, int iMaxHit, int iMis, int iHitBomb, int iHitGlide, int iHitTime, int iHitFury, int iHitCut,
                         int iAllScore, int iAllSeg, int iAllSegNormal, int iAllSegBomb, int iAllSegGlide, int iAllSegTime, int iAllSegFury, int iAllSegCut, bool bAchievement12)
    {
        //被动
        AchievementItem get = m_ConfItems[0] as AchievementItem;
        // Only the first rule that matches unlocks per call, so other rules that also qualify wait
        // for later calls. This is why the order of these blocks matters.
        if (!get.Success && iValue == 2)
        {
            get.Win();
            return 0;
        }

        get = m_ConfItems[1] as AchievementItem;
        if (!get.Success && iValue == 3)
        {
            get.Win();
            return 1;
        }

        get = m_ConfItems[2] as AchievementItem;
        if (!get.Success && iValue == 4)
        {
            get.Win();
            return 2;
        }

        get = m_ConfItems[3] as AchievementItem;
        if (!get.Success && iValue == 5)
        {
            get.Win();
            return 3;
        }

        get = m_ConfItems[4] as AchievementItem;
        // Items 4 and 5 need IsAllOpen plus GetMinValue, called with 4 and 5 respectively.
        if (!get.Success && Conf.Instance.m_MusicConfPool.IsAllOpen() && Conf.Instance.m_MusicConfPool.GetMinValue(4))
        {
            get.Win();
            return 4;
        }

        get = m_ConfItems[5] as AchievementItem;
        if (!get.Success && Conf.Instance.m_MusicConfPool.IsAllOpen() && Conf.Instance.m_MusicConfPool.GetMinValue(5))
        {
            get.Win();
            return 5;
        }

        get = m_ConfItems[6] as AchievementItem;
        // For example, iScore 900 out of iAllScore 10000 gives 0.09, which qualifies. When
        // iAllScore is 0, the float division gives Infinity or NaN, and both compare false.
        if (!get.Success && ((float)iScore / (float)iAllScore) <= 0.1f)
        {
            get.Win();
            return 6;
        }

        get = m_ConfItems[7] as AchievementItem;
        // Requires iValue 5 and iHard 2, with misses at least 30% of all segments; for example, 30
        // misses out of 100 segments qualifies.
        if (!get.Success && iValue == 5 && iHard == 2 && ((float)iMis / (float)iAllSeg) >= 0.3f)
        {
            get.Win();
            return 7;
        }

        //主动
        get = m_ConfItems[8] as AchievementItem;
        // The combo thresholds are checked in ascending order, so a single result with iMaxHit 400
        // unlocks item 8 first and items 9 to 11 on later calls.
        if (!get.Success && iMaxHit >= 100)
        {
            get.Win();
            return 8;
        }

        get = m_ConfItems[9] as AchievementItem;
        if (!get.Success && iMaxHit >= 200)
        {
            get.Win();
            return 9;
        }

        get = m_ConfItems[10] as AchievementItem;
        if (!get.Success && iMaxHit >= 300)
        {
            get.Win();
            return 10;
        }

        get = m_ConfItems[11] as AchievementItem;
        if (!get.Success && iMaxHit >= 400)
        {
            get.Win();
            return 11;
        }

        get = m_ConfItems[12] as AchievementItem;
        if (!get.Success && bAchievement12)
        {
            get.Win();
            return 12;
        }

        //炸弹
        get = m_ConfItems[13] as AchievementItem;
        // The iAllSegBomb check stops a song with no bombs from counting, since 0 == 0 would
        // otherwise match.
        if (!get.Success && (iHitBomb == iAllSegBomb) && iAllSegBomb != 0)
        {
            get.Win();
            return 13;
        }

        get = m_ConfItems[14] as AchievementItem;
        // The threshold is inclusive, so exactly 10 bombs hit is enough.
        if (!get.Success && iHitBomb >= 10)
        {
            get.Win();
            return 14;
        }

        get = m_ConfItems[15] as AchievementItem;
        // Requires difficulty 2 and at least one bomb in the song, so a bomb-free song does not
        // count as avoiding bombs.
        if (!get.Success && iHitBomb == 0 && iAllSegBomb > 0 && iHard==2)
        {
            get.Win();
            return 15;
        }

        //分型
        get = m_ConfItems[16] as AchievementItem;
        // As with bombs, each "all segments of a type" rule needs at least one segment of that
        // type.
        if (!get.Success && iHitCut == iAllSegCut && iAllSegCut > 0)
        {
            get.Win();
            return 16;
        }

        get = m_ConfItems[17] as AchievementItem;
        if (!get.Success && iHitFury == iAllSegFury && iAllSegFury > 0)
        {
            get.Win();
            return 17;
        }

        get = m_ConfItems[18] as AchievementItem;
        if (!get.Success && iHitTime == iAllSegTime && iAllSegTime>0)
        {
            get.Win();
            return 18;
        }

        get = m_ConfItems[19] as AchievementItem;
        // Items 19 and 20 differ only in iHard, 1 versus 2.
        if (!get.Success && iHard == 1 && iMis == 0)
        {
            get.Win();
            return 19;
        }

        get = m_ConfItems[20] as AchievementItem;
        if (!get.Success && iHard == 2 && iMis == 0)
        {
            get.Win();
            return 20;
        }

        //主动
        get = m_ConfItems[21] as AchievementItem;
        // The 500 to 900 combo items come after every other rule, so they unlock only once all
        // earlier rules are already achieved or fail to match.
        if (!get.Success && iMaxHit >= 500)
        {
            get.Win();
            return 21;
        }

        get = m_ConfItems[22] as AchievementItem;
        if (!get.Success && iMaxHit >= 600)
        {
            get.Win();
            return 22;
        }

        get = m_ConfItems[23] as AchievementItem;
        if (!get.Success && iMaxHit >= 700)
        {
            get.Win();
            return 23;
        }

        get = m_ConfItems[24] as AchievementItem;
        if (!get.Success && iMaxHit >= 800)
        {
            get.Win();
            return 24;
        }

        get = m_ConfItems[25] as AchievementItem;
        if (!get.Success && iMaxHit >= 900)
        {
            get.Win();
            return 25;
        }

        // -1 means nothing new was unlocked by this result.
        return -1;
    }

    // 设置成就池
    private string[] g_AchievementName = new string[]{
        "舞指文艺青年",
        "磨破手指皮",
        "金刚指",
        "钻石王老五",
        "神已无法阻止我",
        "大满贯",
        "我从来不看分数",
        "我是用脸来玩的",
        "心灵手巧",
        "得心应手",
        "妙指生花",
        "弹指如飞",
        "海上钢琴师",
        "我就是来踩炸弹的",
        "真弹疼啊",
        "弹定的人",
        "水果忍者",
        "太鼓达人",
        "一阳指",
        "无影手",
        "神之手",
        "纤纤玉指",
        "眼疾手快",
        "指尖达人",
        "指点江山",
        "舞指明星"};

    /// <summary>
    /// The descriptions are indexed in step with g_AchievementName.
    /// </summary>
    private string[] g_AchievementInfo = new string[]{
        "拿到第一个铜质徽章.",
        "拿到第一个银质徽章.",
        "拿到第一个金质徽章.",
        "拿到第一个钻石徽章.",
        "拿到至少5首歌曲的金质徽章.",
        "拿到至少5首歌曲的钻石徽章.",
        "得分小于一首歌曲总分的10%.",
        "达到钻石级别后在一首困难级别的歌中失误达到总节点数的30%.",
        "单次连击数达到100.",
        "单次连击数达到200.",
        "单次连击数达到300.",
        "单次连击数达到400.",
        "一分钟内连续正确点击200.",
        "在一首歌曲中击中全部的炸弹.",
        "在一首歌曲中击中的炸弹超过10个.",
        "在困难级别的歌曲中没有点中过炸弹.",
        "在一首歌中完成所有切割格子.",
        "在一首歌中完成所有狂击格子.",
        "在一首歌中完成所有长按格子.",
        "普通级别的歌曲中零失误全连击.",
        "困难级别的歌曲中零失误全连击.",
        "单次连击数达到500.",
        "单次连击数达到600.",
        "单次连击数达到700.",
        "单次连击数达到800.",
        "单次连击数达到900."};

    /// <summary>
    /// These points are summed by GetScore for each achieved item.
    /// </summary>
    private int[] g_AchievementScore = new int[]{
        10,
        15,
        20,
        25,
        30,
        40,
        10,
        10,
        10,
        15,
        20,
        25,
        30,
        15,
        10,
        20,
        15,
        15,
        15,
        25,
        30,
        25,
        25,
        35,
        30,
        30};

    /// <summary>
    /// Win adds an item's value here to the global LePoint total.
    /// </summary>
    private int[] g_AchievementLePoint = new int[]{
        100,
        150,
        200,
        250,
        300,
        400,
        100,
        100,
        100,
        150,
        200,
        250,
        300,
        150,
        100,
        200,
        150,
        150,
        150,
        250,
        300,
        250,
        250,
        350,
        300,
        300};

    private int m_iScore;  // 成就池成就总分
    /// <summary>
    /// 0.0f means no streak is running.
    /// </summary>
    private float m_fTime; // 时间

    /// <summary>
    /// The list is untyped, so every read casts its element to AchievementItem with as.
    /// </summary>
    private ArrayList m_ConfItems = new ArrayList();    // 成就池列表
}
