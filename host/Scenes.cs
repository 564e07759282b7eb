/*
 * Turns a scene name into that scene's root objects, built in code as the engine would load them.
 * Build picks one builder per name; each builder makes its roots, queues any listener setup that
 * needs wired fields through AfterWire, and ends with Activate. Activate wires every root, runs
 * and clears the queued actions, and only then switches the roots on. So AfterWire calls must come
 * before their scene's Activate, and the static queue is shared by every builder.
 */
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
    public static partial class Scenes
    {
        /// <summary>The game server the ServerManager talks to.</summary>
        public static string ServerUrl = "http://localhost:8888";

        /// <summary>
        /// Program.Start installs this as EngineHost.SceneBuilder, so every Application.LoadLevel
        /// comes through here, including a --scene name typed on the command line.
        /// </summary>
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
                // The battle scene's name comes from BattleManager's constant, so the level that
                // BattleManager loads and this case stay the same.
                case BattleManager.BATTLE_SCENE:
                    Battle();
                    break;
                case "NamePrompt":
                    NamePrompt();
                    break;
                case "BlueprintEditor":
                    BlueprintEditor();
                    break;
                // An unknown name, for example a misspelt --scene, throws rather than loading an
                // empty scene.
                default:
                    throw new ArgumentException("No such scene: " + scene);
            }
        }

        /// <summary>
        /// Filled while a scene is being built and emptied by that scene's Activate. An action
        /// queued without a following Activate would run in the next scene's Activate.
        /// </summary>
        private static readonly List<Action> s_afterWire = new List<Action>();

        /// <summary>
        /// Runs once the scene being built is wired: for listeners on the placeholders.
        /// </summary>
        private static void AfterWire(Action action)
        {
            s_afterWire.Add(action);
        }

        private static void Activate(params GameObject[] roots)
        {
            foreach (GameObject go in roots)
            {
                Wire(go);
            }
            // The loop runs over a copy. An action that queues another action does not change the
            // list being walked, but the new action is removed by the Clear below without ever
            // running.
            foreach (Action action in s_afterWire.ToList())
            {
                action();
            }
            s_afterWire.Clear();
            // Roots are switched on last, after all of them are wired and the queued listeners are
            // added.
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

        private static GameObject Camera(params Type[] components)
        {
            // Camera comes first and the extra types follow. For example, PlayerMenu passes
            // BuildCamera and BuildCameraController, giving Camera, BuildCamera and
            // BuildCameraController.
            GameObject camera = Make("Main Camera", null, new[] { typeof(Camera) }.Concat(components).ToArray());
            // The MainCamera tag is what Camera.main looks for, and DescribeBuild uses Camera.main
            // to map cells to screen points.
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;
            camera.transform.position = new Vector3(0, 0, -10);
            return camera;
        }

        private static GameObject Screen(GameObject menu, string field, params Type[] components)
        {
            GameObject screen = Make(field, menu.transform, components);
            // The PlayerMenu field with the same name as the object is filled with the new screen.
            Fill(menu.GetComponent<UI.PlayerMenu>(), field, screen);
            // In the scene only the shipyard and the menu bar are active; the menu enables another
            // screen when the player opens it.
            screen.SetActive(field == "m_shipyard" || field == "m_menuBar");
            return screen;
        }

        /// <summary>
        /// The first scene: the persistent managers.
        /// </summary>
        private static void LoadAssets()
        {
            // Unlike Camera(), this camera gets no extra components and keeps its default
            // position.
            GameObject camera = Make("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographic = true;

            GameObject settings = Make("Settings", null, typeof(Settings));
            Settings settingsValues = settings.GetComponent<Settings>();
            settingsValues.applicationVersionHACK = "1.1.0";
            // Nine names, League1 to League9. The icons below are one placeholder sprite for each
            // name, in the same order.
            settingsValues.leagueLogos = Enumerable.Range(1, 9).Select(i => "League" + i).ToArray();
            settingsValues.leagueIcons = settingsValues.leagueLogos.Select(n => (Sprite)EngineHost.CreatePlaceholder(typeof(Sprite), n)).ToArray();
            GameObject localizer = Make("Localizer", null, typeof(Utils.Localizer));
            GameObject achievements = Make("Achievements", null, typeof(Achievements));
            GameObject flow = Make("FirstTimeFlow", null, typeof(FirstTimeFlow));
            Set(flow.GetComponent<FirstTimeFlow>(), "m_enemyShips", Resources.LoadAll<TextAsset>("EnemyShips"));
            TutorialPopups(flow.GetComponent<FirstTimeFlow>());
            GameObject modules = Make("ModuleDatabase", null, typeof(Data.ModuleDatabase));
            // Each prefab under Modules contributes its Module component. A prefab without one
            // gives a null entry.
            Set(modules.GetComponent<Data.ModuleDatabase>(), "m_values",
                Resources.LoadAll<GameObject>("Modules").Select(g => g.GetComponent<ShipBuilding.Modules.Module>()).ToList());
            GameObject blueprints = Make("BlueprintDatabase", null, typeof(Data.BlueprintDatabase));
            GameObject audio = Make("Audio", null, typeof(Audio.AudioManager), typeof(Audio.UIAudio));
            GameObject services = Make("Services", null, typeof(AnalyticsManager), typeof(Biller), typeof(BundleLoadTest), typeof(Cheats), typeof(TuneScript));

            GameObject popups = Canvas("Popups");
            PopupManager popupManager = popups.AddComponent<PopupManager>();
            GameObject loading = Make("m_loadingPopup", popups.transform, typeof(Popup));
            // The loading popup is a child of the Popups canvas, not a prefab.
            Set(popupManager, "m_loadingPopup", loading.GetComponent<Popup>());
            TechTreePopups(popupManager);
            StorePopups(popups);
            // The message popups' buttons, as the prefabs' listeners.
            GenericPopup okPopup = Resources.Load<GenericPopup>("Prefabs/GenericPopup");
            okPopup.transform.Find("ok").GetComponent<Button>().onClick.AddListener(okPopup.OnButton);
            YesNoPopup yesNoPopup = Resources.Load<YesNoPopup>("Prefabs/YesNoPopup");
            yesNoPopup.transform.Find("yes").GetComponent<Button>().onClick.AddListener(yesNoPopup.OnYesButton);
            yesNoPopup.transform.Find("no").GetComponent<Button>().onClick.AddListener(yesNoPopup.OnNoButton);
            Set(popupManager, "m_okPopupPrefab", okPopup);
            Set(popupManager, "m_yesNoPopup", yesNoPopup);
            // The rate-game prompt reuses the yes/no prefab, so it uses the same yes and no
            // listeners added above.
            Set(popupManager, "m_rateGamePrefab", yesNoPopup);

            GameObject doorsCanvas = Canvas("Doors");
            Doors doors = doorsCanvas.AddComponent<Doors>();
            // The animator is on the doors' own object, with the callback its clips' events reach: one close, one OnClose.
            Animator doorAnimator = Make("doors", doorsCanvas.transform, typeof(Animator), typeof(DoorAnimatorCallback)).GetComponent<Animator>();
            Animations(doorAnimator, ("DoorsClose", 0.5f, "OnClose"), ("DoorsOpen", 0.5f, "OnOpen"));
            Set(doors, "m_animator", doorAnimator);
            Set(doors, "m_tips", new List<string> { "%TIP_1%", "%TIP_2%", "%TIP_3%" });
            // The tip is a label on the doors: it takes no pointer (open doors are off the screen).
            Text tip = Make<Text>("m_text", doorsCanvas.transform);
            tip.raycastTarget = false;
            Set(doors, "m_text", tip);

            GameObject shipyard = Make("Shipyard", null, typeof(Shipyard));
            GameObject battle = Make("BattleManager", null, typeof(BattleManager));
            BattlePopups(battle.GetComponent<BattleManager>(), popupManager);
            GameObject server = Make("ServerManager", null, typeof(ServerManager));
            // ServerUrl must already hold any --server value, because it is copied here when the
            // scene is built.
            Set(server.GetComponent<ServerManager>(), "m_serverPath", ServerUrl);

            // Every root made in this method is passed here, so all of them are wired and switched
            // on together.
            Activate(camera, settings, localizer, achievements, flow, modules, blueprints, audio, services, popups, doorsCanvas, shipyard, battle, server);
        }
    }
}
