/*
 * Shoots down nearby enemy projectiles on a cooldown. Each ModuleUpdate counts the timer down, and
 * once it drops below zero it sweeps a circle of m_radius on the Projectile layer. It takes the
 * first hit whose Projectile side differs from this module's and checks it for Missile, Torpedo
 * and Mine components in that order. A matched projectile is made to explode if a roll against its
 * own chance succeeds, and a beam effect is drawn to it. The cooldown restarts whether or not the
 * roll succeeds. A projectile that matches none of the three types leaves the timer below zero, so
 * the scan repeats on the next update.
 */
using System.Linq;
using UnityEngine;
using ShipBuilding.Projectiles;
using Audio;

namespace ShipBuilding.Modules {
    public class PointDefense : Module {
        /// <summary>
        /// Counts down every update and allows a scan only while below zero; it starts at zero, so
        /// the first update already scans.
        /// </summary>
        float m_shootTimer;

        #region Parameters

        /// <summary>
        /// The amount of time till we can fire again
        /// </summary>
        [SerializeField] float m_shootDelay = 0.5f;

        /// <summary>
        /// Beam effect spawned for each successful shot and stretched from this module to the
        /// projectile.
        /// </summary>
        [SerializeField] LaserEffect m_beamPrefab;
        [SerializeField] AudioClip m_beamSound;

        /// <summary>
        /// the chance we pew pew a missile
        /// </summary>
        [SerializeField] private float m_shootDownChanceMissile = 0.5f;

        /// <summary>
        /// the chance we pew pew a torpedo
        /// </summary>
        [SerializeField] private float m_shootDownChanceTorpedo = 0.5f;

        /// <summary>
        /// Compared against Random.value like the other chances, so 0.5 means roughly half of the
        /// attempts on a mine succeed.
        /// </summary>
        [SerializeField] private float m_shootDownChanceMine = 0.5f;

        /// <summary>
        /// the range we lock on to a missile
        /// </summary>
        [SerializeField] float m_radius = 20;
        #endregion

        /// <summary>
        /// Used only to colour the gizmo; it is set when the last scan found an enemy projectile.
        /// </summary>
        bool m_hit;

        public float ShootDelay { get { return m_shootDelay; } set { m_shootDelay = value; } }
        public float ShootDownChanceMissile { get { return m_shootDownChanceMissile; } set { m_shootDownChanceMissile = value; } }
        public float ShootDownChanceTorpedo { get { return m_shootDownChanceTorpedo; } set { m_shootDownChanceTorpedo = value; } }
        public float ShootDownChanceMine { get { return m_shootDownChanceMine; } set { m_shootDownChanceMine = value; } }
        public float Radius { get { return m_radius; } set { m_radius = value; } }

        void OnDrawGizmos() {
            Gizmos.color = m_hit ? Color.red : Color.blue;
            // Gray while cooling down; otherwise red or blue shows whether the last scan found a
            // target.
            Gizmos.color = (m_shootTimer < 0) ? Gizmos.color : Color.gray;
            Gizmos.DrawWireSphere(transform.position, m_radius);
        }

        protected override void ModuleUpdate() {
            base.ModuleUpdate();
            m_shootTimer -= Time.deltaTime;
            if(m_shootTimer < 0) {
                m_hit = false;
                // Each scan considers one projectile: the first in range that is not this side's own.
                RaycastHit2D hit = Physics2D.CircleCastAll(transform.position, m_radius, Vector2.up, .1f, LayerMask.GetMask("Projectile")).FirstOrDefault(h => h.collider.GetComponent<Projectile>().side != m_side);
                // Check for the closest missile
                if(hit) {
                    m_hit = true;
                    Collider2D collider = hit.collider;
                    if(collider) {
                        {
                            ShipBuilding.Projectiles.Missile missile = collider.gameObject.GetComponent<ShipBuilding.Projectiles.Missile>();
                            // The missile check returns early, so a collider carrying a Missile
                            // never reaches the torpedo or mine checks.
                            if(missile && missile.side != m_side) {
                                if(Random.value < m_shootDownChanceMissile) {
                                    Debug.DrawLine(transform.position, missile.transform.position, Color.blue, 1);
                                    ShootBeam(transform.position, missile.transform.position);
                                    missile.Explode();
                                }
                                // The delay restarts even after a failed roll, so a miss costs a
                                // full m_shootDelay.
                                m_shootTimer = m_shootDelay;
                                return;
                            }
                        }
                        {
                            ShipBuilding.Projectiles.Torpedo torpedo = collider.gameObject.GetComponent<ShipBuilding.Projectiles.Torpedo>();
                            // There is no return here, so the mine check below also runs on the
                            // same collider.
                            if(torpedo && torpedo.side != m_side) {
                                if(Random.value < m_shootDownChanceTorpedo) {
                                    Debug.DrawLine(transform.position, torpedo.transform.position, Color.blue, 1);
                                    ShootBeam(transform.position, torpedo.transform.position);
                                    torpedo.Explode();
                                }
                                m_shootTimer = m_shootDelay;
                            }
                        }

                        {
                            ShipBuilding.Projectiles.Mine mine = collider.gameObject.GetComponent<ShipBuilding.Projectiles.Mine>();
                            if(mine && mine.side != m_side) {
                                if(Random.value < m_shootDownChanceMine) {
                                    Debug.DrawLine(transform.position, mine.transform.position, Color.blue, 1);
                                    ShootBeam(transform.position, mine.transform.position);
                                    mine.Explode();
                                }
                                // The delay is set only when a torpedo or mine matched.
                                m_shootTimer = m_shootDelay;
                            }
                        }
                    }
                }
            }
        }

        void ShootBeam(Vector3 start, Vector3 end) {
            // Each beam plays the laser sound, passing a random value between -0.1 and 0.1 to
            // Play.
            AudioManager.Instance.Play(AudioManager.Channel.SoundEffectsLaser, m_beamSound, Random.Range(-.1f, .1f));
            // The beam is spawned at the module and its endpoints are set afterwards; if Spawn
            // does not return a LaserEffect, only the sound plays.
            LaserEffect laser = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, transform.position) as LaserEffect;
            if(laser != null) {
                laser.SetPoints(start, end);
            }
        }
    }
}
