/*
 * Shows the end-of-game numbers and slides the dialog in from the right. For Normal games only, it
 * also saves a new best score and writes the replay. It then keeps asking the achievement pool for
 * IDs and grants each one through Game. Every button goes through Hide, which stores a message
 * name and slides the UI child out to the left. When that tween ends, OnHideFinished destroys the
 * dialog, calls DelTip to pair the AddTip in Show, and sends the stored message to the UI root.
 */
using UnityEngine;

// 一局结束的结果对话框 (Game.StopGame 打开): 记录, 成就, 回放/重玩/退出/排行
public class Result : MonoBehaviour
{
    public AudioClip m_alDlgMove;
    public GameObject m_PrefabRank;

    GameType m_GameType;
    int m_iScore;
    int m_iHit;
    int m_iMaxHit;
    int m_iMis;
    int m_iUseBomb;
    string m_strMsg;                                                    // 关闭后发给 Game 的消息

    public void Show(GameType type, int iScore, int iBestScore, int iHit, int iMaxHit, int iMis, int iUseBomb, int iHitBomb, int iHitGlide, int iHitTime, int iHitFury, int iHitCut, bool bAchievement12)
    {
        // This AddTip is paired with the DelTip in OnHideFinished.
        Conf.Instance.AddTip();
        NGUITools.PlaySound(m_alDlgMove);

        m_GameType = type;
        m_iScore = iScore;
        m_iHit = iHit;
        m_iMaxHit = iMaxHit;
        m_iMis = iMis;
        m_iUseBomb = iUseBomb;

        // 从右边滑入
        GameObject goUI = Unitil.FindChildGameObject(gameObject, "UI");
        // vPos is saved before the jump to x 854, so the tween brings UI back to where it was
        // built: (0, 0, -1) in the prefab.
        Vector3 vPos = goUI.transform.localPosition;
        Unitil.SetX(goUI, 854);
        TweenPosition tp = TweenPosition.Begin(goUI, 0.9f, vPos);
        tp.method = UITweener.Method.EaseOut;

        MusicConfItem item = Conf.Instance.m_MusicConfPool.GetMusicConf(Conf.Instance.m_MusicConfPool.ID).Get(Conf.Instance.m_MusicConfPool.Hard);
        // iValue picks the grade sprite, "Value" plus the number.
        int iValue = item.GetSocreValue(iScore);

        SetText("Score", iScore);
        SetText("BestScore", iBestScore);
        SetText("Hit", iHit);
        SetText("MaxHit", iMaxHit);
        SetText("Mis", iMis);
        SetText("HitBomb", iHitBomb);
        SetText("HitGlide", iHitGlide);
        SetText("HitTime", iHitTime);
        SetText("HitFury", iHitFury);
        SetText("HitCut", iHitCut);

        UISprite usValue = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Value");
        usValue.spriteName = "Value" + iValue;
        usValue.MakePixelPerfect();

        // Only Normal games go on to save records and check achievements; other types only show
        // the numbers.
        if (type != GameType.Normal)
            return;

        // 新纪录: 存成绩和录像
        if (iScore > iBestScore)
        {
            item.Score = iScore;
            item.Hit = iHit;
            item.MaxHit = iMaxHit;
            item.Mis = iMis;
            item.Played = true;
            item.Save();

            Conf.Instance.m_RePlay.Write();
        }

        // 成就
        int iAllScore = 0, iAllSeg = 0, iAllSegNormal = 0, iAllSegBomb = 0, iAllSegGlide = 0, iAllSegTime = 0, iAllSegFury = 0, iAllSegCut = 0;
        item.Get(ref iAllScore, ref iAllSeg, ref iAllSegNormal, ref iAllSegBomb, ref iAllSegGlide, ref iAllSegTime, ref iAllSegFury, ref iAllSegCut);

        Game game = Unitil.FindComponent<Game>("/UI Root (3D)");
        bool bWin = false;
        // The pool is asked again after each grant, and the loop stops at the first negative ID.
        // bWin records whether anything was granted.
        while (true)
        {
            int iID = Conf.Instance.m_AchievementPool.Result(item.Hard, iValue, iScore, iHit, iMaxHit, iMis, iHitBomb, iHitGlide, iHitTime, iHitFury, iHitCut,
                iAllScore, iAllSeg, iAllSegNormal, iAllSegBomb, iAllSegGlide, iAllSegTime, iAllSegFury, iAllSegCut, bAchievement12);
            if (iID < 0)
                break;

            game.Achievement(iID);
            bWin = true;
        }

        // 成就分变了, 解开新歌
        if (bWin)
        {
            Conf.Instance.m_AchievementPool.GetScore();
            Conf.Instance.m_MusicConfPool.Pass();
        }
    }

    void SetText(string strName, int iValue)
    {
        Unitil.FindChildTransformComponent<UILabel>(gameObject, strName).text = iValue.ToString();
    }

    public void OnRePlayClick()
    {
        Hide("RePlayGame");
    }

    public void OnRestartClick()
    {
        Hide("RestartGame");
    }

    public void OnExitClick()
    {
        Hide("ExitGame");
    }

    public void OnRankClick()
    {
        Score score = Unitil.FindComponent<Score>("/UI Root (3D)/PanelScore/Score");
        Rank rank = Unitil.AddChild<Rank>(gameObject, m_PrefabRank, -500);
        // Upload is offered only for a Normal game that Score has not already uploaded.
        rank.Show(Conf.Instance.m_MusicConfPool.ID, Conf.Instance.m_MusicConfPool.Hard, m_iScore, m_iHit, m_iMaxHit, m_iMis, m_iUseBomb,
            m_GameType == GameType.Normal && !score.UpLoad, score.UploadPos, score.UploadLePoint, -5.0f, true);
    }

    void Hide(string strMsg)
    {
        m_strMsg = strMsg;
        NGUITools.PlaySound(m_alDlgMove);
        // When the slide-out ends, NGUI calls OnHideFinished on this dialog.
        TweenPosition tp = TweenPosition.Begin(Unitil.FindChildGameObject(gameObject, "UI"), 0.9f, new Vector3(-854, 0, -1), gameObject, "OnHideFinished");
        tp.method = UITweener.Method.EaseIn;
    }

    //播放完后回调
    public void OnHideFinished()
    {
        DestroyObject(gameObject);
        Conf.Instance.DelTip();
        Resources.UnloadUnusedAssets();

        // m_strMsg is the name chosen by the button through Hide, for example "RestartGame". It is
        // sent to the UI root, where Game sits.
        GameObject.Find("/UI Root (3D)").SendMessage(m_strMsg);
    }
}
