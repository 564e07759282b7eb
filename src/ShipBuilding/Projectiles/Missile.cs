using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Homing rocket. It leaves the launcher with the start velocity the launcher gives it, then
    /// steers toward its target, changing its velocity by at most acceleration per second up to
    /// speed; each step the aim wobbles by up to flightJitter degrees.
    /// </summary>
    public class Missile : Projectile
    {
        private float m_acceleration;
        private float m_flightJitter;

        public float acceleration { get { return m_acceleration; } set { m_acceleration = value; } }
        public float flightJitter { get { return m_flightJitter; } set { m_flightJitter = value; } }

        protected override void Fly(float dt)
        {
            Vector2 currentVelocity = velocity;
            Vector2 aim = targetAlive ? (Vector2)(m_target.transform.position - transform.position) : currentVelocity;
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = transform.up;
            }

            Vector2 wanted = Quaternion.Euler(0f, 0f, Random.Range(-m_flightJitter, m_flightJitter)) * (Vector3)aim.normalized * m_speed;
            Vector2 change = wanted - currentVelocity;
            float maxChange = m_acceleration * dt;
            if (change.magnitude > maxChange)
            {
                change = change.normalized * maxChange;
            }

            velocity = currentVelocity + change;
            FaceAlong(velocity);
        }
    }
}
