/*
 * Drives one on-screen beat target: Start stores the beat's parameters, plays the type's animation
 * and schedules a timeout, and touch events (ClickDown, ClickUp, MoveIn, MoveOut, MoveEnd,
 * Stationary) are routed by the current BeatType to per-type handlers that report success, bomb or
 * failure to the shared Game coroutines. m_bPlaying is the shared state every handler checks and
 * clears, so each started beat resolves once. When the timer fires, AnimComplete only sets a flag,
 * and LateUpdate then calls AnimCompleted, which reports a failure if the beat is still playing.
 * StopAnim is called before each new animation so only one set of spawned objects exists at a
 * time.
 */
using System;
using UnityEngine;

/// <summary>
/// 一个点击按钮
/// </summary>
public class BeatButton : MonoBehaviour
{
    #region 属性

    public GameObject m_PrefabAnimBeatNormal;
    public GameObject m_PrefabAnimBeatBomb;
    public GameObject m_PrefabAnimBeatGlide;
    public GameObject m_PrefabAnimBeatTime;
    public GameObject m_PrefabAnimBeatTimeTouch;
    public GameObject m_PrefabAnimBeatTimeSuccess;
    public GameObject m_PrefabAnimBeatTimeProgress;
    public GameObject m_PrefabAnimBeatFury;
    public GameObject m_PrefabAnimBeatFuryCount;
    public GameObject m_PrefabAnimBeatFurySuccess;
    public GameObject m_PrefabAnimBeatCut;
    public GameObject m_PrefabAnimBeatCutSuccess;

    public GameObject m_PrefabAnimBeatCool;
    public GameObject m_PrefabAnimBeatGreat;

    /// <summary>
    /// Selects which per-type handler every public entry point dispatches to; set in Start.
    /// </summary>
    private BeatType m_Type = BeatType.None;
    private Game m_Game;

    private PackedSprite m_psAnim;
    private PackedSprite m_psAnimProgress;
    private UILabel m_ulFuryCount;
    private UISprite m_usBK;
    private bool m_bPlaying = false;
    /// <summary>
    /// Beat lifetime in milliseconds; used both as the animation length and, divided by 1000, as
    /// the timeout delay.
    /// </summary>
    private int m_iTimeSpan;
    private int m_iScore;
    private bool m_bCrit;
    private int m_iCritScore;
    /// <summary>
    /// Its meaning depends on the type: a direction code for Glide and Cut (turned into an angle by
    /// GetTypeAngle), the required hold in milliseconds for Time, and the number of taps needed for
    /// Fury.
    /// </summary>
    private int m_iTypeValue;
    /// <summary>
    /// When true, a Normal hit is always scored as Cool, even inside the Great frame window or with
    /// m_bCrit set.
    /// </summary>
    private bool m_bNoGreate;
    /// <summary>
    /// Bonus added on top of whichever base score a handler picks.
    /// </summary>
    private int m_iAddScore = 0;
    /// <summary>
    /// Time at which a Time beat was pressed; -1 (reset in PlayTime) keeps StationaryTime from
    /// counting until a press happens.
    /// </summary>
    private float m_fTouchTime = -1;
    /// <summary>
    /// Set by the Invoke timer and consumed in LateUpdate, so timeout handling runs in the frame
    /// update rather than inside the timer callback.
    /// </summary>
    private bool m_bAnimComplete = false;
    /// <summary>
    /// Taps received so far by a Fury beat; reset to 0 in PlayFury.
    /// </summary>
    private int m_iTouchCount;

    private static Color m_clrNormal = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Highlight tint for the background while a touch is down or inside the button; m_clrNormal
    /// restores it.
    /// </summary>
    private static Color m_clrClick = new Color(0.2509804f, 0.6039216f, 0.8588235f, 1);

    /// <summary>
    /// Scale tween on the Fury counter, kept so a running tween can be disabled before the next
    /// pulse starts.
    /// </summary>
    private TweenScale ts;
    /// <summary>
    /// Start point of a Cut swipe, recorded on ClickDown or MoveIn and compared with the release
    /// point.
    /// </summary>
    private Vector2 m_vCutPos;

    public bool Playing
    {
        get
        {
            return m_bPlaying;
        }
    }

    #endregion

    #region Unity

    // Use this for initialization
    void Start()
    {
        // Start needs both lookups done before any touch event, because every handler uses m_Game
        // and every public entry point tints m_usBK.
        m_Game = Unitil.FindComponent<Game>("/UI Root (3D)");
        m_usBK = Unitil.FindChildTransformComponent<UISprite>(this.gameObject, "BK");
    }

    void LateUpdate()
    {
        // The flag is cleared before AnimCompleted runs so one timeout is handled once.
        if (m_bAnimComplete)
        {
            m_bAnimComplete = false;
            this.AnimCompleted();
        }
    }

    #endregion

    /// <summary>
    /// 初始化节拍
    /// </summary>
    public void Init()
    {
        // Removes any animation objects and pending timeout left from a previous beat and resets
        // the tint.
        this.StopAnim();
        this.m_usBK.color = m_clrNormal;
    }

    /// <summary>
    /// 启动一段节拍
    /// </summary>
    public void Start(BeatType Type, int iTypeValue, int iTimeSpan, int iScore, bool bCrit, int iCritScore, bool bNoGreate, int iAddScore)
    {
        // All public entry points take the same lock, so a start, a touch event and the timeout
        // handling run one at a time.
        lock (this)
        {
            m_Type = Type;
            m_iTypeValue = iTypeValue;
            m_iTimeSpan = iTimeSpan;
            m_iScore = iScore;
            m_bCrit = bCrit;
            m_iCritScore = iCritScore;
            m_bNoGreate = bNoGreate;
            m_iAddScore = iAddScore;
            // The previous beat's animation and its pending timeout must be cleared before the new
            // one is scheduled; otherwise an old timer could fail the new beat.
            this.StopAnim();

            m_bPlaying = true;
            if (m_Type == BeatType.Normal)
            {
                this.PlayNormal(m_iTimeSpan);
            }
            else if (m_Type == BeatType.Bomb)
            {
                this.PlayBomb(m_iTimeSpan);
            }
            else if (m_Type == BeatType.Glide)
            {
                this.PlayGlide(m_iTimeSpan);
            }
            else if (m_Type == BeatType.Time)
            {
                this.PlayTime(m_iTimeSpan);
            }
            else if (m_Type == BeatType.Fury)
            {
                this.PlayFury(m_iTimeSpan);
            }
            else if (m_Type == BeatType.Cut)
            {
                this.PlayCut(m_iTimeSpan);
            }
            else
            {
                // Any unlisted type is shown with the Normal animation, but the touch dispatchers
                // have no branch for it, so only the timeout can end it.
                this.PlayNormal(m_iTimeSpan);
            }
        }
    }

    /// <summary>
    /// 鼠标按下
    /// </summary>
    public void ClickDown(Vector2 vPos)
    {
        lock (this)
        {
            m_usBK.color = m_clrClick;

            // Touching an idle button counts as a miss and reports a Normal failure; the other
            // entry points just return when idle.
            if (!m_bPlaying)
            {
                StartCoroutine(m_Game.BeatFaild(BeatType.Normal));
                return;
            }

            if (m_Type == BeatType.Normal)
            {
                ClickDownNormal(vPos);
            }
            else if (m_Type == BeatType.Bomb)
            {
                ClickDownBomb(vPos);
            }
            else if (m_Type == BeatType.Glide)
            {
                ClickDownGlide(vPos);
            }
            else if (m_Type == BeatType.Time)
            {
                ClickDownTime(vPos);
            }
            else if (m_Type == BeatType.Fury)
            {
                ClickDownFury(vPos);
            }
            else if (m_Type == BeatType.Cut)
            {
                ClickDownCut(vPos);
            }
        }
    }

    /// <summary>
    /// 鼠标抬起
    /// </summary>
    public void ClickUp(Vector2 vPos)
    {
        lock (this)
        {
            m_usBK.color = m_clrNormal;

            if (!m_bPlaying) return;

            if (m_Type == BeatType.Normal)
            {
                ClickUpNormal(vPos);
            }
            else if (m_Type == BeatType.Bomb)
            {
                ClickUpBomb(vPos);
            }
            else if (m_Type == BeatType.Glide)
            {
                ClickUpGlide(vPos);
            }
            else if (m_Type == BeatType.Time)
            {
                ClickUpTime(vPos);
            }
            else if (m_Type == BeatType.Fury)
            {
                ClickUpFury(vPos);
            }
            else if (m_Type == BeatType.Cut)
            {
                ClickUpCut(vPos);
            }
        }
    }

    /// <summary>
    /// 鼠标移入
    /// </summary>
    public void MoveIn(Vector2 vPos)
    {
        lock (this)
        {
            m_usBK.color = m_clrClick;

            if (!m_bPlaying) return;

            if (m_Type == BeatType.Normal)
            {
                MoveInNormal(vPos);
            }
            else if (m_Type == BeatType.Bomb)
            {
                MoveInBomb(vPos);
            }
            else if (m_Type == BeatType.Glide)
            {
                MoveInGlide(vPos);
            }
            else if (m_Type == BeatType.Time)
            {
                MoveInTime(vPos);
            }
            else if (m_Type == BeatType.Fury)
            {
                MoveInFury(vPos);
            }
            else if (m_Type == BeatType.Cut)
            {
                MoveInCut(vPos);
            }
        }
    }

    /// <summary>
    /// 鼠标移出
    /// </summary>
    public void MoveOut(Vector2 vPos)
    {
        lock (this)
        {
            m_usBK.color = m_clrNormal;

            if (!m_bPlaying) return;

            if (m_Type == BeatType.Normal)
            {
                MoveOutNormal(vPos);
            }
            else if (m_Type == BeatType.Bomb)
            {
                MoveOutBomb(vPos);
            }
            else if (m_Type == BeatType.Glide)
            {
                MoveOutGlide(vPos);
            }
            else if (m_Type == BeatType.Time)
            {
                MoveOutTime(vPos);
            }
            else if (m_Type == BeatType.Fury)
            {
                MoveOutFury(vPos);
            }
            else if (m_Type == BeatType.Cut)
            {
                MoveOutCut(vPos);
            }
        }
    }

    /// <summary>
    /// 移动结束
    /// </summary>
    public void MoveEnd(Vector2 vPos)
    {
        lock (this)
        {
            m_usBK.color = m_clrNormal;

            if (!m_bPlaying) return;

            if (m_Type == BeatType.Normal)
            {
                MoveEndNormal(vPos);
            }
            else if (m_Type == BeatType.Bomb)
            {
                MoveEndBomb(vPos);
            }
            else if (m_Type == BeatType.Glide)
            {
                MoveEndGlide(vPos);
            }
            else if (m_Type == BeatType.Time)
            {
                MoveEndTime(vPos);
            }
            else if (m_Type == BeatType.Fury)
            {
                MoveEndFury(vPos);
            }
            else if (m_Type == BeatType.Cut)
            {
                MoveEndCut(vPos);
            }
        }
    }

    /// <summary>
    /// 检测没有动作
    /// </summary>
    public bool Stationary(Vector2 vPos)
    {
        lock (this)
        {
            // Only Bomb and Time can return true here; every other type treats a held touch as no
            // action.
            if (!m_bPlaying) return false;

            if (m_Type == BeatType.Normal) return StationaryNormal(vPos);
            else if (m_Type == BeatType.Bomb) return StationaryBomb(vPos);
            else if (m_Type == BeatType.Glide) return StationaryGlide(vPos);
            else if (m_Type == BeatType.Time) return StationaryTime(vPos);
            else if (m_Type == BeatType.Fury) return StationaryFury(vPos);
            else if (m_Type == BeatType.Cut) return StationaryCut(vPos);

            return false;
        }
    }

    #region 行为操作

    #region 普通

    private void PlayNormal(int iTimeSpan)
    {
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatNormal, iTimeSpan, 0, 0);
        // Timeout fires just after the animation ends, e.g. iTimeSpan 1500 gives 1.51 s; if the
        // beat is untouched by then, AnimCompleted reports a failure.
        Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
    }

    private void StopNormal()
    {
    }

    private bool StationaryNormal(Vector2 vPos)
    {
        return false;
    }

    private void ClickDownNormal(Vector2 vPos)
    {
        // The animation's current frame is read before StopAnim destroys it, because the frame
        // decides Great versus Cool.
        int iFrameCount = m_psAnim.GetCurAnim().GetCurPosition();

        m_bPlaying = false;
        StopAnim();

        bool bGreat = false;
        int iScore = 0;
        if (!m_bNoGreate)
        {
            // Frames 12 to 17 inclusive are the Great window; outside it m_bCrit alone decides.
            // Example: frame 14 gives Great and m_iCritScore, while frame 20 with m_bCrit false
            // gives Cool and m_iScore.
            if (iFrameCount >= 12 && iFrameCount <= 17)
            {
                bGreat = true;
            }
            else
            {
                bGreat = m_bCrit;
            }
        }
        else
        {
            bGreat = false;
        }

        if (bGreat)
        {
            m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatGreat, -1, 0, 0);
            iScore = m_iCritScore;
        }
        else
        {
            m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatCool, -1, 0, 0);
            iScore = m_iScore;
        }
        // Example: m_iScore 100 and m_iAddScore 20 report 120 for a Cool hit.
        iScore += m_iAddScore;
        StartCoroutine(m_Game.BeatSuccess(m_Type, vPos, bGreat, iScore, false));
    }

    private void ClickUpNormal(Vector2 vPos)
    {
    }

    private void MoveInNormal(Vector2 vPos)
    {
        // Sliding onto a Normal beat scores exactly like tapping it.
        ClickDownNormal(vPos);
    }

    private void MoveOutNormal(Vector2 vPos)
    {
    }

    private void MoveEndNormal(Vector2 vPos)
    {
    }

    #endregion

    #region 炸弹

    private void PlayBomb(int iTimeSpan)
    {
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatBomb, iTimeSpan, 0, 0);
        Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
    }

    private void StopBomb()
    {
    }

    private bool StationaryBomb(Vector2 vPos)
    {
        // Any contact with a live bomb, whether a held touch, a tap or sliding onto it, ends the
        // beat and reports it through BeatBomb.
        m_bPlaying = false;
        StopAnim();

        int iScore = 0;
        // The score is taken from m_bCrit, not from timing, and the bonus is then added.
        if (m_bCrit)
        {
            iScore = m_iCritScore;
        }
        else
        {
            iScore = m_iScore;
        }
        iScore += m_iAddScore;
        StartCoroutine(m_Game.BeatBomb(vPos, iScore));
        return true;
    }

    private void ClickDownBomb(Vector2 vPos)
    {
        StationaryBomb(vPos);
    }

    private void ClickUpBomb(Vector2 vPos)
    {
    }

    private void MoveInBomb(Vector2 vPos)
    {
        StationaryBomb(vPos);
    }

    private void MoveOutBomb(Vector2 vPos)
    {
    }

    private void MoveEndBomb(Vector2 vPos)
    {
    }

    #endregion

    #region 滑行

    private void PlayGlide(int iTimeSpan)
    {
        // The animation is rotated by the angle for the direction code in m_iTypeValue.
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatGlide, iTimeSpan, 0, Unitil.GetTypeAngle(m_iTypeValue));
        Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
    }

    private void StopGlide()
    {
    }

    private bool StationaryGlide(Vector2 vPos)
    {
        return false;
    }

    private void ClickDownGlide(Vector2 vPos)
    {
        // Tapping or releasing on a Glide beat fails it; only sliding out of the button succeeds.
        m_bPlaying = false;
        StopAnim();
        StartCoroutine(m_Game.BeatFaild(m_Type));
    }

    private void ClickUpGlide(Vector2 vPos)
    {
        m_bPlaying = false;
        StopAnim();
        StartCoroutine(m_Game.BeatFaild(m_Type));
    }

    private void MoveInGlide(Vector2 vPos)
    {
    }

    private void MoveOutGlide(Vector2 vPos)
    {
        m_bPlaying = false;
        StopAnim();
        // Success is reported at the button's own position rather than the touch point, with the
        // flat m_iScore plus bonus.
        StartCoroutine(m_Game.BeatSuccess(m_Type, gameObject.transform.position, false, m_iScore + m_iAddScore, true));
    }

    private void MoveEndGlide(Vector2 vPos)
    {
    }

    #endregion

    #region 长按

    private void PlayTime(int iTimeSpan)
    {
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatTime, iTimeSpan, 0, 0);
        Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
        // Reset so a held touch from before this beat is not counted.
        m_fTouchTime = -1;
    }

    private void StopTime()
    {
    }

    private bool StationaryTime(Vector2 vPos)
    {
        // No press recorded yet means no hold to measure.
        if (m_fTouchTime <= 0)
        {
            return false;
        }

        float fDis = Time.time - m_fTouchTime;

        Debug.Log("StationaryTime:" + fDis + " m_iTypeValue:" + m_iTypeValue);
        // The elapsed hold is converted to whole milliseconds and compared with the required hold.
        // Example: m_iTypeValue 800 and 0.85 s held gives 850 >= 800, which succeeds; 0.79 s gives
        // 790 and keeps waiting.
        if ((int)(fDis * 1000.0f) >= m_iTypeValue)
        {
            Debug.Log("StationaryTime Stop.");
            m_bPlaying = false;
            this.StopAnim();

            m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatTimeSuccess, -1, 0, 0);

            StartCoroutine(m_Game.BeatSuccess(m_Type, vPos, false, m_iScore + m_iAddScore, true));
            return true;
        }

        return false;
    }

    private void ClickDownTime(Vector2 vPos)
    {
        Debug.Log("ClickDownTime");
        // Pressing cancels the timeout, so from then on the beat ends only by holding long enough
        // or by releasing or leaving early.
        CancelInvoke("AnimComplete");
        StopAnim();
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatTimeTouch, -1, 0, 0);
        // A progress animation is started alongside the touch animation, with a length of twice
        // the required hold.
        m_psAnimProgress = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatTimeProgress, m_iTypeValue * 2, -1, 0);
        m_fTouchTime = Time.time;
    }

    private void ClickUpTime(Vector2 vPos)
    {
        Debug.Log("ClickUpTime");
        // Releasing goes through the same path as a timeout: if StationaryTime has not yet marked
        // success, AnimCompleted reports a failure.
        this.AnimComplete();
    }

    private void MoveInTime(Vector2 vPos)
    {
    }

    private void MoveOutTime(Vector2 vPos)
    {
        Debug.Log("MoveOutTime");
        // Sliding off a held Time beat counts like an early release.
        this.AnimComplete();
    }

    private void MoveEndTime(Vector2 vPos)
    {
    }

    #endregion

    #region 高速点击

    private void PlayFury(int iTimeSpan)
    {
        // The Fury animation is started with no length, so only the Invoke timer below limits the
        // beat.
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatFury, -1, 0, 0);
        m_ulFuryCount = Unitil.AddChild<UILabel>(gameObject, m_PrefabAnimBeatFuryCount, 0);
        // The counter label rests at scale 120 and shows how many taps are still needed.
        m_ulFuryCount.transform.localScale = new Vector3(120, 120, 1);
        m_ulFuryCount.text = m_iTypeValue.ToString();
        Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
        m_iTouchCount = 0;
    }

    private void StopFury()
    {
    }

    private bool StationaryFury(Vector2 vPos)
    {
        return false;
    }

    private void ClickDownFury(Vector2 vPos)
    {
        m_iTouchCount++;
        // Example: m_iTypeValue 5; after the third tap the label shows 2, and the fifth tap
        // succeeds.
        if (m_iTouchCount < m_iTypeValue)
        {
            m_ulFuryCount.text = (m_iTypeValue - m_iTouchCount).ToString();

            if (ts)
            {
                // The previous pulse is stopped so it does not fight the new one.
                ts.enabled = false;
            }
            // Each tap pops the label to 264 and eases it back to 120 over 0.7 s.
            m_ulFuryCount.transform.localScale = new Vector3(264, 264, 1);
            ts = TweenScale.Begin(m_ulFuryCount.gameObject, 0.7f, new Vector3(120, 120, 1));
            ts.method = UITweener.Method.EaseOut;
        }
        else
        {
            // The label is destroyed before StopAnim, and then the success animation is played.
            GameObject.DestroyObject(m_ulFuryCount.gameObject);
            m_bPlaying = false;
            this.StopAnim();
            m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatFurySuccess, -1, 0, 0);

            StartCoroutine(m_Game.BeatSuccess(m_Type, vPos, false, m_iScore + m_iAddScore, true));
        }
    }

    private void ClickUpFury(Vector2 vPos)
    {
    }

    private void MoveInFury(Vector2 vPos)
    {
    }

    private void MoveOutFury(Vector2 vPos)
    {
    }

    private void MoveEndFury(Vector2 vPos)
    {
    }

    #endregion

    #region 切水果

    private void PlayCut(int iTimeSpan)
    {
        if (m_psAnim != null)
        {
            m_psAnim.PlayAnim(0);
        }
        else
        {
            // The strike animation is rotated to show the direction the swipe is expected to
            // follow.
            m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatCut, iTimeSpan, 0, Unitil.GetTypeAngle(m_iTypeValue));
            Invoke("AnimComplete", (iTimeSpan / 1000f) + 0.01f);
        }
    }

    private void StopCut()
    {
    }

    private bool StationaryCut(Vector2 vPos)
    {
        return false;
    }

    private void ClickDownCut(Vector2 vPos)
    {
        m_vCutPos = vPos;
    }

    private void ClickUpCut(Vector2 vPos)
    {
        // A swipe is scored on release, on leaving the button or on the end of the move, whichever
        // comes first, because MoveOutCut and MoveEndCut also call here.
        m_bPlaying = false;
        StopAnim();

        // The swipe direction runs from the recorded start point to this point and is turned into
        // a direction code to compare with the required one.
        int iAngleType = Unitil.GetAngleType(Unitil.Angle(m_vCutPos, vPos));
        bool bRight = false;
        if (iAngleType == m_iTypeValue) bRight = true;

        float fScale = 1;
        // Example: m_iScore 100 and bonus 20 give 180 for a matching direction and 120 otherwise;
        // the cast drops any fraction.
        if (bRight)
        {
            fScale = 1.5f;
        }

        // The success animation is rotated to the direction actually swiped, not the required one.
        m_psAnim = Unitil.PlayAnim(gameObject, m_PrefabAnimBeatCutSuccess, -1, 0, Unitil.GetTypeAngle(iAngleType));
        StartCoroutine(m_Game.BeatSuccess(m_Type, vPos, false, (int)((m_iScore + m_iAddScore) * fScale), false));
    }

    private void MoveInCut(Vector2 vPos)
    {
        // Entering the button mid-drag starts the swipe from the entry point.
        m_vCutPos = vPos;
    }

    private void MoveOutCut(Vector2 vPos)
    {
        ClickUpCut(vPos);
    }

    private void MoveEndCut(Vector2 vPos)
    {
        ClickUpCut(vPos);
    }

    #endregion

    /// <summary>
    /// 停止
    /// </summary>
    private void StopAnim()
    {
        // The pending timeout is cancelled first so a beat ended by touch is not also failed
        // later.
        CancelInvoke("AnimComplete");
        if (m_psAnim != null)
        {
            m_psAnim.StopAnim();
            // m_psAnim is cleared after destruction, and later code checks for null before using
            // it.
            GameObject.DestroyObject(m_psAnim.gameObject);
            m_psAnim = null;
        }
        if (m_ulFuryCount != null)
        {
            GameObject.DestroyObject(m_ulFuryCount.gameObject);
        }
        if (m_psAnimProgress != null)
        {
            GameObject.DestroyObject(m_psAnimProgress.gameObject);
        }
    }

    /// <summary>
    /// 动画播放完成
    /// </summary>
    private void AnimComplete()
    {
        // Only a flag is set here; LateUpdate does the actual work.
        m_bAnimComplete = true;
    }

    /// <summary>
    /// Runs the timeout or early-release result: a beat still playing is failed, while one that
    /// already succeeded or failed returns at once.
    /// </summary>
    public void AnimCompleted()
    {
        lock (this)
        {
            if (!m_bPlaying) return;

            // The animation objects are removed before the failure is reported and m_bPlaying is
            // cleared.
            StopAnim();
            StartCoroutine(m_Game.BeatFaild(m_Type));
            m_bPlaying = false;

            if (m_Type == BeatType.Normal)
            {
                StopNormal();
            }
            else if (m_Type == BeatType.Bomb)
            {
                StopBomb();
            }
            else if (m_Type == BeatType.Glide)
            {
                StopGlide();
            }
            else if (m_Type == BeatType.Time)
            {
                StopTime();
            }
            else if (m_Type == BeatType.Fury)
            {
                StopFury();
            }
            else if (m_Type == BeatType.Cut)
            {
                StopCut();
            }
        }
    }

    #endregion
}
