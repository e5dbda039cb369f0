using System;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Drives the jobs that leave mainScene for the map, PvP and replay scenes, whose objects the start's host
    /// (examples/Start) makes when each scene loads. Starts from a booted game in mainScene (MainSceneHost).
    /// </summary>
    public sealed class SceneHost : IDisposable
    {
        public MainSceneHost Main { get; }

        public BootedGame Game { get { return Main.Game; } }

        public SceneHost()
        {
            Main = new MainSceneHost();
            // The rank popup mainScene opens on entering may come a few frames after the scene loaded.
            EngineLoop.RunFrames(10);
            Main.CloseShownPopups();
        }

        public void Dispose()
        {
            Main.Dispose();
        }

        /// <summary>Runs frames until the game has changed to the scene and ended loading it.</summary>
        public void RunUntilLoaded(ScenesManager.ESceneType scene)
        {
            Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == scene && !Singleton.ScenesManager.IsLoadInProgress());
        }
    }
}
