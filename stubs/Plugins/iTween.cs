// Replacement of iTween (Bob Berkebile): Hash and MoveTo of the local position with "position", "time" and "delay".
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves at constant speed after the delay, unlike iTween's MoveTo, which eases by default and
/// moves in world space unless "islocal" is true.
/// </summary>
public class iTween : MonoBehaviour
{
    private Vector3 m_vFrom;
    private Vector3 m_vTo;
    private float m_fTime;
    private float m_fDelay;
    private float m_fElapsed = 0f;
    private bool m_bRunning = false;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable ht = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            ht[args[i]] = args[i + 1];
        }
        return ht;
    }

    // 每次调用加一个独立的iTween组件, 延时后从当时位置移到position
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween it = target.AddComponent(typeof(iTween)) as iTween;
        it.m_vTo = (Vector3)args["position"];
        it.m_fTime = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        it.m_fDelay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
    }

    void Update()
    {
        m_fElapsed += Time.deltaTime;
        if (!m_bRunning)
        {
            if (m_fElapsed < m_fDelay)
            {
                return;
            }
            m_bRunning = true;
            m_fElapsed -= m_fDelay;
            m_vFrom = transform.localPosition;
        }
        float f = m_fTime > 0f ? Mathf.Clamp01(m_fElapsed / m_fTime) : 1f;
        transform.localPosition = new Vector3(m_vFrom.x + (m_vTo.x - m_vFrom.x) * f, m_vFrom.y + (m_vTo.y - m_vFrom.y) * f, m_vFrom.z + (m_vTo.z - m_vFrom.z) * f);
        if (f >= 1f)
        {
            enabled = false;
            Destroy(this);
        }
    }
}
