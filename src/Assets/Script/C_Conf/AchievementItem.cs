/*
 * Holds one achievement's fixed data, together with its unlocked flag and unlock date. The flag
 * and date are read from and written back to Conf.Instance.m_cdAchievement under the keys
 * "A<ID>_Success" and "A<ID>_Time". Init must run before Win, because both methods build those
 * keys from m_iID. Win records the unlock, saves it, and pays the LePoint reward into the global
 * config.
 */
using UnityEngine;

/// <summary>
/// 成就池条目
/// </summary>
public class AchievementItem
{
    /// <summary>
    /// ID
    /// </summary>
    public int ID
    {
        get { return m_iID; }
    }
    /// <summary>
    /// 加分
    /// </summary>
    public int Score
    {
        get { return m_iScore; }
    }
    /// <summary>
    /// 加乐点
    /// </summary>
    public int LePoint
    {
        get { return m_iLePoint; }
    }
    /// <summary>
    /// 成就名称
    /// </summary>
    public string Name
    {
        get { return m_strName; }
    }
    /// <summary>
    /// 成就信息
    /// </summary>
    public string Info
    {
        get { return m_strInfo; }
    }
    /// <summary>
    /// 成就达成状态
    /// </summary>
    public bool Success
    {
        get { return m_bSuccess; }
    }
    /// <summary>
    /// 成就达成时间
    /// </summary>
    public string Time
    {
        get { return m_strTime; }
    }

    /// <summary>
    /// 初始化成就池条目
    /// </summary>
    public bool Init(int iID, string strName, string strInfo, int iScore, int iLePoint)
    {
        m_iID = iID;
        m_strName = strName;
        m_strInfo = strInfo;
        m_iScore = iScore;
        m_iLePoint = iLePoint;
        // The flag is stored as an int, and only the value 1 counts as achieved; a missing key
        // falls back to 0, which means not achieved.
        m_bSuccess = Conf.Instance.m_cdAchievement.GetInt("A" + m_iID + "_Success", 0) == 1 ? true : false;
        m_strTime = Conf.Instance.m_cdAchievement.GetString("A" + m_iID + "_Time", string.Empty);

        return true;
    }

    /// <summary>
    /// 达成成就
    /// </summary>
    public void Win()
    {
        m_bSuccess = true;
        // The "d" pattern is the short date of the current culture, so the stored text depends on
        // the device locale.
        m_strTime = System.DateTime.Now.ToString("d");

        Conf.Instance.m_cdAchievement.SetInt("A" + m_iID + "_Success", m_bSuccess ? 1 : 0);
        Conf.Instance.m_cdAchievement.SetString("A" + m_iID + "_Time", m_strTime);

        // Write runs after both keys are set, so the flag and the date are saved in one step.
        Conf.Instance.m_cdAchievement.Write();
        
        // Win itself does not test Success; the pool's Result only calls it on items whose Success
        // is false, so through that path the reward is paid once per item.
        Conf.Instance.m_cdGlobal.AddLePoint(m_iLePoint);
    }

    private int m_iID;          // 成就池条目ID
    private int m_iScore;       // 成就池条目分值
    private int m_iLePoint;     // 成就池条目乐点奖励
    private string m_strName;   // 成就池条目名称
    private string m_strInfo;   // 成就池条目信息
    private bool m_bSuccess;    // 成就池条目成功状态
    private string m_strTime;   // 成就池条目成功时间
}
