using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The blueprint the BlueprintEditor scene edits (a file of Resources/Blueprints).</summary>
        public static string EditedBlueprint = "Scout";

        /// <summary>
        /// The developers' blueprint editor (started with --scene BlueprintEditor): a cell per grid
        /// position; the number keys pick a cell type, a click paints it, a right click clears it,
        /// space steps the mod number of the cell under the pointer.
        /// </summary>
        private static void BlueprintEditor()
        {
            GameObject camera = Camera();
            Data.Blueprint blueprint = Data.Blueprint.FromJson(Resources.Load<TextAsset>("Blueprints/" + EditedBlueprint).text);
            EditorCell shell = Asset<EditorCell>(Node("EditorCell", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(EditorCell),
                Node("m_modNumberText", typeof(TextMesh))));
            Set(shell, "m_modNumberText", shell.GetComponentInChildren<TextMesh>());
            Set(shell, "m_shipCellPrefab", Resources.Load<ShipBuilding.Modules.ShipBuildCell>("Prefabs/BuildCell"));
            GameObject editor = Make("BlueprintEditor", null, typeof(BlueprintUIHandler));
            Set(editor.GetComponent<BlueprintUIHandler>(), "m_editGrid", blueprint);
            Set(editor.GetComponent<BlueprintUIHandler>(), "m_emptyShell", shell);
            Activate(camera, editor);
        }

        /// <summary>
        /// The blueprint being edited, in its file format; null outside the editor.
        /// </summary>
        public static Data.Blueprint EditorBlueprint()
        {
            BlueprintUIHandler handler = UnityEngine.Object.FindObjectOfType<BlueprintUIHandler>();
            return handler != null ? (Data.Blueprint)Get(handler, "m_editGrid") : null;
        }

        /// <summary>
        /// What the editor shows: its help line, the selection, the size, the grid and where its cells are.
        /// </summary>
        public static string DescribeEditor()
        {
            BlueprintUIHandler handler = UnityEngine.Object.FindObjectOfType<BlueprintUIHandler>();
            JObject data = JObject.Parse(EditorBlueprint().ToJson());
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("1 = Internal 2 = External 3 = Engine 4 = Internal/External 5 = Internal/Engine");
            sb.AppendLine("Selected: " + Get(handler, "m_selectedFlags") + "  Size: " + Get(handler, "m_count"));
            sb.AppendLine("grid (top row first; . none I X E B=IX N=IE Y=XE A=all) | mod numbers");
            JArray mods = (JArray)data["modGrid"];
            int row = 0;
            foreach (JToken cells in data["grid"])
            {
                sb.AppendLine("  " + cells + " | " + mods[row++]);
            }
            UnityEngine.Camera view = UnityEngine.Camera.main;
            Vector3 origin = view.WorldToScreenPoint(Vector3.zero);
            float step = view.WorldToScreenPoint(new Vector3(1.3f, 0f, 0f)).x - origin.x;
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "cell x,y (from the bottom left) is at screen {0:0} + {2:0.#}*x, {1:0} + {2:0.#}*y", origin.x, origin.y, step));
            return sb.ToString();
        }
    }
}
