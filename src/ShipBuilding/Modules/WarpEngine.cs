/*
 * Module that only stores a warp power value, which it exposes read-only.
 */
using UnityEngine;

namespace ShipBuilding.Modules {
    public class WarpEngine : Module {

        [SerializeField] int m_warpPower;

        public int warpPower { get { return m_warpPower; } }

    }
}
