/*
 * Holds one song's shared data and up to three difficulty entries, one per slot 0 to 2. Load
 * builds and stores the entry for one difficulty. Each successful Load also sets the name, sound
 * and logo asset names and the duration used by everything below. GetName and GetLogo are
 * coroutines that read ".mbx" files under the Android config path into a UI texture. StartMusic,
 * PlaySound, PauseSound and StopSound use the Android music calls on Android and a scene
 * AudioSource elsewhere.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using MusicBox;

/// <summary>
/// 音乐对象配置
/// </summary>
public class MusicConf
{
    private int m_iID = 0;
    private string m_strName;// MKG0087
    private string m_strSound;// MKG0087_Sound0
    private string m_strLogo;// MKG0087_Logo0
    private float m_fTime = 0f;
    private string m_strTimeFormat;
    /// <summary>
    /// One slot per difficulty; Load and Get reject any index outside 0 to 2.
    /// </summary>
    private MusicConfItem[] m_ConfItems = new MusicConfItem[3];

    // 构造函数
    public MusicConf(int iID)
    {
        m_iID = iID;
    }

    /// <summary>
    /// ID
    /// </summary>
    public int ID
    {
        get { return m_iID; }
        set { m_iID = value; }
    }

    public string Name
    {
        get { return m_strName; }
    }

    public string Sound
    {
        get { return m_strSound; }
    }

    public string Logo
    {
        get { return m_strLogo; }
    }

    public float Time
    {
        get { return m_fTime; }
    }

    public string TimeFormat
    {
        get { return m_strTimeFormat; }
    }

    /// <summary>
    /// Returns false for an out-of-range difficulty or when the item fails to load. If the slot is
    /// already filled it returns true without reloading, and the shared name, sound, logo and time
    /// are left as they were.
    /// </summary>
    public bool Load(Conf conf, string strFile, int iHard, string strName, string strSound, string strLogo, int iTime, int iAchievement, int iConfVer, int iStore, int iLevels0, int iLevels1, int iLevels2, int iLevels3, int iLevels4, int iSegCount)
    {
        if (iHard < 0 || iHard >= m_ConfItems.Length)
        {
            return false;
        }

        if (m_ConfItems[iHard] != null)
        {
            return true;
        }

        MusicConfItem item = new MusicConfItem();
        if (false == item.Load(conf, strFile, m_iID, iHard, iAchievement, iConfVer, iStore, iLevels0, iLevels1, iLevels2, iLevels3, iLevels4, iSegCount))
        {
            return false;
        }
        // Stored before the shared fields are set, so a failed item load leaves the previous
        // shared values in place.
        m_ConfItems[iHard] = item;

        m_strName = strName;
        m_strSound = strSound;
        m_strLogo = strLogo;
        // iTime is in milliseconds. For example, 125500 gives 125.5 seconds here.
        m_fTime = iTime / 1000.0f;

        // Whole seconds split into minutes and seconds: 125500 ms gives 125 s, which is 2 min 5 s,
        // so the text is "02:05". D2 only pads to two digits, so 100 minutes or more shows three
        // digits.
        int iTimePos = iTime / 1000;
        int iTimeMin = iTimePos / 60;
        int iTimeSecond = iTimePos % 60;
        m_strTimeFormat = iTimeMin.ToString("D2") + ":" + iTimeSecond.ToString("D2");
        return true;
    }

    public MusicConfItem Get(int iHard)
    {
        if (iHard < 0 || iHard >= m_ConfItems.Length)
        {
            return null;
        }

        return m_ConfItems[iHard];
    }

    /// <summary>
    /// 加载名字
    /// </summary>
    /// <param name="ut">UI贴图</param>
    public IEnumerator GetName(UITexture ut)
    {
        string strFile = "file://" + Conf.Instance.m_ConfAndroid.Path + m_strName + ".mbx";
        WWW www = NGUITools.OpenURL(strFile);

        // Yields once per frame until the request finishes, so this must run as a coroutine.
        while (!www.isDone)
        {
            yield return 0;
        }

        // On a load error the coroutine ends and the texture is left unchanged.
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }
        
        Unitil.ReTexturePer(ut, www.texture, new Color(1f, 1f, 1f), 1f, 1f);
    }

    public IEnumerator GetLogo(UITexture ut)
    {
        string strFile = "file://" + Conf.Instance.m_ConfAndroid.Path + m_strLogo + ".mbx";
        WWW www = NGUITools.OpenURL(strFile);

        while (!www.isDone)
        {
            yield return 0;
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }

        Unitil.ReTexturePer(ut, www.texture, new Color(1f, 1f, 1f), 1f, 1f);
    }

    /// <summary>
    /// 开始播放音乐
    /// </summary>
    public IEnumerator StartMusic()
    {
        // On Android the file path goes straight to the Android music calls with no URL prefix and
        // nothing is awaited, so the coroutine finishes in the same frame.
        if (Application.platform == RuntimePlatform.Android)
        {
            string strFile = Conf.Instance.m_ConfAndroid.Path + m_strSound + ".mp3";
            Conf.Instance.m_ConfAndroid.InitMusic(strFile);
            Conf.Instance.m_ConfAndroid.PlayMusic();
        }
        else
        {
            // On other platforms the mp3 is fetched as an AudioClip through WWW, and playback
            // starts only after the download succeeds.
            string strFile = "file://" + Conf.Instance.m_ConfAndroid.Path + m_strSound + ".mp3";
            WWW www = NGUITools.OpenURL(strFile);
            
            while (!www.isDone)
            {
                yield return 0;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                yield break;
            }

            Unitil.PlaySound(www.audioClip);
        }
    }

    public void PlaySound()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Conf.Instance.m_ConfAndroid.PlayMusic();
        }
        else
        {
            // The first AudioListener found in the scene is the anchor. Its child "BKSound" must
            // hold the AudioSource; if either is missing the call does nothing. PauseSound and
            // StopSound use the same lookup.
            AudioListener listener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

            if (listener)
            {
                AudioSource source = Unitil.FindChildTransformComponent<AudioSource>(listener.gameObject, "BKSound");

                if (source)
                {
                    source.Play();
                }
            }
        }
    }

    public void PauseSound()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Conf.Instance.m_ConfAndroid.PauseMusic();
        }
        else
        {
            AudioListener listener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

            if (listener)
            {
                AudioSource source = Unitil.FindChildTransformComponent<AudioSource>(listener.gameObject, "BKSound");

                if (source)
                {
                    source.Pause();
                }
            }
        }
    }

    public void StopSound()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Conf.Instance.m_ConfAndroid.StopMusic();
        }
        else
        {
            AudioListener listener = UnityEngine.Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

            if (listener)
            {
                AudioSource source = Unitil.FindChildTransformComponent<AudioSource>(listener.gameObject, "BKSound");

                if (source)
                {
                    source.Stop();
                }
            }
        }
    }
}
