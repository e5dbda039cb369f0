using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Boot and log in.</summary>
    public class BootTests
    {
        [Fact]
        public void BootLogsInInstallsBalconomyAndProfileAndAsksForMainScene()
        {
            // Disposing resets the engine loop, stops the host and deletes the data folder, so the
            // next test boots fresh.
            using (BootedGame game = new BootedGame())
            {
                Assert.Equal("mainScene", game.Host.RequestedScene);
                Assert.NotNull(Singleton.DataManager.BalconomyManager.Data);
                Assert.True(Singleton.DataManager.ProfileManager.JSONData.IsLogIn);
                Assert.Equal((string)game.Server.Profile["username"], Singleton.DataManager.ProfileManager.JSONData.username);
                Assert.False(string.IsNullOrEmpty(ServerSetup.UserToken));
            }
        }
    }
}
