// Stands in for the MusicBox servers: starts the stand-in (web, config, game URL and rank servers) and runs until Ctrl+C.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        string strData = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Data");
        ManualResetEvent evStop = new ManualResetEvent(false);
        // Ctrl+C (SIGINT) and SIGTERM stop it, so the replay folder is removed
        Action<PosixSignalContext> stop = delegate(PosixSignalContext ctx)
        {
            ctx.Cancel = true;
            evStop.Set();
        };
        using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
        using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
        using (MusicBoxServer.Start(strData))
        {
            Console.WriteLine("MusicBox server stand-in, data " + MusicBoxServer.DataDir + ", replays " + MusicBoxServer.RunDir);
            Console.WriteLine("listening on http://127.0.0.1:" + MusicBoxServer.WebPort + "/ (web service /Admin/MusicBox.asmx/..., /files/, /gpy/)");
            Console.WriteLine("listening on http://127.0.0.1:" + MusicBoxServer.ConfigPort + "/ (config service /Config.asmx/AdsOpenSwitch)");
            Console.WriteLine("listening on http://127.0.0.1:" + MusicBoxServer.GameUrlPort + "/ (game URL service /GamesUrl.asmx/MusicBoxOL)");
            Console.WriteLine("listening on tcp 127.0.0.1:" + MusicBoxServer.RankPort + " (rank server)");
            Console.WriteLine("Ctrl+C stops.");
            evStop.WaitOne();
        }
    }
}
