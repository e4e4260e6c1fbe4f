/*
 * Runs a vertically dragged music selection list that wraps around, built on an NGUI draggable
 * panel, plus a record type for rank rows. Init gathers the panel's child items, sorts them, lays
 * them out with Reposition and starts a coroutine that steps the list toward the remembered song.
 * Dragging goes through MoveRelative, which moves an item from one end of the list to the other
 * whenever the panel reports a constraint offset. Moveed then snaps the item nearest the center
 * into the main slot and lays the others out above and below it. The button handlers act on the
 * item at slot m_iCellMain, write the selection into Conf.Instance, stop the preview music and
 * load another scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MusicDraggablePanel : UIDraggablePanel
{
	public GameObject		m_PrefabRank;
	public AudioClip		m_alButton;
	public AudioClip		m_alMenuSelect;
	/// <summary>
	/// Vertical spacing between cells before scaling by m_fCellSmall; every spacing calculation
	/// uses the product of the two.
	/// </summary>
	public float			m_fCellHeight;
	public float			m_fCellSmall = 1.0f;
	/// <summary>
	/// Position in m_Items of the centered cell, not a music index; the click handlers read m_Items
	/// at this slot.
	/// </summary>
	public int				m_iCellMain = -1;
	public bool				m_bInit = true;
	public int				m_iLastMusicID = 1000000;
	public bool				m_bLastResource = true;
	
	/// <summary>
	/// Music Index of the centered item, set from the component by Moveed and compared with
	/// Conf.Instance.m_iSoundItem to stop the auto-scroll.
	/// </summary>
	private int				m_iMainIndex = -1;
	/// <summary>
	/// Cell transforms in on-screen order from top to bottom; UpdatePlane rotates this list, so a
	/// slot number does not stay tied to one child.
	/// </summary>
	private List<Transform> m_Items = new List<Transform>();
	/// <summary>
	/// Set whenever a cell is moved to the other end, so that the next layout turns the main cell's
	/// difficulty and start buttons back on.
	/// </summary>
	private bool			m_bChangeAnItem;
	/// <summary>
	/// Keeps the menu select sound from playing when the scroll was started by code rather than by
	/// the user.
	/// </summary>
	private bool			m_bEnAutoToChoisedOnce;
	/// <summary>
	/// Forces Moveed to redo the layout once, even when the nearest cell is already exactly
	/// centered.
	/// </summary>
	private bool			m_bEnUpdateMusicItemOnce;
	/// <summary>
	/// Local y of the main cell as set by Reposition; with a 30 unit shift it marks the line that
	/// cells snap to.
	/// </summary>
	private float			m_fCenter;
	private bool			m_bMoveing;
	private float			m_fLastMoveTime;

	private void Start()
	{
		m_bChangeAnItem = false;
	}

	public void Init()
	{
		m_Items.Clear();
		
		// The items must be direct children of this object's first child.
		Transform transItems = gameObject.transform.GetChild(0);
		for (int i = 0; i < transItems.childCount; ++i)
		{
			m_Items.Add(transItems.GetChild(i));
		}
		
		// Culture-aware name order, so for example "Item10" sorts before "Item2".
		m_Items.Sort(SortByName);
		
		Reposition();

		//播放主界面音乐
		StartCoroutine(cortSetToMainIndex(0.2f));
	}

	public void OnClick()
	{
		if (!enabled)
		{
			return;
		}

		// Uses the slot, not the music Index. Note that m_iSoundItem is written before the null
		// check on the config.
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		MusicConf MC = Conf.Instance.m_MusicConfPool.Get(item.Index);
		Conf.Instance.m_iSoundItem = item.Index;
		if (MC == null)
		{
			return;
		}
		
		// Snaps the list before it is disabled, so the chosen cell stays centered.
		Moveed();
		enabled = false;
		
		Conf.Instance.Pause = true;
		Conf.Instance.m_MusicConfPool.ID = MC.ID;
		Conf.Instance.m_MusicConfPool.Hard = item.Hard;
		Conf.Instance.m_MusicConfPool.SaveMenuItemIndex(item.Index);
		
		NGUITools.PlaySound(m_alButton);
		
		OnMenuClickFinished();
	}
	
	protected void OnMenuClickFinished()
	{
		StopMuisc();
		Load.LoadScence(Scence.Game);
	}
	
	public void OnHard0Click()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		if (item.Hard == 0)
		{
			return;
		}
        item.OnHard0Click();
	}
	
	public void OnHard1Click()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		if (item.Hard == 1)
		{
			return;
		}
        item.OnHard1Click();
	}
	
	public void OnHard2Click()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		if (item.Hard == 2)
		{
			return;
		}
        item.OnHard2Click();
	}
	
	public void OnBombClick()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
        item.OnBombClick();
	}
	
	public void OnReplayClick()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		
		MusicConf MC = Conf.Instance.m_MusicConfPool.Get(item.Index);
		if (MC == null)
		{
			return;
		}
		// Replay path is GPYPath + "Game" + ID + a letter for the difficulty; for example ID 12 on
		// Hard 1 gives "Game12B.gpy". A Hard value outside 0 to 2 adds no letter.
		string strGPYFile = Conf.Instance.m_ConfAndroid.GPYPath + "Game" + MC.ID;
		if (item.Hard == 0)
		{
			strGPYFile += "A";
		}
		else if (item.Hard == 1)
		{
			strGPYFile += "B";
		}
		else if (item.Hard == 2)
		{
			strGPYFile += "C";
		}
		strGPYFile += ".gpy";
		if (!Conf.Instance.m_RePlay.Read(strGPYFile))
		{
			return;
		}
		
		Conf.Instance.Pause = true;
		// The song and difficulty come from the replay data that was read, not from the centered
		// item.
		Conf.Instance.m_MusicConfPool.ID = Conf.Instance.m_RePlay.ID;
		Conf.Instance.m_MusicConfPool.Hard = Conf.Instance.m_RePlay.Hard;
		
		StopMuisc();
		Load.LoadScence(Scence.GameReplayOther);
	}
	
	public void OnStoreClick()
	{
        Conf.Instance.m_ConfAndroid.Adeasou();
		enabled = false;
		Conf.Instance.Pause = true;
		
		StopMuisc();
		Load.LoadScence(Scence.Store);
	}
	
	public void OnBaoAdClick()
	{
        if (Conf.Instance.TitleURL != null && Conf.Instance.TitleURL!=string.Empty)
        {
            //弹框
            if (Conf.Instance.OnBaoAdURL.Length > 0)
            {
                Conf.Instance.ISOpenUrl = true;
                Conf.Instance.OnclickOntice();
                return;
            }
            Application.OpenURL(Conf.Instance.OnBaoAdURL);
            return;
        }
        enabled = false;
		Conf.Instance.Pause = true;
		
		StopMuisc();
		Load.LoadScence(Scence.Store);
	}
	
	public void OnRankClick()
	{
		MusicDraggableItem item = m_Items[m_iCellMain].GetComponent<MusicDraggableItem>();
		MusicConf MC = Conf.Instance.m_MusicConfPool.Get(item.Index);
		if (MC == null)
		{
			return;
		}
		
		Rank rank = Unitil.AddChild<Rank>(GameObject.Find("/UI Root (3D)"), m_PrefabRank,-500.0f);
		rank.Show(MC.ID, item.Hard,0,0,0,0,0,false,-1,-1,-5.0f,false);
	}
	
	//移动
	protected override void MoveRelative(Vector3 relative)
	{
		// The clip range is shifted by the opposite amount, so the visible window stays in place
		// on screen while the content moves.
		mTrans.localPosition += relative;
		
		Vector4 co = mPanel.clipRange;
		co.x -= relative.x;
		co.y -= relative.y;
		mPanel.clipRange = co;
		
		UpdatePlane();
		m_bMoveing = true;
	}

	void SetToMainIndex()
	{
		StartCoroutine(cortSetToMainIndex(0.3f));
	}

	public IEnumerator cortSetToMainIndex(float DelayTime)
	{
		// Both flags are set before the wait, so the next Moveed lays the cells out silently.
		m_bEnAutoToChoisedOnce = true;
		m_bEnUpdateMusicItemOnce = true;
		yield return new WaitForSeconds(DelayTime);
		// If the help flag for this version is not stored as 1, the return-from-game path is
		// skipped.
		bool bHelp = PlayerPrefs.GetInt("Menu_" + Conf.Instance.Ver + "_Help1", 0) == 1 ? false :true;
		if (bHelp)
		{
			Conf.Instance.m_BaoAD = false;
		}
		
		if (Conf.Instance.m_BaoAD)//之前是玩游戏
		{
			if (m_iMainIndex == -1)
			{
				Conf.Instance.m_BaoAD = false;
				Moveed();
				yield break;
			}
			
			Conf.Instance.m_BaoAD = false;

			print("22222222222222222222222222222222");
			yield return new WaitForSeconds(DelayTime);
			// After a game, the list is nudged by one fixed step and then snapped.
			MoveRelative(new Vector3(0, -100, 0));
			Moveed();

		}
        else
        {
            if (m_iMainIndex == Conf.Instance.m_iSoundItem)
            {
                Moveed();
                yield break;
            }

            // Moves 100 units per pass and starts a new coroutine, so the list keeps stepping
            // until the centered item's Index equals m_iSoundItem.
            MoveRelative(new Vector3(0, 100, 0));
            Moveed();

            StartCoroutine(cortSetToMainIndex(DelayTime));
        }
	}

	//移动完成时候调用
	protected override void Moveed()
	{
		bool bMove = false;
		int nMainIndex = GetMainIndex(ref bMove);
		// Keeps at least two cells above the center and two below it. With 7 cells, a nearest slot
		// of 1 moves the last cell to the front, so the slot becomes 2; a nearest slot of 4 or
		// more moves the first cell to the back.
		if (nMainIndex < 2)
		{
			UpdatePlane(1);
			nMainIndex = GetMainIndex(ref bMove);
		}
		else if (nMainIndex >= m_Items.Count - 3)
		{
			UpdatePlane(-1);
			nMainIndex = GetMainIndex(ref bMove);
		}
		
		m_iCellMain = nMainIndex;
		m_iMainIndex = m_Items[nMainIndex].GetComponent<MusicDraggableItem>().Index;
		
		// When nothing is off center and no forced update is pending, only the move state is
		// reset.
		if (!bMove && !m_bEnUpdateMusicItemOnce)
		{
			m_bMoveing = false;
			m_fLastMoveTime = Time.time;
			return;
		}
		m_bEnUpdateMusicItemOnce = false;
		
		// Layout baseline: the cells sit at cy plus or minus multiples of the scaled cell height,
		// measured from the main slot.
		float cy = mPanel.clipRange.y + m_fCenter + 30;
		for (int i = 0, imax = m_Items.Count; i < imax; ++i)
		{
			Transform tform = m_Items[i];
			MusicDraggableItem item = tform.GetComponent<MusicDraggableItem>();
			item.SetStarsState(true);
			
			if (i < nMainIndex)
			{
				float offset = (nMainIndex - i) * m_fCellHeight * m_fCellSmall;
				tform.localPosition = new Vector3(40, cy + offset, 0);
				tform.localScale = new Vector3(m_fCellSmall, m_fCellSmall, 1);
				item.SetMenu();
			}
			else if (i == nMainIndex)
			{
				tform.localPosition = new Vector3(40, cy, 0);
				item.SetStarsState(false);
				if (m_bChangeAnItem)
				{
					m_bChangeAnItem = false;
					item.SetHardState(true);
					item.SetStartBtnState(true);
				}
				item.SetMenuMain();
			}
			else
			{
				float offset = (i - nMainIndex) * m_fCellHeight * m_fCellSmall;
				tform.localPosition = new Vector3(40, cy - offset, 0);
				tform.localScale = new Vector3(m_fCellSmall, m_fCellSmall, 1);
				item.SetMenu();
			}
		}

		m_bMoveing = false;
		m_fLastMoveTime = Time.time;
		
		if (enabled)
		{
			if (!m_bEnAutoToChoisedOnce)
			{
				NGUITools.PlaySound(m_alMenuSelect);
			}
			m_bEnAutoToChoisedOnce = false;
		}
	}
	
	private void UpdatePlane()
	{
		// A nonzero correction means the content has run past the panel's edge. Its sign selects
		// which end cell is moved to the other end.
		Vector3 cor = mPanel.CalculateConstrainOffset(bounds.min, bounds.max);
		if (cor.sqrMagnitude > 0.001f)
		{
			UpdatePlane(cor.y);
		}
	}
	
	private void UpdatePlane(float y)
	{
		// Negative y: the top cell moves below the bottom cell, takes new content through Up from
		// the last item's Index, and goes to the end of m_Items.
		if (y < 0)
		{
			Transform firstInst		= m_Items[0];
			Transform lastInst		= m_Items[m_Items.Count - 1];
			MusicDraggableItem first= firstInst.GetComponent<MusicDraggableItem>();
			MusicDraggableItem last	= lastInst.GetComponent<MusicDraggableItem>();
			
			first.SetHardState(false);
			first.SetStartBtnState(false);
			first.Up(last.Index);
			m_bChangeAnItem = true;
			
			float firstPosX				= 40;
			float firstPosY				= m_fCellHeight * m_fCellSmall;
			float firstScale			= m_fCellSmall;
			float firstColliderSizeX	= 680;
			
			firstInst.localPosition			= new Vector3(firstPosX, (lastInst.localPosition.y - firstPosY), 0);
			firstInst.localScale			= new Vector3(firstScale, firstScale, 1);
			((BoxCollider)firstInst.collider).size	= new Vector3(firstColliderSizeX, 120, 0);
			
			// Bounds are recomputed at once so that the next constraint check sees the new extent.
			mBounds							= NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			
			m_Items.Add(firstInst);
			m_Items.RemoveAt(0);
		}
		else if (y > 0)
		{
			Transform lastInst		= m_Items[m_Items.Count - 1];
			Transform firstInst		= m_Items[0];
			MusicDraggableItem last = lastInst.GetComponent<MusicDraggableItem>();
			MusicDraggableItem first= firstInst.GetComponent<MusicDraggableItem>();
			
			last.SetHardState(false);
			last.SetStartBtnState(false);
			last.Down(first.Index);
			m_bChangeAnItem = true;
			
			float lastPosX			= 40;
			float lastPosY			= m_fCellHeight * m_fCellSmall;
			float lastScale			= m_fCellSmall;
			float lastColliderSizeX	= 680;
			
			lastInst.localPosition		= new Vector3(lastPosX, firstInst.localPosition.y + lastPosY, 0);
			lastInst.localScale			= new Vector3(lastScale, lastScale, 1);
			((BoxCollider)lastInst.collider).size	= new Vector3(lastColliderSizeX, 120, 0);
			
			mBounds						= NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			
			m_Items.Insert(0, lastInst);
			m_Items.RemoveAt(m_Items.Count - 1);
		}
	}
	
	private void Reposition()
	{
		float posx		= 0;
		float posy		= 0;
		float scale		= 0;
		float colliderx = 0;
		
		for (int i = 0, imax = m_Items.Count; i < imax; ++i)
		{
			Transform tform			= m_Items[i];
			bool	  bMainMusic	= false;
			
			// Slot 1 becomes the main cell. m_MenuItemIDs must have at least as many entries as
			// m_Items has.
			lock (Conf.Instance)
			{
				if (i == 1)
				{
					m_iCellMain = i;
					m_iMainIndex = Conf.Instance.m_MusicConfPool.m_MenuItemIDs[i];
					bMainMusic = true;
				}
				MusicDraggableItem item = tform.GetComponent<MusicDraggableItem>();
				item.Set(Conf.Instance.m_MusicConfPool.m_MenuItemIDs[i],bMainMusic);
				item.SetLogoSmall(Conf.Instance.m_MusicConfPool.m_MenuItemIDs[i]);
			}
			
			posx		= 40;
			// posy is decreased before use, so with a cell height of 120 and a scale of 1 the
			// cells sit at -120, -240, -360 and so on, and m_fCenter becomes -240.
			posy		-= m_fCellHeight * m_fCellSmall;
			scale		= m_fCellSmall;
			colliderx	= 680;
			if (bMainMusic)
			{
				m_fCenter	= posy;
			}
			
			tform.localPosition	= new Vector3(posx, posy, 0);
			tform.localScale	= new Vector3(scale, scale, 1);
			((BoxCollider)tform.collider).size	= new Vector3(colliderx, 120, 0);
		}
	}

	int GetMainIndex(ref bool bMove)
	{
		int		index	= 0;
		// If every cell is farther than 10000 away, slot 0 is returned with bMove false.
		float	mindist = 10000;
		float	offset	= 0;
		float	y		= mPanel.clipRange.y;
		for (int i = 0, imax = m_Items.Count; i < imax; ++i)
		{
			Transform tform		= m_Items[i];
			float tempy			= tform.localPosition.y - y;
			tempy				= tempy - (m_fCenter + 30);
			float dist			= Mathf.Abs(tempy);
			if (dist < mindist)
			{
				offset	= tempy;
				mindist = dist;
				index	= i;
			}
		}
		
		// Any offset above 0.001 counts as off center, which makes Moveed redo the layout.
		if (Mathf.Abs(offset) <= 0.001f)
		{
			bMove = false;
		}
		else
		{
			bMove = true;
		}
		return index;
	}

	public IEnumerator ListenSound(string strSoundName)
	{
		// Nothing is previewed while Conf.Instance.Pause is set, for example after a scene change
		// has started.
		if (Conf.Instance.Pause)
		{
			yield break;
		}
		
		if (Application.platform == RuntimePlatform.Android)
		{
			string strFile = Conf.Instance.m_ConfAndroid.Path + strSoundName + ".mp3";
			Conf.Instance.m_ConfAndroid.InitMusic(strFile);
			Conf.Instance.m_ConfAndroid.PlayMusic();
		}
		else
		{
			// Other platforms load the mp3 through a file URL, wait for the download and play it
			// only if no error was reported.
			string strFile = "file://" + Conf.Instance.m_ConfAndroid.Path + strSoundName + ".mp3";
			WWW www = NGUITools.OpenURL(strFile);
			
			while (!www.isDone) yield return 0;
			if (!string.IsNullOrEmpty(www.error)) yield break;
			
			NGUITools.PlaySound(www.audioClip);
		}
	}
	
	//音乐终止
	public void StopMuisc()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			Conf.Instance.m_ConfAndroid.StopMusic();
		}
		else
		{
			// Stops the AudioSource on the same object as the scene's AudioListener.
			AudioListener SP_AudioListener = FindObjectOfType(typeof(AudioListener)) as AudioListener;
			if (SP_AudioListener)
			{
				AudioSource source = SP_AudioListener.GetComponent<AudioSource>();
				if (source)
				{
					source.Stop();
				}
			}
		}
	}
	
	public static int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}
}

/// <summary>
/// One row of rank data: the scores, hit counts and the user id are kept as strings, and Bomb as a
/// flag.
/// </summary>
public class RankItem
{
	public string Score			{ get; set; }
	public string Hit			{ get; set; }
	public string MaxHit		{ get; set; }
	public string Mis			{ get; set; }
	public bool Bomb			{ get; set; }
	public string UserUuid		{ get; set; }
	public string UpdateTime	{ get; set; }
	public string GPY			{ get; set; }
}
