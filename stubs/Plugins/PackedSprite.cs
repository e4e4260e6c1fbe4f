// Replacement of SpriteManager 2's PackedSprite / UVAnimation: a frame animation of frameCount frames at framerate frames per second.
using UnityEngine;

public class UVAnimation
{
    private PackedSprite m_Sprite;

    public UVAnimation(PackedSprite sprite)
    {
        m_Sprite = sprite;
    }

    // 当前帧号
    public int GetCurPosition()
    {
        return m_Sprite.CurFrame;
    }
}

public class PackedSprite : MonoBehaviour
{
    public int frameCount = 20;
    public float framerate = 20f;

    private bool m_bAnimating = false;
    private float m_fTime = 0f;

    public int CurFrame
    {
        get { return System.Math.Min((int)(m_fTime * framerate + 0.001f), frameCount - 1); }
    }

    void Update()
    {
        if (!m_bAnimating)
        {
            return;
        }
        m_fTime += Time.deltaTime;
        if (m_fTime * framerate + 0.001f >= frameCount)
        {
            m_bAnimating = false;
        }
    }

    // 从第0帧重新播放
    public void PlayAnim(int index)
    {
        // Ignores index, unlike SpriteManager 2, which plays the animation at that index; here the
        // one clip restarts.
        m_fTime = 0f;
        m_bAnimating = true;
    }

    public void StopAnim()
    {
        m_bAnimating = false;
    }

    public bool IsAnimating()
    {
        return m_bAnimating;
    }

    public UVAnimation GetCurAnim()
    {
        return new UVAnimation(this);
    }
}
