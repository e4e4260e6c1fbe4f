/*
 * Drives the paged store screen. Four category buttons each reset the slots and ask StorePool to
 * load that category, and on success StorePool sends GetStoreSuccess here, which fills the slots
 * from the first page. m_iPos is the pool index shown in the first slot, paging moves it by the
 * slot count, and slot i shows item m_iPos + i. InitPage turns m_iPos and the pool count into page
 * labels and arrow visibility. Slot clicks open a Buy dialog for slots that finished loading, and
 * OnPressMsg plays a slide that changes the page midway.
 */
using UnityEngine;

public class StoreGlidePanel : MonoBehaviour
{
		private static Color m_ColorChoise = new Color(255.0f / 255.0f, 76.0f / 255.0f, 252.0f / 255.0f);
		private static Color m_ColorNormal = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f);
		public GameObject m_PrefabServerTip;
		public GameObject m_PrefabBuy;
		public StoreGlideItem[] m_Items;
		public UISlicedSprite m_usType1;
		public UISlicedSprite m_usType2;
		public UISlicedSprite m_usType3;
		public UISlicedSprite m_usType4;
		private StorePool m_StorePool;
		private UILabel m_ulPage1;
		private UILabel m_ulPage2;
		private GameObject m_goLeft;
		private GameObject m_goRight;
		private UILabel m_ulLePoint;
		private int m_iPos = 0;
		private Vector3[] m_v3ItemPos = new Vector3[6];

		/// <summary>
		/// Swipe direction given to OnPressMsg; Stop starts nothing there.
		/// </summary>
		public enum MoveType {
				Stop = 0,
				Left = 1,
				Right = 2,
		}

		
		// Use this for initialization
		void Start ()
		{
				// Objects are found by absolute scene path, so the hierarchy must keep these
				// names.
				m_StorePool = Unitil.FindComponent<StorePool>("/UI Root (3D)");
				m_ulPage1 = Unitil.FindComponent<UILabel>("/UI Root (3D)/Panel/Page1");
				m_ulPage2 = Unitil.FindComponent<UILabel>("/UI Root (3D)/Panel/Page2");
				m_goLeft = GameObject.Find("/UI Root (3D)/Panel/Left");
				m_goRight = GameObject.Find("/UI Root (3D)/Panel/Right");
				m_ulLePoint = Unitil.FindComponent<UILabel>("/UI Root (3D)/Panel/LePoint/LePoint");
				
				// Category 0 is loaded when the screen opens.
				OnType1Click();
				SetLePoint();
		}
		
		/// <summary>
		/// The four type handlers differ only in the category index passed to StorePool.Init (0 to
		/// 3) and in which button shows its On sprite.
		/// </summary>
		public void OnType1Click()
		{
				m_ulPage1.text = "0";
				m_ulPage2.text = "0";
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i];
						sg.Init();
				}
				// The load runs as a coroutine on this panel; the slots stay blank until it calls
				// GetStoreSuccess.
				StartCoroutine(m_StorePool.Init(0));
				m_usType1.spriteName = "TypeOn1";
				m_usType2.spriteName = "Type2";
				m_usType3.spriteName = "Type3";
				m_usType4.spriteName = "Type4";
		}
		
		public void OnType2Click()
		{
				m_ulPage1.text = "0";
				m_ulPage2.text = "0";
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i];
						sg.Init();
				}
				StartCoroutine(m_StorePool.Init(1));
				m_usType1.spriteName = "Type1";
				m_usType2.spriteName = "TypeOn2";
				m_usType3.spriteName = "Type3";
				m_usType4.spriteName = "Type4";
		}
		
		public void OnType3Click()
		{
				m_ulPage1.text = "0";
				m_ulPage2.text = "0";
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i];
						sg.Init();
				}
				StartCoroutine(m_StorePool.Init(2));
				m_usType1.spriteName = "Type1";
				m_usType2.spriteName = "Type2";
				m_usType3.spriteName = "TypeOn3";
				m_usType4.spriteName = "Type4";
		}
		
		public void OnType4Click()
		{
				m_ulPage1.text = "0";
				m_ulPage2.text = "0";
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i];
						sg.Init();
				}
				StartCoroutine(m_StorePool.Init(3));
				m_usType1.spriteName = "Type1";
				m_usType2.spriteName = "Type2";
				m_usType3.spriteName = "Type3";
				m_usType4.spriteName = "TypeOn4";
		}
		
		/// <summary>
		/// Slots not yet loaded, or whose load failed, ignore clicks. Otherwise a Buy dialog is
		/// added under the pool object at depth -500 and shown for this slot.
		/// </summary>
		public void OnItem0Click()
		{
				StoreGlideItem sg = m_Items[0].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void OnItem1Click()
		{
				StoreGlideItem sg = m_Items[1].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void OnItem2Click()
		{
				StoreGlideItem sg = m_Items[2].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void OnItem3Click()
		{
				StoreGlideItem sg = m_Items[3].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void OnItem4Click()
		{
				StoreGlideItem sg = m_Items[4].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void OnItem5Click()
		{
				StoreGlideItem sg = m_Items[5].GetComponent<StoreGlideItem>();
				if (!sg.InitSucess) {
						return;
				}
				Buy b = Unitil.AddChild<Buy>(m_StorePool.gameObject, m_PrefabBuy, -500.0f);
				StartCoroutine(b.Show(sg));
		}
		
		public void GetStoreSuccess()
		{
				// A newly loaded category always starts at the first page.
				m_iPos = 0;
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i].GetComponent<StoreGlideItem>();
						sg.Refurbish(i+m_iPos, true);
				}
				
				InitPage();
		}
		
		public void Left()
		{
				LeftClick(true);
		}

		public void Right()
		{
				RightClick(true);
		}
		
		public void LeftWioutWait()
		{
				LeftClick(false);
		}

		public void RightWioutWait()
		{
				RightClick(false);
		}
		
		public void LeftClick(bool bWaitForShow)
		{
				// Steps back one full page; a negative start means the first page is already
				// shown.
				int iPos = m_iPos - m_Items.Length;
				if (iPos < 0) {
						return;
				}
				// This can only be equal when there are no slots.
				if (m_iPos == iPos) {
						return;
				}
				m_iPos = iPos;
				
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i].GetComponent<StoreGlideItem>();
						sg.Refurbish(i+m_iPos, bWaitForShow);
				}
				
				InitPage();
		}

		public void RightClick(bool bWaitForShow)
		{
				// Example: with 13 items and 6 slots, m_iPos 12 gives 18, which is past the end,
				// so the last page stays.
				int iPos = m_iPos + m_Items.Length;
				if (iPos >= m_StorePool.Count()) {
						return;
				}
				if (m_iPos == iPos) {
						return;
				}
				m_iPos = iPos;
				
				for (int i=0; i<m_Items.Length; i++) {
						StoreGlideItem sg = m_Items[i].GetComponent<StoreGlideItem>();
						sg.Refurbish(i+m_iPos, bWaitForShow);
				}
				
				InitPage();
		}
		
		private void InitPage()
		{
				if (m_StorePool.Count() == 0) {
						m_ulPage1.text = "0";
						m_ulPage2.text = "0";
					
						m_goLeft.SetActiveRecursively(false);
						m_goRight.SetActiveRecursively(false);
					
						return;
				}
			
				// Example: 13 items and 6 slots give a total of 13/6 + 1 = 3 pages, and m_iPos 12
				// gives page 12/6 + 1 = 3. 12 items give exactly 2 pages.
				int iPage0 = m_iPos / m_Items.Length;
				iPage0 += 1;
				int iPage1;
				if (m_StorePool.Count() % m_Items.Length != 0) {
						iPage1 = 1;
				} else {
						iPage1 = 0;
				}
			
				int iPage2 = m_StorePool.Count() / m_Items.Length + iPage1;
			
				m_ulPage1.text = iPage0.ToString();
				m_ulPage2.text = iPage2.ToString();
			
				bool bLeft = true;
				bool bRight = true;
				// The arrows hide on the first and last page, so with a single page both are
				// hidden.
				if (iPage0 == 1) {
						bLeft = false;
				}
				if (iPage0 == iPage2) {
						bRight = false;
				}

				m_goLeft.SetActiveRecursively(bLeft);
				m_goRight.SetActiveRecursively(bRight);
		}
		
		public void OnPressMsg(MoveType PressMoveType)
		{
				// The panel slides off one side in 0.4 s, jumps to the other side, then slides
				// back in from 0.6 s. The page swaps at 0.5 s while it is off screen, using the
				// no-wait refurbish. Invoke takes the method name as a string, so renaming the
				// WioutWait methods breaks this.
				float fTime = 0.4f;
				if (PressMoveType == MoveType.Right) {
						Invoke("RightWioutWait", fTime+0.1f);
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(-760.0f, 0.0f, 0.0f), "time", fTime));
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(760.0f, 0.0f, 0.0f), "time", 0.0f, "delay", fTime));
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.0f, 0.0f, 0.0f), "time", fTime, "delay", fTime+0.2f));
				} else if (PressMoveType == MoveType.Left) {
						Invoke("LeftWioutWait", fTime+0.1f);
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(760.0f, 0.0f, 0.0f), "time", fTime));
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(-760.0f, 0.0f, 0.0f), "time", 0.0f, "delay", fTime));
						iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.0f, 0.0f, 0.0f), "time", fTime, "delay", fTime+0.2f));
				}
		}

		public void SetLePoint()
		{
				// Reads the balance from Conf again on every call.
				m_ulLePoint.text = Conf.Instance.m_cdGlobal.GetLePoint().ToString();
		}
		
}
