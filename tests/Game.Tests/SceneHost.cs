using System;
using UnityEngine;
using Xunit;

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

        private readonly BootedGame _game;

        public SceneHost() : this((Action<GameServer.GameState>)null)
        {
        }

        /// <summary>Boots with the server stand-in's data first changed as the test needs (null: as it is).</summary>
        public SceneHost(Action<GameServer.GameState> editServer)
        {
            _game = new BootedGame(false);
            editServer?.Invoke(_game.Server);
            _game.Host.CreateApplicationStartScene();
            Assert.True(_game.Host.RunUntilMainSceneRequested(1800), "the game did not ask for mainScene");
            Main = new MainSceneHost(_game);
            // The rank popup mainScene opens on entering may come a few frames after the scene loaded.
            EngineLoop.RunFrames(10);
            Main.CloseShownPopups();
        }

        /// <summary>Drives the scenes of a game the test booted itself, from its mainScene (disposed with this host).</summary>
        public SceneHost(MainSceneHost main)
        {
            Main = main;
            _game = main.Game;
        }

        public void Dispose()
        {
            Main.Dispose();
            _game.Dispose();
        }

        /// <summary>Runs frames until the game has changed to the scene and ended loading it.</summary>
        public void RunUntilLoaded(ScenesManager.ESceneType scene)
        {
            Game.RunUntil(() => Singleton.ScenesManager.GetSceneType() == scene && !Singleton.ScenesManager.IsLoadInProgress());
        }
    }
}
