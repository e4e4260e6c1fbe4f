/*
 * Swaps a button's background between a normal and a pressed look, changing its sprite name, scale
 * and position whenever a press begins or ends.
 */
using UnityEngine;

public class ClickChgSprite : MonoBehaviour
{
    public UISprite m_usBtnBg;
    public Vector2 m_vtNorBtnBgScaleXY = new Vector2(121, 121);
    public Vector2 m_vtPressBtnBgScaleXY = new Vector2(205, 206);

    public string m_sNorBtnBgSpriteName = "BtnChoise";
    public string m_sPressBtnBgSpriteName = "BtnChoisePress";
    public Vector2 m_v2PressOffsetXY = new Vector2(-3, 0);
	
    /// <summary>
    /// State is true when the press starts and false on release; release restores the normal sprite
    /// and scale and puts the background back at a zero offset.
    /// </summary>
    private void OnPress(bool State)
    {
        if(State)
        {
            m_usBtnBg.spriteName = m_sPressBtnBgSpriteName;
            Unitil.SetScaleXY(m_usBtnBg.gameObject, m_vtPressBtnBgScaleXY.x, m_vtPressBtnBgScaleXY.y);
            Unitil.SetXY(m_usBtnBg.gameObject, m_v2PressOffsetXY.x, m_v2PressOffsetXY.y);
            
        }
        else
        {
            m_usBtnBg.spriteName = m_sNorBtnBgSpriteName;
            Unitil.SetScaleXY(m_usBtnBg.gameObject, m_vtNorBtnBgScaleXY.x, m_vtNorBtnBgScaleXY.y);
            Unitil.SetXY(m_usBtnBg.gameObject, 0, 0);
        }

        m_usBtnBg.MakePixelPerfect();
        
    }
}
