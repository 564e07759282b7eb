/*
 * Tests the tech tree against the shared fixture's fake server. Spend pays for things straight on
 * the server and asserts success, and a restart makes the game load the new balance. Tech finds a
 * tree button by module name, Owned reads its unlocked highlight, and Open checks that a press
 * landed on the named module. The first test buys one tech with soft currency and is refused one
 * it cannot afford, then checks that only the purchase survives a restart. The theory checks
 * Module.GetHardCost directly.
 */
using System.Collections.Generic;
using System.Linq;
using ShipBuilding.Modules;
using UI.Popup;
using UI.TechTree;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TechTreeTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_game;

        public TechTreeTests(GameFixture game)
        {
            m_game = game;
        }

        private void Spend(string action, string slot = "0", string data = "", string upgrade = "")
        {
            // Uses the game's current session id, so it must run after the game has logged in.
            var fields = new Dictionary<string, string> { ["sessionID"] = PlayerData.sessionId, ["slot"] = slot, ["data"] = data, ["upgrade"] = upgrade };
            // Checks the raw JSON text for a success flag rather than parsing it.
            Assert.Contains("\"success\":true", m_game.Server.Handle(action, fields));
        }

        private static TechTreeButton Tech(string module)
        {
            return EngineHost.All<TechTreeButton>().First(b => b.module != null && b.module.name == module);
        }

        private static bool Owned(string module)
        {
            return ((GameObject)Host.Wiring.Get(Tech(module), "m_unlockedHighlight")).activeSelf;
        }

        private static void Open(string module)
        {
            Assert.Equal("pressed " + module, Host.Program.Act("press " + module));
        }

        [Fact]
        public void VeteranBuysATechWithSoftAndIsRefusedOneHeCannotPay()
        {
            m_game.StartAsVeteran();
            // Spent elsewhere: three ships (1,500 soft), a slot (30 crystals), a ship mod (8 crystals).
            Spend("BuyShip", data: "Scout");
            Spend("BuyShip", data: "Scout");
            Spend("BuyShip", data: "Scout");
            Spend("BuySlot");
            Spend("UpgradeShip", upgrade: "1");
            // Restarting makes the game fetch the balance left after the spending above.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Host.Program.Act("press m_techTreeButton");

            // The expert view: Heavy Armor takes 0.6 of a laser's damage, so it reflects 40%.
            Settings.Instance.expertModuleView = true;
            Open("HeavyArmor");
            Assert.Contains("Laser reflection: 40%", Host.View.Text("m_expertData"));
            Host.Program.Act("press close");
            // Turned off again so the following windows show the plain view.
            Settings.Instance.expertModuleView = false;

            Assert.False(Owned("Battery"));
            Open("Battery");
            Assert.Equal("400", Host.View.Text("m_techUnlockPrice"));
            Host.Program.Act("press m_techYes");
            Assert.True(Owned("Battery"));
            // The 400 price leaves 100 soft.
            Assert.Equal("100", Host.View.Text("m_softText"));

            // 650 of 750 soft missing: 15 crystals x 650/750, rounded up, is 13; the player holds 12.
            Open("Ballistic1x2");
            Host.Program.Act("press m_techYes");
            Assert.Equal("13", EngineHost.All<NotEnoughSoftPopup>().Single().transform.Find("m_hardText").GetComponent<Text>().text);
            Host.Program.Act("press useHard");
            Assert.NotNull(Host.View.Button("shop"));
            // The refused purchase does not unlock the module, and the 12 crystals are untouched.
            Assert.False(Owned("Ballistic1x2"));
            Assert.Equal("12", Host.View.Text("m_hardText"));

            // After a restart the server's data must still hold Battery and not Ballistic1x2.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Contains("Battery", PlayerData.techUnlocks);
            Assert.DoesNotContain("Ballistic1x2", PlayerData.techUnlocks);
            // The build screen's picker offers it.
            Host.Program.Act("press m_buildButton");
            Assert.Contains("Battery at ", Host.View.Describe());
        }

        // Crystals pay for the share of the soft price the player lacks, rounded up.
        [Theory]
        [InlineData("Ballistic1x2", 0, 15)]
        [InlineData("Ballistic1x2", 749, 1)]
        public void HardPriceCoversTheMissingSoft(string module, int soft, int hard)
        {
            // The argument is the soft the player holds. With 0 the whole 750 is missing and costs
            // 15. With 749 only 1 is missing, and 15 x 1/750 = 0.02 rounds up to 1.
            Assert.Equal(hard, Resources.Load<Module>("Modules/" + module).GetHardCost(soft));
        }
    }
}
