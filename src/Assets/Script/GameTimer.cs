// 按帧时间走的间隔计时器 (毫秒)
public class GameTimer
{
    bool m_bStart;
    int m_iInterval;    // 间隔 ms
    float m_fTime;      // 已走 ms

    public GameTimer(bool bStart, int iInterval)
    {
        m_bStart = bStart;
        m_iInterval = iInterval;
    }

    // fDeltaTime 秒; 走满一个间隔返回 true 并重新计
    public bool Update(float fDeltaTime)
    {
        if (!m_bStart)
            return false;

        // Converts seconds to milliseconds: with a 500 ms interval and 0.2 s frames the totals are
        // 200, 400 and 600, so the third call returns true.
        m_fTime += fDeltaTime * 1000;
        if (m_fTime < m_iInterval)
            return false;

        // Resets to zero, so the 100 ms overshoot in that example is dropped rather than carried
        // into the next interval.
        m_fTime = 0;
        return true;
    }

    public void Refresh(int iValue)
    {
        m_fTime = iValue;
    }

    public void Start()
    {
        m_bStart = true;
    }

    public void Stop()
    {
        m_bStart = false;
    }
}
