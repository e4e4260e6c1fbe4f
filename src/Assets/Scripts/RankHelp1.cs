/*
 * Dismissing the first ranking help marks it seen for this game version, shows the parent Rank's
 * second help, and removes itself.
 */
using UnityEngine;

public class RankHelp1 : MonoBehaviour {
    public void OnHelp1Click()
    {
        PlayerPrefs.SetInt("Rank_" + Conf.Instance.Ver + "_Help1", 1);
        Rank rank = NGUITools.FindInParents<Rank>(this.gameObject);
        if (rank)
        {
            rank.ShowHelp2();
        }
        DestroyObject(this.gameObject);
    }
}
