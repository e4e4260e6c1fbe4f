// Replacement of FingerGestures 2.x: the singleton and its nine static per-finger events, fed by the start program's Down/Move/Up.
using UnityEngine;

public abstract class FingerGestures : MonoBehaviour
{
    public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos, float timeHeldDown);
    public delegate void FingerDragBeginEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 startPos);
    public delegate void FingerDragMoveEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 delta);
    public delegate void FingerDragEndEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerMoveEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerStationaryEventHandler(int fingerIndex, Vector2 fingerPos, float elapsedTime);

    public static event FingerDownEventHandler OnFingerDown;
    public static event FingerUpEventHandler OnFingerUp;
    public static event FingerDragBeginEventHandler OnFingerDragBegin;
    public static event FingerDragMoveEventHandler OnFingerDragMove;
    public static event FingerDragEndEventHandler OnFingerDragEnd;
    public static event FingerMoveEventHandler OnFingerMoveBegin;
    public static event FingerMoveEventHandler OnFingerMove;
    public static event FingerMoveEventHandler OnFingerMoveEnd;
    public static event FingerStationaryEventHandler OnFingerStationary;

    private static FingerGestures m_Instance;

    public static FingerGestures Instance
    {
        get { return m_Instance; }
    }

    public abstract int MaxFingers { get; }

    // 每个手指的状态
    private class Finger
    {
        public bool m_bDown;
        public bool m_bMoved;       // 按下后移动过
        public bool m_bMovedFrame;  // 本帧移动过
        public Vector2 m_vPos;
        public Vector2 m_vStart;
        public float m_fDownTime;
        public float m_fStillTime;
    }

    private Finger[] m_Fingers;
    private System.Collections.Generic.List<System.Action> m_Input = new System.Collections.Generic.List<System.Action>();

    protected void Awake()
    {
        m_Instance = this;
    }

    private Finger Get(int finger)
    {
        if (m_Fingers == null)
        {
            m_Fingers = new Finger[MaxFingers];
            for (int i = 0; i < m_Fingers.Length; ++i)
            {
                m_Fingers[i] = new Finger();
            }
        }
        return finger >= 0 && finger < m_Fingers.Length ? m_Fingers[finger] : null;
    }

    // 入口: 输入先排队, 在本对象的 Update 里发出 (如真插件在帧内读触摸)
    public void Down(int finger, Vector2 pos) { m_Input.Add(() => FingerDown(finger, pos)); }
    public void Move(int finger, Vector2 pos) { m_Input.Add(() => FingerMove(finger, pos)); }
    public void Up(int finger, Vector2 pos) { m_Input.Add(() => FingerUp(finger, pos)); }

    private void FingerDown(int finger, Vector2 pos)
    {
        Finger f = Get(finger);
        if (f == null || f.m_bDown)
        {
            return;
        }
        f.m_bDown = true;
        f.m_bMoved = false;
        f.m_bMovedFrame = true;
        f.m_vPos = pos;
        f.m_vStart = pos;
        f.m_fDownTime = Time.time;
        f.m_fStillTime = Time.time;
        if (OnFingerDown != null) OnFingerDown(finger, pos);
    }

    private void FingerMove(int finger, Vector2 pos)
    {
        Finger f = Get(finger);
        if (f == null || !f.m_bDown)
        {
            return;
        }
        Vector2 delta = new Vector2(pos.x - f.m_vPos.x, pos.y - f.m_vPos.y);
        f.m_vPos = pos;
        f.m_bMovedFrame = true;
        f.m_fStillTime = Time.time;
        if (!f.m_bMoved)
        {
            f.m_bMoved = true;
            if (OnFingerMoveBegin != null) OnFingerMoveBegin(finger, pos);
            if (OnFingerDragBegin != null) OnFingerDragBegin(finger, pos, f.m_vStart);
        }
        if (OnFingerMove != null) OnFingerMove(finger, pos);
        if (OnFingerDragMove != null) OnFingerDragMove(finger, pos, delta);
    }

    private void FingerUp(int finger, Vector2 pos)
    {
        Finger f = Get(finger);
        if (f == null || !f.m_bDown)
        {
            return;
        }
        f.m_bDown = false;
        f.m_vPos = pos;
        if (f.m_bMoved)
        {
            if (OnFingerMoveEnd != null) OnFingerMoveEnd(finger, pos);
            if (OnFingerDragEnd != null) OnFingerDragEnd(finger, pos);
        }
        if (OnFingerUp != null) OnFingerUp(finger, pos, Time.time - f.m_fDownTime);
    }

    // 按住不动的手指每帧发 OnFingerStationary
    protected void Update()
    {
        System.Action[] input = m_Input.ToArray();
        m_Input.Clear();
        foreach (System.Action a in input)
        {
            a();
        }
        if (m_Fingers == null)
        {
            return;
        }
        for (int i = 0; i < m_Fingers.Length; ++i)
        {
            Finger f = m_Fingers[i];
            if (f.m_bDown && !f.m_bMovedFrame && OnFingerStationary != null)
            {
                OnFingerStationary(i, f.m_vPos, Time.time - f.m_fStillTime);
            }
            f.m_bMovedFrame = false;
        }
    }
}

public class TouchScreenGestures : FingerGestures
{
    public override int MaxFingers
    {
        get { return 5; }
    }
}
