/*
 * Gives a ship a cooldown-gated boost. ModuleUpdate counts the remaining cooldown down.
 * TryToActivate acts only when that cooldown has expired and the given angle exceeds m_deadcone;
 * it then asks the ship for a movement and turn boost lasting m_duration and restarts the
 * cooldown.
 */
using UnityEngine;


namespace ShipBuilding.Modules
{
  public class AfterBurner : Module
  {
    [SerializeField]
    private float m_cd;
    [SerializeField]
    private float m_duration;
    [SerializeField]
    private float m_deadcone;
    [SerializeField]
    private float m_turnBoost;
    [SerializeField]
    private float m_movementBoost;

    /// <summary>
    /// Starts at zero, so the first activation can happen at once; it may dip slightly below zero
    /// before it is reset.
    /// </summary>
    private float m_remainingCd;

    public float Cd
    {
      get
      {
        return m_cd;
      }

      set
      {
        m_cd = value;
      }
    }

    public float Duration
    {
      get
      {
        return m_duration;
      }

      set
      {
        m_duration = value;
      }
    }

    public float Deadcone
    {
      get
      {
        return m_deadcone;
      }

      set
      {
        m_deadcone = value;
      }
    }

    public float TurnBoost
    {
      get
      {
        return m_turnBoost;
      }

      set
      {
        m_turnBoost = value;
      }
    }

    public float MovementBoost
    {
      get
      {
        return m_movementBoost;
      }

      set
      {
        m_movementBoost = value;
      }
    }

    protected override void ModuleUpdate()
    {
      base.ModuleUpdate();

      if (m_remainingCd > 0)
      {
        m_remainingCd -= Time.deltaTime;
      }
    }

    public void TryToActivate(float angle)
    {
      // An angle equal to m_deadcone does not trigger; with a deadcone of 10 the angle must be
      // above 10.
      if (m_remainingCd <= 0 && angle > m_deadcone)
      {
        m_ship.AddBurnerBoost(m_movementBoost, m_turnBoost, m_duration);
        m_remainingCd = m_cd;
      }
    }
  }
}
