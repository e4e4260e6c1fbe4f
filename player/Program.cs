// The start: does the Unity player's part for MusicBox. It registers the scene builders, loads "Title", runs the
// frames at the engine's fixed step paced to real time, and reads a user's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Player
{
    /// <summary>
    /// Filled by the reader thread and drained by the frame loop in Main, so it has to be a
    /// concurrent queue. Lines wait here while a "wait" is counting down.
    /// </summary>
    static ConcurrentQueue<string> s_Commands = new ConcurrentQueue<string>();
    /// <summary>
    /// Set by the reader thread once standard input closes; it is volatile so that the frame loop
    /// sees the change. Main ends on its own only when this is set, the queue is empty and no wait
    /// is pending.
    /// </summary>
    static volatile bool s_bInputEnded;
    /// <summary>
    /// While this is set, Main still paces frames, counts down waits and takes commands, so a later
    /// "resume" can clear it.
    /// </summary>
    static bool s_bPaused; // 应用在后台: 不跑帧

    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Host.Output = s => Console.WriteLine(s);
        Scenes.Register();
        Application.LoadLevelAsync("Title");
        Thread reader = new Thread(() =>
        {
            string strLine;
            while ((strLine = Console.ReadLine()) != null) s_Commands.Enqueue(strLine);
            s_bInputEnded = true;
        });
        // Makes it a background thread, so a reader still blocked in ReadLine does not keep the
        // process alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch sw = Stopwatch.StartNew();
        // Real-time deadline for the end of the next frame, advanced by the fixed step. With a
        // 0.02 s step the 50th frame ends at 1.0 s; if 0.97 s have passed, the loop sleeps 0.03 s.
        // A late frame gives a negative wait and no sleep, so the loop catches up instead of
        // drifting.
        double fNext = 0;
        int iWaitFrames = 0;
        bool bQuit = false;
        while (!bQuit && !Host.QuitRequested)
        {
            string strCmd;
            // Commands run only while no wait is pending, so lines after a "wait" stay queued
            // until its frames have run. A command that throws is reported, and the loop goes on.
            while (iWaitFrames == 0 && !bQuit && s_Commands.TryDequeue(out strCmd))
            {
                try { bQuit = Command(strCmd.Trim(), ref iWaitFrames); }
                catch (Exception e) { Console.WriteLine("[player] " + e.Message); }
            }
            if (!s_bPaused) Host.Step();
            // A wait counts loop passes, including paused ones. The end-of-input quit is checked
            // only when no wait is left, so a final "wait" still runs its frames.
            if (iWaitFrames > 0) iWaitFrames--;
            else if (s_bInputEnded && s_Commands.IsEmpty) bQuit = true;
            fNext += Host.DeltaTime;
            double fSleep = fNext - sw.Elapsed.TotalSeconds;
            if (fSleep > 0) Thread.Sleep(TimeSpan.FromSeconds(fSleep));
        }
    }

    // 执行一条命令; 返回 true 表示退出
    public static bool Command(string strLine, ref int iWaitFrames)
    {
        // Blank lines and lines starting with # are skipped without being echoed.
        if (strLine.Length == 0 || strLine.StartsWith("#")) return false;
        Console.WriteLine("> " + strLine);
        string[] args = strLine.Split(' ');
        // Everything after the command word, trimmed, so object paths that contain spaces stay
        // whole.
        string strRest = strLine.Substring(args[0].Length).Trim();
        switch (args[0])
        {
            case "quit": return true;
            // Converts seconds to frames: "wait 1" with a 0.02 s step gives 50.
            case "wait": iWaitFrames = (int)Math.Round(Num(args[1]) / Host.DeltaTime); break;
            case "pause": s_bPaused = true; Host.ApplicationPause(true); break;
            case "resume": s_bPaused = false; Host.ApplicationPause(false); break;
            // Always sends Escape; any argument is ignored.
            case "key": Host.KeyDown(KeyCode.Escape); break;
            case "click": Click(Object(strRest)); break;
            case "drag":
                // The path is strRest without the last two words and the two spaces before them.
                // For "drag UI Root/List 0 -120": 19 − 4 − 1 − 2 = 12 characters, which gives "UI
                // Root/List". This needs exactly one space between the numbers.
                Drag(Object(strRest.Substring(0, strRest.Length - args[args.Length - 1].Length - args[args.Length - 2].Length - 2)),
                     new Vector2(Num(args[args.Length - 2]), Num(args[args.Length - 1])));
                break;
            case "down": case "move": case "up":
                FingerGestures fg = FingerGestures.Instance;
                if (fg == null) throw new Exception("no FingerGestures in this scene");
                // The format is "down|move|up FINGER X Y". The cast below throws if the gestures
                // instance is not a TouchScreenGestures, and Main prints the message.
                Vector2 pos = new Vector2(Num(args[2]), Num(args[3]));
                TouchScreenGestures ts = (TouchScreenGestures)fg;
                if (args[0] == "down") ts.Down((int)Num(args[1]), pos);
                else if (args[0] == "move") ts.Move((int)Num(args[1]), pos);
                else ts.Up((int)Num(args[1]), pos);
                break;
            case "send": Send(args); break;
            case "show": Show(strRest); break;
            default: Console.WriteLine("[player] unknown command: " + args[0]); break;
        }
        return false;
    }

    /// <summary>
    /// Uses the invariant culture, so "0.5" parses the same on every locale; bad input throws, and
    /// Main reports it.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// GameObject.Find sees active objects only, so a hidden object is reported as missing.
    /// </summary>
    static GameObject Object(string strPath)
    {
        GameObject go = GameObject.Find(strPath);
        if (go == null) throw new Exception("no active object " + strPath);
        return go;
    }

    // 按下、松开、点击, 如 NGUI 的 UICamera 所发
    public static void Click(GameObject go)
    {
        Collider col = go.GetComponent<Collider>();
        // An object without a collider is still clicked; only a disabled collider refuses the
        // click.
        if (col != null && !col.enabled) throw new Exception(go.name + " is not clickable");
        // Zeroed so that handlers reading the touch's total movement see none left over from an
        // earlier drag.
        UICamera.currentTouch.totalDelta = Vector2.zero;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    // 拖动: 面板按小步移动, 松开时面板结束移动
    public static void Drag(GameObject go, Vector2 delta)
    {
        // The panel may sit on any ancestor. Without one, only the press messages reach the
        // object.
        UIDraggablePanel panel = NGUITools.FindInParents<UIDraggablePanel>(go);
        UICamera.currentTouch.totalDelta = Vector2.zero;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        if (panel != null) panel.Press(true);
        // Moves in steps of at most 10 pixels along the longer axis: (0, −120) gives 12 steps of
        // (0, −10). A zero delta gives no steps, so the panel sees no drag and does not call
        // Moveed on release.
        int iSteps = (int)Math.Ceiling(Math.Max(Math.Abs(delta.x), Math.Abs(delta.y)) / 10f);
        for (int i = 0; i < iSteps; i++)
        {
            Vector2 step = new Vector2(delta.x / iSteps, delta.y / iSteps);
            // Summed so that after the loop totalDelta equals delta, apart from float rounding.
            UICamera.currentTouch.totalDelta = UICamera.currentTouch.totalDelta + step;
            if (panel != null) panel.Drag(step);
        }
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        if (panel != null) panel.Press(false);
    }

    // send PATH METHOD [ARG]: PATH may hold spaces, so the longest prefix that names an object wins
    static void Send(string[] args)
    {
        // n is the number of words the path takes, starting from all but the last word. "send UI
        // Root/Box Show" tries "UI Root/Box" first, with method "Show" and no argument. Any words
        // after the method are joined back into one string argument.
        for (int n = args.Length - 2; n >= 1; n--)
        {
            GameObject go = GameObject.Find(string.Join(" ", args, 1, n));
            if (go == null) continue;
            if (args.Length - 1 - n == 1) go.SendMessage(args[n + 1]);
            else go.SendMessage(args[n + 1], string.Join(" ", args, n + 2, args.Length - n - 2), SendMessageOptions.RequireReceiver);
            return;
        }
        throw new Exception("no active object in: " + string.Join(" ", args));
    }

    public static void Show(string strPath)
    {
        // With no path, every root in Host.Roots is printed.
        if (strPath.Length > 0) ShowTree(Object(strPath).transform, 0);
        else foreach (GameObject go in Host.Roots) ShowTree(go.transform, 0);
    }

    static void ShowTree(Transform t, int iDepth)
    {
        GameObject go = t.gameObject;
        // An inactive object hides its whole subtree, because the return comes before the
        // recursion.
        if (!go.active) return;
        StringBuilder sb = new StringBuilder(new string(' ', iDepth * 2) + go.name);
        UIWidget w = go.GetComponent<UIWidget>();
        if (w is UILabel) sb.Append(" label=\"" + ((UILabel)w).text + "\"");
        if (w is UISprite) sb.Append(" sprite=" + ((UISprite)w).spriteName);
        if (w is UITexture) sb.Append(" texture=" + (((UITexture)w).material.mainTexture ? ((UITexture)w).material.mainTexture.name : "none"));
        // The colour is printed only when some channel is below 1, so plain white widgets keep a
        // short line.
        if (w != null && (w.color.r < 1 || w.color.g < 1 || w.color.b < 1 || w.color.a < 1)) sb.Append(" color=(" + w.color.r + "," + w.color.g + "," + w.color.b + "," + w.color.a + ")");
        if (go.GetComponent<UISlider>() != null) sb.Append(" value=" + go.GetComponent<UISlider>().sliderValue);
        // Marks a widget that is disabled while its object is active.
        if (w != null && !w.enabled) sb.Append(" (off)");
        Console.WriteLine(sb.ToString());
        for (int i = 0; i < t.childCount; i++) ShowTree(t.GetChild(i), iDepth + 1);
    }
}
