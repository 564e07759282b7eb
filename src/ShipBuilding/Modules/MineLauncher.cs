/*
 * Lays a string of mines, one every m_deployDelay seconds, after each shot. Shoot only arms the
 * deployment and parks the attack cooldown at float.MaxValue. ModuleUpdate then spawns mines from
 * the projectile cache at the launcher's position until m_mineCount have been laid. Only then is
 * the normal randomized cooldown restored.
 */
using UnityEngine;
using ShipBuilding.Projectiles;
using Audio;
using Foundation.Tasks;

namespace ShipBuilding.Modules
{
    public class MineLauncher : Gun
    {
        /// <summary>
        /// Mines per volley. Even at zero or below, one mine is still laid, because the count is
        /// checked only after a spawn.
        /// </summary>
        [SerializeField]
        private int           m_mineCount;
        [SerializeField]
        private float         m_deployDelay;
        [SerializeField]
        private float         m_mineExplosionRadius;
        [SerializeField]
        private float         m_mineExplosionForce;
        [SerializeField]
        private Mine          m_minePrefab;
        [SerializeField]
        private float         m_mineLifetime;
        [SerializeField]
        private float         m_mineSameModuleDamageMultiplier;

        private bool          m_deploying;
        private int           m_deployedCount;
        /// <summary>
        /// Counts down every frame, even when not deploying. The first mine of a volley drops on
        /// the next update if the delay has already elapsed.
        /// </summary>
        private float         m_deployTimer;


        public                      float                   mineExplosionRadius             { get { return m_mineExplosionRadius;           } set { m_mineExplosionRadius = value;          } }
        public                      int                     mineCount                       { get { return m_mineCount;                     } set { m_mineCount = value;                    } }
        public                      float                   mineExplosionForce              { get { return m_mineExplosionForce;            } set { m_mineExplosionForce = value;           } }
        public                      float                   mineLifetime                    { get { return m_mineLifetime;                  } set { m_mineLifetime = value;                 } }


        protected override void Shoot( float relativeAngle, float absoluteAngle, Ship enemy )
        {
            m_deploying = true;
            m_deployedCount = 0;
            // The cooldown is held at its maximum so no new volley can start before this one has
            // finished.
            m_timeToNextAttack = float.MaxValue;
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            m_deployTimer -= Time.deltaTime;

            if ( m_deploying && m_deployTimer < 0f )
            {
                BehaviourSingleton<AudioManager>.Instance.Play( AudioManager.Channel.SoundEffectsShoot, m_shootSounds );

                // Example: 3 mines with a 0.5 s delay drop at about 0, 0.5 and 1.0 seconds into
                // the volley.
                m_deployTimer = m_deployDelay;

                // Each mine comes from the shared cache and is configured with this module's side,
                // damage and explosion settings. Both lifetime and aliveTime start at
                // m_mineLifetime.
                Mine mine = NonPersistentSingleton<ProjectileCache>.Instance.Spawn( m_minePrefab, null ) as Mine;
                mine.SetSide( m_side );
                mine.lifetime = m_mineLifetime;
                mine.aliveTime = m_mineLifetime;
                mine.damage = m_dmg;
                mine.explosionRadius = m_mineExplosionRadius;
                mine.explosionForce = m_mineExplosionForce;
                mine.transform.position = transform.position;
                mine.sameModuleDamageMultiplier = m_mineSameModuleDamageMultiplier;
                mine.owner = this;

                m_deployedCount++;

                if ( m_deployedCount >= m_mineCount )
                {
                    m_deploying = false;
                    // The regular cooldown starts only after the last mine is laid.
                    m_timeToNextAttack = randomizedAttackTime;
                }
            }
        }
    }



}
