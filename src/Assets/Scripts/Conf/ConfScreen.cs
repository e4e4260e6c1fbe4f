/*
 * Picks the main camera's orthographic size and vertical offset for the current screen and keeps
 * them in static fields, which InitCamera then applies to Camera.main. A positive
 * Global_OrthographicSize saved in PlayerPrefs takes priority, along with its saved Y. Otherwise
 * exact resolutions map to fixed sizes, and any unlisted resolution gets 265.
 */
using System.Security.Cryptography;

using UnityEngine;

public class ConfScreen
{
	public static int m_iOrthographicSize = 240;
	/// <summary>
	/// Only the saved override and the 1280x752 and 1024x552 branches assign this; others keep its
	/// current value.
	/// </summary>
	public static float m_fY = 0f;

	public ConfScreen()
	{
		Debug.Log("---- Screen.width=" + Screen.width + " Screen.height=" + Screen.height);
		int iOrthographicSize = PlayerPrefs.GetInt("Global_OrthographicSize", 0);
		Debug.Log("iOrthographicSize=" + iOrthographicSize);
		if (iOrthographicSize > 0)
		{
			m_iOrthographicSize = iOrthographicSize;
			m_fY = PlayerPrefs.GetFloat("Global_OrthographicY", 0f);
		}
		else if (Screen.width == 1280 && Screen.height == 800)
		{
			m_iOrthographicSize = 265;
		}
		else if (Screen.width == 1280 && Screen.height == 752)
		{
			m_fY = 4f;
			m_iOrthographicSize = 250;
		}
		else if (Screen.width == 1280 && Screen.height == 736)
		{
			m_iOrthographicSize = 245;
		}
		else if (Screen.width == 1280 && Screen.height == 720)
		{
			m_iOrthographicSize = 240;
		}
		else if (Screen.width == 1024 && Screen.height == 768)
		{
			m_iOrthographicSize = 295;
		}
		else if (Screen.width == 1024 && Screen.height == 552)
		{
			m_iOrthographicSize = 230;
			m_fY = -10f;
		}
		else if (Screen.width == 1024 && Screen.height == 600)
		{
			m_iOrthographicSize = 250;
		}
		else if (Screen.width == 960 && Screen.height == 540)
		{
			m_iOrthographicSize = 240;
		}
		else if (Screen.width == 854 && Screen.height == 480)
		{
			m_iOrthographicSize = 240;
        }
		else if (Screen.width == 800 && Screen.height == 600)
		{
			m_iOrthographicSize = 300;
		}
		else if (Screen.width == 800 && Screen.height == 480)
		{
			m_iOrthographicSize = 256;
		}
		else
		{
			m_iOrthographicSize = 265;
		}
		
		// This runs after the override too, so an 800x480 screen always ends at 256.
		if (Screen.width == 800 && Screen.height == 480)
		{
			m_iOrthographicSize = 256;
		}		
	}

	public void InitCamera()
	{
		Camera.main.orthographicSize = m_iOrthographicSize;
		// Only y changes from the computed values; x is reset to 0 and z keeps the camera's depth.
		Camera.main.transform.localPosition = new Vector3(0, m_fY, Camera.main.transform.localPosition.z);
	}
}
