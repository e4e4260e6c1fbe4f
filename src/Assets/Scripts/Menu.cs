/*
 * Sets up the menu scene when it starts: it initialises shared configuration, adjusts the layout
 * for one screen size, fills the achievement score and LePoint labels, and initialises the music
 * and achievement panels. After a short delay it shows the first help prefab not yet marked as
 * seen. Public handlers cover the back and get-LePoint buttons and a menu ad built from a string
 * stored in PlayerPrefs, and a static helper pulls one element's text out of an XML string.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using LePlatform.LePointShare;


public class Menu : MonoBehaviour
{
    public GameObject m_PrefabHelp1;
    public GameObject m_PrefabHelp2;
    public GameObject m_PrefabHelp3;
    public GameObject m_PrefabServerTip;
    public GameObject m_PrefabMenuAd;

    void Start()
    {
        Conf.Instance.InitMenu();

        // Only an exact 960 by 540 screen gets the moved button and shifted camera, and the camera
        // keeps its current z.
        if (Screen.width == 960 && Screen.height == 540)
        {
            Unitil.SetY(m_goGetLePoint, -220);
            Camera.main.transform.localPosition = new Vector3(0, 9, Camera.main.transform.localPosition.z);
        }

        GameObject goAchievement = GameObject.Find(@"/UI Root (3D)/PanelTopRight/Achievement");
        UILabel ulAchievement = goAchievement.GetComponent<UILabel>();
        ulAchievement.text = Conf.Instance.m_AchievementPool.GetScore().ToString();

        GameObject goMusic = GameObject.Find(@"/UI Root (3D)/PanelMusic");
        
        MusicDraggablePanel musicPanel = goMusic.GetComponent<MusicDraggablePanel>();
        musicPanel.Init();

        GameObject goAchievementPanel = GameObject.Find(@"/UI Root (3D)/PanelAchievement");        
        AchievementDraggablePanel achievementPanel = goAchievementPanel.GetComponent<AchievementDraggablePanel>();
        achievementPanel.Init();

        SetLePoint(); 
     
        if (!Conf.Instance.M4_tip_show_already) {
            m_PrefabServerTip.SetActiveRecursively(true);
            Conf.Instance.delM4();
        }
        // Invoke finds the method by name, so renaming ShowChoise would silently break this
        // delayed call.
        Invoke("ShowChoise", 0.8f);
    }


    private void ShowChoise()
    {
        // Keys include the version, so a new Ver shows the help again, and any stored value other
        // than 1 counts as unseen. For example, Help1 = 1 and Help2 = 0 shows only Help2, and
        // nothing is shown once all three are 1.
        bool bShow = PlayerPrefs.GetInt("Menu_" + Conf.Instance.Ver + "_Help1", 0) == 1 ? false : true;
        if (bShow)
        {
            Unitil.AddChild(gameObject, m_PrefabHelp1, new Vector3(0, 0, -800));
        }
        else
        {
            bShow = PlayerPrefs.GetInt("Menu_" + Conf.Instance.Ver + "_Help2", 0) == 1 ? false : true;
            if (bShow)
            {
                Unitil.AddChild(gameObject, m_PrefabHelp2, new Vector3(0, 0, -800));
            }
            else
            {
                bShow = PlayerPrefs.GetInt("Menu_" + Conf.Instance.Ver + "_Help3", 0) == 1 ? false : true;
                if (bShow)
                {
                    Unitil.AddChild(gameObject, m_PrefabHelp3, new Vector3(0, 0, -800));
                }
            }
        }
    }

    // Conf.InitWebServiceMenu 存好菜单广告后发来
    public void Ad()
    {
        ServerTip tip = Unitil.AddChild<ServerTip>(gameObject, m_PrefabMenuAd, -500);
        tip.StartCoroutine(tip.Show(PlayerPrefs.GetString("WebService_" + Conf.Instance.Ver + "_MenuAD", string.Empty)));
    }
    
	public void OnBackClick()
    {
        // Music is stopped and its panel disabled before switching to the title scene.
        MusicDraggablePanel script = Unitil.FindComponent<MusicDraggablePanel>("/UI Root (3D)/PanelMusic");
        script.StopMuisc();
        script.enabled = false;
        Load.LoadScence(Scence.Title);

    }
    public void OnGetLePointClick()
    {
        Conf.Instance.OnGetLePoing();
    }
    public void SetLePoint()
    {
        GameObject goL = GameObject.Find(@"/UI Root (3D)/PanelTopLeft/LePoint");
        goL.GetComponent<UILabel>().text = Conf.Instance.m_cdGlobal.GetLePoint().ToString();
    }
    public static string readXml(string strXML, string nodeName)
    {
        string nodeKey = string.Empty;
        XmlTextReader reader = new XmlTextReader(new StringReader(strXML));
        // A null resolver keeps the reader from fetching external DTDs or entities.
        reader.XmlResolver = null;
        // nodeKey holds the last opened element's name and is not cleared on end tags, so any
        // later text node is matched against it. For example, in <a><b/>y</a> asking for b returns
        // y. If nothing matches, an empty string is returned.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element)
                nodeKey = reader.Name;
            else
            {
                if (reader.NodeType == XmlNodeType.Text
                    && nodeKey.CompareTo(nodeName) == 0)
                {
                    return reader.Value;
                }
            }
        }

        return string.Empty;
    }
    public GameObject m_goGetLePoint;
    private GameObject ta;
}
