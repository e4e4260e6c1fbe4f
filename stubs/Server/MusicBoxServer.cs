// Stands in for the MusicBox servers: the web service (8080, with its files), the config service (8082)
// and the game URL service (9000), answering plain HTTP GETs on 127.0.0.1 in the ASMX forms the game parses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class MusicBoxServer
{
    public const int WebPort = 8080;
    public const int ConfigPort = 8082;
    public const int GameUrlPort = 9000;
    public const int RankPort = 6100;

    // Data/server.txt, read on every request (tests may change it after Start)
    public static Dictionary<string, string> Settings = new Dictionary<string, string>();

    static string m_strData;
    static string m_strRun;
    static List<string[]> m_Store = new List<string[]>();   // first row: the column names
    static HashSet<string> m_AdClaims = new HashSet<string>();
    static List<TcpListener> m_Listeners = new List<TcpListener>();

    public static string DataDir
    {
        get { return m_strData; }
    }

    // Folder of the replays (seeded and uploaded), deleted by Stop
    public static string RunDir
    {
        get { return m_strRun; }
    }

    public static IDisposable Start(string strDataDir)
    {
        Stop();
        m_strData = Path.GetFullPath(strDataDir);
        m_strRun = Directory.CreateTempSubdirectory("musicbox-server-").FullName;
        Settings = new Dictionary<string, string>();
        foreach (string[] kv in ReadRows("server.txt", '='))
        {
            Settings[kv[0].Trim()] = kv.Length > 1 ? kv[1].Trim() : string.Empty;
        }
        m_Store = ReadRows("store.txt", '\t');
        m_AdClaims = new HashSet<string>();
        RankServer.Init(ReadRows("rank.txt", '\t'), File.ReadAllText(Path.Combine(m_strData, "replay.xml")));
        try
        {
            Listen(WebPort, delegate(TcpClient c) { ServeHttp(c, WebPort); });
            Listen(ConfigPort, delegate(TcpClient c) { ServeHttp(c, ConfigPort); });
            Listen(GameUrlPort, delegate(TcpClient c) { ServeHttp(c, GameUrlPort); });
            Listen(RankPort, RankServer.Serve);
        }
        catch
        {
            Stop();
            throw;
        }
        return new Stopper();
    }

    public static void Stop()
    {
        lock (m_Listeners)
        {
            foreach (TcpListener l in m_Listeners)
            {
                l.Stop();
            }
            m_Listeners.Clear();
        }
        if (m_strRun != null)
        {
            try
            {
                Directory.Delete(m_strRun, true);
            }
            catch
            {
            }
            m_strRun = null;
        }
    }

    class Stopper : IDisposable
    {
        public void Dispose()
        {
            Stop();
        }
    }

    public static void Log(string strText)
    {
        Console.WriteLine("[server] " + strText);
    }

    // rows of a data file, '#' lines and blank lines skipped
    static List<string[]> ReadRows(string strFile, char cSep)
    {
        List<string[]> rows = new List<string[]>();
        foreach (string strLine in File.ReadAllLines(Path.Combine(m_strData, strFile)))
        {
            if (strLine.Trim().Length == 0 || strLine.StartsWith("#"))
            {
                continue;
            }
            rows.Add(cSep == '=' ? strLine.Split(cSep, 2) : strLine.Split(cSep));
        }
        return rows;
    }

    static void Listen(int iPort, Action<TcpClient> handler)
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, iPort);
        l.Start();
        lock (m_Listeners)
        {
            m_Listeners.Add(l);
        }
        Thread t = new Thread(delegate()
        {
            try
            {
                while (true)
                {
                    TcpClient c = l.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate(object o)
                    {
                        try
                        {
                            handler(c);
                        }
                        catch (Exception e)
                        {
                            Log("port " + iPort + ": " + e.Message);
                        }
                        finally
                        {
                            c.Close();
                        }
                    });
                }
            }
            catch
            {
                // listener stopped
            }
        });
        t.IsBackground = true;
        t.Start();
    }

    public static string Setting(string strKey)
    {
        string strValue;
        if (Settings.TryGetValue(strKey, out strValue))
        {
            return strValue;
        }
        return string.Empty;
    }

    public static int Int(string strValue)
    {
        int iValue;
        return int.TryParse(strValue, out iValue) ? iValue : 0;
    }

    #region HTTP
    static void ServeHttp(TcpClient c, int iPort)
    {
        c.ReceiveTimeout = 10000;
        NetworkStream ns = c.GetStream();
        StreamReader sr = new StreamReader(ns, Encoding.UTF8);
        string[] req = (sr.ReadLine() ?? string.Empty).Split(' ');
        string strHost = "127.0.0.1";
        string strLine;
        while ((strLine = sr.ReadLine()) != null && strLine.Length > 0)
        {
            if (strLine.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
            {
                strHost = strLine.Substring(5).Trim().Split(':')[0];
            }
        }
        if (req.Length < 2)
        {
            return;
        }
        Log(iPort + " " + req[0] + " " + req[1]);
        string[] target = req[1].Split('?', 2);
        Dictionary<string, string> q = new Dictionary<string, string>();
        if (target.Length > 1)
        {
            foreach (string strPair in target[1].Split('&'))
            {
                string[] kv = strPair.Split('=', 2);
                if (kv[0].Length > 0)
                {
                    q[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
                }
            }
        }
        string strType = "text/xml; charset=utf-8";
        byte[] body = null;
        string strAnswer = Answer(iPort, target[0], q, strHost);
        if (strAnswer != null)
        {
            body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + Escape(strAnswer) + "</string>");
        }
        else if (iPort == WebPort)
        {
            body = ReadFile(target[0], ref strType);
        }
        string strStatus = "200 OK";
        if (body == null)
        {
            strStatus = "404 Not Found";
            strType = "text/plain";
            body = Encoding.UTF8.GetBytes("not found");
        }
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + strStatus + "\r\nContent-Type: " + strType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        ns.Write(head, 0, head.Length);
        ns.Write(body, 0, body.Length);
    }

    // /files/NAME from Data/files, /gpy/NAME from the replay folder
    static byte[] ReadFile(string strPath, ref string strType)
    {
        string[] parts = strPath.Split('/');
        if (parts.Length != 3 || parts[0].Length != 0 || parts[2].Length == 0 || parts[2].StartsWith("."))
        {
            return null;
        }
        string strFile = null;
        if (parts[1] == "files")
        {
            strFile = Path.Combine(m_strData, "files", parts[2]);
        }
        else if (parts[1] == "gpy")
        {
            strFile = Path.Combine(m_strRun, parts[2]);
        }
        if (strFile == null || !File.Exists(strFile))
        {
            return null;
        }
        string strExt = Path.GetExtension(strFile).ToLower();
        strType = strExt == ".png" ? "image/png" : strExt == ".mp3" ? "audio/mpeg" : strExt == ".html" ? "text/html; charset=utf-8" : "application/octet-stream";
        return File.ReadAllBytes(strFile);
    }

    public static string Escape(string strValue)
    {
        return strValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }

    public static void Element(StringBuilder sb, string strName, object value)
    {
        sb.Append('<').Append(strName).Append('>').Append(Escape(value.ToString())).Append("</").Append(strName).Append('>');
    }
    #endregion

    #region ASMX methods
    // the value of the answer's <string> element, or null (not a method: a file or 404)
    static string Answer(int iPort, string strPath, Dictionary<string, string> q, string strHost)
    {
        string strFiles = "http://" + strHost + ":" + WebPort + "/files/";
        if (iPort == GameUrlPort)
        {
            return strPath == "/GamesUrl.asmx/MusicBoxOL" ? strHost + ":" + ConfigPort : null;
        }
        if (iPort == ConfigPort)
        {
            return strPath == "/Config.asmx/AdsOpenSwitch" ? (Setting("AdsOpenSwitch").Length > 0 ? Setting("AdsOpenSwitch") : "NO") : null;
        }
        const string strAsmx = "/Admin/MusicBox.asmx/";
        if (!strPath.StartsWith(strAsmx))
        {
            return null;
        }
        string strKey;
        StringBuilder sb = new StringBuilder();
        switch (strPath.Substring(strAsmx.Length))
        {
            case "Ver3":
                {
                    int iVer = Int(Get(q, "iVer"));
                    if (iVer < Int(Setting("MinVer")))
                    {
                        Element(sb, "UpdateInfo", Setting("UpdateInfo"));
                    }
                    else if (iVer < Int(Setting("Ver")))
                    {
                        Element(sb, "VerInfo", Setting("VerInfo"));
                    }
                    if (Setting("OrthographicSize").Length > 0)
                    {
                        Element(sb, "OrthographicSize", Setting("OrthographicSize"));
                        Element(sb, "OrthographicX", Setting("OrthographicX"));
                        Element(sb, "OrthographicY", Setting("OrthographicY"));
                    }
                    Element(sb, "Ad", strFiles + "VerAd.png");
                    return sb.ToString();
                }
            case "Menu":
                Element(sb, "Ad", strFiles + "MenuAd.png");
                return sb.ToString();
            case "NoticeContentUrl":
                return strFiles + "notice.html," + strFiles + "baoad.html," + strFiles + "NoticeTitle.png," + strFiles + "NoticeLogo.png," + strFiles + "NoticeInfo.png";
            case "TitleAdsClick":
            case "UserExitGame":
            case "EarnLePoint":
            case "DownLoad":
            case "DownLoad2":
                return "SUCCESS";
            case "UserDownloadCustomAd":
                strKey = Get(q, "strUserUuid") + "/" + Get(q, "iAdID");
                lock (m_AdClaims)
                {
                    return m_AdClaims.Add(strKey) ? "SUCCESS" : "ERROR";
                }
            case "Store":
                {
                    string strType = Get(q, "iType");
                    string[] names = m_Store[0];
                    for (int i = 1; i < m_Store.Count; i++)
                    {
                        string[] row = m_Store[i];
                        if (Array.IndexOf(row[0].Split(','), strType) < 0)
                        {
                            continue;
                        }
                        sb.Append("<Table>");
                        for (int j = 1; j < names.Length && j < row.Length; j++)
                        {
                            Element(sb, names[j], row[j] == "-" ? string.Empty : row[j]);
                        }
                        Element(sb, "Url", strFiles);
                        sb.Append("</Table>");
                    }
                    return sb.ToString();
                }
            case "GetRank":
                return RankServer.GetRank(Int(Get(q, "iID")), Int(Get(q, "iHard")), Get(q, "strKey"), "http://" + strHost + ":" + WebPort + "/gpy/");
            case "RankUpLoad":
                {
                    RankRow row = new RankRow();
                    row.m_strUuid = Get(q, "strKey");
                    row.m_iScore = Int(Get(q, "iScore"));
                    row.m_iHit = Int(Get(q, "iHit"));
                    row.m_iMaxHit = Int(Get(q, "iMaxHit"));
                    row.m_iMis = Int(Get(q, "iMis"));
                    row.m_bBomb = Int(Get(q, "iBomb")) != 0;
                    return RankServer.UpLoad(Int(Get(q, "iID")), Int(Get(q, "iHard")), row, null, "http://" + strHost + ":" + WebPort + "/gpy/");
                }
        }
        return null;
    }

    static string Get(Dictionary<string, string> q, string strKey)
    {
        string strValue;
        return q.TryGetValue(strKey, out strValue) ? strValue : string.Empty;
    }
    #endregion
}
