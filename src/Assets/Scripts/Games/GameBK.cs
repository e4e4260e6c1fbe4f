/*
 * Switches the background between two spread panels and drives the flashing lamps of the second
 * one. TranSpread picks which panel is active and then reapplies the current running state, so
 * StartSpread and StopSpread act on the newly chosen panel; m_bRun carries that state across
 * switches. Once panel 2 starts running, a 30-second timer calls StopFlashLamp2, which falls back
 * to panel 1.
 */
using UnityEngine;

public class GameBK : MonoBehaviour {

	private GameObject m_goSpread1;
	private GameObject m_goSpread2;
	
	private int m_iType;
	
	private bool m_bRun;

	// Use this for initialization
	void Awake() {
		m_goSpread1 = Unitil.FindChildGameObject(gameObject, "PanelBKSpread1");
		m_goSpread2 = Unitil.FindChildGameObject(gameObject, "PanelBKSpread2");
		
		// m_iType starts at 0, so this call is never skipped; with m_bRun still false it ends in
		// StopSpread.
		TranSpread(1);
	}
	
	void Start() {
		
	}
	
	// Update is called once per frame
	void Update() {
	}

	public void TranSpread(int iType) {

		if (m_iType == iType)
			return;
		// Drops any pending fallback from an earlier run of panel 2 so it cannot switch away from
		// the panel chosen now.
		CancelInvoke("StopFlashLamp2");
		m_iType = iType;

		if (iType == 1) {
			m_goSpread1.SetActiveRecursively(true);
			m_goSpread2.SetActiveRecursively(false);
		}
		else if (iType == 2) {
			m_goSpread1.SetActiveRecursively(false);
			m_goSpread2.SetActiveRecursively(true);
		}
		else {
			m_goSpread1.SetActiveRecursively(false);
			m_goSpread2.SetActiveRecursively(false);
		}
		
		if (m_bRun) 
			StartSpread();	
		else
			StopSpread();
	
	}
	
	public void StartSpread() {
		m_bRun = true;
		
		if (m_iType == 1) {
			
		}
		else if (m_iType == 2) { //启动螺旋
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp0").enabled = true;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp1").enabled = true;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp2").enabled = true;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp3").enabled = true;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp4").enabled = true;
			
			Invoke("StopFlashLamp2", 30f);
		}
	}
	
	public void StopSpread() {
		m_bRun = false;

		if (m_iType == 1) {
	
		}
		else if (m_iType == 2) {
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp0").enabled = false;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp1").enabled = false;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp2").enabled = false;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp3").enabled = false;
			Unitil.FindChildTransformComponent<TweenColor>(m_goSpread2, "FlashLamp4").enabled = false;
			
			CancelInvoke("StopFlashLamp2");
		}
	}
	
	/// <summary>
	/// Only acts if panel 2 is still shown and still running when the timer fires.
	/// </summary>
	private void StopFlashLamp2() {
		if (m_iType == 2 && m_bRun)
			TranSpread(1);
	}
}
