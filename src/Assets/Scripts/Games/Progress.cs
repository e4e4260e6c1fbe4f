/*
 * Drives the in-game progress bar: SetValue moves the slider, OnSliderChange keeps the Heard
 * marker aligned with it, and a GameTimer tints the playing bar animation with a random opaque
 * colour each time its Update reports true.
 */
using UnityEngine;

public class Progress : MonoBehaviour {
	private UISlider m_usProgress;
	private PackedSprite m_psBarPlay;
	private GameObject m_goProgress;
	
	private GameTimer m_GameTimer = new GameTimer(false, 1900);
	
	// Use this for initialization
	void Awake() {
		m_usProgress = Unitil.FindChildTransformComponent<UISlider>(gameObject, "Progress Bar");
		m_psBarPlay = Unitil.FindChildTransformComponent<PackedSprite>(gameObject, "BarPlay");
		m_goProgress = Unitil.FindChildGameObject(gameObject, "Heard");
	}
	
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
		if (m_GameTimer.Update(Time.deltaTime)) {
			if (m_psBarPlay.IsAnimating()) {
				m_psBarPlay.renderer.material.color = new Color(Random.Range(0, 1f), Random.Range(0, 1f), Random.Range(0, 1f), 1);
			}
		}
	}
	
	public void SetValue(float fValue) {
		m_usProgress.sliderValue = fValue;
	}
	
	public void StartGame() {
		SetValue(0);
		m_psBarPlay.PlayAnim(0);
		
		// Only StartGame refreshes the timer; ResumeGame restarts it without a reset.
		m_GameTimer.Refresh(0);
		m_GameTimer.Start();
	}
	
	public void StopGame() {
		m_psBarPlay.StopAnim();
		
		m_GameTimer.Stop();
	}
	
	public void PauseGame() {
		m_psBarPlay.StopAnim();
		
		m_GameTimer.Stop();
	}
	
	public void ResumeGame() {
		m_psBarPlay.PlayAnim(0);
		
		m_GameTimer.Start();
	}
	
	public void RestartGame() {
		SetValue(0);
		
		m_psBarPlay.StopAnim();
		
		m_GameTimer.Stop();
	}
	
	public void OnSliderChange(float f) {
		// Maps a 0..1 slider value to x from -390 to 390; 0.5 gives 0.
		Unitil.SetX(m_goProgress, f * 780 - 390);
	}
}
