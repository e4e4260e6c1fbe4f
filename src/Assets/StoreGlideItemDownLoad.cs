/*
 * Fills one store slot with an item from the StorePool. It blanks the slot, then fetches the
 * item's name image and then its logo image. Each image comes from a local copy when one exists,
 * or else from the item's Url. Each is drawn on the slot and saved through Conf.SaveMusicFile, and
 * finally the badges and price are shown. The progress bar covers the name fetch over 0 to 0.5 and
 * the logo fetch over 0.5 to 1. Any fetch or save failure ends the coroutine with an error label
 * and the bar hidden, and leaves InitSucess unset.
 */
using UnityEngine;
using System.Collections;

public class StoreGlideItemDownLoad : MonoBehaviour
{
		/// <summary>
		/// When bWaitForShow is false, a 0.5 second pause is added after the slot is blanked and
		/// before anything is fetched.
		/// </summary>
		public IEnumerator Refurbish(StoreGlideItem sm, int iIndex, bool bWaitForShow)
		{
				StorePool StorePool = Unitil.FindComponent<StorePool>("/UI Root (3D)");
				StoreItem si = StorePool.Get(iIndex);
				// An index past the end of the pool gives null, for example the empty slots of a
				// last partial page, and the slot is reported as failed.
				if (si == null) {
						sm.GetStoreFaild();
						yield break;
				}

				UISlider usProgressBar = Unitil.FindChildTransformComponent<UISlider>(sm.gameObject, "Progress Bar");
				UITexture utLogo = Unitil.FindChildTransformComponent<UITexture>(sm.gameObject, "Logo");
				UITexture utName = Unitil.FindChildTransformComponent<UITexture>(sm.gameObject, "Name");
				UISprite usHard0 = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (Hard0)");
				UISprite usHard1 = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (Hard1)");
				UISprite usHard2 = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (Hard2)");
				UISprite usInstall = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (Install)");
				UISprite usLePoint = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (LePoint)");
				UISprite usNew = Unitil.FindChildTransformComponent<UISprite>(sm.gameObject, "Sprite (New)");
				UILabel ulInfo = Unitil.FindChildTransformComponent<UILabel>(sm.gameObject, "Info");
				UILabel ulLePoint = Unitil.FindChildTransformComponent<UILabel>(sm.gameObject, "LePoint");

				// Every part of the slot is hidden first so content from the item shown before
				// does not stay visible while loading.
				usProgressBar.gameObject.SetActiveRecursively(true);
				usProgressBar.sliderValue = 0.0f;
				utLogo.enabled = false;
				utName.enabled = false;
				usHard0.enabled = false;
				usHard1.enabled = false;
				usHard2.enabled = false;
				usInstall.enabled = false;
				usLePoint.enabled = false;
				ulLePoint.enabled = false;
				usNew.enabled = false;
				ulInfo.enabled = true;
				ulInfo.text = "正在安装歌曲,请稍后...";

				if (!bWaitForShow) {
						yield return new WaitForSeconds(0.5f);
				}

				string strDownLoadFile = string.Empty;
				bool bLocal = false;

				GetFile(si.NameFile, si.Url, ref strDownLoadFile, ref bLocal);
				WWW www = NGUITools.OpenURL(strDownLoadFile);
				while (!www.isDone) {
						// Progress is shown, and the coroutine yields, only for remote fetches or
						// on Android; for a local file elsewhere the loop polls without yielding.
						// Name progress fills half the bar, so a progress of 0.6 gives 0.3.
						if (!bLocal || Application.platform == RuntimePlatform.Android) {
								usProgressBar.sliderValue = 0.0f + (www.progress / 2);
								yield return 0;
						}
				}
		
				if (!string.IsNullOrEmpty(www.error)) {
						ulInfo.text = "歌曲下载安装失败.";
						usProgressBar.gameObject.SetActiveRecursively(false);
						www.Dispose();
						yield break;
				}
		
				// The texture currently on the slot is destroyed before being replaced, so
				// textures from earlier items are released.
				if (utName.material.mainTexture) {
						Destroy(utName.material.mainTexture);
				}
				Unitil.ReTexturePer(utName, www.texture, new Color(0.0f, 80.0f / 255.0f, 255.0f / 255.0f), 0.7f, 0.7f);
				utName.enabled = true;
		
				if (!bLocal) {
						yield return 0;
				}

				if (www != null) {
						// Both remote and local fetches are passed to Conf.SaveMusicFile, and a
						// false result counts as a failure just like a fetch error.
						if (!Conf.SaveMusicFile(si.NameFile, www, true)) {
								ulInfo.text = "歌曲下载安装失败.";
								usProgressBar.gameObject.SetActiveRecursively(false);
								www.Dispose();
								yield break;
						}
						www.Dispose();
						www = null;
				}

				usProgressBar.sliderValue = 0.5f;
		
				GetFile(si.LogoFile, si.Url, ref strDownLoadFile, ref bLocal);
				www = NGUITools.OpenURL(strDownLoadFile);
				while (!www.isDone) {
						if (!bLocal || Application.platform == RuntimePlatform.Android) {
								// Logo progress fills the second half of the bar, so a progress of
								// 0.6 gives 0.5 + 0.3 = 0.8.
								usProgressBar.sliderValue = 0.5f + (www.progress / 2);
								yield return 0;
						}
				}
		
				if (!string.IsNullOrEmpty(www.error)) {
						ulInfo.text = "歌曲下载安装失败.";
						usProgressBar.gameObject.SetActiveRecursively(false);
						www.Dispose();
						yield break;
				}
		
				if (utLogo.material.mainTexture) {
						Destroy(utLogo.material.mainTexture);
				}
				Unitil.ReTexturePer(utLogo, www.texture, new Color(1.0f, 1.0f, 1.0f), 0.7f, 0.7f);
				utLogo.enabled = true;
		
				if (!bLocal) {
						yield return 0;
				}

				if (www != null) {
						if (!Conf.SaveMusicFile(si.LogoFile, www, true)) {
								ulInfo.text = "歌曲下载安装失败.";
								usProgressBar.gameObject.SetActiveRecursively(false);
								www.Dispose();
								yield break;
						}
						www.Dispose();
						www = null;
				
				}

				ulInfo.text = string.Empty;
				usProgressBar.sliderValue = 1.0f;
				usProgressBar.gameObject.SetActiveRecursively(false);
				// Difficulty markers appear only for difficulties whose file name is non-empty.
				if (si.Hard0File.Length > 0) {
						usHard0.enabled = true;
				}
				if (si.Hard1File.Length > 0) {
						usHard1.enabled = true;
				}
				if (si.Hard2File.Length > 0) {
						usHard2.enabled = true;
				}
				if (si.FileNew) {
						usNew.enabled = true;
				}
				if (si.Install) {
						usInstall.enabled = true;
				}
		
				// The price shows only for items not yet bought with PriceType 1, 2 or 101 to 200.
				// For example, PriceType 150 shows it and 3 does not.
				if (!si.Buy) {
						if (si.PriceType == 1 || si.PriceType == 2) {
								usLePoint.enabled = true;
								ulLePoint.enabled = true;
								ulLePoint.text = si.Price.ToString();
						} else
						if (si.PriceType >= 101 && si.PriceType <= 200) {
								usLePoint.enabled = true;
								ulLePoint.enabled = true;
								ulLePoint.text = si.Price.ToString();
						}
				}
				// These are set last, so the panel's click handlers open the buy dialog only after
				// every step has succeeded.
				sm.Index = iIndex;
				sm.InitSucess = true;
		}
		
		private void GetFile(string strFile, string strUrl, ref string strDownLoadFile, ref bool bLocal)
		{
				string strName = Unitil.GetFileName(strFile);
				string strExt = Unitil.GetFileExt(strFile);
				strExt = strExt.ToLower();
				if (strExt.CompareTo("png") == 0) {
						strExt = "mbx";
				}
		
				bool bFind = false;
				string strLocalPath = Conf.Instance.m_ConfAndroid.Path + strName + "." + strExt;
				if (System.IO.File.Exists(strLocalPath)) {
						bFind = true;
				}
		
				if (bFind) {
						strDownLoadFile = "file://" + strLocalPath;
						bLocal = true;
				} else {
						strDownLoadFile = strUrl + strFile;
						bLocal = false;
				}
		}
		
		

}
