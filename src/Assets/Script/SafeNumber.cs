// 防内存修改的整数: 内存里只存 值 ^ 钥匙
// 构造参数 iRange 是钥匙的范围: 钥匙在 [1, iRange * 10000) 里随机取
public class SafeNumber
{
    static System.Random s_Random = new System.Random();

    int m_iKey;
    int m_iValue;

    public SafeNumber(int iRange)
    {
        lock (s_Random)
        {
            m_iKey = s_Random.Next(1, iRange * 10000);
        }
        m_iValue = m_iKey;  // 值为 0
    }

    public int Get()
    {
        return m_iValue ^ m_iKey;
    }

    public void Set(int iValue)
    {
        m_iValue = iValue ^ m_iKey;
    }

    public void Add(int iValue)
    {
        Set(Get() + iValue);
    }
}
