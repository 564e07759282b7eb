/*
 * End-to-end tests of the shipyard screen, run through a shared game fixture. Helpers press named
 * buttons, move a held pointer frame by frame and read back screen text or a ship's save data, and
 * the tests act as a player and assert on what results. Layouts are compared as strings built from
 * save data, so a string taken before a program restart can be matched against one taken after it.
 * Two theories build a one-row test hull directly and query placement and battle readiness without
 * going through the UI. A nested class runs the support-ship scenario with its own fixture
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The fixture is shared by the tests of this class; the facts start the game through it, while
    /// the hull theories reuse the menu scene if it is already loaded.
    /// </summary>
    public class ShipyardTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture m_game;

        public ShipyardTests(GameFixture game)
        {
            m_game = game;
        }

        private static void Press(string button)
        {
            // Act returns a reply line, and requiring exactly "pressed X" makes a refused press
            // fail at once; a covered button, for example, answers with a reply starting "covered"
            // instead.
            Assert.Equal("pressed " + button, Host.Program.Act("press " + button));
        }

        private static string Info
        {
            // Multi-line info text is flattened with " / " so a whole panel can be compared as one
            // string, such as "Slot 1/3 / Scout (Light) / Durability: 5/5 / Next slot: 30".
            get { return Host.View.Text("m_infoText").Replace("\n", " / "); }
        }

        private static Ship CurrentShip
        {
            get { return UI.ShipyardUI.Instance.GetCurrentShip(); }
        }

        /// <summary>
        /// This is the ship being edited in the builder, while CurrentShip is the shown slot's
        /// ship; in the support test they differ, with a Scout being built while the slot holds a
        /// Frigate.
        /// </summary>
        private static Ship BuiltShip
        {
            get { return UI.ModuleUIHandler.Instance.ship; }
        }

        private static Vector2 OnScreen(int x, int y)
        {
            // The cell's world position is converted through the main camera on each call, so it
            // follows the camera's current zoom.
            return Camera.main.WorldToScreenPoint(BuiltShip.GetCell(new IntVector2(x, y)).transform.position);
        }

        private static Vector2 PickerButton(string module)
        {
            // This is the point 40 pixels above the button; subtracting 40 again gives the button
            // itself, which is how the tests click or hold it.
            return ModulePicker.Instance.GetButton(module).transform.position + new Vector3(0, 40);
        }

        /// <summary>
        /// Presses the module's button in the picker and pulls it up toward the ship; the pointer stays down.
        /// </summary>
        private static Module Lift(string module)
        {
            // The pointer goes down on the button and then moves 40 pixels up while held, with two
            // frames run after each step so the change is processed before the next one.
            InputHost.SetMouse(PickerButton(module) - new Vector2(0, 40), true);
            EngineHost.RunFrames(2);
            InputHost.SetMouse(PickerButton(module), true);
            EngineHost.RunFrames(2);
            // The lifted module is read from the handler's non-public m_dragModule field, so a
            // caller can check its colour and later find the same object on the ship.
            return (Module)Host.Wiring.Get(UI.ModuleUIHandler.Instance, "m_dragModule");
        }

        private static void MoveTo(Vector2 to)
        {
            // Ten equal steps of one frame each, with the button held; from (0,0) to (100,50) the
            // pointer passes (10,5), (20,10) and so on, and lands exactly on the target because
            // i/10 reaches 1.
            Vector2 from = Input.mousePosition;
            for (int i = 1; i <= 10; i++)
            {
                InputHost.SetMouse(Vector2.Lerp(from, to, i / 10f), true);
                EngineHost.Frame();
            }
        }

        private static void Release()
        {
            // The button is let go where the pointer already is, so a drop lands on the last
            // MoveTo target.
            InputHost.SetMouse(Input.mousePosition, false);
            EngineHost.RunFrames(2);
        }

        private static void DragModule(string module, int x, int y)
        {
            // Lift leaves the pointer held at PickerButton(module), and the drag then starts from
            // that same point, so the lifted module is the one carried to the cell.
            Lift(module);
            Host.Program.Drag(PickerButton(module), OnScreen(x, y));
        }

        /// <summary>
        /// The README's drag: from one point to another, held hold seconds first.
        /// </summary>
        private static void Drag(Vector2 from, Vector2 to, float hold)
        {
            // Invariant formatting keeps "." as the decimal mark whatever the machine's culture,
            // so a hold of 1f is written "1" and 0.5f is written "0.5".
            Host.Program.Act(System.FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y} {hold}"));
        }

        private static void Tap(int x, int y)
        {
            // A press on the cell, one frame, then a release, with no module lifted beforehand.
            InputHost.SetMouse(OnScreen(x, y), true);
            EngineHost.Frame();
            Release();
        }

        /// <summary>
        /// The modules on the grid: "x,y module" for each cell a module starts on.
        /// </summary>
        private static string Layout(Ship ship)
        {
            // The "cells" array holds JSON strings, and each one is parsed a second time. Cells
            // with no "module" key are skipped, so an empty grid gives "". Entries keep the save
            // data's order, for example "0,1 Armor1x1 1,0 Engine1x1".
            return string.Join(" ", ((JArray)JObject.Parse(ship.GetShipSaveData())["cells"]).Select(c => JObject.Parse((string)c))
                .Where(c => c["module"] != null).Select(c => c["x"] + "," + c["y"] + " " + c["module"]));
        }

        /// <summary>
        /// A ship's save data from its grid rows, top first: E engine, R reactor, G gun, A armor.
        /// </summary>
        private static string Save(string blueprint, params string[] rows)
        {
            JArray cells = new JArray();
            // Cells are written column by column, x outer and y inner, the same order as the
            // layouts the tests expect from real ships; the width is taken from the first row.
            for (int x = 0; x < rows[0].Length; x++)
            {
                for (int y = 0; y < rows.Length; y++)
                {
                    JObject cell = new JObject { ["x"] = x, ["y"] = y };
                    // Rows are given top first while y counts up from the bottom, so y 0 reads the
                    // last row. In ".A.", ".A.", ".G.", "ARA", ".E." the engine sits at (1,0) and
                    // the gun at (1,2). A character not in "ERGA", such as ".", gives -1 and
                    // leaves the cell without a module.
                    int module = "ERGA".IndexOf(rows[rows.Length - 1 - y][x]);
                    if (module >= 0)
                    {
                        cell["module"] = new[] { "Engine1x1", "Reactor1x1", "Ballistic1x1", "Armor1x1" }[module];
                    }
                    // Each cell is stored as a compact JSON string inside the array, the form that
                    // Layout parses back.
                    cells.Add(cell.ToString(Formatting.None));
                }
            }
            return new JObject { ["blueprint"] = blueprint, ["modMask"] = 0, ["version"] = "1.1.0", ["cells"] = cells }.ToString(Formatting.None);
        }

        private void BuyScout()
        {
            // The first hull on offer is bought with confirmation; the tests that follow expect it
            // to be a Scout.
            m_game.StartAsVeteran();
            Press("m_buyButton");
            Press("m_buyConfirmButton");
        }

        /// <summary>
        /// A Scout is built module by module with placement colours, zoom and power checked, then
        /// accepted, and the same layout is found again after a restart.
        /// </summary>
        [Fact]
        public void PlayerBuildsAShipByDraggingModulesAndFindsItAgainAfterARestart()
        {
            BuyScout();
            Press("m_buildButton");
            // The size before any zoom is kept, so the test can check that holding zooms the
            // camera in and that it later returns to this size.
            float buildSize = Camera.main.orthographicSize;
            Assert.Equal("0%", Host.View.Text("m_powerText"));

            // Held over the inner cell the gun shows red, over an outer cell green; held still, the camera zooms in.
            Module gun = Lift("Ballistic1x1");
            MoveTo(OnScreen(1, 1));
            Assert.Equal(Color.red, gun.GetComponent<SpriteRenderer>().color);
            MoveTo(OnScreen(1, 2));
            Assert.Equal(Color.green, gun.GetComponent<SpriteRenderer>().color);
            EngineHost.RunSeconds(1.5f);
            Assert.True(Camera.main.orthographicSize < buildSize);
            Release();
            Assert.Same(gun, CurrentShip.GetCell(new IntVector2(1, 2)).GetModule());
            // After the drop and a wait, the camera must be back at the build size to three
            // decimal places.
            Host.Program.Act("wait 8");
            Assert.Equal(buildSize, Camera.main.orthographicSize, 3);

            DragModule("Reactor1x1", 1, 1);
            DragModule("Engine1x1", 1, 0);
            Assert.Equal("250% (4/10)", Host.View.Text("m_powerText"));
            // Armor once, then taps on empty cells place armor again.
            DragModule("Armor1x1", 1, 3);
            Tap(1, 4);
            Tap(0, 1);
            Tap(2, 1);
            // The layout is kept for comparison with the ship reloaded after the restart.
            string layout = Layout(CurrentShip);
            Assert.Equal("0,1 Armor1x1 1,0 Engine1x1 1,1 Reactor1x1 1,2 Ballistic1x1 1,3 Armor1x1 1,4 Armor1x1 2,1 Armor1x1", layout);
            Press("m_acceptButton");
            // Once the ship is accepted, the accept button is gone and battle can be pressed.
            Assert.Null(Host.View.Button("m_acceptButton"));
            Assert.True(Host.View.Button("m_battleButton").interactable);
            // Battle with the mods panel open closes it before the ship is checked.
            Press("m_modsButton");
            Press("m_battleButton");
            Assert.NotNull(Host.View.Button("m_fightButton"));

            // The restart reuses the fixture's data and runs five seconds, enough for the shipyard
            // to load the saved slot.
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Equal(layout, Layout(CurrentShip));
        }

        [Fact]
        public void ModulesAreReplacedMovedDiscardedUndoneAndCancelled()
        {
            BuyScout();
            Press("m_buildButton");
            // The first tap on a picker button shows the module's info, which covers the screen till it is closed.
            Vector2 armor = PickerButton("Armor1x1") - new Vector2(0, 40);
            // This is a click on the armor button itself, not a lift.
            Host.Program.Act(System.FormattableString.Invariant($"click {armor.x} {armor.y}"));
            Assert.Contains("-- popup ModuleInfoPopup(Clone) --", Host.View.Describe());
            // While the popup covers the screen, other buttons answer "covered" instead of being
            // pressed.
            Assert.StartsWith("covered", Host.Program.Act("press m_acceptButton"));
            Press("close");
            DragModule("Ballistic1x1", 1, 2);
            // Held, a picker button is dragged without being pulled up.
            Drag(armor, OnScreen(1, 3), 1f);

            // A gun over the armor shows yellow and replaces it.
            Module gun = Lift("Ballistic1x1");
            MoveTo(OnScreen(1, 3));
            Assert.Equal(Color.yellow, gun.GetComponent<SpriteRenderer>().color);
            Release();
            Assert.Equal("1,2 Ballistic1x1 1,3 Ballistic1x1", Layout(CurrentShip));

            // A long press picks the gun up; it goes where the pointer is let go, or off the ship over the picker.
            Drag(OnScreen(1, 2), OnScreen(1, 4), 1f);
            Assert.Equal("1,3 Ballistic1x1 1,4 Ballistic1x1", Layout(CurrentShip));
            Drag(OnScreen(1, 4), PickerButton("Bridge") - new Vector2(0, 40), 1f);
            Assert.Equal("1,3 Ballistic1x1", Layout(CurrentShip));

            // Let go over the picker, the module is dropped.
            Lift("Reactor1x1");
            MoveTo(PickerButton("Bridge") - new Vector2(0, 40));
            Release();
            // The reactor never reached the ship, so the layout is unchanged.
            Assert.Equal("1,3 Ballistic1x1", Layout(CurrentShip));

            // Each undo reverses one change, newest first: the gun dropped off the ship, then the
            // gun's move, then the replacement of the armor. The discarded reactor made no change,
            // so it has no undo step.
            Press("m_undoButton");
            Assert.Equal("1,3 Ballistic1x1 1,4 Ballistic1x1", Layout(CurrentShip));
            Press("m_undoButton");
            Assert.Equal("1,2 Ballistic1x1 1,3 Ballistic1x1", Layout(CurrentShip));
            Press("m_undoButton");
            Assert.Equal("1,2 Ballistic1x1 1,3 Armor1x1", Layout(CurrentShip));
            // Cancel drops every change of the session, leaving the hull empty as it was bought,
            // and the info panel shows the Scout again.
            Press("m_cancelButton");
            Assert.Equal("", Layout(CurrentShip));
            Assert.Contains("Scout (Light)", Info);
        }

        [Fact]
        public void PlayerBuysShipsAndSlotsAndRepairsAndTradesALostShip()
        {
            BuyScout();
            Assert.Equal("Slot 1/3 / Scout (Light) / Durability: 5/5 / Next slot: 30", Info);
            // A Scout costs 500 soft here: 2,000 at the start, 1,500 after the first purchase and
            // 1,000 after the replace.
            Assert.Equal("1,500", Host.View.Text("m_softText"));
            Press("m_buyButton");
            Press("m_buyConfirmButton");
            Assert.Equal("Replace your ship with Scout?", Host.View.Text("text"));
            Press("yes");
            Assert.Equal("1,000", Host.View.Text("m_softText"));

            // A swipe to the left shows the next slot; the arrow goes back.
            Host.Program.Drag(new Vector2(900, 360), new Vector2(300, 360));
            Assert.Equal("Slot 2/3 / Empty slot / Next slot: 30", Info);
            Press("m_previousButton");
            Press("m_buySlotButton");
            // Buying a slot shows the new slot, the fourth of four, and the price of the next one
            // rises to 60.
            Assert.Equal("Slot 4/4 / Empty slot / Next slot: 60", Info);
            // Hard currency was 50 and the slot cost 30, which leaves 20.
            Assert.Equal("20", Host.View.Text("m_hardText"));
            // The next slot costs 60, more than the 20 held, so a popup with a close button opens
            // and neither the slot count nor the hard currency changes.
            Press("m_buySlotButton");
            Assert.NotNull(Host.View.Button("close"));
            Assert.Equal(4, Shipyard.Instance.GetNumberOfSlots());
            Assert.Equal("20", Host.View.Text("m_hardText"));

            // Two lost battles, reported by the game's recorder and server manager; the second offers a trade.
            for (int i = 1; i <= 2; i++)
            {
                // Each pass records a lost battle for slot 0's ship and hands it to the server
                // manager for the reward; only the first start value changes between passes, 1
                // then 2.
                BattleRecorder replay = new BattleRecorder(Shipyard.Instance.GetMainShipData(0), "Scout");
                replay.SetStartValues(i, 1, 1, 1, 1, 1, 1, 1, 5);
                replay.GameEnd(false);
                replay.DetachEventListeners();
                ServerManager.Instance.CashRewardForBattle(replay.GetReplay());
                EngineHost.RunSeconds(1f);
            }
            // The lost ship has guns and an engine.
            Shipyard.Instance.SetSlotMain(Save("Scout", ".A.", ".A.", ".G.", "ARA", ".E."), 0);
            // The save goes to the server before the restart, so the reload brings this armed
            // Scout into the slot.
            Shipyard.Instance.SaveSlotOnServer(0, false);
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // After two losses durability reads 3/5 and a repair timer runs; the pattern accepts
            // any time from 0:50 to 0:59.
            Assert.Matches(@"^Slot 1/4 / Scout \(Light\) / Durability: 3/5 / Repairing 0:5\d, instant repair: 2 / ", Info);
            Assert.False(Host.View.Button("m_battleButton").interactable);
            Press("m_repairButton");
            // Instant repair costs 2 hard, taking 20 to 18, and unlocks battle.
            Assert.Equal("18", Host.View.Text("m_hardText"));
            Assert.Equal("Slot 1/4 / Scout (Light) / Durability: 3/5 / Next slot: 60", Info);
            Assert.True(Host.View.Button("m_battleButton").interactable);

            Ship traded = CurrentShip;
            Assert.True(traded.HasGuns());
            Press("m_tradeButton");
            Assert.Equal("2", Host.View.Text("m_hardReward"));
            Press("yes");
            // Trading pays the 2 hard shown as the reward, which takes 18 back to 20, and empties
            // the slot.
            Assert.Equal("20", Host.View.Text("m_hardText"));
            Assert.Equal("Slot 1/4 / Empty slot / Next slot: 60", Info);
            // The traded ship's object stays, emptied: its guns and engines count no more.
            Assert.Equal((false, 0f, 0f), (traded.HasGuns(), traded.GetDPS(), traded.GetSpeed()));
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // After another restart the slot's main ship data is the empty string.
            Assert.Equal("", Shipyard.Instance.GetMainShipData(0));
        }

        [Fact]
        public void AHullAboveThePlayersLevelIsBoughtForItsHardPrice()
        {
            // The second hull on offer, a Fighter, is above a veteran's level, so it is paid with
            // hard currency, taking 50 to 25, while soft currency stays at 2,000.
            m_game.StartAsVeteran();
            Press("m_buyButton");
            Press("m_nextButton");
            Press("m_buyConfirmButton");
            Press("yes");
            Assert.Equal("Slot 1/3 / Fighter (Light) / Durability: 6/6 / Next slot: 30", Info);
            Assert.Equal("25", Host.View.Text("m_hardText"));
            Assert.Equal("2,000", Host.View.Text("m_softText"));
        }

        [Fact]
        public void PlayerPreviewsAndBuysAModThatStaysWithTheSlot()
        {
            BuyScout();
            Press("m_modsButton");
            // The mods' cells show dimmed; a picked mod shows on the hull.
            Assert.True(CurrentShip.GetCell(new IntVector2(0, 4)).showDim);
            ShipBuilding.ShipMod[] mods = CurrentShip.GetComponentsInChildren<ShipBuilding.ShipMod>(true);
            Assert.Contains("modI, modII", Host.View.Describe());

            Press("modI");
            // Picking modI shows only the first of the hull's mod objects; the search includes
            // inactive children.
            Assert.Equal(new[] { true, false }, mods.Select(m => m.gameObject.activeSelf));
            Assert.Equal("Extra plating", Host.View.Text("m_modName"));
            Assert.Equal("5", Host.View.Text("m_cost"));
            Press("m_purchase");
            // The mod costs 5 hard, taking 50 to 45.
            Assert.Equal("45", Host.View.Text("m_hardText"));
            Assert.Equal("Extra plating (owned)", Host.View.Text("m_modName"));
            Press("ok");
            Press("m_modsButton");
            // After reopening, the bought mod still shows and its cell (0,3) is no longer dimmed.
            Assert.Equal(new[] { true, false }, mods.Select(m => m.gameObject.activeSelf));
            Assert.False(CurrentShip.GetCell(new IntVector2(0, 3)).showDim);
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // A slot's mods are stored as one number: 1 after modI alone, 3 once modII is bought
            // as well.
            Assert.Equal(1, Shipyard.Instance.GetSlotData(0).mods);
            // After modI the cell (0,4) takes external modules while (0,3) takes none, until modII
            // is bought.
            Assert.Equal(ModuleTypes.External, CurrentShip.GetCell(new IntVector2(0, 4)).GetModuleFlags());
            Assert.Equal(ModuleTypes.None, CurrentShip.GetCell(new IntVector2(0, 3)).GetModuleFlags());

            // The hull's other mod, by its own button.
            Press("m_modsButton");
            Press("modII");
            Press("m_purchase");
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Equal(3, Shipyard.Instance.GetSlotData(0).mods);
            Assert.Equal(ModuleTypes.External, CurrentShip.GetCell(new IntVector2(0, 3)).GetModuleFlags());

            // Reloaded graphics replace the hull's and the mods' outlines, not add to them.
            System.Func<int> outlines = () => CurrentShip.GetComponentsInChildren<Transform>(true).Count(t => t.name == "Outline");
            int shown = outlines();
            CurrentShip.DisposeGraphics();
            CurrentShip.LoadGraphics();
            EngineHost.RunFrames(1);
            Assert.Equal(shown, outlines());
        }

        /// <summary>
        /// A test hull of one row (x 0..3): inner, outer, outer, outer-or-engine.
        /// </summary>
        private Ship Hull()
        {
            // The menu scene is started only when it isn't already loaded, so a theory run after
            // another test reuses the running game.
            if (Application.loadedLevelName != "PlayerMenu")
            {
                m_game.StartAsVeteran();
            }
            Ship ship = Object.Instantiate(Resources.Load<Ship>("Prefabs/Ship"));
            ship.LoadBlueprint(Data.Blueprint.FromJson("{\"name\":\"Test\",\"grid\":[\"IXXY\"],\"modGrid\":[\"....\"]}"), false);
            return ship;
        }

        private static Module New(string module)
        {
            Module m = Object.Instantiate(Data.ModuleDatabase.Instance.GetModulePrefab(module));
            m.SetKey(module);
            return m;
        }

        /// <summary>
        /// With a gun already at (1,0): x -1 is off the grid, y 1 lies past the only row, (0,0) is
        /// the inner cell the gun can't take, (3,0) is free and fits, and (1,0) is taken.
        /// HeavyArmor fits at (2,0) but not at (3,0).
        /// </summary>
        [Theory]
        [InlineData("Ballistic1x1", -1, 0, Ship.ModulePlacement.Invalid)]
        [InlineData("Ballistic1x1", 0, 1, Ship.ModulePlacement.Invalid)]
        [InlineData("Ballistic1x1", 0, 0, Ship.ModulePlacement.Invalid)]
        [InlineData("Ballistic1x1", 3, 0, Ship.ModulePlacement.Valid)]
        [InlineData("Ballistic1x1", 1, 0, Ship.ModulePlacement.BlockedByOthers)]
        [InlineData("HeavyArmor", 2, 0, Ship.ModulePlacement.Valid)]
        [InlineData("HeavyArmor", 3, 0, Ship.ModulePlacement.Invalid)]
        public void ModulesFitOnlyCellsOfTheirTypeInsideTheGrid(string module, int x, int y, Ship.ModulePlacement expected)
        {
            Ship ship = Hull();
            ship.PlaceModule(1, 0, New("Ballistic1x1"));
            Module m = New(module);
            // CanPlace gets the module's width and height from GetSize, along with the module
            // itself.
            Assert.Equal(expected, ship.CanPlace(x, y, m.GetSize().x, m.GetSize().y, m));
        }

        /// <summary>
        /// Keys fill cells from x 0, one per cell. Three keys leave the fourth cell empty, giving
        /// NotFull. Each following case lacks power, a gun or an engine in turn, and the last case
        /// has all of them.
        /// </summary>
        [Theory]
        [InlineData("Reactor1x1 Ballistic1x1 Armor1x1", Ship.BuildFaults.NotFull)]
        [InlineData("Armor1x1 Ballistic1x1 Armor1x1 Engine1x1", Ship.BuildFaults.NoPower)]
        [InlineData("Reactor1x1 Armor1x1 ScrapLauncher Engine1x1", Ship.BuildFaults.NoGuns)]
        [InlineData("Bridge Ballistic1x1 Armor1x1 Armor1x1", Ship.BuildFaults.NoEngine)]
        [InlineData("Reactor1x1 Laser Armor1x1 AfterBurner", Ship.BuildFaults.Valid)]
        public void ABattleReadyShipIsFullAndHasPowerAGunAndAnEngine(string modules, Ship.BuildFaults expected)
        {
            Ship ship = Hull();
            string[] keys = modules.Split(' ');
            for (int x = 0; x < keys.Length; x++)
            {
                ship.PlaceModule(x, 0, New(keys[x]));
            }
            Assert.Equal(expected, ship.IsBattleReady());
        }

        /// <summary>
        /// On a server of its own, where the only other ship in the league is the rival's.
        /// </summary>
        public class SupportShip : IClassFixture<GameFixture>
        {
            private readonly GameFixture m_game;

            public SupportShip(GameFixture game)
            {
                m_game = game;
            }

            [Fact]
            public void PlayerBuildsTheSupportShipOfAFrigateAndItFightsBesideIt()
            {
                // A player at level 3 (two practice wins over a Battleship) with a full Frigate; the league's
                // other player has a Frigate with its support ship.
                m_game.StartAsVeteran();
                for (int i = 0; i < 2; i++)
                {
                    m_game.Server.Handle("VerifyBattleResult", new Dictionary<string, string> { ["sessionID"] = PlayerData.sessionId, ["replay"] = "{\"result\":true,\"tp\":1,\"enemyShip\":\"Battleship\"}" });
                }
                // The Frigate is five cells wide, with engines at x 1 to 3 of its lowest row and
                // 24 modules in all.
                string frigate = Save("Frigate", ".AGA.", "AAAAA", "AARAA", "AARAA", ".ARA.", ".EEE.");
                // A second guest account is made on the fixture's server; its nickname and session
                // ID are used for its upload and for the enemy name check.
                JObject rival = JObject.Parse(m_game.Server.Handle("AuthenticationServer", new Dictionary<string, string> { ["deviceID"] = "rival", ["loginType"] = "guest" }));
                JObject slot = new JObject { ["main"] = frigate, ["support"] = Save("Scout", ".A.", ".A.", ".G.", "ARA", ".E."), ["playerName"] = rival["nickname"] };
                // Slot 0 is marked battle ready and holds the same Frigate as the player's, with a
                // seven-module Scout as support.
                m_game.Server.Handle("UploadShip", new Dictionary<string, string> { ["sessionID"] = (string)rival["sessionID"], ["slot"] = "0", ["battleReady"] = "true", ["data"] = slot.ToString() });
                Shipyard.Instance.SetSlotMain(frigate, 0);
                Shipyard.Instance.SaveSlotOnServer(0, false);
                Host.Program.Start(m_game.Data);
                EngineHost.RunSeconds(5f);
                Assert.Equal(3, PlayerData.playerLevel);

                // The Frigate's lowest row lies above the picker: an engine held there is lifted off, another is dragged on.
                Press("m_buildButton");
                // The engine at (1,0) is held for a second and dragged to (1100, 400), which
                // leaves its cell empty.
                Drag(OnScreen(1, 0), new Vector2(1100, 400), 1f);
                Assert.True(BuiltShip.GetCell(new IntVector2(1, 0)).IsEmpty());
                // With a hold of 0, the picker's engine is still dragged onto the cell.
                Drag(PickerButton("Engine1x1") - new Vector2(0, 40), OnScreen(1, 0), 0f);
                Assert.Equal("Engine1x1", BuiltShip.GetCell(new IntVector2(1, 0)).GetModule().moduleKey);
                Press("m_cancelButton");

                // The Frigate's support, a Scout, is built in its place.
                Press("m_supportButton");
                Assert.Equal("Scout", BuiltShip.blueprintId);
                // Four modules are dragged on and three more are added by taps, seven in all,
                // matching the Scout used in the Save helper.
                DragModule("Engine1x1", 1, 0);
                DragModule("Reactor1x1", 1, 1);
                DragModule("Ballistic1x1", 1, 2);
                DragModule("Armor1x1", 0, 1);
                Tap(2, 1);
                Tap(1, 3);
                Tap(1, 4);
                Assert.Equal(Ship.BuildFaults.Valid, BuiltShip.IsBattleReady());
                string layout = Layout(BuiltShip);
                Press("m_acceptButton");
                // Accepting the support returns to the Frigate as the shown ship.
                Assert.Equal("Frigate", CurrentShip.blueprintId);

                Host.Program.Start(m_game.Data);
                EngineHost.RunSeconds(5f);
                Press("m_supportButton");
                Assert.Equal(layout, Layout(BuiltShip));
                Press("m_cancelButton");

                // In the league battle each Frigate has its Scout beside it.
                Press("m_battleButton");
                Assert.Equal((string)rival["nickname"], Host.View.Text("m_enemyNameText"));
                Press("m_fightButton");
                EngineHost.RunSeconds(3f);
                // Both sides count 24 Frigate modules and 7 Scout modules, as in the saved rows.
                Assert.Matches(@"ships: yours Frigate: 24 modules, yours Scout \(support\): 7 modules, enemy Frigate: 24 modules, enemy Scout \(support\): 7 modules", Host.View.Describe());
            }
        }
    }
}
