using UnityEngine;


public class AchievementDlg: MonoBehaviour
{
    private int m_iID;
    private int m_iPos;
    /// <summary>
    /// When true, the dialog is a timed popup: Show hides its background and schedules its own
    /// close.
    /// </summary>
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

    /// <summary>
    /// Each call adds a tip to Conf, and OnHideClick removes it, so every shown dialog must end
    /// through OnHideClick.
    /// </summary>
    public void Show(int iID, bool bTip, int iPos)
    {
        Conf.Instance.AddTip();

        m_iID = iID;
        m_bTip = bTip;
        m_iPos = iPos;

        UISprite usLogo = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Logo");
        UILabel ulName = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Name");
        UILabel ulTime = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Time");
        UILabel ulInfo = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Info");
        UILabel ulScore = Unitil.FindChildTransformComponent<UILabel>(gameObject, "Score");
        UILabel ulLePoint = Unitil.FindChildTransformComponent<UILabel>(gameObject, "LePoint");

        AchievementItem item = Conf.Instance.m_AchievementPool.GetItem(m_iID);

        // The sprite name is the one-based ID padded to two digits, so ID 0 gives "Achievement01"
        // and ID 9 gives "Achievement10".
        usLogo.spriteName = "Achievement" + (m_iID + 1).ToString("D2");
        ulName.text = item.Name;
        ulTime.text = item.Time;
        ulInfo.text = item.Info;
        ulScore.text = item.Score.ToString();
        ulLePoint.text = item.LePoint.ToString();

        ulTime.enabled = item.Success;

        if (m_bTip)
        {
            Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite (GameBK)").enabled = false;

            // Invoke finds the method by its name string, so renaming OnHideClick would stop the
            // automatic close.
            Invoke("OnHideClick", 6.0f);
        }
    }

    public void OnHideClick()
    {
        if (m_bTip)
        {
            Game game = Unitil.FindComponent<Game>("/UI Root (3D)/");

            if (game)
            {
                // This releases the slot at Pos in the Game's tip counters; it is skipped when no
                // Game is found.
                game.m_iAchievementTips[m_iPos] -= 1;
            }
        }

        // Destroy takes effect only at the end of the frame, so DelTip below still runs.
        Destroy(gameObject);

        Conf.Instance.DelTip();
    }
}
