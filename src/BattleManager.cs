using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Data;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using Utils;

/// <summary>
/// Runs league battles. The shipyard calls GoToBattle; in the battle scene RerollManager sends
/// StartBattleEvent with both sides' slot data. The ships are built from it and left to fight on
/// their own (Ship, its movement states and its modules do the fighting). A side loses when all
/// its ships are destroyed or the player forfeits; if both sides have lost their guns, or the
/// battle runs too long, the side with the larger share of its hit points left wins. The replay
/// goes to the server for verification and the rewards to the result popup. Persistent, because
/// the player menu reads the outcome of the last battle.
/// </summary>
public class BattleManager : BehaviourSingleton<BattleManager>
{
    public const string BATTLE_SCENE = "Battle";
    private const string MENU_SCENE = "PlayerMenu";
    private const float INTRO_TIME = 4f;

    public class StartBattleEvent : EventManager.IEvent
    {
        public Shipyard.SlotData playerData;
        public Shipyard.SlotData enemyData;
        public int rerolls;
    }

    private enum State
    {
        Idle,
        Intro,
        Fighting,
        Ending,
        Result
    }

    [SerializeField] private Ship m_shipPrefab;
    [SerializeField] private BattleResultPopup m_resultPopupPrefab;
    [SerializeField] private SellShipAfterBattlePopup m_sellShipPopupPrefab;
    [Tooltip("Distance between the two main ships at the start; larger ships start further apart")]
    [SerializeField] private float m_spawnDistance = 40f;
    [Tooltip("Seconds between the end of the fight and the result popup")]
    [SerializeField] private float m_resultDelay = 3f;
    [Tooltip("After this many seconds the side with more of its hit points left wins")]
    [SerializeField] private float m_maxBattleTime = 300f;

    private State m_state = State.Idle;
    private int m_battleSlot;
    private bool m_isPracticeMatch;
    private string m_enemyName = string.Empty;
    private float m_dmgMultiplier = 1f;
    private bool m_paused;

    // A side's list is the enemy list of every ship on the other side (their modules share it),
    // so removing a destroyed ship makes the other side turn to the next one.
    private List<Ship> m_allShips = new List<Ship>();
    private List<Ship> m_playerShips = new List<Ship>();
    private List<Ship> m_enemyShips = new List<Ship>();
    private readonly HashSet<Ship> m_gunless = new HashSet<Ship>();

    private Shipyard.SlotData m_enemyData;
    private BattleRecorder m_recorder;
    private bool m_fakeResults;
    private float m_timer;
    private float m_battleTime;
    private float m_playerStartHealth;
    private float m_enemyStartHealth;
    private string m_heroWeapon = string.Empty;
    private string m_enemyWeapon = string.Empty;
    private ModuleCategories m_enemyWeaponCategory;

    private bool m_playerWonLastMatch;
    private ServerManager.BattleRewardEvent m_reward;

    private int m_canSellSlot;
    private bool m_canSellLastShip;
    private bool m_shipEmptied;
    private int m_shipSellHardReward;
    private int m_hardFromEmptying;
    private bool m_waitingForMenu;

    public int battleSlot { get { return m_battleSlot; } }
    public bool isPracticeMatch { get { return m_isPracticeMatch; } }
    public string enemyName { get { return m_enemyName; } }
    /// <summary>Scales all module and shield damage; grows during sudden death.</summary>
    public float dmgMultiplier { get { return m_dmgMultiplier; } }
    public bool isPaused { get { return m_paused; } }
    public bool PlayerWonLastMatch { get { return m_playerWonLastMatch; } }
    public int canSellSlot { get { return m_canSellSlot; } }
    public bool canSellLastShip { get { return m_canSellLastShip; } set { m_canSellLastShip = value; } }
    public bool shipEmptied { get { return m_shipEmptied; } set { m_shipEmptied = value; } }

    protected override void Awake()
    {
        base.Awake();
        if (m_isDestroyed)
        {
            return;
        }
        EventManager.Attach<StartBattleEvent>(OnStartBattle);
        EventManager.Attach<Doors.SceneChangedEvent>(OnSceneChanged);
    }

    private void OnDestroy()
    {
        if (m_isDestroyed)
        {
            return;
        }
        EventManager.Detach<StartBattleEvent>(OnStartBattle);
        EventManager.Detach<Doors.SceneChangedEvent>(OnSceneChanged);
        EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);
    }

    /// <summary>
    /// Goes to the battle scene to fight with the ship in the given shipyard slot.
    /// </summary>
    public void GoToBattle(int slot, bool practice)
    {
        m_battleSlot = slot;
        m_isPracticeMatch = practice;
        Doors.Instance.CloseAndChangeScene(BATTLE_SCENE);
    }

    #region Setup

    private void OnStartBattle(StartBattleEvent e)
    {
        // RerollManager guards against a double send, but a battle in progress is never restarted.
        if (m_state == State.Intro || m_state == State.Fighting || m_state == State.Ending)
        {
            return;
        }

        ResetBattle();
        m_enemyData = e.enemyData;

        FirstTimeFlow.FlowData flow = FirstTimeFlow.Instance.data;
        m_fakeResults = flow.fakeBattleResults;
        // Tutorial opponents get a name from the list of opponents met before.
        if (flow.fakeEnemy || string.IsNullOrEmpty(e.enemyData.playerName))
        {
            m_enemyName = PlayerData.GetEnemyName();
        }
        else
        {
            m_enemyName = e.enemyData.playerName;
            PlayerData.InsertEnemyName(m_enemyName);
        }
        DebugWrapper.Log("Battle with slot " + m_battleSlot + " against " + m_enemyName + " after " + e.rerolls + " rerolls");

        // The pre-battle screen leaves its preview of the opponent behind.
        foreach (Ship leftover in FindObjectsOfType<Ship>())
        {
            Destroy(leftover.gameObject);
        }

        BuildSide(e.playerData, ShipSide.Hero, m_playerShips);
        BuildSide(e.enemyData, ShipSide.Enemy, m_enemyShips);
        PlaceShips();
        foreach (Ship s in m_playerShips)
        {
            s.SetEnemies(m_enemyShips);
        }
        foreach (Ship s in m_enemyShips)
        {
            s.SetEnemies(m_playerShips);
        }

        Ship player = m_playerShips[0];
        Ship enemy = m_enemyShips[0];
        m_recorder = new BattleRecorder(player.blueprintId, enemy.blueprintId);
        m_recorder.SetStartValues(Sum(m_playerShips, s => s.GetDPS()), Sum(m_enemyShips, s => s.GetDPS()),
            Sum(m_playerShips, s => s.GetSpeed()), Sum(m_enemyShips, s => s.GetSpeed()),
            (long)Sum(m_playerShips, s => s.GetMass()), (long)Sum(m_enemyShips, s => s.GetMass()),
            (long)Sum(m_playerShips, s => s.GetHP()), (long)Sum(m_enemyShips, s => s.GetHP()),
            (int)Sum(m_enemyShips, s => s.GetRealCellCount));

        if (BattleCameraController.Instance != null)
        {
            BattleCameraController.Instance.SetTargets(m_allShips);
        }
        if (DurabilityBar.Instance != null)
        {
            DurabilityBar.Instance.SetSegments(player.durability, Shipyard.Instance.GetDurability(m_battleSlot));
        }

        m_timer = 0f;
        if (BattleIntro.Instance != null)
        {
            BattleIntro.Instance.Init(enemy.blueprintId, enemy.blueprintId, player.blueprintId, player.blueprintId, m_enemyName, PlayerData.nickname);
            m_timer = INTRO_TIME;
        }

        Doors.Instance.Open();
        m_state = State.Intro;
    }

    private void ResetBattle()
    {
        if (m_recorder != null)
        {
            m_recorder.DetachEventListeners();
            m_recorder = null;
        }
        EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);

        m_allShips = new List<Ship>();
        m_playerShips = new List<Ship>();
        m_enemyShips = new List<Ship>();
        m_gunless.Clear();
        m_paused = false;
        m_dmgMultiplier = 1f;
        m_heroWeapon = string.Empty;
        m_enemyWeapon = string.Empty;
        m_enemyWeaponCategory = ModuleCategories.Engine;
        m_reward = null;
        m_canSellLastShip = false;
        m_shipEmptied = false;
        m_waitingForMenu = false;
    }

    /// <summary>
    /// The main ship, then as many copies of the support ship as its blueprint carries.
    /// </summary>
    private void BuildSide(Shipyard.SlotData data, int side, List<Ship> ships)
    {
        Ship main = SpawnShip(data.main, data.mods, side, false);
        ships.Add(main);

        if (!string.IsNullOrEmpty(data.support) && main.hasSupport)
        {
            int count = BlueprintDatabase.Instance.GetBlueprint(main.blueprintId).supportShipCount;
            for (int i = 0; i < count; i++)
            {
                ships.Add(SpawnShip(data.support, 0, side, true));
            }
        }
    }

    private Ship SpawnShip(string saveData, int mods, int side, bool support)
    {
        Ship ship = Instantiate(m_shipPrefab);
        // The side is known before loading because the outline colour is chosen while the
        // graphics load; the main player's power meter is filled while the modules load.
        ship.side = side;
        ship.mods = mods;
        ship.isSupport = support;
        ship.isMainPlayer = side == ShipSide.Hero && !support;
        ship.isBeingBuilt = false;
        ship.LoadData(saveData, true);
        m_allShips.Add(ship);
        return ship;
    }

    /// <summary>
    /// The player's side below, facing up; the enemy above, facing down. Support ships line up
    /// beside their main ship, alternating right and left.
    /// </summary>
    private void PlaceShips()
    {
        Ship player = m_playerShips[0];
        Ship enemy = m_enemyShips[0];
        float distance = Mathf.Max(m_spawnDistance, (player.gridSize.magnitude + enemy.gridSize.magnitude) * 0.5f + 5f);
        PlaceSide(m_playerShips, -distance * 0.5f, 0f);
        PlaceSide(m_enemyShips, distance * 0.5f, 180f);
    }

    private static void PlaceSide(List<Ship> ships, float y, float angle)
    {
        Ship main = ships[0];
        main.transform.position = new Vector3(0f, y, 0f);
        main.transform.rotation = Quaternion.Euler(0f, 0f, angle);

        float right = main.gridSize.x * 0.5f;
        float left = right;
        for (int i = 1; i < ships.Count; i++)
        {
            Ship support = ships[i];
            float width = support.gridSize.x;
            float x;
            if (i % 2 == 1)
            {
                x = right + 2f + width * 0.5f;
                right += 2f + width;
            }
            else
            {
                x = -(left + 2f + width * 0.5f);
                left += 2f + width;
            }
            support.transform.position = new Vector3(x, y, 0f);
            support.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }
    }

    #endregion

    #region Fight

    private void Update()
    {
        switch (m_state)
        {
            case State.Intro:
                m_timer -= Time.deltaTime;
                if (m_timer <= 0f)
                {
                    BeginFight();
                }
                break;

            case State.Fighting:
                if (!m_paused)
                {
                    UpdateFight(Time.deltaTime);
                }
                break;

            case State.Ending:
                m_timer -= Time.deltaTime;
                if (m_timer <= 0f && m_reward != null)
                {
                    ShowResult();
                }
                break;
        }
    }

    private void BeginFight()
    {
        foreach (Ship s in m_playerShips)
        {
            s.StartBattle(ShipSide.Hero);
        }
        foreach (Ship s in m_enemyShips)
        {
            s.StartBattle(ShipSide.Enemy);
        }

        // Taken after StartBattle, which applies the league bonus and fills every module's health.
        m_playerStartHealth = Sum(m_playerShips, Health);
        m_enemyStartHealth = Sum(m_enemyShips, Health);
        m_battleTime = 0f;
        m_dmgMultiplier = 1f;
        m_state = State.Fighting;

        FirstTimeFlow.FlowData flow = FirstTimeFlow.Instance.data;
        if (flow.OnBattleStart != null)
        {
            flow.OnBattleStart();
        }
    }

    private void UpdateFight(float dt)
    {
        m_battleTime += dt;

        // Sudden death: after the configured time every hit gets stronger by the configured
        // amount per second.
        Settings settings = Settings.Instance;
        if (m_battleTime > settings.suddenStartTimer)
        {
            m_dmgMultiplier += settings.suddenDpsIncrease * dt;
        }

        bool stalemate = AllGunless(m_playerShips) && AllGunless(m_enemyShips);
        if (stalemate || m_battleTime >= m_maxBattleTime)
        {
            EndBattle(HealthShare(m_playerShips, m_playerStartHealth) > HealthShare(m_enemyShips, m_enemyStartHealth));
        }
    }

    private bool AllGunless(List<Ship> ships)
    {
        foreach (Ship s in ships)
        {
            if (!m_gunless.Contains(s))
            {
                return false;
            }
        }
        return true;
    }

    private static float HealthShare(List<Ship> ships, float startHealth)
    {
        return startHealth > 0f ? Sum(ships, Health) / startHealth : 0f;
    }

    /// <summary>Health left in the ship's working modules.</summary>
    private static float Health(Ship ship)
    {
        float health = 0f;
        foreach (Module m in ship.GetComponentsInChildren<Module>())
        {
            health += Mathf.Max(0f, m.health);
        }
        return health;
    }

    private static float Sum(List<Ship> ships, Func<Ship, float> value)
    {
        float total = 0f;
        foreach (Ship s in ships)
        {
            total += value(s);
        }
        return total;
    }

    /// <summary>
    /// A ship has lost its last module. The side left without ships loses.
    /// </summary>
    public void ShipDestroyed(Ship ship)
    {
        if (m_state != State.Intro && m_state != State.Fighting)
        {
            return;
        }

        m_playerShips.Remove(ship);
        m_enemyShips.Remove(ship);
        m_gunless.Remove(ship);

        if (m_playerShips.Count == 0)
        {
            EndBattle(false);
        }
        else if (m_enemyShips.Count == 0)
        {
            EndBattle(true);
        }
    }

    /// <summary>
    /// A ship that had guns has lost the last one; when no ship on either side can shoot, the
    /// fight is decided by the hit points left.
    /// </summary>
    public void GunsDestroyed(Ship ship)
    {
        if (m_allShips.Contains(ship))
        {
            m_gunless.Add(ship);
        }
    }

    /// <summary>
    /// Remembers the weapon that hit last on each side, for the killing blow on the result popup.
    /// </summary>
    public void LastDamageDone(Module weapon)
    {
        if (weapon == null)
        {
            return;
        }

        if (weapon.side == ShipSide.Hero)
        {
            m_heroWeapon = weapon.moduleName;
        }
        else
        {
            m_enemyWeapon = weapon.moduleName;
            m_enemyWeaponCategory = weapon.category;
        }
    }

    public void Forfeit()
    {
        if (m_state == State.Intro || m_state == State.Fighting)
        {
            EndBattle(false);
        }
    }

    /// <summary>
    /// Freezes the fight (the tutorial explains the health grid meanwhile): ships stop, their
    /// modules stop firing and projectiles hold still.
    /// </summary>
    public void PauseBattle()
    {
        if (m_state != State.Fighting || m_paused)
        {
            return;
        }

        m_paused = true;
        foreach (Ship s in m_allShips)
        {
            if (s != null)
            {
                s.StopShip();
                s.enabled = false;
            }
        }
    }

    public void ContinueBattle()
    {
        if (!m_paused)
        {
            return;
        }

        m_paused = false;
        foreach (Ship s in m_allShips)
        {
            if (s != null)
            {
                s.enabled = true;
                s.RestartShip();
            }
        }
    }

    #endregion

    #region Result

    private void EndBattle(bool playerWon)
    {
        ContinueBattle();
        m_state = State.Ending;
        m_timer = m_resultDelay;
        m_playerWonLastMatch = playerWon;

        foreach (Ship s in m_allShips)
        {
            if (s != null)
            {
                s.isGameOver = true;
            }
        }

        m_recorder.GameEnd(playerWon);
        m_recorder.DetachEventListeners();
        string replay = m_recorder.GetReplay();

        if (m_fakeResults)
        {
            // Tutorial battles are not verified; their rewards come from the tutorial step.
            FirstTimeFlow.FlowData flow = FirstTimeFlow.Instance.data;
            m_reward = new ServerManager.BattleRewardEvent();
            m_reward.softGain = flow.battleSoftGain;
            m_reward.hardGain = flow.battleHardGain;
            m_reward.experienceGain = flow.battleExpGain;
            m_reward.rating = PlayerData.rating;
            m_reward.enemyRating = m_enemyData.rating;
        }
        else
        {
            EventManager.Attach<ServerManager.BattleRewardEvent>(OnBattleReward);
            ServerManager.Instance.CashRewardForBattle(replay);
        }
    }

    private void OnBattleReward(ServerManager.BattleRewardEvent e)
    {
        EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);
        if (e.error || e.cheater)
        {
            m_state = State.Result;
            PopupManager.Instance.ShowOkPopup("%ERROR_UNEXPECTED%", "%ERROR_UNEXPECTED_MESSAGE%", "%OK%", () => ExitBattle(true));
            return;
        }
        m_reward = e;
    }

    private void ShowResult()
    {
        m_state = State.Result;
        ServerManager.BattleRewardEvent reward = m_reward;
        bool won = m_playerWonLastMatch;

        int level = PlayerData.playerLevel;
        long experience = PlayerData.playerExperience;
        int soft = PlayerData.softCurrency;
        int hard = PlayerData.hardCurrency;
        int rating = PlayerData.rating;
        int newRating = m_isPracticeMatch ? rating : reward.rating;

        string weapon = won ? m_heroWeapon : m_enemyWeapon;
        string killBlow = string.IsNullOrEmpty(weapon) ? string.Empty : Localizer.Instance.Convert(weapon);
        string tip = null;
        if (!won && TipManager.Instance != null)
        {
            tip = TipManager.Instance.GetTip(TipCategory(m_enemyWeaponCategory));
        }

        BattleResultPopup popup = Instantiate(m_resultPopupPrefab);
        popup.SetStats(won, m_enemyName, killBlow, level, experience, reward.experienceGain, soft, hard, reward.softGain, reward.hardGain, rating, newRating, reward.enemyRating, tip);

        // The popup counts up from the values before the battle; the gains are booked now. A
        // tutorial battle pays into the tutorial's statistics (PlayerData's currency and level
        // setters write the real values).
        if (m_fakeResults)
        {
            FirstTimeFlow flow = FirstTimeFlow.Instance;
            long required = Settings.Instance.GetXPRequirementForLevel(level + 1);
            bool levelUp = experience + reward.experienceGain >= required;
            flow.fakeSoft = soft + reward.softGain;
            flow.fakeHard = hard + reward.hardGain;
            flow.fakeLevel = levelUp ? level + 1 : level;
            flow.fakeExperience = experience + reward.experienceGain - (levelUp ? required : 0);
            return;
        }
        PlayerData.softCurrency = soft + reward.softGain;
        PlayerData.hardCurrency = hard + reward.hardGain;
        if (reward.experienceGain > 0)
        {
            PlayerData.AddExperience(reward.experienceGain);
        }
        PlayerData.rating = newRating;

        if (!m_isPracticeMatch)
        {
            if (won)
            {
                PlayerData.wins++;
            }
            else
            {
                PlayerData.losses++;
            }

            Settings settings = Settings.Instance;
            int loss = won ? settings.durabilityLossOnWin : settings.durabilityLossOnLoss;
            int durability = Shipyard.Instance.GetDurability(m_battleSlot);
            Shipyard.Instance.SetDurability(m_battleSlot, Mathf.Max(0, durability - loss));
        }

        // What the server says about the ship, shown once the player is back in the menu.
        m_canSellSlot = m_battleSlot;
        m_canSellLastShip = !won && reward.canSellShip;
        m_shipSellHardReward = reward.shipSellHardReward;
        m_shipEmptied = reward.shipEmptied;
        m_hardFromEmptying = reward.hardFromEmptying;
        Shipyard.Instance.SetSlotSell(reward.sellOk, m_battleSlot);
    }

    /// <summary>
    /// Tips exist for the three weapon families; anything else gets a general tip.
    /// </summary>
    private static ModuleCategories TipCategory(ModuleCategories category)
    {
        if (category == ModuleCategories.Ballistic || category == ModuleCategories.Missile || category == ModuleCategories.Energy)
        {
            return category;
        }
        return ModuleCategories.Engine;
    }

    /// <summary>
    /// Leaves the battle; with toMenu the doors close and the player menu opens at the battle's
    /// slot (the first-time flow may leave the battle its own way instead).
    /// </summary>
    public void ExitBattle(bool toMenu)
    {
        bool verified = m_state != State.Idle && !m_fakeResults && !m_isPracticeMatch;
        ResetShips();
        m_state = State.Idle;

        if (verified)
        {
            // Durability and repair timers as the server sees them after this battle.
            ServerManager.Instance.FetchTimers();
        }

        if (toMenu)
        {
            m_waitingForMenu = true;
            Doors.Instance.CloseChangeAndOpenSlot(MENU_SCENE, m_battleSlot);
        }
    }

    private void ResetShips()
    {
        m_paused = false;
        m_allShips = new List<Ship>();
        m_playerShips = new List<Ship>();
        m_enemyShips = new List<Ship>();
        m_gunless.Clear();
        m_dmgMultiplier = 1f;
    }

    private void OnSceneChanged(Doors.SceneChangedEvent e)
    {
        if (m_waitingForMenu && e.scene == MENU_SCENE)
        {
            m_waitingForMenu = false;
            StartCoroutine(ShowAfterBattlePopups());
        }
    }

    /// <summary>
    /// An emptied ship is reported first; otherwise a lost ship may be offered for sale. The daily
    /// quest waits until both flags are cleared by the popups.
    /// </summary>
    private IEnumerator ShowAfterBattlePopups()
    {
        // One frame, so the menu's shipyard has started and shows the battle's slot.
        yield return null;

        if (m_shipEmptied)
        {
            m_canSellLastShip = false;
            PopupManager.Instance.ShowShipEmptiedPopup(m_hardFromEmptying, m_battleSlot);
        }
        else if (m_canSellLastShip)
        {
            string blueprintId = BlueprintIdOf(Shipyard.Instance.GetMainShipData(m_canSellSlot));
            Blueprint blueprint = string.IsNullOrEmpty(blueprintId) ? null : BlueprintDatabase.Instance.GetBlueprint(blueprintId);
            if (blueprint == null || m_sellShipPopupPrefab == null)
            {
                m_canSellLastShip = false;
                yield break;
            }

            SellShipAfterBattlePopup popup = PopupManager.Instance.InstantiateCustom(m_sellShipPopupPrefab) as SellShipAfterBattlePopup;
            popup.SetValues(m_shipSellHardReward, Localizer.Instance.Convert(blueprint.bpName), blueprintId);
        }
    }

    private static string BlueprintIdOf(string shipSaveData)
    {
        if (string.IsNullOrEmpty(shipSaveData))
        {
            return null;
        }
        Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(shipSaveData);
        object id;
        return data.TryGetValue("blueprint", out id) ? id as string : null;
    }

    #endregion
}
