/*
 * Holds the game's settings and runtime state as one persistent Unity component, reached through
 * the static Instance property, which finds or creates it. When Instance creates the component it
 * also runs Init, which brings up the platform layer and local data stores in order and then
 * starts the version web query. Each scene calls its own InitXxx method to reset the pause flag
 * and tip/message counters and to set up the camera and ad visibility. Web coroutines request
 * through NGUITools.OpenURL, poll isDone every frame, read the first text of a named XML element
 * and save downloads under ConfAndroid paths. Application pause events toggle a background flag
 * that pauses or resumes the scene that is loaded.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

public class Conf : MonoBehaviour {
    #region 成员声明	
    public string m_sBillno;
    public string m_sAmount;
	bool m_bSplash;
	
    public bool Splash
    {
        get
        {
            return m_bSplash;
        }
        set
        {
            m_bSplash = value;
        }
    }
	public int m_iSoundItem;
	bool m_bSound=true;
    public string m_sNick;
	/// <summary>
	/// 是否本地设置过游戏开始的时间了/在安卓端是没用的/在pc端用的
	/// </summary>
	bool isSetStartTime=false;
    public bool IsSetStartTime
    {
        get
        {
            return isSetStartTime;
        }
        set
        {
            isSetStartTime = value;
        }
    }

	/// <summary>
	/// 游戏开始时间/在安卓端是没用的/在pc端用的
	/// </summary>
	public DateTime startime = new DateTime();
    public DateTime Startime
    {
        get
        {
            return startime;
        }
        set
        {
            startime = value;
        }
    }
    public bool m_bNeedBackToTitle;
    public bool m_isLinkOK;
    public bool m_BaoAD = true;
	public string OnticeURL = string.Empty;
	public string OnBaoAdURL = string.Empty;
	public string TitleURL = string.Empty;
	public string LogoURL = string.Empty;
	public string InfoeURL = string.Empty;
	public string TitleName = string.Empty;
	public string LogoName = string.Empty;
	public string InfoeName = string.Empty;
    public bool IsMain = true;
    /// <summary>
    /// Setting Sound also drives the global AudioListener volume, 1 when on and 0 when off, so it
    /// mutes or unmutes all audio at once; the field's initial true does not touch AudioListener
    /// until the setter runs.
    /// </summary>
    public bool Sound {
        get {
            return m_bSound;
        }
        set {
            m_bSound = value;
            if (m_bSound) {
                AudioListener.volume = 1;
            } else {
                AudioListener.volume = 0;
            }
        }
    }

    /// <summary>
    /// 暂停状态
    /// </summary>
    bool m_bPause=false;
    /// <summary>
    /// The setter takes the same lock on this that the counter methods and InitXxx resets use, so
    /// writes are serialized with them; the getter reads without the lock.
    /// </summary>
    public bool Pause {
        get {
            return m_bPause;
        }
        set {
            lock (this)
            {
                m_bPause = value;                
            }
        }
    }

    /// <summary>
    /// 游戏初始化成功
    /// </summary>
    bool m_bInitSucess = false;
    public bool InitSucess {
        get {
            return m_bInitSucess;
        }
        set {
            lock (this) {
                m_bInitSucess = value;                
            }
        }
    }

    /// <summary>
    /// 当前场景
    /// </summary>
    Scence m_Scence;
    /// <summary>
    /// Holds the target scene recorded by LoadScence just before the Load scene starts loading.
    /// </summary>
    public Scence GameScence {
        get {
            return m_Scence;
        }
        set {
            m_Scence = value;
        }
    }

    /// <summary>
    /// 版本号
    /// </summary>
    int m_iVer = 152;
    /// <summary>
    /// Sent as iVer to the web services and built into the PlayerPrefs keys for downloaded ad file
    /// names, so a different value writes under different keys.
    /// </summary>
    public int Ver {
        get {
            return m_iVer;
        }
    }

    /// <summary>
    /// 版本信息
    /// </summary>
    string m_strVerInfo = string.Empty;
    /// <summary>
    /// Filled by InitWebServiceVer from the VerInfo element; stays empty until that request
    /// completes, or for good if it fails.
    /// </summary>
    public string VerInfo {
        get {
            return m_strVerInfo;
        }
    }

    /// <summary>
    /// 更新信息
    /// </summary>
    string m_strUpdateInfo = string.Empty;
    public string UpdateInfo {
        get {
            return m_strUpdateInfo;
        }
    }

    /// <summary>
    /// 是否广告判断
    /// </summary>
    bool m_bAdTip=true;
    public bool AdTip {
        get {
            return m_bAdTip;
        }
        set {
            m_bAdTip = value;
        }
    }

    //计数器
    int m_iTipCount = 0;
    public int TipCount {
        get {
            return m_iTipCount;
        }
    }

    int m_iMsgCount = 0;
    /// <summary>
    /// Incremented when the app goes to the background in the Game scene and decremented when it
    /// returns; every InitXxx that resets counters sets it back to 0.
    /// </summary>
    public int MsgCount {
        get {
            return m_iMsgCount;
        }
    }

    bool m_bRunInBackground = false;
    /// <summary>
    /// Flipped on every OnApplicationPause call instead of being read from a pause argument, so it
    /// stays correct only while pause and resume calls alternate; starts false.
    /// </summary>
    public bool RunInBackground {
        get {
            return m_bRunInBackground;
        }
    }
    /// <summary>
    /// Included both in the EarnLePoint query and in the hash input that signs it.
    /// </summary>
    public static int iPlatform = 1101;
    public static string m_strWeb = "http://www.musicbox-service.example:8080/Admin/MusicBox.asmx";
    public static string m_strGameUrlWeb = "http://www.musicbox-service.example:9000/GamesUrl.asmx/MusicBoxOL";
    public static string m_strWedIndex = string.Empty;
    bool m4_tip_show_already = false;
    /// <summary>
    /// Set only by delM4; nothing in this class clears it again.
    /// </summary>
    public bool M4_tip_show_already {
        get {
            return m4_tip_show_already;
        }
    }
    /// <summary>
    /// Records whether OnApplicationPause stopped a ready or running game, so that on return only
    /// that case calls RestartGame.
    /// </summary>
    bool m_bGamePause = false;
    #endregion

    #region 成员数据
    /// <summary>
    /// Init must see AchievementPool.Init succeed, while the result of MusicConfPool.Init is not
    /// checked.
    /// </summary>
    public MusicConfPool m_MusicConfPool = new MusicConfPool();
    public AchievementPool m_AchievementPool = new AchievementPool();
    public ConfAndroid m_ConfAndroid = new ConfAndroid();
    public ConfScreen m_ConfScreen = new ConfScreen();
	//--本地数据-------
    public ConfDataGlobal m_cdGlobal = new ConfDataGlobal();
    public ConfDataMusic m_cdMusic = new ConfDataMusic();
    public ConfDataAchievement m_cdAchievement = new ConfDataAchievement();
    public ConfDataStore m_cdStore = new ConfDataStore();
    public RePlay m_RePlay = new RePlay();
    int iLePoint;
    /// <summary>
    /// Set by onAppResponse; DowloadAd reads m_code and m_LePoint from these fields as well as from
    /// its parameters, so a second response before the first download finishes changes what the
    /// first one reads.
    /// </summary>
    int m_LePoint;
    int m_code;
    /// <summary>
    /// When true, URLRqust opens the returned ad URL once its response arrives and then clears the
    /// flag, so it fires once per request.
    /// </summary>
    public bool ISOpenUrl = false;
    #endregion

    #region 事件函数
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnApplicationFocus() {
    }

    /// <summary>
    /// Going to the background in the Game scene clears Ready or pauses a running game and
    /// remembers it in m_bGamePause; coming back restarts only such a game. In Menu and Title only
    /// the music is stopped on leaving, and nothing here restarts it.
    /// </summary>
    void OnApplicationPause() {
        m_bRunInBackground = !m_bRunInBackground;
        if (Application.loadedLevelName == "Game") {
            if (m_bRunInBackground) {
                Game component = Unitil.FindComponent<Game>("/UI Root (3D)");                
                if (component.Ready) {
                    component.Ready = false;
                    m_bGamePause = true;                    
                } else if (component.Run) {
                    component.PauseGame();
                    m_bGamePause = true;                    
                } else {
                    m_bGamePause = false;
                }
                AddMsg();
            } else {
                DelMsg();
                if (m_bGamePause) {
                    m_bGamePause = false;
                    Game component = Unitil.FindComponent<Game>("/UI Root (3D)");
                    component.RestartGame();                    
                }
            }
        } else if (Application.loadedLevelName == "Menu") {
            if (m_bRunInBackground) {
                MusicDraggablePanel component = Unitil.FindComponent<MusicDraggablePanel>("/UI Root (3D)/PanelMusic");
                component.StopMuisc();
            }
        } else if (Application.loadedLevelName == "Title") {
            if (m_bRunInBackground) {
                Title component = Unitil.FindComponent<Title>("/UI Root (3D)");
                component.StopMuisc();
            }
        }
    }

    void OnApplicationQuit() {

    }
    #endregion

    #region 成员函数
    /// <summary>
    /// 开始运行游戏
    /// </summary>
    /// 
    static Conf m_SingletonInstance = null;
    /// <summary>
    /// Looks first at the cached reference, then at any Conf already in the scene, and only then
    /// creates a GameObject named Conf_Singleton marked DontDestroyOnLoad. Init runs only on that
    /// creation path; a Conf found in the scene is returned without Init being called here.
    /// </summary>
    public static Conf Instance {
        get {
            if (m_SingletonInstance == null) {
                m_SingletonInstance = FindObjectOfType(typeof(Conf)) as Conf;
                if (m_SingletonInstance == null) {
                    GameObject goInfo = new GameObject();
                    m_SingletonInstance = goInfo.AddComponent(typeof(Conf)) as Conf;
                    goInfo.name = "Conf_Singleton";
                    DontDestroyOnLoad(goInfo);
                    m_SingletonInstance.Init();
                }                
            }
            return m_SingletonInstance;
        }
    }

    /// <summary>
    /// 载入游戏
    /// </summary>
    public System.Collections.IEnumerator LoadScence(Scence s) {        
        // Records the target, yields once, then starts the asynchronous load of the Load scene; it
        // must be run through StartCoroutine or nothing happens.
        GameScence = s;        
        yield return new WaitForSeconds(0f);
	    Application.LoadLevelAsync("Load");
    }

	/// <summary>
	/// 游戏初始化
	/// </summary>
	public void Init() {
        // Each Init returns bool and the first false returns early, leaving InitSucess false and
        // skipping the web query and logon count. Example: if m_cdMusic.Init fails, the
        // achievement, store and pool setups never run.
        Application.runInBackground = true;          
        if (!m_ConfAndroid.Init()) {
            return;
        }
        if (!m_cdGlobal.Init())
		{
            return;
        }
        if (!m_cdMusic.Init())
		{
            return;
        }
        if (!m_cdAchievement.Init())
		{
            return;
        }
        if (!m_cdStore.Init())
		{
            return;
        }
        if (!m_AchievementPool.Init())
		{
            return;
        }
        m_MusicConfPool.Init();         
        // The version query runs as a coroutine that Init does not wait for, so InitSucess is true
        // before VerInfo or UpdateInfo arrive.
        StartCoroutine(InitWebServiceVer());        
		  InitSucess = true;
		m_cdGlobal.AddLogonCount();
	}

	/// <summary>
	/// 初始化Title屏幕
	/// </summary>
	public void InitTitle() {
		// 清除所有参数
		lock(this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
        m_ConfAndroid.SetAdInvisible();
        m_ConfScreen.InitCamera();
        // The ad position is set after the ad is hidden, so it takes effect for the next time the
        // ad is shown.
        m_ConfAndroid.SetAdPos(0, 0, -1, -1);

	}

	public void InitStore() {
		// 清除所有参数
		lock(this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
        m_ConfScreen.InitCamera();
        // Only for a 1280 by 752 screen is the camera shifted to y = -9 after InitCamera, with its
        // z kept.
        if (Screen.width == 1280 && Screen.height == 752) {
            Camera.main.transform.localPosition = new Vector3(0.0f, -9.0f, Camera.main.transform.localPosition.z);
        }
        // The ad is hidden when m_PropAdAllDel reports installed and shown otherwise.
        if (m_cdGlobal.m_PropAdAllDel.IsInstall()) {
            m_ConfAndroid.SetAdInvisible();
        } else {
            m_ConfAndroid.SetAdVisible();
        }
    }

	public void InitHelp() {
        // 清除所有参数
        lock (this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
        m_ConfScreen.InitCamera();
    }

	/// <summary>
	/// 初始化Load屏幕
	/// </summary>
	public void InitLoad() {
		// 清除所有参数
		lock(this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
	}

	public void InitMenu() {
		// 清除所有参数
		lock(this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
        m_ConfScreen.InitCamera();
        m_ConfAndroid.SetAdInvisible();
        // Starts the Menu web request without waiting for it; its result arrives later through
        // SendMessage("Ad").
        StartCoroutine(InitWebServiceMenu());
    }

	/// <summary>
	/// 初始化Game屏幕
	/// </summary>
	public void InitGame() {
		// 清除所有参数
		lock(this) {
			m_bPause = false;
			m_iTipCount = 0;
			m_iMsgCount = 0;
		}
        m_ConfScreen.InitCamera();
        // Any one of the three props reporting installed is enough to hide the ad.
        if (m_cdGlobal.m_PropAdGameDel.IsInstall() || m_cdGlobal.m_PropAdAllDel.IsInstall() || Instance.m_cdGlobal.m_PropStarAdd1.IsInstall()) {
            m_ConfAndroid.SetAdInvisible();
        } else {
            m_ConfAndroid.SetAdVisible();
        }
    }

	public void InitPause() {}

	public void InitResult() {}

	#endregion

	#region 功能函数
	/// <summary>
	/// 增加Tip计数
	/// </summary>
	public void AddTip() {
		// The counters have no bounds here; calling DelTip more often than AddTip drives the count
		// below zero.
		lock(this) {
			m_iTipCount++;
		}
	}

	/// <summary>
	/// 减少Tip计数
	/// </summary>
	public void DelTip() {
		lock(this) {
			m_iTipCount--;
		}
	}

	/// <summary>
	/// 增加Mesaage计数
	/// </summary>
	public void AddMsg() {
		lock(this) {
			m_iMsgCount++;
		}
	}

	/// <summary>
	/// 减少Mesaage计数
	/// </summary>
	public void DelMsg() {
		lock(this) {
			m_iMsgCount--;
		}
	}

    public void delM4() {
        lock (this) {
            m4_tip_show_already = true;
        }
    }

    /// <summary>
    /// 保存歌曲文件到PC或Android
    /// </summary>
    /// <param name="strFile">文件名(带格式)</param>
    /// <param name="www">文件</param>
    /// <param name="bReWrite">是否覆盖</param>
    public static bool SaveMusicFile(string strFile, WWW www, bool bReWrite) {
        // The name and lower-cased extension are split apart, and a png extension is stored as
        // mbx. Example: "song.PNG" is written to Path + "song.mbx".
        string strFileName = Unitil.GetFileName(strFile);
        string strFileExt = Unitil.GetFileExt(strFile).ToLower();
        if (strFileExt.CompareTo("png") == 0) {
            strFileExt = "mbx";
        }
        string strMusicFile = Conf.Instance.m_ConfAndroid.Path + strFileName + "." + strFileExt;

        // 先检测文件是否存在,是否需要取消请求下载
        if (!bReWrite && File.Exists(strMusicFile)) {
            return true;
        }

        // 存储文件
        try {
            // FileMode.Create truncates any existing file; any exception during the write makes
            // the method return false.
            FileStream fsmusic = new FileStream(strMusicFile, FileMode.Create);
            fsmusic.Write(www.bytes, 0, www.bytes.Length);
            fsmusic.Close();
        } catch {
            return false;
        }

        return true;
    }

    public static bool SaveTempFile(string strFile, WWW www) {
        // The name is appended to TempPath exactly as given, with no renaming, and any existing
        // file is overwritten.
        string strMusicFile = Conf.Instance.m_ConfAndroid.TempPath + strFile;

        // 存储文件
        try {
            FileStream fsmusic = new FileStream(strMusicFile, FileMode.Create);
            fsmusic.Write(www.bytes, 0, www.bytes.Length);
            fsmusic.Close();
        } catch {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the same TempPath join as SaveTempFile, so the two agree on names passed in the same
    /// form.
    /// </summary>
    public static bool TempFileExists(string strFile) {
        string strMusicFile = Conf.Instance.m_ConfAndroid.TempPath + strFile;
        return File.Exists(strMusicFile);
    }

    public void onAppActivatedResponse(string strMoney) {
        // The amount is parsed as a double and truncated toward zero. Example: "12.9" gives 12
        // points.
        iLePoint = (int)Parse.str2Double(strMoney);
        // The hash input is the Uuid, the points, the earn way 3, iPlatform and a fixed suffix
        // joined as text, in the same order as the query fields.
        string strEncoding = Conf.Instance.m_ConfAndroid.Uuid + iLePoint + 3 + iPlatform + "SIGN_SALT_PLACEHOLDER";
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        // BitConverter yields uppercase pairs joined by dashes; the next line removes the dashes
        // and lowercases them into a plain 40-character hex string. Encoding.Default depends on
        // the platform.
        string strSHA1 = BitConverter.ToString(sha1.ComputeHash(Encoding.Default.GetBytes(strEncoding)));
        strSHA1 = strSHA1.Replace("-", string.Empty).ToLower();
        // The request is not awaited, so the dialog and the local point credit below happen
        // whatever the server answers.
        NGUITools.OpenURL(m_strWeb + "/EarnLePoint?iLePoint=" + iLePoint + "&iEarnWay=" + 3 + "&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + iPlatform + "&strCode=" + strSHA1);
        Conf.Instance.m_ConfAndroid.ShowInfo("提示", "恭喜你,获得" + iLePoint + "乐币.", "确定");
        Conf.Instance.m_cdGlobal.AddLePoint(iLePoint);
        // 刷新UI
        if (Application.loadedLevelName == "Menu") {
            Menu menu = Unitil.FindComponent<Menu>("/UI Root (3D)");
            if (menu != null) {
                menu.SetLePoint();
            }
        }
    }

    public void onAppResponse(string Money) {
        // Expects "points,code" and splits at the last comma. Example: "50,7" gives m_LePoint 50
        // and m_code 7; input with no comma makes Substring throw before any download starts.
        m_LePoint = (int)Parse.str2Double(Money.Substring(0, Money.LastIndexOf(",")));
        m_code = (int)Parse.str2Double(Money.Substring(Money.LastIndexOf(",") + 1));
        StartCoroutine(DowloadAd(m_LePoint, m_code));
    }
    //下载AD接口
    private System.Collections.IEnumerator DowloadAd(int Money, int code) {
        // The Uuid and ad code are joined, encrypted with EncryptDES into base64, then
        // URL-escaped, because base64 can contain '+', '/' and '='.
        string sDe5 = Conf.Instance.m_ConfAndroid.Uuid + m_code;
        // 组织URL
        string sendStr = "http://www.musicbox-service.example:8080/Admin/MusicBox.asmx/UserDownloadCustomAd?&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iAdID=" + m_code + "&strCode=" + WWW.EscapeURL(EncryptDES(sDe5), System.Text.Encoding.UTF8);
        WWW www = NGUITools.OpenURL(sendStr);
        print("send - DowloadAd = " + sendStr);
        while (!www.isDone)
            yield return 0;
        // A network error ends the coroutine silently, with no message and no points added.
        if (!System.String.IsNullOrEmpty(www.error)) {
            yield break;
        }
        print("recv - DowloadAd = " + www.text);

        string sXml = www.text;
        string sVaildData = readXml(sXml, "string");
        string[] sRecv = sVaildData.Split(',');
        // Only the first comma-separated field of the string element is checked: SUCCESS credits
        // points, ERROR shows the already-downloaded notice, and any other value does nothing.
        if (sRecv[0] == "SUCCESS") {
            // The signed request uses the Money parameter, while the dialog and local credit use
            // the m_LePoint field; they match unless another response has arrived in the meantime.
            string strEncoding = Conf.Instance.m_ConfAndroid.Uuid + Money + 3 + iPlatform + "SIGN_SALT_PLACEHOLDER";
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            string strSHA1 = BitConverter.ToString(sha1.ComputeHash(Encoding.Default.GetBytes(strEncoding)));
            strSHA1 = strSHA1.Replace("-", string.Empty).ToLower();
            NGUITools.OpenURL(m_strWeb + "/EarnLePoint?iLePoint=" + Money + "&iEarnWay=" + 3 + "&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + iPlatform + "&strCode=" + strSHA1);
            Conf.Instance.m_ConfAndroid.ShowInfo("提示", "恭喜你,获得" + m_LePoint + "乐币.", "确定");
            Conf.Instance.m_cdGlobal.AddLePoint(m_LePoint);
            // 刷新UI
            if (Application.loadedLevelName == "Menu") {
                Menu menu = Unitil.FindComponent<Menu>("/UI Root (3D)");
                if (menu != null) {
                    menu.SetLePoint();
                }
            }
        }
        else if (sRecv[0] == "ERROR") {
            Conf.Instance.m_ConfAndroid.ShowInfo("提示", "你已下载过此应用,并获得过乐币", "确定");
        }
    }
    public void OnQQSuccess(string Nick) {
        // The nickname is stored and shown only when the Login object exists; without it the
        // callback changes nothing.
        GameObject goLogin = GameObject.Find("/UI Root (3D)/Login");
        if (goLogin != null) {
            goLogin.SetActiveRecursively(false);
            m_sNick = Nick;
            UILabel component = Unitil.FindComponent<UILabel>("/UI Root (3D)/PanelUI/Nick");
            component.text = m_sNick;
        }
    }
    public System.Collections.IEnumerator InitWebServiceVer() {
        // Reports the version, Uuid, platform 11, current points, achievement score and screen
        // size in one query string; the next line prints the same string.
        WWW wwwWebService = NGUITools.OpenURL(m_strWeb + "/Ver3?iVer=" + Conf.Instance.Ver + "&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + 11 + "&iLePoint=" + m_cdGlobal.GetLePoint().ToString() + "&iAchievement="
                               + m_AchievementPool.GetScore().ToString() + "&iScreenWidth=" + Screen.width.ToString() + "&iScreenHeight=" + Screen.height.ToString());
        print(m_strWeb + "/Ver3?iVer=" + Conf.Instance.Ver + "&strUserUuid=" + Conf.Instance.m_ConfAndroid.Uuid + "&iPlatform=" + 11 + "&iLePoint=" + m_cdGlobal.GetLePoint().ToString() + "&iAchievement="
                               + m_AchievementPool.GetScore().ToString() + "&iScreenWidth=" + Screen.width.ToString() + "&iScreenHeight=" + Screen.height.ToString());
        while (!wwwWebService.isDone)
            yield return 0;
        if (!String.IsNullOrEmpty(wwwWebService.error)) {
            yield break;
        }
        string strUpdateUrl = String.Empty;
        string strAd = String.Empty;
        string strOrthographicSize = String.Empty;
        string strOrthographicX = String.Empty;
        string strOrthographicY = String.Empty;
        InitXMLVer(wwwWebService.text, ref m_strVerInfo, ref m_strUpdateInfo, ref strUpdateUrl, ref strAd, ref strOrthographicSize, ref strOrthographicX, ref strOrthographicY);
        print("strOrthographicSize="+ strOrthographicSize);
        // The three camera values are stored only when a size was received; the size is truncated
        // to an int while X and Y are kept as floats.
        if (strOrthographicSize.Length > 0) {
            PlayerPrefs.SetInt("Global_OrthographicSize", (int)Parse.str2Double(strOrthographicSize));
            PlayerPrefs.SetFloat("Global_OrthographicX", (float)Parse.str2Double(strOrthographicX));
            PlayerPrefs.SetFloat("Global_OrthographicY", (float)Parse.str2Double(strOrthographicY));
            PlayerPrefs.Save();
        }
        if (strAd.Length > 0) {
            string strAdFile = Unitil.GetFileName(strAd) + "." + Unitil.GetFileExt(strAd);
            // The ad file name is saved before downloading, so the key is set even when the file
            // is already cached and the coroutine stops early.
            PlayerPrefs.SetString("WebService_" + Conf.Instance.Ver + "_AD", strAdFile);
            if (TempFileExists(strAdFile)) {
                yield break;
            }
            WWW wwwAd = NGUITools.OpenURL(strAd);
            while (!wwwAd.isDone)
                yield return 0;
            if (!String.IsNullOrEmpty(wwwAd.error)) {
                yield break;
            }
            if (!SaveTempFile(strAdFile, wwwAd)) {
                yield break;
            }
            // Written again after a successful save, with the same value as before.
            PlayerPrefs.SetString("WebService_" + Conf.Instance.Ver + "_AD", strAdFile);
        }
    }

    /// <summary>
    /// Unlike the version query, the MenuAD key is written only after a fresh download; if the file
    /// is already cached, the coroutine returns without setting the key or sending Ad.
    /// </summary>
    public System.Collections.IEnumerator InitWebServiceMenu() {
        WWW wwwWebService = NGUITools.OpenURL(m_strWeb + "/Menu?iVer=" + Conf.Instance.Ver);
        while (!wwwWebService.isDone)
            yield return 0;
        if (!String.IsNullOrEmpty(wwwWebService.error)) {
            yield break;
        }
        string strAd = String.Empty;
        string strUrl = String.Empty;
        InitXMLMenu(wwwWebService.text, ref strAd, ref strUrl);
        if (strAd.Length > 0) {
            string strAdFile = Unitil.GetFileName(strAd) + "." + Unitil.GetFileExt(strAd);
            if (TempFileExists(strAdFile)) {
                yield break;
            }
            WWW wwwAd = NGUITools.OpenURL(strAd);
            while (!wwwAd.isDone)
                yield return 0;
            if (!String.IsNullOrEmpty(wwwAd.error)) {
                yield break;
            }
            if (!SaveTempFile(strAdFile, wwwAd)) {
                yield break;
            }
            PlayerPrefs.SetString("WebService_" + Conf.Instance.Ver + "_MenuAD", strAdFile);   
            GameObject goMenu = GameObject.Find("/UI Root (3D)");
            if (goMenu != null) {
                // DontRequireReceiver keeps SendMessage from raising an error when no script on
                // the UI root handles Ad.
                goMenu.SendMessage("Ad", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// The service returns XML escaped inside a text node, so &amp;lt; and &amp;gt; are turned back
    /// into tags before parsing. The last element name seen decides which output a text node fills,
    /// and a later text under the same name overwrites an earlier one. Example:
    /// "&lt;string&gt;&amp;lt;VerInfo&amp;gt;1.5&amp;lt;/VerInfo&amp;gt;&lt;/string&gt;" sets
    /// strVerInfo to "1.5". Any parse exception is swallowed, keeping the values read so far.
    /// </summary>
    private void InitXMLVer(string strXML, ref string strVerInfo, ref string strUpdateInfo, ref string strUpdateUrl, ref string strAd, ref string strOrthographicSize, ref string strOrthographicX, ref string strOrthographicY) {
        try {
            if (strXML.Length > 0) {
                strXML = strXML.Replace("&lt;", "<");
                strXML = strXML.Replace("&gt;", ">");
                string strName = string.Empty;
                XmlTextReader reader = new XmlTextReader(new StringReader(strXML));
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        strName = reader.Name;
                    } else if (reader.NodeType == XmlNodeType.Text) {
                        if (strName.CompareTo("VerInfo") == 0) {
                            strVerInfo = reader.Value;
                        } else if (strName.CompareTo("UpdateInfo") == 0) {
                            strUpdateInfo = reader.Value;
                        } else if (strName.CompareTo("UpdateUrl") == 0) {
                            strUpdateUrl = reader.Value;
                        } else if (strName.CompareTo("Ad") == 0) {
                            strAd = reader.Value;
                        } else if (strName.CompareTo("OrthographicSize") == 0) {
                            strOrthographicSize = reader.Value;
                        } else if (strName.CompareTo("OrthographicX") == 0) {
                            strOrthographicX = reader.Value;
                        } else if (strName.CompareTo("OrthographicY") == 0) {
                            strOrthographicY = reader.Value;
                        }
                    }
                }   
            }
        } catch {}
    }

    /// <summary>
    /// Same unescape and parse approach as InitXMLVer, filling only the Ad and Url outputs; parse
    /// errors are swallowed.
    /// </summary>
    private void InitXMLMenu(string strXML, ref string strAd, ref string strUrl) {
        try {
            if (strXML.Length > 0) {
                strXML = strXML.Replace("&lt;", "<");
                strXML = strXML.Replace("&gt;", ">");
                string strName = string.Empty;
                XmlTextReader reader = new XmlTextReader(new StringReader(strXML));
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        strName = reader.Name;
                    } else if (reader.NodeType == XmlNodeType.Text) {
                        if (strName.CompareTo("Ad") == 0) {
                            strAd = reader.Value;
                        } else if (strName.CompareTo("Url") == 0) {
                            strUrl = reader.Value;
                        }
                    }
                }
            }
        } catch {}
    }
	
	// 获取公告url
	public void OnclickOntice(){
		StartCoroutine(URLRqust("http://www.musicbox-service.example:8080/Admin/MusicBox.asmx/NoticeContentUrl"));
	}
	
	// 公告请求
	private System.Collections.IEnumerator URLRqust(string url){
		WWW www = NGUITools.OpenURL(url);

        while(!www.isDone)
            yield return 0;
        if(!String.IsNullOrEmpty(www.error))
        {
            yield break;
        }
        print("recv - URLRqust = " + www.text);

        string sXml = www.text;
        string sVaildData = readXml(sXml, "string");
        string[] sRecv = sVaildData.Split(',');
        print("recv - sRecv[0] = " + sRecv[0]);
		OnticeURL = sRecv[0];
		OnBaoAdURL = sRecv[1];
		TitleURL = sRecv[2];
		LogoURL = sRecv[3];
		InfoeURL = sRecv[4];
		if(ISOpenUrl){
			UnityEngine.Application.OpenURL(OnBaoAdURL);
			ISOpenUrl = false;
		}
		// File names are the text after the last slash. Example: ".../img/title.png" gives
		// "title.png". The three downloads then run as separate coroutines in parallel.
		if(TitleURL != null && TitleURL != string.Empty){
			TitleName = TitleURL.Substring(TitleURL.LastIndexOf("/")+1);
			LogoName = LogoURL.Substring(LogoURL.LastIndexOf("/")+1);
			InfoeName = InfoeURL.Substring(InfoeURL.LastIndexOf("/")+1);
			StartCoroutine(SaveLogoBao(TitleURL));
			StartCoroutine(SaveLogoBao(LogoURL));
			StartCoroutine(SaveLogoBao(InfoeURL));
		}
	}	

    public System.Collections.IEnumerator GetGameUrl() {
        WWW www = NGUITools.OpenURL(m_strGameUrlWeb);
        print("send - GetGameUrl = " + m_strGameUrlWeb);

        while (!www.isDone)
            yield return 0;
        if (!String.IsNullOrEmpty(www.error)) {
            yield break;
        }
        print("recv - GetGameUrl = " + www.text);

        string sXml = www.text;
        string sVaildData = Menu.readXml(sXml, "string");
        m_strWedIndex = sVaildData;
        m_strWedIndex = "http://" + m_strWedIndex;
        print("- m_strWedIndex = " + m_strWedIndex);
    }

    #region 关键数据
    /// <summary>
    /// Used as the DES initialization vector by both EncryptDES and DecryptDES, so they must share
    /// it for a round trip.
    /// </summary>
    private static byte[] Keys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

    /// <summary>
    /// The key is the first eight UTF-8 bytes of the key string, since DES needs an 8-byte key, and
    /// the IV comes from Keys. The default DES provider settings are used and the ciphertext is
    /// returned as base64. On any exception the input is returned unchanged, so the result alone
    /// does not show whether encryption happened.
    /// </summary>
    public static string EncryptDES(string encryptString) {
        try {
            string sKey = "DES_KEY_";      // 密钥
            byte[] rgbKey = Encoding.UTF8.GetBytes(sKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        } catch {
            return encryptString;
        }
    }

    /// <summary>
    /// Reverses EncryptDES: base64-decodes, decrypts with the same IV and reads UTF-8. Bad base64
    /// or a bad key makes it return the input unchanged.
    /// </summary>
    public static string DecryptDES(string decryptString) {
        try {
            string sKey = "DES_KEY_";      // 密钥
            byte[] rgbKey = Encoding.UTF8.GetBytes(sKey);
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        } catch {
            return decryptString;
        }
    }

    /// <summary>
    /// Returns the first text node whose most recent opening element has the given name, or an
    /// empty string if there is none. Example: "&lt;string&gt;OK,1&lt;/string&gt;" with "string"
    /// gives "OK,1". Unlike InitXMLVer, it does not unescape and does not catch parse exceptions.
    /// </summary>
    public static string readXml(string strXML, string nodeName) {
        string strName = string.Empty;
        XmlTextReader reader = new XmlTextReader(new StringReader(strXML));
        while (reader.Read()) {
            if (reader.NodeType == XmlNodeType.Element) {
                strName = reader.Name;
            } else if (reader.NodeType == XmlNodeType.Text) {
                if (strName.CompareTo(nodeName) == 0)
                    return reader.Value;
            }
        }
        return string.Empty;
    }

    public void OnGetLePoing() {
        StartCoroutine(AdsOpenSwitch());
    }

    // 广告平台开关
    private System.Collections.IEnumerator AdsOpenSwitch() {
        // 组织URL
        string sendStr = Conf.m_strWedIndex + "/Config.asmx/AdsOpenSwitch?strPartnerPlatform=1.72_360";
        WWW www = NGUITools.OpenURL(sendStr);
        print("send - AdsOpenSwitch = " + sendStr);

        while (!www.isDone)
            yield return 0;
        if (!String.IsNullOrEmpty(www.error)) {
            Instance.m_ConfAndroid.ShowInfo("提示", "网络连接失败,请检查网络后重试!", "确定");
            yield break;
        }
        print("recv - AdsOpenSwitch = " + www.text);

        string sXml = www.text;
        string sVaildData = readXml(sXml, "string");
        string[] sRecv = sVaildData.Split(',');
        if (sRecv[0] == "NO") {
            Instance.m_ConfAndroid.showAdsOffers();
        }
    }
    /// <summary>
    /// YES shows only the ad offers, NO shows the general offers, and anything else does nothing.
    /// </summary>
    private System.Collections.IEnumerator OnlyAdsOpenSwitch() {
        // 组织URL
        string sendStr = "http://www.musicbox-service.example:8082/Config.asmx/AdsOpenSwitch?strPartnerPlatform=Onlyad";
        WWW www = NGUITools.OpenURL(sendStr);
        print("send - OnlyAdsOpenSwitch = " + sendStr);

        while (!www.isDone)
            yield return 0;
        if (!String.IsNullOrEmpty(www.error)) {
            Instance.m_ConfAndroid.ShowInfo("提示", "网络连接失败,请检查网络后重试!", "确定");
            yield break;
        }
        print("recv - OnlyAdsOpenSwitch = " + www.text);

        string sXml = www.text;
        string sVaildData = readXml(sXml, "string");
        string[] sRecv = sVaildData.Split(',');
        if (sRecv[0] == "YES") {
            Instance.m_ConfAndroid.showAdsOffersOnly();
        } else if (sRecv[0] == "NO") {
            Instance.m_ConfAndroid.showAdsOffers();
        }
    }
    #endregion

    /// <summary>
    /// Waits one frame, then splits the URL at its last slash into the file name and the directory
    /// prefix, including the slash. GetFile1 decides whether to read the cached copy from TempPath
    /// or fetch the remote file.
    /// </summary>
    public System.Collections.IEnumerator SaveLogoBao(string url) {
		// 下载文件
		Debug.Log("url: " + url);
		yield return 0;
		string LogoFile1 = url.Substring(url.LastIndexOf("/")+1);
		string LogoFileurl1 = url.Substring(0, url.LastIndexOf("/")+1);
        if (url == null) {
            print("err");
            yield break;
        }
        string strDownLoadFile1 = string.Empty;
        bool bLocal1 = false;
        GetFile1(LogoFile1, LogoFileurl1, ref strDownLoadFile1, ref bLocal1);
        WWW www = null;
        www = NGUITools.OpenURL(strDownLoadFile1);       
        // For a local file on platforms other than iPhone the loop continues without yielding, so
        // it waits inside the same frame until isDone.
        while (!www.isDone) {
            if (bLocal1 && Application.platform != RuntimePlatform.IPhonePlayer)
                continue;
            yield return 0;
        }
        if (!String.IsNullOrEmpty(www.error)) {
            print("!www.error");
            yield break;
        }
        // Remote downloads wait one extra frame before being written.
        if (!bLocal1)
            yield return 0;


        // 下载成功,写入文件
        if (www != null) {
            // Saved with overwrite on, so even a file read from the local cache is rewritten with
            // its own contents.
            if (!SaveMusicFile1(LogoFile1, www, true)) {
                print("SaveMusicFile");
                yield break;
            }
            www.Dispose();
            www = null;
        }
    }
    
    /// <summary>
    /// Matches SaveMusicFile, except that it writes under TempPath and keeps png as png.
    /// </summary>
    public static bool SaveMusicFile1(string strFile, WWW www, bool bReWrite) {
        string strFileName = Unitil.GetFileName(strFile);
        string strFileExt = Unitil.GetFileExt(strFile).ToLower();
        string strMusicFile = Conf.Instance.m_ConfAndroid.TempPath + strFileName + "." + strFileExt;

        // 先检测文件是否存在,是否需要取消请求下载
        if (!bReWrite && File.Exists(strMusicFile)) {
            return true;
        }

        // 存储文件
        try {
            FileStream fsmusic = new FileStream(strMusicFile, FileMode.Create);
            fsmusic.Write(www.bytes, 0, www.bytes.Length);
            fsmusic.Close();
        } catch {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// The local check uses the file name with a lower-cased extension, while the remote URL uses
    /// the name exactly as given. Example: "Logo.PNG" checks TempPath + "Logo.png" but would
    /// download from the directory + "Logo.PNG".
    /// </summary>
    private void GetFile1(string strFile, string strUrl, ref string strDownLoadFile, ref bool bLocal) {
        string strFileName = Unitil.GetFileName(strFile);
        string strFileExt = Unitil.GetFileExt(strFile).ToLower();
        bool existsFile = false;
        string strDetectFile = Conf.Instance.m_ConfAndroid.TempPath + strFileName + "." + strFileExt;
        if (File.Exists(strDetectFile)) {
            existsFile = true;
        }

        if (existsFile) {
            // 文件存在读取本地
            strDownLoadFile = "file://" + strDetectFile;
            bLocal = true;
        } else {
            strDownLoadFile = strUrl + strFile;
            bLocal = false;
        }
    }
#endregion
}
