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
            List<string> toggles = root.GetComponentsInChildren<Toggle>(false).Where(t => t.interactable).Select(t => t.name + (t.isOn ? " on" : " off")).ToList();
            if (toggles.Count > 0)
            {
                sb.AppendLine(indent + "[toggles] " + string.Join(", ", toggles));
            }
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
