using UnityEngine;


public class AchievementDlg: MonoBehaviour
{
    private int m_iID;
    private int m_iPos;
    private bool m_bTip;

    public AchievementDlg()
    {
    }

    public int ID
    {
        get { return m_iID; }
    }

    public int Pos
    {
        get { return m_iPos; }
    }

    public void Show(int iID, bool bTip, int iPos)
    {
        Conf.Instance.AddTip();

        m_iID = iID;
        m_bTip = bTip;
        m_iPos = iPos;

        UISprite iLogo = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Logo");
        UILabel iName = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Name");
        UILabel iTime = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Time");
        UILabel iInfo = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Info");
        UILabel iScore = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Score");
        UILabel iLePoint = Unitil.FindChildTransformComponent<UILabel>(gameObject, "LePoint");

        AchievementItem iData = Conf.Instance.m_AchievementPool.GetItem(m_iID);

        iLogo.spriteName = "Achievement" + (m_iID + 1).ToString("D2");
        iName.text = iData.Name;
        iTime.text = iData.Time;
        iInfo.text = iData.Info;
        iScore.text = iData.Score.ToString();
        iLePoint.text = iData.LePoint.ToString();

        iTime.enabled = iData.Success;

        if (m_bTip)
        {
            Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (GameBK)").enabled = false;

            Invoke("OnHideClick", 6.0f);
        }
    }

    public void OnHideClick()
    {
        if (m_bTip)
        {
            Game iGame = Unitil.FindComponent<Game>("/UI Root (3D)/");

            if (iGame)
            {
                iGame.m_iAchievementTips[m_iPos] -= 1;
            }
        }

        Destroy(gameObject);

        Conf.Instance.DelTip();
    }
}
