using System;
using System.IO;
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
        /// <summary>The player's device: its folder of saved data.</summary>
        public string Data;

        public GameFixture()
        {
            Url = "http://localhost:" + GameServer.Server.FreePort();
            Server.Start(Url + "/");
            Host.Scenes.ServerUrl = Url;
            // The frames keep to the clock; the real time they wait passes at once, on the game's clock and the server's.
            EngineHost.PassRealTime = seconds =>
            {
                EngineHost.SkipRealTime(seconds);
                Server.ClockOffset += TimeSpan.FromSeconds(seconds);
            };
        }

        /// <summary>
        /// Starts the game and plays through the landing screen and the intro as a guest.
        /// </summary>
        public void StartAsNewPlayer()
        {
            Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Host.Program.Start(Data);
            EngineHost.RunSeconds(3f);
            Host.Program.Act("press guest");
            for (int i = 0; i < 12 && Application.loadedLevelName == "IntroScene"; i++)
            {
                Host.Program.Act("press tap");
            }
        }

        /// <summary>
        /// A player past the intro and the tutorial: a new player who is moved on to the end of the
        /// first-time flow, then the game started again.
        /// </summary>
        public void StartAsVeteran()
        {
            StartAsNewPlayer();
            FirstTimeFlow.Instance.SetState(FirstTimeFlow.FlowState.AllDone);
            Host.Program.Start(Data);
            EngineHost.RunSeconds(5f);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            EngineHost.PassRealTime = null;
            Server.Stop();
        }
    }
}
