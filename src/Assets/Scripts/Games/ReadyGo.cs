/*
 * Plays the ready-go sound, slides its sprite off to the left and then destroys itself, sending
 * StartGame to the receiver given to Show.
 */
using UnityEngine;

public class ReadyGo : MonoBehaviour {
	public AudioClip m_alReadyGo;
	private GameObject m_goReceiver;
	
	public void Show(GameObject receiver) { 
		Conf.Instance.AddTip();
		NGUITools.PlaySound(m_alReadyGo);
		m_goReceiver = receiver;
	}
	
	//播放完后回调
	public void OnStartMovedFinished() {
		TweenPosition tp = TweenPosition.Begin(Unitil.FindChildGameObject(gameObject, "Sprite (ReadyGo)"), 0.7f, new Vector3(-854, 0, 0), gameObject, "OnEndMovedFinished");
		tp.method = UITweener.Method.EaseIn;
	}
	
	public void OnEndMovedFinished() {
		DestroyObject(gameObject);
		
		Conf.Instance.DelTip();
		
		// Show must have been called first, since it is what sets the receiver.
		m_goReceiver.SendMessage("StartGame");
	}
}
