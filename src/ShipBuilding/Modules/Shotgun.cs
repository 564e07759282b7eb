/*
 * Fires m_shotCount hitscan pellets per shot, each with its own random spread and its own raycast
 * that stops at the first collider on the enemy mask plus the mask two layers up. A pellet that
 * hits an enemy ship deals m_dmg at the cell found from its direction, point and distance. A
 * pellet that hits an enemy shield or scrap damages that object instead, and a miss draws a tracer
 * to full range.
 */
using UnityEngine;
using ShipBuilding;

namespace ShipBuilding.Modules {
    public class Shotgun : Gun {
        [SerializeField] private int m_shotCount;

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
            Audio.AudioManager.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            for(int index = 0; index < m_shotCount; index++) {
                float angle = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 dir = (enemy.transform.position - transform.position).normalized;
                dir = Quaternion.Euler(0, 0, angle) * dir;

                LayerMask combinedMask = enemy.mask;
                // The mask is rebuilt for every pellet but comes out the same each time.
                combinedMask = combinedMask | enemy.mask << 2;

                // A single raycast, so a pellet stops at the first collider even when it belongs
                // to the shooter's side and deals no damage.
                RaycastHit2D hit = Physics2D.Raycast(gameObject.transform.position, dir, m_range, combinedMask);

                if(hit.collider != null) {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, transform.position, hit.point);
                    Ship ship = hit.collider.gameObject.GetComponent<Ship>();
                    if(ship != null) {
                        if(ship.side != m_side) {
                            // Distance from the gun to the hit point, passed with the direction to
                            // pick the struck cell.
                            float hitDistance = (hit.point - (Vector2)transform.position).magnitude;
                            IntVector2 cellPos = ship.GetCellPos(dir, hit.point, hitDistance);
                            BattleManager.Instance.LastDamageDone(this);
                            ship.DealDamageAt(m_dmg, cellPos);
                        }
                    } else {
                        EnergyShield shield = hit.collider.GetComponent<EnergyShield>();
                        // Shields and scrap each take the full m_dmg, with no reduction between
                        // pellets or targets.
                        if(shield != null && shield.side != m_side) {
                            shield.FlashPosition(hit.point);
                            shield.TakeDamage(m_dmg);
                        }
                        Scrap junk = hit.collider.GetComponent<Scrap>();
                        if(junk != null && junk.side != m_side) {
                            junk.TakeDamage(m_dmg);
                        }
                    }
                } else {
                    ProjectileEffect proj = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, transform.position, transform.position + dir*m_range);
                    if(proj != null) {
                        proj.hitSomething = false;
                    }
                }
            }

            // With attackSpeed 2 and randomMultiplier 0.25 this gives 2 + 0.5·r1 − 0.5·r2, a
            // cooldown anywhere from 1.5 to 2.5 seconds.
            m_timeToNextAttack = m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
        }
    }
}
