/*
 * Shows a purchase dialog for one store item, picks its message and buttons from the item's price
 * type and the player's LePoint balance, and on confirmation downloads the song's files or buys a
 * prop. Show must run first, because it stores the tile and index that OnOKClick, DownLoadFile and
 * BuyProp use to fetch the StoreItem from StorePool again. The private DownLoadFile coroutine
 * reports failure through the shared m_bDownError flag and keeps its request in m_www, so Hide can
 * dispose it. Show raises the global tip count, and it stays raised until Hide's tween finishes
 * and OnHideFinished lowers it.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System;

// buy logic 
public class Buy : MonoBehaviour
{
	// sound list 
	public AudioClip m_alDlgMove;
	
	// store pool
	private StorePool m_StorePool;
	
	//	buy tip
	private UILabel m_ulInfo;
	
	//	progress
	private UISlider m_usProgressBar;
	
	//	ok button
	private GameObject m_goOK;
	
	//	lePoint button
	private GameObject m_goLe;
	
	// store item for this buy page 
	private StoreGlideItem m_sm;
	
	//	www 
	private WWW m_www;
	
	// error of www 
	private bool m_bDownError;
	
	// index for store item
	private int m_iIndex;
	
	void Awake()
	{
				
	}
	
	// init buy content 
	void Start()
	{
		// The store pool is looked up on the UI root by path, so the dialog needs a scene that has
		// it.
		m_StorePool = Unitil.FindComponent<StorePool> ("/UI Root (3D)");
		
		m_ulInfo = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Info");
		
		m_usProgressBar = Unitil.FindChildTransformComponent<UISlider> (gameObject, "Progress Bar");
		
		m_goOK = Unitil.FindChildGameObject (gameObject, "OK");
		m_goLe = Unitil.FindChildGameObject (gameObject, "Lepoint");
		
		// The progress bar stays hidden until OnOKClick starts a download or a purchase.
		m_usProgressBar.gameObject.SetActiveRecursively (false);
	}
	
	public IEnumerator Show(StoreGlideItem sm)
	{
				
		// Raises the global tip count, which makes Store.Update ignore Escape while the dialog is
		// open; OnHideFinished lowers it again.
		Conf.Instance.AddTip ();
		
		m_sm = sm;
		// Only the index is kept, and each later handler fetches a fresh StoreItem from the pool
		// by it.
		m_iIndex = sm.Index;
		
		// set store item
		Unitil.ReTexturePer( Unitil.FindChildTransformComponent<UITexture>( gameObject, "Logo" ),
								sm.GetLogo (),
								new Color (1f, 1f, 1f),
								1f,
								1f );
		
		
		// The logo and name reuse the textures already loaded on the store tile, so nothing is
		// fetched again here.
		Unitil.ReTexturePer( Unitil.FindChildTransformComponent<UITexture>( gameObject, "Name" ),
								sm.GetName (),
								new Color (1f, 1f, 1f),
								1f,
								1f );
		// move dialog
		NGUITools.PlaySound (m_alDlgMove);
		
		// Waits one frame after the textures and sound are set, before the pool lookup and the
		// choice of message.
		yield return 0;
				
		StoreItem si = m_StorePool.Get (m_iIndex);
		
		// The LePoint button is shown only in the insufficient-balance branch below.
		m_goLe.SetActiveRecursively (false);

		// The version check comes first, so an item that needs a newer game is blocked whatever
		// its price type, with OK hidden.
		if ( si.GameVer > Conf.Instance.Ver )
		{
			m_ulInfo.text = "歌曲需要安装最新版游戏,请升级您的游戏.";
			m_goOK.SetActiveRecursively(false);
		}
		else if ( si.PriceType == 0 )
		{
			m_ulInfo.text = "确定要安装歌曲吗?";
		}
		else if ( si.PriceType == 1 )
		{
			// PriceType 1 costs LePoint only while the item is not installed, and an installed
			// item gets the plain confirm text. Example: a price of 30 with a balance of 20 hides
			// OK and shows the LePoint button.
			if ( !Conf.Instance.m_cdStore.IsInstall( si.ID ) )
			{
				if ( si.Price <= Conf.Instance.m_cdGlobal.GetLePoint() )
				{
					m_ulInfo.text = string.Format( "您有{0:d}乐币,安装歌曲需要花费{1:d}乐币,确定要安装歌曲吗?", Conf.Instance.m_cdGlobal.GetLePoint(), si.Price );
				}
				else
				{
					m_ulInfo.text = string.Format("歌曲安装需要{0:d}乐币,您的乐币不足.", si.Price );
					m_goOK.SetActiveRecursively(false);
					m_goLe.SetActiveRecursively(true);
				}
			}
			else
			{
				m_ulInfo.text = "确定要安装歌曲吗?";
			}
		}
		else if ( si.PriceType == 2 )
		{
			// PriceType 2, and any type outside 0, 1, 2 and 101–200, gets the same update message
			// with OK hidden.
			m_ulInfo.text = "歌曲需要安装最新版游戏,请升级您的游戏.";
			m_goOK.SetActiveRecursively(false);
		}
		else if ( ( si.PriceType >= 101 ) && ( si.PriceType <= 200 ) )
		{
			// Types 101–200 are props, and an installed prop cannot be bought again.
			if ( si.Install )
			{
				m_ulInfo.text = string.Format( "你已经购买过此道具.", si.Price );
				m_goOK.SetActiveRecursively(false);
			}
			else
			{
				m_ulInfo.text = string.Format( "您有{0:d}乐币,购买此道具需要花费{1:d}乐币,确定要购买吗?", Conf.Instance.m_cdGlobal.GetLePoint(), si.Price );
			}
		}
		else
		{
			m_ulInfo.text = "歌曲需要安装最新版游戏,请升级你的游戏.";
			m_goOK.SetActiveRecursively(false);
		}
	}
	
	public void Hide()
	{
		// Disposing and clearing m_www makes a running download loop leave on its null check and
		// flag an error.
		if ( m_www != null )
		{
			m_www.Dispose ();
			m_www = null;
		}
		
		NGUITools.PlaySound(m_alDlgMove);		

		// Slides the Tip child to x = -854 over half a second, then calls OnHideFinished on this
		// object.
		TweenPosition tp = TweenPosition.Begin (Unitil.FindChildGameObject (gameObject, "Tip"), 0.5f, new Vector3 (-854, 0f, -1f), gameObject, "OnHideFinished");

		tp.method = UITweener.Method.EaseIn;

		// Refreshes the scene's LePoint balance label, because a purchase may have changed the
		// balance.
		GameObject.Find( "/UI Root (3D)/Panel/LePoint/LePoint" ).GetComponent<UILabel>().text = Conf.Instance.m_cdGlobal.GetLePoint().ToString();
	}
	
	public void OnHideFinished()
	{
		// Destroying the object also stops any coroutines still running on it.
		DestroyObject( gameObject );
		
		// Balances the AddTip call in Show.
		Conf.Instance.DelTip ();
	}
	
	public void OnOKClick()
	{
		StoreItem si = m_StorePool.Get (m_iIndex);
		
		// Song types 0–2 start a download and types 101–200 start a prop purchase; any other type
		// does nothing. Hiding OK stops a second click from starting another coroutine.
		if ( ( si.PriceType == 0 ) || ( si.PriceType == 1 ) || ( si.PriceType == 2 ) )
		{
			m_ulInfo.text = "正在安装歌曲,请稍后...";
			
			m_usProgressBar.gameObject.SetActiveRecursively (true);
			
			m_usProgressBar.sliderValue = 0f;
			
			m_goOK.SetActiveRecursively(false);
			
			StartCoroutine ( DownLoadFile () );
		}
		else if ( ( si.PriceType >= 101 ) && ( si.PriceType <= 200 ) )
		{
			m_ulInfo.text = "正在购买道具,请稍后...";
			
			m_usProgressBar.gameObject.SetActiveRecursively (true);
			
			m_usProgressBar.sliderValue = 0f;
			
			m_goOK.SetActiveRecursively(false);
			
			StartCoroutine ( BuyProp () );
		}
	}
	
	public void OnLePoint()
	{
		Conf.Instance.OnGetLePoing ();
	}
	
	public void OnCancelClick()
	{
		Hide ();
	}
	
	// down load music 
	public IEnumerator DownLoadFile()
	{
		yield return 0;
		
		// Records whether any file was fetched in this run, which later decides whether the
		// download is reported to the server.
		bool bDownLoad = false;	//	表示重新下载
		
		m_bDownError = false;
		
		StoreItem si = m_StorePool.Get (m_iIndex);
		Debug.Log("m_iIndex = " + m_iIndex);
		/// 1 get logo file
		if ( !IsFileExit( si.LogoFile ) )
		{
			bDownLoad = true;
			
			// Progress is counted in ninths: logo 0–1/9, name 1/9–2/9, music 2/9–5/9 (its step of
			// 3 makes progress/3 span three ninths), then the difficulty files 5/9–6/9, 7/9–8/9
			// and 8/9–1.
			yield return StartCoroutine ( DownLoadFile ( si.LogoFile, si.Url, 0, 9f ) );
		}
		
		m_usProgressBar.sliderValue = 1f/9f;
		
		yield return 0;
	
		// The shared error flag is checked after every step; on failure the dialog stays open with
		// the failure text and Hide is not called.
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError1" );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		/// 2 get name file	
		if ( !IsFileExit( si.NameFile ) )
		{
			bDownLoad = true;
			
			yield return StartCoroutine ( DownLoadFile ( si.NameFile, si.Url, 1, 9f ) );		
		}
		
		m_usProgressBar.sliderValue = 2f/9f;
		
		yield return 0;
		
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError2" );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		/// 3 get sound file
		if ( !IsFileExit( si.MusicFile ) )
		{
			Debug.Log ( "********** = " + si.MusicFile + "  " + si.Url );
			
			bDownLoad = true;
			
			yield return StartCoroutine ( DownLoadFile ( si.MusicFile, si.Url, 2, 3f ) );
		}
		
		m_usProgressBar.sliderValue = 5f/9f;
		
		yield return 0;
		
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError3" );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		/// 4 judge sound file mbx file
		    
		Debug.Log ( "********** = " + si.Hard0File + "  " + si.Url );
		Debug.Log ( "********** = " + si.Hard1File + "  " + si.Url );
		Debug.Log ( "********** = " + si.Hard2File + "  " + si.Url );
		// Each of the three difficulty files is optional, and an empty name skips it.
		if ( si.Hard0File.Length > 0 )
		{
			if ( !IsFileExit( si.Hard0File ) )
			{
				bDownLoad = true;
			
				yield return StartCoroutine ( DownLoadFile ( si.Hard0File, si.Url, 5, 9f ) );
			}
			else
			{
				int iCurVer = 0;
				
				// A file already on disk is fetched again when its loaded config version is lower
				// than the store's. With no loaded item the version counts as 0, so any positive
				// Conf0Ver forces a download.
				MusicConfItem mi = Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 0 );
				
				if ( mi != null )
				{
					iCurVer = mi.ConfVer;
				}
				
				if ( iCurVer < si.Conf0Ver )
				{
					bDownLoad = true;
					
					yield return StartCoroutine ( DownLoadFile ( si.Hard0File, si.Url, 5, 9f ) );					
				}
			}
		}
		
		m_usProgressBar.sliderValue = 6f/9f;
		
		yield return 0;
		
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError4" + si.Hard0File );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		if ( si.Hard1File.Length > 0 )
		{
			if ( !IsFileExit( si.Hard1File ) )
			{
				bDownLoad = true;
				
				yield return StartCoroutine ( DownLoadFile ( si.Hard1File , si.Url, 7, 9f ) );	
			}
			else
			{
				int iCurVer = 0;
				
				MusicConfItem mi = Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 1 );
				
				if ( mi != null )
				{
					iCurVer = mi.ConfVer;
				}
				
				if ( iCurVer < si.Conf1Ver )
				{
					bDownLoad = true;
					
					yield return StartCoroutine ( DownLoadFile ( si.Hard1File, si.Url, 7, 9f ) );					
				}
			}
		}
		
		m_usProgressBar.sliderValue = 8f/9f;
		
		yield return 0;
		
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError5" + si.Hard1File );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		if ( si.Hard2File.Length > 0 )
		{
			if ( !IsFileExit( si.Hard2File ) )
			{
				bDownLoad = true;
				
				yield return StartCoroutine ( DownLoadFile ( si.Hard2File, si.Url, 8, 9f ) );	
			}
			else
			{
				int iCurVer = 0;
				
				MusicConfItem mi = Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 2 );
				
				if ( mi != null )
				{
					iCurVer = mi.ConfVer;
				}
				
				if ( iCurVer < si.Conf2Ver )
				{
					bDownLoad = true;
					
					yield return StartCoroutine ( DownLoadFile ( si.Hard2File, si.Url, 8, 9f ) );					
				}
			}
		}
		
		m_usProgressBar.sliderValue = 9f/9f;
		
		yield return 0;
		
		if ( m_bDownError )
		{
			Debug.Log ( "m_bDownError6" + si.Hard2File );
			
			m_ulInfo.text = "歌曲下载安装失败.";

			yield break;
		}

		/// 5 install music
		
		if ( !si.Buy && si.PriceType == 1 )
		{
			Conf.Instance.m_cdStore.Install( si.ID );
			
			Conf.Instance.m_cdGlobal.AddLePoint( -si.Price );
		}
		
		if ( si.Hard0File.Length > 0 )
		{
			// Loads the difficulty file into the config pool. If no item for this ID and
			// difficulty exists afterwards, the install fails and the charge is refunded.
			Conf.Instance.m_MusicConfPool.Add ( Conf.Instance.m_ConfAndroid.Path + si.Hard0File );
		
			if ( Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 0 ) == null )
			{
				m_ulInfo.text = "歌曲下载安装失败.";
				
				if ( !si.Buy && si.PriceType == 1 )
				{
					Conf.Instance.m_cdStore.UnInstall( si.ID );
					
					Conf.Instance.m_cdGlobal.AddLePoint( si.Price );
				}
				
				Debug.Log ( "m_bDownError7:" + si.Hard0File );
				
				yield break;			
			}
		}
		
		if ( si.Hard1File.Length > 0 )
		{
			Conf.Instance.m_MusicConfPool.Add ( Conf.Instance.m_ConfAndroid.Path + si.Hard1File );
			
			if ( Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 1 ) == null )
			{
				m_ulInfo.text = "歌曲下载安装失败.";
				
				if ( !si.Buy && si.PriceType == 1 )
				{
					Conf.Instance.m_cdStore.UnInstall( si.ID );
					
					Conf.Instance.m_cdGlobal.AddLePoint( si.Price );
				}
			
				Debug.Log ( "m_bDownError8:" + si.Hard1File );
				
				yield break;			
			}
		}
		
		if ( si.Hard2File.Length > 0 )
		{
			Conf.Instance.m_MusicConfPool.Add ( Conf.Instance.m_ConfAndroid.Path + si.Hard2File );
			
			if ( Conf.Instance.m_MusicConfPool.GetMusicConfItem( si.ID, 2 ) == null )
			{
				m_ulInfo.text = "歌曲下载安装失败.";
				
				if ( !si.Buy && si.PriceType == 1 )
				{
					Conf.Instance.m_cdStore.UnInstall( si.ID );
					
					Conf.Instance.m_cdGlobal.AddLePoint( si.Price );
				}
				
				Debug.Log ( "m_bDownError9:" + si.Hard2File );
				
				yield break;		
			}
		}

		// The download is also counted when every file was already on disk but the item was not
		// yet installed.
		bool bAddDownLoadCount = bDownLoad;
		
		if ( !bDownLoad && (!si.Install) )
		{
			bAddDownLoadCount = true;
		}
			
		// Refreshes the item's flags, which DownLoad then uses to update the tile's badges.
		si.InitInstall();
		si.InitNew();
		si.InitBuy();
		
		print ("si.Install == " + si.Install);
		print ("si.PriceType == " + si.PriceType);
		print ("si.Price == " + si.Price);
		
		m_sm.DownLoad( si );
		
		if ( bAddDownLoadCount )
		{
			Conf.Instance.m_MusicConfPool.ReSaveMenuItemIndex ();
	
			// Signs the report with a SHA-1 of the device Uuid, item ID, price, platform and a
			// fixed suffix. BitConverter gives "AB-CD-…", and dropping the dashes and lowercasing
			// gives 40 hex characters.
			string strEncoding = Conf.Instance.m_ConfAndroid.Uuid + si.ID + si.Price + Conf.iPlatform + "SIGN_SALT_PLACEHOLDER";
			
			SHA1 sha1 = new SHA1CryptoServiceProvider();
			
			string strSHA1 = System.BitConverter.ToString ( sha1.ComputeHash ( System.Text.Encoding.Default.GetBytes( strEncoding ) ) );
			
			strSHA1 = strSHA1.Replace( "-", string.Empty ).ToLower();
		
			WWW www2 = new WWW ( Conf.m_strWeb + "/DownLoad2?iID=" + si.ID + "&strKey=" + Conf.Instance.m_ConfAndroid.Uuid + "&iprice=" + si.Price + "&iPlatform=" + Conf.iPlatform + "&strCode=" + strSHA1 );
			
			// Waits for the request to finish before the dialog closes.
			while ( !www2.isDone )
			{
				yield return 0;
			}
		}
		
		yield return 0;
		
		m_ulInfo.text = "歌曲下载安装完毕.";
		
		// Hide is reached only when every step succeeded.
		Hide ();
	}
	
	// buy prop 
	public IEnumerator BuyProp()
	{
		yield return 0;
		
		StoreItem si = m_StorePool.Get (m_iIndex);
		
		// Types 101, 102 and 103 each unlock one prop flag. Other values in 101–200 set none, but
		// are still saved and charged below.
		if ( si.PriceType == 101 )
		{
			Conf.Instance.m_cdGlobal.m_PropAdGameDel.SetInstall( true );
		}
		else if ( si.PriceType == 102 )
		{
			Conf.Instance.m_cdGlobal.m_PropAdAllDel.SetInstall( true );			
		}
		else if ( si.PriceType == 103 )
		{
			Conf.Instance.m_cdGlobal.m_PropStarAdd1.SetInstall( true );			
		}

		// The prop is saved and the price deducted before the server report is sent.
		Conf.Instance.m_cdGlobal.WriteProp();
		Conf.Instance.m_cdGlobal.AddLePoint( -si.Price );
		
		m_usProgressBar.sliderValue = 1f;
		
		yield return 0;

		si.InitInstall();
		si.InitNew();
		si.InitBuy();

		m_sm.DownLoad( si );
	
		string strEncoding = Conf.Instance.m_ConfAndroid.Uuid + si.ID + si.Price + Conf.iPlatform + "SIGN_SALT_PLACEHOLDER";

		
		SHA1 sha1 = new SHA1CryptoServiceProvider();
		
		string strSHA1 = System.BitConverter.ToString ( sha1.ComputeHash ( System.Text.Encoding.Default.GetBytes( strEncoding ) ) );
		
		strSHA1 = strSHA1.Replace( "-", string.Empty ).ToLower();
		
		// Uses the same signing scheme as the song report, but sends to the DownLoad endpoint with
		// the price as iLePoint.
		WWW www = new WWW ( Conf.m_strWeb + "/DownLoad?iID=" + si.ID + "&strKey=" + Conf.Instance.m_ConfAndroid.Uuid + "&iLePoint=" + si.Price + "&iPlatform=" + Conf.iPlatform + "&strCode=" + strSHA1 );
				
		while ( !www.isDone )
		{
			yield return 0;
		}

		yield return 0;
		
		m_ulInfo.text = "道具购买成功.";
		
		Hide ();
	}
	
	// down load file from web server 
	private IEnumerator DownLoadFile( string strFile, string strUrl, int iPos, float fStep )
	{
		yield return 0;
		
		// Sets the progress to this file's base slot, iPos/9, with a frame wait before and after.
		m_usProgressBar.sliderValue = iPos / 9f;
	
		yield return 0;
		
		// The request URL is strUrl and strFile joined directly.
		m_www = NGUITools.OpenURL( strUrl + strFile );

		print ("----" + strUrl + "//////" + strFile);
		while ( (m_www != null) && (!m_www.isDone) )
		{
			// Example: iPos 2, fStep 3 and progress 0.5 give 2/9 + 1/6 ≈ 0.39.
			m_usProgressBar.sliderValue = iPos / 9f + m_www.progress / fStep;
			
			yield return 0;
		}
		
		// A null m_www here means Hide disposed the request, and this counts as an error just like
		// a WWW error string.
		if ( (m_www == null) || (!System.String.IsNullOrEmpty( m_www.error ) ) )
		{
			Debug.Log ( strFile + " DownLoadFile Error" );
			
			m_bDownError = true;
			
			yield break;
		}
		
		// A false result from Conf.SaveMusicFile also sets the error flag.
		if ( !Conf.SaveMusicFile ( strFile, m_www, true ) )
		{
			Debug.Log ( strFile + " SaveMusicFile" );
			
			m_bDownError = true;			
		
			yield break;
		}
			
		if ( m_www != null )
		{	
			m_www.Dispose ();
			
			m_www = null;
		}
	}
	
	private bool IsFileExit( string strFile )
	{
		string strWebName = Unitil.GetFileName ( strFile );
		
		string strWebExt = Unitil.GetFileExt ( strFile );
		
		// A file with the png extension is looked for locally with the mbx extension, under
		// m_ConfAndroid.Path.
		if ( strWebExt.CompareTo ( "png" ) == 0 )
		{
			strWebExt = "mbx";
		}
		
		string strFilePath = Conf.Instance.m_ConfAndroid.Path + strWebName + "." + strWebExt;
		
		if ( System.IO.File.Exists ( strFilePath ) )
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Lets other code replace the dialog message.
	/// </summary>
	public void SetInfoText( string Str )
	{
		m_ulInfo.text = Str;
	}
}
