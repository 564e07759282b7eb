using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Stays where it was dropped. Once armed it blows up when an enemy hull or shield comes within
    /// its explosion radius; at the end of its lifetime it burns out.
    /// </summary>
    public class Mine : Projectile
    {
        private const float ARM_TIME = 0.5f;
        private const float MIN_TRIGGER_RADIUS = 1f;

        protected override bool CheckHit()
        {
            if (age < ARM_TIME)
            {
                return false;
            }

            Vector2 position = transform.position;
            int mask = ~LayerMask.GetMask("Projectile");
            Collider2D[] near = Physics2D.OverlapCircleAll(position, Mathf.Max(m_explosionRadius, MIN_TRIGGER_RADIUS), mask);
            foreach (Collider2D c in near)
            {
                Ship ship = c.GetComponent<Ship>();
                EnergyShield shield = c.GetComponent<EnergyShield>();
                bool enemy = (ship != null && ship.side != m_side && ship.isInBattle) || (shield != null && shield.side != m_side);
                if (enemy)
                {
                    Vector2 direction = (Vector2)c.transform.position - position;
                    Detonate(c, position, direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector2.up);
                    return true;
                }
            }
            return false;
        }
    }
}
