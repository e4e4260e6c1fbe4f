/*
 * Manages the library of playable songs. Init copies bundled resources into the SD folder, then
 * starts a worker thread. That thread decrypts each ".jar" song file there and adds it, merging
 * difficulties of the same set ID into one MusicConf. After each directory entry it rebuilds the
 * eight menu slots. The slots hold list indices, with -1 for a blank slot, arranged around a
 * selected index by SaveMenuItemIndex. The remaining methods look songs up by list index or set
 * ID, unlock items from the achievement score, and check completion conditions across all songs.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using MusicBox;
using System.Threading;

/// <summary>
/// 音乐对象配置库
/// </summary>
public class MusicConfPool
{
    private int m_iID = 1;
    private int m_iHard = 0;// 难度，0，1，2分别表示简单，中级，上级
    /// <summary>
    /// Each slot holds an index into m_arMusics, or -1 for a blank slot between the end and the
    /// start of the list.
    /// </summary>
    public int[] m_MenuItemIDs = new int[8];

    // 当前选中了哪个key
    private int m_iSelectIndex = 0;
    /// <summary>
    /// Set by Init before the worker thread starts, which also locks on it.
    /// </summary>
    Conf m_Conf = null;
    string m_strSD;

    /// <summary>
    /// Replaced by a new list on each add instead of being changed in place, so a loop already
    /// running over the old list does not see the change.
    /// </summary>
    ArrayList m_arMusics = new ArrayList();

    [DllImport("MusicBox.dll")]
    static extern string Decrypt(byte[] input);

    /// <summary>
    /// 游戏ID
    /// </summary>
    public int ID
    {
        get { return m_iID; }
        set { m_iID = value; }
    }

    /// <summary>
    /// 游戏的难度设置
    /// </summary>
    public int Hard
    {
        get { return m_iHard; }
        set { m_iHard = value; }
    }

    // 加载所有的神曲定义
    public void Init()
    {
        // Every slot starts blank until the worker thread fills the list.
        for (int i = 0, iCount = m_MenuItemIDs.Length; i < iCount; i++)
        {
            m_MenuItemIDs[i] = -1;
        }

        m_Conf = Conf.Instance;

        m_strSD = m_Conf.m_ConfAndroid.Path;

        // The logon count decides whether the song files are copied again. When it is 0 they are
        // rewritten even if present; the logos, names and sounds are passed 1 and are copied only
        // when missing.
        int iLogonCount = m_Conf.m_cdGlobal.GetLogonCount();

        InitRes("Logo1", m_strSD + "Logo1.mbx", 1);
        InitRes("Logo2", m_strSD + "Logo2.mbx", 1);
        InitRes("Logo3", m_strSD + "Logo3.mbx", 1);

        InitRes("Name1", m_strSD + "Name1.mbx", 1);
        InitRes("Name2", m_strSD + "Name2.mbx", 1);
        InitRes("Name3", m_strSD + "Name3.mbx", 1);

        InitRes("Sound1", m_strSD + "Sound1.mp3", 1);
        InitRes("Sound2", m_strSD + "Sound2.mp3", 1);
        InitRes("Sound3", m_strSD + "Sound3.mp3", 1);
        InitRes("Title", m_strSD + "Title.mp3", 1);

        InitRes("Game1A_E", m_strSD + "Game1A_E.jar", iLogonCount);
        InitRes("Game1B_E", m_strSD + "Game1B_E.jar", iLogonCount);
        InitRes("Game1C_E", m_strSD + "Game1C_E.jar", iLogonCount);
        InitRes("Game2A_E", m_strSD + "Game2A_E.jar", iLogonCount);
        InitRes("Game2B_E", m_strSD + "Game2B_E.jar", iLogonCount);
        InitRes("Game2C_E", m_strSD + "Game2C_E.jar", iLogonCount);
        InitRes("Game3A_E", m_strSD + "Game3A_E.jar", iLogonCount);
        InitRes("Game3B_E", m_strSD + "Game3B_E.jar", iLogonCount);
        InitRes("Game3C_E", m_strSD + "Game3C_E.jar", iLogonCount);

        // Songs are loaded in the background, so the list and the menu slots grow after Init
        // returns.
        Thread workThread = new Thread(new ThreadStart(this.ThreadWorker));
        workThread.Start();
    }

    void ThreadWorker()
    {
        string[] strFiles;

        try
        {
            // Sorting by full path adds songs in file-name order. A folder that cannot be listed
            // ends the thread with no songs loaded.
            strFiles = System.IO.Directory.GetFiles(m_strSD);
            System.Array.Sort(strFiles);
        }
        catch
        {
            return;
        }

        foreach (string strOrgFile in strFiles)
        {
            string strFile = strOrgFile;
            // Matches any path containing ".jar" after its first character, not only the
            // extension. A failed add is ignored and the scan goes on.
            if (strFile.IndexOf(".jar") > 0)
            {
                try
                {
                    Add(strFile);
                }
                catch
                {
                }
            }

            // Runs after every directory entry, including files that are not songs, so the menu
            // follows the list as it grows.
            lock (m_Conf)
            {
                InitMenuItemIndex();
            }
        }
    }

    // 针对每首神曲定义去读取存档的信息
    public bool Add(string strFile)
    {
        string strXML = string.Empty;
        try
        {
            FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buf = new byte[fs.Length];
            fs.Read(buf, 0, buf.Length);
            fs.Close();
            strXML = MusicBox.ConfSecret.Decrypt(buf);

            if (strXML.Length == 0)
            {
                return false;
            }

            // Parsing and inserting happen under this lock, one file at a time.
            lock (this)
            {
                return Add(strFile, strXML);
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 加载每个神曲
    /// </summary>
    private bool Add(string strFile, string strXML)
    {
        int iSet = 0;
        string strName = string.Empty;
        string strSound = string.Empty;
        string strLogo = string.Empty;
        int iTime = 0;
        int iHard = 0;
        int iAchievement = 0;
        int iLevels0 = 0;
        int iLevels1 = 0;
        int iLevels2 = 0;
        int iLevels3 = 0;
        int iLevels4 = 0;
        int iVer = 0;
        int iConfVer = 0;
        int iStore = 0;
        int iSegCount = 0;

        XmlTextReader xmlInst = new XmlTextReader(new StringReader(strXML));
		xmlInst.XmlResolver = null;
		
		while( xmlInst.Read() )
        {
            if (xmlInst.NodeType == XmlNodeType.Element )
            {
                // The last Set element in the file provides the attributes; every Seg element only
                // adds to the count.
                if (xmlInst.Name.CompareTo("Set") == 0)
                {
                    iSet = Parse.str2int(xmlInst.GetAttribute("ID"));
                    strName = xmlInst.GetAttribute("Name");
                    strSound = xmlInst.GetAttribute("Sound");
                    strLogo = xmlInst.GetAttribute("Logo");
                    iTime = Parse.str2int(xmlInst.GetAttribute("Time"));
                    iHard = Parse.str2int(xmlInst.GetAttribute("Hard"));
                    iAchievement = Parse.str2int(xmlInst.GetAttribute("Achievement"));

                    iLevels0 = Parse.str2int(xmlInst.GetAttribute("Level0"));
                    iLevels1 = Parse.str2int(xmlInst.GetAttribute("Level1"));
                    iLevels2 = Parse.str2int(xmlInst.GetAttribute("Level2"));
                    iLevels3 = Parse.str2int(xmlInst.GetAttribute("Level3"));
                    iLevels4 = Parse.str2int(xmlInst.GetAttribute("Level4"));

                    iVer = Parse.str2int(xmlInst.GetAttribute("Ver"));

                    iConfVer = Parse.str2int(xmlInst.GetAttribute("ConfVer"));

                    iStore = Parse.str2int(xmlInst.GetAttribute("Store"));
                }
                else if (xmlInst.Name.CompareTo("Seg") == 0)
                {
                    iSegCount++;
                }
            }
        }

        // Files without a nonzero Set ID are rejected.
        if (iSet == 0)
        {
            return false;
        }

        // Files whose Ver is older than the configured version are rejected.
        if (iVer < m_Conf.Ver)
        {
            return false;
        }

        // The song is skipped unless its name image, logo image and mp3 all exist in the same
        // folder.
        string strImg = m_strSD + strName + ".mbx";
        if (false == File.Exists(strImg))
        {
            return false;
        }

        string strLogoImg = m_strSD + strLogo + ".mbx";
        if (false == File.Exists(strLogoImg))
        {
            return false;
        }

	    string strSoundMp3 = m_strSD + strSound + ".mp3";
        if (false == File.Exists(strSoundMp3))
        {
            return false;
        }

        // 如果表明是普通，或者专业的，要判断是否已经解锁
        if (iStore == 1 || iStore == 2)
        {
            // Store (1) and Pro (2) songs load only when "MInstall_{ID}" is 1 in the store data.
            int iInstall = m_Conf.m_cdStore.GetInt("MInstall_" + iSet, 0);

            // 未解锁
            if (iInstall != 1)
            {
                return false;
            }
        }

        // 同一首歌曲，可以有3种难度
        foreach (MusicConf musicobj in m_arMusics)
        {
            // A file whose set ID is already loaded adds its difficulty to that entry. A repeat of
            // an existing difficulty returns true without change.
            if (musicobj.ID == iSet)
            {
                return musicobj.Load(m_Conf, strFile, iHard, strName, strSound, strLogo, iTime, iAchievement, iConfVer, iStore, iLevels0, iLevels1, iLevels2, iLevels3, iLevels4, iSegCount);
            }
        }

        MusicConf obj = new MusicConf(iSet);
        if (false == obj.Load(m_Conf, strFile, iHard, strName, strSound, strLogo, iTime, iAchievement, iConfVer, iStore, iLevels0, iLevels1, iLevels2, iLevels3, iLevels4, iSegCount))
        {
            return false;
        }

        ArrayList arMusics = new ArrayList(m_arMusics);
        arMusics.Add(obj);
        m_arMusics = arMusics;
        return true;
    }

    // 加载bundle中的资源
    private void InitSound(string strRes, int iLogonCount)
    {
        string strFile = Conf.Instance.m_ConfAndroid.Path + strRes + ".mp3";

        // Same copy rule as InitRes, with the path built from the resource name plus ".mp3".
        if (iLogonCount > 0 && File.Exists(strFile))
        {
            return;
        }

        TextAsset asset = (TextAsset)Resources.Load(strRes);
        
        if (asset == null)
        {
            return;
        }
        
        try
        {
            byte[] aryFile = asset.bytes;
            File.WriteAllBytes(strFile, aryFile);
        }
        catch
        {
            // A failed write deletes any partial file, so a later existence check does not accept
            // it.
            try { File.Delete(strFile); } catch { }
        }
    }

    // 获取神曲定义对象
    public MusicConf Get(int iIndex)
    {
        // Get and GetItem use the position in the load order; GetMusicConf and GetMusicConfItem
        // search by set ID instead.
        if (iIndex < 0 || iIndex >= m_arMusics.Count)
        {
            return null;
        }

        return m_arMusics[iIndex] as MusicConf;
    }

    /// <summary>
    /// 获取神曲定义对象的每面定义
    /// </summary>
    public MusicConfItem GetItem(int iIndex, int iHard)
    {
        if (iIndex < 0 || iIndex >= m_arMusics.Count)
        {
            return null;
        }

        MusicConf pMusic = m_arMusics[iIndex] as MusicConf;
        if (pMusic == null)
        {
            return null;
        }

        return pMusic.Get(iHard);
    }

    public MusicConfItem GetMusicConfItem(int iID, int iHard)
    {
        foreach (MusicConf musicobj in m_arMusics)
        {
            if (musicobj.ID == iID)
            {
                return musicobj.Get(iHard);
            }
        }

        return null;
    }

    public MusicConf GetMusicConf(int iID)
    {
        foreach (MusicConf musicobj in m_arMusics)
        {
            if (musicobj.ID == iID)
            {
                return musicobj;
            }
        }

        return null;
    }

    public int GetCount()
    {
        return m_arMusics.Count;
    }

    // 检测是否达到成就，解开锁
    public bool Pass()
    {
        bool bFind = false;
        foreach (MusicConf pMusic in m_arMusics)
        {
            for (int i = 0; i < 3; i++)
            {
                MusicConfItem item = pMusic.Get(i);
                
                // Only items that are still locked are checked. The result is true if at least one
                // of them unlocked on this call.
                if (item != null)
                {
                    // 如果没解开的，看可不可以解开
                    if (false == item.Open)
                    {
                        // 有神曲达成，那么调用成就函数
                        if (item.Pass())
                        {
                            bFind = true;
                        }
                    }
                }
            }
        }

        return bFind;
    }

    // 是否全开了
    public bool IsAllOpen()
    {
        // Difficulties that are not loaded are ignored, and an empty library counts as all open.
        foreach (MusicConf pMusic in m_arMusics)
        {
            for (int i = 0; i < 3; i++)
            {
                MusicConfItem item = pMusic.Get(i);
                if (item != null)
                {
                    if (false == item.Open)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public bool GetMinValue(int iMinValue)
    {
        int iOKCount = 0;

        foreach (MusicConf musicobj in m_arMusics)
        {
            // Starts at 100, so a song with no loaded difficulty always counts as passing.
            // Otherwise the song's lowest grade across its difficulties is compared.
            int iCurPass = 100;
            for (int j = 0; j < 3; j++)
            {
                MusicConfItem item = musicobj.Get(j);
                if (item != null)
                {
                    iCurPass =  Mathf.Min(iCurPass, item.Value);
                }
            }

            if (iCurPass >= iMinValue)
            {
                iOKCount++;
            }
        }

        // At least five songs must reach the grade. For example, with iMinValue 4, songs whose
        // lowest grades are 5, 4, 4, 3 and 4 give only four, so the result is false.
        if (iOKCount < 5)
        {
            return false;
        }

        return true;
    }

    public void InitMenuItemIndex()
    {
        // Fills slots with -1, 0, 1 and so on, wrapping to -1 after the last index. With three
        // songs the slots become -1, 0, 1, 2, -1, 0, 1, 2; with none they are all -1.
        int iIndex = -1;

        for (int i = 0, iCount = m_MenuItemIDs.Length; i < iCount; i++)
        {
            // 赋予id
            m_MenuItemIDs[i] = iIndex;
            iIndex++;

            if (iIndex >= GetCount())
            {
                iIndex = -1;
            }
        }
    }

    public void SaveMenuItemIndex(int iIndex)
    {
        if (iIndex < 0)
        {
            iIndex = -1;
        }

        // Kept so ReSaveMenuItemIndex can rebuild the slots around the same selection, for example
        // after the song count changes.
        m_iSelectIndex = iIndex;

        int iAssignID = iIndex;
        // The selection goes in slot 3 and the following indices fill slots 4 to 7, wrapping
        // through -1 back to 0.
        for (int i = 3; i < m_MenuItemIDs.Length; i++)
        {
            // 赋予id
            m_MenuItemIDs[i] = iAssignID;
            iAssignID++;

            if (iAssignID >= GetCount())
            {
                iAssignID = -1;
            }
        }

        // Slots 2 down to 0 take the preceding indices, wrapping from -1 to the last index. With
        // four songs and selection 0, the slots become 2, 3, -1, 0, 1, 2, 3, -1.
        iAssignID = iIndex - 1;
        if (iAssignID < -1)
        {
            iAssignID = GetCount() - 1;
        }

        for (int i = 2; i >= 0; i--)
        {
            // 赋予id
            m_MenuItemIDs[i] = iAssignID;
            iAssignID--;

            if (iAssignID < -1)
            {
                iAssignID = GetCount() - 1;
            }
        }
    }

    public void ReSaveMenuItemIndex()
    {
        SaveMenuItemIndex(m_iSelectIndex);
    }

    public Texture2D GetLock()
    {
        // Returns null if the resource is missing or is not a Texture2D.
        Texture2D texture = Resources.Load(@"Value/Lock") as Texture2D;
        return texture;
    }

    // 加载bundle中的资源
    private void InitRes(string strRes, string strFile, int iLogonCount)
    {
        // A copy that is already present is kept only when iLogonCount is positive; otherwise it
        // is overwritten with the bundled bytes.
        if (iLogonCount > 0 && File.Exists(strFile))
        {
            return;
        }

        TextAsset asset = (TextAsset)Resources.Load(strRes);

        if (asset == null)
        {
            return;
        }

        try
        {
            byte[] aryFile = asset.bytes;
            File.WriteAllBytes(strFile, aryFile);
        }
        catch
        {
            // Removes a partly written file after a failed write, ignoring any error from the
            // delete itself.
            try { File.Delete(strFile); } catch { }
        }
    }
}
