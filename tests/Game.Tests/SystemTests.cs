/*
 * Runs the whole game in a test host and checks what a player would see. Each test starts or
 * restarts the game with Program.Start, drives it with Program.Act and EngineHost.RunSeconds, and
 * then asserts on popup titles, view texts, scene names, audio state and PlayerData. The shared
 * GameFixture holds a fake server with switches for being down, in maintenance, stalling requests
 * or reporting an empty opponent pool. Dispose turns the down, maintenance, stall and empty-pool
 * switches back off after every test, so later tests start against a working server. NewDevice,
 * Popups, Rows and Screens turn game state into plain values that the tests compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Audio;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes one instance per test but shares a single GameFixture across the class, so
    /// server switches set in one test stay set unless Dispose undoes them.
    /// </summary>
    public class SystemTests : IClassFixture<GameFixture>, IDisposable
    {
        private readonly GameFixture m_game;

        public SystemTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Runs after each test, even a failed one. Without it, a test that fails before switching
        /// the server back would make every later test fail too.
        /// </summary>
        public void Dispose()
        {
            m_game.Server.Down = false;
            m_game.Server.Maintenance = false;
            m_game.Server.Stalls = 0;
            m_game.Server.EmptyPoolCode = false;
        }

        private static string NewDevice()
        {
            // A new temp path with a 32-hex-digit GUID holds no saved data, so the game starts as
            // on a fresh device. The directory itself is not created here.
            return Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }

        private static List<string> Popups()
        {
            // Passing false leaves out popups that are inactive in the hierarchy, so a popup that
            // has been closed by deactivation no longer counts.
            return UI.Popup.PopupManager.Instance.GetComponentsInChildren<UI.Popup.GenericPopup>(false).Select(p => p.title).ToList();
        }

        // ---- job 18: server errors, popups and retry ----

        [Fact]
        public void ServerDownShowsRetryThatLogsInOnceItIsUp()
        {
            // The server is down before the first login, so the start-up login itself fails.
            m_game.Server.Down = true;
            Program.Start(NewDevice());
            EngineHost.RunSeconds(2f);
            // Exactly one popup, so the failed login raised a single warning and not one per
            // attempt.
            Assert.Equal(new[] { "Connection problem" }, Popups());
            Assert.Equal("Retry", View.Text("m_buttonText"));

            // The server is brought back before the press, so the retried login can succeed and
            // lead on to the intro.
            m_game.Server.Down = false;
            Program.Act("press ok");
            Assert.Empty(Popups());
            Assert.Equal("IntroScene", Application.loadedLevelName);
        }

        [Theory]
        [InlineData("session", "Out of date")]
        [InlineData("config", "Out of date")]
        [InlineData("slot", "Sync error")]
        public void AnOutOfStepClientIsToldAndLogsInAgain(string cause, string title)
        {
            // Each case makes the server reject the next request in its own way. Each must end in
            // one popup with the given title whose button reloads and logs in again.
            m_game.StartAsVeteran();
            // Kept so that a new session id can be required after the reload.
            string session = PlayerData.sessionId;
            switch (cause)
            {
                case "session":
                    // Another login of this device's player replaces the session: it is no longer known.
                    m_game.Server.Handle("AuthenticationServer", new Dictionary<string, string> { ["deviceID"] = PlayerPrefs.GetString("device"), ["loginType"] = "guest" });
                    Program.Act("press m_leaderboardButton");
                    break;
                case "config":
                    // The client's config no longer matches the server's. BuySlot only carries
                    // that hash to the server, and one second lets the answer arrive.
                    m_game.Server.ConfigHash = "next";
                    ServerManager.Instance.BuySlot();
                    EngineHost.RunSeconds(1f);
                    break;
                case "slot":
                    // A sell request for slot 0 that the test expects the server to answer with a
                    // sync error.
                    ServerManager.Instance.SellShip(0, null);
                    EngineHost.RunSeconds(1f);
                    break;
            }
            Assert.Equal(new[] { title }, Popups());
            Assert.Equal("Reload", View.Text("m_buttonText"));

            Program.Act("press ok");
            // Three seconds covers the new login and the scene load back to the player menu.
            EngineHost.RunSeconds(3f);
            Assert.Empty(Popups());
            Assert.NotEqual(session, PlayerData.sessionId);
            Assert.Equal("PlayerMenu", Application.loadedLevelName);
        }

        [Fact]
        public void MaintenanceOffersRetryThatResendsTheRequest()
        {
            m_game.StartAsVeteran();
            // Cleared so that the later NotNull can only come from a leaderboard answer that
            // arrives after Retry.
            PlayerData.leaderboard = null;
            m_game.Server.Maintenance = true;
            Program.Act("press m_leaderboardButton");
            Assert.Equal(new[] { "Maintenance" }, Popups());
            // The refused request stored nothing.
            Assert.Null(PlayerData.leaderboard);

            m_game.Server.Maintenance = false;
            // Another request starts while the warning is open: Retry still resends the failed one.
            ServerManager.Instance.LoadUnlockedTechs();
            // The popup's button resends the leaderboard request that failed, not the
            // LoadUnlockedTechs sent after it.
            Program.Act("press ok");
            Assert.Empty(Popups());
            Assert.NotNull(PlayerData.leaderboard);
        }

        [Fact]
        public void RetryAfterALostConnectionResendsTheRequestThatFailed()
        {
            m_game.StartAsVeteran();
            // Same as the maintenance test, but for a lost connection. The second request and the
            // extra second of running must not replace the failed request that Retry resends.
            PlayerData.leaderboard = null;
            m_game.Server.Down = true;
            Program.Act("press m_leaderboardButton");
            m_game.Server.Down = false;
            ServerManager.Instance.LoadUnlockedTechs();
            EngineHost.RunSeconds(1f);
            Program.Act("press ok");
            Assert.Empty(Popups());
            Assert.NotNull(PlayerData.leaderboard);
        }

        [Fact]
        public void AnEmptyOpponentPoolBringsAnEnemyOfTheGamesOwn()
        {
            m_game.StartAsVeteran();
            string session = PlayerData.sessionId;
            // The player's Scout is built as the game's own first enemy ship.
            m_game.Server.Handle("BuyShip", new Dictionary<string, string> { ["sessionID"] = session, ["slot"] = "0", ["data"] = "Scout" });
            // The resource EnemyShips/0 is uploaded as slot 0's battle-ready design.
            m_game.Server.Handle("UploadShip", new Dictionary<string, string> { ["sessionID"] = session, ["slot"] = "0", ["battleReady"] = "True", ["data"] = Resources.Load<TextAsset>("EnemyShips/0").text });
            // Restarting from the fixture's data makes the game load the ship bought above.
            Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            // Switched on only after start-up, so only the battle request gets the empty-pool
            // answer.
            m_game.Server.EmptyPoolCode = true;
            Program.Act("press m_battleButton");
            // No popup, and the enemy shown is the game's own Training Drone.
            Assert.Empty(Popups());
            Assert.Equal("Training Drone", View.Text("m_enemyNameText"));
        }

        [Fact]
        public void ARequestThatTimesOutIsSentAgain()
        {
            m_game.StartAsVeteran();
            PlayerData.leaderboard = null;
            // The server answers the first copy only after the game's 12 s timeout.
            m_game.Server.Stalls = 1;
            Program.Act("press m_leaderboardButton");
            Assert.Empty(Popups());
            Assert.NotNull(PlayerData.leaderboard);
            // The server counts down one stall per stalled request. Zero shows that the first copy
            // was stalled and the retried copy filled the leaderboard.
            Assert.Equal(0, m_game.Server.Stalls);
        }

        [Fact]
        public void AnUnknownFacebookAccountPlaysAsAGuest()
        {
            // The Facebook stub logs in as this account. The finally block clears it, so later
            // tests never see a Facebook user.
            Facebook.Unity.FBTestUser.Set("fb-nobody", "Nobody");
            try
            {
                Program.Start(NewDevice());
                EngineHost.RunSeconds(3f);
                // This device's player is already linked to another account.
                m_game.Server.Handle("AuthenticationServer", new Dictionary<string, string> { ["deviceID"] = PlayerPrefs.GetString("device"), ["loginType"] = "facebook", ["fbAuth"] = "fb-earlier" });
                Program.Act("press facebook");
                EngineHost.RunSeconds(2f);
            }
            finally
            {
                Facebook.Unity.FBTestUser.Clear();
            }
            Assert.Empty(Popups());
            // No popup, a stored login type of 0, the intro scene and its tap button are all
            // checked together.
            Assert.Equal(0, PlayerPrefs.GetInt("loginType"));
            Assert.Equal("IntroScene", Application.loadedLevelName);
            Assert.NotNull(View.Button("tap"));
        }

        [Fact]
        public void FromLevelNineTheRatePromptAsksOnceAndYesOpensTheStore()
        {
            m_game.StartAsVeteran();
            PlayerData.playerLevel = 9;
            // Reloading the menu scene is what runs the rate check for the level just set.
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            EngineHost.RunSeconds(2f);
            Assert.Equal("Would you like to rate it?", View.Text("m_messageText"));
            Assert.Equal(("Rate now", "Not now"), (View.Text("m_okButtonText"), View.Text("m_noButtonText")));
            Program.Act("press yes");
            Assert.Null(View.Text("m_messageText"));
            Assert.StartsWith("market://", EngineHost.OpenedUrls.Single());

            // A second visit at the same level shows no prompt, so the game asks only once.
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            EngineHost.RunSeconds(2f);
            Assert.Null(View.Text("m_messageText"));
        }

        [Fact]
        public void OneWarningPerTitleStaysOpen()
        {
            m_game.StartAsVeteran();
            m_game.Server.Down = true;
            Program.Act("press m_leaderboardButton");
            // The second failure raises a popup with the same title, which must not open beside
            // the first.
            Program.Act("press m_leaderboardButton");
            Assert.Equal(new[] { "Connection problem" }, Popups());
        }

        // ---- job 20: localization ----

        [Fact]
        public void AGermanDeviceGetsTheEnglishTexts()
        {
            // The finally block restores English even if start-up throws, so later tests keep
            // English texts.
            EngineHost.SystemLanguage = SystemLanguage.German;
            try
            {
                Program.Start(NewDevice());
                EngineHost.RunSeconds(3f);
                Program.Act("press guest");
                Program.Act("press tap");
            }
            finally
            {
                EngineHost.SystemLanguage = SystemLanguage.English;
            }
            // Reads the intro animator's private text field through Wiring. It must hold the
            // English line.
            Assert.Equal("Far from home, the colonies settle their quarrels in the arena.", ((Text)Wiring.Get(UnityEngine.Object.FindObjectOfType<IntroAnimator>(), "m_text")).text);
        }

        [Fact]
        public void ConvertReplacesEveryKeyAndThePlayersName()
        {
            m_game.StartAsVeteran();
            PlayerData.nickname = "Vega";
            // %RETRY%, %QUIT% and %PLAYER% are replaced, but the lone % in "100%" is not followed
            // by a key and its closing %, so it stays.
            Assert.Equal("Retry or Quit, Vega? 100%", Utils.Localizer.Instance.Convert("%RETRY% or %QUIT%, %PLAYER%? 100%"));
        }

        [Fact]
        public void ALocalizedTextIsLocalizedAgainOnTheEvent()
        {
            m_game.StartAsVeteran();
            Text label = new GameObject("label", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            label.text = "%PLAYER%: %RETRY%";
            label.gameObject.AddComponent<UI.TextLocalizer>();
            PlayerData.nickname = "Vega";
            // The nickname is set before the first frame, so the first localization already uses
            // Vega.
            EngineHost.Frame();
            Assert.Equal("Vega: Retry", label.text);

            PlayerData.nickname = "Rigel";
            // The label already reads "Vega: Retry", yet Rigel appears after the event. So the
            // localizer must keep the key-bearing text, not re-convert the replaced one.
            EventManager.Send(new Utils.Localizer.LocalizeTextsEvent());
            Assert.Equal("Rigel: Retry", label.text);
        }

        [Fact]
        public void EveryKeyTheGameUsesHasAText()
        {
            m_game.StartAsVeteran();
            string root = AppContext.BaseDirectory;
            // Climbs from the test binaries' folder to the folder that holds Game.sln, the
            // repository root.
            while (!File.Exists(Path.Combine(root, "Game.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // The game's and those its scenes give it (the host builds the scenes).
            IEnumerable<string> keys = new[] { "src", "host" }.SelectMany(d => Directory.EnumerateFiles(Path.Combine(root, d), "*.*", SearchOption.AllDirectories))
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".json"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"[^\"\n]*\"").Select(m => m.Value))
                .SelectMany(literal => Regex.Matches(literal, "%[A-Z0-9_]+%").Select(m => m.Value))
                .Concat(Enum.GetNames(typeof(Ship.BuildFaults)).Select(f => "%FAULT_" + f.ToUpperInvariant() + "%"))
                .Concat(Achievements.achievements.SelectMany(a => new[] { a.title, a.description }))
                .Where(k => k != "%PLAYER%").Distinct();
            // Convert returns a key unchanged when it has no text, so any key left over is a
            // missing text.
            Assert.Empty(keys.Where(k => Utils.Localizer.Instance.Convert(k) == k));
        }

        // ---- job 23: audio ----

        [Fact]
        public void MenuMusicPlaysAndTheSoundSwitchMutesItAlsoAfterARestart()
        {
            m_game.StartAsVeteran();
            Assert.Equal(AudioManager.Music.Menu, AudioManager.Instance.currentMusic);
            Program.Act("press m_optionsButton");
            // The options screen must take the press, and the press must mute every AudioSource on
            // the manager.
            Assert.Equal("pressed sound", Program.Act("press sound"));
            Assert.All(AudioManager.Instance.GetComponents<AudioSource>(), s => Assert.True(s.mute));

            // Quitting and restarting with the same data checks that the mute setting is saved and
            // read back.
            EngineHost.SendApplicationQuit();
            Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
            Assert.Equal(AudioManager.Music.Menu, AudioManager.Instance.currentMusic);
            Assert.All(AudioManager.Instance.GetComponents<AudioSource>(), s => Assert.True(s.mute));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UiSoundsPlayOnlyWithTheSoundOn(bool soundOn)
        {
            m_game.StartAsVeteran();
            AudioManager.Instance.SetSoundEnabled(soundOn);
            int before = AudioManager.Instance.GetComponents<AudioSource>().Count(s => s.isPlaying);
            UIAudio.Instance.PlayModuleDragSound();
            UIAudio.Instance.PlayModulePlaceSound();
            // Each of the two UI sounds starts one more playing source only while sound is on.
            // With sound off the count stays as it was.
            Assert.Equal(soundOn ? before + 2 : before, AudioManager.Instance.GetComponents<AudioSource>().Count(s => s.isPlaying));
        }

        [Theory]
        [InlineData(true, AudioManager.Music.BattleVictory)]
        [InlineData(false, AudioManager.Music.BattleDefeat)]
        public void TheBattleResultPlaysItsTuneOnce(bool won, AudioManager.Music music)
        {
            m_game.StartAsVeteran();
            BattleResultPopup popup = UnityEngine.Object.Instantiate(Resources.Load<BattleResultPopup>("Prefabs/BattleResultPopup"));
            // The result alone chooses the tune. After 1.5 s no music is set, so the tune played
            // once and did not loop.
            popup.SetStats(won, "Rigel", "", 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, null);
            Assert.Equal(music, AudioManager.Instance.currentMusic);
            EngineHost.RunSeconds(1.5f);
            Assert.Equal(AudioManager.Music.None, AudioManager.Instance.currentMusic);
        }

        // ---- job 9: the battle's result counts its experience up ----

        [Fact]
        public void ExperiencePastALevelIsCountedAgainstTheNextLevelsNeed()
        {
            m_game.StartAsVeteran();
            BattleResultPopup popup = UnityEngine.Object.Instantiate(Resources.Load<BattleResultPopup>("Prefabs/BattleResultPopup"));
            // 500 of the 600 that level 2 needs, and a Cruiser's 1000: level 2, with 900 of the 1000 that level 3 needs.
            popup.SetStats(true, "Rigel", "", 1, 500, 1000, 0, 0, 0, 0, 0, 0, 0, null);
            UI.ExperienceCounter counter = popup.GetComponentInChildren<UI.ExperienceCounter>();
            // RunUntil returns false if the counting has not finished within 30 s.
            Assert.True(EngineHost.RunUntil(() => counter.isDone, 30f));
            Assert.Equal("2", ((Text)Wiring.Get(counter, "m_playerLevelText")).text);
            // 0.9 is 900 of 1000, compared to three decimal places.
            Assert.Equal(0.9f, ((Image)Wiring.Get(counter, "m_experienceCircleFill")).fillAmount, 3);
        }

        // ---- job 24: blueprint editor ----

        [Fact]
        public void TheEditorPaintsGrowsAndTrimsTheBlueprint()
        {
            Program.Start(NewDevice(), "BlueprintEditor");
            EngineHost.RunSeconds(1f);
            // Scout in a one-cell border; cell x,y is at screen 640 + 93.6x, 360 + 93.6y.
            Program.Act("key Alpha3");
            Program.Act("click 640 360");
            // 920.8 = 640 + 93.6 x 3 and 828 = 360 + 93.6 x 5, so this right-clicks cell 3,5. The
            // next point is cell 3,4, because 734.4 = 360 + 93.6 x 4.
            Program.Act("click 920.8 828 right");
            Program.Act("point 920.8 734.4");
            Program.Act("key Space");
            Program.Act("key Space");
            Data.Blueprint blueprint = Scenes.EditorBlueprint();
            // Width is read before quitting, when it is 6.
            Assert.Equal(6, blueprint.width);

            EngineHost.SendApplicationQuit();
            // After quitting, the saved rows are four cells wide, while the width before quitting
            // was 6.
            Assert.Equal(new[] { ".XXX", ".X.X", "..X.", ".XIX", "..E.", "E..." }, Rows(blueprint.ToJson(), "grid"));
            Assert.Equal(new[] { ".1.1", ".2.2", "..2.", "....", "....", "...." }, Rows(blueprint.ToJson(), "modGrid"));

            // A blueprint cleared of every cell has nothing to trim and is kept.
            Program.Start(NewDevice(), "BlueprintEditor");
            EngineHost.RunSeconds(1f);
            foreach (string cell in "2,1 1,2 2,2 3,2 2,3 1,4 2,4 3,4 1,5 2,5 3,5".Split(' '))
            {
                // The digits before and after the comma give the cell. For example, "2,1" becomes
                // "click 827.2 453.6 right". Invariant formatting keeps the decimal point a dot on
                // every culture.
                Program.Act(FormattableString.Invariant($"click {640 + 93.6 * (cell[0] - '0')} {360 + 93.6 * (cell[2] - '0')} right"));
            }
            blueprint = Scenes.EditorBlueprint();
            EngineHost.SendApplicationQuit();
            // Seven rows of five empty cells: clearing every cell did not shrink the grid.
            Assert.Equal(Enumerable.Repeat(".....", 7), Rows(blueprint.ToJson(), "grid"));
        }

        private static string[] Rows(string json, string field)
        {
            // The field must be a JSON array of strings, one per row.
            return Newtonsoft.Json.Linq.JObject.Parse(json)[field].Select(t => (string)t).ToArray();
        }

        // ---- job 25: analytics and install tracking ----

        [Fact]
        public void TrackersStartAndTheExpertViewSwitchIsRecorded()
        {
            m_game.StartAsVeteran();
            // Off the production server Adjust runs in its sandbox.
            Assert.Equal(com.adjust.sdk.AdjustEnvironment.Sandbox, com.adjust.sdk.Adjust.StartedConfig.Environment);
            Assert.True(TuneSDK.Tune.AutomateIap);
            int sessions = TuneSDK.Tune.SessionCount;

            Program.Act("press m_optionsButton");
            Program.Act("press expertView");
            Assert.Equal("ExpertView enabled=True", AnalyticsManager.Instance.events.Last());
            EngineHost.SendApplicationPause(true);
            EngineHost.SendApplicationPause(false);
            // A pause and resume counts exactly one more session.
            Assert.Equal(sessions + 1, TuneSDK.Tune.SessionCount);
        }

        // ---- job 26: scene transitions ----

        [Fact]
        public void MenuButtonsSwitchScreensAndAReturningPlayerPassesTheDoors()
        {
            m_game.StartAsVeteran();
            UI.PlayerMenu menu = UI.PlayerMenu.Instance;
            Program.Act("press m_profileButton");
            Assert.Equal(new[] { "m_profile" }, Screens(menu));
            // Back (Escape) returns to the shipyard while nothing is loading.
            Program.Act("key Escape");
            Assert.Equal(new[] { "m_shipyard" }, Screens(menu));

            // Back from the background the doors close over a tip and open again.
            Program.Act("pause 1");
            // The door text must equal one of the three tips after conversion, so the comparison
            // does not depend on which tip was picked.
            Assert.Contains(((Text)Wiring.Get(UI.Doors.Instance, "m_text")).text, new[] { "%TIP_1%", "%TIP_2%", "%TIP_3%" }.Select(Utils.Localizer.Instance.Convert));
            EngineHost.RunSeconds(3f);
            Assert.True(UI.Doors.Instance.IsOpen());
            // One close, one login: the session stays the game's.
            Assert.DoesNotContain("-- popup", View.Describe());
            // The menu is a new instance, so the scene was loaded again, and it opens on the
            // shipyard.
            Assert.NotSame(menu, UI.PlayerMenu.Instance);
            Assert.Equal(new[] { "m_shipyard" }, Screens(UI.PlayerMenu.Instance));
        }

        private static string[] Screens(UI.PlayerMenu menu)
        {
            string[] fields = { "m_shipyard", "m_techTree", "m_social", "m_leaderboards", "m_profile", "m_options", "m_ffa", "m_ffaBattle" };
            // Each field holds either a component or a GameObject. activeSelf reads only that
            // object's own flag, not its parents'.
            return fields.Where(f => Wiring.Get(menu, f) is Component c ? c.gameObject.activeSelf : ((GameObject)Wiring.Get(menu, f)).activeSelf).ToArray();
        }
    }
}
