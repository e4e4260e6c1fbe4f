/*
 * Shows a floating score label that rises, fades and then destroys itself. Move sets the text,
 * colour and size, then schedules OnMove and OnColor. OnMove's tween calls OnMoveFinished when it
 * ends, and that removes the object.
 */
using System.Security.Cryptography;

using UnityEngine;

public class AddScore : MonoBehaviour 
{
	public Color m_clrStar;
	public Color m_clrBoom;

	/// <summary>
	/// Total display time in seconds. Move sets it before the Invoke calls and the OnMove tween
	/// that read it.
	/// </summary>
	private float m_fTimeShwow = 0f;

	public void Move(int iScore, bool bCrit)
	{
		UILabel uiLabelScore = GetComponent<UILabel>();
		// Negative scores already carry a minus sign from ToString, so only zero or positive
		// scores get an explicit "+".
		if (iScore >= 0)
		{
			uiLabelScore.text = "+" + iScore;
			uiLabelScore.color = m_clrStar;
		}
		else
		{
			uiLabelScore.text = iScore.ToString();
			uiLabelScore.color = m_clrBoom;
		}

		if (bCrit)
		{
			transform.localScale = new Vector3(64.4f, 45.7f, 1.0f);
			m_fTimeShwow = 1.0f;
		}
		else
		{
			transform.localScale = new Vector3(46.0f, 32.8f, 1.0f);
			m_fTimeShwow = 0.8f;
		}

		Invoke("OnMove", 0.15f);
		// For a crit, the fade starts at 1.0 - 0.6 = 0.4 s and the rise ends at 0.15 + 0.85 = 1.0
		// s. Otherwise these are 0.2 s and 0.8 s, so the fade always begins before the object is
		// destroyed.
		Invoke("OnColor", m_fTimeShwow - 0.6f);
		
		TweenScale.Begin(gameObject, 0.4f, new Vector3(transform.localScale.x, transform.localScale.y * 1.4f, transform.localScale.z));
	}

	public void OnMove()
	{
		TweenPosition.Begin(gameObject, m_fTimeShwow - 0.15f, new Vector3(transform.localPosition.x, transform.localPosition.y + 45.0f, transform.localPosition.z), gameObject, "OnMoveFinished");
	}
	
	public void OnColor()
	{
		UILabel uiLabelScore = GetComponent<UILabel>();
		TweenColor.Begin(gameObject, 0.2f, new Color(uiLabelScore.color.r, uiLabelScore.color.g, uiLabelScore.color.b, 0.2f));
	}

	public void OnMoveFinished()
	{
		DestroyObject(gameObject);
	}
}
