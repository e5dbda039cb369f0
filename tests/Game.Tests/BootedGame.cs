using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GameServer;
using Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as the start does (server stand-in, first scene, frames until mainScene), with the
    /// engine's data folder in a fresh temporary folder. Each test class that needs a running game makes one.
    /// </summary>
    public sealed class BootedGame : IDisposable
    {
        public StartHost Host { get; } = new StartHost();

        public GameState Server { get { return Host.Server.State; } }

        public string DataFolder { get; }

        private static int s_port;

        private static readonly string s_dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        private static BootedGame s_running;

        private bool _disposed;

        /// <summary>Every request the server stand-in answered, as "VERB /path?query".</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public BootedGame(bool boot = true)
        {
            // A test that failed before disposing its game leaves it running; it goes first.
            s_running?.Dispose();
            s_running = this;
            // The game keeps the data paths it first reads (PathData), so a test run has one data folder,
            // emptied at each boot.
            DataFolder = s_dataFolder;
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", DataFolder);
            // The game reads its hostname setting once a process (ServerSetup keeps it), so every boot in
            // this test run serves on the port the first one took.
            s_port = new Uri(Host.StartServer(s_port)).Port;
            Host.Server.OnRequest += line => Requests.Enqueue(line);
            Host.PointGameAtServer();
            Host.ResetEngine();
            // Frames keep pace with the wall clock, so the server stand-in's answers arrive within the frames
            // the game waits for them, as on a device.
            EngineLoop.PaceInRealTime = true;
            if (boot)
            {
                Host.CreateApplicationStartScene();
                Assert.True(Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            }
        }

        /// <summary>Runs frames until the condition holds; fails the test after maxFrames.</summary>
        public void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            // At least 20 s of frames: the server stand-in answers later on a loaded machine.
            maxFrames = Math.Max(maxFrames, 600);
            Assert.True(EngineLoop.RunUntil(condition, maxFrames), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>True once the server stand-in answered a request starting with this (e.g. "POST /v6/BuyRoom").</summary>
        public bool ServerGot(string request)
        {
            return Requests.Any(line => line.StartsWith(request));
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (s_running == this)
            {
                s_running = null;
            }
            EngineLoop.Reset();
            Host.Stop();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
