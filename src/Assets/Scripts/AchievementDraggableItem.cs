/*
 * Shows one achievement's icon, tinted white when the pool entry is marked successful and grey
 * otherwise, and opens an achievement dialog for that entry when clicked. Init must run before
 * OnClick, since the ID starts at -1.
 */
using UnityEngine;

public class AchievementDraggableItem : MonoBehaviour {

    private int m_iID = -1;
    static Color m_ColorDefault = new Color(0.49803922f, 0.49803922f, 0.49803922f, 1);
    static Color m_ColorSuccess = new Color(1, 1, 1, 1);
	
    public void OnClick()
    {
        GameObject goAddChildTo =  GameObject.Find(@"/UI Root (3D)");
        
        AchievementDlg dlgAchievement = Unitil.AddChild<AchievementDlg>(goAddChildTo, m_PrefabAchievementDlg, -500);
        dlgAchievement.Show(m_iID, false, 0);
    }

    public GameObject m_PrefabAchievementDlg;
    public void Init(int iID)
    {
        m_iID = iID;
        AchievementItem item = Conf.Instance.m_AchievementPool.GetItem(m_iID);
        UISprite us = Unitil.FindChildTransformComponent<UISprite>(gameObject, "Sprite");
        // The icon name uses the zero-based ID plus one, padded to two digits: ID 0 gives
        // "Achievement01" and ID 9 gives "Achievement10".
        us.spriteName = "Achievement" + (m_iID+1).ToString("D2");
        if (item.Success)
        {
            us.color = m_ColorSuccess;

        }else
        {
            us.color = m_ColorDefault;
        }
    }

}
