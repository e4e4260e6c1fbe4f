/// <summary>
/// Holds one store entry's data and derives its Install, FileNew and Buy flags from PriceType and
/// the state in Conf.Instance. InitNew and InitBuy both read Install, so InitInstall is expected to
/// run before them. Price types 0 to 2 are checked against the music configuration pool, while
/// types from 101 to 200 are checked through global prop objects or only mirror Install.
/// </summary>
public class StoreItem
{
		private int m_iID;
		private int m_iPrice;
		private int m_iConf0Ver;
		private int m_iConf1Ver;
		private int m_iConf2Ver;
		private string m_strLogoFile = string.Empty;
		private string m_strNameFile = string.Empty;
		private string m_strMusicFile = string.Empty;
		private string m_strHard0File = string.Empty;
		private string m_strHard1File = string.Empty;
		private string m_strHard2File = string.Empty;
		private bool m_bInstall;
		private bool m_bBuy;
		private bool m_bNew;
		private bool m_bFileNew;
		private int m_iPriceType;
		private string m_strUrl = string.Empty;
		private int m_iGameVer;

		public int ID
		{
				set { m_iID = value;}
				get { return m_iID;}
		}
		
		public int Price
		{
				set { m_iPrice = value;}
				get { return m_iPrice;}
		}
		
		public int Conf0Ver
		{
				set { m_iConf0Ver = value;}
				get { return m_iConf0Ver;}
		}

		public int Conf1Ver
		{
				set { m_iConf1Ver = value;}
				get { return m_iConf1Ver;}
		}
		
		public int Conf2Ver
		{
				set { m_iConf2Ver = value;}
				get { return m_iConf2Ver;}
		}
		
		public string LogoFile
		{
				set { m_strLogoFile = value;}
				get { return m_strLogoFile;}
		}
		
		public string NameFile
		{
				set { m_strNameFile = value;}
				get { return m_strNameFile;}
		}
		
		public string MusicFile
		{
				set { m_strMusicFile = value;}
				get { return m_strMusicFile;}
		}
		
		public string Hard0File
		{
				set {  m_strHard0File = value;}
				get { return m_strHard0File;}
		}
		
		public string Hard1File
		{
				set {  m_strHard1File = value;}
				get { return m_strHard1File;}
		}
		
		public string Hard2File
		{
				set {  m_strHard2File = value;}
				get { return m_strHard2File;}
		}
		
		public bool Install
		{
				set { m_bInstall = value;}
				get { return m_bInstall;}
		}

		public bool Buy
		{
				set { m_bBuy = value;}
				get { return m_bBuy;}
		}

		public bool New
		{
				set { m_bNew = value;}
				get { return m_bNew;}
		}
		
		public bool FileNew
		{
				set { m_bFileNew = value;}
				get { return m_bFileNew;}
		}
		
		public int PriceType
		{
				set { m_iPriceType = value;}
				get { return m_iPriceType;}
		}

		public string Url
		{
				set { m_strUrl = value;}
				get { return m_strUrl;}
		}

		public int GameVer
		{
				set { m_iGameVer = value;}
				get { return m_iGameVer;}
		}
		
		/// <summary>
		/// Install keeps its previous value for any price type other than 0, 1, 2, 101, 102 or 103.
		/// </summary>
		public void InitInstall()
		{
				if (m_iPriceType == 0 || m_iPriceType == 1 || m_iPriceType == 2) {
						if (Conf.Instance.m_MusicConfPool.GetMusicConf(ID) != null) {
								Install = true;
						} else {
								Install = false;
						}
				} else 
				if (m_iPriceType == 101) {
						Install = Conf.Instance.m_cdGlobal.m_PropAdGameDel.IsInstall();
				} else
				if (m_iPriceType == 102) {
						Install = Conf.Instance.m_cdGlobal.m_PropAdAllDel.IsInstall();
				} else
				if (m_iPriceType == 103) {
						Install = Conf.Instance.m_cdGlobal.m_PropStarAdd1.IsInstall();
				}
		}
		
		public void InitNew()
		{
				// Starting from false means any price type outside 0 to 2 and 101 to 200 ends with
				// FileNew false.
				m_bFileNew = false;
				if (m_iPriceType == 0 || m_iPriceType == 1 || m_iPriceType == 2) {
						if (Install) {
								// Each difficulty slot that has a file name is checked in order 0,
								// 1, 2; the first slot whose local configuration is missing or has
								// a different ConfVer sets FileNew and returns. For example, a
								// Conf0Ver of 3 against a local ConfVer of 2 marks the entry new.
								if (Hard0File.Length > 0) {
										MusicConfItem mc = Conf.Instance.m_MusicConfPool.GetMusicConfItem(ID, 0);
										if (mc != null) {
												if (mc.ConfVer != Conf0Ver) {
														m_bFileNew = true;
														return;
												}
										} else {
												m_bFileNew = true;
												return;
										}
								}
								if (Hard1File.Length > 0) {
										MusicConfItem mc = Conf.Instance.m_MusicConfPool.GetMusicConfItem(ID, 1);
										if (mc != null) {
												if (mc.ConfVer != Conf1Ver) {
														m_bFileNew = true;
														return;
												}
										} else {
												m_bFileNew = true;
												return;
										}
								}
								if (Hard2File.Length > 0) {
										MusicConfItem mc = Conf.Instance.m_MusicConfPool.GetMusicConfItem(ID, 2);
										if (mc != null) {
												if (mc.ConfVer != Conf2Ver) {
														m_bFileNew = true;
														return;
												}
										} else {
												m_bFileNew = true;
												return;
										}
								}
						} else {
								// An entry that is not installed shows the store's New flag
								// instead of the file version check.
								m_bFileNew = m_bNew;
						}
				} else 
				if (m_iPriceType >= 101 && m_iPriceType <= 200) {
						if (Install) {
								m_bFileNew = false;
						} else {
								m_bFileNew = m_bNew;
						}
				}
		}
		
		public void InitBuy()
		{
				if (m_iPriceType == 0 || m_iPriceType == 1 || m_iPriceType == 2) {
						// An entry that is not installed takes Buy from the store record for its
						// ID, while an installed entry always counts as bought.
						if (!Install) {
								m_bBuy = Conf.Instance.m_cdStore.IsInstall(ID);
						} else {
								m_bBuy = true;
						}
				} else
				if (m_iPriceType >= 101 && m_iPriceType <= 200) {
						m_bBuy = Install;
				}
		}
}
