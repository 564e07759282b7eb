/*
 * Start-up tests: a new player and a veteran are started through the shared fixture, then the
 * loaded scene, info panel and currencies are checked. Stored currencies are read from non-public
 * static fields of PlayerData by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartUpTests : IClassFixture<GameFixture>
    {
        private static int Stored(string field)
        {
            // The field is looked up by name as a non-public static and unboxed to int.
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
            // The nickname is changed locally, so matching the old name after the second start
            // shows that the start set it again.
            PlayerData.nickname = "before the second start";

            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Equal(name, PlayerData.nickname);
        }

        [Fact]
        public void VeteranSeesTheCurrenciesOfTheServer()
        {
            m_game.StartAsVeteran();

            Assert.Equal("PlayerMenu", Application.loadedLevelName);
            Assert.Equal("2,000", Host.View.Text("m_softText"));
            Assert.Equal("50", Host.View.Text("m_hardText"));
        }
    }
}
