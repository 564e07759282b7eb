using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The start: does the engine's part. It builds the scenes' root objects with the game's own
    /// components, runs the frames and shows what the player sees. It holds no game logic.
    ///
    /// Usage: Host [--server URL] [--data FOLDER] [--verbose] [--selftest]
    ///             [--scene BlueprintEditor [--blueprint NAME]] (the developers' blueprint editor)
    /// Then one action a line on standard input:
    ///   press NAME          press the active button (or toggle) of that name
    ///   type NAME TEXT      enter text into the active input field of that name
    ///   drag X1 Y1 X2 Y2 [HOLD]  drag the pointer from one screen point to another (held HOLD seconds first)
    ///   key KEY             press a key (Escape, Space, Alpha1 .. Alpha5)
    ///   click X Y [right]   click a screen point (with the right button)
    ///   point X Y           move the pointer to a screen point
    ///   wait SECONDS        let the game run (it takes as long: the frames keep to the clock)
    ///   pause SECONDS       put the game in the background that long, then back (the device's home button)
    ///   show                print the screen again
    ///   quit
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "shipgame");
            string scene = "LoadAssets";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--selftest")
                {
                    return RunSelfTest();
                }
                if (args[i] == "--verbose")
                {
                    EngineHost.Verbose = true;
                }
                else if (args[i] == "--server" && i + 1 < args.Length)
                {
                    Scenes.ServerUrl = args[++i];
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--scene" && i + 1 < args.Length)
                {
                    scene = args[++i];
                }
                else if (args[i] == "--blueprint" && i + 1 < args.Length)
                {
                    Scenes.EditedBlueprint = args[++i];
                }
            }
            if (RunSelfTest() != 0)
            {
                return 1;
            }
            // The frames keep to the clock, as on a device: `wait 60` takes a minute.
            EngineHost.PassRealTime = seconds => System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            Start(data, scene);
            EngineHost.RunSeconds(5f);
            Console.WriteLine(View.Describe());
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line);
                Console.WriteLine(Act(line));
                Console.WriteLine(View.Describe());
            }
            Data.Blueprint edited = Scenes.EditorBlueprint();
            EngineHost.SendApplicationQuit();
            if (edited != null)
            {
                // The editor hands back the blueprint it edited, in its file format.
                Console.WriteLine(edited.ToJson());
            }
            return 0;
        }

        /// <summary>
        /// Starts the game as the engine would: the first scene, then frames on demand.
        /// </summary>
        public static void Start(string dataFolder, string scene = "LoadAssets")
        {
            EngineHost.Reset();
            // A start is a new process: no event listener of an earlier run is left.
            foreach (Type e in typeof(EventManager).Assembly.GetTypes().Where(t => typeof(EventManager.IEvent).IsAssignableFrom(t) && !t.ContainsGenericParameters))
            {
                typeof(EventManager).GetNestedType("EventMethodListener`1", BindingFlags.NonPublic).MakeGenericType(e).GetField("method").SetValue(null, null);
            }
            Directory.CreateDirectory(dataFolder);
            EngineHost.PersistentDataPath = dataFolder;
            EngineHost.SceneBuilder = Scenes.Build;
            UnityEngine.EventSystems.EventSystem.Cover = View.Cover;
            Application.LoadLevel(scene);
            EngineHost.Frame();
        }

        /// <summary>
        /// Carries out one action of the player and lets the game answer it.
        /// </summary>
        public static string Act(string line)
        {
            string[] p = line.Trim().Split(' ');
            string result = "ok";
            switch (p[0])
            {
                case "press":
                    Selectable s = View.Tappable(p[1]);
                    bool pressed = s is Button b ? b.Press() : s is Toggle toggle && toggle.Press();
                    result = pressed ? "pressed " + p[1] : s == null && (View.Button(p[1]) ?? (Selectable)View.Toggle(p[1])) != null
                        ? "covered by " + View.Cover().name + ": " + p[1] : "no such button: " + p[1];
                    break;
                case "type":
                    InputField f = EngineHost.All<InputField>().FirstOrDefault(x => x.name == p[1] && x.gameObject.activeInHierarchy);
                    result = f != null && f.EnterText(string.Join(" ", p.Skip(2))) ? "typed" : "no such field: " + p[1];
                    break;
                case "drag":
                    Drag(new Vector2(Num(p[1]), Num(p[2])), new Vector2(Num(p[3]), Num(p[4])), p.Length > 5 ? Num(p[5]) : 0f);
                    break;
                case "key":
                    InputHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1]));
                    break;
                case "click":
                case "point":
                    Vector2 at = new Vector2(Num(p[1]), Num(p[2]));
                    int button = p.Length > 3 && p[3] == "right" ? 1 : 0;
                    InputHost.SetMouseButton(button, at, p[0] == "click");
                    EngineHost.Frame();
                    InputHost.SetMouseButton(button, at, false);
                    break;
                case "pause":
                    EngineHost.SendApplicationPause(true);
                    EngineHost.PassRealTime?.Invoke(Num(p[1]));
                    EngineHost.SendApplicationPause(false);
                    break;
                case "wait":
                    EngineHost.RunSeconds(Num(p[1]));
                    return result;
                case "show":
                    return result;
                case "objects":
                    return string.Join("\n", EngineHost.Objects.Where(g => g.transform.parent == null)
                        .Select(g => g.name + (g.activeSelf ? "" : " (inactive)") + ": " + string.Join(", ", g.GetComponents<Component>().Select(c => c.GetType().Name))));
                default:
                    return "unknown action: " + p[0];
            }
            EngineHost.RunSeconds(2f);
            return result;
        }

        /// <summary>
        /// Presses the pointer at one point, holds it there two frames and hold seconds more, moves it to the
        /// other in ten frames and lets go.
        /// </summary>
        public static void Drag(Vector2 from, Vector2 to, float hold = 0f)
        {
            InputHost.SetMouse(from, true);
            EngineHost.RunFrames(2);
            if (hold > 0f)
            {
                EngineHost.RunSeconds(hold);
            }
            for (int i = 1; i <= 10; i++)
            {
                InputHost.SetMouse(Vector2.Lerp(from, to, i / 10f), true);
                EngineHost.Frame();
            }
            InputHost.SetMouse(to, false);
            EngineHost.RunFrames(2);
        }

        private static float Num(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a scene holding the UnitTests component and runs frames: its Start runs the event
        /// bus self-test. Gives 1 when that throws.
        /// </summary>
        public static int RunSelfTest()
        {
            EngineHost.Reset();
            bool throws = EngineHost.ThrowExceptions;
            EngineHost.ThrowExceptions = true;
            try
            {
                new GameObject("UnitTests").AddComponent<UnitTests>();
                EngineHost.RunFrames(2);
                Console.WriteLine("Self-test: event bus ok");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Self-test failed: " + (e.InnerException ?? e).Message);
                return 1;
            }
            finally
            {
                EngineHost.ThrowExceptions = throws;
            }
        }
    }
}
