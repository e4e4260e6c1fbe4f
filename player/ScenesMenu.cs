// The start: the Menu scene (song wheel, song details, achievements) and its prefabs (Rank and its item, RankHelp1/2,
// the achievement item and dialog, the help overlays, the menu ad), built as the editor held them, with blank art.
using UnityEngine;

public static partial class Scenes
{
    public static void Menu()
    {
        B.Camera();
        GameObject root = B.Go("UI Root (3D)", null);
        Menu menu = B.Add<Menu>(root);
        B.Button("Back", root, root, "OnBackClick", -380, 205);
        menu.m_goGetLePoint = B.Button("GetLePoint", root, root, "OnGetLePointClick", -330, -200);
        B.Label("LePoint", B.Go("PanelTopLeft", root, -280, 205), "0");
        B.Label("Achievement", B.Go("PanelTopRight", root, 330, 205), "0");

        // 背景的流光动画 (Resources 里没有帧时为空图)
        GameObject goAnim = B.Texture("Texture (AnimColorMove)", B.Go("PanelBK", root, 0, 0, 100), 854, 480).gameObject;
        B.Add<Anim>(goAnim).m_sPath = global::Anim.animPath.AnimColorMove;

        // 歌曲轮: 每格高 125*0.8 = 100 (脚本每次自动移动 100); 脚本以 (clipRange.y + m_fCenter + 30) 为中心项位置,
        // Reposition 把中心项放在 m_fCenter, 故裁剪中心 y = -30; 裁剪区比内容 (8 项) 上下各小约 50, 每移一格都换一项
        GameObject goMusic = B.Go("PanelMusic", root, -200, 30);
        B.Add<UIPanel>(goMusic).clipRange = new Vector4(40, -30, 600, 652);
        MusicDraggablePanel mdp = B.Add<MusicDraggablePanel>(goMusic);
        mdp.m_fCellHeight = 125;
        mdp.m_fCellSmall = 0.8f;
        mdp.m_alButton = B.Clip("Button");
        mdp.m_alMenuSelect = B.Clip("MenuSelect");
        mdp.m_PrefabRank = RankPrefab();
        GameObject goItems = B.Go("Items", goMusic, 0, 320);
        for (int i = 0; i < 8; i++)
        {
            GameObject goItem = B.Go("item" + i, goItems);
            B.Add<BoxCollider>(goItem);
            MusicDraggableItem mdi = B.Add<MusicDraggableItem>(goItem);
            mdi.m_utLogoSmall = B.Texture("LogoSmall", goItem, 64, 64, -300, 0);
            B.Texture("Name", goItem, 256, 64, -120, 0);
            B.Label("Time", goItem, "", 200, 10);
            GameObject goStars = B.Go("Stars", goItem, 150, -25);
            for (int j = 1; j <= 5; j++)
            {
                B.Sprite("Sprite (StarNor)" + j, goStars, "StarNor", 20, 20, j * 24, 0);
            }
        }

        // 中心歌曲的详情; 按钮都发给 PanelMusic (第一项 Awake 时须全部激活, 之后脚本自己隐藏)
        GameObject goSong = B.Go("PanelSong", root, 200, 0);
        B.Texture("Logo", B.Go("PanelLogo", goSong, 0, 110), 128, 128);
        GameObject goCount = B.Go("PanelCount", goSong, 100, 0);
        string[] strCounts = { "Time", "Seg", "Score", "Hit", "MaxHit", "Mis" };
        for (int i = 0; i < strCounts.Length; i++)
        {
            B.Label(strCounts[i], goCount, "", 0, 60 - i * 24);
        }
        B.Sprite("Sprite (Forbit)", B.Button("Bomb", goSong, goMusic, "OnBombClick", -200, -150), "Forbit", 60, 60);
        B.Button("Rank", goSong, goMusic, "OnRankClick", -100, -150);
        for (int i = 0; i < 3; i++)
        {
            GameObject goHard = B.Button("Hard" + i, goSong, goMusic, "OnHard" + i + "Click", -240 + i * 100, 37);
            B.Sprite("Value", goHard, "Value0", 60, 60);
            B.Sprite("Sprite (BtnOn)", goHard, "BtnOff", 80, 40);
        }
        // 空位 (等待图或公告图) 时才显示: 商店按钮, 和盖在大 Logo 上的广告按钮
        GameObject goStore = B.Button("Store", goSong, goMusic, "OnStoreClick", 0, -150);
        B.Button("Ad", goStore, goMusic, "OnBaoAdClick", 0, 260);
        B.Sprite("ReplayWord", B.Button("Replay", goSong, goMusic, "OnReplayClick", 100, -150), "ReplayWord", 80, 30);

        // 开始按钮: 按下时换图 (ClickChgSprite), 点击开始中心歌曲
        GameObject goStart = B.Button("BtnChoise", B.Go("PanelStart", root, 330, -150), goMusic, "OnClick");
        ClickChgSprite ccs = B.Add<ClickChgSprite>(goStart);
        ccs.m_usBtnBg = goStart.transform.GetChild(0).GetComponent<UISprite>();
        GameObject goLig = B.Sprite<UISlicedSprite>("SlicedSprite (ChoiseBtnLig)", B.Go("PanelChoise", root, 330, -150), "ChoiseBtnLig", 120, 40).gameObject;
        TweenPosition tp = B.Add<TweenPosition>(goLig);
        tp.from = new Vector3(-50, 0, 0);
        tp.to = new Vector3(50, 0, 0);
        tp.style = UITweener.Style.Loop;

        // 成就: 一行 26 项
        GameObject goAch = B.Go("PanelAchievement", root, -380, -150);
        B.Add<UIPanel>(goAch);
        GameObject goAchItem = B.Prefab("AchievementItem");
        B.Add<BoxCollider>(goAchItem);
        B.Add<AchievementDraggableItem>(goAchItem).m_PrefabAchievementDlg = AchievementDlgPrefab();
        B.Sprite("Sprite", goAchItem, "Achievement01", 60, 60);
        B.Add<AchievementDraggablePanel>(goAch).m_PrefabItem = goAchItem;
        B.Add<UIGrid>(B.Go("Grid", goAch)).cellWidth = 70;

        // 服务器公告图 (场景中停用, Menu.Start 激活) 与菜单广告 (Menu.Ad 实例化)
        GameObject goTips = B.Go("PanelServerTip", root, 0, 0, -500);
        B.Add<ServerTips>(goTips);
        B.Texture("Tip", goTips, 400, 300);
        B.Button("URL", goTips, goTips, "OnClikURL", 0, -120);
        B.Button("Close", goTips, goTips, "OnHideClick", 180, 130);
        goTips.SetActiveRecursively(false);
        menu.m_PrefabServerTip = goTips;
        GameObject goAd = B.Prefab("MenuAd");
        B.Add<ServerTip>(goAd);
        B.Texture("Tip", goAd, 400, 300);
        B.Button("Close", goAd, goAd, "OnHideClick", 180, 130);
        menu.m_PrefabMenuAd = goAd;

        menu.m_PrefabHelp1 = MenuHelpPrefab(1);
        menu.m_PrefabHelp2 = MenuHelpPrefab(2);
        menu.m_PrefabHelp3 = MenuHelpPrefab(3);
    }

    // 第一次进菜单的帮助遮罩: 点全屏按钮记下看过并关掉
    static GameObject MenuHelpPrefab(int iHelp)
    {
        GameObject root = B.Prefab("MenuHelp" + iHelp);
        B.Add<MenuHelp>(root).m_iHelp = iHelp;
        Art(B.Button("Help", root, root, "OnHelpClick"), "MenuHelp" + iHelp, 854, 480);
        return root;
    }

    // 按钮背景图的名字和大小
    static GameObject Art(GameObject goButton, string strSprite, float w, float h)
    {
        UISprite us = goButton.transform.GetChild(0).GetComponent<UISprite>();
        us.spriteName = strSprite;
        us.transform.localScale = new Vector3(w, h, 1);
        return goButton;
    }

    // 成就对话框 (菜单里点成就, 游戏里得到成就时提示)
    public static GameObject AchievementDlgPrefab()
    {
        GameObject root = B.Prefab("AchievementDlg");
        B.Add<AchievementDlg>(root);
        B.Sprite("Sprite (GameBK)", root, "GameBK", 500, 300);
        B.Sprite("Logo", root, "Achievement01", 80, 80, -170, 60);
        B.Label("Name", root, "", 0, 100);
        B.Label("Time", root, "", 150, 100);
        B.Label("Info", root, "", 0, 40);
        B.Label("Score", root, "", 0, -20);
        B.Label("LePoint", root, "", 150, -20);
        B.Button("Close", root, root, "OnHideClick", 0, -100);
        return root;
    }

    // 排行榜: PanelLoad 是读取/重试/取消状态, PanelUI 是排行 (5 行, Rank.Awake 加到 PanelUI 下)
    public static GameObject RankPrefab()
    {
        GameObject root = B.Prefab("Rank");
        Rank rank = B.Add<Rank>(root);
        GameObject goLoad = B.Go("PanelLoad", root);
        B.Sprite("LoadTip", goLoad, "LoadTip1", 300, 60, 0, 40);
        B.Sprite("Sprite (LoadBomb)", goLoad, "LoadBomb", 60, 60, -180, 40);
        B.Sprite("Sprite (Loop)", goLoad, "Loop", 60, 60, 180, 40);
        Art(B.Button("OK", goLoad, root, "OnOKClick", -80, -50), "LoadOK", 100, 50);
        Art(B.Button("Cancel", goLoad, root, "OnCancelClick", 80, -50), "LoadCancel", 100, 50);
        GameObject goUI = B.Go("PanelUI", root);
        B.Sprite("Sprite (RankBK)", goUI, "RankBK", 700, 400);
        B.Button("UpLoad", goUI, root, "OnUpLoadClick", 250, -170);
        B.Label("Pos", B.Go("PanelPos", goUI, -250, 170), "");
        B.Label("LePoint", B.Go("PanelLePoint", goUI, 0, 170), "");
        B.Label("Pos", B.Go("PanelUpLoadPos", goUI, 250, 170), "");
        B.Button("Left", goUI, root, "OnLeftClick", -330, 0);
        B.Button("Right", goUI, root, "OnRightClick", 330, 0);
        B.Button("Close", goUI, root, "OnCloseClick", 330, 170);

        // 一行: GPY 的 target/functionName 由 Rank 设置
        GameObject goItem = B.Prefab("RankItem");
        string[] strLabels = { "Pos", "Score", "Hit", "MaxHit", "Mis", "Time" };
        for (int i = 0; i < strLabels.Length; i++)
        {
            B.Label(strLabels[i], goItem, "", -280 + i * 80, 0);
        }
        B.Sprite("BombForbit", goItem, "BombForbit", 30, 30, 200, 0);
        B.Sprite("Uuid", goItem, "Uuid", 30, 30, -320, 0);
        GameObject goGPY = B.Go("GPY", goItem, 145, 0);
        B.Add<BoxCollider>(goGPY);
        B.Add<UIButtonMessage>(goGPY);
        B.Sprite("GPYBackground", goGPY, "GPYBackground", 60, 40);
        B.Sprite("Sprite (GPYDown1)", goGPY, "GPYDown1", 20, 20, -10, 0);
        B.Sprite("Sprite (GPYDown2)", goGPY, "GPYDown2", 20, 20, 10, 0);
        rank.m_PrefabItem = goItem;

        GameObject goHelp1 = B.Prefab("RankHelp1");
        B.Add<RankHelp1>(goHelp1);
        Art(B.Button("Help", goHelp1, goHelp1, "OnHelp1Click"), "RankHelp1", 854, 480);
        rank.m_PrefabHelp1 = goHelp1;
        GameObject goHelp2 = B.Prefab("RankHelp2");
        B.Add<RankHelp2>(goHelp2);
        Art(B.Button("Help", goHelp2, goHelp2, "OnHelp1Click"), "RankHelp2", 200, 100);
        rank.m_PrefabHelp2 = goHelp2;
        return root;
    }
}
