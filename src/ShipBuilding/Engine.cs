/*
 * Holds an engine module's serialized engine power and turn speed, both readable and writable
 * through properties; this class itself applies neither value to a ship.
 */
using UnityEngine;

namespace ShipBuilding
{
  namespace Modules
  {
    public class Engine : Module
    {
      [SerializeField]
      private float m_enginePower;
      [SerializeField]
      private float m_turnSpeed;

      public float enginePower
      {
        get
        {
          return m_enginePower;
        }
        set
        {
          m_enginePower = value;
        }
      }

      public float turnSpeed
      {
        get
        {
          return m_turnSpeed;
        }
        set
        {
          m_turnSpeed = value;
        }
      }
    }
  }
}
