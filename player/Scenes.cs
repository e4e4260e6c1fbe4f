// The start: the scenes the game loads, built as the editor held them (only the objects the scripts look up or
// bind, their components and fields, buttons wired to the handlers), with blank placeholder art.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Title", Title);
        Host.RegisterScene("Load", Load);
        Host.RegisterScene("Help", Help);
        Host.RegisterScene("Menu", Menu);
        Host.RegisterScene("Game", Game);
        Host.RegisterScene("Store", Store);
    }

    public static void Title()
    {
        B.Camera();
        GameObject root = B.Go("UI Root (3D)", null);
        Title title = B.Add<Title>(root);
        title.m_alButton = B.Clip("Button");

        // 菜单轮: 容器(子对象0)上移到裁剪中心, 让中间一项正在裁剪区中心
        GameObject goMenu = B.Go("PanelMenu", root, 0, -40);
        B.Add<UIPanel>(goMenu).clipRange = new Vector4(0, 0, 300, 200);
        TitleDraggablePanel tdp = B.Add<TitleDraggablePanel>(goMenu);
        tdp.m_fCellHeight = 100;
        tdp.m_fCellSmall = 0.6f;
        tdp.m_alMenuSelect = B.Clip("MenuSelect");
        GameObject goItems = B.Go("Items", goMenu, 0, 200);
        for (int i = 0; i < 5; i++)
        {
            GameObject goItem = B.Go("item" + i, goItems);
            B.Add<BoxCollider>(goItem);
            B.Add<TitleDraggableItem>(goItem);
            B.Sprite("Sprite", goItem, "MenuStart", 200, 100);
        }

        // 选择框滑入, 结束时(编辑器接好的回调)初始化菜单轮
        GameObject goChoise = B.Go("PanelChoise", root);
        B.Sprite("ChoiseL", goChoise, "ChoiseL", 60, 100, -110, -40);
        B.Sprite("Sprite (ChoiseR)", goChoise, "ChoiseR", 60, 100, 140, -40);
        TweenPosition tp = B.Add<TweenPosition>(goChoise);
        tp.from = new Vector3(0, -300, 0);
        tp.duration = 0.5f;
        tp.eventReceiver = goMenu;
        tp.callWhenFinished = "Init";

        GameObject goLogin = B.Go("Login", root, 300, 180);
        B.Button("QQ", goLogin, root, "OnClickQQ");
        B.Button("3th", goLogin, root, "OnClick3th", 0, -50);
        B.Button("Sina", goLogin, root, "OnClickSina", 0, -100);
        title.m_goLogin = goLogin;

        GameObject goUI = B.Go("PanelUI", root);
        title.m_ulNick = B.Label("Nick", goUI, "", -300, 200);
        B.Button("Store", goUI, root, "OnBtnStoreClick", -350, -180);
        B.Button("Ad360", goUI, root, "click", 350, -60);
        B.Button("AdHiapk", goUI, root, "click_android", 350, -110);
        B.Button("Ad91", goUI, root, "click_91", 350, -160);
        B.Button("AdKw", goUI, root, "KwButClick", 350, -210);

        // 飞过的方块: 标志淡入结束时(编辑器接好的回调)开始
        GameObject goMiddle = B.Go("TitleMiddle", root);
        TitleMiddle tm = B.Add<TitleMiddle>(goMiddle);
        GameObject goBox = B.Prefab("Box");
        goBox.transform.localScale = new Vector3(20, 20, 1);
        B.Add<UISprite>(goBox).spriteName = "Box";
        B.Add<TweenPosition>(goBox).style = UITweener.Style.Loop;
        B.Add<TweenColor>(goBox).style = UITweener.Style.PingPong;
        tm.m_goBox = goBox;
        UISprite usLogo = B.Sprite("Logo", root, "TitleLogo", 400, 120, 0, 150);
        TweenColor tc = B.Add<TweenColor>(usLogo.gameObject);
        tc.from = new Color(1, 1, 1, 0);
        tc.to = new Color(1, 1, 1, 1);
        tc.duration = 1f;
        tc.eventReceiver = goMiddle;
        tc.callWhenFinished = "Run";

        // 开场画面淡出后删除自己
        GameObject goSplash = B.Go("Splash", root, 0, 0, -100);
        B.Add<Splash>(goSplash);
        B.Add<UITexture>(goSplash);
        TweenColor tcSplash = B.Add<TweenColor>(goSplash);
        tcSplash.to = new Color(1, 1, 1, 0);
        tcSplash.duration = 1f;
        tcSplash.eventReceiver = goSplash;
        tcSplash.callWhenFinished = "OnSplashFinished";
        title.m_prafSpalsh = goSplash;
    }

    public static void Load()
    {
        B.Camera();
        GameObject root = B.Go("UI Root (3D)", null);
        B.Add<Load>(root);
        GameObject goPanel = B.Go("PanelLoad", root);
        B.Sprite("UI", goPanel, "LoadTip", 300, 60);
        B.Texture("Logo", goPanel, 128, 128);
    }

    public static void Help()
    {
        B.Camera();
        GameObject root = B.Go("UI Root (3D)", null);
        B.Add<Help>(root);
        B.Sprite("HelpPage", root, "Help", 854, 480);
        B.Button("Back", root, root, "OnBackClick", -370, 200);
    }
}
