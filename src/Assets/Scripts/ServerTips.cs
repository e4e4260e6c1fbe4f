/*
 * Shows a notice image cached under TempPath, with its file name read from PlayerPrefs for this
 * game version, loaded through a file URL. If the file is missing or fails to load, the notice
 * closes at once. Every close path destroys the object and calls Conf.Instance.DelTip.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class ServerTips : MonoBehaviour
{
    public IEnumerator Start()
    {
        string strLocalFile = Conf.Instance.m_ConfAndroid.TempPath + PlayerPrefs.GetString("WebService_" + Conf.Instance.Ver + "_AD", string.Empty);
        if (!File.Exists(strLocalFile))
        {
            Hide();
            yield break;
        }
        WWW www = NGUITools.OpenURL("file://" + strLocalFile);
        while (!www.isDone)
        {
            yield return 0;
        }
        if(!string.IsNullOrEmpty(www.error))
        {
            Hide();
            yield break;
        }
        UITexture utTip = Unitil.FindChildTransformComponent<UITexture>(this.gameObject, "Tip");
        Unitil.ReTexturePer(utTip, www.texture, new Color(1f, 1f, 1f), 1f, 1f);
    }

    public void OnHideClick()
    {
        Hide();
    }
    public void Hide()
    {
        DestroyObject(this.gameObject);
        Conf.Instance.DelTip();
    }
    /// <summary>
    /// With an empty notice URL the click only closes the notice; otherwise it opens the URL first.
    /// </summary>
    public void OnClikURL()
    {
        string _strOnticeURL = Conf.Instance.OnticeURL;
        if (_strOnticeURL.Equals(string.Empty))
        {
            Hide();
        }
        else
        {
            Application.OpenURL(Conf.Instance.OnticeURL);
            Hide();
        }
    }
}
