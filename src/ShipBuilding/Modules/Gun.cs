/*
 * Fires a hitscan gun at the first enemy ship inside its fire cone and range, on a randomized
 * cooldown. StartBattle seeds the cooldown. While enabled, ModuleUpdate tries to fire every frame
 * in Normal mode; in Burst mode it waits m_burstDelay, then fires m_burstFireCount shots.
 * TryToFire checks m_enemies in order and hands the first valid target to Shoot. Shoot raycasts
 * with random spread, pushes the own ship back, spawns a projectile effect and damages any enemy
 * ship cell, shield or scrap it hits.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ShipBuilding.Modules
{

  public class Gun : Module
  {
    public enum FireMode
    {
      Normal,
      Burst
    }

    [SerializeField]
    protected List<AudioClip> m_shootSounds = new List<AudioClip>();

    [SerializeField]
    protected FireMode m_fireMode;
    [SerializeField]
    protected float m_burstDelay;
    protected float m_timeToBurst;
    [SerializeField]
    protected float m_dmg;

    [SerializeField]
    protected float m_attackSpeed;

    [SerializeField]
    protected float m_fireCone;
    [SerializeField]
    protected float m_shootSpread;
    [SerializeField]
    protected float m_range;

    protected float m_timeToNextAttack;

    [SerializeField]
    protected float m_randomMultiplier = 0.1f;

    [SerializeField]
    protected ProjectileEffect m_projectilePrefab;

    [SerializeField]
    protected float m_impactForce;

    [SerializeField]
    protected float m_impactPush;

    [SerializeField]
    protected float m_recoilForce;
    [SerializeField]
    protected float m_recoilPush;
    [SerializeField]
    private float m_shootRandomPitch = 0.05f;

    private bool m_inRange;

    private bool m_burstFiring;
    private int m_burstFires;

    [SerializeField]
    private int m_burstFireCount;

    public override void StartBattle(List<Ship> enemies)
    {
      base.StartBattle(enemies);
      // The cooldown is attackSpeed plus one random share minus another, so it falls within
      // attackSpeed × (1 ± m_randomMultiplier) and most often near attackSpeed. With 2 s and 0.1,
      // it lands between 1.8 and 2.2 s.
      m_timeToNextAttack = m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
    }

    protected override void ModuleUpdate()
    {
      base.ModuleUpdate();

      if (m_isEnabled)
      {
        switch (m_fireMode)
        {
          case FireMode.Normal:
            TryToFire();
            break;
          case FireMode.Burst:

            // Each successful shot counts toward the burst; the frame that reaches the count only
            // ends the burst and fires nothing.
            if (m_burstFiring)
            {
              if (m_burstFires >= m_burstFireCount)
              {
                m_burstFires = 0;
                m_burstFiring = false;
                break;
              }

              if (TryToFire() == true)
              {
                m_burstFires++;
              }
            }
            else
            {
              // m_timeToBurst starts at zero, so the first burst begins on the first enabled
              // frame. It is reset when a burst starts but only counts down between bursts, so
              // each wait runs from the end of a burst. The shot cooldown also pauses during the
              // wait, because TryToFire is not called.
              m_timeToBurst -= Time.deltaTime;

              if (m_timeToBurst <= 0)
              {
                m_timeToBurst = m_burstDelay;
                m_burstFiring = true;
              }
            }

            break;
        }
      }
    }

    private bool TryToFire()
    {
      // The cooldown is not reset when no target is found, so once it expires the gun fires on the
      // first frame a target is valid.
      m_timeToNextAttack -= Time.deltaTime;

      if (m_timeToNextAttack <= 0)
      {
        for (int i = 0; i < m_enemies.Count; i++)
        {
          if (m_enemies[i] != null)
          {
            Vector2 fwdDir = transform.up;
            Vector2 toEnemy = m_enemies[i].transform.position - gameObject.transform.position;
            float distToEnemy = toEnemy.magnitude;
            // Signed angle from the gun's up axis to the enemy, taken as atan2 of the cross and
            // dot products, with positive meaning counter-clockwise. Forward (0, 1) with the enemy
            // at (1, 0) gives -90°.
            float relativeAngle = Mathf.Atan2(fwdDir.x * toEnemy.y - toEnemy.x * fwdDir.y, fwdDir.x * toEnemy.x + fwdDir.y * toEnemy.y) % (2 * Mathf.PI);
            relativeAngle *= Mathf.Rad2Deg;

            Vector3 targetDir = m_enemies[i].transform.position - transform.position;

            float targetAngle = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;

            // m_fireCone is a half-angle, so 30 allows targets within ±30°; m_inRange keeps the
            // result for the last enemy checked.
            m_inRange = m_fireCone >= Mathf.Abs(relativeAngle);
            m_inRange &= distToEnemy <= m_range;

            if (m_inRange)
            {
              // Only the first enemy in list order that passes both tests is shot.
              Shoot(relativeAngle, targetAngle, m_enemies[i]);

              return true;
            }
          }
        }
      }

      return false;
    }

    protected virtual void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
    {
      BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds, Random.Range(-m_shootRandomPitch, m_shootRandomPitch));

      // Spread is the difference of two random shares, turning the shot within ±m_shootSpread
      // degrees about z.
      float angle = (Random.value * m_shootSpread - Random.value * m_shootSpread);
      Vector3 enemyDir = (enemy.transform.position - transform.position).normalized;

      enemyDir = Quaternion.Euler(0, 0, angle) * enemyDir;

      LayerMask mask = enemy.mask;
      // Shifting left by two adds layer n + 2 for each layer n in the mask, matching the side + 2
      // layer that EnergyShield.SetSide assigns.
      mask = mask | enemy.mask << 2;

      RaycastHit2D hit = Physics2D.Raycast(gameObject.transform.position, enemyDir, m_range, mask);

      // Recoil pushes the own ship opposite the shot direction, on hits and misses alike.
      Vector3 force = -enemyDir.normalized * m_recoilForce;
      Vector3 torque = -enemyDir.normalized * m_recoilPush;

      m_ship.Impact(force, torque, transform.position);

      if (hit.collider != null)
      {
        NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, transform.position, hit.point);

        Ship hitShip = hit.collider.gameObject.GetComponent<Ship>();

        // A ship on this gun's own side stops the ray and still shows the effect, but takes no
        // damage.
        if (hitShip != null) // hit ship
        {
          if (hitShip.side != m_side)
          {
            float distToTarget = (hit.point - new Vector2(transform.position.x, transform.position.y)).magnitude;
            // The struck cell comes from the shot direction, hit point and distance; the battle
            // manager records this gun as the last damage source before the damage is dealt.
            IntVector2 cellPos = hitShip.GetCellPos(enemyDir, hit.point, distToTarget);
            BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
            hitShip.DealDamageAt(m_dmg, cellPos);

            Vector3 impactForce = enemyDir.normalized * m_impactForce;
            Vector3 impactTorque = enemyDir.normalized * m_impactPush;
            hitShip.Impact(impactForce, impactTorque, hit.point);
          }
        }
        else
        {
          // Shield and scrap are both checked on the same collider; a shield flashes at the hit
          // point, then takes plain, non-explosive damage.
          EnergyShield shield = hit.collider.GetComponent<EnergyShield>();

          if (shield != null && shield.side != m_side)
          {
            shield.FlashPosition(hit.point);
            shield.TakeDamage(m_dmg);
          }

          Scrap scrap = hit.collider.GetComponent<Scrap>();
          if (scrap != null && scrap.side != m_side)
          {
            scrap.TakeDamage(m_dmg);
          }
        }
      }
      else
      {
        // A miss draws the projectile out to full range and marks it as having hit nothing.
        ProjectileEffect proj = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab,
          transform.position, transform.position + enemyDir * m_range);
        if (proj != null)
        {
          proj.hitSomething = false;
        }
      }

      // The cooldown restarts after every shot, hit or miss.
      m_timeToNextAttack = randomizedAttackTime;
    }

    public bool inRange
    {
      get
      {
        return m_inRange;
      }
    }

    public float range
    {
      get
      {
        return m_range;
      }

      set
      {
        m_range = value;
      }
    }

    public float damage
    {
      get
      {
        return m_dmg;
      }

      set
      {
        m_dmg = value;
      }
    }

    public float attackSpeed
    {
      get
      {
        return m_attackSpeed;
      }

      set
      {
        m_attackSpeed = value;
      }
    }

    public float fireCone
    {
      get
      {
        return m_fireCone;
      }

      set
      {
        m_fireCone = value;
      }
    }

    public float shootSpread
    {
      get
      {
        return m_shootSpread;
      }

      set
      {
        m_shootSpread = value;
      }
    }

    protected float randomizedAttackTime
    {
      get
      {
        // Same formula StartBattle uses for the first cooldown; each read draws new random values.
        return m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
      }
    }

    public float recoilPush
    {
      get
      {
        return m_recoilPush;
      }

      set
      {
        m_recoilPush = value;
      }
    }

    public float recoilForce
    {
      get
      {
        return m_recoilForce;
      }

      set
      {
        m_recoilForce = value;
      }
    }

    public float impactPush
    {
      get
      {
        return m_impactPush;
      }

      set
      {
        m_impactPush = value;
      }
    }

    public float impactForce
    {
      get
      {
        return m_impactForce;
      }

      set
      {
        m_impactForce = value;
      }
    }

    public FireMode fireMode
    {
      get
      {
        return m_fireMode;
      }
    }

    public float burstDelay
    {
      get
      {
        return m_burstDelay;
      }
    }

    public int burstFireCount
    {
      get
      {
        return m_burstFireCount;
      }
    }
  }
}
