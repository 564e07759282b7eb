using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FfaTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_game;

        public FfaTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// A veteran at the arena's level (3): setup books two practice wins against a Battleship on
        /// the server (800 XP each), then the game starts again and opens the arena.
        /// </summary>
        private void OpenArenaAtLevel3()
        {
            // StartAsVeteran makes a new data folder each time, so every test begins with its own
            // fresh player.
            m_game.StartAsVeteran();
            for (int i = 0; i < 2; i++)
            {
                // The wins go straight to the server's handler, with no battle played, so the game
                // only sees the new level after the start at 592.
                m_game.Server.Handle("VerifyBattleResult", new Dictionary<string, string>
                {
                    ["sessionID"] = PlayerData.sessionId,
                    ["replay"] = "{\"result\":true,\"tp\":1,\"enemyShip\":\"Battleship\"}"
                });
            }
            Host.Program.Start(m_game.Data);
            // Five seconds of frames let the restarted game finish loading before the arena button
            // is pressed.
            EngineHost.RunSeconds(5f);
            // The arena's help waits for the arena to be opened.
            Assert.DoesNotContain("FFAHelp", Host.View.Describe());
            Host.Program.Act("press m_ffaButton");
        }

        private static List<string> Shown(string name)
        {
            // Only Texts in the active hierarchy count, so hidden rows drop out; the sequence
            // asserts rely on the order EngineHost.All gives.
            return EngineHost.All<Text>().Where(t => t.name == name && t.gameObject.activeInHierarchy).Select(t => t.text).ToList();
        }

        [Fact]
        public void PlayerBuysAShipFightsGetsTheRewardsAndWaitsForTheCooldown()
        {
            OpenArenaAtLevel3();
            Assert.Contains("-- popup FFAHelp(Clone) --", Host.View.Describe());
            Host.Program.Act("press ok");
            Assert.Equal(new[] { "Frigate", "Fighter", "Scout" }, Shown("ShipName"));
            Assert.Equal(new[] { "3,850", "1,670", "600" }, Shown("Soft"));

            // Buying the Frigate takes 3,850 soft, leaving 650, so the player held 4,500 before;
            // one of nine slots is now used.
            Assert.Equal("pressed buyFrigate", Host.Program.Act("press buyFrigate"));
            Assert.Equal("1/9", Host.View.Text("m_slotsText"));
            Assert.Equal("650", Host.View.Text("m_softText"));
            Assert.Equal("Flagship bonus HP: 20%, DMG: 20%", Host.View.Text("m_flagShipBonusText"));

            // The Frigate beats the Raiders and the Patrol, then falls to the Armada.
            long xp = PlayerData.playerExperience;
            Host.Program.Act("press fight");
            Assert.Equal(new[] { PlayerData.nickname, "Raiders", "Patrol", "Armada" }, Shown("m_nickname"));
            // Flagship and ordinary destroyed markers are counted together, five in all for this
            // fight.
            Assert.Equal(5, Shown("DestroyedFlagship(Clone)").Count + Shown("Destroyed(Clone)").Count);
            Assert.Equal("250", Host.View.Text("m_xpRewardText"));
            Assert.Equal("1", Host.View.Text("m_hardRewardText"));
            // The fight paid 1 crystal, so 51 shown means the player held 50 before it.
            Assert.Equal("51", Host.View.Text("m_hardText"));
            Assert.Equal(xp + 250, PlayerData.playerExperience);

            // Back in the arena the help is not shown again; the fight waits for the cooldown, also
            // at the next start (from the server).
            Host.Program.Act("press m_ffaButton");
            Assert.DoesNotContain("FFAHelp", Host.View.Describe());
            // The fight just ended, so "0:59:5" means between 0:59:50 and 0:59:59 of the cooldown
            // remain.
            Assert.StartsWith("0:59:5", Host.View.Text("m_ffaButtonText"));
            Assert.False(Host.View.Button("fight").interactable);
            // After this start the cooldown and the one used slot are read again, so they must
            // have come from the server.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Host.Program.Act("press m_ffaButton");
            Assert.StartsWith("0:59:", Host.View.Text("m_ffaButtonText"));
            Assert.Equal("1/9", Host.View.Text("m_slotsText"));
            Assert.DoesNotContain("FFAHelp", Host.View.Describe());

            // Each row's plus button buys its own hull; the Fighter's 1,620 soft missing cost 33 crystals.
            Host.Program.Act("press buyScout");
            // The Scout costs 600 of the 650 soft, leaving 50.
            Assert.Equal("50", Host.View.Text("m_softText"));
            Host.Program.Act("press buyFighter");
            // The Fighter costs 1,670 but only 50 soft is left, so the missing 1,620 costs 33
            // crystals, and 51 - 33 = 18.
            Host.Program.Act("press useHard");
            Assert.Equal("3/9", Host.View.Text("m_slotsText"));
            // The ships are sorted before comparing, so the order of purchase does not matter.
            Assert.Equal(new[] { "Fighter", "Frigate", "Scout" }, PlayerData.FFAShips.OrderBy(s => s));
            Assert.Equal("18", Host.View.Text("m_hardText"));
        }

        [Fact]
        public void BelowLevel3TheArenaIsLocked()
        {
            m_game.StartAsVeteran();
            Host.Program.Act("press m_ffaButton");

            // Without the two server wins the veteran stays below level 3, so no ship rows and no
            // help appear.
            Assert.Equal("Level 3", Host.View.Text("m_ffaLocked"));
            Assert.Empty(Shown("ShipName"));
            Assert.DoesNotContain("FFAHelp", Host.View.Describe());
        }

        /// <summary>
        /// 3725.4 seconds is 3600 + 120 + 5 with the fraction dropped, so it shows "1:02:05" and
        /// the fight stays disabled. A 0.5 second cooldown is over after the 1 second wait, so the
        /// button reads "Fleet combat" and is enabled.
        /// </summary>
        [Theory]
        [InlineData(3725.4f, 0f, "1:02:05", false)]
        [InlineData(0.5f, 1f, "Fleet combat", true)]
        public void TheFightButtonWaitsForTheCooldown(float cooldown, float wait, string text, bool canFight)
        {
            OpenArenaAtLevel3();
            PlayerData.FFATimer = cooldown;
            // One frame after the timer is set lets the arena screen show the new cooldown before
            // any wait.
            EngineHost.Frame();
            EngineHost.RunSeconds(wait);

            Assert.Equal(text, Host.View.Text("m_ffaButtonText"));
            Assert.Equal(canFight, Host.View.Button("fight").interactable);
        }
    }
}
