// The start: `dotnet run --project examples/Start [port] [--frames N]`. Starts the game server stand-in,
// points the game at it, creates the first scene and runs the engine stand-in's frames until the game asks
// for mainScene (or N frames, default 1800), printing the game's log and each server request.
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
            host.Stop();
            if (!asked)
            {
                Console.WriteLine("[start] the game did not ask for mainScene within " + maxFrames + " frames");
                return 1;
            }
            Console.WriteLine("[start] the game asked for " + host.RequestedScene + " at " + Time.time.ToString("0.0") + " s game time; stopping");
            return 0;
        }
    }
}
