/*
 * A tip that calls Conf.Instance.AddTip when shown and closes itself on click or after 60 seconds.
 */
using UnityEngine;

public class Tip : MonoBehaviour {
    public void OnClick()
    {
        Hide();
    }

    public void Show()
    {
        Conf.Instance.AddTip();
        Invoke("Hide", 60);
    }

    public void Hide()
    {
        Conf.Instance.DelTip();
        DestroyObject(this.gameObject);
    }
}
