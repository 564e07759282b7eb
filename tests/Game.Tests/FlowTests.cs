/*
 * Plays the game's first-time flow through the host, as a player would: the landing screen and the
 * intro, the name prompt with its checks, the whole tutorial from the first purchase to the slot
 * shop, and the way a tutorial dialog string picks and replaces its speech box. The tests act only
 * through text commands to Host.Program.Act and by reading the view, the loaded scene and the
 * game's singletons, with EngineHost moving game time forward between steps. All tests share one
 * GameFixture, so its server and its saved-data folder carry over from test to test.
 * StartAtNamePrompt and StartWithoutDialogs put the game into the state a test needs, and the name
 * theory skips that setup when the game is already on the prompt.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One GameFixture serves every test here, so a test that sets m_game.Data (as the intro test
    /// does) leaves that folder and the server's accounts in place for the tests that follow.
    /// </summary>
    public class FlowTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_game;

        public FlowTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// The host must answer with the exact echo "pressed &lt;name&gt;". Any other reply fails
        /// the test at the press itself rather than at some later assertion.
        /// </summary>
        private static void Press(string button)
        {
            Assert.Equal("pressed " + button, Host.Program.Act("press " + button));
        }

        /// <summary>
        /// The flow's step is read again on each access, so an assertion sees the step at that
        /// moment and not the step from an earlier read.
        /// </summary>
        private static FirstTimeFlow.FlowState State
        {
            get { return FirstTimeFlow.Instance.GetCurrentState(); }
        }

        /// <summary>
        /// The tutorial's speech boxes on screen: (box, text, can be tapped away).
        /// </summary>
        private static List<(string box, string text, bool blocking)> Dialogs()
        {
            // Lets 1.5 s of game time pass first, so that boxes opened or closed by the last
            // action have settled before they are collected.
            EngineHost.RunSeconds(1.5f);
            // The box name drops Unity's "(Clone)" suffix and the text comes from the "tutorial"
            // child. A box counts as tappable when it has a "next" child, which sets the cigar and
            // plain boxes apart from the top, bottom and middle ones in the tests below.
            return PopupManager.Instance.GetComponentsInChildren<TutorialPopup>()
                .Select(p => (p.name.Replace("(Clone)", ""), p.transform.Find("tutorial").GetComponent<Text>().text, p.transform.Find("next") != null))
                .ToList();
        }

        /// <summary>
        /// A new player in the tutorial's name step, resumed there by a restart.
        /// </summary>
        private void StartAtNamePrompt()
        {
            m_game.StartAsNewPlayer();
            // The step is set on the running flow and the game is then started again on the same
            // data. The restart therefore resumes at the name step instead of at the tutorial's
            // first step, where a new player would be.
            FirstTimeFlow.Instance.SetState(FirstTimeFlow.FlowState.Nickname);
            Host.Program.Start(m_game.Data);
            // Five seconds covers the start and the load of the NamePrompt scene.
            EngineHost.RunSeconds(5f);
        }

        [Fact]
        public void NewPlayerSeesTheIntroOnceThenTheShipyard()
        {
            // A fresh folder under the temp path is a device with no saved data. It is kept on the
            // fixture so that the restart at the end of this test reuses the same device.
            m_game.Data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(3f);
            Assert.Equal("IntroScene", Application.loadedLevelName);
            // The tap button is not shown yet, while the landing screen waits for a login choice.
            Assert.Null(Host.View.Button("tap"));

            // Without a Facebook user the login fails and the landing screen stays.
            Press("facebook");
            Assert.Equal("Login failed", Host.View.Text("m_titleText"));
            Press("ok");
            Press("guest");
            // The intro's Text is read from the animator's m_text field through Host.Wiring, so
            // the test can check its content while the line is still being written.
            Text text = (Text)Host.Wiring.Get(Object.FindObjectOfType<IntroAnimator>(), "m_text");
            Assert.StartsWith("Far from", text.text);
            // A tap while the line is still being written completes it at once, so after the tap
            // the full sentence is shown.
            Press("tap");
            Assert.Equal("Far from home, the colonies settle their quarrels in the arena.", text.text);
            // Taps at most 12 times and stops as soon as the scene changes. A short intro then
            // gets no extra taps in the next scene, and an intro that never ends fails at the
            // assertion below instead of looping.
            for (int i = 0; i < 12 && Application.loadedLevelName == "IntroScene"; i++)
            {
                Press("tap");
            }
            Assert.Equal("PlayerMenu", Application.loadedLevelName);
            // A new guest has three ship slots and the Ballistic1x1 tech unlocked from the start.
            Assert.Equal(3, Shipyard.Instance.GetNumberOfSlots());
            Assert.Contains("Ballistic1x1", PlayerData.techUnlocks);

            // Started again on the same data, the game skips the intro and goes straight to the
            // menu.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(3f);
            Assert.Equal("PlayerMenu", Application.loadedLevelName);
        }

        [Fact]
        public void NewCommanderPicksAGenderAndAFreeName()
        {
            // Another device logs in as a guest and claims Rigel at the server first, so the
            // player's later choice of that name is refused as taken.
            Dictionary<string, string> device = new Dictionary<string, string> { ["deviceID"] = "other-device", ["loginType"] = "guest" };
            string session = (string)JObject.Parse(m_game.Server.Handle("AuthenticationServer", device))["sessionID"];
            m_game.Server.Handle("VerifyNickname", new Dictionary<string, string> { ["sessionID"] = session, ["nickname"] = "Rigel" });
            StartAtNamePrompt();

            Assert.Equal("NamePrompt", Application.loadedLevelName);
            Assert.Equal(("TutorialCigar", "Before we go on, what should we call you, commander?", true), Dialogs().Single());
            Press("next");
            Host.Program.Act("type name Rigel");
            Press("confirm");
            // Rigel is refused for a missing gender first. The gender check comes before the
            // server's name check, and the server is only asked once a gender is set.
            Assert.Equal("Choose gender", Host.View.Text("m_errorText"));

            Press("female");
            // The chosen portrait turns white, and that colour is what marks it as selected.
            Assert.Equal(Color.white, ((Image)Host.Wiring.Get(Object.FindObjectOfType<PortraitSelector>(), "m_female")).color);
            Press("confirm");
            Assert.Equal("That name is already taken.", Host.View.Text("m_errorText"));
            Assert.Equal("NamePrompt", Application.loadedLevelName);

            // A free name passes. The 3 s below cover the server's answer and the change to the
            // menu.
            Host.Program.Act("type name Vega");
            Press("confirm");
            EngineHost.RunSeconds(3f);
            Assert.Equal("PlayerMenu", Application.loadedLevelName);
            Assert.Equal("Vega", PlayerData.nickname);
            Assert.Equal(PlayerData.Genders.Female, PlayerData.gender);
            // Naming at this step ends the flow at AfterFlow, and the menu's box greets the player
            // by the new name.
            Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, State);
            Assert.Equal("Welcome to the fleet, Vega! The shipyard is all yours now.", Dialogs().Single().text);
        }

        private static Ship CurrentShip
        {
            get { return UI.ShipyardUI.Instance.GetCurrentShip(); }
        }

        /// <summary>
        /// A picker button's position is used directly as a screen point. A ship cell's position is
        /// instead converted from world to screen through the main camera.
        /// </summary>
        private static Vector2 PickerButton(string module)
        {
            return ModulePicker.Instance.GetButton(module).transform.position;
        }

        private static Vector2 Cell(int x, int y)
        {
            return Camera.main.WorldToScreenPoint(CurrentShip.GetCell(new IntVector2(x, y)).transform.position);
        }

        /// <summary>
        /// Drags the module from the picker onto the cell; a cell only tapped gets the last module again.
        /// </summary>
        private static void Drag(string module, int x, int y)
        {
            // For a null module the action is a click on the target cell. The click format reads
            // only placeholders 2 and 3, so the "from" point plays no part in it. The drag takes
            // 0.5 s.
            Vector2 from = module != null ? PickerButton(module) : Cell(x, y);
            string action = module != null ? "drag {0} {1} {2} {3} 0.5" : "click {2} {3}";
            // InvariantCulture keeps the decimal point a dot in every locale, so the host can
            // parse the coordinates.
            Host.Program.Act(string.Format(System.Globalization.CultureInfo.InvariantCulture, action, from.x, from.y, Cell(x, y).x, Cell(x, y).y));
        }

        private static bool Highlighted(string animation)
        {
            // The match includes the trailing newline, so a name that is a prefix of another does
            // not match it. For example, HighlightBuy does not match while HighlightBuyShip is
            // shown.
            return Host.View.Describe().Contains("the tutorial's highlight: " + animation + "\n");
        }

        private static void Battle()
        {
            Press("m_battleButton");
            // Waits up to 300 s of game time for the result's OK and fails if it never appears.
            // The next 10 s let the result screen finish before OK is pressed.
            Assert.True(EngineHost.RunUntil(() => Host.View.Button("m_okButton") != null, 300f));
            EngineHost.RunSeconds(10f);
            Press("m_okButton");
        }

        [Fact]
        public void TheTutorialLeadsANewPlayerThroughEveryStep()
        {
            m_game.StartAsNewPlayer();
            Assert.True(Highlighted("HighlightBuyShip"));
            Assert.Equal(("TutorialCigar", "Welcome to the station, commander! To fight in the arena you need a ship.", true), Dialogs().Single());
            Press("next");
            Press("next");
            // The menu bar is hidden with its buttons, the arena's too.
            Assert.Null(Host.View.Button("m_ffaButton"));
            Press("m_buyButton");
            Assert.True(Highlighted("HighlightBuy"));
            Assert.Equal("This light hull is cheap and quick. Buy it!", Dialogs().Single().text);
            Press("m_buyConfirmButton");

            Assert.Equal(FirstTimeFlow.FlowState.Build1, State);
            Press("m_buildButton");
            // In this step the tutorial hand points at a fixed screen spot.
            Assert.Contains("the tutorial's hand at 420 20", Host.View.Describe());
            // Only the module the step asks for can be lifted.
            Drag("Reactor1x1", 1, 2);
            // The reactor is not what this step asks for, so the drag is refused and the cell
            // stays empty.
            Assert.True(CurrentShip.GetCell(new IntVector2(1, 2)).IsEmpty());
            Drag("Ballistic1x1", 1, 2);
            Drag("Ballistic1x1", 1, 3);
            Assert.Equal("Guns need power. Drag the reactor into the middle of the ship.", Dialogs().Single().text);
            Drag("Reactor1x1", 1, 1);
            Drag("Engine1x1", 1, 0);
            Drag("Armor1x1", 0, 1);
            Assert.Equal("Tap an empty cell to fill it with the same module.", Dialogs().Single().text);
            // Tapping (1,4) repeats the last module placed, the armor. Accept stays hidden until
            // the tap on (2,1) completes the layout the step wants.
            Drag(null, 1, 4);
            Assert.Null(Host.View.Button("m_acceptButton"));
            Drag(null, 2, 1);
            Assert.Equal("Your ship is ready! Tap Accept to save it.", Dialogs().Single().text);
            Press("m_acceptButton");

            // Battle1: a scripted enemy and made-up rewards, then the tech tree.
            Assert.True(Highlighted("HighlightBattle"));
            Battle();
            Assert.Equal(FirstTimeFlow.FlowState.Tech1, State);
            // The first battle's made-up reward brings the soft currency to 1,000.
            Assert.Equal("1,000", Host.View.Text("m_softText"));
            Press("next");
            Press("next");
            Press("m_techTreeButton");
            Press("Ballistic1x2");
            Press("m_techYes");
            Assert.Equal(FirstTimeFlow.FlowState.Build2, State);
            // Unlocking Ballistic1x2 costs 750 here: 1,000 − 750 = 250. The unlock moves the flow
            // on to Build2.
            Assert.Equal("250", Host.View.Text("m_softText"));
            Press("next");
            Press("m_shipyardButton");
            Press("m_buildButton");
            Drag("Ballistic1x2", 1, 2);
            Press("m_acceptButton");

            // The step and the made-up statistics survive a restart.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // After the restart the flow is at Battle2 and the currency is still 250, so both were
            // saved.
            Assert.Equal(FirstTimeFlow.FlowState.Battle2, State);
            Assert.Equal("250", Host.View.Text("m_softText"));
            // Battle2 stops at the first badly damaged module until the health grid is opened.
            Press("m_battleButton");
            // Waits for the middle box, the one the battle shows at the first badly damaged
            // module.
            Assert.True(EngineHost.RunUntil(() => EngineHost.All<TutorialPopup>().Any(p => p.name == "TutorialMiddle"), 300f));
            Assert.StartsWith("One of your modules is badly damaged!", Dialogs().Single().text);
            // The battle manager's m_paused field shows that the fight stands still while the box
            // is up. Opening the health grid clears the flag and the box.
            Assert.True((bool)Host.Wiring.Get(BattleManager.Instance, "m_paused"));
            Press("m_healthToggle");
            Assert.False((bool)Host.Wiring.Get(BattleManager.Instance, "m_paused"));
            Assert.Empty(Dialogs());
            Assert.True(EngineHost.RunUntil(() => Host.View.Button("m_okButton") != null, 300f));
            // The level-up's popups come before the result's OK; the new ship they show is not the guided one.
            Assert.True(EngineHost.RunUntil(() => Host.View.Text("m_friendlyText") == null && Host.View.Button("ok") != null, 60f));
            // While the level-up's popups are shown, the result's OK is present but not
            // interactable. It has to wait until "ok" closes them.
            Assert.False(Host.View.Button("m_okButton").interactable);
            Press("ok");
            Press("m_okButton");

            // Buy2 and Build3: a second ship in the next slot, built freely after reading a module's info.
            Assert.Equal(FirstTimeFlow.FlowState.Buy2, State);
            Press("next");
            Press("next");
            // m_nextButton moves the shipyard to the next slot, and the second ship is bought
            // there.
            Press("m_nextButton");
            Press("m_buyButton");
            Press("m_buyConfirmButton");
            // A restart shows the new ship.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // Checks the step, slot 1 and the Scout blueprint in one tuple, so a failure shows all
            // three values at once.
            Assert.Equal((FirstTimeFlow.FlowState.Build3, 1, "Scout"), (State, UI.ShipyardUI.Instance.CurrentSlot, CurrentShip.blueprintId));
            Press("m_buildButton");
            // The module's info comes first: pulling the gun out only shows it.
            Drag("Ballistic1x1", 1, 2);
            // In Build3 the first gun drag only opens the module's info panel and places nothing.
            // Once the panel is closed, the same drag places the gun.
            Assert.True(CurrentShip.GetCell(new IntVector2(1, 2)).IsEmpty());
            Assert.Equal("Light Gun", Host.View.Text("m_simpleModuleName"));
            Press("close");
            Drag("Ballistic1x1", 1, 2);
            Drag("Ballistic1x1", 1, 3);
            Drag("Reactor1x1", 1, 1);
            Drag("Engine1x1", 1, 0);
            Drag("Armor1x1", 0, 1);
            Drag(null, 1, 4);
            Drag(null, 2, 1);
            Press("m_acceptButton");
            Assert.Equal(FirstTimeFlow.FlowState.Battle3, State);
            Battle();

            // The name, then the slots, then the end.
            Assert.Equal("NamePrompt", Application.loadedLevelName);
            Press("next");
            Host.Program.Act("type name Orion");
            Press("male");
            Press("confirm");
            Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, State);
            // Naming at this step ends the flow at AfterFlow, with 4,050 soft currency.
            Assert.Equal("4,050", Host.View.Text("m_softText"));
            Press("next");
            Press("m_nextButton");
            Assert.Equal("Buy more ship slots here to grow your fleet.", Dialogs().Single().text);
            Press("m_buySlotButton");
            Assert.Equal(FirstTimeFlow.FlowState.AllDone, State);
            Assert.Equal("That is all I can teach you. Good hunting out there, Orion!", Dialogs().Single().text);
            // The slot costs 3,050: 4,050 − 3,050 = 1,000. Buying it ends the tutorial at AllDone,
            // and the profile button is then shown.
            Assert.Equal("1,000", Host.View.Text("m_softText"));
            Assert.NotNull(Host.View.Button("m_profileButton"));
        }

        /// <summary>
        /// Each case types a name the prompt must refuse with that message while staying in the
        /// scene. "Al" has 2 letters and is too short; "Abcdefghijklmnopq" has 17 and is too long.
        /// </summary>
        [Theory]
        [InlineData("Al", "Name too short!")]
        [InlineData("Abcdefghijklmnopq", "Name too long!")]
        [InlineData("Star Lord", "Name cannot contain a space!")]
        [InlineData("Xx4dm1nxX", "Name must not contain admin")]
        [InlineData("GUE5T", "Name must not be guest")]
        [InlineData("Nil", "Name must not be nil")]
        [InlineData("Ace.Pilot", "That name is not allowed.")]
        public void NamesAreCheckedBeforeAndByTheServer(string name, string message)
        {
            // When an earlier case left the game on the prompt, the setup is skipped and the male
            // gender picked then still holds.
            if (Application.loadedLevelName != "NamePrompt")
            {
                StartAtNamePrompt();
                Press("next");
                Press("male");
            }
            Host.Program.Act("type name " + name);
            Press("confirm");
            Assert.Equal(message, Host.View.Text("m_errorText"));
            Assert.Equal("NamePrompt", Application.loadedLevelName);
        }

        /// <summary>
        /// Makes the player a veteran again only when the flow is missing or not yet at AllDone. It
        /// then removes any tutorial boxes still on screen, so each dialog test starts with none.
        /// </summary>
        private void StartWithoutDialogs()
        {
            if (FirstTimeFlow.Instance == null || State != FirstTimeFlow.FlowState.AllDone)
            {
                m_game.StartAsVeteran();
            }
            foreach (TutorialPopup popup in PopupManager.Instance.GetComponentsInChildren<TutorialPopup>())
            {
                // Unity destroys the object at the end of the frame. The 1.5 s wait inside Dialogs
                // lets that happen before the boxes are counted.
                Object.Destroy(popup.gameObject);
            }
        }

        /// <summary>
        /// The bracketed prefix picks the box and is removed from the text. Without a prefix the
        /// plain Tutorial box is used. Only the cigar boxes and the plain one are tappable. A %…%
        /// key is looked up, and here it gives the Buy step's line in the bottom box.
        /// </summary>
        [Theory]
        [InlineData("[TOP]Up here", "TutorialTop", "Up here", false)]
        [InlineData("[BOTTOM]Down there", "TutorialBottom", "Down there", false)]
        [InlineData("[MIDDLE]In the middle", "TutorialMiddle", "In the middle", false)]
        [InlineData("[CIGAR]Listen", "TutorialCigar", "Listen", true)]
        [InlineData("[CIGAR2]Listen again", "TutorialCigar2", "Listen again", true)]
        [InlineData("No prefix", "Tutorial", "No prefix", true)]
        [InlineData("%TUTORIAL_2%", "TutorialBottom", "This light hull is cheap and quick. Buy it!", false)]
        public void TheDialogPrefixPicksTheBox(string dialog, string box, string text, bool blocking)
        {
            StartWithoutDialogs();
            FirstTimeFlow.Instance.ShowDialog(dialog);
            Assert.Equal((box, text, blocking), Dialogs().Single());
        }

        [Fact]
        public void DialogsSplitAtBreaksAndOneBoxStaysAtATime()
        {
            StartWithoutDialogs();
            FirstTimeFlow flow = FirstTimeFlow.Instance;
            // [BR] splits the string into two boxes shown one after the other. The prefix applies
            // only to the first part; the second part falls back to the plain box.
            flow.ShowDialog("[CIGAR]First[BR]Second");
            Assert.Equal(("TutorialCigar", "First", true), Dialogs().Single());
            Press("next");
            Assert.Equal(("Tutorial", "Second", true), Dialogs().Single());
            Press("next");
            Assert.Empty(Dialogs());

            // A second call replaces the box instead of stacking it, even when the prefix changes
            // to another box.
            flow.ShowDialog("[TOP]One");
            flow.ShowDialog("[TOP]Two");
            Assert.Equal(("TutorialTop", "Two", false), Dialogs().Single());
            flow.ShowDialog("[BOTTOM]Three");
            Assert.Equal(("TutorialBottom", "Three", false), Dialogs().Single());
            // With no dialog left in the step, the next call only closes the box.
            flow.ShowDialog();
            Assert.Empty(Dialogs());
        }
    }
}
