// The start: the Store scene and its prefabs (LoadStore, Buy, the store download item), as the editor held them.
using UnityEngine;

public static partial class Scenes
{
    public static void Store()
    {
        Build.Camera();
        GameObject root = Build.Go("UI Root (3D)", null);
        Build.Add<Store>(root);
        // Store and StorePool share root, which also receives the Back button's OnBackClick.
        StorePool sp = Build.Add<StorePool>(root);

        // 读取商店时的提示框: OK/Cancel 的 target 由 StorePool 设置
        GameObject goLoad = Build.Prefab("LoadStore");
        Build.Sprite("LoadTip", goLoad, "LoadTip1", 300, 60, 0, 40);
        Build.Sprite("Sprite (GetStoreBomb)", goLoad, "GetStoreBomb", 60, 60, -180, 40);
        Build.Sprite("Sprite (Loop)", goLoad, "Loop", 60, 60, 180, 40);
        Build.Button("OK", goLoad, null, "OnOKClick", -80, -50);
        Build.Button("Cancel", goLoad, null, "OnCancelClick", 80, -50);
        sp.m_PrefabLoadStore = goLoad;

        GameObject goPanel = Build.Go("Panel", root);
        GameObject goGlide = Build.Go("StoreGlide", goPanel);
        StoreGlidePanel sgp = Build.Add<StoreGlidePanel>(goGlide);

        // 每张卡片加载时用的下载器
        GameObject goDL = Build.Prefab("StoreDownLoad");
        // All six cards share this one downloader prefab.
        Build.Add<StoreGlideItemDownLoad>(goDL);

        // 六张卡片 (3 x 2), 点击 -> OnItemNClick, 左右划动翻页 (OnPress)
        sgp.m_Items = new StoreGlideItem[6];
        for (int i = 0; i < 6; i++)
        {
            // x = -250 + (i%3)*250 gives -250, 0 and 250. Integer i/3 makes y 70 for items 0 to 2
            // and -95 for 3 to 5. For example, Item4 is at (0, -95).
            GameObject goItem = Build.Button("Item" + i, goGlide, goGlide, "OnItem" + i + "Click", -250 + (i % 3) * 250, 70 - (i / 3) * 165);
            StoreGlideItem sgi = Build.Add<StoreGlideItem>(goItem);
            sgi.m_PrefabStoreMenuDownLoad = goDL;
            Build.Texture("Logo", goItem, 64, 64, -70, 20);
            Build.Texture("Name", goItem, 120, 30, 30, 40);
            for (int j = 0; j < 3; j++)
            {
                // The difficulty sprites Hard0 to Hard2 sit at x 0, 30 and 60.
                Build.Sprite("Sprite (Hard" + j + ")", goItem, "Hard" + j, 24, 24, 0 + j * 30, 5);
            }
            Build.Sprite("Sprite (Install)", goItem, "Install", 40, 20, 80, 60);
            Build.Sprite("Sprite (LePoint)", goItem, "LePoint", 24, 24, 40, -30);
            Build.Sprite("Sprite (New)", goItem, "New", 40, 20, -80, 60);
            Build.Label("Info", goItem, "", 0, -55);
            Build.Label("LePoint", goItem, "", 80, -30);
            Build.Add<UISlider>(Build.Go("Progress Bar", goItem, 0, -40));
            // The array index matches the number in the item's name and in its OnItemNClick
            // message.
            sgp.m_Items[i] = sgi;
        }

        Build.Label("Page1", goPanel, "0", -20, -205);
        Build.Label("Page2", goPanel, "0", 20, -205);
        Build.Button("Left", goPanel, goGlide, "Left", -395, -10);
        Build.Button("Right", goPanel, goGlide, "Right", 395, -10);
        Build.Label("LePoint", Build.Go("LePoint", goPanel, 350, 205), "0");

        // 四个分类按钮, 背景图由 StoreGlidePanel 切换
        string[] strTypes = { "Type1", "Type2", "Type3", "Type4" };
        UISlicedSprite[] usTypes = new UISlicedSprite[4];
        for (int i = 0; i < 4; i++)
        {
            // The buttons sit at x -200, -70, 60 and 190.
            GameObject goType = Build.Button(strTypes[i], goPanel, goGlide, "On" + strTypes[i] + "Click", -200 + i * 130, 205);
            // GetComponent<UISlicedSprite> works here because Build.Button makes the Background
            // with Sprite<UISlicedSprite>.
            usTypes[i] = goType.transform.GetChild(0).GetComponent<UISlicedSprite>();
        }
        sgp.m_usType1 = usTypes[0];
        sgp.m_usType2 = usTypes[1];
        sgp.m_usType3 = usTypes[2];
        sgp.m_usType4 = usTypes[3];
        Build.Button("Back", goPanel, root, "OnBackClick", -380, 205);

        // 购买对话框: Tip 是移出时的 tween 目标
        GameObject goBuy = Build.Prefab("Buy");
        Build.Add<Buy>(goBuy).m_alDlgMove = Build.Clip("DlgMove");
        // Tip at z -1 sits one step in front of the dialog root.
        GameObject goTip = Build.Go("Tip", goBuy, 0, 0, -1);
        Build.Sprite("BuyBK", goTip, "BuyBK", 500, 300);
        Build.Texture("Logo", goTip, 64, 64, -160, 80);
        Build.Texture("Name", goTip, 160, 40, 20, 90);
        Build.Label("Info", goTip, "", 0, 10);
        Build.Add<UISlider>(Build.Go("Progress Bar", goTip, 0, -40));
        Build.Button("OK", goTip, goBuy, "OnOKClick", -90, -110);
        Build.Button("Lepoint", goTip, goBuy, "OnLePoint", -90, -110);
        Build.Button("Cancel", goTip, goBuy, "OnCancelClick", 90, -110);
        sgp.m_PrefabBuy = goBuy;
        // ServerTip is an empty prefab holding only its component.
        GameObject goServerTip = Build.Prefab("ServerTip");
        Build.Add<ServerTip>(goServerTip);
        sgp.m_PrefabServerTip = goServerTip;
    }
}
