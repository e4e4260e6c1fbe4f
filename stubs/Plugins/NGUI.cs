// Replacement of NGUI 2.x (as this game modified it): widgets, panel, draggable panel, camera touch, button message, grid, slider, tools, math, IgnoreTimeScale.
// Own code written from the game's callers; old NGUI convention: a widget's localScale is its pixel size, pivot at its centre.
using UnityEngine;

// 忽略timeScale的基类: 返回上次调用以来的真实时间
public class IgnoreTimeScale : MonoBehaviour
{
    private float m_fLastRealTime;
    private bool m_bTimeStarted = false;

    protected float UpdateRealTimeDelta()
    {
        float fNow = Time.realtimeSinceStartup;
        float fDelta = m_bTimeStarted ? fNow - m_fLastRealTime : 0f;
        m_bTimeStarted = true;
        m_fLastRealTime = fNow;
        return fDelta;
    }
}

public abstract class UIWidget : MonoBehaviour
{
    protected Color m_Color = new Color(1f, 1f, 1f, 1f);

    public Color color
    {
        get { return m_Color; }
        set { m_Color = value; }
    }

    public virtual Material material
    {
        get { return null; }
    }

    /// <summary>
    /// Does nothing in this stub, whereas NGUI 2.x's UIWidget.MakePixelPerfect rounds the widget's
    /// local position and scale to whole pixels.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
    }

    // 本游戏的扩展: 像素对齐后按比例缩放 (没有图集时只保留当前大小)
    public virtual void MakePixelPerfectPer(float fx, float fy)
    {
        MakePixelPerfect();
    }
}

public class UISprite : UIWidget
{
    private string m_strSpriteName = "";

    public string spriteName
    {
        get { return m_strSpriteName; }
        set { m_strSpriteName = value; }
    }
}

public class UISlicedSprite : UISprite
{
}

public class UILabel : UIWidget
{
    private string m_strText = "";

    public string text
    {
        get { return m_strText; }
        set { m_strText = value; }
    }
}

public class UITexture : UIWidget
{
    // 每个实例自己的材质, 复制对象时不复制 (NonSerialized)
    [System.NonSerialized]
    private Material m_Material;

    public override Material material
    {
        get
        {
            if (m_Material == null)
            {
                m_Material = new Material();
            }
            return m_Material;
        }
    }

    public override void MakePixelPerfect()
    {
        MakePixelPerfectPer(1f, 1f);
    }

    public override void MakePixelPerfectPer(float fx, float fy)
    {
        Texture tex = material.mainTexture;
        if (tex != null)
        {
            transform.localScale = new Vector3(tex.width * fx, tex.height * fy, 1f);
        }
    }
}

public class UIPanel : MonoBehaviour
{
    // x,y 中心; z,w 大小
    public Vector4 m_vClipRange;

    public Vector4 clipRange
    {
        get { return m_vClipRange; }
        set { m_vClipRange = value; }
    }

    // 把[min,max]内容矩形移进裁剪矩形所需的偏移 (内容比裁剪区大时对齐边缘)
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 cr = m_vClipRange;
        return new Vector3(Constrain(min.x, max.x, cr.x - cr.z * 0.5f, cr.x + cr.z * 0.5f),
            Constrain(min.y, max.y, cr.y - cr.w * 0.5f, cr.y + cr.w * 0.5f), 0f);
    }

    private static float Constrain(float fMin, float fMax, float fAreaMin, float fAreaMax)
    {
        float fDiff = (fMax - fMin) - (fAreaMax - fAreaMin);
        if (fDiff > 0f)
        {
            fAreaMin -= fDiff;
            fAreaMax += fDiff;
        }
        float fOffset = 0f;
        if (fMin < fAreaMin)
        {
            fOffset += fAreaMin - fMin;
        }
        if (fMax > fAreaMax)
        {
            fOffset -= fMax - fAreaMax;
        }
        return fOffset;
    }
}

public static class NGUIMath
{
    // child下所有激活的widget在root本地空间中的包围盒
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        float[] box = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
        AddWidgets(root, child, box);
        if (box[0] > box[3])
        {
            return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
        }
        return new Bounds(new Vector3((box[0] + box[3]) * 0.5f, (box[1] + box[4]) * 0.5f, (box[2] + box[5]) * 0.5f),
            new Vector3(box[3] - box[0], box[4] - box[1], box[5] - box[2]));
    }

    private static void AddWidgets(Transform root, Transform t, float[] box)
    {
        if (!t.gameObject.active)
        {
            return;
        }
        if (t.GetComponent<UIWidget>() != null)
        {
            AddPoint(root, t, -0.5f, -0.5f, box);
            AddPoint(root, t, 0.5f, 0.5f, box);
        }
        for (int i = 0; i < t.childCount; ++i)
        {
            AddWidgets(root, t.GetChild(i), box);
        }
    }

    /// <summary>
    /// Uses only local position and scale and ignores rotation, unlike NGUI, which transforms the
    /// corners through the full transform matrices.
    /// </summary>
    private static void AddPoint(Transform root, Transform t, float x, float y, float[] box)
    {
        float z = 0f;
        for (; t != null && t != root; t = t.parent)
        {
            Vector3 s = t.localScale;
            Vector3 p = t.localPosition;
            x = p.x + x * s.x;
            y = p.y + y * s.y;
            z = p.z + z * s.z;
        }
        box[0] = System.Math.Min(box[0], x); box[1] = System.Math.Min(box[1], y); box[2] = System.Math.Min(box[2], z);
        box[3] = System.Math.Max(box[3], x); box[4] = System.Math.Max(box[4], y); box[5] = System.Math.Max(box[5], z);
    }
}

// 本游戏修改过的可拖动面板: MoveRelative/Moveed为虚函数, 成员为protected
public class UIDraggablePanel : IgnoreTimeScale
{
    public Vector3 scale = new Vector3(0f, 1f, 0f);

    protected Transform mTrans;
    protected UIPanel mPanel;
    protected Bounds mBounds;

    private bool m_bCalculatedBounds = false;
    private bool m_bPressed = false;
    private bool m_bDragged = false;

    protected void Awake()
    {
        mTrans = transform;
        mPanel = GetComponent<UIPanel>();
    }

    public Bounds bounds
    {
        get
        {
            if (!m_bCalculatedBounds)
            {
                m_bCalculatedBounds = true;
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
            }
            return mBounds;
        }
    }

    protected virtual void MoveRelative(Vector3 relative)
    {
        mTrans.localPosition += relative;
        Vector4 cr = mPanel.clipRange;
        cr.x -= relative.x;
        cr.y -= relative.y;
        mPanel.clipRange = cr;
    }

    // 移动完成时调用
    protected virtual void Moveed()
    {
    }

    // 入口: 按下/松开 (松开时若拖动过则调用Moveed)
    public void Press(bool bPressed)
    {
        if (!enabled)
        {
            m_bPressed = false;
            return;
        }
        if (bPressed)
        {
            m_bPressed = true;
            m_bDragged = false;
        }
        else if (m_bPressed)
        {
            m_bPressed = false;
            if (m_bDragged)
            {
                m_bDragged = false;
                Moveed();
            }
        }
    }

    // 入口: 拖动(屏幕像素), 投影到滚动轴上
    public void Drag(Vector2 delta)
    {
        if (!enabled || !m_bPressed)
        {
            return;
        }
        m_bDragged = true;
        // This stub moves the panel at once by delta times scale, with no momentum and no pull
        // back inside the bounds, both of which NGUI's UIDraggablePanel has.
        MoveRelative(new Vector3(delta.x * scale.x, delta.y * scale.y, 0f));
    }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 totalDelta;
    }

    public static MouseOrTouch currentTouch = new MouseOrTouch();
}

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject go = target != null ? target : gameObject;
        go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIGrid : MonoBehaviour
{
    public bool repositionNow;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    void Update()
    {
        if (!repositionNow)
        {
            return;
        }
        repositionNow = false;
        int x = 0;
        int y = 0;
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!child.gameObject.active)
            {
                continue;
            }
            child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}

public class UISlider : IgnoreTimeScale
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";

    private float m_fValue = 1f;

    public float sliderValue
    {
        get { return m_fValue; }
        set
        {
            // Sends the message on every set, even when the value does not change, and moves no
            // foreground or thumb; NGUI's UISlider notifies only when the stepped value changes.
            m_fValue = Mathf.Clamp01(value);
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, m_fValue, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

public static class NGUITools
{
    // 在AudioListener所在对象的AudioSource上播放
    public static AudioSource PlaySound(AudioClip clip)
    {
        if (clip == null)
        {
            return null;
        }
        AudioListener listener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
        if (listener == null)
        {
            return null;
        }
        AudioSource source = listener.GetComponent<AudioSource>();
        if (source == null)
        {
            source = listener.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        }
        // This stub replaces the clip and plays it, cutting any sound still playing, and returns
        // null when no listener exists. NGUI plays the clip with PlayOneShot and adds a listener
        // to a camera when none is found.
        source.clip = clip;
        source.Play();
        return source;
    }

    public static WWW OpenURL(string url)
    {
        try
        {
            return new WWW(url);
        }
        catch
        {
            return null;
        }
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T comp = t.gameObject.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            // NGUI's AddChild also resets the rotation, sets the scale to one and copies the
            // parent's layer; this stub sets only the position.
            go.transform.parent = parent.transform;
            go.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
        return go;
    }
}
