/*
 * Closes its help overlay on click and records it as seen in PlayerPrefs, under a key built from
 * Conf's Ver and m_iHelp.
 */
using UnityEngine;

// Menu 的帮助遮罩: 点击后记下看过, 关掉 (Menu 每次进来只显示一张没看过的)
public class MenuHelp : MonoBehaviour
{
    public int m_iHelp;                                                 // 1..3

    public void OnHelpClick()
    {
        PlayerPrefs.SetInt("Menu_" + Conf.Instance.Ver + "_Help" + m_iHelp, 1);
        DestroyObject(this.gameObject);
    }
}
