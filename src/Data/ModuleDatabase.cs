/*
 * Holds the module prefabs assigned in the Unity inspector and answers lookups on them: by name,
 * by category flags, and whether the player has something new to unlock. Awake indexes the
 * serialized list into a name-keyed dictionary, which GetModulePrefab reads and
 * ConfigLoader.ApplyConfig uses to overwrite prefab stats. Lookups by name therefore only work
 * after Awake has run. The list itself serves the scans and is handed out through values. Category
 * icons and localization keys come from fixed switch tables, with the armor entry as the fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Data
{
    public class ModuleDatabase : BehaviourSingleton<ModuleDatabase>
    {
        [SerializeField]
        private Sprite m_iconWeapons = null;

        [SerializeField]
        private Sprite m_iconDefense = null;

        [SerializeField]
        private Sprite m_iconSystem = null;

        [SerializeField]
        private Sprite m_iconBallistic = null;

        [SerializeField]
        private Sprite m_iconEnergy = null;

        [SerializeField]
        private Sprite m_iconMissile = null;

        [SerializeField]
        private Sprite m_iconArmor = null;

        [SerializeField]
        private Sprite m_iconShield = null;

        [SerializeField]
        private Sprite m_iconDefenseSystem = null;

        [SerializeField]
        private Sprite m_iconEngine = null;

        [SerializeField]
        private Sprite m_iconPower = null;

        [SerializeField]
        private Sprite m_iconUtility = null;

        [SerializeField]
        private Sprite m_iconSupport = null;

        /// <summary>
        /// Inspector-assigned prefabs whose order is the order values and GetModulesOfCategory
        /// return; no entry may be empty, and each object name must be unique.
        /// </summary>
        [SerializeField]
        private List<ShipBuilding.Modules.Module> m_values = new List<ShipBuilding.Modules.Module>();

        /// <summary>
        /// Filled from m_values in Awake and read by GetModulePrefab and moduleCount.
        /// </summary>
        private readonly Dictionary<string, ShipBuilding.Modules.Module> m_modulePrefabs = new Dictionary<string, ShipBuilding.Modules.Module>();

        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < m_values.Count; i++)
            {
                // Dictionary.Add throws on a repeated name, so two prefabs sharing an object name
                // stop Awake partway and leave the later entries unindexed.
                m_modulePrefabs.Add(m_values[i].name, m_values[i]);
            }
        }

        public ShipBuilding.Modules.Module GetModulePrefab(string id)
        {
            // An unknown id logs a warning and returns null, which callers such as ApplyConfig
            // test for; a null id makes ContainsKey throw ArgumentNullException.
            if (m_modulePrefabs.ContainsKey(id))
            {
                return m_modulePrefabs[id];
            }
            DebugWrapper.LogWarning("No such module in database! ID: " + id);
            return null;
        }

        /// <summary>
        /// Returns the serialized list itself, so callers see, and can alter, the database's own
        /// list.
        /// </summary>
        public List<ShipBuilding.Modules.Module> values
        {
            get
            {
                return m_values;
            }
        }

        /// <summary>
        /// True as soon as one module at or below PlayerData.playerLevel is missing from
        /// PlayerData.techUnlocks, matched by object name. Example: at level 5, a module requiring
        /// level 3 that is not in the list gives true; an empty module list, or one whose reachable
        /// modules are all unlocked, gives false.
        /// </summary>
        public bool HasNewTechAvailable()
        {
            List<string> techUnlocks = PlayerData.techUnlocks;
            foreach (ShipBuilding.Modules.Module current in m_values)
            {
                if (current.requiredPlayerLevel <= PlayerData.playerLevel)
                {
                    if (!techUnlocks.Contains(current.name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Treats categories as bit flags, so a module is included when it shares any bit with the
        /// argument, and a combined argument gathers modules of every category it holds. Returns a
        /// new list, which is empty when nothing matches.
        /// </summary>
        public List<ShipBuilding.Modules.Module> GetModulesOfCategory(ModuleCategories category)
        {
            List<ShipBuilding.Modules.Module> modules = new List<ShipBuilding.Modules.Module>();
            using (List<ShipBuilding.Modules.Module>.Enumerator enumerator = m_values.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ShipBuilding.Modules.Module current = enumerator.Current;
                    if ((current.category & category) > 0)
                    {
                        modules.Add(current);
                    }
                }
            }
            return modules;
        }

        /// <summary>
        /// Counts indexed names rather than list entries, so it reads 0 before Awake.
        /// </summary>
        public int moduleCount
        {
            get
            {
                return m_modulePrefabs.Count;
            }
        }

        /// <summary>
        /// Matches exact values only; a combined flag value or any value without its own case gets
        /// the armor icon.
        /// </summary>
        internal Sprite GetCategorySprite(ModuleCategories category)
        {
            switch (category)
            {
                case ModuleCategories.Weapons:
                    return m_iconWeapons;
                case ModuleCategories.Defense:
                    return m_iconDefense;
                case ModuleCategories.System:
                    return m_iconSystem;
                case ModuleCategories.Ballistic:
                    return m_iconBallistic;
                case ModuleCategories.Energy:
                    return m_iconEnergy;
                case ModuleCategories.Missile:
                    return m_iconMissile;
                case ModuleCategories.Armor:
                    return m_iconArmor;
                case ModuleCategories.Shield:
                    return m_iconShield;
                case ModuleCategories.Engine:
                    return m_iconEngine;
                case ModuleCategories.Power:
                    return m_iconPower;
                case ModuleCategories.Utility:
                    return m_iconUtility;
                case ModuleCategories.Support:
                    return m_iconSupport;
                case ModuleCategories.DefenseSystem:
                    return m_iconDefenseSystem;
                default:
                    return m_iconArmor;
            }
        }

        /// <summary>
        /// Returns localization keys, not text; any value without its own case, combined flags
        /// included, yields the armor key.
        /// </summary>
        internal string GetCategoryName(ModuleCategories category)
        {
            switch (category)
            {
                case ModuleCategories.Weapons:
                    return "%CATEGORY_WEAPONS%";
                case ModuleCategories.Defense:
                    return "%CATEGORY_DEFENSE%";
                case ModuleCategories.System:
                    return "%CATEGORY_SYSTEM%";
                case ModuleCategories.Ballistic:
                    return "%CATEGORY_BALLISTIC%";
                case ModuleCategories.Energy:
                    return "%CATEGORY_ENERGY%";
                case ModuleCategories.Missile:
                    return "%CATEGORY_MISSILE%";
                case ModuleCategories.Armor:
                    return "%CATEGORY_ARMOR%";
                case ModuleCategories.Shield:
                    return "%CATEGORY_SHIELD%";
                case ModuleCategories.Engine:
                    return "%CATEGORY_ENGINE%";
                case ModuleCategories.Power:
                    return "%CATEGORY_POWER%";
                case ModuleCategories.Utility:
                    return "%CATEGORY_UTILITY%";
                case ModuleCategories.Support:
                    return "%CATEGORY_SUPPORT%";
                default:
                    return "%CATEGORY_ARMOR%";
            }
        }

        /// <summary>
        /// Resolves the key through Localizer.Instance, so that singleton must be ready.
        /// </summary>
        internal string GetLocalizedCategoryName(ModuleCategories category)
        {
            return Localizer.Instance.Convert(GetCategoryName(category));
        }
    }
}
