using System.Collections.Generic;
using UnityEngine;
using ShipBuilding.Modules;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// Torpedo whose blast also knocks the enemy modules within its radius offline for offlineTime
    /// seconds (Module skips its updates while temporaryOfflineTime is positive).
    /// </summary>
    public class EMPTorpedo : Torpedo
    {
        private float m_offlineTime;

        public float offlineTime { get { return m_offlineTime; } set { m_offlineTime = value; } }

        protected override void OnShipHit(Ship ship, IntVector2 cell)
        {
            List<ShipCell> cells = ship.GetCellsInArea(cell, Mathf.Max(m_explosionRadius, 1f));
            cells.Add(ship.GetCell(cell));
            foreach (ShipCell c in cells)
            {
                Module module = c.GetModule();
                if (module != null && module.health > 0f)
                {
                    module.temporaryOfflineTime = Mathf.Max(module.temporaryOfflineTime, m_offlineTime);
                }
            }
        }
    }
}
