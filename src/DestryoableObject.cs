/*
 * Base TakeDamage hook with an empty body; EnergyShield overrides it to apply damage.
 */
using UnityEngine;


public class DestryoableObject : MonoBehaviour
{
  public virtual void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0f, bool isLaser = false, bool isExplosive = false)
  {
  }
}
