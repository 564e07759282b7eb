/*
 * Runs a continuous beam weapon: Shoot starts a timed burst and picks a target, and
 * UpdateShootingCycle then runs every frame until the burst time runs out. Shoot casts a first ray
 * toward the enemy, offset by a random spread. If it strikes an enemy ship cell or enemy scrap,
 * that transform is tracked for the whole burst. Otherwise the beam keeps its direction relative
 * to the gun. Each frame the cycle re-aims, casts a longer ray, deals time-scaled damage,
 * stretches the beam effect and keeps a looping sound alive. ModuleUpdate runs the base gun update
 * only while no burst is active.
 */
using UnityEngine;
using Assets.Scripts.Effects;
using Audio;

namespace ShipBuilding.Modules
{
    public class Laser : Gun
    {
        [SerializeField]
        private AudioClip m_shootLoopSound;
        [SerializeField]
        private AudioClip m_shootStopSound;

        /// <summary>
        /// Full burst length in seconds for a ray that found something. It is also the denominator
        /// of the incremental-damage progress. The duration property reads and writes it.
        /// </summary>
        [SerializeField]
        private float m_maxShootDuration = 3f;

        /// <summary>
        /// Seconds left in the current burst. It is set by Shoot, counts down once per frame, and
        /// ends the burst at zero or below.
        /// </summary>
        private float m_shootDuration;
        private bool m_shooting;
        private Vector3 m_shootVector;
        private float m_angleRandom;
        /// <summary>
        /// The enemy cell or scrap the beam follows. Null means a free beam that only turns with
        /// the gun.
        /// </summary>
        private Transform m_transformToTrack;
        /// <summary>
        /// Gun z angle in degrees as of the last frame. An untracked beam is rotated by the change
        /// in this angle.
        /// </summary>
        private float m_missAngle;

        private LaserEffect m_beam;
        [SerializeField]
        private LaserEffect m_beamPrefab;

        [SerializeField]
        private bool m_isIncremental;
        [SerializeField]
        private AnimationCurve m_incrementCurve;

        /// <summary>
        /// Set by Shoot. Its mask limits every later ray, so the cycle relies on Shoot having run
        /// before m_shooting is true.
        /// </summary>
        private Ship m_enemy;
        private AudioSource m_audioSource;

        public float duration
        {
            get { return m_maxShootDuration; }
            set { m_maxShootDuration = value; }
        }

        protected override void Shoot( float relativeAngle, float absoluteAngle, Ship enemy )
        {
            BehaviourSingleton<AudioManager>.Instance.Play( AudioManager.Channel.SoundEffectsLaser, m_shootSounds );

            m_shooting = true;
            m_shootDuration = m_maxShootDuration;

            m_enemy = enemy;

            // The attack cooldown restarts when a burst begins, not when it ends.
            m_timeToNextAttack = randomizedAttackTime;

            // shoot vector
            m_angleRandom = Random.value * m_shootSpread - Random.value * m_shootSpread;

            m_shootVector = ( enemy.transform.position - transform.position ).normalized;
            // The offset is the difference of two uniform draws, so it lies within ±m_shootSpread
            // degrees and clusters near zero. The direction to the enemy is rotated by that many
            // degrees about z.
            m_shootVector = Quaternion.Euler( 0f, 0f, m_angleRandom ) * m_shootVector;

            // This aiming probe reaches m_range, while the per-frame ray in the cycle reaches
            // twice as far.
            RaycastHit2D hit = Physics2D.Raycast( gameObject.transform.position, m_shootVector, m_range, enemy.mask );

            // The sweep starts from the gun's current angle, whatever the ray hit.
            m_missAngle = transform.eulerAngles.z;

            // A hit on a same-side ship, or on something that is neither a ship nor enemy scrap,
            // leaves no target but keeps the full burst length.
            if ( hit.collider != null )
            {
                Ship hitShip = hit.collider.gameObject.GetComponent<Ship>();

                if ( hitShip != null )
                {
                    if ( hitShip.side != m_side )
                    {
                        float hitDist = ( hit.point - (Vector2)transform.position ).magnitude;
                        // The beam locks onto the cell the ray actually struck, so it follows that
                        // cell as the ships move.
                        IntVector2 pos = hitShip.GetCellPos( m_shootVector, hit.point, hitDist );
                        m_transformToTrack = hitShip.GetCell( pos ).transform;

                        Debug.DrawLine( transform.position, m_transformToTrack.position, Color.cyan, 0.1f );
                    }
                }
                else
                {
                    Scrap item = hit.collider.gameObject.GetComponent<Scrap>();
                    if ( item != null && item.side != m_side )
                        m_transformToTrack = item.transform; 
                }
            }
            else
            {
                // A ray that hits nothing still fires, but only as a 0.3-second free beam.
                m_shootDuration = 0.3f;
            }
        }

        /// <summary>
        /// Called every frame from ModuleUpdate. It does nothing while idle and enabled, and stops
        /// the loop sound when idle or disabled.
        /// </summary>
        private void UpdateShootingCycle()
        {
            if ( m_shooting && m_isEnabled)
            {
                if (m_beam == null)
                    m_beam = NonPersistentSingleton<EffectManager>.Instance.Spawn( m_beamPrefab, transform.position ) as LaserEffect;

                // track target
                if (m_transformToTrack != null)
                {
                    Vector2 fwdDir = transform.up;
                    Vector3 toTarget = m_transformToTrack.position - transform.position;
                    // Atan2 of the 2D cross and dot products gives the signed angle in radians
                    // from the gun's forward axis to the target. Positive means counter-clockwise.
                    float angle = Mathf.Atan2( fwdDir.x * toTarget.y - toTarget.x * fwdDir.y, fwdDir.x * toTarget.x + fwdDir.y * toTarget.y ) % ( Mathf.PI * 2.0f );

                    float degAngle = Mathf.Abs( angle ) * Mathf.Rad2Deg;
                    // With m_fireCone 30, a target 70° away (over 60) ends the burst this frame. A
                    // target 45° away is clamped, so the beam points 30° off forward.
                    if ( degAngle > m_fireCone * 2 )
                    {
                        m_shootDuration = 0f;
                    }
                    else
                    {
                        angle = Mathf.Clamp( angle, -m_fireCone * Mathf.Deg2Rad, m_fireCone * Mathf.Deg2Rad );
                        m_shootVector = Quaternion.Euler( 0f, 0f, angle * Mathf.Rad2Deg ) * transform.up;
                    }
                }
                else
                {
                    // Without a target, the beam is turned by however much the gun rotated since
                    // last frame, so it sweeps with the gun.
                    m_shootVector = Quaternion.Euler( 0, 0, transform.eulerAngles.z - m_missAngle ) * m_shootVector;
                    m_missAngle = transform.eulerAngles.z;
                }

                RaycastHit2D hit = Physics2D.Raycast( gameObject.transform.position, m_shootVector, m_range * 2f, m_enemy.mask );
                bool damageDone = false;

                // Damage needs time left, so a burst cut to zero by the cone check deals nothing
                // on its final frame.
                if ( hit.collider != null && m_shootDuration > 0f )
                {
                    Ship hitShip = hit.collider.gameObject.GetComponent<Ship>();

                    if ( hitShip != null )
                    {
                        if ( hitShip.side != m_side )
                        {
                            Debug.DrawLine( transform.position, hit.point, Color.cyan, 0.1f );

                            float hitDist = ( hit.point - (Vector2)transform.position ).magnitude;

                            IntVector2 pos = hitShip.GetCellPos( m_shootVector, hit.point, hitDist );
                            damageDone = true;

                            float dmg = m_dmg;

                            if ( m_isIncremental )
                            {
                                // Progress runs from 0 at burst start to 1 at its end. With a 3 s
                                // burst and 1.5 s left, the curve is sampled at 0.5. A 0.3 s miss
                                // burst starts near 0.9.
                                float time = 1f - ( m_shootDuration / m_maxShootDuration );
                                dmg *= m_incrementCurve.Evaluate( time );
                            }

                            BehaviourSingleton<BattleManager>.Instance.LastDamageDone( this );

                            // m_dmg is a per-second rate, so multiplying by Time.deltaTime spreads
                            // it across frames. The unscaled m_dmg goes along as the rate
                            // argument.
                            hitShip.DealDamageAt( dmg * Time.deltaTime, pos, true, m_dmg, true );

                            // The push is applied along the beam direction, at the hit point.
                            Vector3 force = m_shootVector.normalized * impactForce;
                            Vector3 push = m_shootVector.normalized * impactPush;
                            hitShip.Impact( force, push, hit.point );
                        }
                    }
                    else
                    {
                        // Not a ship
                        Scrap item = hit.collider.GetComponent<Scrap>();

                        if ( item != null && item.side != m_side )
                        {
                            damageDone = true;
                            float dmg = m_dmg;
                            if ( m_isIncremental )
                            {
                                float time = 1f - ( m_shootDuration / m_maxShootDuration );
                                dmg *= m_incrementCurve.Evaluate( time );
                            }
                            // Scrap takes the same time-scaled damage but no impact.
                            item.TakeDamage( dmg * Time.deltaTime );
                        }
                    }
                }

                if ( m_beam)
                {
                    // Refreshed every frame so the beam lives while the burst lasts. It ends at
                    // the hit point only when damage landed; otherwise it extends to ten times the
                    // range.
                    m_beam.ResetLifetime();
                    if ( damageDone )
                        m_beam.SetPoints( transform.position, hit.point );
                    else
                        m_beam.SetPoints( transform.position, transform.position + m_shootVector * m_range * 10f );
                }

                if ( m_audioSource == null )
                {
                    // The loop sound starts once per burst and is kept looping until the burst
                    // ends.
                    m_audioSource = BehaviourSingleton<AudioManager>.Instance.Play( AudioManager.Channel.SoundEffectsLaser, m_shootLoopSound );
                    
                    if (m_audioSource)
                        m_audioSource.loop = true;
                }

                m_shootDuration -= Time.deltaTime;
                
                if ( m_shootDuration <= 0f )
                {
                    m_shooting = false;
                    m_transformToTrack = null;

                    if (m_beam)
                    {
                        // On burst end the beam is let go and the reference cleared, so the next
                        // burst spawns a new one.
                        m_beam.SetLifetime( -1f );
                        m_beam = null;
                    }

                    if ( m_audioSource)
                    {
                        BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsLaser, m_shootStopSound);
                        m_audioSource.Stop();
                        m_audioSource = null;
                    }
                }
            }
            else if (m_audioSource && m_audioSource.isPlaying)
            {
                // The loop is silenced when the laser is disabled or idle.
                m_audioSource.Stop();
            }
        }

        protected override void ModuleUpdate()
        {
            // The base gun update is skipped while a burst runs, but the shooting cycle runs every
            // frame.
            if ( m_shooting == false )
                base.ModuleUpdate();


            UpdateShootingCycle();
        }

        protected override void ShipOutOfBattle()
        {
            if (m_audioSource && m_audioSource.isPlaying)
            {
                m_audioSource.Stop();
            }
        }

        void OnDestroy()
        {
            if (m_audioSource)
            {
                m_audioSource.Stop();
            }
        }
    }
}
