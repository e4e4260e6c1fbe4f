/*
 * Starts a ping-pong, ease-in-out color tween on each listed object, using the from and to colors
 * at the same index, so both color arrays need at least as many entries as the object array.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TweenColorForObects : MonoBehaviour {
    public GameObject[] m_TweenColorObj;
    public Color[] from;
    public Color[] to;
    public float m_time = 0.7f;

    void Start()
    {
        StartTweens();
    }

    void StartTweens()
    {
        for (int i = 0; i < m_TweenColorObj.Length; i++)
        {
            TweenColor tcScore = UITweener.Begin<TweenColor>(m_TweenColorObj[i], m_time);
            tcScore.from = from[i];
            tcScore.to = to[i];
            tcScore.style = UITweener.Style.PingPong;
            tcScore.method = UITweener.Method.EaseInOut;
        }
    }
}
