/*
 * Runs the pause dialog: on start it registers a tip, loads the current track's logo and sets the
 * Hard sprite, and each button slides the dialog's UI child off to the left before a callback
 * closes it. Each closing callback destroys the dialog, calls DelTip, unloads unused assets and
 * sends ResumeGame, RestartGame or ExitGame to the UI root.
 */
using UnityEngine;

public class Pause : MonoBehaviour {
	public AudioClip m_alDlgMove;
	
	// Use this for initialization
	void Start() {
		Conf.Instance.AddTip();
	
		MusicConf musicConf = Conf.Instance.m_MusicConfPool.GetMusicConf(Conf.Instance.m_MusicConfPool.ID);
		if (musicConf != null) 
			StartCoroutine(musicConf.GetLogo(Unitil.FindChildTransformComponent<UITexture>(gameObject, "Logo")));
		
		UISprite usHard = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Hard");
		// The sprite name is Hard followed by the pool's Hard value, e.g. a value of 2 selects
		// Hard2.
		usHard.spriteName = "Hard" + Conf.Instance.m_MusicConfPool.Hard;
		usHard.MakePixelPerfect();
	}

	public void Show() { 
		Conf.Instance.AddTip();
		NGUITools.PlaySound(m_alDlgMove);
	}
	
	public void OnResumeClick() {
		NGUITools.PlaySound(m_alDlgMove);
		// The tween calls OnResumeFinished on this object when the 0.9 s slide to x = -854 ends.
		TweenPosition tp = TweenPosition.Begin(Unitil.FindChildGameObject(gameObject, "UI"), 0.9f, new Vector3(-854, 0, -1), gameObject, "OnResumeFinished");
		tp.method = UITweener.Method.EaseIn;
	}
	
	public void OnRestartClick() {
		NGUITools.PlaySound(m_alDlgMove);
		TweenPosition tp = TweenPosition.Begin(Unitil.FindChildGameObject(gameObject, "UI"), 0.9f, new Vector3(-854, 0, -1), gameObject, "OnRestartFinished");
		tp.method = UITweener.Method.EaseIn;
	}
	
	public void OnExitClick() {
		NGUITools.PlaySound(m_alDlgMove);
		TweenPosition tp = TweenPosition.Begin(Unitil.FindChildGameObject(gameObject, "UI"), 0.9f, new Vector3(-854, 0, -1), gameObject, "OnExitFinished");
		tp.method = UITweener.Method.EaseIn;
	}
	
	//播放完后回调
	public void OnResumeFinished() {
		DestroyObject(gameObject);
		Conf.Instance.DelTip();
		Resources.UnloadUnusedAssets();
		
		GameObject.Find("/UI Root (3D)").SendMessage("ResumeGame");
	}
	
	public void OnRestartFinished() {
		DestroyObject(gameObject);
		Conf.Instance.DelTip();
		Resources.UnloadUnusedAssets();
		
		GameObject.Find("/UI Root (3D)").SendMessage("RestartGame");
	}
	
	public void OnExitFinished() {
		DestroyObject(gameObject);
		Conf.Instance.DelTip();
		Resources.UnloadUnusedAssets();
		
		GameObject.Find("/UI Root (3D)").SendMessage("ExitGame");
	}
}
