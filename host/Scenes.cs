using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    /// <summary>
    /// Builds each scene's root objects as the engine would load them from the scene files.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The game server the ServerManager talks to.</summary>
        public static string ServerUrl = "http://localhost:8888";

        public static void Build(string scene)
        {
            switch (scene)
            {
                case "LoadAssets":
                    LoadAssets();
                    break;
                case "IntroScene":
                    IntroScene();
                    break;
                case "PlayerMenu":
                    PlayerMenu();
                    break;
                default:
                    throw new ArgumentException("No such scene: " + scene);
            }
        }

        private static void Activate(params GameObject[] roots)
        {
            foreach (GameObject go in roots)
            {
                Wire(go);
            }
            foreach (GameObject go in roots)
            {
                go.SetActive(true);
            }
        }

        private static GameObject Canvas(string name)
        {
            GameObject canvas = Make(name, null, typeof(Canvas));
            return canvas;
        }

        /// <summary>
        /// The landing screen: Facebook or guest, then the intro's texts, one tap at a time.
        /// </summary>
        private static void IntroScene()
        {
            GameObject canvas = Canvas("Intro");
            GameObject intro = Make("IntroAnimator", canvas.transform, typeof(IntroAnimator), typeof(Animator));
            IntroAnimator animator = intro.GetComponent<IntroAnimator>();
            Animations(intro.GetComponent<Animator>(), ("IntroStart", 1f, "AnimateFirstText"), ("IntroContinueZoom", 1f, "AnimateSecondText"),
                ("IntroContinueStation", 1f, null), ("IntroStationText", 1f, "AnimateThirdText"));
            Set(animator, "m_animator", intro.GetComponent<Animator>());
            Button("facebook", canvas.transform, animator.LoginFB);
            Button("guest", canvas.transform, animator.LoginGuest);
            Button("tap", intro.transform, animator.ContinueIntro);
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Intro);
            Activate(canvas, music);
        }

        private static GameObject Camera(params Type[] components)
        {
            GameObject camera = Make("Main Camera", null, new[] { typeof(Camera) }.Concat(components).ToArray());
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;
            camera.transform.position = new Vector3(0, 0, -10);
            return camera;
        }

        private static GameObject Screen(GameObject menu, string field, params Type[] components)
        {
            GameObject screen = Make(field, menu.transform, components);
            UI.PlayerMenu owner = menu.GetComponent<UI.PlayerMenu>();
            Type type = field == "m_shipyard" ? typeof(UI.ShipyardUI) : typeof(GameObject);
            Set(owner, field, type == typeof(GameObject) ? (object)screen : screen.GetComponent(type));
            return screen;
        }

        /// <summary>
        /// The main menu: the shipyard and the other screens, the menu bar with the currencies.
        /// </summary>
        private static void PlayerMenu()
        {
            GameObject camera = Camera(typeof(BuildCamera), typeof(BuildCameraController));
            GameObject uiCamera = Make("UI Camera", null, typeof(Camera));
            GameObject canvas = Canvas("Menu");
            GameObject menuObject = Make("PlayerMenu", canvas.transform, typeof(UI.PlayerMenu));
            UI.PlayerMenu menu = menuObject.GetComponent<UI.PlayerMenu>();
            Screen(menuObject, "m_shipyard", typeof(UI.ShipyardUI), typeof(ModulePicker), typeof(UI.ModuleUIHandler),
                typeof(BuildCostPanel), typeof(BuildHelper), typeof(PowerMeter), typeof(HelpModuleDrag), typeof(FTFHighlighter), typeof(MouseOverFix));
            Screen(menuObject, "m_techTree", typeof(UI.TechTree.TechTree));
            Screen(menuObject, "m_social", typeof(SocialNavigation), typeof(FriendsList));
            Screen(menuObject, "m_leaderboards", typeof(League));
            Screen(menuObject, "m_profile", typeof(UI.ProfileNavigation), typeof(Profile), typeof(UI.ProfileStats));
            Screen(menuObject, "m_options", typeof(Options));
            Screen(menuObject, "m_ffa", typeof(FFASetup));
            Screen(menuObject, "m_ffaBattle");
            Screen(menuObject, "m_menuBar", typeof(CurrencyBar), typeof(DailyQuest));
            GameObject modPanel = Make("m_modPanel", menuObject.transform.Find("m_shipyard"), typeof(UI.ModUI));
            Set(menuObject.transform.Find("m_shipyard").GetComponent<UI.ShipyardUI>(), "m_modPanel", modPanel);
            Set(menuObject.transform.Find("m_shipyard").GetComponent<UI.ShipyardUI>(), "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));
            Make("DoorOpener", canvas.transform, typeof(DoorOpener));
            GameObject music = Make("Music", null, typeof(Unibill.Demo.MusicStarter));
            Set(music.GetComponent<Unibill.Demo.MusicStarter>(), "m_musicType", Audio.AudioManager.Music.Menu);
            Wire(canvas);
            OnClick(menu, "m_profileButton", menu.GoToProfile);
            OnClick(menu, "m_shipyardButton", menu.GoToShipyard);
            OnClick(menu, "m_socialButton", menu.GoToSocial);
            OnClick(menu, "m_leaderboardButton", menu.GoToLeaderboards);
            OnClick(menu, "m_teachTreeButton", menu.GoToTechTree);
            OnClick(menu, "m_techTreeButton", menu.GoToTechTree);
            OnClick(menu, "m_optionsButton", menu.GoToOptions);
            OnClick(menu, "m_ffaButton", menu.GoToFFA);
            Activate(camera, uiCamera, canvas, music);
        }

        /// <summary>
        /// The first scene: the persistent managers.
        /// </summary>
        private static void LoadAssets()
        {
            GameObject camera = Make("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;

            GameObject settings = Make("Settings", null, typeof(Settings));
            Settings settingsValues = settings.GetComponent<Settings>();
            settingsValues.applicationVersionHACK = "1.1.0";
            settingsValues.leagueLogos = Enumerable.Range(1, 9).Select(i => "League" + i).ToArray();
            settingsValues.leagueIcons = settingsValues.leagueLogos.Select(n => (Sprite)EngineHost.CreatePlaceholder(typeof(Sprite), n)).ToArray();
            GameObject localizer = Make("Localizer", null, typeof(Utils.Localizer));
            GameObject achievements = Make("Achievements", null, typeof(Achievements));
            GameObject flow = Make("FirstTimeFlow", null, typeof(FirstTimeFlow));
            Set(flow.GetComponent<FirstTimeFlow>(), "m_enemyShips", Resources.LoadAll<TextAsset>("EnemyShips"));
            GameObject modules = Make("ModuleDatabase", null, typeof(Data.ModuleDatabase));
            Set(modules.GetComponent<Data.ModuleDatabase>(), "m_values",
                Resources.LoadAll<GameObject>("Modules").Select(g => g.GetComponent<ShipBuilding.Modules.Module>()).ToList());
            GameObject blueprints = Make("BlueprintDatabase", null, typeof(Data.BlueprintDatabase));
            GameObject audio = Make("Audio", null, typeof(Audio.AudioManager), typeof(Audio.UIAudio));
            GameObject services = Make("Services", null, typeof(AnalyticsManager), typeof(Biller), typeof(BundleLoadTest), typeof(Cheats), typeof(TuneScript));

            GameObject popups = Canvas("Popups");
            PopupManager popupManager = popups.AddComponent<PopupManager>();
            GameObject loading = Make("m_loadingPopup", popups.transform, typeof(Popup));
            Set(popupManager, "m_loadingPopup", loading.GetComponent<Popup>());

            GameObject doorsCanvas = Canvas("Doors");
            Doors doors = doorsCanvas.AddComponent<Doors>();
            doorsCanvas.AddComponent<DoorAnimatorCallback>();
            Animator doorAnimator = doorsCanvas.AddComponent<Animator>();
            Animations(doorAnimator, ("DoorsClose", 0.5f, "OnClose"), ("DoorsOpen", 0.5f, "OnOpen"));
            Set(doors, "m_animator", doorAnimator);
            Set(doors, "m_tips", new List<string> { "%TIP_1%", "%TIP_2%", "%TIP_3%" });

            GameObject shipyard = Make("Shipyard", null, typeof(Shipyard));
            GameObject battle = Make("BattleManager", null, typeof(BattleManager));
            Set(battle.GetComponent<BattleManager>(), "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));
            Set(battle.GetComponent<BattleManager>(), "m_resultPopupPrefab", Resources.Load<BattleResultPopup>("Prefabs/BattleResultPopup"));
            GameObject server = Make("ServerManager", null, typeof(ServerManager));
            Set(server.GetComponent<ServerManager>(), "m_serverPath", ServerUrl);

            Activate(camera, settings, localizer, achievements, flow, modules, blueprints, audio, services, popups, doorsCanvas, shipyard, battle, server);
        }
    }
}
