using UnityEngine;
using ShipBuilding.Projectiles;

namespace ShipBuilding
{
    /// <summary>
    /// Junk thrown out by a ScrapLauncher. It sits on its own ship's layer, so enemy fire aimed at
    /// that ship hits it and wears it down; it drifts (its Rigidbody2D's drag slows it), breaks
    /// apart when its hit points run out and vanishes when its lifetime is over.
    /// </summary>
    public class Scrap : Projectile
    {
        private float m_hp;
        private SpriteRenderer m_renderer;

        protected override void Awake()
        {
            base.Awake();
            m_renderer = GetComponent<SpriteRenderer>();
        }

        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }

        public void SetSprite(Sprite sprite)
        {
            if (m_renderer != null)
            {
                m_renderer.sprite = sprite;
            }
        }

        /// <summary>
        /// The force is in the scrap's own axes: the launcher turns the direction back by the
        /// rotation it gives the sprite, so the push ends up along the launch direction.
        /// </summary>
        public void AddForce(Vector2 force)
        {
            if (m_body != null)
            {
                m_body.AddRelativeForce(force);
            }
        }

        public void SetHp(float hp)
        {
            m_hp = hp;
        }

        public void SetLifeTime(float time)
        {
            m_lifetime = time;
            m_aliveTime = time;
        }

        public void TakeDamage(float damage)
        {
            if (m_hp <= 0f)
            {
                return;
            }

            m_hp -= damage;
            if (m_hp <= 0f)
            {
                Explode();
            }
        }

        protected override void Expire()
        {
            gameObject.SetActive(false);
        }
    }
}
