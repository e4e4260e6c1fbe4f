/*
 * Tracks the player's combo on each beat, shows it as an animated number and reflects accumulated
 * errors as up to four heart sprites. BeatSuccess, BeatFaild and BeatBomb update the counters
 * under a lock on the component, then call SetHeard; a combo of six or more schedules Show, which
 * restarts the label's slide, fade and delayed OnScale growth from the baselines saved in Start.
 * StartGame resets the counters and the error limit, and every hundredth combo hit switches the
 * GameBK background to panel 2.
 */
using UnityEngine;

public class Hit : MonoBehaviour {
	private UILabel m_ulHit;
	
	private UISprite m_usHeard1;
	private UISprite m_usHeard2;
	private UISprite m_usHeard3;
	private UISprite m_usHeard4;
	
	private int m_iCount;
	private int m_iMisCount;
	private int m_iBombCount;
	private int m_iGlideCount;
	private int m_iTimeCount;
	private int m_iFuryCount;
	private int m_iCutCount;
	
	private bool m_bAchievement12;
	
	private GameBK m_GameBK;
	
	private Color m_Color;
	private Vector3 m_vPos;
	private Vector3 m_vScale;
	
	private TweenPosition m_tp;
	private TweenColor m_tc;
	private TweenScale m_ts;
	
	private float m_fAddScore = 1f;
	
	/// <summary>
	/// Errors accumulated since the last reset; this counts up toward m_MaxUnClickCount, and
	/// SetHeard shows fewer hearts as it grows.
	/// </summary>
	private int m_iUnClickCount = 3; //累计错误几次
	
	private SafeNumber m_HitCount = new SafeNumber(100);
	private SafeNumber m_MaxHitCount = new SafeNumber(100);
	private SafeNumber m_MaxUnClickCount = new SafeNumber(20); //最大累计错误次数
	
	public int Count {
		get { return m_iCount; }
	}
	
	public int MisCount {
		get { return m_iMisCount; }
		set { m_iMisCount = value; }
	}
	
	public int BombCount {
		get { return m_iBombCount; }
	}
	
	public int GlideCount {
		get { return m_iGlideCount; }
	}
	
	public int TimeCount {
		get { return m_iTimeCount; }
	}
	
	public int FuryCount {
		get { return m_iFuryCount; }
	}
	
	public int CutCount {
		get { return m_iCutCount; }
	}
	
	public bool Achievement12 {
		get { return m_bAchievement12; }
	}
	
	public float AddScore {
		get { return m_fAddScore; }
	}
	
	// Use this for initialization
	void Start() {
		m_GameBK = Unitil.FindComponent<GameBK>("/UI Root (3D)/PanelBK");
	
		m_ulHit = GetComponent<UILabel>();
		
		m_usHeard1 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelUI/Heard/Heard1");
		m_usHeard2 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelUI/Heard/Heard2");
		m_usHeard3 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelUI/Heard/Heard3");
		m_usHeard4 = Unitil.FindComponent<UISprite>("/UI Root (3D)/PanelUI/Heard/Heard4");
		
		// Before StartGame runs, the limit is still 20, so 3 errors falls in SetHeard's
		// three-or-more branch and every heart is hidden.
		SetHeard(m_iUnClickCount);
		
		m_Color = m_ulHit.color;
		m_vPos = transform.localPosition;
		m_vScale = transform.localScale;
	}
	
	public void BeatSuccess(BeatType Type) {
		lock (this) {
			m_iCount++;
			
			// Nothing is displayed or banked until the combo reaches 6; the sixth hit adds all 6
			// to m_HitCount at once and clears the errors, and each later hit adds 1.
			if (m_iCount >= 6) {
				if (m_iCount == 6) {
					m_iUnClickCount = 0;
					m_HitCount.Add(6);
				}
				else
					m_HitCount.Add(1);
				
				m_MaxHitCount.Set(Mathf.Max(m_MaxHitCount.Get(), m_iCount));
				
				if (m_iCount % 100 == 0) { //100Combo以后 1.05倍加分开始
					m_iUnClickCount = 0;
					
					m_GameBK.TranSpread(2);
				}
				
				if (m_iCount >= 100) {
					// Integer division gives 5% per full hundred: a combo of 250 gives 1 + 2 *
					// 0.05 = 1.10.
					m_fAddScore = 1f + (m_iCount / 100) * 0.05f;
				}
				else {
					m_fAddScore = 1f;
				}
				
				Invoke("Show", 0f);
			}
			
			if (Type == BeatType.Glide)
				m_iGlideCount++;
			else if (Type == BeatType.Time)
				m_iTimeCount++;
			else if (Type == BeatType.Fury)
				m_iFuryCount++;
			else if (Type == BeatType.Cut)
				m_iCutCount++;
			
			SetHeard(m_iUnClickCount);
			
			if (Conf.Instance.m_AchievementPool.Achievement12(true, m_iCount)) m_bAchievement12 = true;
		}
	}
	
	public void BeatFaild(BeatType Type) {
		if (Type == BeatType.Bomb)
			return;
		
		lock (this) {
			m_iUnClickCount++;
		
			// SetHeard returns false only for a four-error limit at exactly one error, so that
			// case is the one failure that does not raise MisCount.
			if (SetHeard(m_iUnClickCount))
				m_iMisCount++;
			
			// Reaching the limit wipes the combo and its label; m_HitCount and m_MaxHitCount keep
			// their totals.
			if (m_iUnClickCount >= m_MaxUnClickCount.Get()) {
				StopShow();
				m_iCount = 0;
				
				m_ulHit.text = string.Empty;
			}
			
			Conf.Instance.m_AchievementPool.Achievement12(false, m_iCount);
		}
	}
	
	public void BeatBomb() {
		lock (this) {
			StopShow();
			m_iBombCount++;
			m_iMisCount++;
			
			m_iCount = 0;
			
			// Jumps straight to the limit, which hides every heart for limits of 3 or more.
			m_iUnClickCount = m_MaxUnClickCount.Get();
			
			m_ulHit.text = string.Empty;
			
			SetHeard(m_iUnClickCount);
		}
	}
	
	public void Show() {
		m_ulHit.text = m_iCount + string.Empty;
		
		StopShow();
			
		transform.localPosition = m_vPos;
		transform.localScale = m_vScale;
		
		m_ulHit.color = m_Color;
		Color newColor = m_Color;
		newColor.a = 0.25f;
		
		// Slides x to 0 over 0.4 s and fades alpha to 0.25 over 0.9 s; 0.5 s later OnScale grows
		// the label by 1.4 times.
		m_tp = TweenPosition.Begin(gameObject, 0.4f, new Vector3(0, transform.localPosition.y, transform.localPosition.z));
		m_tc = TweenColor.Begin(gameObject, 0.9f, newColor);
		m_tp.method = UITweener.Method.EaseIn;
		
		Invoke("OnScale", 0.5f);
	}
	
	public void StopShow() {
		CancelInvoke("Show");
		CancelInvoke("OnScale");
		
		if (m_tp) 
			m_tp.enabled = false;
		
		if (m_tc)
			m_tc.enabled = false;
		
		if (m_ts)
			m_ts.enabled = false;
	}
	
	public void OnScale() {
		m_ts = TweenScale.Begin(gameObject, 0.5f, new Vector3((transform.localScale.x * 1.4f), transform.localScale.y * 1.4f, transform.localScale.z));
		m_ts.method = UITweener.Method.EaseOut;
	}
	
	public void StartGame(int iMaxUnClickCount) {	
		m_iMisCount = 0;
	
		m_HitCount.Set(0);
		m_MaxHitCount.Set(0);
		
		m_iCount = 0;
		m_iBombCount = 0;
		m_iGlideCount = 0;
		m_iTimeCount = 0;
		m_iFuryCount = 0;
		m_iCutCount = 0;
		
		m_bAchievement12 = false;
		
		m_fAddScore = 1f;
		
		m_ulHit.text = string.Empty;
		
		m_MaxUnClickCount.Set(iMaxUnClickCount);
		// Errors start at the limit, so the hearts stay hidden until the sixth combo hit resets
		// them to zero.
		m_iUnClickCount = iMaxUnClickCount;
		
		SetHeard(m_iUnClickCount);
	}
	
	public void StopGame() {
		m_ulHit.text = string.Empty;
	}
	
	//===================================
	public void SetHitCount(int iHitCount) { m_HitCount.Set(iHitCount); }
	public void SetMaxHitCount(int iMaxHitCount) { m_MaxHitCount.Set(iMaxHitCount); }
	public int GetHitCount() { return m_HitCount.Get(); }
	public int GetMaxHitCount() { return m_MaxHitCount.Get(); }
	
	public int GetMaxUnClickCount() { return m_MaxUnClickCount.Get(); }
	
	/// <summary>
	/// With a limit of 4, errors 0, 1, 2, 3 leave four, three, two, one hearts and 4 or more none;
	/// any other limit uses three slots, so errors 0, 1, 2 leave three, two, one and 3 or more
	/// none.
	/// </summary>
	private bool SetHeard(int iUnClickCount) {
		if (m_MaxUnClickCount.Get() == 4) {
			if (iUnClickCount >= 4) {
				m_usHeard1.enabled = false;
				m_usHeard2.enabled = false;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else if (iUnClickCount == 3) {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = false;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else if (iUnClickCount == 2) {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = true;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else if (iUnClickCount == 1) {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = true;
				m_usHeard3.enabled = true;
				m_usHeard4.enabled = false;
				return false;
			}
			else {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = true;
				m_usHeard3.enabled = true;
				m_usHeard4.enabled = true;
			}
		}
		else {
			if (iUnClickCount >= 3) {
				m_usHeard1.enabled = false;
				m_usHeard2.enabled = false;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else if (iUnClickCount == 2) {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = false;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else if (iUnClickCount == 1) {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = true;
				m_usHeard3.enabled = false;
				m_usHeard4.enabled = false;
			}
			else {
				m_usHeard1.enabled = true;
				m_usHeard2.enabled = true;
				m_usHeard3.enabled = true;
				m_usHeard4.enabled = false;
			}
		}
		
		return true;
	}
}
