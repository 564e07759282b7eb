using UnityEngine;
using Audio;
using ShipBuilding.Modules;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Base of the pooled projectiles. ProjectileCache activates an instance and the launcher
    /// configures it; it flies in FixedUpdate, checks the stretch it moved since the last step with a
    /// raycast against the target side's hull and shield layers, and on a hit damages what it hit.
    /// It goes back to the pool by deactivating itself.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        [SerializeField] protected Effect m_explosionEffect;
        [SerializeField] protected AudioClip m_explosionSound;

        protected int m_side;
        protected Ship m_target;
        protected int m_hitMask;
        protected float m_lifetime;
        protected float m_aliveTime;
        protected float m_speed;
        protected float m_damage;
        protected float m_explosionRadius;
        protected float m_explosionForce;
        protected float m_explosionPush;
        protected float m_sameModuleDamageMultiplier = 1f;
        protected Gun m_owner;
        protected Rigidbody2D m_body;

        private Vector2 m_velocity;
        private Vector2 m_lastPosition;
        private bool m_tracking;
        private bool m_wasPaused;
        private Vector2 m_pausedVelocity;

        public int side { get { return m_side; } }
        public float lifetime { get { return m_lifetime; } set { m_lifetime = value; } }
        public float aliveTime { get { return m_aliveTime; } set { m_aliveTime = value; } }
        public float speed { get { return m_speed; } set { m_speed = value; } }
        public float damage { get { return m_damage; } set { m_damage = value; } }
        public float explosionRadius { get { return m_explosionRadius; } set { m_explosionRadius = value; } }
        public float explosionForce { get { return m_explosionForce; } set { m_explosionForce = value; } }
        public float explosionPush { get { return m_explosionPush; } set { m_explosionPush = value; } }
        public float sameModuleDamageMultiplier { get { return m_sameModuleDamageMultiplier; } set { m_sameModuleDamageMultiplier = value; } }
        public Gun owner { get { return m_owner; } set { m_owner = value; } }

        /// <summary>Seconds since launch.</summary>
        protected float age { get { return m_lifetime - m_aliveTime; } }

        protected virtual void Awake()
        {
            m_body = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// A pooled instance is re-enabled before the launcher sets it up, so old state is cleared.
        /// </summary>
        protected virtual void OnEnable()
        {
            m_target = null;
            m_hitMask = 0;
            m_owner = null;
            m_tracking = false;
            m_wasPaused = false;
            m_sameModuleDamageMultiplier = 1f;
            velocity = Vector2.zero;
        }

        public void SetSide(int value)
        {
            m_side = value;
        }

        /// <summary>
        /// The target's side decides what the projectile can hit: its hull layer and the shield
        /// layer two above it, as for hitscan guns.
        /// </summary>
        public void SetTarget(Ship target)
        {
            m_target = target;
            int mask = target.mask;
            m_hitMask = mask | (mask << 2);
        }

        protected Vector2 velocity
        {
            get { return m_body != null ? m_body.velocity : m_velocity; }
            set
            {
                if (m_body != null)
                {
                    m_body.velocity = value;
                }
                m_velocity = value;
            }
        }

        protected bool targetAlive
        {
            get { return m_target != null && m_target.gameObject.activeInHierarchy && m_target.moduleCount > 0; }
        }

        private void FixedUpdate()
        {
            if (UpdatePause())
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            m_aliveTime -= dt;
            if (m_aliveTime <= 0f)
            {
                Expire();
                return;
            }

            if (m_tracking && CheckHit())
            {
                return;
            }

            // The next step checks the stretch from here to wherever this step's motion ends.
            m_lastPosition = transform.position;
            m_tracking = true;

            Fly(dt);
            if (m_body == null)
            {
                transform.position += (Vector3)(m_velocity * dt);
            }
        }

        /// <summary>
        /// Holds the projectile still while the battle is paused, and gives back its speed after.
        /// </summary>
        private bool UpdatePause()
        {
            BattleManager battle = BattleManager.Instance;
            if (battle != null && battle.isPaused)
            {
                if (!m_wasPaused)
                {
                    m_wasPaused = true;
                    m_pausedVelocity = velocity;
                }
                velocity = Vector2.zero;
                return true;
            }

            if (m_wasPaused)
            {
                m_wasPaused = false;
                velocity = m_pausedVelocity;
            }
            return false;
        }

        /// <summary>Moves (sets the velocity) for one physics step.</summary>
        protected virtual void Fly(float dt)
        {
        }

        /// <summary>
        /// Looks along the stretch moved since the last step; true when something was hit.
        /// </summary>
        protected virtual bool CheckHit()
        {
            if (m_hitMask == 0)
            {
                return false;
            }

            Vector2 now = transform.position;
            Vector2 step = now - m_lastPosition;
            float length = step.magnitude;
            if (length < 0.0001f)
            {
                return false;
            }

            RaycastHit2D hit = Physics2D.Raycast(m_lastPosition, step / length, length, m_hitMask);
            if (hit.collider != null)
            {
                Detonate(hit.collider, hit.point, step / length);
                return true;
            }
            return false;
        }

        /// <summary>Lifetime over: burns out where it is.</summary>
        protected virtual void Expire()
        {
            Explode();
        }

        /// <summary>
        /// Blows up without hitting anything (burn-out, or shot down by point defence).
        /// </summary>
        public void Explode()
        {
            if (m_explosionSound != null)
            {
                AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsExplosion, m_explosionSound);
            }
            if (m_explosionEffect != null)
            {
                NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion(m_explosionRadius, m_explosionEffect, transform.position);
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hits what the collider belongs to: an enemy ship takes explosion damage around the
        /// module nearest to the point and a push, an enemy shield or scrap takes the damage.
        /// </summary>
        protected void Detonate(Collider2D collider, Vector2 point, Vector2 direction)
        {
            transform.position = new Vector3(point.x, point.y, transform.position.z);

            Ship ship = collider.GetComponent<Ship>();
            if (ship != null)
            {
                if (ship.side != m_side && ship.isInBattle)
                {
                    ShipCell cell = ship.FindClosestGridCellWithModule(ship.GetCellPos(point));
                    if (cell != null)
                    {
                        if (m_owner != null)
                        {
                            BattleManager.Instance.LastDamageDone(m_owner);
                        }
                        ship.DealExplosionDamage(m_damage, cell.GridPosition, m_explosionRadius, m_sameModuleDamageMultiplier);
                        OnShipHit(ship, cell.GridPosition);
                    }
                    ship.Impact(direction * m_explosionForce, direction * m_explosionPush, point);
                }
            }
            else
            {
                EnergyShield shield = collider.GetComponent<EnergyShield>();
                if (shield != null && shield.side != m_side)
                {
                    shield.FlashPosition(point);
                    shield.TakeDamage(m_damage, false, 0f, false, true);
                }

                Scrap scrap = collider.GetComponent<Scrap>();
                if (scrap != null && scrap.side != m_side)
                {
                    scrap.TakeDamage(m_damage);
                }
            }

            Explode();
        }

        /// <summary>Extra effect on a ship after the damage (EMP).</summary>
        protected virtual void OnShipHit(Ship ship, IntVector2 cell)
        {
        }

        /// <summary>Turns the sprite's up axis along a direction.</summary>
        protected void FaceAlong(Vector2 direction)
        {
            if (direction.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f);
            }
        }
    }
}
