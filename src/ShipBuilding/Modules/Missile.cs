/*
 * Fires a volley of missiles at once toward an enemy ship. For each missile, Shoot picks an angle
 * offset by the shoot type, applies recoil to the owning ship and spawns a missile through
 * SpawnProjectile. It then places the missile at the launcher and sets its starting velocity along
 * that direction. SpawnProjectile takes a missile from the projectile cache and copies this
 * module's side, target and flight and explosion settings onto it. A single shot sound plays per
 * volley, and the attack cooldown is reset once after all missiles are out.
 */
using UnityEngine;
using ShipBuilding.Projectiles;
using Audio;
using Foundation.Tasks;

namespace ShipBuilding.Modules
{
    public class Missile : Gun
    {
        /// <summary>
        /// Selects how each missile's launch direction is offset from the line to the enemy.
        /// </summary>
        public enum ShootTypes
        {
            Straight = 0,
            Random = 1,
        }

        [SerializeField]
        private ShootTypes m_shootType;
        [SerializeField]
        private float m_missileExplosionRadius;
        [SerializeField]
        private int m_missileCount;
        [SerializeField]
        private float m_missileExplosionForce;
        [SerializeField]
        private float m_missileExplosionPush;
        [SerializeField]
        private ShipBuilding.Projectiles.Missile m_missilePrefab;

        [SerializeField]
        private float m_missileLifetime;
        [SerializeField]
        private float m_missileSpeed;
        [SerializeField]
        private float m_missileStartSpeed;
        [SerializeField]
        private float m_missileAcceleration;
        [SerializeField]
        private float m_missileFlightJitter;
        [SerializeField]
        private float m_missileSameModuleDamageMultiplier;


        public                  float                   missileExplosionRadius          { get { return m_missileExplosionRadius;            } set { m_missileExplosionRadius = value;           } }
        public                  int                     missileCount                    { get { return m_missileCount;                      } set { m_missileCount = value;                     } }
        public                  float                   missileExplosionForce           { get { return m_missileExplosionForce;             } set { m_missileExplosionForce = value;            } }
        public                  float                   missileLifetime                 { get { return m_missileLifetime;                   } set { m_missileLifetime = value;                  } }
        public                  float                   missileSpeed                    { get { return m_missileSpeed;                      } set { m_missileSpeed = value;                     } }
        public                  float                   missileAcceleration             { get { return m_missileAcceleration;               } set { m_missileAcceleration = value;              } }
        public                  float                   missileFlightJitter             { get { return m_missileFlightJitter;               } set { m_missileFlightJitter = value;              } }


        protected override void Shoot( float relativeAngle, float absoluteAngle, Ship enemy )
        {
            BehaviourSingleton<AudioManager>.Instance.Play( AudioManager.Channel.SoundEffectsShoot, m_shootSounds );

            for ( int i = 0; i < m_missileCount; i++ )
            {
                float angleRandom = 0f;
                switch ( m_shootType )
                {
                    case ShootTypes.Random:
                        // Random launches in any direction, from -180° to 180°. The missile is
                        // still given the enemy as its target.
                        angleRandom = Random.Range( -180f, 180f );
                        break;

                    case ShootTypes.Straight:
                        // Straight spreads each missile uniformly within ±m_shootSpread degrees
                        // around the line to the enemy.
                        angleRandom = Random.Range( -m_shootSpread, m_shootSpread );
                        break;
                    // Any other enum value leaves the offset at 0, firing straight at the enemy.
                    default:

                        break;
                }

                Vector3 shootVector = Quaternion.Euler( 0f, 0f, angleRandom ) * ( enemy.transform.position - transform.position ).normalized;
                shootVector = shootVector.normalized;

                // Recoil points away from the launch direction. It is applied once per missile, so
                // the total kick grows with m_missileCount.
                Vector3 force = -shootVector.normalized * m_recoilForce;
                Vector3 push = -shootVector.normalized * m_recoilPush;

                m_ship.Impact( force, push, transform.position );

                ShipBuilding.Projectiles.Missile missile = SpawnProjectile( enemy );
                missile.transform.position = transform.position;
                // The projectile only gets its start speed here. Reaching m_missileSpeed through
                // m_missileAcceleration is left to the missile itself.
                missile.GetComponent<Rigidbody2D>().velocity = shootVector * m_missileStartSpeed;
            }

            // With m_missileCount at zero, the sound still plays and the cooldown is still reset,
            // but nothing is launched.
            m_timeToNextAttack = randomizedAttackTime;
        }

        /// <summary>
        /// Overridable so subclasses can change how a projectile is made. Callers set its position
        /// and velocity after it returns.
        /// </summary>
        protected virtual ShipBuilding.Projectiles.Missile SpawnProjectile(Ship enemy)
        {
            ShipBuilding.Projectiles.Missile missile = NonPersistentSingleton<ProjectileCache>.Instance.Spawn( m_missilePrefab, null ) as ShipBuilding.Projectiles.Missile;
            missile.SetSide( m_side );
            missile.SetTarget( enemy );
            missile.lifetime = m_missileLifetime;
            missile.aliveTime = m_missileLifetime;
            missile.speed = m_missileSpeed;
            missile.acceleration = m_missileAcceleration;
            missile.flightJitter = m_missileFlightJitter;
            missile.damage = m_dmg;
            missile.explosionRadius = m_missileExplosionRadius;
            missile.explosionForce = m_missileExplosionForce;
            missile.explosionPush = m_missileExplosionPush;
            missile.sameModuleDamageMultiplier = m_missileSameModuleDamageMultiplier;
            missile.owner = this;

            return missile;
        }
    }
}
