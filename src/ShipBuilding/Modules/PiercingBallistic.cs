/*
 * Fires a hitscan shot that passes through several targets along one ray and weakens as it goes.
 * Shoot picks a random angle within the spread and casts against the enemy's mask combined with
 * that mask shifted two layers up. It applies recoil to the firing ship and then walks the sorted
 * hits. For each enemy ship hit, it finds the cell where the ray enters and, by casting back from
 * beyond the hull, the cell where it leaves. It then damages the modules on the line between those
 * cells, nearest to the gun first. One running dmg value carries across all hits, so earlier
 * ships, shields and scrap lower what later targets receive.
 */
using System.Collections.Generic;
using System.Linq;
using ShipBuilding.Projectiles;
using UnityEngine;

namespace ShipBuilding.Modules {
    public class PiercingBallistic : Gun {
        /// <summary>
        /// Factor applied to the remaining damage after each module, shield or scrap hit; values
        /// below 1 make the round weaker with each thing it passes.
        /// </summary>
        [Tooltip("damage multiplier")]
        [SerializeField] float m_damageDropOff;

        public float damageDropOff {
            get { return m_damageDropOff; }
            set { m_damageDropOff = value; }
        }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
            Audio.AudioManager.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            // The difference of two uniform samples gives an offset between -spread and +spread
            // that lands near zero more often than at the edges; with spread 10 it falls within
            // -10..10 degrees.
            float angle = Random.value * m_shootSpread - Random.value * m_shootSpread;
            Vector3 dir = (enemy.transform.position - transform.position).normalized;
            dir = Quaternion.Euler(0, 0, angle) * dir;

            LayerMask combinedMask = enemy.mask;
            // The enemy mask shifted two bits left is added, so the ray also reports colliders on
            // the layer two above each of the enemy's layers.
            combinedMask = combinedMask | enemy.mask << 2;
            
            RaycastHit2D[] hits = Physics2D.RaycastAll(gameObject.transform.position, dir, m_range, combinedMask);
            List<RaycastHit2D> hitList = hits.ToList();
            // The order of hitList decides which target gets the least reduced damage, because dmg
            // only shrinks as the loop below goes on.
            hitList.Sort(ArrayUtil.HitDistanceSort);

            // Recoil is applied once per shot, on hits and misses alike, pushing the firing ship
            // opposite to the shot direction.
            Vector3 force = -dir.normalized * m_recoilForce;
            Vector3 push = -dir.normalized * m_recoilPush;
            m_ship.Impact(force, push, transform.position);

            if(hitList.Count > 0) {
                float dmg = m_dmg;
                foreach(RaycastHit2D hit in hitList) {
                    // A tracer goes to every hit point, including own-side ships, which take no
                    // damage and leave dmg unchanged.
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, transform.position, hit.point);

                    Ship ship = hit.collider.gameObject.GetComponent<Ship>();

                    if(ship != null) {
                        if(ship.side != m_side) {
                            Vector3 ships_force = dir.normalized * impactForce;
                            Vector3 ships_push = dir.normalized * impactPush;
                            ship.Impact(ships_force, ships_push, hit.point);

                            Debug.DrawLine(transform.position, hit.point, Color.red, .5f);
                            // Entry cell, taken from the point where the forward ray first touched
                            // this ship.
                            IntVector2 projPos = ship.GetCellPos(hit.point);
                            // Find exit point
                            IntVector2 exitPos = new IntVector2();
                            // Casts back from a point beyond the hull (offset by the grid
                            // diagonal) toward the gun, so the first hit on this ship is where the
                            // ray leaves it. If none matches, exitPos stays at the default cell.
                            RaycastHit2D[] reverseHits = Physics2D.RaycastAll(hit.point + (Vector2)(dir * ship.gridSize.magnitude), -dir);
                            foreach(RaycastHit2D reverseHit in reverseHits) {
                                if(reverseHit.collider != null && reverseHit.collider.gameObject == ship.gameObject) {
                                    exitPos = ship.GetCellPos(reverseHit.point);
                                    Debug.DrawLine(hit.point, reverseHit.point, Color.yellow, .5f);
                                    break;
                                }
                            }



                            // Cells become vectors for GetModulesOnLine; when no exit hit matched,
                            // pos2 is the default cell and the line runs from the entry cell
                            // toward it.
                            Vector2 pos1 = new Vector2(projPos.x, projPos.y);
                            Vector2 pos2 = new Vector2(exitPos.x, exitPos.y);
                            Debug.DrawLine(transform.position, hit.point, Color.red, 0.5f);

                            List<Module> modulesOnLine = ship.GetModulesOnLine(pos1, pos2);
                            // sort closest to this gun
                            modulesOnLine.Sort(DistanceSort);

                            foreach(Module module in modulesOnLine) {
                                // Unity's bool conversion skips list entries whose object has
                                // already been destroyed.
                                if(module) {
                                    // The gun is recorded as the latest damage source before every
                                    // module hit, not once per shot.
                                    BattleManager.Instance.LastDamageDone(this);
                                    ship.DealDamageToModule(module, dmg, false);


                                    // Each module reduces damage by its armor, then the dropoff
                                    // multiplier applies. With dmg 20, armor 5, dropoff 0.8:
                                    // (20-5)*0.8 = 12. Armor takes the damage down to 0, never
                                    // below, so what is left never heals later targets.
                                    dmg = Mathf.Max(0, dmg - module.armor);
                                    dmg *= m_damageDropOff;
                                    // Stops once less than 1 remains; with no armor and dropoff
                                    // 0.5, modules receive 20, 10, 5, 2.5 and 1.25, then 0.625
                                    // ends the loop.
                                    if(dmg < 1) {
                                        break;
                                    }
                                }
                            }
                        }
                    } else {
                        EnergyShield shield = hit.collider.GetComponent<EnergyShield>();
                        if(shield != null && shield.side != m_side) {
                            shield.FlashPosition(hit.point);
                            // A shield takes the full remaining damage, then lowers it by its
                            // armor and the dropoff, as a module would.
                            shield.TakeDamage(dmg);
                            dmg = Mathf.Max(0, dmg - shield.armor);
                            dmg *= m_damageDropOff;
                        }
                        Scrap junk = hit.collider.GetComponent<Scrap>();
                        if(junk != null && junk.side != m_side) {
                            // Scrap has no armor step; only the dropoff reduces the damage that
                            // continues past it.
                            junk.TakeDamage(dmg);
                            dmg *= m_damageDropOff;
                        }
                    }
                }
            } else {
                // With nothing hit, a tracer is drawn to full range and flagged as having hit
                // nothing.
                ProjectileEffect proj = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, transform.position, transform.position + dir*m_range);
                if(proj != null) {
                    proj.hitSomething = false;
                }
            }

            // The cooldown restarts only after all hits are processed.
            m_timeToNextAttack = randomizedAttackTime;
        }


        /// <summary>
        /// Equal distances, and a module compared with itself, return 0.
        /// </summary>
        int DistanceSort(Module x, Module y) {
            // Squared distances are compared to avoid square roots; the order matches true
            // distance, so the module nearest the gun sorts first.
            Vector3 gunPos = gameObject.transform.position;
            Vector3 xPos = x.transform.position;
            Vector3 yPos = y.transform.position;

            if((gunPos - xPos).sqrMagnitude < (gunPos - yPos).sqrMagnitude) {
                return -1;
            }
            return (gunPos - xPos).sqrMagnitude > (gunPos - yPos).sqrMagnitude ? 1 : 0;
        }
    }
}
