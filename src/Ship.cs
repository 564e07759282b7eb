/*
 * Holds a ship built on a grid of cells laid out from a Blueprint, and runs it both in the
 * shipyard and in battle. In the shipyard, LoadData turns a JSON snapshot into cells through
 * LoadBlueprint and places modules through PlaceModule. PlaceModule keeps the module tracking
 * lists and the power totals up to date, while CanPlace, undo and GetShipSaveData support editing.
 * StartBattle must come after the grid and modules exist: it applies the league bonus and sets up
 * the HUD, physics, movement states and collider. In battle, Update runs the power cycle and
 * health-grid fading, and FixedUpdate steers toward the first enemy, dodges and caps velocity.
 * Damage enters through the Deal* methods, which may divert it to shields, and reaches modules,
 * whose loss ModuleDestroyed records until the ship explodes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using Newtonsoft.Json;
using Utils;
using Data;
using ShipBuilding;
using ShipBuilding.Modules;
using Audio;
using UI;

[Serializable]
public class Ship : MonoBehaviour
{
    #region TEMP

    /// <summary>
    /// Chosen at random in FixedUpdate once the enemy comes within dodge distance; it picks which
    /// perpendicular of the line to the enemy the sideways force pushes along.
    /// </summary>
    private enum DodgeSides
    {
        Left,
        Right
    }

    /// <summary>
    /// Set by ShowGrid and HideGrid even when the object is inactive and no cell changes, so it
    /// records the requested state rather than what is on screen.
    /// </summary>
    private bool m_isGridVisible;

    #endregion

    #region Constants

    /// <summary>
    /// Local z offsets. Cells use CELL_DEPTH in the shipyard, or CELL_DEPTH_BATTLE if
    /// m_battleStarted is already true when LoadBlueprint runs. Modules sit at MODULE_DEPTH added
    /// to their root cell's world position.
    /// </summary>
    const float CELL_DEPTH = -0.2f;
    const float CELL_DEPTH_BATTLE = -1f;
    const float MODULE_DEPTH = -0.3f;
    /// <summary>
    /// Used as the z of mod sprites and as the lower bound of the random depth jitter in Start.
    /// </summary>
    const float SHIP_MOD_Z = -0.1f;

    #endregion

    #region Finals

    private int m_destructionCounter;
    /// <summary>
    /// DoDestructionEffect spawns the final explosion on the first frame after m_isDestroyed and
    /// then sets this; on later frames it only advances m_destructionTimer.
    /// </summary>
    private bool m_isDestroyExploding = false;
    private float m_destructionTimer;
    /// <summary>
    /// Smoothed throttle for the engine jet sprites; UpdateEngineJets eases it toward the requested
    /// throttle.
    /// </summary>
    private float m_engineScale;
    private bool m_isMainPlayer = false;
    /// <summary>
    /// Once set, UpdateImminentDestruction stops rolling, so the chance-based explosion can start
    /// only once.
    /// </summary>
    private bool m_imminentExploded = false;
    /// <summary>
    /// Captured on the first CalculateEnginePower call and never recomputed, so engines lost later
    /// still count toward the totals and only the enabled share shrinks.
    /// </summary>
    private float m_engineTotalForce;
    private float m_engineTotalTurn;
    /// <summary>
    /// Sum of width times height of every engine at the first engine calculation; it is the
    /// denominator of the enabled-engine share.
    /// </summary>
    private int m_totalEngineArea;
    /// <summary>
    /// PlaceModule sets this to true while no gun is present and false once one is. A ship built
    /// without guns therefore never reports gun loss, and one that had guns reports it only once.
    /// </summary>
    private bool m_gunFailureReported = false;
    #endregion

    #region Data

    /// <summary>
    /// Lazily filled by GetRealCellCount; 0 means "not counted yet", so a grid with no filled cells
    /// is counted again on every read.
    /// </summary>
    private int m_realCellCount;
    private Sprite m_sprite;
    private Texture2D m_normalMap;
    private bool m_graphicsLoading = false;
    private bool m_graphicsLoaded = false;
    /// <summary>
    /// True only during the last 0.05 seconds before Warp teleports the ship; Warp clears it.
    /// </summary>
    public bool isWarping = false;
    public bool isBeingBuilt;

    #endregion

    #region Fields

    /// <summary>
    /// Indexed [x, y] with blueprint width by height. The blueprint's flat arrays (grid, modGrid)
    /// use index x + y * width for the same cell.
    /// </summary>
    private ShipCell[,] m_grid;
    [SerializeField]
    List<Ship> m_enemies = new List<Ship>();
    [SerializeField]
    Data.Blueprint m_blueprint;
    [SerializeField]
    ShipCell m_battleCellPrefab;
    [SerializeField]
    ShipCell m_buildCellPrefab;
    [SerializeField]
    Color m_friendGlowColor;
    [SerializeField]
    Color m_enemyGlowColor;
    [SerializeField]
    Color m_yardGlowColor;
    [SerializeField]
    bool m_battleStarted;
    [SerializeField]
    SpriteRenderer m_spriteRenderer;
    [SerializeField]
    GameObject m_offlineEffect;
    [SerializeField]
    private GameObject m_hudOutOfScreenPrefab;
    /// <summary>
    /// Every hit on a module resets m_damageReceivedTimer to this many seconds. While the timer is
    /// positive, UpdateHealthGrid fades the health alpha in.
    /// </summary>
    [SerializeField]
    private float m_healthAlphaFadeDelay = 5f;
    [SerializeField]
    private float m_healthAlphaFadeInSpeed = 2f;
    [SerializeField]
    private float m_healthAlphaFadeOutSpeed = 1f;
    [SerializeField]
    private float m_maxHealthAlpha = 0.8f;
    [SerializeField]
    private List<AudioClip> m_impactSounds;
    /// <summary>
    /// Multiplied by the blueprint height to get the distance to the enemy under which the ship
    /// starts dodging sideways.
    /// </summary>
    [SerializeField]
    private float m_dodgeDistanceMultiplier = 2f;
    [SerializeField]
    private GameObject m_engineJetPrefab;
    [SerializeField]
    private Rigidbody2D m_frontBallast;
    [SerializeField]
    private Rigidbody2D m_rearBallast;

    [SerializeField]
    private GameObject m_loadGraphic;
    [SerializeField]
    private GameObject m_uiPowerParticle;
    [SerializeField]
    private WarpEffect m_warpEffect;
    [SerializeField]
    private AudioClip m_afterBurnerAudioClip;
    [SerializeField]
    private Effect m_destructionExplosion;
    [SerializeField]
    private Effect m_finalDestructionExplosionMedium;
    [SerializeField]
    private Effect m_finalDestructionExplosionLarge;
    [SerializeField]
    private Effect m_finalDestructionExplosionGiant;
    [SerializeField]
    private Effect m_finalDestructionExplosionSmall;
    [SerializeField]
    private AudioClip m_finalDestructionExplosionSound;
    /// <summary>
    /// Current forward force from CalculateEnginePower: a quarter of the total always, plus up to
    /// three quarters scaled by the enabled engine area.
    /// </summary>
    private float m_engineForce;

    #endregion

    #region Runtime Variables

    /// <summary>
    /// Rebuilt on every LoadBlueprint; the old jet objects are destroyed first so reloads do not
    /// stack jets.
    /// </summary>
    List<EngineAnimator> m_engineJets = new List<EngineAnimator>();

    /// <summary>
    /// Sums of the modules' powerUsage and powerGeneration. Add/RemoveModulePower keep them in step
    /// as modules come and go, and CalculatePowerUsage recomputes them from m_modules.
    /// </summary>
    float m_powerUse;
    float m_powerGain;

    /// <summary>
    /// Soft speed cap from CalculateVelocityCaps. FixedUpdate eases the velocity back toward it and
    /// hard-caps at three times its value.
    /// </summary>
    float m_maxVelocity;

    float m_baseHealthAlpha;
    float m_damageReceivedTimer;

    /// <summary>
    /// Starts at 1, so the rigidbody never gets zero mass. SetupBattlePhysics adds the module
    /// masses and then multiplies by shipCapReachSeconds; the dodge force also scales with this
    /// value.
    /// </summary>
    float m_mass = 1f;

    #endregion

    #region Module Tracking

    List<Module> m_modules = new List<Module>();
    List<Gun> m_guns = new List<Gun>();
    List<Engine> m_engines = new List<Engine>();
    /// <summary>
    /// Together with m_hasPower this detects power transitions, so modules are enabled or disabled
    /// once per change rather than every frame.
    /// </summary>
    bool m_hadPower = true;
    bool m_hasPower = true;
    /// <summary>
    /// Makes CalculateEnginePower freeze the engine totals and area on its first call only.
    /// </summary>
    bool m_firstEngineCalculation = true;

    #endregion

    #region Movement Variables

    Rigidbody2D m_rigidbody;

    /// <summary>
    /// Serves as both the physics layer index of the ship and its cells and the bit position of
    /// m_mask.
    /// </summary>
    int m_side;

    /// <summary>
    /// One bit set at position m_side, used to raycast only against this ship's layer.
    /// </summary>
    LayerMask m_mask;

    List<UnityEngine.Vector2> m_collisionPoints = new List<UnityEngine.Vector2>();

    List<ShieldModule> m_shields = new List<ShieldModule>();

    List<WarpEngine> m_warpEngines = new List<WarpEngine>();

    /// <summary>
    /// Seconds left until the next warp; StartBattle and Warp reset it from total slot count and
    /// warp power.
    /// </summary>
    float m_timeToWarp = 5f;

    #endregion

    #region For Undo

    /// <summary>
    /// Ring of up to five JSON snapshots from GetShipSaveData; m_undoIndex is -1 while the ring is
    /// empty.
    /// </summary>
    private List<string> m_undoList = new List<string>();
    private int m_undoIndex = -1;

    #endregion

    #region Movement

    ShipMovementManager m_movementManager;
    /// <summary>
    /// Smallest and largest gun ranges from CalculateMinMaxRanges; the movement states and Warp
    /// read m_maxRange through maxRange.
    /// </summary>
    float m_maxRange;
    float m_minRange;

    /// <summary>
    /// Phase of the power cycle from 0 to 1, advanced over m_powerCycle seconds and wrapped back to
    /// 0 by UpdatePowerLogic.
    /// </summary>
    float m_powerDelta;
    float m_powerCycle = 5f;
    /// <summary>
    /// Upper limit for the health alpha while it decays after the health-grid setting is turned
    /// off; UpdateHealthGrid lowers it toward 0.
    /// </summary>
    float m_trueAlphaMax = 1f;
    /// <summary>
    /// Signed angle in degrees from the ship's up axis to the enemy, set every physics step in
    /// FixedUpdate; positive is counter-clockwise.
    /// </summary>
    float m_relativeAngleToEnemy;
    float m_requestedRelativeTargetAngle;
    float m_newRelativeAngle;
    float m_engineTurn;
    /// <summary>
    /// Turn-rate cap in the same units as Rigidbody2D.angularVelocity; Turn and FixedUpdate compare
    /// angular velocity against it.
    /// </summary>
    float m_maxTurnSpeed;
    float m_currentTurnSpeed;
    bool m_isInRange;
    GameObject m_hudOutOfScreenIndicator;

    /// <summary>
    /// The total is summed in LoadData from every placed module's slotCount, and the destroyed
    /// count grows in ModuleDestroyed. Their ratio drives the imminent-destruction chance, and the
    /// total also sets the warp interval.
    /// </summary>
    int m_destroyedModuleSlotCount;
    int m_totalModuleSlotCount;

    bool m_isSupport;
    bool m_isGameOver = false;

    /// <summary>
    /// Active afterburner boosts. Their bonuses add to a base of 1 in FixedUpdate and Turn, and
    /// UpdateSpeedBoosts removes them when their time runs out.
    /// </summary>
    List<TemporaryBoostData> m_speedBoosts = new List<TemporaryBoostData>();

    List<AfterBurner> m_afterBurners = new List<AfterBurner>();

    bool m_isDestroyed;
    private AudioSource m_engineLoop;
    private DodgeSides m_dodgeSide;
    /// <summary>
    /// Keeps the dodge side fixed while the enemy stays close; it is cleared only once the enemy is
    /// farther than the dodge distance.
    /// </summary>
    private bool m_dodgeSideDecided;
    /// <summary>
    /// Torque per physics step from CalculateVelocityCaps, scaled in Turn by direction, angle and
    /// turn boost.
    /// </summary>
    private float m_torque;
    /// <summary>
    /// Snapshot restored by CancelChanges. LoadData sets it only while it is still null;
    /// SetCurrentAsOriginal and ForceOriginalData replace it.
    /// </summary>
    private string m_originalData;

    #region ================ Subclasses ================
    /// <summary>
    /// Bonuses are fractions added to a multiplier of 1, so two active boosts with movementBonus
    /// 0.5 give a speed multiplier of 2. The duration is counted down in fixed-step seconds.
    /// </summary>
    class TemporaryBoostData
    {
        public float movementBonus;
        public float turnBonus;
        public float duration;
    }

    #endregion
    #endregion

    #region Mods
    List<ShipMod> m_mods = new List<ShipMod>();
    [SerializeField]
    Material m_outlineMaterial;
    /// <summary>
    /// Bit n of each mask stands for blueprint mod n and m_mods entry n. Cells in the blueprint's
    /// modGrid hold a mask of the mods they belong to, and 0 means base hull.
    /// </summary>
    private int m_modMask;
    private int m_modPreviewMask;
    private int m_modHighlightMask;
    [SerializeField]
    ShipMod m_shipModPrefab;
    [SerializeField]
    Transform m_cellContainer;
    #endregion

    #region Battle Logic

    /// <summary>
    /// Each call replaces the movement manager. States are keyed by an angle band and a distance
    /// band, and each ends when its predicate holds. All predicates share one random maxTime, so
    /// the ship's rhythm differs from ship to ship but stays fixed for this manager.
    /// </summary>
    private void AddMovements()
    {
        float closeRange = m_spriteRenderer.bounds.size.y / 2f;

        // Add some random movement
        m_movementManager = new ShipMovementManager();
        // For example, maxTime 5 ends ForwardTurnToEnemy after 2 seconds, StopTurnToEnemy after
        // 1.5 and BackwardTurnToEnemy after 1.25, unless their angle or distance conditions fire
        // first.
        float maxTime = Random.Range(4f, 6f);

        // The state ranges 0 to 90 and 90 to 180 are angles to the enemy, with distance
        // bounds after them. Distances of up to half the sprite height count as too close, and the
        // ship backs off.
        m_movementManager.AddState(0, 90, closeRange, float.MaxValue, new ForwardTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.relativeAngleToTarget > 90f || d.time > maxTime * 0.4f));
        m_movementManager.AddState(0, 90, closeRange, float.MaxValue, new ForwardStrafeTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.relativeAngleToTarget > 90f || d.time > maxTime * 0.4f));
        m_movementManager.AddState(0, 90, closeRange, float.MaxValue, new StopTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.time > maxTime * 0.3f || d.distanceToTarget < closeRange));
        m_movementManager.AddState(0, 90, closeRange, float.MaxValue, new BackwardTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.time > maxTime * 0.25f || !d.owner.isInRange));
        // This is the only state in the 0 to 90 band for distances under closeRange; the ship
        // drives away until the enemy is farther than half the sprite height.
        m_movementManager.AddState(0, 90, 0f, closeRange, new ForwardAwayFromEnemy(null, (ShipMovementState.CompletionEvalData d) => d.distanceToTarget > closeRange));

        // With the enemy behind (90 to 180 degrees), the ship drifts while turning until the enemy
        // is within 8 degrees of ahead or no gun is in range.
        m_movementManager.AddState(90, 180, closeRange, float.MaxValue, new DriftTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.relativeAngleToTarget < 8f || !d.owner.isInRange));
        m_movementManager.AddState(90, 180, closeRange, float.MaxValue, new ForwardAwayFromEnemy(null, (ShipMovementState.CompletionEvalData d) => d.time > maxTime || d.relativeAngleToTarget < 15f || d.distanceToTarget > d.owner.maxRange));
        m_movementManager.AddState(90, 180, closeRange, float.MaxValue, new BackwardTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.time > maxTime * 0.25f || !d.owner.isInRange));
        m_movementManager.AddState(90, 180, closeRange, float.MaxValue, new ForwardTurnToEnemy(null, (ShipMovementState.CompletionEvalData d) => d.relativeAngleToTarget < 85f || d.time > maxTime * 0.4f));
    }

    public int GetBlueprintSize()
    {
        return m_blueprint.size;
    }

    // Use this for initialization
    void Start()
    {
        // Random z jitter between -0.1 and 0.1 so that ships standing at the same spot get
        // slightly different depths.
        transform.position += new Vector3(0, 0, Random.Range(SHIP_MOD_Z, 0.1f));
        CalculateMinMaxRanges();

        AddMovements();
    }

    /// <summary>
    /// Scans only modules that are guns. With no guns the result stays min 50 and max 0; with gun
    /// ranges 8 and 12 it gives min 8 and max 12. A single gun with range 60 gives min 50 and max
    /// 60, since min only goes down.
    /// </summary>
    private void CalculateMinMaxRanges()
    {
        float max = 0;
        float min = 50;
        foreach (Module m in m_modules)
        {
            if (m is Gun)
            {
                float range = (m as Gun).range;
                if (range > max)
                {
                    max = range;
                }
                if (range < min)
                {
                    min = range;
                }
            }
        }
        m_minRange = min;
        m_maxRange = max;
    }

    public int side
    {
        get
        {
            return m_side;
        }
        set
        {
            m_side = value;
        }
    }

    public LayerMask mask
    {
        get
        {
            return m_mask;
        }
    }

    public void StartBattle(int side)
    {
        // The offline effect scales with grid height, for example height 15 gives scale 1.5.
        float scale = gridSize.y / 10f;
        m_offlineEffect.transform.localScale = new Vector3(scale, scale, scale);

        int warpPower = 0;
        foreach (WarpEngine we in m_warpEngines)
        {
            warpPower += we.warpPower;
        }
        // For example, 40 module slots and total warp power 10 give 5 + 4 = 9 seconds plus a
        // random 0 to 2. With no warp engines the float division is by zero, but UpdateWarp only
        // runs when warp engines exist.
        m_timeToWarp = 5f + (float)m_totalModuleSlotCount / (float)warpPower;
        m_timeToWarp += Random.Range(0f, 2f);



        m_battleStarted = true;
        m_side = side;
        // For example, side 9 gives 2^9 = 512, the bit for physics layer 9, which matches the
        // layer set on the ship next.
        m_mask = (int)(Mathf.Pow(2, m_side));
        gameObject.layer = m_side;

        // Apply level bonus
        float levelBonus = 1f;
        // Only the hero side gets a bonus. The loop walks league entries from the last index down
        // and takes the first whose minRating the player's rating reaches; a damageAndHealthBonus
        // of 0.1 then multiplies module health and gun damage by 1.1.
        if (m_side == ShipSide.Hero)
        {
            for (int i = PlayerData.leagueData.Count - 1; i >= 0; i--)
            {
                if (PlayerData.leagueData[i].minRating <= PlayerData.rating)
                {
                    levelBonus += PlayerData.leagueData[i].damageAndHealthBonus;
                    break;
                }
            }
        }

        // Every cell gets the side and the layer, including empty ones, so raycasts with m_mask
        // can hit any part of the hull.
        int gridWidth = m_grid.GetLength(0);
        int gridHeight = m_grid.GetLength(1);
        for (int i = 0; i < gridWidth; ++i)
        {
            for (int j = 0; j < gridHeight; ++j)
            {
                m_grid[i, j].SetSide(m_side);

                Module m = m_grid[i, j].GetModule();
                m_grid[i, j].gameObject.layer = side;
                // Once per module, at its root cell; a module covers several cells.
                if (m != null && m.cell == m_grid[i, j])
                {
                    m.maxHealth *= levelBonus;
                    Gun gun = m as Gun;
                    if (gun != null)
                        gun.damage *= levelBonus;
                    m.StartBattle(m_enemies);
                    m.SetSide(m_side);
                }
            }
        }

        // Order matters: physics needs m_modules and m_engines to compute mass and engine force,
        // and colliders are built after the layer is set so they share it.
        SetupBattleHud();
        SetupBattlePhysics();
        AddMovements();
        SetupBattleColliders();
        SetUIPowerPercentage();
        SetupWarpEffect();
    }

    /// <summary>
    /// The effect stays active only when the ship has warp engines. It is sized from the
    /// blueprint's minimum size and killed so it starts idle.
    /// </summary>
    private void SetupWarpEffect()
    {
        m_warpEffect.gameObject.SetActive(m_warpEngines.Count > 0);
        m_warpEffect.SetSize(MinSize);
        m_warpEffect.Kill();
    }

    /// <summary>
    /// CalculateEnginePower and CalculateVelocityCaps run on the summed mass before it is
    /// multiplied by shipCapReachSeconds; the scaled mass then goes to the rigidbody. For example,
    /// modules of mass 3 and 5 give 1 + 8 = 9, and with shipCapReachSeconds 2 the rigidbody mass is
    /// 18.
    /// </summary>
    void SetupBattlePhysics()
    {
        for (int i = 0; i < m_modules.Count; i++)
        {
            m_mass += m_modules[i].mass;
        }

        CalculateEnginePower(); // Figure out how much forward and turning force the ship has
        CalculateVelocityCaps(); // Using the force, we can now calculate a velocity cap.

        m_mass *= Settings.Instance.shipCapReachSeconds;

        m_rigidbody = gameObject.GetComponent<Rigidbody2D>();
        m_rigidbody.mass = m_mass;
    }

    void SetupBattleColliders()
    {
        // Collision points come in grid units from the bottom-left corner. Subtracting half the
        // width and height centres them like the cells laid out in LoadBlueprint: width 6 moves x
        // = 0 to -3.
        m_collisionPoints = m_blueprint.BuildCollisionPointList();
        for (int i = 0; i < m_collisionPoints.Count; i++)
        {
            m_collisionPoints[i] -= new Vector2(m_blueprint.width * 0.5f, m_blueprint.height * 0.5f);
        }

        PolygonCollider2D polygon = gameObject.AddComponent<PolygonCollider2D>();
        Quaternion originalRotation = transform.rotation;
        // Rotation is reset while the points are assigned and restored right after; the points are
        // written in local space.
        transform.rotation = Quaternion.identity;
        polygon.points = m_collisionPoints.ToArray();
        polygon.isTrigger = true;
        transform.rotation = originalRotation;
    }

    /// <summary>
    /// Full recount from m_modules, in contrast to the incremental Add/RemoveModulePower; m_modules
    /// is emptied before CalculatePowerUsage in ClearAllModules, so it yields zero there.
    /// </summary>
    void CalculatePowerUsage()
    {
        m_powerUse = 0;
        m_powerGain = 0;
        for (int i = 0; i < m_modules.Count; i++)
        {
            m_powerGain += m_modules[i].powerGeneration;
            m_powerUse += m_modules[i].powerUsage;
        }
    }

    /// <summary>
    /// Creates one off-screen indicator tinted by side. Only the main player's ship also binds and
    /// initialises the battle health meter.
    /// </summary>
    void SetupBattleHud()
    {
        m_hudOutOfScreenIndicator = Instantiate(m_hudOutOfScreenPrefab);
        m_hudOutOfScreenIndicator.GetComponent<SpriteRenderer>().color = m_side == ShipSide.Hero ? m_friendGlowColor : m_enemyGlowColor;
        if (isMainPlayer)
        {
            BattleHealthMeter.Instance.ship = this;
            BattleHealthMeter.Instance.Init();
        }
    }

    /// <summary>
    /// Passes the absolute enemy angle to every afterburner; each one decides whether to fire.
    /// Every damage entry point calls this first, so taking fire can trigger burners.
    /// </summary>
    public void TryToStartBurners()
    {
        float angle = Mathf.Abs(m_relativeAngleToEnemy);
        for (int i = 0; i < m_afterBurners.Count; i++)
        {
            m_afterBurners[i].TryToActivate(angle);
        }
    }

    /// <summary>
    /// Plays the afterburner sound and queues a boost; FixedUpdate reads the list and
    /// UpdateSpeedBoosts expires its entries.
    /// </summary>
    public void AddBurnerBoost(float movementBonus, float turnBonus, float duration)
    {
        AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsGeneric, m_afterBurnerAudioClip, 0f);

        TemporaryBoostData boost = new TemporaryBoostData();
        boost.movementBonus = movementBonus;
        boost.turnBonus = turnBonus;
        boost.duration = duration;
        m_speedBoosts.Add(boost);
    }

    /// <summary>
    /// Works in fixed-step time because it runs from FixedUpdate. Expired entries are gathered
    /// first and removed afterwards, so the index loop never runs over a list that is shrinking.
    /// </summary>
    public void UpdateSpeedBoosts()
    {
        List<TemporaryBoostData> expired = new List<TemporaryBoostData>();

        for (int i = 0; i < m_speedBoosts.Count; i++)
        {
            m_speedBoosts[i].duration -= Time.fixedDeltaTime;
            if (m_speedBoosts[i].duration <= 0)
            {
                expired.Add(m_speedBoosts[i]);
            }
        }

        for (int i = 0; i < expired.Count; i++)
        {
            m_speedBoosts.Remove(expired[i]);
        }
    }

    public void DealAoeDamageAt(float dmg, IntVector2 pos, int radius)
    {
        TryToStartBurners();
        AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsImpact, m_impactSounds, 0f);
        // The square is clamped to the grid. For example, pos (1,1) with radius 2 on a 5 by 4 grid
        // covers x 0 to 3 and y 0 to 3.
        int minX = Mathf.Max(pos.x - radius, 0);
        int minY = Mathf.Max(pos.y - radius, 0);
        int maxX = Mathf.Min(pos.x + radius, m_grid.GetLength(0) - 1);
        int maxY = Mathf.Min(pos.y + radius, m_grid.GetLength(1) - 1);
        for (int ix = minX; ix <= maxX; ix++)
        {
            for (int iy = minY; iy <= maxY; iy++)
            {
                // Each covered cell applies the damage on its own, so a module spanning several
                // cells in the square is hit once per such cell while its health stays above zero.
                Module m = m_grid[ix, iy].GetModule();

                if (m != null && m.health > 0)
                {
                    m.TakeDamage(dmg);
                    FlashModuleCell(m);
                }
            }
        }
    }

    public List<ShipCell> GetCellsInArea(IntVector2 pos, float radius, bool excludeStart = false)
    {
        // Bounds are clamped and floored, but the circle test below decides membership. Only cells
        // holding a module with health above zero are returned, so a multi-cell module can appear
        // more than once.
        int minX = Mathf.FloorToInt(Mathf.Max(pos.x - radius, 0));
        int minY = Mathf.FloorToInt(Mathf.Max(pos.y - radius, 0));
        int maxX = Mathf.FloorToInt(Mathf.Min(pos.x + radius, m_grid.GetLength(0) - 1));
        int maxY = Mathf.FloorToInt(Mathf.Min(pos.y + radius, m_grid.GetLength(1) - 1));
        List<ShipCell> cells = new List<ShipCell>();
        float sqrRad = radius * radius;
        for (int ix = minX; ix <= maxX; ix++)
        {
            for (int iy = minY; iy <= maxY; iy++)
            {
                if (excludeStart)
                {
                    if (ix == pos.x && iy == pos.y)
                    {
                        continue;
                    }
                }

                // The test is strictly less than radius squared. With radius 1.5 (2.25), a
                // diagonal neighbour (distance squared 2) is included, but a cell two steps away
                // in a straight line (4) is not.
                if ((pos - new IntVector2(ix, iy)).sqrMagnitude < sqrRad)
                {
                    Module m = m_grid[ix, iy].GetModule();
                    if (m != null && m.health > 0)
                    {
                        cells.Add(m_grid[ix, iy]);
                    }
                }
            }
        }

        return cells;
    }


    /// <summary>
    /// Bresenham walk over grid cells: the start cell's module is added first, then one cell per
    /// column from start.x up to but not including end.x. Steep lines swap axes so the walk runs
    /// along the longer axis. Modules can repeat, and start and end must lie inside the grid since
    /// nothing clamps them.
    /// </summary>
    public List<Module> GetModulesOnLine(Vector2 start, Vector2 end)
    {
        List<Module> modules = new List<Module>();
        Module m = m_grid[Mathf.FloorToInt(start.x), Mathf.FloorToInt(start.y)].GetModule();
        if (m != null)
        {
            modules.Add(m);
        }
        // Example (0,0) to (4,2): dx 4, dy 2, error starts at 2. Cells visited are (0,0), (1,0),
        // (2,1) and (3,1), because y steps up each time error drops below zero. The end cell (4,2)
        // is not visited.
        bool steep = Mathf.Abs(end.y - start.y) > Mathf.Abs(end.x - start.x);
        if (steep)
        {
            Utils.MathUtil.Swap(ref start.x, ref start.y);
            Utils.MathUtil.Swap(ref end.x, ref end.y);
        }
        if (start.x > end.x)
        {
            Utils.MathUtil.Swap(ref start.x, ref end.x);
            Utils.MathUtil.Swap(ref start.y, ref end.y);
        }
        float dx = end.x - start.x;
        float dy = System.Math.Abs(end.y - start.y);
        float error = dx / 2.0f;
        int ystep = (start.y < end.y) ? 1 : -1;
        int y = (int)start.y;

        int maxX = (int)end.x;
        for (int x = (int)start.x; x < maxX; x++)
        {
            if (steep)
            {
                // In steep mode the walk runs along y, so the grid is indexed [y, x] to turn the
                // swapped coordinates back.
                m = m_grid[y, x].GetModule();
                if (m != null)
                {
                    modules.Add(m);
                }
            }
            else
            {
                m = m_grid[x, y].GetModule();
                if (m != null)
                {
                    modules.Add(m);
                }
            }
            error -= dy;
            if (error < 0)
            {
                y += ystep;
                error += dx;
            }
        }
        return modules;
    }

    public Module FindClosestModule(IntVector2 pos)
    {
        ShipCell result = FindClosestGridCellWithModule(pos);
        if (result != null)
        {
            return result.GetModule();
        }

        return null;
    }

    /// <summary>
    /// Four-way neighbours within the grid, minus any in exclude, shuffled by a comparer that
    /// answers at random.
    /// </summary>
    private List<ShipCell> GetNeighbourCellsRandomOrder(IntVector2 pos, List<ShipCell> exclude = null)
    {
        List<ShipCell> cells = new List<ShipCell>();
        if (pos.x > 0)
        {
            cells.Add(m_grid[pos.x - 1, pos.y]);
        }
        if (pos.y > 0)
        {
            cells.Add(m_grid[pos.x, pos.y - 1]);
        }
        if (pos.x < m_grid.GetLength(0) - 1)
        {
            cells.Add(m_grid[pos.x + 1, pos.y]);
        }
        if (pos.y < m_grid.GetLength(1) - 1)
        {
            cells.Add(m_grid[pos.x, pos.y + 1]);
        }

        if (exclude != null)
        {
            cells.RemoveAll(e => exclude.Contains(e));
        }

        cells.Sort(RandomSort);

        return cells;
    }

    /// <summary>
    /// Never returns 0 and ignores its arguments; it is only a source of random order for
    /// List.Sort.
    /// </summary>
    private int RandomSort(ShipCell x, ShipCell y)
    {
        return Random.value > 0.5f ? -1 : 1;
    }

    /// <summary>
    /// The cell at pos must hold a module, which takes the full damage. Cells within radius, the
    /// centre excluded, then get damage minus that module's armor. Each other module takes the full
    /// leftover once and the multiplier on each repeat. A cell inside an enabled shield's radius
    /// sends the full damage to that shield instead.
    /// </summary>
    public void DealExplosionDamage(float damage, IntVector2 pos, float radius, float sameModuleDamageMultiplier)
    {
        TryToStartBurners();
        m_damageReceivedTimer = m_healthAlphaFadeDelay;
        Module hitModule = m_grid[pos.x, pos.y].GetModule();

        hitModule.TakeDamage(damage);
        FlashModuleCell(hitModule);

        // For example, damage 100 against armor 30 leaves 70. A neighbour module covering two
        // cells in the area with multiplier 0.5 takes 70 for its first cell and 35 for its second.
        float leftOverDamage = damage - hitModule.armor;

        List<ShipCell> cells = GetCellsInArea(pos, radius, true);

        List<Module> leftOverHitModules = new List<Module>();
        if (cells.Count > 0)
        {
            foreach (ShipCell c in cells)
            {
                bool blockedByShield = false;
                // The first shield found for a cell absorbs it. Each blocked cell charges that
                // shield the full damage again, so a blast covering three shielded cells hits the
                // shield three times.
                foreach (ShieldModule s in m_shields)
                {
                    IntVector2 cellPos = c.GridPosition;
                    float sqrRad = s.radius * s.radius;
                    if ((cellPos - s.cell.GridPosition).sqrMagnitude < sqrRad && s != null && s.shield.gameObject != null && s.shield.gameObject.activeSelf && s.shield.health > 0 && s.isEnabled)
                    {
                        s.shield.FlashPosition(c.transform.position);
                        s.shield.TakeDamage(damage, false, 0, false, true);
                        blockedByShield = true;
                        break;
                    }
                }

                if (!blockedByShield)
                {
                    UnityEngine.Debug.DrawLine(hitModule.transform.position, c.transform.position, Color.yellow, 0.3f);
                    // Cells belonging to the directly hit module are skipped, so it takes no
                    // splash on top of the full hit.
                    if (c.GetModule() != hitModule)
                    {
                        Module other = c.GetModule();
                        float leftOverFinalDamage = leftOverDamage;
                        if (leftOverHitModules.Contains(other))
                        {
                            leftOverFinalDamage = leftOverFinalDamage * sameModuleDamageMultiplier;
                        }
                        else
                        {
                            leftOverHitModules.Add(other);
                        }
                        FlashModuleCell(other);
                        other.TakeDamage(leftOverFinalDamage);
                    }
                }
            }
        }
    }

    public ShipCell GetCell(IntVector2 pos)
    {
        return m_grid[pos.x, pos.y];
    }

    public IntVector2 GetCellPos(UnityEngine.Vector3 shootDirection, UnityEngine.Vector2 hitPosition, float distance)
    {
        IntVector2 result = new IntVector2();
        UnityEngine.Vector2 newPos = hitPosition;
        // A hit reported at distance 0.1 or less is re-resolved: the ray is cast backwards from a
        // point past the ship along the shot direction, and the first returned hit on this ship's
        // own collider becomes the hit point.
        if (distance <= 0.1f)
        {
            // Bullets hits from behind, need a special treatment
            float dist = m_grid.GetLength(1) * 1.1f;
            // 1.1 times the grid height puts the start beyond the hull along the shot axis for the
            // ray to travel back.
            Vector2 start = gameObject.transform.position + shootDirection * dist;
            RaycastHit2D[] hits = Physics2D.RaycastAll(start, -shootDirection, dist, m_mask);
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider != null)
                {
                    Ship hitShip = hit.collider.gameObject.GetComponent<Ship>();
                    if (hitShip == this)
                    {
                        newPos = hit.point;
                        break;
                    }
                }
            }
        }

        // World to local, then shifted by half the grid so local 0 becomes the grid centre. For
        // example, on a 6 by 10 grid, local (-2.3, 4.9) becomes (0.7, 9.9) and clamps and
        // truncates to cell (0, 9).
        UnityEngine.Vector2 localPos = transform.InverseTransformPoint(newPos.x, newPos.y, 0);

        localPos.x += m_grid.GetLength(0) * 0.5f;
        localPos.y += m_grid.GetLength(1) * 0.5f;

        result.x = (int)Mathf.Clamp(localPos.x, 0, m_grid.GetLength(0) - 1);
        result.y = (int)Mathf.Clamp(localPos.y, 0, m_grid.GetLength(1) - 1);

        return result;
    }

    public void DealDamageAt(float dmg, IntVector2 pos, bool armorFromDPS = false, float dps = 0, bool isLaser = false)
    {
        TryToStartBurners();
        // Lasers skip both the impact sound and the shields. For other hits, the first enabled,
        // charged shield within its radius in grid units takes all the damage and the method
        // returns before any module is touched.
        if (!isLaser)
        {
            AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsImpact, m_impactSounds, 0f);

            foreach (ShieldModule s in m_shields)
            {
                float radius = s.radius;
                float distance = UnityEngine.Vector2.Distance(pos.ToVector2(), s.cell.GridPosition.ToVector2());
                if (distance < radius && s != null && s.shield.gameObject != null && s.shield.gameObject.activeSelf && s.shield.health > 0 && s.isEnabled)
                {
                    UnityEngine.Vector3 globalPos = transform.TransformPoint(pos.x, pos.y, 0);
                    s.shield.FlashPosition(globalPos);
                    s.shield.TakeDamage(dmg, armorFromDPS, dps);
                    return;
                }
            }
        }

        // The hit goes to the nearest module by breadth-first search, so a shot landing on an
        // empty cell still damages something if any module is left. The fade timer is reset only
        // when a module is hit.
        Module m = FindClosestModule(pos);
        if (m)
        {
            m_damageReceivedTimer = m_healthAlphaFadeDelay;
            FlashModuleCell(m);
            m.TakeDamage(dmg, armorFromDPS, dps, isLaser);
        }
    }

    /// <summary>
    /// Bypasses both the shield check and the position lookup; the caller has already chosen the
    /// module.
    /// </summary>
    public void DealDamageToModule(Module m, float dmg, bool armorFromDPS = false, float dps = 0, bool isLaser = false)
    {
        TryToStartBurners();
        if (m)
        {
            AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsImpact, m_impactSounds, 0f);
            m_damageReceivedTimer = m_healthAlphaFadeDelay;
            FlashModuleCell(m);
            m.TakeDamage(dmg, armorFromDPS, dps, isLaser);
        }
    }

    /// <summary>
    /// Walks the module's footprint from its root cell. Only battle cells flash, so in the shipyard
    /// the cast yields null and nothing happens.
    /// </summary>
    void FlashModuleCell(ShipBuilding.Modules.Module module)
    {
        IntVector2 topLeft = module.cell.GridPosition;
        IntVector2 size = module.size;
        for (int ix = topLeft.x; ix < topLeft.x + size.x; ix++)
        {
            for (int iy = topLeft.y; iy < topLeft.y + size.y; iy++)
            {
                if (CheckBounds(ix, iy))
                {
                    ShipBuilding.Modules.ShipBattleCell battleCell = m_grid[ix, iy] as ShipBuilding.Modules.ShipBattleCell;
                    if (battleCell)
                    {
                        battleCell.FlashDamage();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks every battle cell under the module's footprint as offline or online; build cells are
    /// left untouched.
    /// </summary>
    public void SetModulePowered(ShipBuilding.Modules.Module module, bool isOffline)
    {
        IntVector2 topLeft = module.cell.GridPosition;
        IntVector2 size = module.size;
        for (int ix = topLeft.x; ix < topLeft.x + size.x; ix++)
        {
            for (int iy = topLeft.y; iy < topLeft.y + size.y; iy++)
            {
                if (CheckBounds(ix, iy))
                {
                    ShipBuilding.Modules.ShipBattleCell battleCell = m_grid[ix, iy] as ShipBuilding.Modules.ShipBattleCell;
                    if (battleCell)
                    {
                        battleCell.isOffline = isOffline;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates eight outline copies, indices 1 to 8 for OutlineOrthoOffset, of the hull sprite and
    /// again for each mod sprite. In battle they take the side colour; in the shipyard or on reroll
    /// they take the yard colour with offset multiplier 4.
    /// </summary>
    void GenerateOutline(bool isBattle, bool isReroll)
    {
        for (int i = 1; i <= 8; i++)
        {
            GameObject go = new GameObject("Outline");
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            OutlineOrthoOffset outlineOffset = go.AddComponent<OutlineOrthoOffset>();
            outlineOffset.index = i;
            outlineOffset.shipSize = GetBlueprintSize();
            sr.sprite = m_sprite;
            sr.sharedMaterial = m_outlineMaterial;
            // Reading sr.material after assigning sharedMaterial gives this renderer its own
            // material instance, so the colour set here does not change the shared outline
            // material.
            if (isBattle && !isReroll)
            {
                sr.material.color = m_side == ShipSide.Hero ? m_friendGlowColor : m_enemyGlowColor;
            }
            else
            {
                sr.material.color = m_yardGlowColor;
            }

            if (!isBattle || isReroll)
            {
                outlineOffset.offsetMultiplier = 4;
            }
            go.transform.SetParent(m_spriteRenderer.transform, false);
            go.transform.localPosition = new Vector3(0, 0, 1);
        }

        foreach (ShipMod sm in m_mods)
        {
            for (int i = 1; i <= 8; i++)
            {
                GameObject go = new GameObject("Outline");
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                OutlineOrthoOffset outlineOffset = go.AddComponent<OutlineOrthoOffset>();
                outlineOffset.index = i;
                outlineOffset.shipSize = GetBlueprintSize();
                sr.sprite = sm.GetSprite();
                sr.sharedMaterial = m_outlineMaterial;
                if (isBattle && !isReroll)
                {
                    sr.material.color = m_side == ShipSide.Hero ? m_friendGlowColor : m_enemyGlowColor;
                }
                else
                {
                    sr.material.color = m_yardGlowColor;
                }

                if (!isBattle || isReroll)
                {
                    outlineOffset.offsetMultiplier = 4;
                }
                go.transform.SetParent(sm.transform, false);
                go.transform.localPosition = new Vector3(0, 0, 1.1f);
            }
        }
    }

    /// <summary>
    /// Matches by the exact name "Outline", includes inactive children, and the objects go away at
    /// the end of the frame.
    /// </summary>
    void DisposeOutline()
    {
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
        {
            if (t.name == "Outline")
            {
                Destroy(t.gameObject);
            }
        }
    }

    bool CheckBounds(int x, int y)
    {
        return (x >= 0 && x < m_grid.GetLength(0) && y >= 0 && y < m_grid.GetLength(1));
    }

    public void SetEnemies(List<Ship> enemies)
    {
        m_enemies = enemies;
    }

    /// <summary>
    /// modNumber is a bit mask OR-ed into the mod mask, not an index: ShowMod(4) turns on mod index
    /// 2.
    /// </summary>
    public void ShowMod(int modNumber)
    {
        m_modMask |= modNumber;
        UpdateModGrid();
        UpdateModVisibility();
    }

    /// <summary>
    /// Mod sprites follow the show and highlight masks only; preview does not show sprites, it only
    /// dims cells in UpdateModGrid.
    /// </summary>
    private void UpdateModVisibility()
    {
        for (int i = 0; i < m_mods.Count; i++)
        {
            ShipMod sm = m_mods[i];
            bool shouldShow = ((m_modMask >> i) & 1) == 1;
            bool highlight = ((m_modHighlightMask >> i) & 1) == 1;
            sm.gameObject.SetActive(shouldShow || highlight);
        }
    }

    public void HideMod(int modNumber)
    {
        m_modMask &= ~modNumber;
        UpdateModGrid();
        UpdateModVisibility();
    }

    public void PreviewMods()
    {
        // Sets the low 24 bits, so every mod up to index 23 counts as previewed.
        m_modPreviewMask = 0xFFFFFF;
        UpdateModGrid();
        UpdateModVisibility();
    }

    public void HidePreviewMods()
    {
        m_modPreviewMask = 0;
        UpdateModGrid();
        UpdateModVisibility();
    }

    public void UpdateModGrid()
    {
        for (int x = 0; x < m_grid.GetLength(0); x++)
        {
            for (int y = 0; y < m_grid.GetLength(1); y++)
            {
                int i = x + y * m_blueprint.width;
                ShipCell cell = m_grid[x, y];
                // A cell with modGrid 0 is base hull and stays active. Otherwise it is active when
                // any of its mod bits is in m_modMask. For example, modGrid 2 with mask 0 under
                // full preview is inactive but previewed: it gets its flags and is drawn dimmed.
                bool isActive = m_blueprint.modGrid[i] == 0 || (m_blueprint.modGrid[i] & m_modMask) > 0;
                bool isPreview = m_blueprint.modGrid[i] != 0 && (m_blueprint.modGrid[i] & m_modPreviewMask) > 0;
                bool highlight = m_blueprint.modGrid[i] != 0 && (m_blueprint.modGrid[i] & m_modHighlightMask) > 0;
                if (isActive || isPreview)
                {
                    cell.SetModuleFlags(m_blueprint.grid[i]);
                }
                else
                {
                    cell.SetModuleFlags(0);
                }

                cell.showHighlight = highlight;
                cell.showDim = isPreview && !isActive && !highlight;

                cell.UpdateGraphics();
            }
        }
    }



    #endregion

    #region Building Logic

    /// <summary>
    /// Creates a fresh grid but does not destroy cells from an earlier load; Undo and CancelChanges
    /// clear them first. Battle or build cell prefabs are chosen by isBattle. Mods already present
    /// are kept, and battle loads fetch graphics right away.
    /// </summary>
    public void LoadBlueprint(Blueprint blueprint, bool isBattle, bool isReroll = false)
    {
        m_blueprint = blueprint;
        if (m_blueprint != null)
        {
            m_grid = new ShipCell[m_blueprint.width, m_blueprint.height];

            for (int x = 0; x < m_grid.GetLength(0); x++)
            {
                for (int y = 0; y < m_grid.GetLength(1); y++)
                {
                    // Find out which to build
                    ShipCell cell = null;
                    if (isBattle)
                    {
                        cell = Instantiate(m_battleCellPrefab);
                    }
                    else
                    {
                        cell = Instantiate(m_buildCellPrefab);
                    }

                    // Lets scale it so it fits the ship
                    SpriteRenderer sr = cell.GetComponent<SpriteRenderer>();
                    // Scales the cell so its larger sprite side becomes one grid unit: bounds of
                    // 0.64 give scale 1.5625.
                    float scale = (1.0f / Mathf.Max(sr.bounds.size.x, sr.bounds.size.y));

                    Vector3 pos = new Vector3(0, 0, m_battleStarted ? CELL_DEPTH_BATTLE : CELL_DEPTH);
                    // Cell centres are offset by half the grid so the ship is centred: width 4
                    // gives x at -1.5, -0.5, 0.5 and 1.5.
                    pos.x = x + 0.5f - m_blueprint.width / 2f;
                    pos.y = y + 0.5f - m_blueprint.height / 2f;

                    cell.transform.parent = m_cellContainer;
                    cell.transform.localPosition = pos;
                    cell.transform.localScale = new Vector3(scale, scale, 1);
                    m_grid[x, y] = cell;

                    // Flat blueprint index. The condition below is the same activity rule as
                    // UpdateModGrid without preview, so cells of mods not in the mask get no
                    // module flags.
                    int i = x + y * m_blueprint.width;
                    cell.GridPosition = new IntVector2(x, y);

                    // Set meta
                    if (m_blueprint.modGrid[i] == 0 || (m_blueprint.modGrid[i] & m_modMask) > 0)
                    {
                        cell.SetModuleFlags(m_blueprint.grid[i]);
                    }
                    else
                    {
                        cell.SetModuleFlags(0);
                    }

                    cell.SetShip(this);
                }
            }

            //Add engine jets, in place of those of an earlier load
            foreach (EngineAnimator jet in m_engineJets)
            {
                Destroy(jet.gameObject);
            }
            m_engineJets.Clear();
            // Jets are built in battle, and in the shipyard only when the setting allows it.
            if (isBattle || Settings.Instance.showEngineJetsInShipyard)
            {
                foreach (Vector2 p in m_blueprint.engineGlowPositions)
                {
                    GameObject jetObject = Instantiate(m_engineJetPrefab);
                    jetObject.transform.parent = gameObject.transform;
                    jetObject.transform.localPosition = p;
                    jetObject.transform.localPosition += new Vector3(0, 0, CELL_DEPTH);
                    jetObject.transform.localScale = new Vector3(m_blueprint.engineGlowScale, m_blueprint.engineGlowScale, 1);
                    m_engineJets.Add(jetObject.GetComponent<EngineAnimator>());
                }
            }

            for (int n = 0; n < m_blueprint.mods.Count; n++)
            {
                Blueprint.Mod modBlueprint = m_blueprint.mods[n];

                // A mod is created only if no existing ShipMod already uses that sprite name, so
                // reloading the same blueprint does not duplicate mods.
                if (m_mods.All(e => e.sprite != modBlueprint.spriteName))
                {
                    ShipMod mod = Instantiate(m_shipModPrefab);
                    mod.sprite = modBlueprint.spriteName;
                    mod.transform.SetParent(gameObject.transform, false);
                    mod.transform.localPosition = new Vector3(modBlueprint.spriteX, modBlueprint.spriteY, SHIP_MOD_Z);
                    // Visibility follows bit n of the mod mask, the same bit UpdateModVisibility
                    // reads.
                    mod.gameObject.SetActive(((m_modMask >> n) & 1) == 1);

                    m_mods.Add(mod);
                }
            }

            if (isBattle)
            {
                LoadGraphics(true, isReroll);
            }
        }
        SetUIPowerPercentage();
    }

    /// <summary>
    /// Runs only when neither flag is set, and ends with both set, so later calls do nothing until
    /// DisposeGraphics clears them. A null result from the sprite cache keeps the previous sprite
    /// or normal map. Support ships do not load mod graphics.
    /// </summary>
    public void LoadGraphics(bool isBattle = false, bool isReroll = false)
    {
        if (!m_graphicsLoading && !m_graphicsLoaded)
        {
            if (m_loadGraphic != null)
            {
                m_loadGraphic.SetActive(true);
            }

            Sprite sprite = ShipSpriteCache.Load(m_blueprint.name, m_spriteRenderer);
            Texture2D normalMap = ShipSpriteCache.LoadNormal(m_blueprint.name, m_spriteRenderer);
            if (sprite != null)
            {
                m_sprite = sprite;
            }
            if (normalMap != null)
            {
                m_normalMap = normalMap;
            }

            if (!m_isSupport)
            {
                foreach (ShipMod sm in m_mods)
                {
                    sm.Load();
                }
            }

            m_spriteRenderer.sprite = m_sprite;
            // _BumpMap is the shader property that receives the normal map.
            m_spriteRenderer.material.SetTexture("_BumpMap", m_normalMap);
            m_spriteRenderer.transform.localPosition = m_blueprint.shipGraphicOffset;
            m_graphicsLoading = false;
            m_graphicsLoaded = true;

            if (m_loadGraphic != null)
            {
                m_loadGraphic.SetActive(false);
            }
            GenerateOutline(isBattle, isReroll);
            m_graphicsLoading = true;
        }
    }

    /// <summary>
    /// Captures the current sprite and normal map before clearing the renderer so they can be
    /// released to the cache afterwards. Both loading flags are cleared so LoadGraphics can run
    /// again.
    /// </summary>
    public void DisposeGraphics()
    {
        if (m_loadGraphic != null)
        {
            m_loadGraphic.SetActive(true);
        }
        Sprite oldSprite = m_spriteRenderer.sprite;
        Texture2D oldTexture = (Texture2D)m_spriteRenderer.material.GetTexture("_BumpMap");
        m_graphicsLoaded = false;
        m_graphicsLoading = false;
        m_spriteRenderer.sprite = null;
        m_spriteRenderer.material.SetTexture("_BumpMap", null);

        if (!m_isSupport)
        {
            foreach (ShipMod sm in m_mods)
            {
                sm.Unload();
            }
        }
        m_sprite = null;
        m_normalMap = null;
        ShipSpriteCache.UnloadSprite(oldSprite);
        ShipSpriteCache.UnloadTexture(oldTexture);
        DisposeOutline();
    }

    /// <summary>
    /// Shipyard only: the cast expects build cells, and battle cells would make it null.
    /// </summary>
    public void HighlightEmptyCells()
    {
        List<ShipCell> cells = GetEmptyCells();
        for (int i = 0; i < cells.Count; i++)
        {
            (cells[i] as ShipBuildCell).HighlightRed();
        }
    }

    /// <summary>
    /// Empty outside the first build. During it, each tutorial step allows fixed cells: steps 0 and
    /// 1 allow (1,2) and (1,3), step 2 allows (1,1), step 3 allows (1,0), and step 4 allows (0,1),
    /// (1,4) and (2,1).
    /// </summary>
    public List<ShipCell> GetPossiblePlacementsInFirstBuild()
    {
        List<ShipCell> emptyCells = GetEmptyCells();
        List<ShipCell> options = new List<ShipCell>();
        FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
        if (fd.isFirstShipBuild)
        {
            for (int i = 0; i < emptyCells.Count; i++)
            {
                ShipCell cell = emptyCells[i];
                int cx = cell.GridPosition.x;
                int cy = cell.GridPosition.y;
                switch (fd.shipBuildIndex)
                {
                    case 0:
                    case 1:
                        if (cx == 1 && cy == 2 || cx == 1 && cy == 3)
                        {
                            if (m_grid[cx, cy].IsEmpty())
                            {
                                options.Add(m_grid[cx, cy]);
                            }
                        }
                        break;
                    case 2:
                        if (cx == 1 && cy == 1 && m_grid[cx, cy].IsEmpty())
                        {
                            options.Add(m_grid[cx, cy]);
                        }
                        break;
                    case 3:
                        if (cx == 1 && cy == 0 && m_grid[cx, cy].IsEmpty())
                        {
                            options.Add(m_grid[cx, cy]);
                        }
                        break;
                    case 4:
                        if (cx == 0 && cy == 1 || cx == 1 && cy == 4 || cx == 2 && cy == 1)
                        {
                            if (m_grid[cx, cy].IsEmpty())
                            {
                                options.Add(m_grid[cx, cy]);
                            }
                        }
                        break;
                }
            }
        }
        return options;
    }

    /// <summary>
    /// Checks run in order. An out-of-grid footprint or a cell refusing the module type gives
    /// Invalid. Tutorial builds then override the rest. Outside them, an occupied footprint gives
    /// BlockedByOthers, so the caller can replace modules. For example, a 2-wide module at x 3 on a
    /// 4-wide grid reaches 5 and is Invalid.
    /// </summary>
    public ModulePlacement CanPlace(int x, int y, int sizeX, int sizeY, Module m)
    {
        ModuleTypes type = m.moduleType;

        // Check out of bounds
        if (x < 0 || x + sizeX > m_grid.GetLength(0) || y < 0 || y + sizeY > m_grid.GetLength(1))
        {
            return ModulePlacement.Invalid;
        }

        bool blockedByOthers = false;
        for (int ix = x; ix < x + sizeX; ix++)
        {
            for (int iy = y; iy < y + sizeY; iy++)
            {
                if (!m_grid[ix, iy].IsEmpty())
                {
                    blockedByOthers = true;
                }
                if (!m_grid[ix, iy].CanPlaceType(type))
                {
                    return ModulePlacement.Invalid;
                }
            }
        }

        FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
        // In the first build only the step's cells are accepted. Steps 2 and 3 ignore occupancy
        // and step 2 also requires the module's name. Every other position is Invalid.
        if (fd.isFirstShipBuild)
        {
            switch (fd.shipBuildIndex)
            {
                case 0:
                case 1:
                    if (x == 1 && y == 2 || x == 1 && y == 3)
                    {
                        if (blockedByOthers)
                        {
                            return ModulePlacement.Invalid;
                        }
                        return ModulePlacement.Valid;
                    }
                    break;
                case 2:
                    if (x == 1 && y == 1 && m.name == "Reactor1x1")
                    {
                        return ModulePlacement.Valid;
                    }
                    break;
                case 3:
                    if (x == 1 && y == 0)
                    {
                        return ModulePlacement.Valid;
                    }
                    break;
                default:
                    if (fd.shipBuildIndex >= 4 && (x == 0 && y == 1 || x == 2 && y == 1 || x == 1 && y == 4))
                    {
                        if (blockedByOthers)
                        {
                            return ModulePlacement.Invalid;
                        }
                        return ModulePlacement.Valid;
                    }
                    break;
            }

            return ModulePlacement.Invalid;
        }
        else if (fd.isSecondShipBuild)
        {
            // In the second build only (1,2) is allowed, and only as a replacement.
            if (x == 1 && y == 2)
            {
                return ModulePlacement.BlockedByOthers;
            }
            return ModulePlacement.Invalid;
        }

        if (blockedByOthers)
        {
            return ModulePlacement.BlockedByOthers;
        }

        return ModulePlacement.Valid;
    }

    /// <summary>
    /// Finds the module's cells by scanning the whole grid. If the module is tracked, it leaves the
    /// power totals and the module, gun and engine lists. The module object itself is not
    /// destroyed; ClearModules does that.
    /// </summary>
    public void ClearModule(Module m)
    {
        // The state before the change is captured here but is not used.
        string before = GetShipSaveData();
        List<ShipCell> cellsForModule = new List<ShipCell>();

        for (int ix = 0; ix < m_grid.GetLength(0); ix++)
        {
            for (int iy = 0; iy < m_grid.GetLength(1); iy++)
            {
                if (m_grid[ix, iy].GetModule() == m)
                {
                    cellsForModule.Add(m_grid[ix, iy]);
                }
            }
        }

        if (m_modules.IndexOf(m) != -1)
        {
            RemoveModulePower(m);
            m_modules.Remove(m);
            m_guns.Remove(m as Gun);
            m_engines.Remove(m as Engine);
        }

        foreach (ShipCell cell in cellsForModule)
        {
            cell.Clear();
        }
        if (!m_battleStarted)
        {
            SetUIPowerPercentage();
        }
    }

    /// <summary>
    /// Hull cells whose flags allow a module but which hold none; cells with flags 0 lie outside
    /// the hull and are ignored.
    /// </summary>
    public List<ShipCell> GetEmptyCells()
    {
        List<ShipCell> cells = new List<ShipCell>();

        for (int ix = 0; ix < m_blueprint.width; ix++)
        {
            for (int iy = 0; iy < m_blueprint.height; iy++)
            {
                if ((int)m_grid[ix, iy].GetModuleFlags() > 0 && m_grid[ix, iy].IsEmpty())
                {
                    cells.Add(m_grid[ix, iy]);
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Manual placements advance the tutorial first. The module then fills its footprint: the root
    /// cell owns it and registers it in the tracking lists, and the other cells only reference it.
    /// No bounds check is made here, and CanPlace is expected to have passed.
    /// </summary>
    public void PlaceModule(int x, int y, Module m, bool manual = false)
    {
        try
        {
            FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
            bool forceTapInThirdBuild = false;

            if (fd.isFirstShipBuild && manual)
            {
                // The step counts placements: after the first the player may use a gun, then a
                // reactor, an engine and armour, each with a dialog. Step 5 starts forced taps and
                // step 6 ends them.
                fd.shipBuildIndex++;

                switch (fd.shipBuildIndex)
                {
                    case 1:
                        fd.canUseModules = new string[] { "Ballistic1x1" };
                        break;
                    case 2:
                        fd.canUseModules = new string[] { "Reactor1x1" };
                        fd.helpModuleDrag = new string[] { "Reactor1x1" };
                        FirstTimeFlow.Instance.ShowDialog();
                        break;
                    case 3:
                        fd.canUseModules = new string[] { "Engine1x1" };
                        fd.helpModuleDrag = new string[] { "Engine1x1" };
                        FirstTimeFlow.Instance.ShowDialog();
                        break;
                    case 4:
                        fd.canUseModules = new string[] { "Armor1x1" };
                        fd.helpModuleDrag = new string[] { "Armor1x1" };
                        FirstTimeFlow.Instance.ShowDialog();
                        break;
                    case 5:
                        forceTapInThirdBuild = true;
                        FirstTimeFlow.Instance.ForcedTap = true;
                        break;
                    case 6:
                        HelpModuleDrag.Instance.EndScalingSequence();
                        FirstTimeFlow.Instance.HideDialog();
                        FirstTimeFlow.Instance.ForcedTap = false;
                        break;
                }

                // From step 5 on, placements are counted; the third one shows the accept button
                // and clears the allowed module list.
                if (fd.shipBuildIndex >= 5)
                {
                    fd.modulesPlaced++;
                    if (fd.modulesPlaced == 3)
                    {
                        // Enough with the dialogs. Allow accepts!
                        NonPersistentSingleton<ShipyardUI>.Instance.ShowBuildAccept();
                        fd.canUseModules = new string[] { };
                        fd.OnShipModifyComplete();
                    }
                }
            }

            if (fd.isSecondShipBuild && manual)
            {
                NonPersistentSingleton<ShipyardUI>.Instance.ShowBuildAccept();
                fd.canUseModules = new string[] { };
                fd.OnShipModifyComplete();
            }

            // Both dimensions zero throws, but the catch below logs it as a warning instead of
            // passing it on.
            IntVector2 modSize = m.GetSize();
            if (modSize.x == 0 && modSize.y == 0)
            {
                throw new UnityException("Module size is zero!");
            }
            for (int ix = x; ix < x + modSize.x; ix++)
            {
                for (int iy = y; iy < y + modSize.y; iy++)
                {
                    // Only the root cell registers the module, so a multi-cell module is added to
                    // the lists once.
                    if (ix == x && iy == y)
                    {
                        m_grid[ix, iy].SetModule(m, true);
                        m_modules.Add(m);
                        Gun gun = m as Gun;
                        if (gun != null)
                        {
                            m_guns.Add(gun);
                        }
                        Engine engine = m as Engine;
                        if (engine != null)
                        {
                            m_engines.Add(engine);
                        }
                        if (m.GetComponent<ShieldModule>() != null)
                        {
                            m_shields.Add(m.GetComponent<ShieldModule>());
                        }
                        if (m.GetComponent<WarpEngine>() != null)
                        {
                            m_warpEngines.Add(m.GetComponent<WarpEngine>());
                        }
                        if (m.GetComponent<AfterBurner>() != null)
                        {
                            m_afterBurners.Add(m.GetComponent<AfterBurner>());
                        }
                    }
                    else
                    {
                        m_grid[ix, iy].SetModule(m);
                    }
                }
            }

            // Placing any gun clears the reported flag, so losing all guns in battle is reported
            // again.
            m_gunFailureReported = m_guns.Count == 0;

            AddModulePower(m);
            SetUIPowerPercentage();
            m.SetColor(UnityEngine.Color.white);
            Vector2 size = m.GetSizeVector();
            // Moves the module from its root cell's centre to its footprint centre: size 2 by 3
            // adds (0.5, 1).
            size.x = (size.x - 1) / 2f;
            size.y = (size.y - 1) / 2f;
            m.transform.position = m_grid[x, y].transform.position + (UnityEngine.Vector3)size + new UnityEngine.Vector3(0, 0, Ship.MODULE_DEPTH);
            if (manual && m.powerGeneration > 0)
            {
                // One particle per started 10 points of generation: 25 gives 2.5, so the loop runs
                // for i = 0, 1 and 2 and makes 3 particles.
                float amount = m.powerGeneration / 10f;
                for (int i = 0; i < amount; i++)
                {
                    SpawnUIPowerParticle(m);
                }
            }

            // Modules whose root lies on the right half are mirrored: width 5 gives 5 / 2 = 2 in
            // integer division, so x 2 and up are flipped.
            if (x >= m_blueprint.width / 2)
            {
                m.Flip();
            }
            else
            {
                m.Unflip();
            }

            m.OnModulePlaced();

            if (fd.isThirdShipBuild && manual)
            {
                if (IsBattleReady() == BuildFaults.Valid)
                {
                    fd.OnShipModifyComplete();
                }
            }

            if (forceTapInThirdBuild)
            {
                FirstTimeFlow.Instance.ShowTapHint();
            }

            if (manual)
            {
                m.Bounce();
                UIAudio.Instance.PlayModulePlaceSound();
            }
        }
        catch (Exception)
        {
            // Any exception in placement, including the zero-size one, ends here as a warning and
            // is not passed to the caller.
            DebugWrapper.LogWarning("Module placement error");
        }
    }

    private void SpawnUIPowerParticle(Module m)
    {
        GameObject go = Instantiate(m_uiPowerParticle);
        go.transform.position = m.transform.position + new UnityEngine.Vector3(0, 0, -10);
    }

    public void AddCurrentToUndo()
    {
        string undoData = GetShipSaveData();
        // A new snapshot is stored only when it differs from the one at the current index, so
        // repeated calls without changes do not fill the ring.
        if (m_undoList.Count == 0 || m_undoList[m_undoIndex] != undoData)
        {
            m_undoList[GetNextUndoIndex(true)] = GetShipSaveData();
        }
    }

    private int GetNextUndoIndex(bool andChange)
    {
        int next = m_undoIndex + 1;
        // The ring holds indices 0 to 4; after index 4 the next write goes to 0 and overwrites the
        // oldest entry.
        if (next > 4)
        {
            next = 0;
        }

        if (andChange)
        {
            m_undoIndex = next;
            // While the ring is not full, an empty slot is appended so the following write has a
            // slot to go into.
            if (m_undoList.Count - 1 < m_undoIndex)
            {
                m_undoList.Add(string.Empty);
            }
        }

        return next;
    }

    private int GetPreviousUndoIndex(bool andChange)
    {
        int previous = m_undoIndex - 1;
        // Stepping back from 0 wraps to the last stored entry.
        if (previous < 0)
        {
            previous = m_undoList.Count - 1;
        }

        if (andChange)
        {
            m_undoIndex = previous;
        }

        return previous;
    }

    public void Undo()
    {
        if (m_undoList.Count > 0)
        {
            // Restores the snapshot at the current index, that is the most recent one stored, and
            // removes it from the ring. The grid is rebuilt without clearing the rest of the undo
            // history.
            int lastIndex = m_undoIndex;
            string lastData = m_undoList[lastIndex];
            if (m_undoList.Count > 0)
            {
                m_undoList.RemoveAt(lastIndex);
            }
            GetPreviousUndoIndex(true);
            ClearAllModulesAndCells(false);
            LoadData(lastData);
        }
    }

    /// <summary>
    /// Clears the undo history too, because the default cleanUndo is true, before rebuilding from
    /// the original snapshot.
    /// </summary>
    public void CancelChanges()
    {
        ClearAllModulesAndCells();
        LoadData(m_originalData);
    }

    public string GetOriginalData()
    {
        return m_originalData;
    }

    public void ForceOriginalData(string data)
    {
        m_originalData = data;
    }

    void AddModulePower(Module m)
    {
        m_powerUse += m.powerUsage;
        m_powerGain += m.powerGeneration;
    }

    void RemoveModulePower(Module m)
    {
        m_powerUse -= m.powerUsage;
        m_powerGain -= m.powerGeneration;
        // During battle only the hero's power meter is refreshed; out of battle, ClearModule and
        // ClearModules refresh it.
        if (m_battleStarted && m_side == ShipSide.Hero)
        {
            SetUIPowerPercentage();
        }
    }

    public void ClearModules(int x, int y, int sizeX, int sizeY)
    {
        for (int ix = x; ix < x + sizeX; ix++)
        {
            for (int iy = y; iy < y + sizeY; iy++)
            {
                // ClearModule empties every cell of the found module, so later cells of the same
                // module in the rectangle find nothing and the module is destroyed once.
                Module found = m_grid[ix, iy].GetModule();
                if (found)
                {
                    ClearModule(found);
                    Destroy(found.gameObject);
                    if (!m_battleStarted)
                    {
                        SetUIPowerPercentage();
                    }
                }
            }
        }
    }

    public void ClearAllModulesAndCells(bool cleanUndo = true)
    {
        if (m_grid == null || m_grid.GetLength(0) == 0)
        {
            return;
        }
        ClearModules(0, 0, m_grid.GetLength(0), m_grid.GetLength(1));

        for (int x = 0; x < m_grid.GetLength(0); x++)
        {
            for (int y = 0; y < m_grid.GetLength(1); y++)
            {
                // After the modules are gone, each cell object is destroyed, and any other child
                // left in the cell container is destroyed as well.
                Destroy(m_grid[x, y].gameObject);
            }
        }
        foreach (Transform t in m_cellContainer)
        {
            Destroy(t.gameObject);
        }

        ClearPowerUse();
        SetUIPowerPercentage();
        m_grid = null;

        // Undo passes false so its own history survives the rebuild.
        if (cleanUndo)
        {
            m_undoList.Clear();
            m_undoIndex = -1;
        }
    }

    void ClearPowerUse()
    {
        m_powerUse = 0;
        m_powerGain = 0;
    }

    public void HighlightCells(Module m)
    {
        for (int x = 0; x < m_grid.GetLength(0); x++)
        {
            for (int y = 0; y < m_grid.GetLength(1); y++)
            {
                (m_grid[x, y] as ShipBuildCell).SelectHighlight(m);
            }
        }
    }

    public void CancelHighlight()
    {
        for (int x = 0; x < m_grid.GetLength(0); x++)
        {
            for (int y = 0; y < m_grid.GetLength(1); y++)
            {
                (m_grid[x, y] as ShipBuildCell).CancelHighlight();
            }
        }
    }

    public void SetCurrentAsOriginal()
    {
        m_originalData = GetShipSaveData();
    }

    /// <summary>
    /// JSON object holding the blueprint name, the mod mask, the application version and "cells", a
    /// list of per-cell JSON strings in x-major order. LoadData reads the same keys back.
    /// </summary>
    public string GetShipSaveData()
    {
        Dictionary<string, object> saveData = new Dictionary<string, object>();
        List<string> cells = new List<string>();
        saveData["blueprint"] = m_blueprint.name;
        saveData["modMask"] = m_modMask;
        saveData["version"] = Settings.Instance.applicationVersionHACK;

        for (int x = 0; x < m_grid.GetLength(0); x++)
        {
            for (int y = 0; y < m_grid.GetLength(1); y++)
            {
                cells.Add(m_grid[x, y].GetSaveData());
            }
        }
        saveData["cells"] = cells;

        return JsonConvert.SerializeObject(saveData, Newtonsoft.Json.Formatting.None);
    }

    public void LoadData(string dataString, bool isBattle = false, bool isReroll = false)
    {
        ClearPowerUse();
        Dictionary<string, object> saveData = JsonConvert.DeserializeObject<Dictionary<string, object>>(dataString);
        m_blueprint = BlueprintDatabase.Instance.GetBlueprint((string)saveData["blueprint"]);
        LoadBlueprint(m_blueprint, isBattle, isReroll);
        // Older saves need their module positions shifted to match the blueprint layout. The shift
        // is taken from the blueprint when the version key is missing or UpdateNeeded flags it
        // against 1.1.0.
        IntVector2 moduleOffset = new IntVector2(0, 0);

        if (!saveData.ContainsKey("version") || ConfigLoader.UpdateNeeded((string)saveData["version"], "1.1.0"))
        {
            moduleOffset = m_blueprint.GetModuleOffsetFix();
        }
        DebugWrapper.Log("offset " + moduleOffset.x + "," + moduleOffset.y);


        m_destroyedModuleSlotCount = 0;
        m_totalModuleSlotCount = 0;

        if (saveData.ContainsKey("cells"))
        {
            // Deserializing into Dictionary<string, object> leaves nested arrays as JArray, so the
            // cell list is converted explicitly. Each entry is again a JSON string.
            List<string> cells = ((Newtonsoft.Json.Linq.JArray)saveData["cells"]).ToObject<List<string>>();
            foreach (string c in cells)
            {
                Dictionary<string, object> cell = JsonConvert.DeserializeObject<Dictionary<string, object>>(c);

                // Numbers arrive from Json.NET as long values, hence the conversion to int before
                // adding the version offset.
                int posX = Convert.ToInt32(cell["x"]) + moduleOffset.x;
                int posY = Convert.ToInt32(cell["y"]) + moduleOffset.y;

                if (cell.ContainsKey("module"))
                {
                    string key = (string)cell["module"];
                    Module m = Instantiate(ModuleDatabase.Instance.GetModulePrefab(key));
                    m_totalModuleSlotCount += m.slotCount;
                    m.SetKey(key);
                    PlaceModule(posX, posY, m, false);
                }
            }
        }
        CalculatePowerUsage();
        SetUIPowerPercentage();

        // Only the first load on this ship records the original snapshot, so later Undo or reload
        // calls do not move the cancel point.
        if (m_originalData == null)
        {
            m_originalData = GetShipSaveData();
        }
    }

    public void SetUIPowerPercentage()
    {
        if (isMainPlayer)
        {
            PowerMeter.Instance.UpdateMeter(m_powerGain, m_powerUse, powerPercentage);
        }
    }

    /// <summary>
    /// The phase runs from 0 to 1 every m_powerCycle seconds, and the ship is powered while the
    /// phase exceeds the unpowered share. For example, gain 30 and use 40 give 0.75, an unpowered
    /// share of 0.25, and so 1.25 seconds offline in each 5-second cycle. Gain above use keeps the
    /// ship powered.
    /// </summary>
    void UpdatePowerLogic()
    {
        m_powerDelta += Time.deltaTime / m_powerCycle;
        if (m_powerDelta > 1)
        {
            m_powerDelta = 0;
        }

        if (isMainPlayer)
        {
            PowerMeter.Instance.powerIndicatorRotation = m_powerDelta * 360f;
        }

        float unpoweredShare = 1 - (powerPercentage);
        m_hasPower = m_powerDelta > unpoweredShare;
        m_offlineEffect.SetActive(!m_hasPower);
        // Modules are toggled and engine power recalculated only on a change of state, not every
        // frame.
        if (m_hadPower != m_hasPower)
        {
            m_hadPower = m_hasPower;
            if (m_hasPower)
            {
                EnableModules();
            }
            else
            {
                DisableModules();
            }
        }
    }

    void DisableModules()
    {
        for (int i = 0; i < m_modules.Count; i++)
        {
            m_modules[i].isEnabled = false;
        }
        CalculateEnginePower(); // Figure out how much forward and turning force the ship has
        CalculateVelocityCaps(); // Using the force, we can now calculate a velocity cap.
    }

    void EnableModules()
    {
        for (int i = 0; i < m_modules.Count; i++)
        {
            m_modules[i].isEnabled = true;
        }
        CalculateEnginePower(); // Figure out how much forward and turning force the ship has
        CalculateVelocityCaps(); // Using the force, we can now calculate a velocity cap.
    }

    void Update()
    {
        DoDestructionEffect();
        if (isInBattle)
        {
            // The health-grid setting pins the alpha ceiling to 1 or 0 every frame, overriding the
            // serialized value.
            m_maxHealthAlpha = Settings.Instance.isHealthGridVisible ? 1f : 0;
            UpdateHudLocationIndicator();
            UpdatePowerLogic();
            UpdateHealthGrid();

            // The ship counts as in range if any one gun reports its target in range; the movement
            // state predicates read this.
            m_isInRange = false;
            for (int i = 0; i < m_guns.Count; i++)
            {
                if (m_guns[i].inRange)
                {
                    m_isInRange = true;
                    break;
                }
            }

            // No power generation left, for example after losing every reactor, blows up the whole
            // ship.
            if (m_powerGain <= 0)
            {
                ImminentExplode();
            }
        }
        else if (m_offlineEffect != null)
        {
            m_offlineEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Runs from FixedUpdate only while powered, so the countdown pauses while the ship is offline;
    /// there Time.deltaTime returns the fixed step.
    /// </summary>
    private void UpdateWarp()
    {
        if (m_warpEngines.Count > 0)
        {
            m_timeToWarp -= Time.deltaTime;

            // Non-support ships bump the camera zoom during the last half second.
            if (m_timeToWarp < 0.5f && !isSupport)
            {
                BattleCameraController.Instance.BumpZoom();
            }

            // The ramp-up starts early enough to finish 0.05 seconds before the jump.
            if (m_timeToWarp < m_warpEffect.RampUpDuration + 0.05f)
            {
                m_warpEffect.RampUp();
            }
            if (m_timeToWarp < 0.05f)
            {
                isWarping = true;
            }

            // The timer is parked at MaxValue so this branch cannot fire again before Warp sets a
            // new interval.
            if (m_timeToWarp < 0)
            {
                m_timeToWarp = float.MaxValue;
                Warp();
            }
        }
    }

    /// <summary>
    /// Teleports around the first enemy, far enough that the two grids do not overlap plus 5 units,
    /// and at most the longest gun range. The ship ends facing that enemy with velocity and turn
    /// speed cleared.
    /// </summary>
    void Warp()
    {
        float minDistAway = (gridSize.magnitude / 2 + m_enemies[0].gridSize.magnitude / 2 + 5);
        float positionAway = Random.Range(minDistAway, m_maxRange);
        int warpPower = 0;
        foreach (WarpEngine we in m_warpEngines)
        {
            warpPower += we.warpPower;
        }
        m_timeToWarp = 5f + (float)m_totalModuleSlotCount / (float)warpPower;
        m_timeToWarp += Random.Range(0f, 2f);

        // Whole degrees from 0 to 359, since integer Random.Range excludes its upper bound.
        float radians = Random.Range(0, 360) * Mathf.Deg2Rad;
        Vector2 warpPosition = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * positionAway;
        transform.position = m_enemies[0].transform.position + (Vector3)warpPosition;

        // Adding 90 degrees makes the ship's up axis point back at the enemy: at angle θ, up
        // becomes (-cos θ, -sin θ), the opposite of the offset used for the position.
        float warpRotation = radians * Mathf.Rad2Deg + 90;
        transform.rotation = Quaternion.Euler(0, 0, warpRotation);

        m_rigidbody.velocity = Vector2.zero;

        m_currentTurnSpeed = 0f;
        BattleCameraController.Instance.panning = true;

        m_warpEffect.RampDown();
        isWarping = false;
    }

    void OnDestroy()
    {
        if (m_engineLoop != null)
        {
            m_engineLoop.Stop();
        }
    }

    /// <summary>
    /// On the first frame after destruction, the explosion size follows grid area: below 30 small,
    /// 30 to 59 medium, 60 to 135 large, 136 and more giant. An 8 by 9 grid (72) gets the large
    /// one. After one more second the object is deactivated, while velocity loses 10% per frame
    /// throughout.
    /// </summary>
    void DoDestructionEffect()
    {
        if (m_isDestroyed)
        {
            m_rigidbody.velocity *= 0.9f;
            if (!m_isDestroyExploding)
            {
                if (m_engineLoop != null)
                {
                    m_engineLoop.Stop();
                }

                AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsExplosion, m_finalDestructionExplosionSound, 0f);

                Effect explosion = m_finalDestructionExplosionSmall;
                float gridArea = gridSize.x * gridSize.y;
                if (gridArea >= 30)
                {
                    explosion = m_finalDestructionExplosionMedium;
                }
                if (gridArea >= 60)
                {
                    explosion = m_finalDestructionExplosionLarge;
                }
                if (gridArea >= 136)
                {
                    explosion = m_finalDestructionExplosionGiant;
                }
                Effect explosionInstance = EffectManager.Instance.SpawnExplosion(10f, explosion, transform.position);
                if (explosionInstance)
                {
                    explosionInstance.follow = transform;
                }
                m_isDestroyExploding = true;
            }
            else
            {
                m_destructionTimer += Time.deltaTime;
                if (m_destructionTimer > 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    void UpdateHudLocationIndicator()
    {
        if (!BattleCameraController.Instance.IsVisible(transform.position))
        {
            m_hudOutOfScreenIndicator.SetActive(true);
            UnityEngine.Vector3 screenPos = BattleCameraController.Instance.ScreenPosition(transform.position, true);
            m_hudOutOfScreenIndicator.transform.position = Camera.main.ScreenToWorldPoint(screenPos);

            // Rotate
            UnityEngine.Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            // ratio runs from -1 at the bottom edge to 1 at the top. radius equals the screen
            // half-width, since tan 45 degrees is 1. On a 1920 by 1080 screen, a target at the top
            // gives anchor y 540 + (540 - 960) = 120, and the arrow points from the edge toward
            // that anchor.
            float ratio = (screenPos.y - screenCenter.y) / screenCenter.y;
            float radius = screenCenter.x * Mathf.Tan(Mathf.PI * 0.25f);
            float yAdd = screenCenter.y + (screenCenter.y - radius) * ratio;

            UnityEngine.Vector2 anchor = screenCenter;
            anchor.y = yAdd;

            UnityEngine.Vector2 dir = anchor - (UnityEngine.Vector2)screenPos;

            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            m_hudOutOfScreenIndicator.transform.rotation = Quaternion.Euler(0, 0, angle + 90);
        }
        else
        {
            m_hudOutOfScreenIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// With the setting on, the alpha fades in up to m_maxHealthAlpha. With it off, recent damage
    /// fades it in and otherwise out. m_trueAlphaMax decays from 1 at fade-in speed, and once it
    /// reaches 0 the clamp uses m_maxHealthAlpha, which Update holds at 0 while the setting is off.
    /// </summary>
    void UpdateHealthGrid()
    {
        if (Settings.Instance.isHealthGridVisible)
        {
            m_baseHealthAlpha = Mathf.Min(m_maxHealthAlpha, m_baseHealthAlpha + m_healthAlphaFadeInSpeed * Time.deltaTime);
            m_trueAlphaMax = 1f;
        }
        else
        {
            m_damageReceivedTimer -= Time.deltaTime;
            if (m_damageReceivedTimer <= 0)
            {
                m_damageReceivedTimer = 0;
                m_baseHealthAlpha -= m_healthAlphaFadeOutSpeed * Time.deltaTime;
            }
            else
            {
                m_baseHealthAlpha += m_healthAlphaFadeInSpeed * Time.deltaTime;
            }

            // The compound assignment inside the call lowers the field first, and Max then keeps
            // it at 0 or above; at speed 2 it reaches 0 half a second after the setting is turned
            // off.
            m_trueAlphaMax = Mathf.Max(m_trueAlphaMax -= m_healthAlphaFadeInSpeed * Time.deltaTime, 0f);
            if (m_trueAlphaMax <= 0f)
            {
                m_baseHealthAlpha = Mathf.Clamp(m_baseHealthAlpha, 0f, m_maxHealthAlpha);
            }
            else
            {
                m_baseHealthAlpha = Mathf.Clamp(m_baseHealthAlpha, 0f, m_trueAlphaMax);
            }
        }
    }

    void FixedUpdate()
    {
        if (isInBattle)
        {
            Vector2 currentRelativeHeading = transform.up;
            // Angle to the enemy as atan2 of cross and dot product. With up (0,1) and the enemy
            // directly to the right (1,0), cross is -1 and dot 0, giving -90 degrees.
            Vector2 desiredRelativeHeading = m_enemies[0].transform.position - gameObject.transform.position;

            m_relativeAngleToEnemy = Mathf.Atan2(
                currentRelativeHeading.x * desiredRelativeHeading.y - desiredRelativeHeading.x * currentRelativeHeading.y,
                currentRelativeHeading.x * desiredRelativeHeading.x + currentRelativeHeading.y * desiredRelativeHeading.y) % (Mathf.PI * 2);
            m_relativeAngleToEnemy *= Mathf.Rad2Deg;

            float distanceToEnemy = UnityEngine.Vector3.Distance(gameObject.transform.position, m_enemies[0].transform.position);
            m_movementManager.Update(this, m_enemies[0], m_relativeAngleToEnemy, distanceToEnemy);

            // The movement state's request is normalised, then sideways and backward parts are
            // weakened or strengthened by the settings multipliers.
            Vector2 dir = m_movementManager.requestedRelativeDirection.normalized;
            dir.x *= Settings.Instance.shipSideThrustMultiplier;

            if (dir.y < 0)
            {
                dir.y *= Settings.Instance.shipBackThrustMultiplier;
            }

            int engines = 0;
            foreach (Engine e in m_engines)
            {
                if (e.temporaryOfflineTime <= 0)
                {
                    engines++;
                }
            }

            // Thrust, turning and warp countdown happen only while powered. The force is relative,
            // so dir is in the ship's own frame, and every active boost adds its movementBonus to
            // the multiplier.
            if (m_hasPower)
            {
                if (m_warpEngines.Count > 0)
                {
                    UpdateWarp();
                }
                UpdateEngineJets(dir.normalized.magnitude);

                float speedBoost = 1;
                for (int i = 0; i < m_speedBoosts.Count; i++)
                {
                    speedBoost += m_speedBoosts[i].movementBonus;
                }

                Vector2 force = dir * m_engineForce * speedBoost;
                m_rigidbody.AddRelativeForce(force);
                Turn();
                if (m_engineLoop != null)
                {
                    // The engine loop pitch eases toward 1 plus speed over the speed cap, reaching
                    // 2 at the cap. Only the main player creates the loop.
                    float targetPitch = 1f + m_rigidbody.velocity.magnitude / m_maxVelocity;
                    m_engineLoop.pitch += (targetPitch - m_engineLoop.pitch) * Time.deltaTime;
                }
                else
                {
                    if (isMainPlayer)
                    {
                        m_engineLoop = AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsGeneric, m_blueprint.engineLoopAudioClip, 0f);
                        if (m_engineLoop != null)
                        {
                            m_engineLoop.loop = true;
                        }
                    }
                }
            }
            else
            {
                if (m_engineLoop != null)
                {
                    m_engineLoop.pitch += (1f - m_engineLoop.pitch) * Time.deltaTime;
                }
                // Unpowered, the jets idle at 0.2 throttle and the pitch eases back toward 1.
                UpdateEngineJets(0.2f);
            }

            // Manual
            if (desiredRelativeHeading.magnitude < m_blueprint.height * m_dodgeDistanceMultiplier && !m_dodgeSideDecided)
            {
                // Below blueprint height times the dodge multiplier, 20 units for height 10 and
                // multiplier 2, a side is drawn once; it is redrawn only after the enemy moves
                // beyond that distance.
                m_dodgeSideDecided = true;
                m_dodgeSide = Random.value < 0.5f ? DodgeSides.Left : DodgeSides.Right;
            }
            else if (desiredRelativeHeading.magnitude > m_blueprint.height * m_dodgeDistanceMultiplier)
            {
                m_dodgeSideDecided = false;
            }

            if (m_dodgeSideDecided)
            {
                if (m_dodgeSide == DodgeSides.Right)
                {
                    // (y, -x) turns the enemy direction 90 degrees clockwise. Subtracting a fifth
                    // of the heading tilts the push slightly away from the enemy. The force grows
                    // with the scaled mass, so the resulting acceleration stays the same across
                    // ship sizes.
                    Vector2 dodgeDirection = new Vector2(desiredRelativeHeading.y, -desiredRelativeHeading.x) - desiredRelativeHeading * 0.2f;
                    m_rigidbody.AddForce(dodgeDirection.normalized * (m_mass * 7));
                }
                else
                {
                    Vector2 dodgeDirection = new Vector2(-desiredRelativeHeading.y, desiredRelativeHeading.x) - desiredRelativeHeading * 0.2f;
                    m_rigidbody.AddForce(dodgeDirection.normalized * (m_mass * 7));
                }
            }

            UpdateSpeedBoosts();
        }

        // Caps run whenever a rigidbody exists. The soft caps close a fixedDeltaTime fraction of
        // the gap each step, 2% at 0.02 seconds. Speed also has a hard limit of three times the
        // cap, and turn rate three times the boosted cap.
        if (m_rigidbody)
        {
            float speedBoost = 1;
            for (int i = 0; i < m_speedBoosts.Count; i++)
            {
                speedBoost += m_speedBoosts[i].movementBonus;
            }

            float turnBoost = 1;
            for (int i = 0; i < m_speedBoosts.Count; i++)
            {
                turnBoost += m_speedBoosts[i].turnBonus;
            }

            if (m_currentTurnSpeed > m_maxTurnSpeed * turnBoost)
            {
                m_currentTurnSpeed = Mathf.Lerp(m_currentTurnSpeed, m_maxTurnSpeed * turnBoost, Time.fixedDeltaTime);
            }
            if (m_currentTurnSpeed < -m_maxTurnSpeed * turnBoost)
            {
                m_currentTurnSpeed = Mathf.Lerp(m_currentTurnSpeed, -m_maxTurnSpeed * turnBoost, Time.fixedDeltaTime);
            }

            if (m_rigidbody.velocity.magnitude > m_maxVelocity * speedBoost)
            {
                m_rigidbody.velocity = Vector2.Lerp(m_rigidbody.velocity, m_rigidbody.velocity.normalized * m_maxVelocity, Time.fixedDeltaTime);
            }

            // Emergency cap
            if (m_rigidbody.velocity.magnitude > m_maxVelocity * 3)
            {
                m_rigidbody.velocity = m_rigidbody.velocity.normalized * m_maxVelocity * 3;
            }

            if (Mathf.Abs(m_rigidbody.angularVelocity) > m_maxTurnSpeed * 3f * turnBoost)
            {
                m_rigidbody.angularVelocity = m_rigidbody.angularVelocity > 0f ? m_maxTurnSpeed * 3f * turnBoost : -m_maxTurnSpeed * 3f * turnBoost;
            }
        }
    }
    /// <summary>
    /// Eases toward the throttle at rate 4 per second: from 0.2 toward 1 with a 0.02-second step,
    /// the scale rises by 0.064. Jets show the burn state whenever any boost is active.
    /// </summary>
    void UpdateEngineJets(float throttle)
    {
        m_engineScale += (throttle - m_engineScale) * Time.deltaTime * 4f;
        for (int i = 0; i < m_engineJets.Count; i++)
        {
            m_engineJets[i].UpdateBurn(m_speedBoosts.Count > 0);
            m_engineJets[i].transform.localScale = new Vector3(m_engineScale * m_blueprint.engineGlowScale, m_engineScale * m_blueprint.engineGlowScale, 1);
        }
    }

    /// <summary>
    /// Disables the module components themselves, which is separate from the isEnabled flag the
    /// power cycle toggles; RestartShip turns them back on.
    /// </summary>
    public void StopShip()
    {
        m_rigidbody.velocity = new UnityEngine.Vector2();
        m_rigidbody.angularVelocity = 0;

        for (int i = 0; i < m_modules.Count; i++)
        {
            m_modules[i].enabled = false;
        }
    }

    public void RestartShip()
    {
        for (int i = 0; i < m_modules.Count; i++)
        {
            m_modules[i].enabled = true;
        }
    }

    void Turn()
    {
        // Looks ahead by adding the rotation the current angular velocity will make in
        // shipTurnAheadSeekTime, so torque reverses before the ship overshoots the enemy bearing.
        m_newRelativeAngle = m_rigidbody.angularVelocity * Settings.Instance.shipTurnAheadSeekTime - m_relativeAngleToEnemy;
        float dir = m_newRelativeAngle > 0f ? -1f : 1f;

        // Reduce the amount torque/second applied if currentAngle matches newAngle (prevents ships rotating at max speed for no reason)
        bool belowMaxTorque = dir > 0f && m_rigidbody.angularVelocity < m_maxTurnSpeed || dir < 0f && m_rigidbody.angularVelocity > -m_maxTurnSpeed;

        if (belowMaxTorque)
        {
            float turnBoost = 1;
            for (int i = 0; i < m_speedBoosts.Count; i++)
            {
                turnBoost += m_speedBoosts[i].turnBonus;
            }
            // Torque is applied only while below the turn cap in the chosen direction. It scales
            // down within 15 degrees of the target, so 6 degrees gives 0.4 of full torque.
            float torqueScale = Mathf.Clamp(Mathf.Abs(m_relativeAngleToEnemy) / 15f, 0f, 1f);
            m_rigidbody.AddTorque(m_torque * dir * torqueScale * turnBoost);
        }
    }

    /// <summary>
    /// Removes the module from every list and the power totals, then recalculates engine force and
    /// caps with the remaining engines. The last module marks the ship destroyed and tells the
    /// battle manager. imminentAllowed false skips both the explosion roll and the gun-loss report.
    /// </summary>
    public void ModuleDestroyed(Module m, bool imminentAllowed = true)
    {
        m_destroyedModuleSlotCount += m.slotCount;
        m_modules.Remove(m);
        m_guns.Remove(m as Gun);
        m_engines.Remove(m as Engine);
        m_warpEngines.Remove(m as WarpEngine);
        m_afterBurners.Remove(m as AfterBurner);
        RemoveModulePower(m);
        CalculateEnginePower(); // Figure out how much forward and turning force the ship has
        CalculateVelocityCaps(); // Using the force, we can now calculate a velocity cap.
        if (m_modules.Count == 0)
        {
            BattleManager.Instance.ShipDestroyed(this);
            m_isDestroyed = true;
        }

        if (imminentAllowed)
        {
            UpdateImminentDestruction();

            if (m_guns.Count == 0 && !m_gunFailureReported)
            {
                m_gunFailureReported = true;
                BattleManager.Instance.GunsDestroyed(this);
            }
        }
    }

    public bool HasGuns()
    {
        return m_guns.Count > 0;
    }

    void UpdateImminentDestruction()
    {
        // The chance grows by the share of destroyed slots above half. For example, with base
        // 0.05, multiplier 0.5 and 30 of 40 slots gone: 0.05 + 0.25 × 0.5 = 0.175 per destroyed
        // module. Below half destroyed, the term is negative.
        float destroyedBeyondHalf = ((float)m_destroyedModuleSlotCount / (float)m_totalModuleSlotCount) - 0.5f;
        float explodeChance = Settings.Instance.shipImminentDestructionBaseChange + (destroyedBeyondHalf * Settings.Instance.shipImminentDestructionMultiplier);

        if (!m_imminentExploded && Random.value < explodeChance)
        {
            ImminentExplode();
        }
    }

    public void ImminentExplode()
    {
        m_imminentExploded = true;
        // The loop ends only because ImminentDestroy takes each module out of m_modules.
        while (m_modules.Count > 0)
        {
            m_modules[0].ImminentDestroy();
        }
    }

    void CalculateVelocityCaps()
    {
        // m_engineTurn is scaled in place. CalculateEnginePower rewrites it before every call to
        // this method, so the factor 50 applies once per recalculation.
        m_engineTurn *= 50;
        // The speed cap rises with force and falls with mass. The first call, from
        // SetupBattlePhysics, sees the unscaled mass; later calls see the mass already multiplied
        // by shipCapReachSeconds.
        m_maxVelocity = m_engineForce * Settings.Instance.shipCapReachSeconds / (m_mass * Settings.Instance.shipForceCapMassMultiplier);
        m_maxTurnSpeed = m_engineTurn * Settings.Instance.shipCapReachSeconds / (m_mass * Settings.Instance.shipTurnCapMassMultiplier);

        // Torque is the turn cap divided by the square of the reach time and by the divider,
        // matching how fast the cap should be reached.
        m_torque = m_maxTurnSpeed / Mathf.Pow(Settings.Instance.shipCapReachSeconds, 2) / Settings.Instance.shipTurnCapMassDivider;
    }

    void CalculateEnginePower()
    {
        float baseEnginePower = m_mass * m_blueprint.baseMovementSpeed * Settings.Instance.shipForceCapMassMultiplier;
        float baseTurnPower = m_mass * m_blueprint.baseTurnSpeed * Settings.Instance.shipTurnCapMassMultiplier;

        // The totals are frozen on the first call: blueprint base power from mass plus the power
        // of every engine present then.
        if (m_firstEngineCalculation)
        {
            m_totalEngineArea = m_engines.Sum(e => e.size.x * e.size.y);
            m_firstEngineCalculation = false;
            m_engineTotalForce = baseEnginePower + m_engines.Select(e => e.enginePower).DefaultIfEmpty(0).Sum();
            m_engineTotalTurn = baseTurnPower + m_engines.Select(e => e.turnSpeed).DefaultIfEmpty(0).Sum();
        }

        int enabledEngineArea = m_engines.Where(e => e.isEnabled).Sum(e => e.size.x * e.size.y);
        float enginePercent = 0f;
        if (m_totalEngineArea != 0)
        {
            // Example: engine areas 2 and 4 with the 4 disabled give 2 / 6 × 0.75 = 0.25, so the
            // force is half the total. With no engines, or all disabled, a quarter of the total
            // remains.
            enginePercent = ((float)enabledEngineArea / (float)m_totalEngineArea) * 0.75f;
        }

        m_engineForce = m_engineTotalForce * 0.25f + m_engineTotalForce * enginePercent;
        m_engineTurn = m_engineTotalTurn * 0.25f + m_engineTotalTurn * enginePercent;
    }

    #endregion
    #region BlueprintAccessors

    public float GetDPS()
    {
        float dps = 0;
        for (int i = 0; i < m_guns.Count; i++)
        {
            if (m_guns[i].attackSpeed > 0)
            {
                // attackSpeed is used as seconds per shot: damage 30 with attackSpeed 0.5 gives 60
                // per second. Guns with zero or negative attackSpeed are left out.
                dps += m_guns[i].damage / m_guns[i].attackSpeed;
            }
        }

        return dps;
    }
    public float GetSpeed()
    {
        // Sum of engine power only; the blueprint's base movement is not included.
        return m_engines.Sum(e => e.enginePower);
    }

    public long GetHP()
    {
        long hp = 0;
        for (int i = 0; i < m_modules.Count; i++)
        {
            // Each module's maxHealth is truncated to an integer before summing, so fractions from
            // the league bonus are dropped.
            hp += (int)m_modules[i].maxHealth;
        }

        return hp;
    }

    public long GetMass()
    {
        long mass = 0;
        for (int i = 0; i < m_modules.Count; i++)
        {
            mass += (int)m_modules[i].mass;
        }

        return mass;
    }

    public int moduleCount
    {
        get
        {
            return m_modules.Count;
        }
    }

    public float baseHealthAlpha
    {
        get
        {
            return m_baseHealthAlpha;
        }
    }

    public float maxRange
    {
        get
        {
            return m_maxRange;
        }
    }

    public UnityEngine.Vector2 gridSize
    {
        get
        {
            return new UnityEngine.Vector2(m_blueprint.width, m_blueprint.height);
        }
    }

    /// <summary>
    /// Real cells are the cells with a module in them.
    /// This size does not change if the ship gets destroyed.
    /// </summary>
    public int GetRealCellCount
    {
        get
        {
            // Counted only on the first read, then cached.
            if (m_realCellCount == 0)
            {
                for (int ix = 0; ix < m_grid.GetLength(0); ix++)
                {
                    for (int iy = 0; iy < m_grid.GetLength(1); iy++)
                    {
                        if (!m_grid[ix, iy].IsEmpty())
                        {
                            m_realCellCount++;
                        }
                    }
                }
            }
            return m_realCellCount;
        }
    }

    public bool isMainPlayer
    {
        get
        {
            return m_isMainPlayer;
        }
        set
        {
            m_isMainPlayer = value;
        }
    }

    public bool isInRange
    {
        get
        {
            return m_isInRange;
        }
    }

    /// <summary>
    /// Cells switch off row by row. The delay is y / height plus 0 to 0.2, times 0.3 in the
    /// coroutine, so for height 10 row 5 waits 0.15 to 0.21 seconds. An inactive ship only records
    /// the flag, since coroutines cannot start on it.
    /// </summary>
    public void HideGrid(bool instant = false)
    {
        m_isGridVisible = false;

        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }

        for (int x = 0; x < m_blueprint.width; x++)
        {
            for (int y = 0; y < m_blueprint.height; y++)
            {
                m_grid[x, y].showHighlight = false;
                if (instant)
                {
                    m_grid[x, y].gameObject.SetActive(false);
                }
                else
                {
                    StartCoroutine(SetCellVisibleDelay(m_grid[x, y], (float)y / (float)m_blueprint.height + Random.Range(0f, 0.2f), false));
                }
            }
        }
    }

    /// <summary>
    /// Refreshes each cell's graphics before showing it, then reveals rows with the same staggered
    /// timing as HideGrid.
    /// </summary>
    public void ShowGrid(bool instant = false)
    {
        m_isGridVisible = true;

        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }

        for (int x = 0; x < m_blueprint.width; x++)
        {
            for (int y = 0; y < m_blueprint.height; y++)
            {
                m_grid[x, y].UpdateGraphics();
                if (instant)
                {
                    m_grid[x, y].gameObject.SetActive(true);
                }
                else
                {
                    StartCoroutine(SetCellVisibleDelay(m_grid[x, y], (float)y / (float)m_blueprint.height + Random.Range(0f, 0.2f), true));
                }
            }
        }
    }

    public bool isGridVisible
    {
        get
        {
            return m_isGridVisible;
        }
    }

    public void SetVisibleInstant()
    {
        for (int x = 0; x < m_blueprint.width; x++)
        {
            for (int y = 0; y < m_blueprint.height; y++)
            {
                if (m_grid[x, y] != null)
                {
                    m_grid[x, y].gameObject.SetActive(true);
                }
            }
        }
    }

    IEnumerator SetCellVisibleDelay(ShipCell cell, float delay, bool visible)
    {
        // The cell may be destroyed before the wait ends, hence the null check.
        yield return new WaitForSeconds(delay * 0.3f);
        if (cell != null)
        {
            cell.gameObject.SetActive(visible);
        }
    }

    public float powerPercentage
    {
        get
        {
            // Generation over usage: 30 and 40 give 0.75. UpdatePowerLogic and the power meter
            // read it.
            return m_powerGain / m_powerUse;
        }
    }

    public bool isSupport {
        get
        {
            return m_isSupport;
        }
        set
        {
            m_isSupport = value;
        }
    }

    public bool isInBattle
    {
        get
        {
            // In battle means started, not over, and holding a live first enemy; Update and
            // FixedUpdate skip their battle logic otherwise.
            return m_battleStarted && !m_isGameOver && m_enemies.Count > 0 && m_enemies[0] != null;
        }
    }

    /// <summary>
    /// Setting it to true stops the warp effect and destroys every cell object.
    /// </summary>
    public bool isGameOver
    {
        set
        {
            m_isGameOver = value;
            if (m_isGameOver)
            {
                m_warpEffect.Kill();
                foreach (ShipCell sc in m_grid)
                {
                    Destroy(sc.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// False without a grid, or when any hull cell that allows a module is still empty.
    /// </summary>
    public bool isValid
    {
        get
        {
            if (m_grid == null)
            {
                return false;
            }

            // Check full
            for (int ix = 0; ix < m_blueprint.width; ix++)
            {
                for (int iy = 0; iy < m_blueprint.height; iy++)
                {
                    if ((int)m_grid[ix, iy].GetModuleFlags() > 0 && m_grid[ix, iy].IsEmpty())
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Returns the first fault in the order GetBattleFaults adds them: NotFull, NoPower, NoGuns,
    /// NoEngine.
    /// </summary>
    public BuildFaults IsBattleReady()
    {
        List<BuildFaults> faults = GetBattleFaults();
        if (faults.Count == 0)
        {
            return BuildFaults.Valid;
        }
        return faults[0];
    }

    public bool hasSupport
    {
        get
        {
            return m_blueprint.supportShip != null;
        }
    }

    public string GetName()
    {
        return BehaviourSingleton<Localizer>.Instance.Convert(m_blueprint.bpName);
    }

    public string GetRawName()
    {
        return m_blueprint.bpName;
    }

    public string GetClassName()
    {
        return BehaviourSingleton<BlueprintDatabase>.Instance.LocalizedCategoryName(m_blueprint.category);
    }

    public string GetDescription()
    {
        return m_blueprint.bpDescription;
    }

    public string blueprintId
    {
        get
        {
            return m_blueprint.name;
        }
    }

    /// <summary>
    /// Computes the scrap cost of the ship
    /// </summary>
    /// <returns>Ship cost in scraps</returns>
    public int GetCost()
    {
        // Example: cost 1000 with a discount of 0.15 gives 850, rounded up to whole scrap.
        float mul = 1.0f;
        mul -= Settings.Instance.GetBPDiscount(m_blueprint.requiredLevel);

        return Mathf.CeilToInt(m_blueprint.cost * mul);
    }

    public int GetHardCost(long softAmount)
    {
        float mul = 1.0f;
        mul -= Settings.Instance.GetBPDiscount(m_blueprint.requiredLevel);

        int maxCost = GetCost();
        float hardCost = m_blueprint.hardCost * mul;
        // The hard cost shrinks with the share of soft cost already covered. For example, hard
        // cost 100, soft cost 1000 and 400 paid give 100 × 0.6 = 60.
        float hardMul = 1f - (float)softAmount / (float)maxCost;
        return Mathf.CeilToInt(hardCost * hardMul);
    }

    /// <summary>
    /// Same world-to-cell mapping as the three-argument overload, without its handling of hits from
    /// behind.
    /// </summary>
    public IntVector2 GetCellPos(UnityEngine.Vector2 pos)
    {
        UnityEngine.Vector2 localPos = transform.InverseTransformPoint(pos.x, pos.y, 0);

        localPos.x += m_grid.GetLength(0) / 2f;
        localPos.y += m_grid.GetLength(1) / 2f;

        IntVector2 cell = new IntVector2();
        cell.x = (int)Mathf.Clamp(localPos.x, 0, m_grid.GetLength(0) - 1);
        cell.y = (int)Mathf.Clamp(localPos.y, 0, m_grid.GetLength(1) - 1);
        return cell;
    }

    public int requiredLevel
    {
        get
        {
            return m_blueprint.requiredLevel;
        }
    }

    public int hardCost
    {
        get
        {
            return m_blueprint.hardCost;
        }
    }

    #endregion
    #region Public methods

    /// <summary>
    /// Only modules that are damaged and still alive are picked; returns null if none.
    /// </summary>
    public ShipBuilding.Modules.Module GetRandomDamagedAliveModule()
    {
        List<ShipBuilding.Modules.Module> modules = new List<ShipBuilding.Modules.Module>();
        foreach (ShipBuilding.Modules.Module m in m_modules)
        {
            if (m.health < m.maxHealth && m.health > 0)
            {
                modules.Add(m);
            }
        }

        if (modules.Count > 0)
        {
            return modules[Random.Range(0, modules.Count)];
        }
        return null;
    }

    /// <summary>
    /// Breadth-first search outward from gridPos. Neighbours are shuffled, so equally near modules
    /// are picked at random. The closed list stops revisits. Returns null when no module is left or
    /// after 1000 expansions.
    /// </summary>
    public ShipCell FindClosestGridCellWithModule(IntVector2 gridPos)
    {
        ShipBuilding.Modules.Module m = m_grid[gridPos.x, gridPos.y].GetModule();
        if (m)
        {
            return m_grid[gridPos.x, gridPos.y];
        }

        List<ShipCell> open = GetNeighbourCellsRandomOrder(gridPos);
        List<ShipCell> closed = new List<ShipCell>();
        closed.AddRange(open);

        int antiHangup = 1000;
        while (open.Count > 0)
        {
            if (!open[0].IsEmpty())
            {
                return open[0];
            }

            // Neighbours already seen are excluded and marked closed immediately, so no cell
            // enters the queue twice.
            List<ShipCell> neighbours = GetNeighbourCellsRandomOrder(open[0].GridPosition, closed);

            open.AddRange(neighbours);
            closed.AddRange(neighbours);

            open.RemoveAt(0);

            antiHangup--;
            if (antiHangup == 0)
            {
                DebugWrapper.Log("1000 loops done, escape!!! openC: " + open.Count + " closed: " + closed.Count);
                break;
            }
        }

        return null;
    }

    public bool HasUndos()
    {
        return m_undoList.Count > 0;
    }

    /// <summary>
    /// Fixed order: left, right, down, up, limited by the blueprint's size.
    /// </summary>
    public List<ShipCell> GetNeighbourCells(ShipCell cell)
    {
        List<ShipCell> cells = new List<ShipCell>();
        if (cell.GridPosition.x > 0)
        {
            cells.Add(m_grid[cell.GridPosition.x - 1, cell.GridPosition.y]);
        }
        if (cell.GridPosition.x < m_blueprint.width - 1)
        {
            cells.Add(m_grid[cell.GridPosition.x + 1, cell.GridPosition.y]);
        }
        if (cell.GridPosition.y > 0)
        {
            cells.Add(m_grid[cell.GridPosition.x, cell.GridPosition.y - 1]);
        }
        if (cell.GridPosition.y < m_blueprint.height - 1)
        {
            cells.Add(m_grid[cell.GridPosition.x, cell.GridPosition.y + 1]);
        }

        return cells;
    }

    /// <summary>
    /// Only categories that occur get a key, unlike GetModuleDistributionData, which lists every
    /// category.
    /// </summary>
    public Dictionary<ModuleCategories, int> GetModuleCounts()
    {
        Dictionary<ModuleCategories, int> counts = new Dictionary<ModuleCategories, int>();
        foreach (Module m in m_modules)
        {
            if (!counts.ContainsKey(m.category))
            {
                counts.Add(m.category, 1);
            }
            else
            {
                counts[m.category]++;
            }
        }

        return counts;
    }

    /// <summary>
    /// Counts are taken per filled hull cell, so a multi-cell module counts several times, but only
    /// zero versus non-zero matters. Scrap launchers do not count as guns, while warp engines and
    /// afterburners count as engines.
    /// </summary>
    internal List<BuildFaults> GetBattleFaults()
    {
        List<BuildFaults> faults = new List<BuildFaults>();
        int modulesWithPower = 0;
        int modulesWithGuns = 0;
        int modulesWithEngines = 0;

        // Needs full grid
        for (int ix = 0; ix < m_blueprint.width; ix++)
        {
            for (int iy = 0; iy < m_blueprint.height; iy++)
            {
                if ((int)m_grid[ix, iy].GetModuleFlags() > 0)
                {
                    if (m_grid[ix, iy].IsEmpty())
                    {
                        if (!faults.Contains(BuildFaults.NotFull))
                        {
                            faults.Add(BuildFaults.NotFull);
                        }
                    }
                    else
                    {
                        Module m = m_grid[ix, iy].GetModule();

                        if (m.powerGeneration > 0)
                        {
                            modulesWithPower++;
                        }
                        if (m is Gun && !(m is ScrapLauncher))
                        {
                            modulesWithGuns++;
                        }
                        if (m is Engine || m is WarpEngine || m is AfterBurner)
                        {
                            modulesWithEngines++;
                        }
                    }
                }
            }
        }

        // Needs to have power generation
        if (modulesWithPower == 0)
        {
            faults.Add(BuildFaults.NoPower);
        }

        // Needs to have at least one gun
        if (modulesWithGuns == 0)
        {
            faults.Add(BuildFaults.NoGuns);
        }

        // Needs to have at least one engine
        if (modulesWithEngines == 0)
        {
            faults.Add(BuildFaults.NoEngine);
        }

        return faults;
    }

    internal UnityEngine.Transform GetCellTransformAt(int x, int y)
    {
        return m_grid[x, y].transform;
    }

    public Dictionary<ModuleCategories, int> GetModuleDistributionData()
    {
        Dictionary<ModuleCategories, int> data = new Dictionary<ModuleCategories, int>();
        var values = Enum.GetValues(typeof(ModuleCategories)).Cast<ModuleCategories>();
        foreach (var value in values)
        {
            data[value] = 0;
        }

        for (int i = 0; i < m_modules.Count; i++)
        {
            // Adds cell area per category, so a 2 by 2 reactor adds 4 to its category.
            data[m_modules[i].category] += m_modules[i].size.x * m_modules[i].size.y;
        }

        return data;
    }

    /// <summary>
    /// Destroys the module objects and empties the cells and all lists, but keeps the cell objects.
    /// Power is then recomputed from the empty list, which leaves it at zero.
    /// </summary>
    internal void ClearAllModules()
    {
        foreach (Module m in m_modules)
        {
            Destroy(m.gameObject);
        }

        foreach (ShipCell c in m_grid)
        {
            c.Clear();
        }
        m_modules.Clear();
        m_guns.Clear();
        m_engines.Clear();
        m_shields.Clear();
        m_warpEngines.Clear();
        m_afterBurners.Clear();
        CalculatePowerUsage();
    }

    internal void Impact(UnityEngine.Vector2 force, UnityEngine.Vector2 push, UnityEngine.Vector3 position)
    {
        float dist = (transform.position - position).magnitude;
        // The force is spread over a disc with the hit's distance from the centre as radius, with
        // an area of at least 1. A hit 2 units away divides the force by about 12.57. The push is
        // a separate impulse at the centre.
        float size = Mathf.PI * (dist * dist);
        // Size of the affected area.. don't dare go below 1
        size = size < 1 ? 1 : size;
        Vector2 impact = force / size;
        m_rigidbody.AddForceAtPosition(impact, position, ForceMode2D.Force);
        m_rigidbody.AddForce(push, ForceMode2D.Impulse);
    }

    public SpriteRenderer spriteRenderer
    {
        get
        {
            return m_spriteRenderer;
        }
    }

    public int durability
    {
        get
        {
            return m_blueprint.durability;
        }
    }

    public float GetAngleToEnemy
    {
        get
        {
            return m_relativeAngleToEnemy;
        }
    }

    public IntVector2 MinSize
    {
        get
        {
            return m_blueprint.GetMinSize();
        }
    }

    internal int ModCount()
    {
        return m_blueprint.mods.Count;
    }

    /// <summary>
    /// The raw mod bit mask. Setting it does not refresh cells or mod sprites; ShowMod and HideMod
    /// do.
    /// </summary>
    public int mods
    {
        get
        {
            return m_modMask;
        }
        set
        {
            m_modMask = value;
        }
    }

    /// <summary>
    /// Replaces the highlight mask. Highlighted mods show their sprites, and their cells are marked
    /// highlighted instead of dimmed.
    /// </summary>
    internal void HighLightMod(int mask)
    {
        m_modHighlightMask = mask;
        UpdateModGrid();
        UpdateModVisibility();
    }

    internal int GetModHardCost(int index)
    {
        return m_blueprint.mods[index].hardCost;
    }

    internal string GetModName(int index)
    {
        return m_blueprint.mods[index].name;
    }

    public float hardRewardForTrade
    {
        get
        {
            return m_blueprint.hardReward;
        }
    }
    #endregion

    /// <summary>
    /// Valid is 0 and is returned by IsBattleReady only when GetBattleFaults finds nothing.
    /// </summary>
    public enum BuildFaults
    {
        Valid = 0,
        NoGuns,
        NoPower,
        NotFull,
        NoEngine
    }

    /// <summary>
    /// BlockedByOthers means the footprint fits but holds modules that would be replaced.
    /// </summary>
    public enum ModulePlacement
    {
        Valid,
        Invalid,
        BlockedByOthers
    }
}
