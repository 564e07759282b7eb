/*
 * Holds the game's tuning values, set in the Unity inspector, for ship handling, loot, currency,
 * free-for-all mode, levels and slot prices, plus three player preferences kept in settings.json
 * under the persistent data path. Awake loads those preferences after the base class's Awake,
 * keeps the screen from sleeping and sets a 30 fps target. Pausing or destroying the object writes
 * them back. Lookup helpers turn a level or count into an index into the configured lists,
 * clamping at the ends.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Settings : BehaviourSingleton<Settings>
{
    public bool showDebug = true;
    [Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the \"real\" engine force")]
    public float shipForceCapMassMultiplier = 1.0f;
    [Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the \"real\" engine force")]
    public float shipTurnCapMassMultiplier = 1.0f;
    [Tooltip("How many seconds will it take for ships to reach max velocity")]
    public float shipCapReachSeconds = 1.0f;
    [Tooltip("How many seconds to look into the future when determining turn speed")]
    public float shipTurnAheadSeekTime = .2f;
    [Tooltip("Inside this +/- angle ship will force itself to turn towards the target")]
    public float shipTurnMagnetAngle = 12;
    public float shipSideThrustMultiplier = 0.5f;
    public float shipBackThrustMultiplier = 0.8f;
    public float shipImminentDestructionBaseChange;
    public float shipImminentDestructionMultiplier = 3.0f;
    public float oldModuleSellValueMultiplier = 0.5f;
    public string minimumVersion;
    public bool expertModuleView = false;
    public int activeSeason;
    public int freeSlots;
    public bool showEngineJetsInShipyard;
    public int durabilityLossOnWin;
    public int durabilityLossOnLoss;

    public string[] victoryTexts = new string[] {"Awesome!", "Sweet!",  "Yeah!", "Cool", "Epic!", "Great!" };
    public string[] defeatTexts = new string[] { "Darn it!", "Meh", "Bummer", "This sucks" };
    public float                                lootHardChance;
    public float                                lootSoftChance;
    public float                                lootExpChance;
    public float                                perkBaseChance;
    public float                                perkCumulationChance;
    /// <summary>
    /// Hard currency value for 1 hp
    /// </summary>
    public float                                hardMultiplier;
    /// <summary>
    /// Soft currency value for 1 hp
    /// </summary>
    public float                                softMultiplier;
    /// <summary>
    /// Xp value for 1 hp
    /// </summary>
    public float                                xpMultiplier;

    public float                                ffaPriceMultiplier;
    public long                                 ffaTimer;

    public float ffaRandomAttackBoost;
    public float ffaEnemyExpMulti;
    public float ffaFriendExpMulti;
    public float ffaEnemyHardMulti;
    public float ffaFriendHardMulti;
    public float ffaFlagDmgBonus;
    public float ffaFlagHPBonus;
    public int ffaLevelRequirement = 5;

    /// <summary>
    /// Entry i is the XP needed to reach level i + 2; see GetXPRequirementForLevel.
    /// </summary>
    public List<long> xpLimits = new List<long>();

    public List<LimitationData> rankedLevelLimits = new List<LimitationData>();

    /// <summary>
    /// Indexed by how many levels the player is above a blueprint; see GetBPDiscount.
    /// </summary>
    public List<float> discountsPerLevel = new List<float>();

    public Sprite[] leagueIcons;
    public string[] leagueLogos;

    #region Sound
    /// <summary>
    /// Only these three values are persisted. Newtonsoft leaves the initial values in place for
    /// fields missing from the JSON, so sounds falls back to true.
    /// </summary>
    private class SaveData
    {
        public bool expertModuleView;
        public bool sounds = true;
        public bool gridVisible;
    }
    private bool m_soundEnabled = true;
    /// <summary>
    /// The setter only changes the field; nothing is written to disk until Save runs.
    /// </summary>
    public bool soundEnabled
    {
        get { return m_soundEnabled; }
        set
        {
            m_soundEnabled = value;
        }
    }

    private void OnDestroy()
    {
        Save();
    }

    private void OnApplicationPause()
    {
        Save();
    }

    /// <summary>
    /// Rewrites the whole file each time, and isHealthGridVisible is stored under the name
    /// gridVisible.
    /// </summary>
    private void Save()
    {
        SaveData data = new SaveData();
        data.sounds = soundEnabled;
        data.expertModuleView = expertModuleView;
        data.gridVisible = isHealthGridVisible;
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);

        File.WriteAllText(Application.persistentDataPath + "/settings.json", json);
    }

    /// <summary>
    /// When no file exists, the inspector values of these fields are kept unchanged.
    /// </summary>
    private void Load()
    {
        if (File.Exists(Application.persistentDataPath + "/settings.json"))
        {
            string json = File.ReadAllText(Application.persistentDataPath + "/settings.json");
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveData>(json);
            m_soundEnabled = data.sounds;
            isHealthGridVisible = data.gridVisible;
            expertModuleView = data.expertModuleView;
        }
    }

    /// <summary>
    /// Load runs after base.Awake, so saved preferences replace the inspector values of the three
    /// persisted fields.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Load();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;
    }
    #endregion

    /// <summary>
    /// For example, lvl 1 or lower gives 0 and lvl 2 gives xpLimits[0]. With 10 limits, lvl 12
    /// gives index 10, which is past the end, so it returns long.MaxValue and that level can never
    /// be reached.
    /// </summary>
    internal long GetXPRequirementForLevel(int lvl)
    {
        //lvl 2 is xpLimits[0]
        var index = lvl - 2;

        if(index < 0)
        {
            return 0;
        }

        if(index > xpLimits.Count - 1)
        {
            return long.MaxValue;
        }

        return xpLimits[index];
    }

    /// <summary>
    /// For example, a level 5 player and a level 3 blueprint give a gap of 1 and return
    /// discountsPerLevel[1]. An equal level gives -1 and no discount. Gaps past the end of the list
    /// reuse the last entry, so the list must have at least one entry.
    /// </summary>
    public float GetBPDiscount(int bpLevel)
    {
        var levelGap = PlayerData.playerLevel - bpLevel - 1;

        if(levelGap < 0)
        {
            return 0;
        }
        else
        {
            int index = System.Math.Min(discountsPerLevel.Count-1, levelGap);
            
            return discountsPerLevel[index];
        }
    }

    public int countToRecycle;
    public float recycleRefundChance;

    /// <summary>
    /// For example, with freeSlots 2 and 3 slots unlocked, this returns slotPrices[1]. Counts at or
    /// below freeSlots clamp to slotPrices[0], not to zero. slotPrices must not be empty.
    /// </summary>
    internal int GetNextSlotCost(int slotsUnlocked)
    {
        var slot = Mathf.Clamp(slotsUnlocked - freeSlots, 0, slotPrices.Count - 1);

        return slotPrices[slot];
        
    } 

    public int dailyTaskLimit = 3;
    public List<int> slotPrices = new List<int>();

    public string applicationVersionHACK;

    public float shipTurnCapMassDivider = 50f;

    public float suddenStartTimer;

    public float suddenDpsIncrease;

    public Dictionary<string, int> iaps = new Dictionary<string, int>();

    /// <summary>
    /// Saved and loaded as gridVisible in settings.json.
    /// </summary>
    public bool isHealthGridVisible = true;

}
