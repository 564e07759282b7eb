using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Data
{
    /// <summary>
    /// Every ship blueprint the game knows, read at start from the JSON files in
    /// Resources/Blueprints (one per blueprint) and ordered by required level.
    /// </summary>
    public class BlueprintDatabase : BehaviourSingleton<BlueprintDatabase>
    {
        private const string RESOURCE_FOLDER = "Blueprints";

        private List<Blueprint> m_values = new List<Blueprint>();
        private readonly Dictionary<string, Blueprint> m_byName = new Dictionary<string, Blueprint>();

        /// <summary>
        /// The shared list; callers may reorder it.
        /// </summary>
        public List<Blueprint> values
        {
            get { return m_values; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_isDestroyed)
            {
                return;
            }
            foreach (TextAsset asset in Resources.LoadAll<TextAsset>(RESOURCE_FOLDER))
            {
                Blueprint blueprint = Blueprint.FromJson(asset.text);
                m_values.Add(blueprint);
                m_byName[blueprint.name] = blueprint;
            }
            m_values.Sort((a, b) => a.requiredLevel != b.requiredLevel ? a.requiredLevel.CompareTo(b.requiredLevel) : a.cost.CompareTo(b.cost));
        }

        /// <summary>
        /// The blueprint with this name, or null (with a warning) when there is none.
        /// </summary>
        public Blueprint GetBlueprint(string name)
        {
            Blueprint blueprint;
            if (name != null && m_byName.TryGetValue(name, out blueprint))
            {
                return blueprint;
            }
            Debug.LogWarning("BlueprintDatabase: unknown blueprint " + name);
            return null;
        }

        public string LocalizedCategoryName(Blueprint.ShipCategory category)
        {
            if (category == Blueprint.ShipCategory.Hidden)
            {
                return string.Empty;
            }
            return BehaviourSingleton<Localizer>.Instance.Convert("%SHIPCLASS_" + category.ToString().ToUpperInvariant() + "%");
        }
    }
}
