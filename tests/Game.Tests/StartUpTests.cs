using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the server stand-in and the game through the host, as a player on a new device would.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly GameServer.Server Server = new GameServer.Server();
        public readonly string Url;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            Url = "http://localhost:" + GameServer.Server.FreePort();
            Server.Start(Url + "/");
            Host.Scenes.ServerUrl = Url;
        }

        /// <summary>
        /// Starts the game and plays through the landing screen and the intro as a guest.
        /// </summary>
        public void StartAsNewPlayer()
        {
            Host.Program.Start(Data);
            EngineHost.RunSeconds(3f);
            Host.Program.Act("press guest");
            for (int i = 0; i < 12 && Application.loadedLevelName == "IntroScene"; i++)
            {
                Host.Program.Act("press tap");
            }
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Server.Stop();
        }
    }

    public class StartUpTests : IClassFixture<GameFixture>
    {
        private static int Stored(string field)
        {
            return (int)typeof(PlayerData).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private readonly GameFixture m_game;

        public StartUpTests(GameFixture game)
        {
            m_game = game;
        }

        [Fact]
        public void NewPlayerLogsInAndSeesTheShipyardThenLogsInAgain()
        {
            m_game.StartAsNewPlayer();

            Assert.Equal("PlayerMenu", Application.loadedLevelName);
            Assert.Equal("Slot 1/3 / Empty slot", Host.View.Text("m_infoText").Replace("\n", " / "));
            // The tutorial shows made-up currencies; the stored ones are the server's.
            Assert.Equal(2000, Stored("m_softCurrency"));
            Assert.Equal(50, Stored("m_hardCurrency"));
            Assert.Equal(3, Shipyard.Instance.GetNumberOfSlots());
            string name = PlayerData.nickname;
            PlayerData.nickname = "before the second start";

            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Equal(name, PlayerData.nickname);
        }
    }
}
