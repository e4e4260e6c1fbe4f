// Replacement of NGUI 2.x's tweens (as this game modified them): UITweener, TweenPosition, TweenScale, TweenColor,
// with this game's 5-argument Begin(go, duration, value, eventReceiver, callWhenFinished). Runs on real time.
using System;
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public GameObject eventReceiver;
    public string callWhenFinished;

    private bool m_bStarted = false;
    private bool m_bFresh = true;
    private float m_fWait = 0f;
    // 单调增加的进度, 按style折算成0..1
    private float m_fFactor = 0f;

    protected void OnEnable()
    {
        // 重新启用时丢弃停用期间的时间
        m_bFresh = true;
    }

    protected void Update()
    {
        float fDelta = UpdateRealTimeDelta();
        if (m_bFresh || !m_bStarted)
        {
            fDelta = 0f;
            m_bFresh = false;
        }
        if (!m_bStarted)
        {
            m_bStarted = true;
            m_fWait = delay;
        }
        if (m_fWait > 0f)
        {
            m_fWait -= fDelta;
            if (m_fWait > 0f)
            {
                return;
            }
            fDelta = -m_fWait;
            m_fWait = 0f;
        }
        m_fFactor += duration > 0f ? fDelta / duration : 1f;

        if (style == Style.Once)
        {
            if (m_fFactor >= 1f)
            {
                Sample(1f);
                enabled = false;
                if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                {
                    eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
                }
                return;
            }
            Sample(m_fFactor);
        }
        else if (style == Style.Loop)
        {
            Sample(m_fFactor - (float)Math.Floor(m_fFactor));
        }
        else
        {
            float f = m_fFactor - 2f * (float)Math.Floor(m_fFactor / 2f);
            Sample(f > 1f ? 2f - f : f);
        }
    }

    private void Sample(float f)
    {
        if (method == Method.EaseIn)
        {
            f = 1f - (float)Math.Sin(0.5 * Math.PI * (1f - f));
        }
        else if (method == Method.EaseOut)
        {
            f = (float)Math.Sin(0.5 * Math.PI * f);
        }
        else if (method == Method.EaseInOut)
        {
            f = f - (float)(Math.Sin(f * 2.0 * Math.PI) / (2.0 * Math.PI));
        }
        OnUpdate(f);
    }

    protected abstract void OnUpdate(float fFactor);

    protected static float Lerp(float a, float b, float f)
    {
        return a + (b - a) * f;
    }

    // 回到起点, 延时后重新播放
    public void Reset()
    {
        m_bStarted = false;
        m_fFactor = 0f;
        Sample(0f);
    }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent(typeof(T)) as T;
        }
        UITweener tw = comp;
        tw.m_bStarted = false;
        tw.m_fFactor = 0f;
        tw.delay = 0f;
        tw.style = Style.Once;
        tw.duration = duration;
        tw.eventReceiver = null;
        tw.callWhenFinished = null;
        tw.enabled = true;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float f)
    {
        transform.localPosition = new Vector3(Lerp(from.x, to.x, f), Lerp(from.y, to.y, f), Lerp(from.z, to.z, f));
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = go.transform.localPosition;
        comp.to = pos;
        return comp;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, GameObject eventReceiver, string callWhenFinished)
    {
        TweenPosition comp = Begin(go, duration, pos);
        comp.eventReceiver = eventReceiver;
        comp.callWhenFinished = callWhenFinished;
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = new Vector3(1f, 1f, 1f);
    public Vector3 to = new Vector3(1f, 1f, 1f);

    protected override void OnUpdate(float f)
    {
        transform.localScale = new Vector3(Lerp(from.x, to.x, f), Lerp(from.y, to.y, f), Lerp(from.z, to.z, f));
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        return comp;
    }
}

// 改变对象上widget的颜色, 没有widget时改renderer材质的颜色
public class TweenColor : UITweener
{
    public Color from = new Color(1f, 1f, 1f, 1f);
    public Color to = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// The widget is looked for only on this object, and lights are not handled. NGUI 2.x's
    /// TweenColor also takes a widget from the children and can tween a Light's colour.
    /// </summary>
    private Color Value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null)
            {
                return w.color;
            }
            return renderer != null ? renderer.material.color : to;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null)
            {
                w.color = value;
            }
            else if (renderer != null)
            {
                renderer.material.color = value;
            }
        }
    }

    protected override void OnUpdate(float f)
    {
        Value = new Color(Lerp(from.r, to.r, f), Lerp(from.g, to.g, f), Lerp(from.b, to.b, f), Lerp(from.a, to.a, f));
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.Value;
        comp.to = color;
        return comp;
    }

    public static TweenColor Begin(GameObject go, float duration, Color color, GameObject eventReceiver, string callWhenFinished)
    {
        TweenColor comp = Begin(go, duration, color);
        comp.eventReceiver = eventReceiver;
        comp.callWhenFinished = callWhenFinished;
        return comp;
    }
}
