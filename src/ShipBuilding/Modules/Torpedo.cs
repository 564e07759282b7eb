/*
 * Launches m_torpedoCount torpedoes per shot from the projectile cache. Shoot takes the absolute
 * aim angle for each torpedo, adds a random offset chosen by m_shootType, and then places and
 * rotates the torpedo. SpawnProjectile, which subclasses may override, gives each torpedo its
 * side, target, lifetime, speed, turning, damage and explosion values from this module's fields.
 * All torpedoes in a volley get the same settings; only their launch angles differ.
 */
using UnityEngine;
using ShipBuilding.Projectiles;

namespace ShipBuilding.Modules {
    public class Torpedo : Gun {
        /// <summary>
        /// Random spreads launches over the full circle, and Straight keeps them within
        /// ±m_shootSpread of the aim.
        /// </summary>
        [SerializeField] protected ShootTypes m_shootType;
        [SerializeField] protected float m_torpedoExplosionRadius;
        [SerializeField] protected int m_torpedoCount;
        [SerializeField] protected float m_torpedoExplosionForce;
        [SerializeField] protected ShipBuilding.Projectiles.Torpedo m_torpedoPrefab;
        [SerializeField] protected float m_torpedoLifetime;
        [SerializeField] protected float m_torpedoSpeed;
        [SerializeField] protected float m_torpedoTurningSpeed;

        /// <summary>
        /// The damage multiplyer of the torpedo exploding in the same module group as it was launched from
        /// </summary>
        [SerializeField] float m_torpedoSameModuleMultiplier;

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
            Audio.AudioManager.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            //Spawn our torpedo
            for(int index = 0; index < m_torpedoCount; index++) {
                // Each torpedo's offset adds to the original aim, not to the last torpedo's angle.
                float angle = absoluteAngle;
                // With absoluteAngle 30 and spread 10, Straight gives 20..40 degrees and Random
                // gives -150..210.
                switch(m_shootType) {
                    case ShootTypes.Random:
                    angle += Random.Range(-180f, 180f);
                    break;
                    case ShootTypes.Straight:
                    angle += Random.Range(-m_shootSpread, m_shootSpread);
                    break;
                }

                ShipBuilding.Projectiles.Torpedo torpedo = SpawnProjectile(enemy);
                torpedo.transform.position = transform.position;
                // Subtracting 90 makes the torpedo's local up axis point along the launch angle,
                // so an angle of 90 means no rotation.
                torpedo.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
                // launchDir is used only for the debug line below.
                Vector3 launchDir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0);
                Debug.DrawLine(transform.position, transform.position + launchDir, Color.red, 1f);

            }
            m_timeToNextAttack = randomizedAttackTime;
        }

        protected virtual ShipBuilding.Projectiles.Torpedo SpawnProjectile(Ship enemy) {
            // The cached object is cast with as, so the prefab must hold a Projectiles.Torpedo
            // component.
            ShipBuilding.Projectiles.Torpedo torpedo = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab, null) as ShipBuilding.Projectiles.Torpedo;
            torpedo.SetSide(m_side);
            torpedo.SetTarget(enemy);
            // lifetime and aliveTime both start at the same configured value.
            torpedo.lifetime = m_torpedoLifetime;
            torpedo.aliveTime = m_torpedoLifetime;
            torpedo.speed = m_torpedoSpeed;
            torpedo.turningSpeed = m_torpedoTurningSpeed;
            torpedo.damage = m_dmg;
            torpedo.explosionRadius = m_torpedoExplosionRadius;
            torpedo.explosionForce = m_torpedoExplosionForce;
            torpedo.sameModuleDamageMultiplier = m_torpedoSameModuleMultiplier;
            // The torpedo keeps a reference to the module that launched it.
            torpedo.owner = this;
            return torpedo;
        }

        #region properties
        public float torpedoExplosionRadius { get { return m_torpedoExplosionRadius; } set { m_torpedoExplosionRadius = value; } }

        public int torpedoCount { get { return m_torpedoCount; } set { m_torpedoCount = value; } }

        public float torpedoExplosionForce { get { return m_torpedoExplosionForce; } set { m_torpedoExplosionForce = value; } }

        public float torpedoLifetime { get { return m_torpedoLifetime; } set { m_torpedoLifetime = value; } }

        public float torpedoSpeed { get { return m_torpedoSpeed; } set { m_torpedoSpeed = value; } }

        public float torpedoTurnSpeed { get { return m_torpedoTurningSpeed; } set { m_torpedoTurningSpeed = value; } }
        #endregion

        public enum ShootTypes { Straight, Random }
    }
}
