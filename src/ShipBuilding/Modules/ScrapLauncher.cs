/*
 * Throws m_junkCount scrap pieces from the projectile cache on each shot. Each piece gets this
 * module's side and layer, a random sprite, a random facing with a matching launch direction, and
 * a force, HP and lifetime from the fields.
 */
using UnityEngine;
using System.Collections.Generic;
using ShipBuilding;

namespace ShipBuilding.Modules {
    public class ScrapLauncher : Gun {
        [SerializeField] private int m_junkCount;
        [SerializeField] private Scrap m_scrapPrefab;
        [SerializeField] private float m_scrapHP;
        [SerializeField] private float m_scrapLifetime;
        [SerializeField] private int m_scrapForceMin;
        [SerializeField] private int m_scrapForceMax;
        [SerializeField] List<Sprite> m_scrapSpriteList = new List<Sprite>();

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy) {
            DebugWrapper.Log("SHOOTING CRAP!");
            // The cooldown is set before the pieces are spawned.
            m_timeToNextAttack = randomizedAttackTime;
            
            for(int i = 0; i < m_junkCount; i++) {
                float angle = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 dir = (enemy.transform.position - transform.position).normalized;
                dir = Quaternion.Euler(0, 0, angle) * dir;

                Scrap scrap = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_scrapPrefab, null) as Scrap;
                
                scrap.transform.position = transform.position;
                scrap.SetSide(m_side);
                scrap.SetLayer(m_side);
                // The int overload of Random.Range excludes its upper bound, so any index from 0
                // to Count-1 can be picked.
                scrap.SetSprite(m_scrapSpriteList[Random.Range(0, (m_scrapSpriteList.Count))]);
                float nAngle = Random.Range(0, 359);
                // nAngle is a whole number from 0 to 358, and the aimed direction is turned by its
                // negative, so pieces fly off in any direction and not only toward the enemy.
                dir = Quaternion.Euler(0, 0, -nAngle) * dir;
                scrap.gameObject.transform.eulerAngles = new Vector3(0, 0, nAngle);
                // With int bounds the force scale ranges from m_scrapForceMin up to
                // m_scrapForceMax minus one.
                scrap.AddForce(dir * Random.Range(m_scrapForceMin, m_scrapForceMax));
                scrap.SetHp(m_scrapHP);
                scrap.SetLifeTime(m_scrapLifetime);
            }
        }
    }
}
