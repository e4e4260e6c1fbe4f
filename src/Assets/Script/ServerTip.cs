using UnityEngine;
using System.Collections;

// show server tip message 
public class ServerTip : MonoBehaviour 
{
	// load picture from temp file and show it ,then add count for tip,
	// but serverTip will not be destroyed here
	public IEnumerator Show( string strFile )
	{
		// Counted before any early exit; every failure path calls Hide, whose DelTip undoes this
		// count.
		Conf.Instance.AddTip ();
		
		string strLocalFile = Conf.Instance.m_ConfAndroid.TempPath + strFile;
		
		if ( !System.IO.File.Exists( strLocalFile ) )
		{
			Hide ();
			
			yield break;
		}
		
		WWW www = NGUITools.OpenURL ( "file://" + strLocalFile );
		
		// Polls once per frame until the local file finishes loading.
		while ( !www.isDone )
		{
			yield return 0;
		}
		
		if ( !string.IsNullOrEmpty( www.error ) )
		{
			Hide ();
		
			yield break;
		}
		
		UITexture utTip = Unitil.FindChildTransformComponent<UITexture> ( gameObject, "Tip" );
		
		Unitil.ReTexturePer( utTip,
							 www.texture,
							 new Color ( 1f, 1f, 1f ),
							 1f,
							 1f );
	}
	
	public void OnHideClick()
	{
		Hide ();
	}
	
	public void Hide()
	{
		DestroyObject ( gameObject );
		
		Conf.Instance.DelTip ();		
	}
}
