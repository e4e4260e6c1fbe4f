// Stands in for the MusicBox rank server: the leaderboards of every song and difficulty (seeded from Data/rank.txt),
// uploads by the web service (RankUpLoad) or by TCP on 6100 (login 5, upload 16 + file chunks 18, NetTag's packets).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

public class RankRow
{
    public string m_strUuid = string.Empty;
    public int m_iScore;
    public int m_iHit;
    public int m_iMaxHit;
    public int m_iMis;
    public bool m_bBomb;
    public string m_strTime = string.Empty;
    public string m_strGPY = string.Empty;
}

public static class RankServer
{
    const int MaxRows = 50;

    static Dictionary<string, List<RankRow>> m_Tables = new Dictionary<string, List<RankRow>>();
    static List<string[]> m_Seeds;
    static string m_strReplay;
    static int m_iUpload;

    public static void Init(List<string[]> seeds, string strReplay)
    {
        lock (m_Tables)
        {
            m_Tables.Clear();
            m_Seeds = seeds;
            m_strReplay = strReplay;
        }
    }

    // the table of a song and difficulty, best first; made from the seed rows on first use (caller holds the lock)
    static List<RankRow> Table(int iID, int iHard)
    {
        List<RankRow> rows;
        if (m_Tables.TryGetValue(iID + "_" + iHard, out rows))
        {
            return rows;
        }
        rows = new List<RankRow>();
        for (int i = 1; i < m_Seeds.Count; i++)
        {
            string[] s = m_Seeds[i];
            RankRow r = new RankRow();
            r.m_strUuid = s[0];
            r.m_iScore = MusicBoxServer.Int(s[1]);
            r.m_iHit = MusicBoxServer.Int(s[2]);
            r.m_iMaxHit = MusicBoxServer.Int(s[3]);
            r.m_iMis = MusicBoxServer.Int(s[4]);
            r.m_bBomb = s[5] == "True";
            r.m_strTime = s[6];
            if (s[7] == "1")
            {
                r.m_strGPY = "Seed" + iID + "_" + iHard + "_" + i + ".gpy";
                string strXML = m_strReplay.Replace("{ID}", iID.ToString()).Replace("{HARD}", iHard.ToString()).Replace("{SCORE}", s[1])
                    .Replace("{HIT}", s[2]).Replace("{MAXHIT}", s[3]).Replace("{MIS}", s[4]).Replace("{BOMB}", r.m_bBomb ? "1" : "0");
                File.WriteAllBytes(Path.Combine(MusicBoxServer.RunDir, r.m_strGPY), EncryptReplay(strXML));
            }
            rows.Add(r);
        }
        rows.Sort(delegate(RankRow a, RankRow b) { return b.m_iScore.CompareTo(a.m_iScore); });
        m_Tables[iID + "_" + iHard] = rows;
        return rows;
    }

    // the game's replay encryption (RePlay.Encrypt)
#pragma warning disable SYSLIB0021
    static byte[] EncryptReplay(string strXML)
    {
        SymmetricAlgorithm sa = new RC2CryptoServiceProvider();
        ICryptoTransform ct = sa.CreateEncryptor(Encoding.ASCII.GetBytes("RC2_KEY_PLACEHLD"), Encoding.ASCII.GetBytes("RC2_IV_PLACEHOLD"));
        byte[] buf = Encoding.UTF8.GetBytes(strXML);
        return ct.TransformFinalBlock(buf, 0, buf.Length);
    }
#pragma warning restore SYSLIB0021

    // 1-based position of the uuid, -1 when absent
    static int PosOf(List<RankRow> rows, string strUuid)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i].m_strUuid == strUuid)
            {
                return i + 1;
            }
        }
        return -1;
    }

    // keeps the uuid's best score (with its replay); UploadPos is where this score ranks, LePoint rewards a new best by it
    static List<RankRow> Store(int iID, int iHard, RankRow row, byte[] gpy, out int iPos, out int iUploadPos, out int iLePoint)
    {
        lock (m_Tables)
        {
            List<RankRow> rows = Table(iID, iHard);
            int iOld = PosOf(rows, row.m_strUuid) - 1;
            iUploadPos = 1;
            foreach (RankRow r in rows)
            {
                if (r.m_strUuid != row.m_strUuid && r.m_iScore >= row.m_iScore)
                {
                    iUploadPos++;
                }
            }
            iLePoint = 0;
            if (iOld < 0 || rows[iOld].m_iScore < row.m_iScore)
            {
                if (iOld >= 0)
                {
                    rows.RemoveAt(iOld);
                }
                row.m_strTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                if (gpy != null && gpy.Length > 0)
                {
                    m_iUpload++;
                    row.m_strGPY = "G" + iID + "_" + iHard + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + m_iUpload + ".gpy";
                    File.WriteAllBytes(Path.Combine(MusicBoxServer.RunDir, row.m_strGPY), gpy);
                }
                rows.Insert(iUploadPos - 1, row);
                iLePoint = Math.Max(0, 11 - iUploadPos) * 5;
            }
            iPos = PosOf(rows, row.m_strUuid);
            MusicBoxServer.Log("rank upload " + row.m_strUuid + " song " + iID + " hard " + iHard + " score " + row.m_iScore
                + " replay " + (gpy == null ? 0 : gpy.Length) + " bytes: pos " + iPos + ", upload pos " + iUploadPos + ", LePoint " + iLePoint);
            return rows;
        }
    }

    #region web service (rows as <Table> elements)
    public static string GetRank(int iID, int iHard, string strUuid, string strGPYHttp)
    {
        lock (m_Tables)
        {
            List<RankRow> rows = Table(iID, iHard);
            return Xml(rows, PosOf(rows, strUuid), strGPYHttp, null);
        }
    }

    public static string UpLoad(int iID, int iHard, RankRow row, byte[] gpy, string strGPYHttp)
    {
        lock (m_Tables)
        {
            int iPos, iUploadPos, iLePoint;
            List<RankRow> rows = Store(iID, iHard, row, gpy, out iPos, out iUploadPos, out iLePoint);
            return Xml(rows, iPos, strGPYHttp, new int[] { iUploadPos, iLePoint });
        }
    }

    static string Xml(List<RankRow> rows, int iPos, string strGPYHttp, int[] upload)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < rows.Count && i < MaxRows; i++)
        {
            RankRow r = rows[i];
            sb.Append("<Table>");
            MusicBoxServer.Element(sb, "Score", r.m_iScore);
            MusicBoxServer.Element(sb, "Hit", r.m_iHit);
            MusicBoxServer.Element(sb, "MaxHit", r.m_iMaxHit);
            MusicBoxServer.Element(sb, "Mis", r.m_iMis);
            MusicBoxServer.Element(sb, "Bomb", r.m_bBomb);
            MusicBoxServer.Element(sb, "UserUuid", r.m_strUuid);
            MusicBoxServer.Element(sb, "UpdateTime", r.m_strTime);
            MusicBoxServer.Element(sb, "GPY", r.m_strGPY);
            sb.Append("</Table>");
        }
        MusicBoxServer.Element(sb, "Pos", iPos);
        if (upload != null)
        {
            MusicBoxServer.Element(sb, "UploadPos", upload[0]);
            MusicBoxServer.Element(sb, "LePoint", upload[1]);
        }
        MusicBoxServer.Element(sb, "GPYHttp", strGPYHttp);
        MusicBoxServer.Element(sb, "RankType", 1);
        return sb.ToString();
    }
    #endregion

    #region TCP: [uint32 length][uint16 command][payload], little-endian, strings as uint16 byte count + UTF-8
    public static void Serve(TcpClient c)
    {
        c.ReceiveTimeout = 60000;
        NetworkStream ns = c.GetStream();
        RankRow row = null;
        byte[] gpy = null;
        int iGot = 0;
        int iID = 0;
        int iHard = 0;
        try
        {
            while (true)
            {
                byte[] pk = ReadPacket(ns);
                if (pk == null)
                {
                    return;
                }
                int p = 6;
                int iCmd = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(pk, 4, 2));
                if (iCmd == 5)
                {
                    string strUuid = ReadString(pk, ref p);
                    ReadString(pk, ref p);
                    int iPlatform = pk[p++];
                    MusicBoxServer.Log("rank login " + strUuid + " platform " + iPlatform + " ver " + ReadUInt(pk, ref p));
                    BinaryWriter w = NewPacket(5);
                    w.Write((byte)1);
                    Send(ns, w);
                }
                else if (iCmd == 16)
                {
                    row = new RankRow();
                    row.m_strUuid = ReadString(pk, ref p);
                    ReadString(pk, ref p);
                    iID = (int)ReadUInt(pk, ref p);
                    iHard = (int)ReadUInt(pk, ref p);
                    row.m_iScore = (int)ReadUInt(pk, ref p);
                    row.m_iHit = (int)ReadUInt(pk, ref p);
                    row.m_iMaxHit = (int)ReadUInt(pk, ref p);
                    row.m_iMis = (int)ReadUInt(pk, ref p);
                    row.m_bBomb = pk[p++] != 0;
                    uint iLength = ReadUInt(pk, ref p);
                    gpy = iLength > 0 ? new byte[iLength] : null;
                    iGot = 0;
                }
                else if (iCmd == 18 && gpy != null)
                {
                    int iOffset = (int)ReadUInt(pk, ref p);
                    Array.Copy(pk, p, gpy, iOffset, pk.Length - p);
                    iGot += pk.Length - p;
                }
                if (row != null && (gpy == null || iGot >= gpy.Length))
                {
                    BinaryWriter w = NewPacket(16);
                    lock (m_Tables)
                    {
                        int iPos, iUploadPos, iLePoint;
                        List<RankRow> rows = Store(iID, iHard, row, gpy, out iPos, out iUploadPos, out iLePoint);
                        w.Write(iPos);
                        w.Write(iUploadPos);
                        w.Write(iLePoint);
                        for (int i = 0; i < rows.Count && i < MaxRows; i++)
                        {
                            RankRow r = rows[i];
                            w.Write(r.m_iScore);
                            w.Write(r.m_iHit);
                            w.Write(r.m_iMaxHit);
                            w.Write(r.m_iMis);
                            w.Write((byte)(r.m_bBomb ? 1 : 0));
                            WriteString(w, r.m_strUuid);
                            WriteString(w, r.m_strTime);
                            WriteString(w, r.m_strGPY);
                        }
                    }
                    Send(ns, w);
                    row = null;
                    gpy = null;
                }
            }
        }
        catch (IOException)
        {
            // closed or idle
        }
    }

    static byte[] ReadPacket(NetworkStream ns)
    {
        byte[] head = new byte[4];
        if (ns.ReadAtLeast(head, 4, false) < 4)
        {
            return null;
        }
        int iLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(head);
        if (iLength < 6)
        {
            return null;
        }
        byte[] pk = new byte[iLength];
        Array.Copy(head, pk, 4);
        return ns.ReadAtLeast(new Span<byte>(pk, 4, iLength - 4), iLength - 4, false) < iLength - 4 ? null : pk;
    }

    static uint ReadUInt(byte[] pk, ref int p)
    {
        uint iValue = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(pk, p, 4));
        p += 4;
        return iValue;
    }

    static string ReadString(byte[] pk, ref int p)
    {
        int iCount = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(pk, p, 2));
        string strValue = Encoding.UTF8.GetString(pk, p + 2, iCount);
        p += 2 + iCount;
        return strValue;
    }

    static BinaryWriter NewPacket(int iCmd)
    {
        BinaryWriter w = new BinaryWriter(new MemoryStream());
        w.Write(0u);
        w.Write((ushort)iCmd);
        return w;
    }

    static void WriteString(BinaryWriter w, string strValue)
    {
        byte[] buf = Encoding.UTF8.GetBytes(strValue);
        w.Write((ushort)buf.Length);
        w.Write(buf);
    }

    static void Send(NetworkStream ns, BinaryWriter w)
    {
        w.Flush();
        byte[] buf = ((MemoryStream)w.BaseStream).ToArray();
        BinaryPrimitives.WriteUInt32LittleEndian(buf, (uint)buf.Length);
        ns.Write(buf, 0, buf.Length);
    }
    #endregion
}
