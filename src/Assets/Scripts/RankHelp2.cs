/*
 * Dismissing the second ranking help marks it seen for this game version and removes it.
 */
using UnityEngine;

public class RankHelp2 : MonoBehaviour {
    public void OnHelp1Click()
    {
        PlayerPrefs.SetInt("Rank_" + Conf.Instance.Ver + "_Help2", 1);
        DestroyObject(this.gameObject);
    }
}
