/*
 * Bridges the Unity game to its Android host activity and sets up per-device configuration. Init
 * must run first: it fills the folder paths, device ID, UUID and derived key behind the read-only
 * properties, which stay empty strings until then. Every other public method looks up the
 * UnityPlayer's currentActivity on each call and invokes a Java method on it for dialogs, banner
 * placement, offers, interstitials, music playback, login and exit. On other platforms these calls
 * do nothing, the ad size getters return 0, and Init falls back to fixed folders on drive D.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

public class ConfAndroid
{
	/// <summary>
	/// Publisher ID, placement ID and size string, passed unchanged as the three arguments of the
	/// interstitial request in Domob1.
	/// </summary>
	private string PUBLISHER_ID="YOUR_PUBLISHER_ID";
	private string InterstitialPPID="YOUR_INTERSTITIAL_PLACEMENT_ID";
	private string INTERSITIAL_SIZE_300X250 = "300x250";//插屏
	
	/// <summary>
	/// These paths, IDs and the key stay empty until Init runs; if Init returns false early on
	/// Android, the folder paths and key are never filled.
	/// </summary>
	private string m_strPath = string.Empty;
	private string m_strPicPath = string.Empty;
	private string m_strTempPath = string.Empty;
	private string m_strDataPath = string.Empty;
	private string m_strGPYPath = string.Empty;
	private string m_strDevid = string.Empty;
	private string m_strUuid = string.Empty;
	private string m_strKey = string.Empty;
	public string Path
	{
		get { return m_strPath; }
	}

	public string PicPath
	{
		get { return m_strPicPath; }
	}

	public string TempPath
	{
		get { return m_strTempPath; }
	}

	public string DataPath
	{
		get { return m_strDataPath; }
	}

	public string GPYPath
	{
		get { return m_strGPYPath; }
	}

	public string Devid
	{
		get { return m_strDevid; }
	}
	
	public string Uuid
	{
		get { return m_strUuid; }
	}

	public string Key
	{
		get { return m_strKey; }
	}

	/// <summary>
	/// Returns false only when the Android activity reports an empty storage root; otherwise it
	/// fills all paths, replaces empty IDs with "None", derives the key and returns true.
	/// </summary>
	public bool Init()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			// Every bridge call in this class follows this pattern: fetch the current activity
			// from the UnityPlayer class, call into it, and dispose both Java references when the
			// using blocks end.
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					m_strPath = curActivity.Call<string>("getSDPath");
				}
			}

			if (m_strPath.Length <= 0)
			{
				return false;
			}
			// Each path copies the bare root before m_strPath gets its own suffix appended below;
			// reversing that order would build the other four paths inside the Musicbox folder.
			// The root is concatenated as returned, so it must already end with a separator.
			m_strPicPath = m_strPath;
			m_strTempPath = m_strPath;
			m_strDataPath = m_strPath;
			m_strGPYPath = m_strPath;
			m_strPath += "MiteNo/Musicbox/";
			m_strPicPath += "MiteNo/Pic/";
			m_strTempPath += "MiteNo/Temp/";
			m_strDataPath += "MiteNo/Data/";
			m_strGPYPath += "MiteNo/GPY/";
		}
		else
		{
			// On other platforms the folders are fixed absolute Windows paths and are created
			// here; the Android branch creates none of them.
			m_strPath = "D:\\MiteNo\\Musicbox\\";
			m_strPicPath = "D:\\MiteNo\\Pic\\";
			m_strTempPath = "D:\\MiteNo\\Temp\\";
			m_strDataPath = "D:\\MiteNo\\Data\\";
			m_strGPYPath = "D:\\MiteNo\\GPY\\";
			Directory.CreateDirectory(m_strPath);
			Directory.CreateDirectory(m_strPicPath);
			Directory.CreateDirectory(m_strTempPath);
			Directory.CreateDirectory(m_strDataPath);
			Directory.CreateDirectory(m_strGPYPath);
		}

		// Marker files go only into the Musicbox and Temp folders, and any failure is swallowed so
		// Init still goes on to build the key.
		try
		{
			InitNomedia(m_strPath);
			InitNomedia(m_strTempPath);
		}
		catch
		{
		}

		// Empty IDs become "None" so the key input always has a value for each part; on other
		// platforms both lookups return empty, so the key there is computed from "None" twice.
		m_strDevid = GetDevID();
		if (m_strDevid.Length == 0)
		{	
			m_strDevid = "None";
		}
		m_strUuid = GetUuid();
		if (m_strUuid.Length == 0)
		{	
			m_strUuid = "None";
		}
		
		// The key is the MD5 of this fixed prefix plus device ID and UUID, encoded with the
		// platform default code page. ToString(hash, 7, 8) takes bytes 7 through 14 of the 16-byte
		// digest as dash-separated hex, for example "0A-1B-2C-3D-4E-5F-60-71" (23 chars), and
		// removing the dashes leaves 16 uppercase hex characters.
		string strKey = "NoneV2#~*V1.4" + m_strDevid + m_strUuid;
		MD5CryptoServiceProvider sa1  = new MD5CryptoServiceProvider();
		string strKeyMD5 = BitConverter.ToString(sa1.ComputeHash(Encoding.Default.GetBytes(strKey)), 7, 8).ToUpper();
		m_strKey = strKeyMD5.Replace("-", string.Empty);
		// The 16-character key is also stored as 16 UTF-8 bytes in ConfData.m_bytKey for code
		// outside this class.
		ConfData.m_bytKey = UTF8Encoding.UTF8.GetBytes(m_strKey);
		
		return true;
	}

	/// <summary>
	/// Creates an empty .nomedia file in the folder; strPath must end with a separator because the
	/// file name is appended directly. An existing file is left alone, and creation errors such as
	/// a missing folder are ignored.
	/// </summary>
	private void InitNomedia(string strPath)
	{
		string strFile = strPath + ".nomedia";
		if (File.Exists(strFile))
		{
			return;
		}

		try
		{
			FileStream fm = new FileStream(strFile, FileMode.Create);
			fm.Write(new byte[0], 0, 0);
			fm.Close();
		}
		catch
		{
		}
	}
	
	// 显示信息
	public void ShowInfo(string strTitle, string strInfo, string strButton)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Title, message and button text go to the Java ShowInfo method in that order.
					curActivity.Call("ShowInfo", strTitle, strInfo, strButton);
				}
			}
		}
	}
	
	// 启用广告
	public void SetAdVisible()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Banner visibility is switched by two separate no-argument calls,
					// setAdVisible here and setAdInvisible below.
					curActivity.Call("setAdVisible");
				}
			}
		}
	}
	
	// 隐藏广告
	public void SetAdInvisible()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("setAdInvisible");
				}
			}
		}
	}
	
	//QQ登录
	public void QQLogin()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// The activity object is passed as the argument to its own LoginAndSend method.
				curActivity.Call("LoginAndSend", curActivity);
			}
		}
	}
	
	//设置广告的位置
	public void SetAdPos(int l, int t, int w, int h)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// The four values are forwarded unchanged in the same order, with no range
					// checks on this side.
					curActivity.Call("setAdPos", l, t, w, h);
				}
			}
		}
	}
	
	//获得广告栏的宽度
	public int GetAdWidth()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					return curActivity.Call<int>("getAdWidth");
				}
			}				
		}
		
		// On any other platform the width falls through to 0, and GetAdHeight below does the same,
		// so layout code sees a zero-sized banner there.
		return 0;
	}
	
	//获得广告栏的高度
	public int GetAdHeight()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					return curActivity.Call<int>("getAdHeight");
				}
			}				
		}
		
		return 0;
	}
	
	//显示所有的订单信息
	public void showAdsOffers()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Calls the Java method named application, not one named after this wrapper;
					// showAdsOffersOnly below calls applicationOnly.
					curActivity.Call("application");
				}
			}	
		}		
	}
	
	//显示下载量订单
	public void showAdsOffersOnly()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("applicationOnly");
				}
			}	
		}		
	}
	
	// 获取设备ID
	private string GetDevID()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Whatever string the activity returns is passed through; Init turns an empty
					// result into "None".
					return curActivity.Call<string>("getDevID");
				}
			}
		}

		return string.Empty;
	}
	
	// 获取手机特征码
	private string GetUuid()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Like GetDevID, an empty result here is replaced with "None" by Init before
					// it enters the key.
					return curActivity.Call<string>("getUuid");
				}
			}
		}
		
		return string.Empty;
	}
	
	// 初始化播放器
	public void InitMusic(string strFile)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Only this playback call sends a file path; PlayMusic, PauseMusic,
					// RestartMusic and StopMusic send no arguments.
					curActivity.Call("InitMusic", strFile);
				}
			}
		}
	}
	
	//启动播放器
	public void PlayMusic()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("PlayMusic");
				}
			}
		}
	}
	
	//暂停播放器
	public void PauseMusic()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("PauseMusic");
				}
			}
		}
	}
	
	//重新开始播放
	public void RestartMusic()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("RestartMusic");
				}
			}
		}
	}
	
	//停止播放器
	public void StopMusic()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					curActivity.Call("StopMusic");
				}
			}
		}
	}
	
	//退出游戏
	public void U3DExit()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Only the Java method is invoked; nothing on the Unity side is stopped or
					// released here.
					curActivity.Call("U3DExit");
				}
			}
		}
	}
	
	// 打开广告
	public void getRequst(bool isAdd)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// The flag is forwarded as a Java boolean to the activity method of the same
					// name.
					curActivity.Call("getRequst", isAdd);
				}
			}
		}
	}
	
	public void Adeasou()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Adeasou invokes the activity's showPoster method with no arguments.
					curActivity.Call("showPoster");
				}
			}
		}
	}
	
	//插屏
	public void Domob1()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject curActivity = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Sends the three identifier fields declared at the top of the class, in
					// publisher, placement, size order.
					curActivity.Call("addInterstitialAd",PUBLISHER_ID,InterstitialPPID,INTERSITIAL_SIZE_300X250);
				}
			}
		}
	}
	//插屏监听
	private void onInterstitialAdReady() {}
	private void onLandingPageOpen() {}
	private void onLandingPageClose() {}
	private void onInterstitialAdPresent() {}
	private void onInterstitialAdDismiss() {}
	private void onInterstitialAdFailed() {}
	private void onInterstitialAdLeaveApplication() {}
	private void onInterstitialAdClicked() {}
}
