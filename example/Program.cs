// The start of MindMix: builds a mode's scene and runs the player loop in real time, about 60 frames a second,
// until Application.Quit, the given number of seconds, or Ctrl-C.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || Array.IndexOf(new[] { "server", "participant", "moderator", "simulator", "uploader" }, args[0]) < 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- server|participant|moderator|simulator|uploader [seconds]");
            return 2;
        }
        double seconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : double.PositiveInfinity;
        bool cancelled = false;
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            cancelled = true;
        };

        Scene.Reset();
        Scenes.Build(args[0]);
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!Application.quitRequested && !cancelled && last < seconds)
        {
            double now = clock.Elapsed.TotalSeconds;
            Scene.RunFrame((float)(now - last));
            Scenes.Update();
            last = now;
            Thread.Sleep(Math.Max(0, (int)((now + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000)));
        }
        return 0;
    }
}
