/*
 * Keeps the running score XOR-masked in a SafeNumber and copies each change into the UILabel on
 * the same GameObject; StartGame marks the round as not uploaded, sets the rank and LePoint
 * results to -1 and zeroes the score.
 */
using UnityEngine;

// 游戏中的总分 (对象上有 UILabel), 以及排行上传的结果
public class Score : MonoBehaviour
{
    /// <summary>
    /// A range of 50 gives keys in [1, 500000).
    /// </summary>
    SafeNumber m_Score = new SafeNumber(50);

    public int MaxScore { get; set; }                                   // 回放时录像的分数

    public bool UpLoad { get; set; }                                    // 这局已上传排行
    public int UploadPos { get; set; }                                  // 上传得到的名次
    public int UploadLePoint { get; set; }                              // 上传得到的乐币

    public int CurrentScore
    {
        get { return m_Score.Get(); }
        set
        {
            m_Score.Set(value);
            Show();
        }
    }

    public void StartGame(GameType type)
    {
        UpLoad = false;
        UploadPos = -1;
        UploadLePoint = -1;
        CurrentScore = 0;
    }

    public void AddValue(int iValue)
    {
        m_Score.Add(iValue);
        Show();
    }

    void Show()
    {
        GetComponent<UILabel>().text = m_Score.Get().ToString();
    }
}
