using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Runs at a constant speed along its nose (the sprite's up axis, set by the launcher) and
    /// turns toward its target by at most turningSpeed degrees per second.
    /// </summary>
    public class Torpedo : Projectile
    {
        private float m_turningSpeed;

        public float turningSpeed { get { return m_turningSpeed; } set { m_turningSpeed = value; } }

        protected override void Fly(float dt)
        {
            Vector2 up = transform.up;
            float heading = Mathf.Atan2(up.y, up.x) * Mathf.Rad2Deg;

            if (targetAlive)
            {
                Vector2 toTarget = m_target.transform.position - transform.position;
                float turn = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg - heading;
                turn %= 360f;
                if (turn > 180f)
                {
                    turn -= 360f;
                }
                else if (turn < -180f)
                {
                    turn += 360f;
                }
                heading += Mathf.Clamp(turn, -m_turningSpeed * dt, m_turningSpeed * dt);
            }

            float rad = heading * Mathf.Deg2Rad;
            Vector2 direction = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            FaceAlong(direction);
            velocity = direction * m_speed;
        }
    }
}
