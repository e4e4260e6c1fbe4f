/*
 * Shows an online leaderboard for one song and difficulty, lets the player upload a result, and
 * plays replays attached to entries. Show stores the result and starts GetRank, which sends a
 * request signed with a SHA-1 code, parses the XML reply with InitRankResult into m_Ranks, and has
 * InitRank fill five pooled rows for the current page. m_RankType records which network action is
 * in progress, so OnOKClick retries it after a failure and OnCancelClick backs out. Uploads go
 * either through a plain HTTP request (UpLoad) or through RankNet with replay bytes (UpLoadFile),
 * depending on the server's RankType value. Every coroutine first shows the loading panel, then
 * either returns to the list or shows a failure tip with OK and Cancel.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Xml;


public class Rank : MonoBehaviour
{
    public GameObject m_PrefabItem;
    public GameObject m_PrefabHelp1;
    public GameObject m_PrefabHelp2;

    GameObject m_goLoad;
    GameObject m_goUI;
    UISprite m_usTip;
    GameObject m_goBomb;
    GameObject m_goLoop;
    GameObject m_goOK;
    GameObject m_goCancel;

    GameObject m_goUpLoad;
    GameObject m_goPos;
    GameObject m_goLePoint;
    GameObject m_goUpLoadPos;
    GameObject m_goLeft;
    GameObject m_goRight;

    RankType m_RankType;
    int m_iID;
    int m_iHard;
    /// <summary>
    /// Result figures from the finished play, set in Show and read back with Get whenever an upload
    /// request is built.
    /// </summary>
    SafeNumber m_Score = new SafeNumber(50);
    SafeNumber m_Hit = new SafeNumber(50);
    SafeNumber m_MaxHit = new SafeNumber(50);
    SafeNumber m_Mis = new SafeNumber(50);
    SafeNumber m_Bomb = new SafeNumber(50);

    /// <summary>
    /// Whether the caller allows uploading; together with m_iUploadPos it decides whether InitRank
    /// hides the upload button and the page arrows.
    /// </summary>
    bool m_bUpLoad = false;
    /// <summary>
    /// -1 means the value is not known yet; InitRank hides the matching panel while it is negative.
    /// For m_iLePoint the panel is hidden at zero or below.
    /// </summary>
    int m_iPos = -1;
    int m_iUploadPos = -1;
    int m_iLePoint = -1;
    /// <summary>
    /// Replay bytes to upload; null selects the plain HTTP upload in OnOKClick, and each successful
    /// upload clears it.
    /// </summary>
    byte[] m_FileContent = null;
    /// <summary>
    /// Zero-based page of five entries within m_Ranks.
    /// </summary>
    int m_iPage = 0;

    /// <summary>
    /// Set from the server's RankType element; 0 makes the upload button send a plain request, and
    /// any other value first offers to send the replay file.
    /// </summary>
    int m_iRankType;

    /// <summary>
    /// When true, InitRank shows the first-time help overlays.
    /// </summary>
    bool m_bResult;

    /// <summary>
    /// Base URL from the server reply; a replay's download URL is this string with the entry's
    /// replay name appended.
    /// </summary>
    string m_strGPYHttp = string.Empty;
    string m_strGPY = string.Empty;
    /// <summary>
    /// -1000 marks that no row on the current page has a replay; ShowHelp2 places nothing while it
    /// holds that value.
    /// </summary>
    int m_iGPYY = -1000;

    /// <summary>
    /// Looks up child objects by name and starts in the loading state: spinner on, no OK or Cancel.
    /// The five rows are built here, before Show can run InitRank on them.
    /// </summary>
    void Awake()
    {
        m_goLoad = Unitil.FindChildGameObject(this.gameObject, "PanelLoad");
        m_goUI = Unitil.FindChildGameObject(this.gameObject, "PanelUI");
        m_usTip = Unitil.FindChildTransformComponent<UISprite>(this.gameObject, "LoadTip");
        m_goBomb = Unitil.FindChildGameObject(this.gameObject, "Sprite (LoadBomb)");
        m_goLoop = Unitil.FindChildGameObject(this.gameObject, "Sprite (Loop)");
        m_goOK = Unitil.FindChildGameObject(this.gameObject, "OK");
        m_goCancel = Unitil.FindChildGameObject(this.gameObject, "Cancel");

        m_goUpLoad = Unitil.FindChildGameObject(this.gameObject, "UpLoad");
        m_goPos = Unitil.FindChildGameObject(this.gameObject, "PanelPos");
        m_goLePoint = Unitil.FindChildGameObject(this.gameObject, "PanelLePoint");
        m_goUpLoadPos = Unitil.FindChildGameObject(this.gameObject, "PanelUpLoadPos");
        m_goLeft = Unitil.FindChildGameObject(this.gameObject, "Left");
        m_goRight = Unitil.FindChildGameObject(this.gameObject, "Right");

        m_goLoad.SetActiveRecursively(true);
        m_goUI.SetActiveRecursively(false);
        m_goBomb.SetActiveRecursively(false);
        m_goLoop.SetActiveRecursively(true);
        m_goOK.SetActiveRecursively(false);
        m_goCancel.SetActiveRecursively(false);

        InitItem();
    }

    /// <summary>
    /// Registers with Conf.Instance.AddTip; Hide undoes this with DelTip.
    /// </summary>
    void Start()
    {
        Conf.Instance.AddTip();
    }

    /// <summary>
    /// fY sets the list panel's vertical position. The state becomes GetRank, so if the fetch
    /// fails, OK retries the fetch and Cancel closes the panel.
    /// </summary>
    public void Show(int iID, int iHard, int iScore, int iHit, int iMaxHit, int iMis, int iBomb, bool bUpLoad, int iUploadPos, int iLePoint, float fY, bool bResult)
    {
        m_iID = iID;
        m_iHard = iHard;
        m_Score.Set(iScore);
        m_Hit.Set(iHit);
        m_MaxHit.Set(iMaxHit);
        m_Mis.Set(iMis);
        m_Bomb.Set(iBomb);
        m_iUploadPos = iUploadPos;
        m_iLePoint = iLePoint;
        m_bResult = bResult;
        m_bUpLoad = bUpLoad;
        Unitil.SetY(m_goUI, fY);

        m_RankType = RankType.GetRank;
        StartCoroutine(GetRank(m_iID, m_iHard));
    }

    public void Hide()
    {
        DestroyObject(this.gameObject);
        Conf.Instance.DelTip();
    }

    /// <summary>
    /// OK is only visible after a failure or on the replay-upload choice screen, so each case
    /// retries or continues the action named by m_RankType.
    /// </summary>
    public void OnOKClick()
    {
        switch (m_RankType)
        {
            case RankType.GetRank:
                {
                    StartCoroutine(GetRank(m_iID, m_iHard));
                    break;
                }
            case RankType.UpLoad:
                {
                    if (m_FileContent == null)
                    {
                        StartCoroutine(UpLoad(m_iID, m_iHard, m_Score.Get(), m_Hit.Get(), m_MaxHit.Get(), m_Mis.Get(), m_Bomb.Get()));
                    }
                    else
                    {
                        StartCoroutine(UpLoadFile(m_iID, m_iHard, m_Score.Get(), m_Hit.Get(), m_MaxHit.Get(), m_Mis.Get(), m_Bomb.Get(), m_FileContent));
                    }
                    break;
                }
            // The player agreed to send the replay: restore the loading-screen button sprites,
            // then upload with the file.
            case RankType.UpLoadChoise:
                {
                    m_RankType = RankType.UpLoad;
                    {
                        UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goOK, "Background");
                        us.spriteName = "LoadOK";
                        us.MakePixelPerfect();
                    }
                    {
                        UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goCancel, "Background");
                        us.spriteName = "LoadCancel";
                        us.MakePixelPerfect();
                    }
                    StartCoroutine(UpLoadFile(m_iID, m_iHard, m_Score.Get(), m_Hit.Get(), m_MaxHit.Get(), m_Mis.Get(), m_Bomb.Get(), m_FileContent));
                    break;
                }
            case RankType.GetGPY:
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY));
                    break;
                }
        }
    }

    /// <summary>
    /// Cancel on a failed fetch closes the panel. On the choice screen it drops the replay and
    /// sends a plain upload. After a failed upload or replay download it goes back to the list,
    /// showing the entries already held in m_Ranks.
    /// </summary>
    public void OnCancelClick()
    {
        switch (m_RankType)
        {
            case RankType.GetRank:
                {
                    Hide();
                    break;
                }
            case RankType.UpLoadChoise:
                {
                    m_RankType = RankType.UpLoad;
                    m_FileContent = null;

                    {
                        UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goOK, "Background");
                        us.spriteName = "LoadOK";
                        us.MakePixelPerfect();
                    }
                    {
                        UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goCancel, "Background");
                        us.spriteName = "LoadCancel";
                        us.MakePixelPerfect();
                    }

                    StartCoroutine(UpLoad(m_iID, m_iHard, m_Score.Get(), m_Hit.Get(), m_MaxHit.Get(), m_Mis.Get(), m_Bomb.Get()));
                    break;
                }
            default:
                {
                    m_RankType = RankType.GetRank;
                    m_goLoad.SetActiveRecursively(false);
                    m_goUI.SetActiveRecursively(true);
                    InitRank();
                    break;
                }
        }
    }

    /// <summary>
    /// m_iRankType comes from the last server reply. With 0 the upload is sent at once; otherwise
    /// the replay recorder supplies the bytes and the loading panel is turned into a choice screen,
    /// with OK and Cancel sprites and the upload tip.
    /// </summary>
    public void OnUpLoadClick()
    {
        if (m_iRankType == 0)
        {
            m_RankType = RankType.UpLoad;
            m_FileContent = null;
            StartCoroutine(UpLoad(m_iID, m_iHard, m_Score.Get(), m_Hit.Get(), m_MaxHit.Get(), m_Mis.Get(), m_Bomb.Get()));
        }
        else
        {
            m_RankType = RankType.UpLoadChoise;
            m_FileContent = Conf.Instance.m_RePlay.UpLoad();

            m_goLoad.SetActiveRecursively(true);
            m_goUI.SetActiveRecursively(false);
            m_goBomb.SetActiveRecursively(false);
            m_goLoop.SetActiveRecursively(false);
            m_goOK.SetActiveRecursively(true);
            m_goCancel.SetActiveRecursively(true);
            {
                UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goOK, "Background");
                us.spriteName = "OK";
                us.MakePixelPerfect();
            }
            {
                UISprite us = Unitil.FindChildTransformComponent<UISprite>(m_goCancel, "Background");
                us.spriteName = "Cancel";
                us.MakePixelPerfect();
            }
            m_usTip.spriteName = "UpLoadTip";
            m_usTip.MakePixelPerfect();
        }
    }

    public void OnCloseClick()
    {
        Hide();
    }

    /// <summary>
    /// The page is clamped at 0. The Left arrow is hidden first and shown again only if the page
    /// really changed. For example, a click on page 0 gives 0, so the arrow stays hidden and
    /// nothing is redrawn.
    /// </summary>
    public void OnLeftClick()
    {
        int iPage = Mathf.Max(m_iPage - 1, 0);
        m_goLeft.SetActiveRecursively(false);
        m_goRight.SetActiveRecursively(true);
        if (m_iPage == iPage)
        {
            return;
        }
        m_goLeft.SetActiveRecursively(true);

        m_iPage = iPage;
        InitRank();
    }

    /// <summary>
    /// The page count is the ceiling of Count/5. With 12 entries there are 3 pages (0 to 2), so a
    /// click on page 2 stays on page 2 and hides Right. With an empty list, Min(1, -1) is -1 and
    /// Max clamps it to page 0.
    /// </summary>
    public void OnRightClick()
    {
        int iMaxPage = m_Ranks.Count / 5;
        if(m_Ranks.Count % 5 != 0)
        {
            iMaxPage = iMaxPage + 1;
        }
        int iPage = Mathf.Max(Mathf.Min(m_iPage + 1, iMaxPage - 1), 0);
        m_goLeft.SetActiveRecursively(true);
        m_goRight.SetActiveRecursively(false);
        if (m_iPage == iPage)
        {
            return;
        }
        m_goRight.SetActiveRecursively(true);

        m_iPage = iPage;
        InitRank();
    }

    /// <summary>
    /// Handles the replay button of row slot 0; the entry index is page*5 + slot (page 2, slot 0
    /// gives 10). It stops if the slot is past the list or the replay name resolves outside the
    /// replay folder. A local copy is played if Replay can read it; otherwise it is downloaded.
    /// m_RankType becomes GetGPY so that OK retries the download after a failure.
    /// </summary>
    public void OnGPYClick0()
    {
        int iIndex = m_iPage * 5 + 0;
        if (iIndex >= m_Ranks.Count)
        {
            return;
        }
        RankItem Rank = m_Ranks[iIndex];
        if (!IsGPYInFolder(Rank.GPY))
        {
            return;
        }
        {
            m_RankType = RankType.GetGPY;
            m_strGPY = Rank.GPY;
            string strFile = Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY;
            if(File.Exists(strFile))
            {
                if(!Replay(strFile))
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
                }
            }
            else
            {
                StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
            }
        }
    }

    /// <summary>
    /// Same as OnGPYClick0, for row slot 1.
    /// </summary>
    public void OnGPYClick1()
    {
        int iIndex = m_iPage * 5 + 1;
        if (iIndex >= m_Ranks.Count)
        {
            return;
        }
        RankItem Rank = m_Ranks[iIndex];
        if (!IsGPYInFolder(Rank.GPY))
        {
            return;
        }
        {
            m_RankType = RankType.GetGPY;
            m_strGPY = Rank.GPY;
            string strFile = Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY;
            if (File.Exists(strFile))
            {
                if (!Replay(strFile))
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
                }
            }
            else
            {
                StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
            }
        }
    }

    /// <summary>
    /// Same as OnGPYClick0, for row slot 2.
    /// </summary>
    public void OnGPYClick2()
    {
        int iIndex = m_iPage * 5 + 2;
        if (iIndex >= m_Ranks.Count)
        {
            return;
        }
        RankItem Rank = m_Ranks[iIndex];
        if (!IsGPYInFolder(Rank.GPY))
        {
            return;
        }
        {
            m_RankType = RankType.GetGPY;
            m_strGPY = Rank.GPY;
            string strFile = Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY;
            if (File.Exists(strFile))
            {
                if (!Replay(strFile))
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
                }
            }
            else
            {
                StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
            }
        }
    }

    /// <summary>
    /// Same as OnGPYClick0, for row slot 3.
    /// </summary>
    public void OnGPYClick3()
    {
        int iIndex = m_iPage * 5 + 3;
        if (iIndex >= m_Ranks.Count)
        {
            return;
        }
        RankItem Rank = m_Ranks[iIndex];
        if (!IsGPYInFolder(Rank.GPY))
        {
            return;
        }
        {
            m_RankType = RankType.GetGPY;
            m_strGPY = Rank.GPY;
            string strFile = Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY;
            if (File.Exists(strFile))
            {
                if (!Replay(strFile))
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
                }
            }
            else
            {
                StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
            }
        }
   }

    /// <summary>
    /// Same as OnGPYClick0, for row slot 4.
    /// </summary>
    public void OnGPYClick4()
    {
        int iIndex = m_iPage * 5 + 4;
        if (iIndex >= m_Ranks.Count)
        {
            return;
        }
        RankItem Rank = m_Ranks[iIndex];
        if (!IsGPYInFolder(Rank.GPY))
        {
            return;
        }
        {
            m_RankType = RankType.GetGPY;
            m_strGPY = Rank.GPY;
            string strFile = Conf.Instance.m_ConfAndroid.GPYPath + m_strGPY;
            if (File.Exists(strFile))
            {
                if (!Replay(strFile))
                {
                    StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
                }
            }
            else
            {
                StartCoroutine(GPYDown(m_strGPYHttp + m_strGPY, strFile));
            }
        }
    }

    /// <summary>
    /// Five row objects reused for every page; m_Ranks holds all entries of the last reply across
    /// all pages and is also passed to RankNet.
    /// </summary>
    List<GameObject> m_Items = new List<GameObject>();
    public List<RankItem> m_Ranks = new List<RankItem>();
    /// <summary>
    /// Places the rows 95 units above the panel origin and 52 units apart going down, 1 unit nearer
    /// on z. Each row's GPY button sends OnGPYClick plus its slot number, so slot i always calls
    /// the handler with the same i. The rows start hidden.
    /// </summary>
    void InitItem()
    {
        Vector3 _pos = m_goUI.transform.position;
        _pos.y += 95;
        _pos.z -= 1;

        for(int i = 0; i < 5; i++)
        {
            GameObject go = Unitil.AddChild(m_goUI, m_PrefabItem, _pos);
            m_Items.Add(go);

            UIButtonMessage ubm = Unitil.FindChildTransformComponent<UIButtonMessage>(go, "GPY");
            ubm.target = this.gameObject;
            ubm.functionName = "OnGPYClick" + i;

            go.SetActiveRecursively(false);
            _pos.y -= 52;
        }
    }

    /// <summary>
    /// Shows the loading state, then requests the leaderboard and polls the request once per frame
    /// until it finishes.
    /// </summary>
    IEnumerator GetRank(int iID, int iHard)
    {
        m_goLoad.SetActiveRecursively(true);
        m_goUI.SetActiveRecursively(false);
        m_goBomb.SetActiveRecursively(false);
        m_goLoop.SetActiveRecursively(true);
        m_goOK.SetActiveRecursively(false);
        m_goCancel.SetActiveRecursively(false);
        {
            m_usTip.spriteName = "LoadTip1";
            m_usTip.MakePixelPerfect();
        }

        // strCode is the lowercase hex SHA-1 of uuid, id, difficulty and a fixed suffix,
        // concatenated as text using Encoding.Default bytes. BitConverter produces "AB-CD-..."
        // form, so the dashes are stripped.
        string strKey = Conf.Instance.m_ConfAndroid.Uuid;
        string strEncoding = strKey + iID + iHard + "RANK_SIGN_SALT_PLACEHOLDER";
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        string strSHA1 = BitConverter.ToString(sha1.ComputeHash(Encoding.Default.GetBytes(strEncoding)));
        strSHA1 = strSHA1.Replace("-", string.Empty).ToLower();
        WWW www = NGUITools.OpenURL(Conf.m_strWeb + "/GetRank?iID=" + iID + "&iHard=" + iHard + "&strKey=" + strKey + "&strCode=" + strSHA1);

        while (!www.isDone)
        {
            yield return 0;
        }

        // An empty error counts as success: the reply replaces m_Ranks and the list opens at page
        // 0. Otherwise the failure tip, bomb sprite, OK and Cancel are shown, with m_RankType
        // unchanged for a retry.
        bool bSuccess = false;
        if (string.IsNullOrEmpty(www.error))
        {
            bSuccess = true;
        }
        if (bSuccess)
        {
            InitRankResult(www.text);
            {
                m_goLoad.SetActiveRecursively(false);
                m_goUI.SetActiveRecursively(true);
            }
            m_iPage = 0;
            InitRank();
        }
        else
        {
            {
                m_usTip.spriteName = "LoadTip2";
                m_usTip.MakePixelPerfect();
            }

            m_goBomb.SetActiveRecursively(true);
            m_goLoop.SetActiveRecursively(false);
            m_goOK.SetActiveRecursively(true);
            m_goCancel.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Sends the result in the query string, signed with the same code as GetRank, which covers
    /// only uuid, id and difficulty. The reply uses the same XML as GetRank and replaces m_Ranks,
    /// along with UploadPos and LePoint.
    /// </summary>
    IEnumerator UpLoad(int iID, int iHard, int iScore, int iHit, int iMaxHit, int iMis, int iBomb)
    {
        m_goLoad.SetActiveRecursively(true);
        m_goUI.SetActiveRecursively(false);
        m_goBomb.SetActiveRecursively(false);
        m_goLoop.SetActiveRecursively(true);
        m_goOK.SetActiveRecursively(false);
        m_goCancel.SetActiveRecursively(false);
        {
            m_usTip.spriteName = "LoadTip1";
            m_usTip.MakePixelPerfect();
        }

        string strKey = Conf.Instance.m_ConfAndroid.Uuid;
        string strEncoding = strKey + iID + iHard + "RANK_SIGN_SALT_PLACEHOLDER";
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        string strSHA1 = BitConverter.ToString(sha1.ComputeHash(Encoding.Default.GetBytes(strEncoding)));
        strSHA1 = strSHA1.Replace("-", string.Empty).ToLower();
        // The URL takes id and difficulty from the fields rather than the parameters; every caller
        // shown passes those same fields.
        WWW www = NGUITools.OpenURL(Conf.m_strWeb + "/RankUpLoad?iGameVer=" + Conf.Instance.Ver + "&iID=" + m_iID + "&iHard=" + m_iHard + "&iBomb=" + iBomb + "&iScore=" + iScore + "&iHit=" + iHit + "&iMaxHit=" + iMaxHit + "&iMis=" + iMis + "&strKey=" + strKey + "&strCode=" + strSHA1);

        while (!www.isDone)
        {
            yield return 0;
        }

        bool bSuccess = false;
        if (string.IsNullOrEmpty(www.error))
        {
            bSuccess = true;
        }
        if (bSuccess)
        {
            InitRankResult(www.text);
            {
                m_goLoad.SetActiveRecursively(false);
                m_goUI.SetActiveRecursively(true);
            }
            {
                m_iPage = 0;
                InitRank();
            }
            m_FileContent = null;
        }
        else
        {
            {
                m_usTip.spriteName = "LoadTip2";
                m_usTip.MakePixelPerfect();
            }

            m_goBomb.SetActiveRecursively(true);
            m_goLoop.SetActiveRecursively(false);
            m_goOK.SetActiveRecursively(true);
            m_goCancel.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Sends the result and replay bytes through RankNet. Progress from 1 to 9 means the upload is
    /// still running, 10 or more means success, and any other value ends as a failure. On success,
    /// Pos, UploadPos and LePoint come from RankNet rather than from XML.
    /// </summary>
    public IEnumerator UpLoadFile(int iID, int iHard, int iScore, int iHit, int iMaxHit, int iMis, int iBomb, byte[] FileContent)
    {
        m_goLoad.SetActiveRecursively(true);
        m_goUI.SetActiveRecursively(false);
        m_goBomb.SetActiveRecursively(false);
        m_goLoop.SetActiveRecursively(true);
        m_goOK.SetActiveRecursively(false);
        m_goCancel.SetActiveRecursively(false);

        {
            m_usTip.spriteName = "LoadTip1";
            m_usTip.MakePixelPerfect();
        }
        RankNet rankNet = new RankNet("rank.example", 6100, Conf.Instance.m_ConfAndroid.Uuid, m_Ranks);
        rankNet.UpRankLoad(iID, iHard, iScore, iHit, iMaxHit, iMis, iBomb, FileContent);
        // If Progress is below 1 right after the call, the loop never waits and the upload is
        // treated as failed at once.
        while (rankNet.Progress >= 1 && rankNet.Progress < 10)
        {
            yield return 0;
        }

        if (rankNet.Progress >= 10)
        {
            m_iPos = rankNet.Pos;
            m_iUploadPos = rankNet.UploadPos;
            m_iLePoint = rankNet.LePoint;
            {
                m_goLoad.SetActiveRecursively(false);
                m_goUI.SetActiveRecursively(true);
            }
            {
                m_iPage = 0;
                InitRank();
            }
            m_FileContent = null;
        }
        else
        {
            {
                m_usTip.spriteName = "LoadTip2";
                m_usTip.MakePixelPerfect();
            }

            m_goBomb.SetActiveRecursively(true);
            m_goLoop.SetActiveRecursively(false);
            m_goOK.SetActiveRecursively(true);
            m_goCancel.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Downloads a replay and writes it with FileMode.Create, replacing any existing copy. A write
    /// exception is swallowed and treated as a failed download. A file that Replay cannot read also
    /// counts as a failure, so OK retries the download via GetGPY and Cancel returns to the list.
    /// </summary>
    IEnumerator GPYDown(string strGPYUrl, string strGPYFile)
    {
        m_goLoad.SetActiveRecursively(true);
        m_goUI.SetActiveRecursively(false);
        m_goBomb.SetActiveRecursively(false);
        m_goLoop.SetActiveRecursively(true);
        m_goOK.SetActiveRecursively(false);
        m_goCancel.SetActiveRecursively(false);
        {
            m_usTip.spriteName = "LoadTip1";
            m_usTip.MakePixelPerfect();
        }
        WWW www = NGUITools.OpenURL(strGPYUrl);
        while (!www.isDone)
        {
            yield return 0;
        }
        bool bDownLoad = false;
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                FileStream file = new FileStream(strGPYFile, FileMode.Create);
                file.Write(www.bytes, 0, www.bytes.Length);
                file.Close();
                bDownLoad = true;
            }
            catch
            {
            }
        }
        if (bDownLoad)
        {
            if (!Replay(strGPYFile))
            {
                bDownLoad = false;
            }
        }
        // On success Replay has already started loading the replay scene; the list is redrawn
        // meanwhile.
        if(bDownLoad)
        {
            m_goLoad.SetActiveRecursively(false);
            m_goUI.SetActiveRecursively(true);
            InitRank();
        }
        else
        {
            {
                m_usTip.spriteName = "LoadTip2";
                m_usTip.MakePixelPerfect();
            }

            m_goBomb.SetActiveRecursively(true);
            m_goLoop.SetActiveRecursively(false);
            m_goOK.SetActiveRecursively(true);
            m_goCancel.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Resolves the replay folder and folder + name to full paths and accepts the name only if the
    /// result is longer than the folder path and starts with it (ordinal compare). For example,
    /// with folder "/d/gpy/", "a.gpy" resolves to "/d/gpy/a.gpy" and is accepted, while "../x"
    /// resolves to "/d/x" and is rejected. An empty or null name, or any path exception, gives
    /// false.
    /// </summary>
    bool IsGPYInFolder(string strGPY)
    {
        if (string.IsNullOrEmpty(strGPY))
        {
            return false;
        }
        try
        {
            string strBase = Conf.Instance.m_ConfAndroid.GPYPath;
            string strBaseFull = Path.GetFullPath(string.IsNullOrEmpty(strBase) ? "." : strBase);
            // When the configured folder ends in a separator, the full form is given one as well,
            // so "/d/gpy/" does not also match "/d/gpy2/...". An empty folder means the current
            // directory.
            bool bBaseIsFolder = string.IsNullOrEmpty(strBase)
                || strBase.EndsWith(Path.DirectorySeparatorChar.ToString())
                || strBase.EndsWith(Path.AltDirectorySeparatorChar.ToString());
            if (bBaseIsFolder
                && !strBaseFull.EndsWith(Path.DirectorySeparatorChar.ToString())
                && !strBaseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                strBaseFull += Path.DirectorySeparatorChar;
            }
            string strFull = Path.GetFullPath(strBase + strGPY);
            return strFull.Length > strBaseFull.Length && strFull.StartsWith(strBaseFull, StringComparison.Ordinal);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false without side effects if the replay recorder cannot read the file, which is how
    /// callers know to download instead. On success it pauses the game, stops the music panel if
    /// one exists, copies the replay's id and difficulty into the music pool, and loads the replay
    /// scene.
    /// </summary>
    bool Replay(string strGPY)
    {
        if (!Conf.Instance.m_RePlay.Read(strGPY))
        {
            return false;
        }
        Conf.Instance.Pause = true;
        MusicDraggablePanel mdp = Unitil.FindComponent<MusicDraggablePanel>("/UI Root (3D)/PanelMusic");
        if (mdp)
        {
            mdp.StopMuisc();
        }
        Conf.Instance.m_MusicConfPool.ID = Conf.Instance.m_RePlay.ID;
        Conf.Instance.m_MusicConfPool.Hard = Conf.Instance.m_RePlay.Hard;
        Load.LoadScence(Scence.GameReplayOther);
        return true;
    }

    /// <summary>
    /// Clears m_Ranks first, so a failed parse leaves an empty or partial list. &amp;lt; and
    /// &amp;gt; are unescaped before reading because the markup can arrive escaped inside the reply
    /// text.
    /// </summary>
    void InitRankResult(string strXML)
    {
        m_Ranks.Clear();
        try
        {
            if (strXML.Length > 0)
            {
                strXML = strXML.Replace("&lt;", "<");
                strXML = strXML.Replace("&gt;", ">");

                // The last element name seen decides which field a text node goes to. A Table
                // start tag opens a new entry, which is appended at its end tag. Pos, GPYHttp,
                // RankType, UploadPos and LePoint set fields of this class rather than of an
                // entry.
                RankItem _LevelRank = null;
                string _strName = string.Empty;

                XmlTextReader reader = new XmlTextReader(new StringReader(strXML));
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        _strName = reader.Name;
                        if (_strName.CompareTo("Table") == 0)
                        {
                            _LevelRank = new RankItem();
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        _strName = reader.Name;
                        if (_strName.CompareTo("Table") == 0)
                        {
                            m_Ranks.Add(_LevelRank);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.Text)
                    {
                        if (_strName.CompareTo("Pos") == 0)
                        {
                            m_iPos = Parse.str2int(reader.Value);
                        }
                        else if(_strName.CompareTo("GPYHttp") == 0)
                        {
                            m_strGPYHttp = reader.Value;
                        }
                        else if (_strName.CompareTo("RankType") == 0)
                        {
                            m_iRankType = Parse.str2int(reader.Value);
                        }
                        else if (_strName.CompareTo("UploadPos") == 0)
                        {
                            m_iUploadPos = Parse.str2int(reader.Value);
                        }
                        else if (_strName.CompareTo("LePoint") == 0)
                        {
                            m_iLePoint = Parse.str2int(reader.Value);
                        }
                        else if (_strName.CompareTo("Score") == 0)
                        {
                            _LevelRank.Score = reader.Value;
                        }
                        else if (_strName.CompareTo("Hit") == 0)
                        {
                            _LevelRank.Hit = reader.Value;
                        }
                        else if (_strName.CompareTo("MaxHit") == 0)
                        {
                            _LevelRank.MaxHit = reader.Value;
                        }
                        else if (_strName.CompareTo("Mis") == 0)
                        {
                            _LevelRank.Mis = reader.Value;
                        }
                        else if (_strName.CompareTo("Bomb") == 0)
                        {
                            _LevelRank.Bomb = Parse.str2Bool(reader.Value);
                        }
                        else if (_strName.CompareTo("UpdateTime") == 0)
                        {
                            _LevelRank.UpdateTime = reader.Value;
                        }
                        else if (_strName.CompareTo("UserUuid") == 0)
                        {
                            _LevelRank.UserUuid = reader.Value;
                        }
                        else if(_strName.CompareTo("GPY") == 0)
                        {
                            _LevelRank.GPY = reader.Value;
                        }
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Fills the five rows for m_iPage, hides the slots past the end of the list, then updates the
    /// position, upload and help widgets.
    /// </summary>
    void InitRank()
    {
        m_iGPYY = -1000;
        int iMaxIndex = m_iPage * 5;
        for (int i = iMaxIndex, max = iMaxIndex + 5; i < max; i++)
        {
            // Slot = list index − page*5; the label shows the overall rank, so page 1, slot 0
            // shows "6".
            int iItem = i - iMaxIndex;
            GameObject goItem = m_Items[iItem];

            if (i >= m_Ranks.Count)
            {
                goItem.SetActiveRecursively(false);
            }
            else
            {
                goItem.SetActiveRecursively(true);
                RankItem Rank = m_Ranks[i];
                {
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "Pos").text = (i + 1).ToString();
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "Score").text = Rank.Score;
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "Hit").text = Rank.Hit;
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "MaxHit").text = Rank.MaxHit;
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "Mis").text = Rank.Mis;
                    Unitil.FindChildTransformComponent<UILabel>(goItem, "Time").text = Rank.UpdateTime;
                    // The BombForbit sprite is shown only for entries whose Bomb flag is false.
                    if (Rank.Bomb)
                    {
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "BombForbit").enabled = false;
                    }
                    else
                    {
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "BombForbit").enabled = true;
                    }
                    // The own-entry marker shows when UserUuid equals this device's uuid, and also
                    // when UserUuid is null.
                    if (Rank.UserUuid != null && Rank.UserUuid != Conf.Instance.m_ConfAndroid.Uuid)
                    {
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Uuid").enabled = false;
                    }
                    else
                    {
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Uuid").enabled = true;
                    }
                    // Replay controls are enabled only for entries with a non-empty replay name.
                    // The first such row on the page records its world y for placing the second
                    // help overlay.
                    if (Rank.GPY != null && Rank.GPY.Length > 0)
                    {
                        Unitil.FindChildTransformComponent<BoxCollider>(goItem, "GPY").enabled = true;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "GPYBackground").enabled = true;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Sprite (GPYDown1)").enabled = true;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Sprite (GPYDown2)").enabled = true;
                        {
                            if(m_iGPYY == -1000)
                            {
                                m_iGPYY = (int)Unitil.FindChildGameObject(goItem, "GPY").transform.position.y;
                            }
                        }
                    }
                    else
                    {
                        Unitil.FindChildTransformComponent<BoxCollider>(goItem, "GPY").enabled = false;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "GPYBackground").enabled = false;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Sprite (GPYDown1)").enabled = false;
                        Unitil.FindChildTransformComponent<UISprite>(goItem, "Sprite (GPYDown2)").enabled = false;
                    }
                }
            }
        }

        // These two checks only hide things. The upload button goes once uploading is not allowed
        // or a position has been received; the arrows go whenever uploading is allowed or an
        // upload position exists.
        if (!m_bUpLoad || m_iUploadPos >= 0)
        {
            m_goUpLoad.SetActiveRecursively(false);
        }
        if (m_bUpLoad || m_iUploadPos >= 0)
        {
            m_goLeft.SetActiveRecursively(false);
            m_goRight.SetActiveRecursively(false);
        }
        if (m_iPos >= 0)
        {
            m_goPos.SetActiveRecursively(true);
            Unitil.FindChildTransformComponent<UILabel>(m_goPos, "Pos").text = string.Empty + m_iPos;
        }
        else
        {
            m_goPos.SetActiveRecursively(false);
        }
        if (m_iUploadPos >= 0)
        {
            m_goUpLoadPos.SetActiveRecursively(true);
            Unitil.FindChildTransformComponent<UILabel>(m_goUpLoadPos, "Pos").text = string.Empty + m_iUploadPos;
        }
        else
        {
            m_goUpLoadPos.SetActiveRecursively(false);
        }
        if(m_iLePoint > 0)
        {
            m_goLePoint.SetActiveRecursively(true);
            Unitil.FindChildTransformComponent<UILabel>(m_goLePoint, "LePoint").text = m_iLePoint.ToString();
        }
        else
        {
            m_goLePoint.SetActiveRecursively(false);
        }
        // Runs on every InitRank call while m_RankType is UpLoad: it adds the upload's points
        // globally and passes the upload position and points to the score panel, if that panel is
        // found.
        if (m_RankType == RankType.UpLoad)
        {
            Conf.Instance.m_cdGlobal.AddLePoint(m_iLePoint);
            Score score = Unitil.FindComponent<Score>("/UI Root (3D)/PanelScore/Score");
            if (score != null)
            {
                score.UpLoad = true;
                score.UploadPos = m_iUploadPos;
                score.UploadLePoint = m_iLePoint;
            }
        }

        if (m_bResult)
        {
            {
                // PlayerPrefs holds 1 once a help screen has been dismissed for this game version;
                // the first help comes first, and after it is dismissed RankHelp1 calls ShowHelp2.
                bool bHelp1 = PlayerPrefs.GetInt("Rank_" + Conf.Instance.Ver + "_Help1", 0) == 1 ? false : true;
                if (bHelp1)
                {
                    Unitil.AddChild(this.gameObject, m_PrefabHelp1, new Vector3(0, 0, -800));
                }
                else
                {
                    ShowHelp2();
                }
            }
        }
    }

    /// <summary>
    /// Places the second help at x 145 beside the first replay row found by InitRank, at z -800.
    /// Nothing is shown if it was dismissed or no row on the page has a replay.
    /// </summary>
    public void ShowHelp2()
    {
        bool bHelp2 = PlayerPrefs.GetInt("Rank_" + Conf.Instance.Ver + "_Help2", 0) == 1 ? false : true;
        if (bHelp2 && m_iGPYY != -1000)
        {
            Unitil.AddChild(this.gameObject, m_PrefabHelp2, new Vector3(145, m_iGPYY, -800));
        }
    }
}
