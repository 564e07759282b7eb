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
      // The cast yields null if the prefab's pooled instance is not an EMPTorpedo, and the next
      // line would then throw.
      EMPTorpedo temp = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_torpedoPrefab, null) as EMPTorpedo;

      temp.SetSide(m_side);
      temp.SetTarget(enemy);
      temp.lifetime = m_torpedoLifetime;
      // Lifetime and aliveTime both start at the configured torpedo lifetime.
      temp.aliveTime = m_torpedoLifetime;
      temp.speed = m_torpedoSpeed;
      temp.turningSpeed = m_torpedoTurningSpeed;
      temp.damage = m_dmg;
      temp.explosionRadius = m_torpedoExplosionRadius;
      temp.explosionForce = m_torpedoExplosionForce;
      temp.offlineTime = m_offlineTime;
      temp.owner = this;

      return temp;
    }
  }
}
