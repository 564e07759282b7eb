/*
 * Runs a regenerating energy shield: hits lower its health after armor and scaling, and a finite
 * regen pool refills it once a post-hit delay runs out. Awake gives the renderer its own material
 * copy and lights all four shader points. Until StartBattle is called, Update shows the build
 * sprite and material; after that it fades the points each frame. Hits place flashes on the points
 * in turn through FlashPosition, and ShieldActive toggles the collider so a drained shield no
 * longer stops rays. SetShieldStats must run before battle, since health, pool, speed and armor
 * start at zero.
 */
using UnityEngine;


public class EnergyShield : DestryoableObject
{
  [SerializeField]
  float m_shieldVisibleTime = 1f;

  /// <summary>
  /// Seconds after the latest hit before regeneration begins; TakeDamage restarts the countdown
  /// from this value.
  /// </summary>
  float m_regenerationDelay = 3f;

  bool m_powered = true;

  const int SHADER_POINTS = 4;
  int m_shaderIndex = 1;

  const float FLASH_AMOUNT = 1f;
  const float HIT_FLASH_AMOUNT = 0.9f;

  float m_health;
  float m_regenSpeed;
  /// <summary>
  /// Regeneration pool: every point regenerated is taken from it, so once it reaches zero the
  /// shield never refills.
  /// </summary>
  float m_maxRegen;
  float m_maxHealth;

  int m_side;

  float m_delayLeft;

  [SerializeField]
  Sprite m_buildSprite;
  [SerializeField]
  Material m_buildMaterial;

  SpriteRenderer m_renderer;
  Collider2D m_collider;
  Sprite m_sprite;
  Color m_color;

  bool m_battleStarted;
  bool m_isActive;

  Material m_material;

  int m_armor;

  float m_explosiveDmgMultiplier;

  /// <summary>
  /// Mirror of the four point strengths, sized 5 so indices 1 to 4 match the shader point numbers;
  /// UpdateShader reads it rather than the material.
  /// </summary>
  float[] m_amounts;


  private class ShaderPointData
  {
    public Vector2 position;
    public float amount;
  }

  void Awake()
  {
    m_amounts = new float[5];
    m_delayLeft = m_regenerationDelay;
    m_renderer = gameObject.GetComponent<SpriteRenderer>();
    m_collider = gameObject.GetComponent<Collider2D>();
    m_sprite = m_renderer.sprite;
    m_color = m_renderer.color;

    // Gives this shield its own material copy, so point values written here are kept per shield.
    m_renderer.material = Instantiate(m_renderer.material);

    m_material = m_renderer.material;

    Flash(FLASH_AMOUNT);
  }

  public void SetSide(int side)
  {
    gameObject.layer = side + 2;
    m_side = side;
  }

  public int side
  {
    get
    {
      return m_side;
    }
  }

  public void SetShieldStats(float health, float maxRegen, float regenSpeed, float regenDelay, int armor)
  {
    m_health = health;
    m_maxHealth = m_health;
    m_maxRegen = maxRegen;
    m_regenSpeed = regenSpeed;
    m_regenerationDelay = regenDelay;
    m_armor = armor;
  }

  public override void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0f, bool isLaser = false, bool isExplosive = false)
  {
    // Damage and dps are scaled by the battle multiplier before armor is applied. Armor is a flat
    // cut floored at zero: 10 damage at multiplier 1 with armor 3 gives 7. Explosive hits then
    // multiply that, so 7 × 1.5 gives 10.5.
    float tempDmg = dmg * BehaviourSingleton<BattleManager>.Instance.dmgMultiplier;
    float tempDps = dps * BehaviourSingleton<BattleManager>.Instance.dmgMultiplier;

    // Every hit restarts the regeneration delay, even one fully absorbed by armor.
    m_delayLeft = m_regenerationDelay;
    float realDmg = Mathf.Max(0, tempDmg - m_armor);

    if (isExplosive)
    {
      realDmg *= m_explosiveDmgMultiplier;
    }

    m_health -= realDmg;
    base.TakeDamage(realDmg, armorFromDPS, tempDps, isLaser, isExplosive);

    if (m_health <= 0)
    {
      // With no regen pool left the whole object is switched off; otherwise only the collider goes
      // off, so Update can refill it.
      if (m_maxRegen <= 0)
      {
        gameObject.SetActive(false);
      }
      else
      {
        ShieldActive(false);
      }
    }
  }

  void Update()
  {
    if (!m_battleStarted)
    {
      m_renderer.sprite = m_buildSprite;
      m_renderer.material = m_buildMaterial;
      m_renderer.color = new Color(1f, 1f, 1f, 0.3f);
    }
    else
    {
      UpdateShader();
    }

    // An unpowered shield also keeps its delay countdown frozen.
    if (m_battleStarted && m_health < m_maxHealth && m_maxRegen > 0 && m_powered)
    {
      if (m_delayLeft > 0f)
      {
        m_delayLeft -= Time.deltaTime;
      }
      else
      {
        // Each frame takes speed × deltaTime from the pool, capped by what remains; speed 10 at
        // 0.02 s moves 0.2 points.
        float amount = Mathf.Min(m_maxRegen, m_regenSpeed * Time.deltaTime);
        m_health += amount;
        m_maxRegen -= amount;

        if (m_health > 0)
        {
          ShieldActive(true);
        }
      }
    }
  }

  private void UpdateShader()
  {
    float pointsUsed = 0f;

    if (m_battleStarted)
    {
      for (int i = 1; i <= SHADER_POINTS; i++)
      {
        float amount = GetShaderAmount(i);

        if (amount > 0f)
        {
          pointsUsed++;
        }
      }

      if (pointsUsed < 1f)
      {
        pointsUsed = 1.00f;
      }

      m_renderer.material.SetFloat("_PointsUsed", pointsUsed);

      for (int i = 1; i <= SHADER_POINTS; i++)
      {
        float amount = GetShaderAmount(i);

        // An active shield fades a full point over m_shieldVisibleTime seconds, and an inactive
        // one at one unit per second. With visible time 2, a 0.9 point lasts 1.8 s while active
        // and 0.9 s while inactive.
        if (m_isActive)
        {
          amount -= (Time.deltaTime / m_shieldVisibleTime);
        }
        else
        {
          amount -= Time.deltaTime;
        }

        if (amount < 0)
        {
          amount = 0;
        }


        SetShaderAmount(i, amount);
      }
    }
  }

  public void Flash(float amount = FLASH_AMOUNT)
  {
    m_renderer.material.SetFloat("_PointsUsed", SHADER_POINTS);

    for (int i = 1; i <= SHADER_POINTS; i++)
    {
      // Angles of 90°, 180°, 270° and 360° place points 1 to 4 at the edge midpoints of the unit
      // square: (0.5, 1), (0, 0.5), (0.5, 0) and (1, 0.5).
      float angle = i * Mathf.PI * 0.5f;

      Vector2 position = new Vector2((1 + Mathf.Cos(angle)) * 0.5f, (1 + Mathf.Sin(angle)) * 0.5f);

      SetShaderPosition(i, position);

      SetShaderAmount(i, amount);
    }
  }

  public void ShieldActive(bool value)
  {
    if (m_isActive == value)
    {
      return;
    }

    // Health below zero forces the shield off; health of exactly zero does not.
    if (m_health < 0)
    {
      value = false;
    }

    m_isActive = value;
    m_collider.enabled = value;
  }

  public bool powered
  {
    get
    {
      return m_powered;
    }
    set
    {
      m_powered = value;
    }
  }


  public void FlashPosition(Vector2 pos)
  {
    // The hit point goes to local space and is shifted by 0.5, so local -0.5 to 0.5 maps to 0 to
    // 1, then clamped. For example, local (0.2, -0.7) becomes (0.7, 0).
    pos = transform.InverseTransformPoint(pos);

    pos.x += 0.5f;
    pos.y += 0.5f;

    pos.x = Mathf.Clamp(pos.x, 0, 1f);
    pos.y = Mathf.Clamp(pos.y, 0, 1f);
    SetShaderPosition(m_shaderIndex, pos);
    SetShaderAmount(m_shaderIndex, HIT_FLASH_AMOUNT);
    // Points are reused in a ring, so a fifth hit overwrites point 1.
    m_shaderIndex++;
    m_shaderIndex = m_shaderIndex > SHADER_POINTS ? 1 : m_shaderIndex;
  }

  private float GetShaderAmount(int i)
  {
    return m_amounts[i];
  }

  private Vector2 GetShaderPosition(int i)
  {
    float x = m_material.GetFloat("_Point" + i + "X");
    float y = m_material.GetFloat("_Point" + i + "Y");

    return new Vector2(x, y);
  }

  private void SetShaderAmount(int i, float amount)
  {
    m_amounts[i] = amount;
    m_material.SetFloat("_Point" + i + "R", amount);
  }

  private void SetShaderPosition(int i, Vector2 pos)
  {
    m_material.SetFloat("_Point" + i + "X", pos.x);
    m_material.SetFloat("_Point" + i + "Y", pos.y);
  }

  public void StartBattle()
  {
    m_battleStarted = true;
    // The build look that Update set gives way to the shield's own sprite, material and color.
    m_renderer.sprite = m_sprite;
    m_renderer.material = m_material;
    m_renderer.color = m_color;
    // Resets all four points to the edge midpoints at zero strength, so the battle opens with no
    // glow.
    Flash(0f);
  }

  public float health
  {
    get
    {
      return m_health;
    }
  }

  public float ExplosiveDmgMultiplier
  {
    get
    {
      return m_explosiveDmgMultiplier;
    }

    set
    {
      m_explosiveDmgMultiplier = value;
    }
  }

  public int armor
  {
    get
    {
      return m_armor;
    }
  }
}
