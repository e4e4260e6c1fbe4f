// The start: the Game scene and its prefabs (ReadyGo, Pause, Result, AddScore, the particles, the replay finger,
// the beat button template and its 14 animations), built as the editor held them, with blank art.
using UnityEngine;

public static partial class Scenes
{
    public static void Game()
    {
        Build.Camera();
        // FingerGestures is its own root object, outside the UI root.
        Build.Add<TouchScreenGestures>(Build.Go("FingerGestures", null));

        GameObject root = Build.Go("UI Root (3D)", null);
        // Game on the UI root receives the Pause button's message and every prefab reference
        // assigned later in this method.
        Game game = Build.Add<Game>(root);

        GameObject goUI = Build.Go("PanelUI", root);
        Build.Texture("Name", goUI, 200, 30, 0, 215);
        Build.Button("Pause", goUI, root, "OnPauseClick", 390, 210);

        // 进度条: 滑块值变化时(编辑器接好的)通知 Progress 移动进度头
        GameObject goProgress = Build.Go("Progress", goUI, 0, -225);
        Build.Add<Progress>(goProgress);
        GameObject goBar = Build.Go("Progress Bar", goProgress);
        UISlider slider = Build.Add<UISlider>(goBar);
        slider.eventReceiver = goProgress;
        slider.functionName = "OnSliderChange";
        GameObject goBarPlay = Build.Go("BarPlay", goProgress);
        Build.Add<PackedSprite>(goBarPlay);
        Build.Add<Renderer>(goBarPlay);
        Build.Sprite("Heard", goProgress, "ProgressHeard", 30, 30, -390, 0);

        // 生命
        GameObject goHeard = Build.Go("Heard", goUI, -380, 200);
        // There are four life icons, Heard1 to Heard4, spaced 35 apart from x 0. Heard4 lands at x
        // 105 in the group, which is -275 in PanelUI.
        for (int i = 1; i <= 4; i++)
        {
            Build.Sprite("Heard" + i, goHeard, "Heard", 30, 30, (i - 1) * 35, 0);
        }

        // Score and Hit sit on their label objects. Result.OnRankClick finds Score by the path /UI
        // Root (3D)/PanelScore/Score, so these names must not change.
        Build.Add<Score>(Build.Label("Score", Build.Go("PanelScore", root), "0", 250, 210).gameObject);
        Build.Add<Hit>(Build.Label("Hit", Build.Go("PanelHit", root), "", -200, 150).gameObject);

        // 背景: 普通与 100 连击后的闪灯
        GameObject goBK = Build.Go("PanelBK", root, 0, 0, 100);
        Build.Add<GameBK>(goBK);
        Build.Go("PanelBKSpread1", goBK);
        GameObject goSpread2 = Build.Go("PanelBKSpread2", goBK);
        // The five lamps sit at x = i*170 - 340, which gives -340, -170, 0, 170 and 340, symmetric
        // about the centre.
        for (int i = 0; i < 5; i++)
        {
            TweenColor tc = Build.Add<TweenColor>(Build.Sprite("FlashLamp" + i, goSpread2, "FlashLamp", 100, 480, i * 170 - 340, 0).gameObject);
            // Only from is set: alpha 0.2 ping-pongs with the default to every 0.5 s.
            tc.from = new Color(1, 1, 1, 0.2f);
            tc.duration = 0.5f;
            tc.style = UITweener.Style.PingPong;
        }

        Build.Go("PanelAddScore", root);

        // 18 个按钮的模板 (场景中停用的对象, Game.Awake 在它的父对象下复制)
        GameObject goBeat = Build.Go("PanelBeat", root);
        GameObject goTemplate = Build.Go("BeatButton", goBeat);
        BeatButton bb = Build.Add<BeatButton>(goTemplate);
        Build.Sprite("BK", goTemplate, "BeatBK", 130, 130);
        // The template is switched off after its BK child is added, so the child goes off with it.
        // The animation fields are filled in afterwards on the inactive component.
        goTemplate.SetActiveRecursively(false);
        // Each beat kind gets its own prefab, named AnimBeat plus the kind. For example,
        // Anim("Bomb") gives "AnimBeatBomb".
        bb.m_PrefabAnimBeatNormal = Anim("Normal");
        bb.m_PrefabAnimBeatBomb = Anim("Bomb");
        bb.m_PrefabAnimBeatGlide = Anim("Glide");
        bb.m_PrefabAnimBeatTime = Anim("Time");
        bb.m_PrefabAnimBeatTimeTouch = Anim("TimeTouch");
        bb.m_PrefabAnimBeatTimeSuccess = Anim("TimeSuccess");
        bb.m_PrefabAnimBeatTimeProgress = Anim("TimeProgress");
        bb.m_PrefabAnimBeatFury = Anim("Fury");
        bb.m_PrefabAnimBeatFurySuccess = Anim("FurySuccess");
        bb.m_PrefabAnimBeatCut = Anim("Cut");
        bb.m_PrefabAnimBeatCutSuccess = Anim("CutSuccess");
        bb.m_PrefabAnimBeatCool = Anim("Cool");
        bb.m_PrefabAnimBeatGreat = Anim("Great");
        // The fury counter is a plain UILabel prefab, not a PackedSprite animation.
        GameObject goFury = Build.Prefab("AnimBeatFuryCount");
        Build.Add<UILabel>(goFury);
        bb.m_PrefabAnimBeatFuryCount = goFury;

        game.m_PrefabBeatButton = goTemplate;
        // These helpers follow below. AchievementDlgPrefab lives in the Menu part of this partial
        // class, and each call makes a new, separate prefab.
        game.m_PrefabBeatReadyGo = ReadyGoPrefab();
        game.m_PrefabPause = PausePrefab();
        game.m_PrefabResult = ResultPrefab();
        game.m_PrefabAchievementDlg = AchievementDlgPrefab();

        GameObject goAdd = Build.Prefab("AddScore");
        AddScore adds = Build.Add<AddScore>(goAdd);
        Build.Add<UILabel>(goAdd);
        adds.m_clrStar = new Color(1, 0.9f, 0.2f);
        adds.m_clrBoom = new Color(1, 0.2f, 0.2f);
        game.m_PrefabAddScore = goAdd;

        // 短暂的粒子: ParticleTimer 到时删除自己
        game.m_PrefabStar = Particle("Star", true);
        game.m_PrefabBomb = Particle("Bomb", true);
        game.m_PrefabBloom = Particle("Bloom", false);
        // Bloom is built with bEmitter false, so it gets no ParticleEmitter. It gets a Renderer
        // instead.
        Build.Add<Renderer>(game.m_PrefabBloom);

        GameObject goCut = Build.Prefab("Cut");
        // Cut uses ParticleCut with a ParticleSystem rather than the ParticleTimer used by Star,
        // Bomb and Bloom.
        Build.Add<ParticleCut>(goCut);
        Build.Add<ParticleSystem>(goCut);
        game.m_PrefabCut = goCut;

        // 回放的手指: 放大一下, 结束时(编辑器接好的)调 Delete 淡出删除
        GameObject goTouch = Build.Prefab("Touch");
        // A scale of 60 matches the tween's from, so the finger starts at rest size and grows to
        // 90 over 0.3 s.
        goTouch.transform.localScale = new Vector3(60, 60, 1);
        Build.Add<RePlayFinger>(goTouch);
        Build.Add<UISprite>(goTouch).spriteName = "Touch";
        TweenScale ts = Build.Add<TweenScale>(goTouch);
        ts.from = new Vector3(60, 60, 1);
        ts.to = new Vector3(90, 90, 1);
        ts.duration = 0.3f;
        ts.eventReceiver = goTouch;
        ts.callWhenFinished = "Delete";
        game.m_PrefabTouch = goTouch;
    }

    // 节拍动画: 20 帧, 自己的速度 0.5 秒 (有时长的由 Unitil.PlayAnim 改速度)
    static GameObject Anim(string strName)
    {
        GameObject go = Build.Prefab("AnimBeat" + strName);
        // 130 by 130 matches the beat button's BK sprite, so the animation covers the button.
        go.transform.localScale = new Vector3(130, 130, 1);
        PackedSprite ps = Build.Add<PackedSprite>(go);
        // At framerate 40, the 20 frames give the 0.5 s stated above (20 / 40).
        ps.frameCount = 20;
        ps.framerate = 40;
        return go;
    }

    static GameObject Particle(string strName, bool bEmitter)
    {
        GameObject go = Build.Prefab(strName);
        ParticleTimer pt = Build.Add<ParticleTimer>(go);
        pt.bEmitter = bEmitter;
        pt.fEmitTimeOut = 0.3f;
        pt.fDeleteTimeOut = 1f;
        // Only emitters get a ParticleEmitter; the timer's bEmitter tells it which kind it is on.
        if (bEmitter) Build.Add<ParticleEmitter>(go);
        return go;
    }

    // 开始提示: 滑入, 结束时(编辑器接好的)脚本再滑出并发 StartGame
    static GameObject ReadyGoPrefab()
    {
        GameObject root = Build.Prefab("ReadyGo");
        Build.Add<ReadyGo>(root).m_alReadyGo = Build.Clip("ReadyGo");
        // The sprite starts at x 854, the same as the tween's from, so it does not jump on the
        // first frame.
        GameObject go = Build.Sprite("Sprite (ReadyGo)", root, "ReadyGo", 400, 120, 854, 0).gameObject;
        TweenPosition tp = Build.Add<TweenPosition>(go);
        tp.from = new Vector3(854, 0, 0);
        tp.to = Vector3.zero;
        tp.duration = 0.7f;
        tp.method = UITweener.Method.EaseOut;
        tp.eventReceiver = root;
        tp.callWhenFinished = "OnStartMovedFinished";
        return root;
    }

    static GameObject PausePrefab()
    {
        GameObject root = Build.Prefab("Pause");
        Build.Add<Pause>(root).m_alDlgMove = Build.Clip("DlgMove");
        // UI sits at z -1, one step in front of the prefab root.
        GameObject goUI = Build.Go("UI", root, 0, 0, -1);
        Build.Texture("Logo", goUI, 128, 128, -120, 60);
        Build.Sprite("Hard", goUI, "Hard0", 100, 40, 100, 60);
        Build.Button("Resume", goUI, root, "OnResumeClick", -150, -100);
        Build.Button("Restart", goUI, root, "OnRestartClick", 0, -100);
        Build.Button("Exit", goUI, root, "OnExitClick", 150, -100);
        return root;
    }

    static GameObject ResultPrefab()
    {
        GameObject root = Build.Prefab("Result");
        Result result = Build.Add<Result>(root);
        result.m_alDlgMove = Build.Clip("DlgMove");
        result.m_PrefabRank = RankPrefab();
        // Result.Show and Hide find this child by the name "UI". Hide's target (-854, 0, -1) keeps
        // this z of -1.
        GameObject goUI = Build.Go("UI", root, 0, 0, -1);
        // These names must match the SetText calls in Result.Show.
        string[] strNames = { "Score", "BestScore", "Hit", "MaxHit", "Mis", "HitBomb", "HitGlide", "HitTime", "HitFury", "HitCut" };
        for (int i = 0; i < strNames.Length; i++)
        {
            // The first five labels go in the left column (x -150), the rest in the right (x 150).
            // y = 150 - (i%5)*40 gives rows 150, 110, 70, 30 and -10. For example, HitBomb (i=5)
            // is at (150, 150).
            Build.Label(strNames[i], goUI, "0", i < 5 ? -150 : 150, 150 - (i % 5) * 40);
        }
        Build.Sprite("Value", goUI, "Value1", 100, 100, 280, 150);
        // 分数一闪一闪 (TweenColorForObects 要求 Rigidbody)
        Build.Add<Rigidbody>(root);
        TweenColorForObects tco = Build.Add<TweenColorForObects>(root);
        // This must run after the label loop, because the Score label is found by name. It flashes
        // from white to (1, 0.8, 0.2).
        tco.m_TweenColorObj = new GameObject[] { Unitil.FindChildGameObject(goUI, "Score") };
        tco.from = new Color[] { new Color(1, 1, 1) };
        tco.to = new Color[] { new Color(1, 0.8f, 0.2f) };
        // Each button's message matches a handler on Result: OnRePlayClick, OnRestartClick,
        // OnExitClick and OnRankClick.
        Build.Button("RePlay", goUI, root, "OnRePlayClick", -240, -160);
        Build.Button("Restart", goUI, root, "OnRestartClick", -80, -160);
        Build.Button("Exit", goUI, root, "OnExitClick", 80, -160);
        Build.Button("Rank", goUI, root, "OnRankClick", 240, -160);
        return root;
    }
}
