/*
 * Plays a looping frame animation on a UITexture: Awake loads m_TextureLen textures from a
 * Resources folder named after m_sPath, and Update shows the frame for the current time.
 */
using UnityEngine;

public class Anim : MonoBehaviour {
	public int m_TextureLen = 50;
	public animPath m_sPath;
	public enum animPath
	{
		AnimColorMove,
		AnimWordMove,
		AnimLight
	};
	public bool isFixScale = true;
	public int framesPerSecond = 24;
	
	private int m_iFrameCount;
	
	private UITexture m_uiTex;
	
	private Texture[] frames;
		
	void Awake()
	{
		frames = new Texture[m_TextureLen];
		for (int i = 0; i < m_TextureLen; i++)
		{
			frames[i] = Resources.Load(m_sPath.ToString() + "/" + (i + 1).ToString("d5"), typeof(Texture)) as Texture;
		}
		m_uiTex = (UITexture)gameObject.GetComponent(typeof(UITexture));
	}

	void Update()
	{
		// At 24 fps with 50 frames, 2.5 s gives 60 % 50 = frame 10; the texture is only reassigned
		// when the index changes.
		int index = (int)(Time.time * framesPerSecond) % frames.Length;
		
		if(m_iFrameCount != index)
		{
			m_iFrameCount = index;
			m_uiTex.material.mainTexture = frames[index];
			if (isFixScale) {
				m_uiTex.MakePixelPerfectPer(1f,1f);
			}
		}		
	}
}
