// The start: `dotnet run --project examples/Start [port] [--frames N]`. Starts the game server stand-in,
// points the game at it, creates the first scene and runs the engine stand-in's frames (at most N, default 1800)
// into mainScene until the castle is loaded from the profile, printing the game's log, each server request and
// what the player sees of the castle.
using System;
using System.Linq;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        private const int DefaultMaxFrames = 1800;

        public static int Main(string[] args)
        {
            int framesIndex = Array.IndexOf(args, "--frames");
            int maxFrames = framesIndex >= 0 && framesIndex + 1 < args.Length && int.TryParse(args[framesIndex + 1], out int frames) ? frames : DefaultMaxFrames;
            string[] portArgs = framesIndex < 0 ? args : args.Where((arg, i) => i != framesIndex && i != framesIndex + 1).ToArray();

            StartHost host = new StartHost();
            host.OnStep += step => Console.WriteLine("[start] " + step);
            string url = host.StartServer(GameServer.Program.ReadPort(portArgs));
            host.Server.OnRequest += line => Console.WriteLine("[server] " + line);
            Console.WriteLine("[start] game server stand-in listening on " + url);
            host.PointGameAtServer();

            host.ResetEngine();
            EngineLoop.PaceInRealTime = true;
            host.CreateApplicationStartScene();

            bool asked = host.RunUntilMainSceneRequested(maxFrames);
            if (!asked)
            {
                host.Stop();
                Console.WriteLine("[start] the game did not ask for mainScene within " + maxFrames + " frames");
                return 1;
            }
            Console.WriteLine("[start] the game asked for " + host.RequestedScene + " at " + Time.time.ToString("0.0") + " s game time");
            bool loaded = host.RunUntilCastleLoaded(Math.Max(1, maxFrames - Time.frameCount));
            if (loaded)
            {
                host.ReportCastle();
            }
            host.Stop();
            Console.WriteLine(loaded ? "[start] castle loaded at " + Time.time.ToString("0.0") + " s game time; stopping" : "[start] the castle did not load within " + maxFrames + " frames");
            return loaded ? 0 : 1;
        }
    }
}
