/*
 * Launches EMP torpedoes. The spawn step takes a torpedo from the projectile cache, casts it to
 * EMPTorpedo and copies this launcher's side, target, flight, damage and explosion stats plus the
 * offline time onto it; lifetime and aliveTime both come from m_torpedoLifetime.
 */
using UnityEngine;
using ShipBuilding.Projectiles;

namespace ShipBuilding.Modules
{
  public class EMPLauncher : Torpedo
  {
    [SerializeField]
    float m_offlineTime;

    protected override ShipBuilding.Projectiles.Torpedo SpawnProjectile(Ship enemy)
    {
      EMPTorpedo torpedo = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab, null) as EMPTorpedo;

      torpedo.SetSide(m_side);
      torpedo.SetTarget(enemy);
      torpedo.lifetime = m_torpedoLifetime;
      torpedo.aliveTime = m_torpedoLifetime;
      torpedo.speed = m_torpedoSpeed;
      torpedo.turningSpeed = m_torpedoTurningSpeed;
      torpedo.damage = m_dmg;
      torpedo.explosionRadius = m_torpedoExplosionRadius;
      torpedo.explosionForce = m_torpedoExplosionForce;
      torpedo.offlineTime = m_offlineTime;
      torpedo.owner = this;

      return torpedo;
    }
  }
}
