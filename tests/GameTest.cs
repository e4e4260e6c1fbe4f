// Ground of the tests: each test gets a fresh engine, its own temporary storage root, the player's scenes and the
// output the host would print; the server stand-in runs in-process on loopback where a job needs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base for every test: the constructor gives each test a unique temporary storage root exported as
/// MUSICBOX_SD, a fixed MUSICBOX_SEED, a reset Host whose printed lines land in Lines, and a
/// hostname mapped to loopback. Dispose resets the host, stops the in-process server and deletes
/// the root. Parallel runs are turned off for the assembly, so the static Host, environment
/// variables and server are never used by two tests at once.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Filled by the Host.Output callback. Both that callback and Saw lock the list itself, so a
    /// read never interleaves with an append.
    /// </summary>
    protected readonly List<string> Lines = new List<string>();
    /// <summary>
    /// Ends in a slash because tests append paths such as "MiteNo/Data/..." straight onto it.
    /// </summary>
    protected readonly string Root;

    protected GameTest()
    {
        // A fresh GUID per test keeps each test's saved files apart and lets Dispose remove the
        // whole tree at once.
        Root = Path.Combine(Path.GetTempPath(), "musicbox-test-" + Guid.NewGuid().ToString("N")) + "/";
        Environment.SetEnvironmentVariable("MUSICBOX_SD", Root);
        Environment.SetEnvironmentVariable("MUSICBOX_SEED", "1");
        Host.Reset();
        // Installed after Reset, so collection starts from an empty Lines for this test.
        Host.Output = s => { lock (Lines) Lines.Add(s); };
        // Points the game's service hostname at loopback, so its requests reach the server that
        // ServerUp starts in this process.
        Host.Resolve["www.musicbox-service.example"] = "127.0.0.1";
        Scenes.Register();
        // 插件的静态手指事件不随引擎重置: 去掉上一个测试没结束的一局留下的处理函数
        foreach (FieldInfo f in typeof(FingerGestures).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }

    public void Dispose()
    {
        // Deletion errors are swallowed, so a file still held open can't fail an otherwise passing
        // test.
        Host.Reset();
        MusicBoxServer.Stop();
        try { Directory.Delete(Root, true); } catch { }
    }

    /// <summary>
    /// Only tests that call this have a server; the others see every request fail.
    /// </summary>
    protected static void ServerUp() { MusicBoxServer.Start(Path.Combine(AppContext.BaseDirectory, "Data")); }

    protected static GameObject Find(string path) { return GameObject.Find(path); }
    protected static T Find<T>(string path) where T : Component { return Unitil.FindComponent<T>(path); }
    protected static void Click(string path) { Player.Click(Find(path)); }
    protected static void Send(string path, string method) { Find(path).SendMessage(method); }
    protected static string Text(string path) { return Find<UILabel>(path).text; }

    protected bool Saw(string text)
    {
        // Substring match against any captured line, so a prefix such as "[activity] U3DExit()" is
        // enough.
        lock (Lines) return Lines.Exists(l => l.Contains(text));
    }

    /// <summary>
    /// Drives frames through Host.RunUntil without real-time sleeps and fails the test if the
    /// condition never becomes true within maxSeconds.
    /// </summary>
    protected static void Until(Func<bool> done, float maxSeconds = 10) { Assert.True(Host.RunUntil(done, maxSeconds)); }

    // 等工作线程或服务器: 一帧一帧地走, 每帧让出一点真实时间, 最多等 maxSeconds 秒真实时间
    protected static void Wait(Func<bool> done, float maxSeconds = 20)
    {
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && sw.Elapsed.TotalSeconds < maxSeconds)
        {
            Host.Step();
            System.Threading.Thread.Sleep(2);
        }
        // Re-checked after the loop, so a condition met exactly at the deadline still passes.
        Assert.True(done());
    }

    // 歌曲库扫描完 (三首歌, 每首三个难度)
    protected static bool PoolReady()
    {
        // Song 3 with difficulty index 2 being present is taken as the whole bundled pool being
        // loaded.
        MusicConf mc = Conf.Instance.m_MusicConfPool.GetMusicConf(3);
        return mc != null && mc.Get(2) != null;
    }

    // 谱子加密 (ConfSecret.Decrypt 的反向)
    protected static byte[] EncryptChart(string strXML)
    {
        byte[] buf = System.Text.Encoding.UTF8.GetBytes(strXML);
        // .NET DES defaults to CBC with PKCS7 padding, so key, IV and mode must match what
        // ConfSecret.Decrypt uses or the game can't read the chart.
        System.Security.Cryptography.ICryptoTransform des = System.Security.Cryptography.DES.Create()
            .CreateEncryptor(System.Text.Encoding.ASCII.GetBytes("MBXCHART"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        return des.TransformFinalBlock(buf, 0, buf.Length);
    }

    // 载入场景并等到场景脚本开始运行
    protected static void Load(string scene)
    {
        Application.LoadLevelAsync(scene);
        // One second of frames lets the async load finish; the assertion fails right away if the
        // scene didn't switch.
        Host.Run(1);
        Assert.Equal(scene, Application.loadedLevelName);
    }

    // 从标题画面进入歌曲菜单 (等到歌曲库扫描完)
    protected static void ToMenu()
    {
        Load("Title");
        // Wait, not Until, because the pool is filled off the main thread and needs real time.
        Wait(PoolReady);
        // The message goes straight to the root instead of clicking the wheel; the final Run(1)
        // lets the Menu scripts start.
        Send("/UI Root (3D)", "OnMenuStartClick");
        Until(() => Application.loadedLevelName == "Menu");
        Host.Run(1);
    }
}
