// Stand-in for Unity's engine (UnityEngine): application, player prefs, resources, textures, audio, camera,
// renderers, colliders and particles. What a person would see or hear is reported to the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Application reports Android as its platform and only records a level request for Host to
    /// load on its next step, while Resources reads files from a Resources folder beside the
    /// program.
    /// </summary>
    public sealed class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string loadedLevelName { get { return Host.s_strLevel; } }
        public static bool runInBackground { get; set; }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            Host.s_strPendingLevel = levelName;
            return new AsyncOperation();
        }

        public static void OpenURL(string url) { Host.Report("url", url); }

        public static void Quit()
        {
            Host.Report("quit", "Application.Quit");
            Host.QuitRequested = true;
        }
    }

    // 持久化在存储根目录下的 PlayerPrefs.txt: 每行 key \t value (值带类型前缀 i/f/s)
    public sealed class PlayerPrefs
    {
        static Dictionary<string, string> s_Prefs;

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (s_Prefs == null)
                {
                    s_Prefs = new Dictionary<string, string>();
                    if (File.Exists(FileName))
                        foreach (string strLine in File.ReadAllLines(FileName))
                        {
                            int i = strLine.IndexOf('\t');
                            if (i > 0) s_Prefs[strLine.Substring(0, i)] = strLine.Substring(i + 1);
                        }
                }
                return s_Prefs;
            }
        }

        static string FileName { get { return Host.StorageRoot + "PlayerPrefs.txt"; } }
        internal static void Reload() { s_Prefs = null; }

        static string Get(string key, char type)
        {
            string v;
            return Prefs.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
        }

        static void Set(string key, char type, string value)
        {
            // Each Set rewrites the whole file at once, and tabs and newlines in a value become
            // spaces; Unity keeps the value unchanged and writes on Save or on quit.
            Prefs[key] = type + value.Replace('\n', ' ').Replace('\t', ' ');
            Save();
        }

        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString()); }
        public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
        public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Prefs) lines.Add(kv.Key + "\t" + kv.Value);
            Directory.CreateDirectory(Host.StorageRoot);
            File.WriteAllLines(FileName, lines);
        }
    }

    public sealed class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only .png and .bytes files are found, so any other asset type gives null here,
            // unlike Unity.
            string strBase = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string strName = Path.GetFileName(path);
            if (File.Exists(strBase + ".png") && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
                return new Texture2D(File.ReadAllBytes(strBase + ".png"), strName);
            if (File.Exists(strBase + ".bytes") && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset ta = new TextAsset();
                ta.m_Bytes = File.ReadAllBytes(strBase + ".bytes");
                ta.name = strName;
                return ta;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes;
        public byte[] bytes { get { return m_Bytes; } }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        internal byte[] m_Bytes;

        // 从文件字节生成: PNG 的宽高取自 IHDR 头
        internal Texture2D(byte[] bytes, string strName)
        {
            m_Bytes = bytes;
            name = strName;
            // Size comes only from a PNG header; any other data leaves width and height at 0,
            // unlike Unity.
            if (bytes != null && bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            }
        }
    }

    public sealed class AudioClip : Object
    {
        internal byte[] m_Bytes;
        internal AudioClip(byte[] bytes, string strName) { m_Bytes = bytes; name = strName; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        string Describe { get { return (clip ? clip.name : "(no clip)") + " on " + gameObject.name; } }
        public void Play() { Host.Report("audio", "play " + Describe); }
        public void Pause() { Host.Report("audio", "pause " + Describe); }
        public void Stop() { Host.Report("audio", "stop " + Describe); }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { set { Host.Report("audio", "volume " + value); } }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 240;

        /// <summary>
        /// The first camera found counts here; Unity's main needs the MainCamera tag.
        /// </summary>
        public static Camera main { get { return Host.FindObjectOfType(typeof(Camera)) as Camera; } }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        [NonSerialized] Material m_Material;
        public Material material { get { return m_Material ?? (m_Material = new Material()); } }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; }
    }

    public sealed class Rigidbody : Component { }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Empty here; Unity's Stop halts emission.
        /// </summary>
        public void Stop() { }
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
    }
}
