/*
 * Drives one entry of a scrollable song list and, for the entry in the main slot, the shared song
 * detail panel. Set, Up and Down choose which pool index an entry shows, with -1 meaning the slot
 * that has no song config, and then start Init, which loads the entry's name texture, time and
 * stars. When the entry is the main one, SetMenuMain runs InitChoise, which fills the static
 * detail widgets, picks a difficulty, schedules SetHardMove and starts the song preview. The
 * detail widgets, the big logo and the small-logo texture cache are static, so every item writes
 * to the same panel and the same cache. Textures read from local files are destroyed when
 * replaced, unless a flag marks them as shared or loaded from Resources.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System.Collections;

public class MusicDraggableItem : MonoBehaviour
{
    /// <summary>
    /// Currently selected difficulty, 0 to 2, or -1 when the song has no difficulty entries. It is
    /// set by InitChoise and by the OnHard click handlers.
    /// </summary>
    private int m_iHard;
    private UILabel m_ulTime;
    private UITexture m_utName;
    /// <summary>
    /// Big logo on the detail panel. It is static and shared by all items, and Awake also uses its
    /// null state to tell whether the shared lookups have already run.
    /// </summary>
    private static UITexture m_utLogo;
    /// <summary>
    /// Per-item small logo, set through a public field rather than found in Awake.
    /// </summary>
    public UITexture m_utLogoSmall;
    private static UILabel m_ulChoiseTime;
    private static UILabel m_ulChoiseSeg;
    private static UILabel m_ulChoiseScore;
    private static UILabel m_ulChoiseHit;
    private static UILabel m_ulChoiseMaxHit;
    private static UILabel m_ulChoiseMis;
    private static UISlicedSprite m_usChoiseBomb;
    private static UISprite m_usChoiseBombForbit;
    private static UISlicedSprite m_usChoiseRank;
    private static GameObject m_goChoiseHard0;
    private static GameObject m_goChoiseHard1;
    private static GameObject m_goChoiseHard2;
    private static UISprite m_usChoiseValue0;
    private static UISprite m_usChoiseValue1;
    private static UISprite m_usChoiseValue2;
    private static UISprite m_usChoiseHard1OnOff;
    private static UISprite m_usChoiseHard2OnOff;
    private static UISprite m_usChoiseHard3OnOff;
    private static GameObject m_goStore;
    private static GameObject m_goReplay;
    private static GameObject m_goReplayWord;
    private static GameObject m_goBtnChoise;
    private static GameObject m_goChoiseBtnLig;
    private static TweenPosition m_tpChoiseBtnLig;
    private GameObject m_goStar;
    private static TweenPosition m_tp1 = null;
    private static TweenPosition m_tp2 = null;
    private static TweenPosition m_tp3 = null;

    private static Color m_ColorSong = new Color(1, 1, 1, 1);
    private static Color m_ColorDefault = new Color(1, 1, 1, 1);

    public static bool m_isPress = false;

    /// <summary>
    /// Cache of small-logo textures indexed by pool index. It is static, so every item shares it,
    /// and it starts with one empty slot.
    /// </summary>
    static Texture2D[] m_txLogoSmallSave = new Texture2D[1];

    private int m_iStarValue;

    /// <summary>
    /// Pool index this item shows. -1 is the entry without a song config, and the Up/Down cycle
    /// includes it.
    /// </summary>
    private int m_iIndex = -1;
    public int Index
    {
        get
        {
            return m_iIndex;
        }
    }

    public int Hard
    {
        get
        {
            return m_iHard;
        }
    }


    /// <summary>
    /// Tracks whether m_utName's current texture came from Resources or from downimg. When it is
    /// true, Init leaves that texture alone instead of destroying it.
    /// </summary>
    private bool m_bLastNameResources = true;

    /// <summary>
    /// Star sprites 1 to 5, filled by SetStar in order.
    /// </summary>
    private UISprite[] m_usStars = new UISprite[5];

    /// <summary>
    /// Scene objects are looked up by absolute hierarchy path, so all these paths must exist when
    /// the first item wakes. The static block runs only once, on the first instance; later
    /// instances reuse the stored references.
    /// </summary>
    void Awake()
    {
        m_ulTime = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Time");
        m_utName = Unitil.FindChildTransformComponent<UITexture>(gameObject, "Name");
        if (m_utLogo == null)
        {
            m_utLogo = Unitil.FindComponent<UITexture>("/UI Root (3D)/PanelSong/PanelLogo/Logo");
            m_ulChoiseTime = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/Time");
            m_ulChoiseSeg = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/Seg");
            m_ulChoiseScore = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/Score");
            m_ulChoiseHit = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/Hit");
            m_ulChoiseMaxHit = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/MaxHit");
            m_ulChoiseMis = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelSong/PanelCount/Mis");
            m_usChoiseBomb = Unitil.FindComponent<UISlicedSprite>("/UI Root (3D)/PanelSong/Bomb/Background");
            m_usChoiseBombForbit = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Bomb/Sprite (Forbit)");
            m_usChoiseRank = Unitil.FindComponent<UISlicedSprite>("/UI Root (3D)/PanelSong/Rank/Background");
            m_goChoiseHard0 = GameObject.Find("/UI Root (3D)/PanelSong/Hard0");
            m_goChoiseHard1 = GameObject.Find("/UI Root (3D)/PanelSong/Hard1");
            m_goChoiseHard2 = GameObject.Find("/UI Root (3D)/PanelSong/Hard2");
            m_usChoiseValue0 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard0/Value");
            m_usChoiseValue1 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard1/Value");
            m_usChoiseValue2 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard2/Value");
            m_usChoiseHard1OnOff = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard0/Sprite (BtnOn)");
            m_usChoiseHard2OnOff = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard1/Sprite (BtnOn)");
            m_usChoiseHard3OnOff = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelSong/Hard2/Sprite (BtnOn)");
            m_goStore = GameObject.Find("/UI Root (3D)/PanelSong/Store");
            m_goReplay = GameObject.Find("/UI Root (3D)/PanelSong/Replay");
            m_goReplayWord = GameObject.Find("/UI Root (3D)/PanelSong/Replay/ReplayWord");
            m_goBtnChoise = GameObject.Find("/UI Root (3D)/PanelStart/BtnChoise");
            m_goChoiseBtnLig = GameObject.Find("/UI Root (3D)/PanelChoise/SlicedSprite (ChoiseBtnLig)");
            // m_goChoiseBtnLig must exist here, or this GetComponent call throws before any later
            // lookup runs.
            m_tpChoiseBtnLig = m_goChoiseBtnLig.GetComponent<TweenPosition>();
        }

        m_usStars[0] = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (StarNor)1");
        m_usStars[1] = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (StarNor)2");
        m_usStars[2] = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (StarNor)3");
        m_usStars[3] = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (StarNor)4");
        m_usStars[4] = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (StarNor)5");

        // Unitil.FindChildTransform is dereferenced directly, so a missing "Stars" child throws in
        // Awake.
        m_goStar = Unitil.FindChildTransform(gameObject, "Stars").gameObject;
        // The small logo starts with no texture until SetLogoSmall supplies one.
        Unitil.ReTexturePer(m_utLogoSmall, null, m_ColorDefault, 0.5f, 0.5f);
    }

    /// <summary>
    /// Lights the first StarNum stars and dims the rest. For example, 3 gives indices 0 to 2
    /// "StarActive" and 3 to 4 "StarNor". Zero or less lights none, and 5 or more lights all.
    /// </summary>
    private void SetStar(int StarNum)
    {
        for (int i = 0; i < 5; i++)
        {
            if (i <= (StarNum - 1))
            {
                m_usStars[i].spriteName = "StarActive";
            }
            else
            {
                m_usStars[i].spriteName = "StarNor";
            }
        }
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetHardState(bool State)
    {
        m_goChoiseHard0.SetActiveRecursively(State);
        m_goChoiseHard1.SetActiveRecursively(State);
        m_goChoiseHard2.SetActiveRecursively(State);
    }

    public void SetStartBtnState(bool State)
    {
        m_goBtnChoise.SetActiveRecursively(State);
        m_goChoiseBtnLig.SetActiveRecursively(State);
        // The highlight tween is reset whenever the button's visibility changes, so it restarts
        // from its initial state.
        m_tpChoiseBtnLig.Reset();
    }

    public void SetStarsState(bool State)
    {
        m_goStar.SetActiveRecursively(State);
    }

    /// <summary>
    /// The index is stored even when the child lookups failed. In that case nothing is loaded, and
    /// Init is never started.
    /// </summary>
    public void Set(int iIndex, bool bMain)
    {
        m_iIndex = iIndex;
        if (m_ulTime == null || m_utName == null)
        {
            return;
        }

        StartCoroutine(Init(m_iIndex, bMain));
    }

    /// <summary>
    /// Moves to the next index with wrap-around. With a pool count of 3, Up(2) gives 3, which is
    /// not below the count, so it becomes -1. Up(-1) then gives 0.
    /// </summary>
    public void Up(int iIndex)
    {
        m_iIndex = iIndex + 1;
        if (m_iIndex >= Conf.Instance.m_MusicConfPool.GetCount())
        {
            m_iIndex = -1;
        }
        StartCoroutine(Init(m_iIndex, false));
    }

    /// <summary>
    /// Moves to the previous index with wrap-around through -1. With a count of 3, Down(0) gives -1
    /// and is kept. Down(-1) gives -2, which is below -1, so it becomes 2.
    /// </summary>
    public void Down(int iIndex)
    {
        m_iIndex = iIndex - 1;
        if (m_iIndex < -1)
        {
            m_iIndex = Conf.Instance.m_MusicConfPool.GetCount() - 1;
        }
        StartCoroutine(Init(m_iIndex, false));
    }

    /// <summary>
    /// Coroutine that refreshes this entry. Name and time stay hidden until loading finishes, so an
    /// old texture never shows under new text. If the name file fails to load, it stops early: the
    /// name stays hidden, and the menu layout and small logo are not updated.
    /// </summary>
    public IEnumerator Init(int iIndex, bool bMain)
    {
        m_utName.enabled = false;
        m_ulTime.enabled = false;
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(iIndex);
        if (conf == null)
        {
            m_ulTime.text = string.Empty;
            // Only a texture that came from a song file is destroyed. Textures from Resources or
            // from downimg carry the true flag and are left alone.
            if (!m_bLastNameResources && m_utName.material.mainTexture)
            {
                Destroy(m_utName.material.mainTexture);
            }
            // When a title URL is configured, the title image comes from the temp folder through
            // downimg. Otherwise the "Wait" resource is used.
            if (Conf.Instance.TitleURL != string.Empty && Conf.Instance.TitleURL != null)
            {
                StartCoroutine(downimg(m_utName, Conf.Instance.TitleName, 0f, 0f));
            }
            else
            {
                Unitil.ReTexturePer(m_utName, (Texture2D)Resources.Load("Wait"), m_ColorDefault, 0, 0);
            }
            m_bLastNameResources = true;
            SetStar(0);
        }
        else
        {
            m_ulTime.text = conf.TimeFormat;

            // Star count comes from which harder difficulties exist: entry 2 adds 3 and entry 1
            // adds 2, then the sum is clamped to 1 to 5. For example, both present gives 5, only
            // entry 2 gives 3, and neither gives 0, which is raised to 1.
            int iStar = 0;
            if (conf.Get(2) != null) iStar += 3;
            if (conf.Get(1) != null) iStar += 2;
            iStar = Mathf.Clamp(iStar, 1, 5);
            SetStar(iStar);

            // The song name image is read as a texture from "<Path><Name>.mbx" through a file URL.
            // The coroutine polls once per frame until the request finishes.
            WWW wwwName = NGUITools.OpenURL("file://" + Conf.Instance.m_ConfAndroid.Path + conf.Name + ".mbx");
            while (!wwwName.isDone)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(wwwName.error))
            {
                yield break;
            }

            // The previous name texture is destroyed only after the new one loaded successfully. A
            // failed load therefore leaves the old texture in place.
            if (!m_bLastNameResources && m_utName.material.mainTexture)
            {
                Destroy(m_utName.material.mainTexture);
            }
            Unitil.ReTexturePer(m_utName, wwwName.texture, m_ColorSong, 0.7f, 0.7f);

            // The name texture is now owned by this item, so the next Init may destroy it.
            m_bLastNameResources = false;
        }
        if (bMain)
        {
            SetMenuMain();
        }
        else
        {
            SetMenu();
        }
        m_utName.enabled = true;
        SetLogoSmall(iIndex);
    }

    /// <summary>
    /// Loads an image named name from the temp folder into utTip. A missing file or a read error
    /// ends the coroutine silently and leaves the existing texture. w and h are passed through to
    /// Unitil.ReTexturePer.
    /// </summary>
    public IEnumerator downimg(UITexture utTip, string name, float w, float h)
    {
        string strLocalFile = Conf.Instance.m_ConfAndroid.TempPath + name;
        if (!System.IO.File.Exists(strLocalFile))
        {
            yield break;
        }

        WWW www = NGUITools.OpenURL("file://" + strLocalFile);
        while (!www.isDone)
        {
            yield return 0;
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }

        Unitil.ReTexturePer(utTip, www.texture, m_ColorDefault, w, h);

        // After retexturing, the big logo gets a fixed local scale of 319.5 by 214.
        if (utTip == m_utLogo)
        {
            m_utLogo.transform.localScale = new Vector3(319.5f, 214, 1);
        }
    }

    /// <summary>
    /// 刷新小LOGO
    /// </summary>
    public void SetLogoSmall(int iIndex)
    {
        // For the -1 entry, the small logo stays hidden unless a title URL is configured. In that
        // case the logo image is read from the temp folder at 1.4.
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(iIndex);
        if (conf == null)
        {
            m_utLogoSmall.enabled = false;

            if (Conf.Instance.TitleURL != string.Empty && Conf.Instance.TitleURL != null)
            {
                m_utLogoSmall.enabled = true;
                StartCoroutine(downimg(m_utLogoSmall, Conf.Instance.LogoName, 1.4f, 1.4f));
            }
            return;
        }

        m_utLogoSmall.enabled = true;

        // The shared cache grows to iIndex + 2 slots when it is too short, and every old entry is
        // dropped in the process. For example, with a length of 1, index 3 needs 5 slots, so a new
        // array of 5 empty slots replaces it and all logos load again.
        if (m_txLogoSmallSave.Length < iIndex + 2)
        {
            for (int i = 0; i < m_txLogoSmallSave.Length; i++)
            {
                m_txLogoSmallSave[i] = null;
            }

            m_txLogoSmallSave = new Texture2D[iIndex + 2];
        }

        // A cached texture is reused without touching the disk. Otherwise UpdateLogoSmall loads
        // the logo and fills this slot.
        if (m_txLogoSmallSave[iIndex] == null)
        {
            StartCoroutine(UpdateLogoSmall(conf, iIndex));
        }
        else
        {
            Unitil.ReTexturePer(m_utLogoSmall, m_txLogoSmallSave[iIndex], m_ColorDefault, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Sets the big logo for a song. InitChoise starts it only when conf is not null; a null conf
    /// would throw here. mp.m_bLastResource records whether the big logo's current texture may be
    /// destroyed.
    /// </summary>
    public IEnumerator SetLogo(int iIndex, MusicDraggablePanel mp)
    {
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(iIndex);

        bool bIsLogoSave = false;
        if (m_txLogoSmallSave.Length >= iIndex + 2)
        {
            if (m_txLogoSmallSave[iIndex] != null)
            {
                bIsLogoSave = true;
            }
        }

        // The cached small-logo texture is reused at full size. Because the cache still holds it,
        // the flag is set true so a later replacement will not destroy it.
        if (bIsLogoSave)
        {
            Unitil.ReTexturePer(m_utLogo, m_txLogoSmallSave[iIndex], m_ColorDefault, 1, 1);
            mp.m_bLastResource = true;
        }
        else
        {
            WWW wwwLogo = NGUITools.OpenURL("file://" + Conf.Instance.m_ConfAndroid.Path + conf.Logo + ".mbx");
            while (!wwwLogo.isDone)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(wwwLogo.error))
            {
                yield break;
            }

            // A texture this method loaded earlier (flag false) is destroyed before the new one is
            // applied. A cached or Resources texture is left intact.
            if (!mp.m_bLastResource && m_utLogo.material.mainTexture)
            {
                Destroy(m_utLogo.material.mainTexture);
            }
            Unitil.ReTexturePer(m_utLogo, wwwLogo.texture, m_ColorDefault, 1f, 1f);

            mp.m_bLastResource = false;
        }
    }

    /// <summary>
    /// Loads a song's logo file into the small logo and stores the texture in the shared cache at
    /// iIndex. On error nothing is cached, so the next SetLogoSmall call tries again.
    /// </summary>
    public IEnumerator UpdateLogoSmall(MusicConf conf, int iIndex)
    {
        m_utLogoSmall.enabled = true;
        WWW wwwLogo = NGUITools.OpenURL("file://" + Conf.Instance.m_ConfAndroid.Path + conf.Logo + ".mbx");
        while (!wwwLogo.isDone)
        {
            yield return 0;
        }
        if (!string.IsNullOrEmpty(wwwLogo.error))
        {
            yield break;
        }

        Texture2D txLogo = wwwLogo.texture;
        Unitil.ReTexturePer(m_utLogoSmall, txLogo, m_ColorDefault, 0.5f, 0.5f);

        // If SetLogoSmall grew the cache while this coroutine was loading, the write goes into the
        // newer, larger array.
        m_txLogoSmallSave[iIndex] = txLogo;
        yield break;
    }

    /// <summary>
    /// Rebuilds the shared detail panel for the song at iIndex. It stops the current preview,
    /// cancels a pending SetHardMove and hides every detail widget before branching. The -1 entry
    /// gets a title logo and the store button. A song gets a difficulty, stats, a logo, and replay
    /// buttons if a replay file exists. The song's preview sound starts at the end.
    /// </summary>
    public IEnumerator InitChoise(int iIndex)
    {
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(iIndex);

        // The enclosing MusicDraggablePanel holds the shared state used below: m_bLastResource,
        // m_iLastMusicID, m_bInit, and the music playback calls.
        MusicDraggablePanel mp = NGUITools.FindInParents<MusicDraggablePanel>(gameObject);

        // The ID stays -1 for the entry without a song, so moving from it to any song counts as a
        // song change.
        int iLastMusicID = -1;
        if (conf != null)
        {
            iLastMusicID = conf.ID;
        }

        mp.StopMuisc();

        // Cancelled so an earlier scheduled move cannot reposition buttons for a song that is no
        // longer shown.
        CancelInvoke("SetHardMove");

        m_utLogo.enabled = false;
        m_ulChoiseTime.enabled = false;
        m_ulChoiseSeg.enabled = false;
        m_ulChoiseScore.enabled = false;
        m_ulChoiseHit.enabled = false;
        m_ulChoiseMaxHit.enabled = false;
        m_ulChoiseMis.enabled = false;
        m_usChoiseBomb.enabled = false;
        m_usChoiseBombForbit.enabled = false;
        m_usChoiseRank.enabled = false;
        m_goChoiseHard0.SetActiveRecursively(false);
        m_goChoiseHard1.SetActiveRecursively(false);
        m_goChoiseHard2.SetActiveRecursively(false);
        m_usChoiseValue0.gameObject.SetActiveRecursively(false);
        m_usChoiseValue1.gameObject.SetActiveRecursively(false);
        m_usChoiseValue2.gameObject.SetActiveRecursively(false);
        m_goStore.SetActiveRecursively(false);
        m_goReplay.SetActiveRecursively(false);
        m_goReplayWord.SetActiveRecursively(false);

        if (conf == null)
        {
            // The previous big logo is destroyed only if SetLogo loaded it from a file. The
            // Resources or temp-folder logo set next is marked as not to be destroyed.
            if (!mp.m_bLastResource && m_utLogo.material.mainTexture)
            {
                Destroy(m_utLogo.material.mainTexture);
            }
            if (Conf.Instance.TitleURL != string.Empty && Conf.Instance.TitleURL != null)
            {
                StartCoroutine(downimg(m_utLogo, Conf.Instance.InfoeName, 0.76f, 1));
            }
            else
            {
                Unitil.ReTexturePer(m_utLogo, (Texture2D)Resources.Load("Logo"), m_ColorDefault, 0.76f, 1);
            }
            SetStartBtnState(false);
            mp.m_bLastResource = true;
            mp.m_iLastMusicID = iLastMusicID;
            m_utLogo.enabled = true;
            m_goStore.SetActiveRecursively(true);
        }
        else
        {
            // Entries are checked from hardest to easiest, and each one found overwrites iHard.
            // The default is therefore the lowest existing difficulty. For example, entries 1 and
            // 2 only give 1, and none gives -1.
            int iHard = -1;
            MusicConfItem itemC = conf.Get(2);
            if (itemC != null)
            {
                iHard = 2;
            }
            MusicConfItem itemB = conf.Get(1);
            if (itemB != null)
            {
                iHard = 1;
            }
            MusicConfItem itemA = conf.Get(0);
            if (itemA != null)
            {
                iHard = 0;
            }
            // On the panel's first setup only, the stored difficulty replaces the default when
            // this song's ID matches the pool's stored ID. The flag is cleared either way, so this
            // applies once.
            if (mp.m_bInit)
            {
                mp.m_bInit = false;
                if (conf.ID == Conf.Instance.m_MusicConfPool.ID)
                {
                    iHard = Conf.Instance.m_MusicConfPool.Hard;
                }
            }
            m_iHard = iHard;

            // With no usable entry, for example iHard -1, the coroutine ends here. The widgets
            // stay hidden, music stays stopped, and m_iLastMusicID is not updated.
            MusicConfItem item = conf.Get(m_iHard);
            if (item == null)
            {
                yield break;
            }

            // The big logo reloads only when the song ID changed, so re-selecting the same song
            // keeps its logo.
            if (mp.m_iLastMusicID != iLastMusicID)
            {
                StartCoroutine(SetLogo(iIndex, mp));
            }
            mp.m_iLastMusicID = iLastMusicID;

            // Waits one frame before filling and showing the stats.
            yield return 0;

            m_ulChoiseTime.text = conf.TimeFormat;
            m_ulChoiseSeg.text = item.SegCount.ToString();
            m_ulChoiseScore.text = item.Score.ToString();
            m_ulChoiseHit.text = item.Hit.ToString();
            m_ulChoiseMaxHit.text = item.MaxHit.ToString();
            m_ulChoiseMis.text = item.Mis.ToString();

            m_utLogo.enabled = true;
            m_utLogoSmall.enabled = true;
            m_ulChoiseTime.enabled = true;
            m_ulChoiseSeg.enabled = true;
            m_ulChoiseScore.enabled = true;
            m_ulChoiseHit.enabled = true;
            m_ulChoiseMaxHit.enabled = true;
            m_ulChoiseMis.enabled = true;
            m_usChoiseBomb.enabled = true;
            m_usChoiseRank.enabled = true;
            // The "forbidden" marker is visible exactly when bombs are off for this difficulty.
            m_usChoiseBombForbit.enabled = !item.UseBomb;

            // Each existing difficulty button is placed at x 800 and activated. Its value sprite
            // shows unless that sprite name is "Value0". SetHardMove later brings the button to
            // its final position.
            if (itemA != null)
            {
                string sItemValue = itemA.GetValue();
                m_usChoiseValue0.spriteName = sItemValue;
                m_usChoiseValue0.MakePixelPerfectPer(0.5f, 0.5f);
                Unitil.SetX(m_goChoiseHard0, 800);
                m_goChoiseHard0.SetActiveRecursively(true);
                if (sItemValue != "Value0")
                {
                    m_usChoiseValue0.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_usChoiseValue0.gameObject.SetActiveRecursively(false);
                }
            }
            if (itemB != null)
            {
                string sItemValue = itemB.GetValue();
                m_usChoiseValue1.spriteName = sItemValue;
                m_usChoiseValue1.MakePixelPerfectPer(0.5f, 0.5f);
                Unitil.SetX(m_goChoiseHard1, 800);
                m_goChoiseHard1.SetActiveRecursively(true);
                if (sItemValue != "Value0")
                {
                    m_usChoiseValue1.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_usChoiseValue1.gameObject.SetActiveRecursively(false);
                }
            }
            if (itemC != null)
            {
                string sItemValue = itemC.GetValue();
                m_usChoiseValue2.spriteName = sItemValue;
                m_usChoiseValue2.MakePixelPerfectPer(0.5f, 0.5f);
                Unitil.SetX(m_goChoiseHard2, 800);
                m_goChoiseHard2.SetActiveRecursively(true);
                if (sItemValue != "Value0")
                {
                    m_usChoiseValue2.gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_usChoiseValue2.gameObject.SetActiveRecursively(false);
                }
            }

            // Tween components held in the static slots are destroyed and the slots cleared before
            // the next move is scheduled.
            if (m_tp1 != null)
            {
                Destroy(m_tp1);
                m_tp1 = null;
            }
            if (m_tp2 != null)
            {
                Destroy(m_tp2);
                m_tp2 = null;
            }
            if (m_tp3 != null)
            {
                Destroy(m_tp3);
                m_tp3 = null;
            }

            yield return 0;
            // The move runs 0.1 seconds later. Clicking a difficulty first cancels it through
            // CancelInvoke.
            Invoke("SetHardMove", 0.1f);

            // The replay file name is the song ID plus a letter per difficulty. For example, ID 12
            // at difficulty 1 gives "<GPYPath>Game12B.gpy". Here the buttons are only turned on,
            // since they were already hidden above.
            string strGPYFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game" + conf.ID;
            if (m_iHard == 0)
            {
                strGPYFile += "A";
            }
            else if (m_iHard == 1)
            {
                strGPYFile += "B";
            }
            else if (m_iHard == 2)
            {
                strGPYFile += "C";
            }
            strGPYFile += ".gpy";
            if (System.IO.File.Exists(strGPYFile))
            {
                m_goReplay.SetActiveRecursively(true);
                m_goReplayWord.SetActiveRecursively(true);
            }
        }

        // Unused assets are released after textures may have been destroyed or replaced. Playback
        // then starts one frame later.
        Resources.UnloadUnusedAssets();
        yield return 0;

        if (conf != null)
        {
            StartCoroutine(mp.ListenSound(conf.Sound));
        }
    }

    /// <summary>
    /// Layout for an entry that is not in the main slot: time shown, name at scale 1, offset -120
    /// on x.
    /// </summary>
    public void SetMenu()
    {
        m_ulTime.enabled = true;
        m_utName.MakePixelPerfectPer(1f, 1f);
        Unitil.SetXY(m_utName.gameObject, -120, 0);
    }

    /// <summary>
    /// Layout for the main entry. The name is drawn at 1.5 scale, and the -1 entry uses a different
    /// offset. It always starts InitChoise for the current index and always returns true.
    /// </summary>
    public bool SetMenuMain()
    {
        m_utName.MakePixelPerfectPer(1.5f, 1.5f);
        if (m_iIndex == -1)
        {
            Unitil.SetXY(m_utName.gameObject, -235, -20);
        }
        else
        {
            Unitil.SetXY(m_utName.gameObject, -120, -5);
        }

        StartCoroutine(InitChoise(m_iIndex));

        return true;
    }

    /// <summary>
    /// Switches to difficulty 0 and refreshes the per-difficulty stats and replay buttons. The time
    /// label is per song and stays unchanged. It does nothing if the current index has no song or
    /// no entry 0.
    /// </summary>
    public void OnHard0Click()
    {
        // Cancelled first so a pending SetHardMove cannot reapply the old difficulty's highlight
        // after this click.
        CancelInvoke("SetHardMove");
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(m_iIndex);
        if (conf == null)
        {
            return;
        }

        MusicConfItem item = conf.Get(0);
        if (item == null)
        {
            return;
        }

        m_iHard = 0;
        m_ulChoiseSeg.text = item.SegCount.ToString();
        m_ulChoiseScore.text = item.Score.ToString();
        m_ulChoiseHit.text = item.Hit.ToString();
        m_ulChoiseMaxHit.text = item.MaxHit.ToString();
        m_ulChoiseMis.text = item.Mis.ToString();
        m_usChoiseBombForbit.enabled = !item.UseBomb;

        string strGPYFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game" + conf.ID;
        if (m_iHard == 0)
        {
            strGPYFile += "A";
        }
        else if (m_iHard == 1)
        {
            strGPYFile += "B";
        }
        else if (m_iHard == 2)
        {
            strGPYFile += "C";
        }
        strGPYFile += ".gpy";
        // Unlike InitChoise, this path also hides the replay buttons when the file for the new
        // difficulty is missing.
        if (File.Exists(strGPYFile))
        {
            m_goReplay.SetActiveRecursively(true);
            m_goReplayWord.SetActiveRecursively(true);
        }
        else
        {
            m_goReplay.SetActiveRecursively(false);
            m_goReplayWord.SetActiveRecursively(false);
        }

        SetHard0Pos();
    }

    /// <summary>
    /// Same as OnHard0Click but for entry 1. The "B" replay file decides whether the replay buttons
    /// show.
    /// </summary>
    public void OnHard1Click()
    {
        CancelInvoke("SetHardMove");
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(m_iIndex);
        if (conf == null)
        {
            return;
        }

        MusicConfItem item = conf.Get(1);
        if (item == null)
        {
            return;
        }

        m_iHard = 1;
        m_ulChoiseSeg.text = item.SegCount.ToString();
        m_ulChoiseScore.text = item.Score.ToString();
        m_ulChoiseHit.text = item.Hit.ToString();
        m_ulChoiseMaxHit.text = item.MaxHit.ToString();
        m_ulChoiseMis.text = item.Mis.ToString();
        m_usChoiseBombForbit.enabled = !item.UseBomb;

        string strGPYFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game" + conf.ID;
        if (m_iHard == 0)
        {
            strGPYFile += "A";
        }
        else if (m_iHard == 1)
        {
            strGPYFile += "B";
        }
        else if (m_iHard == 2)
        {
            strGPYFile += "C";
        }
        strGPYFile += ".gpy";
        if (File.Exists(strGPYFile))
        {
            m_goReplay.SetActiveRecursively(true);
            m_goReplayWord.SetActiveRecursively(true);
        }
        else
        {
            m_goReplay.SetActiveRecursively(false);
            m_goReplayWord.SetActiveRecursively(false);
        }

        SetHard1Pos();
    }

    /// <summary>
    /// Same as OnHard0Click but for entry 2. The "C" replay file decides whether the replay buttons
    /// show.
    /// </summary>
    public void OnHard2Click()
    {
        CancelInvoke("SetHardMove");
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(m_iIndex);
        if (conf == null)
        {
            return;
        }

        MusicConfItem item = conf.Get(2);
        if (item == null)
        {
            return;
        }

        m_iHard = 2;
        m_ulChoiseSeg.text = item.SegCount.ToString();
        m_ulChoiseScore.text = item.Score.ToString();
        m_ulChoiseHit.text = item.Hit.ToString();
        m_ulChoiseMaxHit.text = item.MaxHit.ToString();
        m_ulChoiseMis.text = item.Mis.ToString();
        m_usChoiseBombForbit.enabled = !item.UseBomb;

        string strGPYFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game" + conf.ID;
        if (m_iHard == 0)
        {
            strGPYFile += "A";
        }
        else if (m_iHard == 1)
        {
            strGPYFile += "B";
        }
        else if (m_iHard == 2)
        {
            strGPYFile += "C";
        }
        strGPYFile += ".gpy";
        if (File.Exists(strGPYFile))
        {
            m_goReplay.SetActiveRecursively(true);
            m_goReplayWord.SetActiveRecursively(true);
        }
        else
        {
            m_goReplay.SetActiveRecursively(false);
            m_goReplayWord.SetActiveRecursively(false);
        }

        SetHard2Pos();
    }

    /// <summary>
    /// Toggles bomb use on the current difficulty's item object and mirrors it in the forbidden
    /// marker. It does nothing for the -1 entry or when m_iHard has no entry.
    /// </summary>
    public void OnBombClick()
    {
        MusicConf conf = Conf.Instance.m_MusicConfPool.Get(m_iIndex);
        if (conf == null)
        {
            return;
        }

        MusicConfItem item = conf.Get(m_iHard);
        if (item == null)
        {
            return;
        }

        item.UseBomb = !item.UseBomb;

        m_usChoiseBombForbit.enabled = !item.UseBomb;
    }

    /// <summary>
    /// Exactly one switch shows "BtnOn" and only its value sprite stays enabled. The Pos methods
    /// for difficulties 1 and 2 follow the same pattern.
    /// </summary>
    void SetHard0Pos()
    {
        m_usChoiseHard1OnOff.spriteName = "BtnOn";
        m_usChoiseHard2OnOff.spriteName = "BtnOff";
        m_usChoiseHard3OnOff.spriteName = "BtnOff";
        m_usChoiseValue0.enabled = true;
        m_usChoiseValue1.enabled = false;
        m_usChoiseValue2.enabled = false;
    }

    void SetHard1Pos()
    {
        m_usChoiseHard1OnOff.spriteName = "BtnOff";
        m_usChoiseHard2OnOff.spriteName = "BtnOn";
        m_usChoiseHard3OnOff.spriteName = "BtnOff";
        m_usChoiseValue0.enabled = false;
        m_usChoiseValue1.enabled = true;
        m_usChoiseValue2.enabled = false;
    }

    void SetHard2Pos()
    {
        m_usChoiseHard1OnOff.spriteName = "BtnOff";
        m_usChoiseHard2OnOff.spriteName = "BtnOff";
        m_usChoiseHard3OnOff.spriteName = "BtnOn";
        m_usChoiseValue0.enabled = false;
        m_usChoiseValue1.enabled = false;
        m_usChoiseValue2.enabled = true;
    }

    /// <summary>
    /// Final placement after the delayed call: value sprites at fixed positions, buttons at x -240,
    /// -140 and -40, y 37, scale 1.
    /// </summary>
    void SetHardMove()
    {
        Unitil.SetXY(m_usChoiseValue0.gameObject, 350, 121);
        Unitil.SetXY(m_usChoiseValue1.gameObject, 250, 121);
        Unitil.SetXY(m_usChoiseValue2.gameObject, 150, 121);
        // All three value sprites are enabled first. The SetHard*Pos call that follows then
        // disables the two that are not selected. If m_iHard is -1, no Pos method runs and all
        // three stay enabled.
        OnHard0MoveFinished();
        OnHard1MoveFinished();
        OnHard2MoveFinished();

        if (m_iHard == 0)
        {
            SetHard0Pos();
        }
        else if (m_iHard == 1)
        {
            SetHard1Pos();
        }
        else if (m_iHard == 2)
        {
            SetHard2Pos();
        }
        Unitil.SetX(m_goChoiseHard0, -240);
        Unitil.SetX(m_goChoiseHard1, -140);
        Unitil.SetX(m_goChoiseHard2, -40);

        Unitil.SetY(m_goChoiseHard0, 37);
        Unitil.SetY(m_goChoiseHard1, 37);
        Unitil.SetY(m_goChoiseHard2, 37);
        Unitil.SetScaleXY(m_goChoiseHard0, 1, 1);
        Unitil.SetScaleXY(m_goChoiseHard1, 1, 1);
        Unitil.SetScaleXY(m_goChoiseHard2, 1, 1);
    }

    /// <summary>
    /// Re-enables the value sprite for difficulty 0. SetHardMove calls this and the two matching
    /// methods before applying the selection.
    /// </summary>
    void OnHard0MoveFinished()
    {
        m_usChoiseValue0.enabled = true;
    }

    void OnHard1MoveFinished()
    {
        m_usChoiseValue1.enabled = true;
    }

    void OnHard2MoveFinished()
    {
        m_usChoiseValue2.enabled = true;
    }
}
