// The start: the Menu scene (song wheel, song details, achievements) and its prefabs (Rank and its item, RankHelp1/2,
// the achievement item and dialog, the help overlays, the menu ad), built as the editor held them, with blank art.
using UnityEngine;

public static partial class Scenes
{
    public static void Menu()
    {
        Build.Camera();
        GameObject root = Build.Go("UI Root (3D)", null);
        // Menu sits on root, which receives Back and GetLePoint. The GetLePoint button is stored
        // in m_goGetLePoint.
        Menu menu = Build.Add<Menu>(root);
        Build.Button("Back", root, root, "OnBackClick", -380, 205);
        menu.m_goGetLePoint = Build.Button("GetLePoint", root, root, "OnGetLePointClick", -330, -200);
        Build.Label("LePoint", Build.Go("PanelTopLeft", root, -280, 205), "0");
        Build.Label("Achievement", Build.Go("PanelTopRight", root, 330, 205), "0");

        // 背景的流光动画 (Resources 里没有帧时为空图)
        GameObject goAnim = Build.Texture("Texture (AnimColorMove)", Build.Go("PanelBK", root, 0, 0, 100), 854, 480).gameObject;
        // Inside Scenes the bare name Anim resolves to the static Anim helper in ScenesGame in
        // expression context, so the type's nested animPath must be reached through global::.
        Build.Add<Anim>(goAnim).m_sPath = global::Anim.animPath.AnimColorMove;

        // 歌曲轮: 每格高 125*0.8 = 100 (脚本每次自动移动 100); 脚本以 (clipRange.y + m_fCenter + 30) 为中心项位置,
        // Reposition 把中心项放在 m_fCenter, 故裁剪中心 y = -30; 裁剪区比内容 (8 项) 上下各小约 50, 每移一格都换一项
        GameObject goMusic = Build.Go("PanelMusic", root, -200, 30);
        Build.Add<UIPanel>(goMusic).clipRange = new Vector4(40, -30, 600, 652);
        MusicDraggablePanel mdp = Build.Add<MusicDraggablePanel>(goMusic);
        mdp.m_fCellHeight = 125;
        mdp.m_fCellSmall = 0.8f;
        mdp.m_alButton = Build.Clip("Button");
        mdp.m_alMenuSelect = Build.Clip("MenuSelect");
        mdp.m_PrefabRank = RankPrefab();
        GameObject goItems = Build.Go("Items", goMusic, 0, 320);
        for (int i = 0; i < 8; i++)
        {
            GameObject goItem = Build.Go("item" + i, goItems);
            Build.Add<BoxCollider>(goItem);
            MusicDraggableItem mdi = Build.Add<MusicDraggableItem>(goItem);
            // All eight items share one layout: a small logo kept as m_utLogoSmall, a name
            // texture, a time label and a row of stars.
            mdi.m_utLogoSmall = Build.Texture("LogoSmall", goItem, 64, 64, -300, 0);
            Build.Texture("Name", goItem, 256, 64, -120, 0);
            Build.Label("Time", goItem, "", 200, 10);
            GameObject goStars = Build.Go("Stars", goItem, 150, -25);
            for (int j = 1; j <= 5; j++)
            {
                // Stars 1 to 5 sit at x = j*24 inside Stars, which is at 150. That puts them at
                // 174 to 270 in the item.
                Build.Sprite("Sprite (StarNor)" + j, goStars, "StarNor", 20, 20, j * 24, 0);
            }
        }

        // 中心歌曲的详情; 按钮都发给 PanelMusic (第一项 Awake 时须全部激活, 之后脚本自己隐藏)
        GameObject goSong = Build.Go("PanelSong", root, 200, 0);
        Build.Texture("Logo", Build.Go("PanelLogo", goSong, 0, 110), 128, 128);
        GameObject goCount = Build.Go("PanelCount", goSong, 100, 0);
        string[] strCounts = { "Time", "Seg", "Score", "Hit", "MaxHit", "Mis" };
        for (int i = 0; i < strCounts.Length; i++)
        {
            // The six labels step down 24 from y 60. Mis (i=5) ends at y -60.
            Build.Label(strCounts[i], goCount, "", 0, 60 - i * 24);
        }
        // Forbit is added after Build.Button's Background, so Background stays child 0.
        Build.Sprite("Sprite (Forbit)", Build.Button("Bomb", goSong, goMusic, "OnBombClick", -200, -150), "Forbit", 60, 60);
        Build.Button("Rank", goSong, goMusic, "OnRankClick", -100, -150);
        for (int i = 0; i < 3; i++)
        {
            // This gives Hard0 to Hard2 at x -240, -140 and -40. They send OnHard0Click to
            // OnHard2Click to PanelMusic.
            GameObject goHard = Build.Button("Hard" + i, goSong, goMusic, "OnHard" + i + "Click", -240 + i * 100, 37);
            Build.Sprite("Value", goHard, "Value0", 60, 60);
            Build.Sprite("Sprite (BtnOn)", goHard, "BtnOff", 80, 40);
        }
        // 空位 (等待图或公告图) 时才显示: 商店按钮, 和盖在大 Logo 上的广告按钮
        GameObject goStore = Build.Button("Store", goSong, goMusic, "OnStoreClick", 0, -150);
        // Ad is parented to Store at (0, -150). Its offset of 260 puts it at y 110 in PanelSong,
        // the height of PanelLogo.
        Build.Button("Ad", goStore, goMusic, "OnBaoAdClick", 0, 260);
        Build.Sprite("ReplayWord", Build.Button("Replay", goSong, goMusic, "OnReplayClick", 100, -150), "ReplayWord", 80, 30);

        // 开始按钮: 按下时换图 (ClickChgSprite), 点击开始中心歌曲
        GameObject goStart = Build.Button("BtnChoise", Build.Go("PanelStart", root, 330, -150), goMusic, "OnClick");
        ClickChgSprite ccs = Build.Add<ClickChgSprite>(goStart);
        // GetChild(0) is the button's background, because Build.Button adds the Background sprite
        // as the first child.
        ccs.m_usBtnBg = goStart.transform.GetChild(0).GetComponent<UISprite>();
        // The light strip has its own PanelChoise at the same spot as PanelStart (330, -150). It
        // loops from x -50 to 50.
        GameObject goLig = Build.Sprite<UISlicedSprite>("SlicedSprite (ChoiseBtnLig)", Build.Go("PanelChoise", root, 330, -150), "ChoiseBtnLig", 120, 40).gameObject;
        TweenPosition tp = Build.Add<TweenPosition>(goLig);
        tp.from = new Vector3(-50, 0, 0);
        tp.to = new Vector3(50, 0, 0);
        tp.style = UITweener.Style.Loop;

        // 成就: 一行 26 项
        GameObject goAch = Build.Go("PanelAchievement", root, -380, -150);
        Build.Add<UIPanel>(goAch);
        GameObject goAchItem = Build.Prefab("AchievementItem");
        Build.Add<BoxCollider>(goAchItem);
        // Each achievement item gets its own dialog prefab. AchievementDraggablePanel gets this
        // item as its template.
        Build.Add<AchievementDraggableItem>(goAchItem).m_PrefabAchievementDlg = AchievementDlgPrefab();
        Build.Sprite("Sprite", goAchItem, "Achievement01", 60, 60);
        Build.Add<AchievementDraggablePanel>(goAch).m_PrefabItem = goAchItem;
        // A cell width of 70 leaves 10 between the 60-wide icons.
        Build.Add<UIGrid>(Build.Go("Grid", goAch)).cellWidth = 70;

        // 服务器公告图 (场景中停用, Menu.Start 激活) 与菜单广告 (Menu.Ad 实例化)
        GameObject goTips = Build.Go("PanelServerTip", root, 0, 0, -500);
        Build.Add<ServerTips>(goTips);
        Build.Texture("Tip", goTips, 400, 300);
        Build.Button("URL", goTips, goTips, "OnClikURL", 0, -120);
        Build.Button("Close", goTips, goTips, "OnHideClick", 180, 130);
        // The panel is switched off after its children exist, so they go off too. It is kept in
        // m_PrefabServerTip even though it is a scene object, not made with Build.Prefab.
        goTips.SetActiveRecursively(false);
        menu.m_PrefabServerTip = goTips;
        GameObject goAd = Build.Prefab("MenuAd");
        // The menu ad uses the ServerTip component, not the ServerTips used by the scene panel.
        // Its Close button targets the ad itself.
        Build.Add<ServerTip>(goAd);
        Build.Texture("Tip", goAd, 400, 300);
        Build.Button("Close", goAd, goAd, "OnHideClick", 180, 130);
        menu.m_PrefabMenuAd = goAd;

        // The number passed becomes m_iHelp and the sprite name, so MenuHelp2 shows sprite
        // "MenuHelp2".
        menu.m_PrefabHelp1 = MenuHelpPrefab(1);
        menu.m_PrefabHelp2 = MenuHelpPrefab(2);
        menu.m_PrefabHelp3 = MenuHelpPrefab(3);
    }

    // 第一次进菜单的帮助遮罩: 点全屏按钮记下看过并关掉
    static GameObject MenuHelpPrefab(int iHelp)
    {
        GameObject root = Build.Prefab("MenuHelp" + iHelp);
        Build.Add<MenuHelp>(root).m_iHelp = iHelp;
        Art(Build.Button("Help", root, root, "OnHelpClick"), "MenuHelp" + iHelp, 854, 480);
        return root;
    }

    // 按钮背景图的名字和大小
    static GameObject Art(GameObject goButton, string strSprite, float w, float h)
    {
        // Art relies on Background being child 0 of a Build.Button object. It replaces the sprite
        // name that Build.Button took from the button name, rescales it, and returns the same
        // button for chaining.
        UISprite us = goButton.transform.GetChild(0).GetComponent<UISprite>();
        us.spriteName = strSprite;
        us.transform.localScale = new Vector3(w, h, 1);
        return goButton;
    }

    // 成就对话框 (菜单里点成就, 游戏里得到成就时提示)
    public static GameObject AchievementDlgPrefab()
    {
        GameObject root = Build.Prefab("AchievementDlg");
        Build.Add<AchievementDlg>(root);
        Build.Sprite("Sprite (GameBK)", root, "GameBK", 500, 300);
        Build.Sprite("Logo", root, "Achievement01", 80, 80, -170, 60);
        Build.Label("Name", root, "", 0, 100);
        Build.Label("Time", root, "", 150, 100);
        Build.Label("Info", root, "", 0, 40);
        Build.Label("Score", root, "", 0, -20);
        Build.Label("LePoint", root, "", 150, -20);
        // Close sends OnHideClick to the dialog's own AchievementDlg.
        Build.Button("Close", root, root, "OnHideClick", 0, -100);
        return root;
    }

    // 排行榜: PanelLoad 是读取/重试/取消状态, PanelUI 是排行 (5 行, Rank.Awake 加到 PanelUI 下)
    public static GameObject RankPrefab()
    {
        // Result and Menu each call this, and each call builds a separate Rank prefab with its own
        // item and help prefabs.
        GameObject root = Build.Prefab("Rank");
        Rank rank = Build.Add<Rank>(root);
        GameObject goLoad = Build.Go("PanelLoad", root);
        Build.Sprite("LoadTip", goLoad, "LoadTip1", 300, 60, 0, 40);
        Build.Sprite("Sprite (LoadBomb)", goLoad, "LoadBomb", 60, 60, -180, 40);
        Build.Sprite("Sprite (Loop)", goLoad, "Loop", 60, 60, 180, 40);
        // Without Art, these backgrounds would use the sprite names "OK" and "Cancel".
        Art(Build.Button("OK", goLoad, root, "OnOKClick", -80, -50), "LoadOK", 100, 50);
        Art(Build.Button("Cancel", goLoad, root, "OnCancelClick", 80, -50), "LoadCancel", 100, 50);
        GameObject goUI = Build.Go("PanelUI", root);
        Build.Sprite("Sprite (RankBK)", goUI, "RankBK", 700, 400);
        Build.Button("UpLoad", goUI, root, "OnUpLoadClick", 250, -170);
        Build.Label("Pos", Build.Go("PanelPos", goUI, -250, 170), "");
        Build.Label("LePoint", Build.Go("PanelLePoint", goUI, 0, 170), "");
        Build.Label("Pos", Build.Go("PanelUpLoadPos", goUI, 250, 170), "");
        Build.Button("Left", goUI, root, "OnLeftClick", -330, 0);
        Build.Button("Right", goUI, root, "OnRightClick", 330, 0);
        Build.Button("Close", goUI, root, "OnCloseClick", 330, 170);

        // 一行: GPY 的 target/functionName 由 Rank 设置
        GameObject goItem = Build.Prefab("RankItem");
        string[] strLabels = { "Pos", "Score", "Hit", "MaxHit", "Mis", "Time" };
        for (int i = 0; i < strLabels.Length; i++)
        {
            // The six labels sit 80 apart, from x -280 to 120.
            Build.Label(strLabels[i], goItem, "", -280 + i * 80, 0);
        }
        Build.Sprite("BombForbit", goItem, "BombForbit", 30, 30, 200, 0);
        Build.Sprite("Uuid", goItem, "Uuid", 30, 30, -320, 0);
        GameObject goGPY = Build.Go("GPY", goItem, 145, 0);
        Build.Add<BoxCollider>(goGPY);
        Build.Add<UIButtonMessage>(goGPY);
        Build.Sprite("GPYBackground", goGPY, "GPYBackground", 60, 40);
        Build.Sprite("Sprite (GPYDown1)", goGPY, "GPYDown1", 20, 20, -10, 0);
        Build.Sprite("Sprite (GPYDown2)", goGPY, "GPYDown2", 20, 20, 10, 0);
        rank.m_PrefabItem = goItem;

        GameObject goHelp1 = Build.Prefab("RankHelp1");
        Build.Add<RankHelp1>(goHelp1);
        Art(Build.Button("Help", goHelp1, goHelp1, "OnHelp1Click"), "RankHelp1", 854, 480);
        rank.m_PrefabHelp1 = goHelp1;
        GameObject goHelp2 = Build.Prefab("RankHelp2");
        Build.Add<RankHelp2>(goHelp2);
        // Both help buttons send OnHelp1Click, one to RankHelp1 and the other to RankHelp2. This
        // overlay is 200 by 100 rather than full screen.
        Art(Build.Button("Help", goHelp2, goHelp2, "OnHelp1Click"), "RankHelp2", 200, 100);
        rank.m_PrefabHelp2 = goHelp2;
        return root;
    }
}
