/*
 * Keeps one growable byte list and a read cursor that starts at 0; the Add calls append
 * little-endian values and never move the cursor, while each Read call advances it and SetPos
 * places it. AddUInt can also overwrite four bytes that already exist, so a length field can be
 * reserved first and filled in once the content has been appended. Reading past the end throws
 * from the list indexer.
 */
using System.Collections.Generic;
using System.Text;

// 排行协议的数据包: 小端; 包为 [uint32 总长][uint16 命令][内容]
// 字符串 = uint16 字节数 + UTF-8 字节
public class NetTag
{
    List<byte> m_Buf = new List<byte>();
    int m_iPos = 0;     // 读的位置

    // iPos = -1 追加, 否则写到字节偏移 iPos
    public void AddUInt(int iPos, uint iValue)
    {
        for (int i = 0; i < 4; i++)
        {
            byte b = (byte)(iValue >> (i * 8));
            if (iPos < 0)
                m_Buf.Add(b);
            else
                m_Buf[iPos + i] = b;
        }
    }

    public void AddUShort(ushort iValue)
    {
        m_Buf.Add((byte)iValue);
        m_Buf.Add((byte)(iValue >> 8));
    }

    public void AddByte(byte iValue)
    {
        m_Buf.Add(iValue);
    }

    public void AddString(string strValue)
    {
        byte[] buf = Encoding.UTF8.GetBytes(strValue);
        AddUShort((ushort)buf.Length);
        Add(buf, 0, buf.Length);
    }

    public void Add(byte[] buf, int iOffset, int iCount)
    {
        for (int i = 0; i < iCount; i++)
        {
            m_Buf.Add(buf[iOffset + i]);
        }
    }

    public int GetCount()
    {
        return m_Buf.Count;
    }

    public byte[] GetByte()
    {
        return m_Buf.ToArray();
    }

    public void SetPos(int iPos)
    {
        m_iPos = iPos;
    }

    public int GetPos()
    {
        return m_iPos;
    }

    public uint ReadUInt()
    {
        // Assembled low byte first: the bytes 01 02 00 00 read as 0x0201, which is 513.
        uint iValue = (uint)(m_Buf[m_iPos] | m_Buf[m_iPos + 1] << 8 | m_Buf[m_iPos + 2] << 16 | m_Buf[m_iPos + 3] << 24);
        m_iPos += 4;
        return iValue;
    }

    public byte ReadByte()
    {
        return m_Buf[m_iPos++];
    }

    public string ReadString()
    {
        int iLen = m_Buf[m_iPos] | m_Buf[m_iPos + 1] << 8;
        string strValue = Encoding.UTF8.GetString(m_Buf.GetRange(m_iPos + 2, iLen).ToArray());
        m_iPos += 2 + iLen;
        return strValue;
    }
}
