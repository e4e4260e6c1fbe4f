// The start: the scenes the game loads, built as the editor held them (only the objects the scripts look up or
// bind, their components and fields, buttons wired to the handlers), with blank placeholder art.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Each scene name is tied to the builder below that makes its objects. A builder is reached
    /// only through the name passed to Host.RegisterScene here.
    /// </summary>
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
        // Every builder in these files starts with Build.Camera. It puts the camera at z -700 and
        // adds UICamera, AudioListener and the two audio sources.
        Build.Camera();
        GameObject root = Build.Go("UI Root (3D)", null);
        Title title = Build.Add<Title>(root);
        title.m_alButton = Build.Clip("Button");

        // 菜单轮: 容器(子对象0)上移到裁剪中心, 让中间一项正在裁剪区中心
        GameObject goMenu = Build.Go("PanelMenu", root, 0, -40);
        // The clip range (0, 0, 300, 200) is a 300 by 200 window centred on the panel. It is two
        // 100-high cells tall.
        Build.Add<UIPanel>(goMenu).clipRange = new Vector4(0, 0, 300, 200);
        TitleDraggablePanel tdp = Build.Add<TitleDraggablePanel>(goMenu);
        // The cell height of 100 equals the height of each item's sprite, so the cells meet
        // without gaps.
        tdp.m_fCellHeight = 100;
        tdp.m_fCellSmall = 0.6f;
        tdp.m_alMenuSelect = Build.Clip("MenuSelect");
        GameObject goItems = Build.Go("Items", goMenu, 0, 200);
        // All five items start at the Items origin. Each needs a BoxCollider so NGUI can send it
        // touch events.
        for (int i = 0; i < 5; i++)
        {
            GameObject goItem = Build.Go("item" + i, goItems);
            Build.Add<BoxCollider>(goItem);
            Build.Add<TitleDraggableItem>(goItem);
            Build.Sprite("Sprite", goItem, "MenuStart", 200, 100);
        }

        // 选择框滑入, 结束时(编辑器接好的回调)初始化菜单轮
        GameObject goChoise = Build.Go("PanelChoise", root);
        Build.Sprite("ChoiseL", goChoise, "ChoiseL", 60, 100, -110, -40);
        Build.Sprite("Sprite (ChoiseR)", goChoise, "ChoiseR", 60, 100, 140, -40);
        // Only from is set, so the tween ends at the component's default to. When it finishes,
        // NGUI sends "Init" to PanelMenu, where TitleDraggablePanel sits.
        TweenPosition tp = Build.Add<TweenPosition>(goChoise);
        tp.from = new Vector3(0, -300, 0);
        tp.duration = 0.5f;
        tp.eventReceiver = goMenu;
        tp.callWhenFinished = "Init";

        GameObject goLogin = Build.Go("Login", root, 300, 180);
        // The login buttons send their handlers to root, where the Title component sits. The group
        // itself is handed to Title as m_goLogin.
        Build.Button("QQ", goLogin, root, "OnClickQQ");
        Build.Button("3th", goLogin, root, "OnClick3th", 0, -50);
        Build.Button("Sina", goLogin, root, "OnClickSina", 0, -100);
        title.m_goLogin = goLogin;

        GameObject goUI = Build.Go("PanelUI", root);
        title.m_ulNick = Build.Label("Nick", goUI, "", -300, 200);
        Build.Button("Store", goUI, root, "OnBtnStoreClick", -350, -180);
        Build.Button("Ad360", goUI, root, "click", 350, -60);
        Build.Button("AdHiapk", goUI, root, "click_android", 350, -110);
        Build.Button("Ad91", goUI, root, "click_91", 350, -160);
        Build.Button("AdKw", goUI, root, "KwButClick", 350, -210);

        // 飞过的方块: 标志淡入结束时(编辑器接好的回调)开始
        GameObject goMiddle = Build.Go("TitleMiddle", root);
        TitleMiddle tm = Build.Add<TitleMiddle>(goMiddle);
        // Box is made with Build.Prefab, so it stays out of the scene. The loop position tween and
        // ping-pong colour tween come with every copy TitleMiddle makes from m_goBox.
        GameObject goBox = Build.Prefab("Box");
        goBox.transform.localScale = new Vector3(20, 20, 1);
        Build.Add<UISprite>(goBox).spriteName = "Box";
        Build.Add<TweenPosition>(goBox).style = UITweener.Style.Loop;
        Build.Add<TweenColor>(goBox).style = UITweener.Style.PingPong;
        tm.m_goBox = goBox;
        UISprite usLogo = Build.Sprite("Logo", root, "TitleLogo", 400, 120, 0, 150);
        TweenColor tc = Build.Add<TweenColor>(usLogo.gameObject);
        tc.from = new Color(1, 1, 1, 0);
        tc.to = new Color(1, 1, 1, 1);
        tc.duration = 1f;
        tc.eventReceiver = goMiddle;
        tc.callWhenFinished = "Run";

        // 开场画面淡出后删除自己
        GameObject goSplash = Build.Go("Splash", root, 0, 0, -100);
        Build.Add<Splash>(goSplash);
        Build.Add<UITexture>(goSplash);
        TweenColor tcSplash = Build.Add<TweenColor>(goSplash);
        tcSplash.to = new Color(1, 1, 1, 0);
        tcSplash.duration = 1f;
        // The receiver is the Splash object itself, so OnSplashFinished goes to its own Splash
        // component. Title keeps the object as m_prafSpalsh.
        tcSplash.eventReceiver = goSplash;
        tcSplash.callWhenFinished = "OnSplashFinished";
        title.m_prafSpalsh = goSplash;
    }

    public static void Load()
    {
        Build.Camera();
        GameObject root = Build.Go("UI Root (3D)", null);
        // The Load script sits on the root. The panel holds only a tip sprite and a 128 by 128
        // logo.
        Build.Add<Load>(root);
        GameObject goPanel = Build.Go("PanelLoad", root);
        Build.Sprite("UI", goPanel, "LoadTip", 300, 60);
        Build.Texture("Logo", goPanel, 128, 128);
    }

    public static void Help()
    {
        Build.Camera();
        GameObject root = Build.Go("UI Root (3D)", null);
        Build.Add<Help>(root);
        Build.Sprite("HelpPage", root, "Help", 854, 480);
        // Back sends OnBackClick to the same root that carries Help.
        Build.Button("Back", root, root, "OnBackClick", -370, 200);
    }
}
