using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        private static readonly string[] s_bundles = Enumerable.Range(1, 6).Select(i => "hard.package" + i).ToArray();

        /// <summary>
        /// The social, leaderboard, profile and options screens, and the menu bar with the daily quest
        /// card and the shop button.
        /// </summary>
        private static void MenuScreens(GameObject menuObject)
        {
            UI.PlayerMenu menu = menuObject.GetComponent<UI.PlayerMenu>();

            // Friends: a row per friend and one for the player, an invite row, or a connect row.
            GameObject social = Screen(menuObject, "m_social", typeof(SocialNavigation));
            FriendsList friends = Make<FriendsList>("friends", social.transform);
            Set(friends, "m_friendTemplate", Row("friend", friends.transform, "Name", "Rating"));
            Set(friends, "m_youTemplate", Row("you", friends.transform, "Name", "Rating"));
            GameObject invite = Row("invite", friends.transform);
            Button("invite", invite.transform, invite.AddComponent<InviteFriendsButton>().InviteFBFriends);
            Set(friends, "m_inviteMore", invite);
            GameObject connect = Row("connect", friends.transform, "message");
            connect.transform.Find("message").GetComponent<Text>().text = "%CONNECT%";
            connect.transform.Find("message").gameObject.AddComponent<TextLocalizer>();
            Set(friends, "m_fbConnect", connect);
            Button("facebook", friends.transform, friends.ConnectToFB);
            Button friendsTab = Button("friendsTab", social.transform, social.GetComponent<SocialNavigation>().GoToFriends);
            Set(social.GetComponent<SocialNavigation>(), "m_friendsButton", friendsTab.GetComponent<Image>());

            // Leaderboard and the league panel.
            GameObject leaderboards = Screen(menuObject, "m_leaderboards", typeof(Leaderboard));
            Make("league", leaderboards.transform, typeof(League));
            LeaderboardItem item = Asset<LeaderboardItem>(Node("LeaderboardItem", typeof(LeaderboardItem)));
            item.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 80);
            Set(leaderboards.GetComponent<Leaderboard>(), "m_itemPrefab", item);

            // Profile: portrait, title, level and experience; stats and achievements.
            GameObject profileScreen = Screen(menuObject, "m_profile", typeof(UI.ProfileNavigation));
            UI.ProfileNavigation navigation = profileScreen.GetComponent<UI.ProfileNavigation>();
            Profile profile = Make<Profile>("profile", profileScreen.transform);
            Set(profile, "m_maleSprites", Sprites("male", 6));
            Set(profile, "m_femaleSprites", Sprites("female", 6));
            // The gender choice the profile opens while none is set: a preview per gender, then confirm.
            ConfirmGender gender = Make<ConfirmGender>("gender", profile.transform);
            Button("male", gender.transform, () => gender.SetPreviewGender(PlayerData.Genders.Male));
            Button("female", gender.transform, () => gender.SetPreviewGender(PlayerData.Genders.Female));
            Set(gender, "m_button", Button("confirm", gender.transform, gender.Confirm));
            Set(gender, "m_panel", gender.gameObject);
            Set(profile, "m_panel", gender.gameObject);
            gender.gameObject.SetActive(false);
            GameObject stats = Make("stats", profileScreen.transform, typeof(UI.ProfileStats), typeof(UI.AchievementView));
            GameObject achievement = Row("achievement", stats.transform, "Title", "Desc");
            achievement.SetActive(true);
            Set(stats.GetComponent<UI.AchievementView>(), "m_achievementTemplate", achievement.GetComponent<RectTransform>());
            Set(navigation, "m_profileButton", Button("profileTab", profileScreen.transform, navigation.GoToProfile).GetComponent<Image>());
            Set(navigation, "m_statsButton", Button("statsTab", profileScreen.transform, navigation.GoToStats).GetComponent<Image>());

            // Options: sound, expert module view, the health grid, credits and the social account.
            GameObject optionsScreen = Screen(menuObject, "m_options", typeof(Options));
            Options options = optionsScreen.GetComponent<Options>();
            Toggle sound = Make<Toggle>("sound", optionsScreen.transform);
            sound.onValueChanged.AddListener(on => options.ToggleSound());
            Set(options, "m_soundToggle", sound);
            Toggle expert = Make<Toggle>("expertView", optionsScreen.transform);
            expert.onValueChanged.AddListener(on => options.ToggleExpertModuleView());
            Set(options, "m_expertToggle", expert);
            HealthToggle health = Make<HealthToggle>("healthGrid", optionsScreen.transform);
            health.gameObject.AddComponent<Button>().onClick.AddListener(health.Toggle);
            Button("credits", optionsScreen.transform, options.ShowCredits);
            Button("facebook", optionsScreen.transform, options.ConnectToFB);
            Credits credits = Asset<Credits>(Node("Credits", typeof(Credits), Node("stop", typeof(Image), typeof(Button)), Node("close", typeof(Image), typeof(Button))));
            OnPress(credits, "stop", credits.StopScrolling);
            OnPress(credits, "close", credits.Close);
            Set(options, "m_creditsPopup", credits);

            // The menu bar: currencies, the shop button and the daily quest card.
            // It goes on the sliding bar at the top (see ShipyardScreen).
            GameObject bar = Screen(menuObject, "m_menuBar", typeof(CurrencyBar), typeof(DailyQuest));
            DailyQuest daily = bar.GetComponent<DailyQuest>();
            Button("daily", bar.transform, daily.Toggle);
            DailyCompletePopup dailyPopup = Asset<DailyCompletePopup>(Node("DailyCompletePopup", typeof(DailyCompletePopup),
                Node("m_experienceCounter", typeof(ExperienceCounter)), Node("ok", typeof(Image), typeof(Button))));
            ExperienceCounter counter = dailyPopup.transform.Find("m_experienceCounter").GetComponent<ExperienceCounter>();
            Set(dailyPopup, "m_experienceCounter", counter);
            // A level-up shows the ship it unlocks with the battle result's popup, which its ok closes.
            Set(counter, "m_blueprintUnlockPopupPrefab", Resources.Load<BlueprintUnlockPopup>("Prefabs/BlueprintUnlockPopup"));
            OnPress(dailyPopup, "ok", dailyPopup.Close);
            Set(daily, "m_dailyPopup", dailyPopup);
            // The blocker over the screens is off until the daily reward turns it on.
            GameObject blocker = Make("m_uiBlocker", bar.transform);
            blocker.SetActive(false);
            Set(daily, "m_uiBlocker", blocker);
            Set(daily, "m_openAmount", 0f);
            Set(daily, "m_closedAmount", -300f);

            // Battles fought while away: a summary, then a row per battle.
            RetentionDetailPopup details = Asset<RetentionDetailPopup>(Node("RetentionDetailPopup", typeof(RetentionDetailPopup),
                Node("m_element", typeof(Image), typeof(Animator), Node("EnemyName", typeof(Text)), Node("EnemyShip", typeof(Text)),
                    Node("PlayerName", typeof(Text)), Node("PlayerShip", typeof(Text)), Node("Win", Node("SoftGain", typeof(Text)))),
                Node("close", typeof(Image), typeof(Button))));
            Set(details, "m_element", details.transform.Find("m_element").gameObject);
            Set(details, "m_winColor", Color.green);
            Set(details, "m_loseColor", Color.red);
            OnPress(details, "close", details.Close);
            RetentionPopup retention = Asset<RetentionPopup>(Node("RetentionPopup", typeof(RetentionPopup),
                Node("details", typeof(Image), typeof(Button)), Node("close", typeof(Image), typeof(Button))));
            Set(retention, "m_retentionDetailPopupPrefab", details);
            OnPress(retention, "details", retention.ShowDetails);
            OnPress(retention, "close", retention.Close);
            Set(menu, "m_retentionPopupPrefab", retention);

            AfterWire(() => OnClick(bar.GetComponent<CurrencyBar>(), "m_shopButton", menu.GoToShop));
        }

        /// <summary>
        /// The persistent popups of the store and of the achievements, on the popup canvas: the shop
        /// (a buy button per bundle; the not-enough-hard popup leads to it) and the achievement popup
        /// that shows for a few seconds.
        /// </summary>
        private static void StorePopups(GameObject popups)
        {
            PopupManager manager = popups.GetComponent<PopupManager>();
            HardCurrencyGainPopup gain = Asset<HardCurrencyGainPopup>(Node("HardCurrencyGainPopup", typeof(HardCurrencyGainPopup)));
            Set(gain, "m_timer", 3f);
            List<JObject> buttons = s_bundles.Select(id => Node(id, typeof(Image), typeof(Button), typeof(ShopButton))).ToList();
            buttons.Add(Node("close", typeof(Image), typeof(Button)));
            ShopPopup shop = Asset<ShopPopup>(Node("ShopPopup", new object[] { typeof(ShopPopup) }.Concat(buttons).ToArray()));
            MethodInfo buy = typeof(Scenes).GetMethod(nameof(BuyBundle), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (ShopButton b in shop.GetComponentsInChildren<ShopButton>(true))
            {
                b.id = b.name;
                // The button's call BuyPackage(id), bound to its own ShopButton so that it follows each copy.
                b.GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), b, buy));
            }
            OnPress(shop, "close", shop.Close);
            Set(shop, "m_bundles", s_bundles.ToList());
            Set(shop, "m_bundleIcons", Sprites("bundle", s_bundles.Length).ToList());
            Set(shop, "m_hardGainPopup", gain);
            Set(manager, "m_shopPopupPrefab", shop);

            AchievementPopup achievement = Asset<AchievementPopup>(Node("AchievementPopup", typeof(Animator), typeof(AchievementPopup)));
            // The clip the popup plays on entry ends by removing it.
            Animations(achievement.GetComponent<Animator>(), ("", 3f, "DestroyThis"));
            Set(popups.AddComponent<AchievementPopupper>(), "m_popupPrefab", achievement);
        }

        private static void BuyBundle(ShopButton button)
        {
            button.GetComponentInParent<ShopPopup>().BuyPackage(button.id);
        }

        /// <summary>
        /// An inactive list row (a template) with a text child per name.
        /// </summary>
        private static GameObject Row(string name, Transform parent, params string[] texts)
        {
            GameObject row = Make(name, parent, typeof(Image));
            row.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
            foreach (string text in texts)
            {
                Make(text, row.transform, typeof(Text));
            }
            row.SetActive(false);
            return row;
        }

        private static Sprite[] Sprites(string name, int count)
        {
            return Enumerable.Range(0, count).Select(i => (Sprite)EngineHost.CreatePlaceholder(typeof(Sprite), name + i)).ToArray();
        }

        /// <summary>
        /// A prefab node: parts are component types and child nodes.
        /// </summary>
        private static JObject Node(string name, params object[] parts)
        {
            return new JObject
            {
                ["name"] = name,
                ["components"] = new JArray(new[] { typeof(RectTransform) }.Concat(parts.OfType<Type>()).Select(t => new JObject { ["type"] = t.FullName })),
                ["children"] = new JArray(parts.OfType<JObject>())
            };
        }

        /// <summary>
        /// A hidden prefab asset built from the node, its remaining references wired.
        /// </summary>
        private static T Asset<T>(JObject node) where T : Component
        {
            T asset = EngineHost.BuildAsset(node).GetComponent<T>();
            AfterWire(() => Wire(asset.gameObject));
            return asset;
        }
    }
}
