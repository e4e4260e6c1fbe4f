/*
 * Drives the title screen: a start coroutine prepares shared configuration and looping background
 * music, and the menu handlers stop that music and then load another scene or quit. The menu is a
 * vertical wheel of five items cycling through Help, Start and Exit. When a drag ends, the panel
 * snaps the nearest item into an enlarged centre slot and wraps items from one end to the other so
 * the wheel never runs out. Clicking the enlarged item goes from the item to its parent panel and
 * then to the matching Title handler. The exit path sends a signed session-duration request before
 * quitting. TitleMiddle fills the screen with randomly tweened boxes, and the enums are shared
 * across the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Title : MonoBehaviour
{

    public AudioClip m_alButton;
    public GameObject m_prafSpalsh;
    public GameObject m_goLogin;
    public UILabel m_ulNick;

    /// <summary>
    /// m_alBg holds the clip loaded on non-Android platforms so DelayPlayMusicAndroid can replay
    /// it; m_alBgTime is the delay in seconds passed to Invoke before each replay.
    /// </summary>
    private AudioClip m_alBg;
    private int m_alBgTime = 82;

    IEnumerator Start()
    {
        // The coroutine waits here until the URL lookup has finished before running any later
        // step.
        yield return StartCoroutine(Conf.Instance.GetGameUrl());

        // The flag makes the start time be recorded once per process, so coming back to the title
        // from another scene does not reset the duration reported on exit.
        if (Conf.Instance.IsSetStartTime == false)
        {
            Conf.Instance.Startime = System.DateTime.Now;
            Conf.Instance.IsSetStartTime = true;
        }

        Conf.Instance.InitTitle();

        // OnBtnStoreClick sets this flag to true before loading the store, and it is cleared again
        // each time the title starts.
        Conf.Instance.m_bNeedBackToTitle = false;

        ListenSound();

        //点击公告
        Conf.Instance.OnclickOntice();
    }

    /// <summary>
    /// These three handlers only open fixed external download pages in the system browser.
    /// </summary>
    public void click()
    {
        Application.OpenURL("http://openbox.mobilem.360.cn/channel/getUrl?src=cp&app=360box");
    }
    public void click_android()
    {
        Application.OpenURL("http://sc.hiapk.com/Download.aspx?aid=51&sc=1");             
    }

    public void click_91()
    {
        Application.OpenURL("http://dl.sj.91.com/business/91soft/91assistant_Andphone181.apk");
    }

    /// <summary>
    /// 广告按钮
    /// </summary>
    public void KwButClick()
    {
        //追踪是否点击 
        string codestr = Conf.Instance.m_ConfAndroid.Uuid + Conf.iPlatform + "YOUR_SECRET_SALT";
        // The tracking request is signed with SHA-1 over uuid, platform and salt, encoded with the
        // platform default encoding and written as lowercase hex with the dashes removed, so bytes
        // 0A-1B become "0a1b".
        System.Security.Cryptography.SHA1 sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
        string hashText = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.Default.GetBytes(codestr)));
        hashText = hashText.Replace("-", string.Empty).ToLower();
        // The signed report is sent through NGUITools.OpenURL, which returns a WWW request, while
        // the advert page is opened separately with Application.OpenURL.
        NGUITools.OpenURL(Conf.m_strWeb + "/TitleAdsClick?strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + Conf.iPlatform + "&strCode=" + hashText);
        Application.OpenURL("http://m.baidu.com/app?action=content&uid=YOUR_UID&from=wise_web&ssid=0&bd_page_type=1&pu=sz@1320_224#docid=YOUR_DOCID");
    }

    public void OnClick3th()
    {
        // OnClick3th and OnClickSina only hide the login panel, while the QQ handler hands off to
        // the Android bridge.
        m_goLogin.SetActiveRecursively(false);
    }
    public void OnClickQQ()
    {
        Conf.Instance.m_ConfAndroid.QQLogin();
    }
    public void OnClickSina()
    {
        m_goLogin.SetActiveRecursively(false);
    }


    void Update()
    {
        // Escape, which Unity raises for the Android back key, skips the exit animation and goes
        // straight to reporting and quitting.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnMenuExitClickFinished();
        }
    }

    public void OnMenuStartClick()
    {
        NGUITools.PlaySound(m_alButton);
        // If initialisation failed, the start is blocked and an SD-card prompt is shown instead.
        if (Conf.Instance.InitSucess == false)
        {
            Conf.Instance.m_ConfAndroid.ShowInfo("提示", "请您确认SD卡开启状态.", "确认");
            return;
        }
        // A non-empty VerInfo is shown but the game still starts, while UpdateInfo is checked only
        // when VerInfo is empty and then blocks the start; with VerInfo "x" and UpdateInfo "y",
        // only "x" is shown and the menu scene loads.
        if (Conf.Instance.VerInfo.Length > 0)
        {
            Conf.Instance.m_ConfAndroid.ShowInfo("提示", Conf.Instance.VerInfo, "确认");
        }
        else if (Conf.Instance.UpdateInfo.Length > 0)
        {
            Conf.Instance.m_ConfAndroid.ShowInfo("提示", Conf.Instance.UpdateInfo, "确认");
            return;
        }

        OnMenuStartClickFinished();
    }

    public void OnBtnStoreClick()
    {
        Conf.Instance.m_ConfAndroid.Adeasou();
        StopMuisc();

        // Marks that the store was entered from the title, before the scene switch.
        Conf.Instance.m_bNeedBackToTitle = true;
        Load.LoadScence(Scence.Store);
    }

    public void OnMenuHelpClick()
    {
        NGUITools.PlaySound(m_alButton);
        OnMenuHelpClickFinished();
    }

    public void OnMenuExitClick()
    {
        // Uninit disables the panel so further item clicks are ignored, then snaps the wheel to
        // its nearest item.
        TitleDraggablePanel titleDragPanel = Unitil.FindComponent<TitleDraggablePanel>("/UI Root (3D)/PanelMenu");
        titleDragPanel.Uninit();
        NGUITools.PlaySound(m_alButton);

        // 画面消失动画
        TweenPosition tp = TweenPosition.Begin(GameObject.Find("/UI Root (3D)/PanelChoise/ChoiseL"), 0.5f, new Vector3(-110, -155, 0));
        tp.method = UITweener.Method.EaseIn;

        // Only this tween carries the callback; both last 0.5 s, so OnMenuExitClickFinished runs
        // once the two halves have slid away together.
        tp = TweenPosition.Begin(GameObject.Find("/UI Root (3D)/PanelChoise/Sprite (ChoiseR)"), 0.5f, new Vector3(140, -155, 0), this.gameObject, "OnMenuExitClickFinished");
        tp.method = UITweener.Method.EaseIn;
    }

    public void OnMenuStartClickFinished()
    {
        StopMuisc();
        Load.LoadScence(Scence.Menu);
    }

    public void OnMenuHelpClickFinished()
    {
        StopMuisc();
        Load.LoadScence(Scence.Help);
    }

    public void OnMenuExitClickFinished()
    {
        DateTime currentTime = System.DateTime.Now;
        DateTime starttime = Conf.Instance.Startime;
        // Elapsed time since the start recorded once in Start, used as the session duration.
        TimeSpan ts = currentTime.Subtract(starttime);
        // Same signing scheme as the advert click, with the formatted duration placed between uuid
        // and platform; the query repeats timeDiffStr on the same ts, so the signed string and the
        // sent duration match.
        string codestr = Conf.Instance.m_ConfAndroid.Uuid + timeDiffStr(ts.TotalMilliseconds) + Conf.iPlatform + "YOUR_SECRET_SALT";
        System.Security.Cryptography.SHA1 sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
        string hashText = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.Default.GetBytes(codestr)));
        hashText = hashText.Replace("-", string.Empty).ToLower();
        NGUITools.OpenURL(Conf.m_strWeb + "/UserExitGame?strDuration=" + timeDiffStr(ts.TotalMilliseconds) + "&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + Conf.iPlatform + "&strCode=" + hashText);
        StopMuisc();
        // The native side is notified before Application.Quit ends the player.
        Conf.Instance.m_ConfAndroid.U3DExit();
        Application.Quit();
    }

    /// <summary>
    /// 延时退出
    /// </summary>
    void DelayQuit()
    {
        Conf.Instance.m_ConfAndroid.U3DExit();
        Application.Quit();
    }

    /// <summary>
    /// Formats milliseconds as hours, minutes and fractional seconds with no zero padding; for
    /// 3723500, hour is 1, rest is 123500, minute is 2, rest is 3500, and the result is "1:2:3.5".
    /// </summary>
    public static string timeDiffStr(double dd)
    {
        int hour = (int)(dd / 3600000);//一小时有3600000毫秒
        int rest = (int)(dd % 3600000);//计算完小时剩下的毫秒数
        int minute = rest / 60000;//剩下的毫秒数相当于多少分钟
        rest %= 60000;//计算完分钟剩余的毫秒数
        double second = rest / 1000d;//剩余毫秒换算成秒
        return hour + ":" + minute + ":" + second;
    }

    void ListenSound()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string path = Conf.Instance.m_ConfAndroid.Path + "Title.mp3";
            Conf.Instance.m_ConfAndroid.InitMusic(path);
            Conf.Instance.m_ConfAndroid.PlayMusic();
            Invoke("DelayPlayMusicAndroid", m_alBgTime);
        }
        else
        {
            string path = "file://" + Conf.Instance.m_ConfAndroid.Path + "Title.mp3";
            WWW www = NGUITools.OpenURL(path);
            // Spins on the current frame until the load completes, so the clip is ready before it
            // is checked.
            while (!www.isDone) { }
            // On a load error no music plays and no replay is scheduled.
            if (string.IsNullOrEmpty(www.error) == false)
            {
                return;
            }

            m_alBg = www.audioClip;
            NGUITools.PlaySound(www.audioClip);
            Invoke("DelayPlayMusicAndroid", m_alBgTime);
        }
    }

    /// <summary>
    /// The method re-arms itself with Invoke after each play, forming an endless replay loop that
    /// StopMuisc breaks with CancelInvoke.
    /// </summary>
    public void DelayPlayMusicAndroid()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Conf.Instance.m_ConfAndroid.PlayMusic();
        }
        else
        {
            if (m_alBg != null)
                NGUITools.PlaySound(m_alBg);
        }
        Invoke("DelayPlayMusicAndroid", m_alBgTime);
    }

    //停止音乐
    public void StopMuisc()
    {
        // Cancelling first keeps a pending replay from restarting the music after it has been
        // stopped.
        CancelInvoke("DelayPlayMusicAndroid");
        if (Application.platform == RuntimePlatform.Android)
        {
            Conf.Instance.m_ConfAndroid.StopMusic();
        }
        else
        {
            // Stops the AudioSource on the first AudioListener found, only if both the listener
            // and the source exist.
            AudioListener ai = FindObjectOfType(typeof(AudioListener)) as AudioListener;
            if (ai)
            {
                AudioSource source = ai.GetComponent<AudioSource>();
                if (source)
                {
                    source.Stop();
                }
            }
        }
    }
}

public enum GameType
{
    Normal = 0,
    RePlaySelf = 1,
    RePlayOther = 2,
}

/// <summary>
/// Menu item whose Index is 1 for Help, 2 for Start and 3 for Exit, shown through the sprite found
/// in its "Sprite" child.
/// </summary>
public class TitleDraggableItem : MonoBehaviour
{
    private UISprite m_spPic;
    private int m_iIndex;

    public int Index
    {
        get { return m_iIndex; }
    }

    void Awake()
    {
        m_spPic = Unitil.FindChildTransformComponent<UISprite>(this.gameObject, "Sprite");
    }

    void Start()
    {

    }

    void Update()
    {

    }
    public void OnClick()
    {
        // Only the enlarged centre item, at full scale, forwards clicks; the smaller neighbours
        // are drawn at m_fCellSmall.
        if (Mathf.Approximately(this.transform.localScale.x, 1))
        {
            TitleDraggablePanel parentPanel = NGUITools.FindInParents<TitleDraggablePanel>(gameObject);
            parentPanel.OnClick();
        }
    }

    /// <summary>
    /// The index is stored even when the sprite is missing; a value outside 1 to 3 keeps the
    /// previous sprite name.
    /// </summary>
    public void Set(int iIndex)
    {
        m_iIndex = iIndex;

        if (m_spPic == null)
        {
            return;
        }
        if (m_iIndex == 1)
        {
            m_spPic.spriteName = "MenuHelp";
        }
        else if (m_iIndex == 2)
        {
            m_spPic.spriteName = "MenuStart";
        }
        else if (m_iIndex == 3)
        {
            m_spPic.spriteName = "MenuExit";
        }
        m_spPic.MakePixelPerfect();
    }

    /// <summary>
    /// Takes the successor of the given index in the cycle 1→2→3→1, ignoring this item's own
    /// current index; any other value leaves the index unchanged.
    /// </summary>
    public void Up(int iIndex)
    {
        if (iIndex == 1)
        {
            m_iIndex = 2;
        }
        else if (iIndex == 2)
        {
            m_iIndex = 3;
        }
        else if (iIndex == 3)
        {
            m_iIndex = 1;
        }
        Set(m_iIndex);
    }

    /// <summary>
    /// Takes the predecessor of the given index in the cycle 1→3, 2→1, 3→2; any other value is
    /// stored as it is.
    /// </summary>
    public void Down(int iIndex)
    {
        m_iIndex = iIndex;
        if (iIndex == 1)
        {
            m_iIndex = 3;
        }
        else if (iIndex == 2)
        {
            m_iIndex = 1;
        }
        else if (iIndex == 3)
        {
            m_iIndex = 2;
        }
        Set(m_iIndex);
    }
}
public class TitleDraggablePanel : UIDraggablePanel
{
    /// <summary>
    /// Height of the enlarged centre cell; the other cells take m_fCellHeight * m_fCellSmall.
    /// </summary>
    public float m_fCellHeight;
    public float m_fCellSmall = 1.0f;
    public AudioClip m_alMenuSelect;
    public int m_iCellMain = -1;

    /// <summary>
    /// m_fCenter is the y offset from the clip centre where the main item rests, set by Reposition;
    /// m_iMainIndex is the menu index (1 to 3) of that item, not its list position.
    /// </summary>
    private float m_fCenter;
    private int m_iMainIndex = 2;
    /// <summary>
    /// Items in top-to-bottom order; UpdatePlane rotates this list as items wrap around.
    /// </summary>
    private List<Transform> m_Items = new List<Transform>();
    private bool m_bMoveing = false;
    private float m_fLastMoveTime = 0;

    void Start()
    {

    }

    /// <summary>
    /// Items come from the first child's children sorted by name, so object names, not hierarchy
    /// order, decide the order; Reposition needs at most five of them.
    /// </summary>
    public void Init()
    {
        m_Items.Clear();
        Transform transItems = this.gameObject.transform.GetChild(0);
        for (int i = 0; i < transItems.childCount; i++)
        {
            m_Items.Add(transItems.GetChild(i));
        }
        m_Items.Sort(SortByName);
        Reposition();
    }

    public void Uninit()
    {
        this.enabled = false;
        Moveed();
    }

    /// <summary>
    /// Routes the click by the centred item's menu index, and ignores it once Uninit has disabled
    /// the panel.
    /// </summary>
    public void OnClick()
    {
        if (this.enabled == false)
        {
            return;
        }
        Title t = FindObjectOfType(typeof(Title)) as Title;
        if (m_iMainIndex == 1)
        {
            t.OnMenuHelpClick();
        }
        else if (m_iMainIndex == 2)
        {
            t.OnMenuStartClick();
        }
        else if (m_iMainIndex == 3)
        {
            t.OnMenuExitClick();
        }
    }

    /// <summary>
    /// Moving the content while shifting the clip the opposite way keeps the visible window fixed
    /// as items scroll; UpdatePlane then wraps any item that left the bounds.
    /// </summary>
    protected override void MoveRelative(Vector3 relative)
    {
        mTrans.localPosition += relative;

        Vector4 clip = mPanel.clipRange;
        clip.x -= relative.x;
        clip.y -= relative.y;
        mPanel.clipRange = clip;
        UpdatePlane();
        m_bMoveing = true;
    }

    /// <summary>
    /// Snaps after a drag: finds the item closest to the m_fCenter offset and lays all items out
    /// around it.
    /// </summary>
    protected override void Moveed()
    {
        int iIndex = 0;
        float minDistance = 10000;
        float moveDistance = 0;
        float mainCenter = 0;
        float centery = mPanel.clipRange.y;

        // 找到一个最近push
        for (int i = 0, imax = m_Items.Count; i < imax; ++i)
        {
            Transform ct = m_Items[i];
            // Example: with clip centre 0, m_fCenter -150 and an item at -170, the distance is -20
            // and mainCenter is -150, the slot the item moves into.
            float springy = ct.localPosition.y - centery;
            float distanceToCenter = springy - m_fCenter;
            float currentDistance =  Mathf.Abs(distanceToCenter);
            if (currentDistance < minDistance)
            {
                moveDistance = distanceToCenter;
                mainCenter = ct.localPosition.y - distanceToCenter;
                minDistance = currentDistance;
                iIndex = i;
            }
        }

        // Set before UpdatePlane because its spacing checks compare against m_iMainIndex.
        m_iMainIndex = m_Items[iIndex].GetComponent<TitleDraggableItem>().Index;
        if (Mathf.Abs(moveDistance) <= 0.001f)
        {
            m_bMoveing = false;
            m_fLastMoveTime = Time.time;
            return;
        }
        // When the nearest item is at an end, one item wraps from the other end so the main item
        // keeps a neighbour on each side; the wrap shifts the list by one, so old index 0 becomes
        // 1 and the last becomes Count-2.
        if (iIndex == 0)
        {
            UpdatePlane(1f);
            iIndex = 1;
        }
        else if (iIndex == m_Items.Count - 1)
        {
            UpdatePlane(-1f);
            iIndex = m_Items.Count - 2;
        }

        m_iMainIndex = m_Items[iIndex].GetComponent<TitleDraggableItem>().Index;

        // 相对位置改变
        for (int i = 0, imax = m_Items.Count; i < imax; ++i)
        {
            Transform ct = m_Items[i];
            if (i < iIndex)
            {
                // Spacing is half the height difference plus one small cell per step; with height
                // 100 and small 0.6, the items above sit 80 and 140 above mainCenter.
                float spaceY = (1 - m_fCellSmall) * m_fCellHeight / 2 + (iIndex - i) * m_fCellHeight * m_fCellSmall;
                ct.localPosition = new Vector3(0, mainCenter + spaceY, 0);
                ct.localScale = new Vector3(m_fCellSmall, m_fCellSmall, 1);
            }
            else if (i == iIndex)
            {
                ct.localPosition = new Vector3(0, mainCenter, 0);
                ct.localScale = new Vector3(1, 1, 1);

                
            }
            else
            {
                float spaceY = (1 - m_fCellSmall) * m_fCellHeight / 2 + (i - iIndex) * m_fCellHeight * m_fCellSmall;
                ct.localPosition = new Vector3(0, mainCenter - spaceY, 0);
                ct.localScale = new Vector3(m_fCellSmall, m_fCellSmall, 1);
            }
        }

        m_bMoveing = false;
        m_fLastMoveTime = Time.time;
        // The select sound plays only while the panel is enabled, so the snap done by Uninit is
        // silent.
        if (this.enabled)
        {
            NGUITools.PlaySound(m_alMenuSelect);
        }
    }

    private void UpdatePlane()
    {
        // The non-zero offset needed to keep the bounds inside the clip is used only for its sign,
        // choosing which end to wrap instead of clamping.
        Vector3 constraint = mPanel.CalculateConstrainOffset(bounds.min, bounds.max);
        if (constraint.sqrMagnitude > 0.001f)
            UpdatePlane(constraint.y);
    }

    private void UpdatePlane(float y)
    {
        // For a negative offset, m_Items[0] (named lastChild here) is moved below the bottom item
        // and given the next index in the Up cycle.
        if (y < 0.0f)
        {
            Transform lastChild = m_Items[0];
            Transform firstChild = m_Items[m_Items.Count - 1];
            TitleDraggableItem lastItem = lastChild.GetComponent<TitleDraggableItem>();
            TitleDraggableItem firstItem = firstChild.GetComponent<TitleDraggableItem>();
            lastItem.Up(firstItem.Index);
            // The gap is one small cell, plus half the height difference for the moved item and
            // for its neighbour when either is the main item; the moved item is enlarged if it is
            // the main one.
            float fSpaceY = m_fCellHeight * m_fCellSmall;
            float fScale = m_fCellSmall;
            if (lastItem.Index == m_iMainIndex)
            {
                fSpaceY += (1 - m_fCellSmall) * m_fCellHeight / 2;
                fScale = 1;
            }
            if (firstItem.Index == m_iMainIndex)
            {
                fSpaceY += (1 - m_fCellSmall) * m_fCellHeight / 2;
            }
            lastChild.localPosition = new Vector3(0, firstChild.localPosition.y - fSpaceY, 0);
            lastChild.localScale = new Vector3(fScale, fScale, 1);
            // Bounds are recomputed so the next constraint check sees the new layout.
            mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
            m_Items.Add(lastChild);
            m_Items.RemoveAt(0);
        }
        else if (y > 0.0f)
        {
            // For a positive offset, the bottom item moves above the top one and takes the
            // previous index from Down.
            Transform lastChild = m_Items[m_Items.Count - 1];
            Transform firstChild = m_Items[0];
            TitleDraggableItem lastItem = lastChild.GetComponent<TitleDraggableItem>();
            TitleDraggableItem firstItem = firstChild.GetComponent<TitleDraggableItem>();
            lastItem.Down(firstItem.Index);
            float fSpaceY = m_fCellHeight * m_fCellSmall;
            float fScale = m_fCellSmall;
            if (lastItem.Index == m_iMainIndex)
            {
                fSpaceY += (1 - m_fCellSmall) * m_fCellHeight / 2;
                fScale = 1;
            }
            if (firstItem.Index == m_iMainIndex)
            {
                fSpaceY += (1 - m_fCellSmall) * m_fCellHeight / 2;
            }
            lastChild.localPosition = new Vector3(0, firstChild.localPosition.y + fSpaceY, 0);
            lastChild.localScale = new Vector3(fScale, fScale, 1);
            mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
            m_Items.Insert(0, lastChild);
            m_Items.RemoveAt(m_Items.Count - 1);
        }
    }

    private void Reposition()
    {
        // Fixed pattern Exit, Help, Start, Exit, Help from top to bottom, with position 2 (Start)
        // as the main item; each pair of neighbours follows the Up cycle, so wrapping continues
        // it.
        int[] iIndexArray = new int[5]{3,1,2,3,1};
        float fSpace = 0;
        float fScale = 0;
        for (int i = 0; i < m_Items.Count; ++i)
        {
            Transform dc = m_Items[i];
            TitleDraggableItem item = dc.GetComponent<TitleDraggableItem>();
            item.Set((iIndexArray[i]));
            bool isMain = false;
            if (i == 2)
            {
                m_iMainIndex = iIndexArray[i];
                isMain = true;
            }
            // With height 100 and small 0.6, the y values are -60, -120, -200 for the main item
            // (also m_fCenter), -280 and -340.
            fSpace -= m_fCellHeight * m_fCellSmall;
            fScale = m_fCellSmall;
            if (isMain)
            {
                fScale = 1;
                fSpace -= (1 - m_fCellSmall) * m_fCellHeight / 2;
                m_fCenter = fSpace;
            }
            dc.localPosition = new Vector3(0, fSpace, 0);
            dc.localScale = new Vector3(fScale, fScale, 1);
            if (isMain)
            {
                fSpace -= (1 - m_fCellSmall) * m_fCellHeight / 2;
            }
        }
    }

    /// <summary>
    /// Uses string.Compare with its default culture-sensitive comparison of the object names.
    /// </summary>
    public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
}
public class TitleMiddle : MonoBehaviour
{
    public GameObject m_goBox;

    /// <summary>
    /// Holds the twelve spawned boxes so OnDisable can destroy them.
    /// </summary>
    private GameObject[] m_goBoxs = new GameObject[12];

    void Awake()
    {

    }

    void Start()
    {

    }

    void Update()
    {

    }

    void OnDisable()
    {
        for (int i = 0; i < m_goBoxs.Length; ++i)
        {
            if (m_goBoxs[i] != null)
            {
                Destroy(m_goBoxs[i]);
            }
        }
    }

    public void Run()
    {
        for (int i = 0; i < m_goBoxs.Length; ++i )
        {
            // Each box gets a scale between 16 and 36 and a random height band.
            float fs = UnityEngine.Random.Range(16f, 36f);
            // The integer Range excludes its maximum, so it returns -1 or 0; 0 starts the box at x
            // 500 moving left, and -1 starts it at -500 moving right.
            int iLeftOrRight = UnityEngine.Random.Range(-1, 1) >= 0 ? 1 : -1;
            float height = UnityEngine.Random.Range(-90.0f, 100.0f);
            m_goBoxs[i] = Instantiate(m_goBox) as GameObject;
            m_goBoxs[i].transform.parent = this.gameObject.transform;
            m_goBoxs[i].transform.localScale = new Vector3(fs, fs, 1);
            // The m_goBox prefab must carry TweenPosition and TweenColor, because both are cast
            // and used without null checks.
            TweenPosition tpTemp = m_goBoxs[i].GetComponent("TweenPosition") as TweenPosition;
            tpTemp.from = new Vector3(iLeftOrRight * 500, height, 0);
            tpTemp.to = new Vector3(-iLeftOrRight * 500, height, 0);
            tpTemp.duration = UnityEngine.Random.Range(1f, 6f);
            tpTemp.delay = UnityEngine.Random.Range(0f, 2f);

            TweenColor ccTemp = m_goBoxs[i].GetComponent("TweenColor") as TweenColor;
            // The colour starts with alpha 0.7 to 1 and fades toward alpha 0.2 to 0.6.
            ccTemp.from = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0.7f, 1));
            ccTemp.to = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0.2f, 0.6f));
            ccTemp.duration = UnityEngine.Random.Range(0.4f, 1.2f);
        }
    }
}
public enum RankType
{
    GetRank = 0,
    UpLoad = 1,
    UpLoadChoise = 2,
    GetGPY = 3,
}
/// <summary>
/// Scene identifiers passed to Load.LoadScence, such as Menu, Help and Store by the title handlers.
/// </summary>
public enum Scence
{
    Title = 0,
    Help = 1,
    Menu = 2,
    Game = 3,
    Load = 4,
    Store = 5,
    GameReplaySelf = 6,
    GameReplayOther = 7,
}
public enum RecordType
{
    FingerDown = 0,

	FingerUp = 1,

	FingerDragBegin = 2,

	FingerDragMove = 3,

	FingerDragEnd = 4,

	FingerMoveBegin = 5,

	FingerMove = 6,

	FingerMoveEnd = 7,

	FingerStationaryBegin = 8,

	FingerStationary = 9,

	FingerStationaryEnd = 10,

    Score = 11,

    ScoreCrit = 12,

    Bomb = 13,
}
public enum BeatType
{
    /// <summary>
    /// None lies at -1, outside the non-negative range 0 to 8 used by the other kinds.
    /// </summary>
    None = -1,
    Normal = 0,
    RandNormal = 1,
    Bomb = 2,
    RandBomb = 3,
    RandNormalBomb = 4,
    Glide = 5,
    Time = 6,
    Fury = 7,
    Cut = 8
}
namespace AnimationOrTween
{
    /// <summary>
    /// 动画类型
    /// </summary>
    public enum Trigger
    {
        OnClick,
        OnHover,
        OnPress,
        OnHoverTrue,
        OnHoverFalse,
        OnPressTrue,
        OnPressFalse,
    }

    public enum Direction
    {
        /// <summary>
        /// Reverse and Forward are -1 and 1, so the sign of the value matches the play direction,
        /// and Toggle is 0.
        /// </summary>
        Reverse = -1,

        Toggle = 0,

        Forward = 1,
    }

    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }

    /// <summary>
    /// What the tweener should do when it gets enabled.
    /// </summary>

    public enum EnableCondition
    {
        DoNothing = 0,
        EnableThenPlay = 1,
    }
}
