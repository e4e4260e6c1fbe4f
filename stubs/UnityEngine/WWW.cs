// Stand-in for Unity's engine (UnityEngine): WWW. file:// completes at once, http:// in the background.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW
    {
        static HttpClient s_Client;
        string m_strUrl, m_strError;
        byte[] m_Bytes;
        volatile bool m_bDone;

        public WWW(string url)
        {
            m_strUrl = url;
            if (url.StartsWith("file://"))
            {
                string strFile = url.Substring(7);
                if (File.Exists(strFile)) m_Bytes = File.ReadAllBytes(strFile);
                else m_strError = "Couldn't open file " + strFile;
                m_bDone = true;
            }
            else
            {
                Task.Run(async () =>
                {
                    try
                    {
                        HttpResponseMessage res = await Client.GetAsync(url);
                        if (res.IsSuccessStatusCode) m_Bytes = await res.Content.ReadAsByteArrayAsync();
                        else m_strError = (int)res.StatusCode + " " + res.ReasonPhrase;
                    }
                    catch (Exception e)
                    {
                        m_strError = e.GetBaseException().Message;
                    }
                    m_bDone = true;
                });
            }
        }

        // 主机名先查 Host.Resolve (测试把服务器名指向本机), 否则走系统解析
        static HttpClient Client
        {
            get
            {
                if (s_Client != null) return s_Client;
                SocketsHttpHandler handler = new SocketsHttpHandler();
                handler.ConnectCallback = async (ctx, ct) =>
                {
                    string strHost;
                    if (!Host.Resolve.TryGetValue(ctx.DnsEndPoint.Host, out strHost)) strHost = ctx.DnsEndPoint.Host;
                    Socket s = new Socket(SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        await s.ConnectAsync(strHost, ctx.DnsEndPoint.Port, ct);
                        return new NetworkStream(s, true);
                    }
                    catch
                    {
                        s.Dispose();
                        throw;
                    }
                };
                return s_Client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
            }
        }

        public bool isDone { get { return m_bDone; } }
        public string error { get { return m_bDone ? m_strError : null; } }
        public byte[] bytes { get { return m_bDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Only 0 or 1 here, whereas Unity reports progress during a download.
        /// </summary>
        public float progress { get { return m_bDone ? 1f : 0f; } }
        string FileName { get { return Path.GetFileNameWithoutExtension(new Uri(m_strUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(m_strUrl).LocalPath : m_strUrl); } }
        public Texture2D texture { get { return new Texture2D(bytes, FileName); } }
        public AudioClip audioClip { get { return new AudioClip(bytes, FileName); } }
        /// <summary>
        /// Does nothing, whereas Unity's Dispose stops the download and frees its data.
        /// </summary>
        public void Dispose() { }
        /// <summary>
        /// The encoding argument is ignored, unlike Unity, which encodes with it.
        /// </summary>
        public static string EscapeURL(string s, System.Text.Encoding e) { return WebUtility.UrlEncode(s); }
    }
}
