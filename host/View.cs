using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the player sees: the active screen's texts and buttons, then each popup.
    /// </summary>
    public static class View
    {
        public static string Describe()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== " + Application.loadedLevelName + " ==");
            if (Application.loadedLevelName == "BlueprintEditor")
            {
                sb.Append(Scenes.DescribeEditor());
            }
            sb.Append(Scenes.DescribeBuild());
            sb.Append(Scenes.DescribeBattle());
            sb.Append(Guides());
            Transform popups = PopupRoot();
            foreach (GameObject root in EngineHost.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                UI.Doors doors = root.GetComponent<UI.Doors>();
                if (root.transform == popups || (doors != null && doors.IsOpen()))
                {
                    continue;
                }
                Append(sb, root.transform, "");
            }
            if (popups != null)
            {
                foreach (Transform popup in popups)
                {
                    if (popup.gameObject.activeInHierarchy)
                    {
                        sb.AppendLine("-- popup " + popup.name + " --");
                        Append(sb, popup, "  ");
                    }
                }
            }
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, Transform root, string indent)
        {
            foreach (Text t in root.GetComponentsInChildren<Text>(false))
            {
                if (!string.IsNullOrEmpty(t.text))
                {
                    sb.AppendLine(indent + t.name + ": " + t.text.Replace("\n", " / "));
                }
            }
            List<string> buttons = root.GetComponentsInChildren<Button>(false).Where(b => b.interactable).Select(b => b.name).ToList();
            if (buttons.Count > 0)
            {
                sb.AppendLine(indent + "[buttons] " + string.Join(", ", buttons));
            }
            List<string> fields = root.GetComponentsInChildren<InputField>(false).Select(f => f.name + " \"" + f.text + "\"").ToList();
            if (fields.Count > 0)
            {
                sb.AppendLine(indent + "[fields] " + string.Join(", ", fields));
            }
            List<string> toggles = root.GetComponentsInChildren<Toggle>(false).Where(t => t.interactable).Select(t => t.name + (t.isOn ? " on" : " off")).ToList();
            if (toggles.Count > 0)
            {
                sb.AppendLine(indent + "[toggles] " + string.Join(", ", toggles));
            }
        }

        /// <summary>
        /// The tutorial's pointers: its hand where it is seen now (it pulses at a spot, or moves from a
        /// module to a cell), and the highlighter's glow over a button.
        /// </summary>
        private static string Guides()
        {
            StringBuilder sb = new StringBuilder();
            foreach (HelpModuleDrag help in EngineHost.All<HelpModuleDrag>())
            {
                GameObject hand = (GameObject)Wiring.Get(help, "m_gameObject");
                if (hand != null && hand.activeInHierarchy && ((Image)Wiring.Get(help, "m_image")).color.a > 0f)
                {
                    sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "the tutorial's hand at {0:0} {1:0}", hand.transform.position.x, hand.transform.position.y));
                }
            }
            FTFHighlighter highlighter = FTFHighlighter.Instance;
            string glow = highlighter != null && highlighter.isActiveAndEnabled ? (string)Wiring.Get(Wiring.Get(highlighter, "m_animator"), "m_state") : "";
            if (glow.StartsWith("Highlight"))
            {
                sb.AppendLine("the tutorial's highlight: " + glow);
            }
            return sb.ToString();
        }

        private static Transform PopupRoot()
        {
            UI.Popup.PopupManager manager = UI.Popup.PopupManager.Instance;
            return manager != null ? manager.transform : null;
        }

        /// <summary>
        /// The active text of that name, or null.
        /// </summary>
        public static string Text(string name)
        {
            Text t = EngineHost.All<Text>().FirstOrDefault(x => x.name == name && x.gameObject.activeInHierarchy);
            return t != null ? t.text : null;
        }

        /// <summary>
        /// What lies over the screen and takes a tap wherever it falls, as the game lays it out: the topmost open
        /// popup with its background (the popup canvas lies over the screens, a later popup over an earlier one;
        /// the tutorial's speech boxes have none), else the daily quest's blocker while it is on; or null.
        /// </summary>
        public static GameObject Cover()
        {
            Transform popups = PopupRoot();
            for (int i = popups != null ? popups.childCount - 1 : -1; i >= 0; i--)
            {
                Transform popup = popups.GetChild(i);
                if (popup.gameObject.activeInHierarchy && popup.GetComponent<UI.Popup.Popup>() != null && popup.GetComponent<UI.Popup.TutorialPopup>() == null)
                {
                    return popup.gameObject;
                }
            }
            return EngineHost.All<DailyQuest>().Select(d => Wiring.Get(d, "m_uiBlocker") as GameObject).FirstOrDefault(b => b != null && b.activeInHierarchy);
        }

        /// <summary>
        /// The active button, else toggle, of that name that a player can tap (nothing covers it), or null.
        /// </summary>
        public static Selectable Tappable(string name)
        {
            GameObject cover = Cover();
            System.Func<Selectable, bool> tappable = x => x.name == name && x.gameObject.activeInHierarchy && (cover == null || x.transform.IsChildOf(cover.transform));
            return (Selectable)EngineHost.All<Button>().LastOrDefault(tappable) ?? EngineHost.All<Toggle>().LastOrDefault(tappable);
        }

        public static Button Button(string name)
        {
            return EngineHost.All<Button>().LastOrDefault(x => x.name == name && x.gameObject.activeInHierarchy);
        }

        public static Toggle Toggle(string name)
        {
            return EngineHost.All<Toggle>().LastOrDefault(x => x.name == name && x.gameObject.activeInHierarchy);
        }
    }
}
