/*
 * Base for every ship module. It holds design-time stats (size, armor, power, mass, costs, display
 * data) and the per-battle state (health, side, owning ship, grid cell, temporary offline time).
 * Each frame in battle, Update counts down the offline time and calls the overridable ModuleUpdate
 * only once it has expired. It also tells the ship whenever the powered state flips. TakeDamage
 * scales incoming damage by the battle multiplier, applies armor or laser reflection, raises
 * events, and on death explodes, notifies the ship and destroys the object. Cost helpers, a bounce
 * tween and horizontal flipping round it out.
 */
using System.Collections.Generic;
using Assets.Scripts.Effects;
using UI;
using UnityEngine;
using Audio;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Newtonsoft.Json;

namespace ShipBuilding.Modules
{
    public class Module : DestryoableObject
    {
        [SerializeField]
        private int                                             m_requiredPlayerLevel;
        [SerializeField]
        private int                                             m_techTreeIndex;
        [SerializeField, EnumFlags]
        private ModuleTypes                                     m_type;
        [SerializeField]
        private ModuleCategories                                m_category;
        [SerializeField]
        private IntVector2                                      m_size;
        [SerializeField]
        private Sprite                                          m_icon;
        [SerializeField]
        private int                                             m_armor;
        [SerializeField]
        private float                                           m_reflect;
        [SerializeField]
        private float                                           m_powerUsage;
        [SerializeField]
        private float                                           m_powerGeneration;
        [SerializeField]
        private float                                           m_mass;
        [SerializeField]
        private ModuleGeneralStats                              m_durabilityStat = ModuleGeneralStats.Off;
        [SerializeField]
        protected float                                         m_maxHealth;
        [SerializeField]
        private ModuleGeneralStats                              m_damageStat = ModuleGeneralStats.Off;
        [SerializeField]
        private ModuleGeneralStats                              m_powerUseStat = ModuleGeneralStats.Off;
		[SerializeField]
        private ModuleGeneralStats                              m_powerGenStat = ModuleGeneralStats.Off;
        [SerializeField]
        private int                                             m_explosionRadius;
        [SerializeField]
        private float                                           m_explosionDamage;

        [SerializeField]
        private int                                             m_cost;
        [SerializeField]
        private int                                             m_hardCost;
        [SerializeField]
        private ParticleEffect                                  m_internalExplosionPrefab;

        [SerializeField]
        private string                                          m_name;
        [SerializeField]
        private string                                          m_description;

        [SerializeField]
        private ModuleStats                                     m_weaponArmorStat;
        [SerializeField]
        private ModuleStats                                     m_weaponShieldStat;
        [SerializeField]
        private ModuleStats                                     m_defenseBallisticStat;
        [SerializeField]
        private ModuleStats                                     m_defenseMissileStat;
        [SerializeField]
        private ModuleStats                                     m_defenseEnergyStat;

        [SerializeField]
        private AudioClip                                       m_explosionAudioClip;


        /// <summary>
        /// The bounce tween that is running, kept so a new bounce can kill it first.
        /// </summary>
        private Sequence m_sequence;

        protected Ship m_ship;
        /// <summary>
        /// Replaced by the list passed to StartBattle.
        /// </summary>
        protected List<Ship> m_enemies = new List<Ship>();
        /// <summary>
        /// A single-bit layer mask derived from m_side by SetSide.
        /// </summary>
        protected LayerMask m_mask;
        protected int m_side;
        protected float m_health;
        /// <summary>
        /// Keeps the half-health event to once per battle. StartBattle clears it.
        /// </summary>
        private bool m_damageHalfEventSent = false;
        private ShipCell m_cell;
        protected bool m_isEnabled = true;
        /// <summary>
        /// Seconds the module stays offline. Update counts it down, and ModuleUpdate is skipped
        /// while it is above zero.
        /// </summary>
        private float m_temporaryOfflineTime;
        private string m_moduleKey = string.Empty;
        /// <summary>
        /// The offline state last reported to the ship, so SetModulePowered is called only on a
        /// change.
        /// </summary>
        private bool m_lastOffline;
        /// <summary>
        /// Zero marks the unflipped scale as not yet captured. Flip or Unflip fills it on first
        /// use.
        /// </summary>
        private Vector3 m_originalScale = Vector3.zero;


        /// <summary>
        /// Serializes the size and the maximum health (not current health) into a JSON object with
        /// the keys "size" and "health".
        /// </summary>
        public string GetStats()
        {
            Dictionary<string, object> stats = new Dictionary<string, object>
            {
                { "size", m_size },
                { "health", m_maxHealth }
            };

            return JsonConvert.SerializeObject(stats);
        }

        /// <summary>
        /// Each battle starts at full health, and the editor sprite is hidden.
        /// </summary>
        public virtual void StartBattle( List<Ship> enemies )
        {
            m_enemies = enemies;
            m_health = m_maxHealth;
            m_damageHalfEventSent = false;
            this.GetComponent<SpriteRenderer>().enabled = false;            
        }

        public virtual void OnModulePlaced()
        {
        }

        public void SetKey( string key )
        {
            m_moduleKey = key;
        }

        public void SetColor( Color color )
        {
            GetComponent<SpriteRenderer>().color = color;
        }

        public ModuleTypes moduleType { get { return m_type; } }
        public Sprite icon { get { return m_icon; } }
        public IntVector2 size { get { return m_size; } set { m_size = value; } }
        public string moduleKey { get { return m_moduleKey; } }

        public Vector2 GetSizeVector()
        {
            return new Vector2(m_size.x, m_size.y);
        }

        public IntVector2 GetSize()
        {
            return m_size;
        }

        public int slotCount { get { return m_size.x * m_size.y; } }

        void Update()
        {
            if ( m_ship != null && m_ship.isInBattle )
            {
                // temporary module offline
                m_temporaryOfflineTime -= Time.deltaTime;

                bool offline = true;

                // ModuleUpdate runs only on frames when the offline time has run out. The timer
                // keeps falling below zero afterwards.
                if (m_temporaryOfflineTime <= 0f)
                {
                    offline = false;
                    ModuleUpdate();
                }

                if (m_lastOffline != offline)
                {
                    m_lastOffline = offline;
                    m_ship.SetModulePowered(this, offline);
                }
            }
            else
            {
                // Called every frame while the ship is not in battle, including when no ship is
                // assigned.
                ShipOutOfBattle();
            }
        }

        protected virtual void ShipOutOfBattle()
        {
        }

        protected virtual void ModuleUpdate()
        {
        }

        /// <summary>
        /// Removes the module at once: a zero-damage explosion effect, a destroyed event, and the
        /// ship notified with false. The object is deactivated, not destroyed.
        /// </summary>
        public void ImminentDestroy()
        {
            m_health = 0f;

            Explode( false );
            EventManager.Send( new ModuleDestroyedEvent() { module = this } );
            m_ship.ModuleDestroyed( this, false );
            gameObject.SetActive( false );
        }

        /// <summary>
        /// Both the hit and its per-second rate are scaled by the battle's damage multiplier first.
        /// Hits arriving once health is zero or below are ignored.
        /// </summary>
        public override void TakeDamage( float dmg, bool armorFromDPS = false, float dps = 0f, bool isLaser = false, bool isExplosive = false )
        {
            float fDmg = dmg * BehaviourSingleton<BattleManager>.Instance.dmgMultiplier;
            float fDPS = dps * BehaviourSingleton<BattleManager>.Instance.dmgMultiplier;

            if ( m_health > 0f )
            {
                float dealDmg = fDmg;

                if ( armorFromDPS && fDPS > 0 )
                {
                    // Armor reduction calculations

                    float modifier = 0;

                    if ( isLaser )
                    {
                        // Laser damage ignores armor and is multiplied by m_reflect instead.
                        modifier = m_reflect;
                    }
                    else
                    {
                        // The fraction of the rate that gets through armor. At 50 dps against 10
                        // armor the modifier is 0.8, so a 2-point frame tick deals 1.6. Armor at
                        // or above the rate clamps to 0.
                        modifier = ( fDPS - m_armor ) / fDPS;
                    }

                    dealDmg = Mathf.Max( 0, fDmg * modifier );
                }
                else
                {
                    // Normal armor reduction
                    dealDmg = Mathf.Max( 0, fDmg - m_armor );
                }

                base.TakeDamage( dealDmg, armorFromDPS, fDPS, isLaser, isExplosive );

                m_health -= dealDmg;

                EventManager.Send( new ModuleDamagedEvent() { module = this, damage = dealDmg } );

                // Fires on the first hit that takes health below half of maximum.
                if ( !m_damageHalfEventSent && m_health < m_maxHealth/2)
                {
                    m_damageHalfEventSent = true;

                    EventManager.Send( new ModuleLostHalfHealth() { module = this } );
                }

                // Death deals explosion damage to neighbours, raises the event, tells the ship
                // with true, and destroys the game object.
                if ( m_health <= 0f )
                {
                    Explode( true );
                    EventManager.Send( new ModuleDestroyedEvent() { module = this } );
                    m_ship.ModuleDestroyed( this, true );

                    Destroy( gameObject );
                }
            }
        }

        /// <summary>
        /// Does nothing when m_explosionRadius is 0. Area damage needs m_cell and m_ship set,
        /// because it hits the owning ship's grid around this module's cell.
        /// </summary>
        void Explode(bool doDamage)
        {
            if ( m_explosionRadius > 0 )
            {
                if(m_explosionAudioClip != null)
                {
                    BehaviourSingleton<AudioManager>.Instance.Play( AudioManager.Channel.SoundEffectsGeneric, m_explosionAudioClip );
                }

                if ( doDamage )
                {
                    m_ship.DealAoeDamageAt( m_explosionDamage, m_cell.GridPosition, m_explosionRadius );
                }

                NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion( m_explosionRadius, m_internalExplosionPrefab, transform.position );
            }
        }

        /// <summary>
        /// Scales the hard cost by the share of the full cost that soft currency does not cover,
        /// rounded up. For cost 100, hard 20 and soft 40: 20 × 0.6 = 12. Soft equal to the cost
        /// gives 0, and more soft goes below 0.
        /// </summary>
        public int GetHardCost(int soft)
        {
            int fullCost = this.m_cost;
            int hardCost = this.m_hardCost;
            float uncoveredRate = 1 - (float)soft/(float)fullCost;
            return Mathf.CeilToInt(hardCost * uncoveredRate);
        }

        /// <summary>
        /// Soft 40 against cost 100 returns 60. Soft of 100 or more returns the full 100.
        /// </summary>
        public int GetSoftCost( int soft )
        {
            if (soft >= this.m_cost)
            {
                return this.m_cost;
            }

            return (this.m_cost - soft);
        }

        #region properties

        public int side                 { get { return m_side; } }
        public virtual void SetSide (int value)
        {
            m_side = value;
            // Two to the power of side: side 0 gives mask 1, side 1 gives mask 2.
            m_mask = (LayerMask)(int)Mathf.Pow( 2, m_side );
        }
        public Ship ship { get { return m_ship; } set { m_ship = value; } }
        public float mass               { get { return m_mass; } set { m_mass = value; } }
        public float health { get { return m_health; } set { m_health = value; } }
        public float maxHealth { get { return m_maxHealth; } set { m_maxHealth = value; } }
        public float powerUsage { get { return m_powerUsage; } set { m_powerUsage = value; } }
        public float powerGeneration { get { return m_powerGeneration; } set { m_powerGeneration = value; } }
        public bool isEnabled { get { return m_isEnabled; } set { m_isEnabled = value; } }
        public ShipCell cell { get { return m_cell; } set { m_cell = value; } }
        /// <summary>
        /// Values are truncated to whole armor points, so 7.9 becomes 7.
        /// </summary>
        public float armor { get { return m_armor; } set { m_armor = (int)value; } }
		
		public virtual void OnModuleDragged(){ }
         
        public string moduleName { get { return m_name; } set { m_name = value; } }
        public string description       { get { return m_description; } }
        public ModuleCategories category { get { return m_category; } }
        /// <summary>
        /// Truncated to an int, like armor.
        /// </summary>
        public float explosionRadius { get { return m_explosionRadius; } set { m_explosionRadius = (int)value; } }
        public float explosionDamage { get { return m_explosionDamage; } set { m_explosionDamage = value; } }
        public float reflect { get { return m_reflect; } set { m_reflect = value; } }
        public int cost { get { return m_cost; } set { m_cost = value; } }
        public int requiredPlayerLevel { get { return m_requiredPlayerLevel; } set { m_requiredPlayerLevel = value; } }
        public int techTreeIndex { get { return m_techTreeIndex; } set { m_techTreeIndex = value; } }

        /// <summary>
        /// Setting this above zero takes the module offline for that many seconds of battle time.
        /// </summary>
        public float temporaryOfflineTime { get { return m_temporaryOfflineTime; } set{ m_temporaryOfflineTime = value; } }

        // -- Stats

        public int hardCost { get { return m_hardCost; } set { m_hardCost = value; } }
        public ModuleGeneralStats durabilityStat { get { return m_durabilityStat; } }
        public ModuleGeneralStats        damageStat { get { return m_damageStat; } }
        public ModuleGeneralStats powerUseStat { get { return m_powerUseStat; } }
        public ModuleStats weaponArmorStat { get { return m_weaponArmorStat; } }
        public ModuleStats weaponShieldStat { get { return m_weaponShieldStat; } }
        public ModuleStats defenseBallisticStat { get { return m_defenseBallisticStat; } }
        public ModuleStats defenseEnergyStat { get { return m_defenseEnergyStat; } }
        public ModuleStats defenseMissileStat { get { return m_defenseMissileStat; } }
		public ModuleGeneralStats powerGenStat { get { return m_powerGenStat; } }

        #endregion
          
        /// <summary>
        /// Quick squash to 75% scale and back, 0.2 seconds in total, from whatever scale the module
        /// has right now. A bounce still running is stopped first.
        /// </summary>
        public void Bounce()
        {
            if ( m_sequence != null )
                m_sequence.Kill();

            m_sequence = new Sequence();
            m_sequence.loops = 1;

            Vector3 originalScale = transform.localScale;

            // Each tween targets a multiple of the scale captured at call time, so a bounce
            // started mid-tween uses the shrunken scale as its base.
            m_sequence.Append( HOTween.To( transform, 0.05f, "localScale", originalScale * 0.75f ) );
            m_sequence.Append( HOTween.To( transform, 0.15f, "localScale", originalScale ) );

            m_sequence.Play();
        }

        /// <summary>
        /// Mirrors the module on x relative to its first captured scale, so calling it twice leaves
        /// it flipped rather than toggling.
        /// </summary>
        internal void Flip ()
        {
            if (m_originalScale == Vector3.zero)
                m_originalScale = transform.localScale;

            transform.localScale = new Vector3( -m_originalScale.x, m_originalScale.y, m_originalScale.z );
        }

        internal void Unflip()
        {
            if ( m_originalScale == Vector3.zero )
                m_originalScale = transform.localScale;

            // Restores the captured scale. If this is the first call, the current scale is
            // captured and kept.
            transform.localScale = new Vector3( m_originalScale.x, m_originalScale.y, m_originalScale.z );
        }
    }
}
