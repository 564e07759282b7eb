/*
 * Plays the menu's features against the fixture's server. Other players are created and their
 * battles booked through direct Handle calls, while the player's own actions go through the host's
 * text commands. MenuTestBase holds the helpers those need. Each of the three test classes gets
 * its own GameFixture, so the friend and retention tests, whose matchmaking depends on who else is
 * registered, run on a server of their own. Most tests begin with StartAsVeteran and check a
 * result both on screen and again after a Restart from the same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Host.Wiring;

namespace Game.Tests
{
    /// <summary>
    /// What the menu tests share: other players are played straight against the server stand-in.
    /// </summary>
    public abstract class MenuTestBase
    {
        /// <summary>
        /// A minimal Scout with no cells. Arm uploads it as the "main" part of slot 0's data.
        /// </summary>
        private const string Scout = "{\"blueprint\":\"Scout\",\"modMask\":0,\"version\":\"1.1.0\",\"cells\":[]}";

        protected readonly GameFixture m_game;

        protected MenuTestBase(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Fields come in name/value pairs: Send("BuyShip", "sessionID", s, "slot", "0") builds a
        /// form of two entries. An odd count throws at fields[i + 1], and a repeated name keeps its
        /// last value.
        /// </summary>
        protected string Send(string action, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            return m_game.Server.Handle(action, form);
        }

        /// <summary>
        /// Another player's device logs in (linked to a social account when fbId is given) and gets a
        /// Scout ready for battle in slot 0; gives the login's answer.
        /// </summary>
        protected JObject Rival(string device, string fbId = null)
        {
            // Always logs in as a guest first. With fbId the same device logs in again as
            // facebook, and the answer to that second login is returned.
            JObject login = JObject.Parse(Send("AuthenticationServer", "deviceID", device, "loginType", "guest"));
            if (fbId != null)
            {
                login = JObject.Parse(Send("AuthenticationServer", "deviceID", device, "loginType", "facebook", "fbAuth", fbId));
            }
            Arm((string)login["sessionID"]);
            return login;
        }

        protected void Arm(string session)
        {
            // Buying puts a Scout in slot 0. The upload then gives it a layout and marks it battle
            // ready.
            Send("BuyShip", "sessionID", session, "slot", "0", "data", "Scout");
            Send("UploadShip", "sessionID", session, "slot", "0", "data", new JObject { ["main"] = Scout }.ToString(), "battleReady", "True");
        }

        /// <summary>
        /// A league battle of slot 0 as that player's own client reports it.
        /// </summary>
        protected void Fight(string session, bool won)
        {
            // An opponent is requested before the result is sent, in the order a client's battle
            // would follow.
            Send("FindLeagueOpponent", "sessionID", session, "slot", "0");
            Send("VerifyBattleResult", "sessionID", session, "replay", Replay(won));
        }

        /// <summary>
        /// A battle's replay as the game records it: the result, and the battle's own id.
        /// </summary>
        protected static string Replay(bool won)
        {
            // A new battle id on each call keeps repeated fights apart as separate battles.
            return new JObject { ["result"] = won, ["battle"] = Guid.NewGuid().ToString("N") }.ToString();
        }

        protected static void Press(string name)
        {
            Assert.Equal("pressed " + name, Host.Program.Act("press " + name));
        }

        protected void Restart()
        {
            Host.Program.Start(m_game.Data);
            EngineHost.RunSeconds(5f);
        }

        protected static string Sprite(Component owner, string imageField)
        {
            // Gives the sprite name of the Image held in the owner's field. The tests use it to
            // tell visual states apart.
            return ((Image)Get(owner, imageField)).sprite.name;
        }

        protected static List<string> Texts(Transform rows, string child)
        {
            // Reads only the active rows that have the child, in hierarchy order, so hidden rows
            // do not count.
            return rows.Cast<Transform>().Where(r => r.gameObject.activeSelf && r.Find(child) != null).Select(r => r.Find(child).GetComponent<Text>().text).ToList();
        }

        /// <summary>
        /// The text of that name on the shown object of type T.
        /// </summary>
        protected static string Text<T>(string name) where T : Component
        {
            // Uses the first object of type T found. It throws if no such object is shown or the
            // child is missing.
            return UnityEngine.Object.FindObjectOfType<T>().transform.Find(name).GetComponent<Text>().text;
        }

        /// <summary>
        /// Two wins booked at the server, the third sent by the game's own client, then back to the
        /// menu as after a battle.
        /// </summary>
        protected void WinTheDaily()
        {
            // The player's slot 0 is armed and two wins are booked straight at the server. For the
            // third win the opponent is found at the server, but the result goes through the
            // game's own ServerManager, so the game itself sees the daily finish.
            string me = PlayerData.sessionId;
            Arm(me);
            Fight(me, true);
            Fight(me, true);
            Send("FindLeagueOpponent", "sessionID", me, "slot", "0");
            ServerManager.Instance.CashRewardForBattle(Replay(true));
            EngineHost.RunSeconds(1f);
            // Closing the doors into PlayerMenu brings up the menu's popups as after a real
            // battle.
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            EngineHost.RunSeconds(3f);
        }
    }

    /// <summary>
    /// The menu's jobs: daily quest, leaderboard, profile, shop, options and notifications.
    /// </summary>
    public class MenuTests : MenuTestBase, IClassFixture<GameFixture>
    {
        public MenuTests(GameFixture game)
            : base(game)
        {
        }

        [Fact]
        public void DailyQuestCardShowsTheCompletionAndItsRewards()
        {
            m_game.StartAsVeteran();
            // 500 experience from practice wins: the daily's 100 then makes a level, whose popups (the level-up,
            // then the ship it unlocks) the player sees and closes.
            for (int i = 0; i < 5; i++)
            {
                Send("VerifyBattleResult", "sessionID", PlayerData.sessionId, "replay", "{\"result\":true,\"tp\":1,\"enemyShip\":\"Fighter\"}");
            }
            // The restart makes the game load the experience the server now holds.
            Restart();
            int hard = PlayerData.hardCurrency;

            WinTheDaily();
            // The 20 s let the level-up popups come up. The one shown now names the unlocked
            // Fighter.
            EngineHost.RunSeconds(20f);
            Assert.Equal("Fighter", Host.View.Text("m_shipnameText"));
            Press("ok");

            // The daily popup shows 3/3 with 500 soft and 5 crystals. The 5 crystals are already
            // counted in PlayerData.
            Assert.Equal("3/3", Host.View.Text("m_progressText"));
            Assert.Equal("500", Host.View.Text("m_softCount"));
            Assert.Equal("5", Host.View.Text("m_hardCount"));
            Assert.Equal(hard + 5, PlayerData.hardCurrency);
            Press("ok");
            DailyQuest card = UnityEngine.Object.FindObjectOfType<DailyQuest>();
            // The card starts closed; pressing "daily" opens it, as the arrow sprite shows.
            Assert.Equal("m_toggleArrowsClosed", Sprite(card, "m_toggleArrows"));
            Press("daily");
            Assert.Equal("m_toggleArrowsOpen", Sprite(card, "m_toggleArrows"));
        }

        [Fact]
        public void LeaderboardShowsTheServersRankingAndTheLeague()
        {
            m_game.StartAsVeteran();
            // A rival with one win makes sure the ranking has more than the player in it.
            Fight((string)Rival("leader")["sessionID"], true);

            Press("m_leaderboardButton");

            Transform rows = (Transform)Get(UnityEngine.Object.FindObjectOfType<Leaderboard>(), "m_container");
            // The expected rows come from the server's own answer, so the check holds whatever
            // order the ranking has.
            JArray ranking = JArray.Parse(Send("GetLeaderboard", "sessionID", PlayerData.sessionId));
            Assert.Equal(ranking.Select(r => (string)r["name"]), Texts(rows, "m_nameText"));
            Assert.Equal(ranking.Select(r => (string)r["rank"]), Texts(rows, "m_rankText"));
            // Exactly one row carries the highlight background, and it is the player's own row.
            List<LeaderboardItem> highlighted = rows.GetComponentsInChildren<LeaderboardItem>().Where(r => Sprite(r, "m_background") == "m_highlightBackground").ToList();
            Assert.Equal(PlayerData.nickname, Assert.Single(highlighted).transform.Find("m_nameText").GetComponent<Text>().text);
            Assert.Equal("Stone League", Host.View.Text("m_leagueName"));
            // A veteran without league battles sits in Stone League with a rating of 0.
            Assert.Equal("0", Host.View.Text("m_rating"));
        }

        [Fact]
        public void ProfileKeepsTheChosenGenderAndTheAchievementsForTheNextLogin()
        {
            m_game.StartAsVeteran();
            Press("m_profileButton");
            Assert.Equal("Cadet", Host.View.Text("m_playerTitle"));
            Press("female");
            Press("confirm");
            Profile profile = UnityEngine.Object.FindObjectOfType<Profile>();
            Assert.Equal("female0", Sprite(profile, "m_character"));
            // What a battle's result does when the player reaches the Bronze league.
            Achievements.Instance.UnlockLeagueAchi("leb");
            EngineHost.RunFrames(2);
            // Carriage returns are removed so the text matches under any newline style.
            Assert.Contains("-- popup AchievementPopup(Clone) --\n  m_text: Bronze Age", Host.View.Describe().Replace("\r", ""));

            // Gender is cleared in memory before the restart, so the female portrait shown
            // afterwards can only come from what was saved.
            PlayerData.gender = PlayerData.Genders.None;
            Restart();
            Press("m_profileButton");
            Assert.Equal("female0", Sprite(UnityEngine.Object.FindObjectOfType<Profile>(), "m_character"));
            Press("statsTab");
            // The achievement's label is found among the active texts, and its parent image shows
            // the unlocked sprite.
            Image bronze = EngineHost.All<Text>().Single(t => t.text == "Bronze Age" && t.gameObject.activeInHierarchy).transform.parent.GetComponent<Image>();
            Assert.Equal("m_unlockedAchievement", bronze.sprite.name);
            // Newlines become " / " so the multi-line stats can be matched as one string.
            Assert.StartsWith("Level: 1 / Experience: 0/600 / League: Stone League", Text<UI.ProfileStats>("m_text").Replace("\n", " / "));
        }

        [Fact]
        public void ShopBuysABundleWhenTheStorePays()
        {
            m_game.StartAsVeteran();
            Press("m_shopButton");
            Assert.Equal("0.99 USD", Host.View.Text("m_priceText"));
            // The test store pays only while Pays is true. The finally block resets it so later
            // tests see a store that does not pay.
            Unibill.UnibillTestStore.Pays = true;
            try
            {
                Press("hard.package1");
            }
            finally
            {
                Unibill.UnibillTestStore.Pays = false;
            }

            Assert.Equal("You received 25 crystals!", Text<UI.Popup.HardCurrencyGainPopup>("m_text"));
            // The veteran's 50 crystals plus the bundle's 25 give 75.
            Assert.Equal("75", Text<CurrencyBar>("m_hardText"));
            // The note of the gain closes itself; it covers the shop till then.
            Host.Program.Act("wait 2");
            Press("close");
        }

        [Fact]
        public void OptionsAreKeptAfterARestart()
        {
            m_game.StartAsVeteran();
            Press("m_optionsButton");
            // Each press flips a toggle: sound goes off, expert view goes on and the health grid
            // is hidden.
            Press("sound");
            Press("expertView");
            Press("healthGrid");
            // With sound off, every AudioSource on the audio manager is muted.
            Assert.All(Audio.AudioManager.Instance.GetComponents<AudioSource>(), s => Assert.True(s.mute));
            Press("credits");
            // The popup's text starts with the first line of the credits file copied next to the
            // tests.
            Assert.StartsWith(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "credits.txt"))[0], Text<UI.Popup.Credits>("m_text"));

            // The quit event is sent before the restart, so the restart finds whatever the game
            // keeps at quit.
            EngineHost.SendApplicationQuit();
            Restart();
            Press("m_optionsButton");
            Assert.Contains("[toggles] sound off, expertView on", Host.View.Describe());
            Assert.False(Settings.Instance.isHealthGridVisible);
        }

        [Fact]
        public void NotificationsRemindOfTheGameAndOfARepairedShip()
        {
            m_game.StartAsVeteran();
            // The later checks read this same list object again after the restart.
            List<UTNotifications.ScheduledNotification> scheduled = UTNotifications.Manager.Instance.Scheduled;
            // Ids 100 to 199 are the reminders. Three are scheduled, and the first fires in two
            // days (2 × 86,400 s).
            Assert.Equal(new[] { 100, 101, 102 }, scheduled.Where(n => n.id >= 100 && n.id < 200).Select(n => n.id));
            Assert.Equal(2 * 86400, scheduled.Single(n => n.id == 100).triggerInSeconds);
            // A lost battle leaves the ship needing repair, so the restart schedules notification
            // 0 about a minute out. The 55–60 s range allows for the time the restart takes.
            Arm(PlayerData.sessionId);
            Fight(PlayerData.sessionId, false);

            Restart();
            UTNotifications.ScheduledNotification repair = scheduled.Single(n => n.id == 0);
            Assert.Equal("Your ship is repaired and ready for battle!", repair.text);
            Assert.InRange(repair.triggerInSeconds, 55, 60);
            Press("m_repairButton");
            // Repairing right away removes the scheduled repair notification.
            Assert.DoesNotContain(scheduled, n => n.id == 0);
        }

        [Fact]
        public void DailyCompletionShowsTheFullLimitAndPaysOnlyOnce()
        {
            m_game.StartAsVeteran();
            int hard = PlayerData.hardCurrency;
            // With the limit raised to 5, the completion shows 5/5.
            Settings.Instance.dailyTaskLimit = 5;

            WinTheDaily();
            Assert.Equal("5/5", Host.View.Text("m_progressText"));
            Press("ok");
            // A second trip into the menu brings no completion popup, and the crystals stay at the
            // starting amount plus 5.
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            EngineHost.RunSeconds(3f);

            Assert.Null(UnityEngine.Object.FindObjectOfType<UI.Popup.DailyCompletePopup>());
            Assert.Equal(hard + 5, PlayerData.hardCurrency);
        }

        [Fact]
        public void ConnectingWithoutASocialUserLeavesAGuest()
        {
            m_game.StartAsVeteran();
            string name = PlayerData.nickname;
            Press("m_optionsButton");
            Press("facebook");
            Host.Program.Act("wait 2");

            // No social user is set, so the connection fails. The login type stays guest (0) and
            // the nickname is kept.
            Assert.False(FB.IsLoggedIn);
            Assert.Equal(0, PlayerPrefs.GetInt("loginType"));
            Assert.Equal(name, PlayerData.nickname);
        }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothing()
        {
            m_game.StartAsVeteran();
            Press("m_shopButton");
            Press("hard.package6");
            // The store that does not pay still shows the thank-you popup.
            Assert.Equal("Thank you for your purchase!", Text<UI.Popup.GenericPopup>("m_messageText"));
            Press("ok");
            Press("close");

            Restart();
            // After a restart the crystals are still the veteran's 50, so nothing was granted.
            Assert.Equal(50, PlayerData.hardCurrency);
        }
    }

    /// <summary>
    /// Friends: the matchmaking sets the ratings, so the test has a server of its own.
    /// </summary>
    public class MenuFriendTests : MenuTestBase, IClassFixture<GameFixture>
    {
        public MenuFriendTests(GameFixture game)
            : base(game)
        {
        }

        [Fact]
        public void FacebookFriendsAreListedByRatingWithThePlayerAndLogoutReturnsToGuest()
        {
            m_game.StartAsVeteran();
            // bob wins twice, the player wins once and cid never fights, giving ratings of 20, 10
            // and 0. The social user ann has bob and cid as friends.
            JObject bob = Rival("bob-device", "bob");
            Fight((string)bob["sessionID"], true);
            Fight((string)bob["sessionID"], true);
            JObject cid = Rival("cid-device", "cid");
            Arm(PlayerData.sessionId);
            Fight(PlayerData.sessionId, true);
            FBTestUser.Set("ann", "Ann", ("bob", "Bob"), ("cid", "Cid"));
            try
            {
                // The first press opens the social panel and "facebook" logs in. The panel is
                // opened again to show the friend list.
                Press("m_socialButton");
                Press("facebook");
                Press("m_socialButton");
                Transform rows = (Transform)Get(UnityEngine.Object.FindObjectOfType<FriendsList>(), "m_friendsContainer");
                Assert.Equal(new[] { (string)bob["nickname"], PlayerData.nickname, (string)cid["nickname"] }, Texts(rows, "Name"));
                Assert.Equal(new[] { "20", "10", "0" }, Texts(rows, "Rating"));
                Press("invite");
                Assert.Equal(new[] { "Build a ship and battle me in the arena!" }, FBTestUser.Invites);

                // A second press on "facebook" logs out, back to guest (0), and the game stays in
                // the menu.
                Press("facebook");
                Assert.False(FB.IsLoggedIn);
                Assert.Equal(0, PlayerPrefs.GetInt("loginType"));
                Assert.Equal("PlayerMenu", Application.loadedLevelName);
            }
            finally
            {
                // Clear runs in finally so the test social user does not carry over into later
                // tests.
                FBTestUser.Clear();
            }
        }
    }

    /// <summary>
    /// Battles fought while away: the matchmaking picks the player, so the test has a server of its own.
    /// </summary>
    public class MenuRetentionTests : MenuTestBase, IClassFixture<GameFixture>
    {
        public MenuRetentionTests(GameFixture game)
            : base(game)
        {
        }

        [Fact]
        public void RetentionPopupsShowTheBattlesFoughtWhileAway()
        {
            m_game.StartAsVeteran();
            // The player is armed so the raider's two battles, one won and one lost, are fought
            // against the player on this class's own server.
            Arm(PlayerData.sessionId);
            string raider = (string)Rival("raider")["sessionID"];
            Fight(raider, true);
            Fight(raider, false);

            Restart();
            Assert.Equal("1", Host.View.Text("m_summaryWins"));
            Assert.Equal("1", Host.View.Text("m_summaryLosses"));
            // The away summary shows one win and one loss and 75 soft gained.
            Assert.Equal("75", Host.View.Text("m_softGainText"));
            Press("details");
            Host.Program.Act("wait 2");

            Transform rows = (Transform)Get(UnityEngine.Object.FindObjectOfType<UI.Popup.RetentionDetailPopup>(), "m_container");
            Assert.Equal(new[] { "Scout", "Scout" }, Texts(rows, "EnemyShip"));
            Assert.Equal(new[] { "Scout", "Scout" }, Texts(rows, "PlayerShip"));
            // The second row is the win, and it pays the 75.
            Assert.Equal("75", rows.GetChild(1).Find("Win/SoftGain").GetComponent<Text>().text);
            Press("close");
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            EngineHost.RunSeconds(3f);
            // Once the summary has been seen, the next visit to the menu no longer shows it.
            Assert.Null(Host.View.Text("m_summaryWins"));
        }
    }
}
