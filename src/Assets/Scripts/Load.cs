/*
 * Switches scenes through an intermediate "Load" scene. The static LoadScence(Scence) stores the
 * target in m_Scence and loads "Load". Start then sets up the configuration. For the three game
 * modes, it shows the current music's logo; otherwise it hides the Logo object. Finally it starts
 * the coroutine that loads the stored target.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using LePlatform.LePointShare;

public class Load : MonoBehaviour {
	
    

    void Start()
    {
        Conf.Instance.InitLoad();
        GameObject go = GameObject.Find(@"Logo");
        // Game modes move the UI down and place the logo above it. If no music conf is found, the
        // logo keeps its default position and texture.
        if (m_Scence == Scence.Game || m_Scence == Scence.GameReplaySelf || m_Scence == Scence.GameReplayOther)
        {
            GameObject goui = GameObject.Find(@"/UI Root (3D)/PanelLoad/UI");

            Unitil.SetY(goui, -60);

            MusicConf conf = Conf.Instance.m_MusicConfPool.GetMusicConf(Conf.Instance.m_MusicConfPool.ID);
            if (conf != null)
            {
                UITexture texLogo = Unitil.FindChildTransformComponent<UITexture>(gameObject, "Logo");
                Unitil.SetY(texLogo.gameObject, 47);

                StartCoroutine(conf.GetLogo(texLogo));
            }
        }
        else go.SetActiveRecursively(false);
        StartCoroutine(LoadScence());
    }

    IEnumerator LoadScence()
    {        
        // Waiting one frame puts the unloading and the level load in a later frame than Start.
        yield return 0;
        Resources.UnloadUnusedAssets();
        if (m_Scence == Scence.Title) Application.LoadLevelAsync(@"Title");
        else if (m_Scence == Scence.Help) Application.LoadLevelAsync(@"Help");
        else if (m_Scence == Scence.Menu) Application.LoadLevelAsync(@"Menu");
        else if (m_Scence == Scence.Game) Application.LoadLevelAsync(@"Game");
        else if (m_Scence == Scence.Store) Application.LoadLevelAsync(@"Store");
        else if (m_Scence == Scence.GameReplaySelf) Application.LoadLevelAsync(@"Game");
        else if (m_Scence == Scence.GameReplayOther) Application.LoadLevelAsync(@"Game");//replay mode       
        
    }

    /// <summary>
    /// The field is static, so the target set before "Load" is loaded is still there when Start
    /// reads it.
    /// </summary>
    static public Scence m_Scence = Scence.Title;
    static public void LoadScence(Scence s)
    {
        m_Scence = s;
        Application.LoadLevelAsync(@"Load");
    }
}
