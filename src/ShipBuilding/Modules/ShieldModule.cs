/*
 * Drives an EnergyShield: Start scales it by m_radius and copies the stats, and SetSide passes the
 * module's side on. Placing the module undoes a mirrored x scale and flashes the shield. In battle
 * the shield's power follows the module's enabled state. StartBattle sets it directly, while
 * ModuleUpdate changes it only when m_isEnabled differs from the cached m_functional.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ShipBuilding.Modules {
    public class ShieldModule : Module {
        [SerializeField] EnergyShield m_shield;
        [SerializeField] float m_radius;
        [SerializeField] float m_absorbAmount;
        [SerializeField] float m_maxRegen;
        [SerializeField] float m_regenSpeed;
        [SerializeField] float m_shieldPlacementFlash;
        [SerializeField] float m_regenDelay;
        [SerializeField] int m_shieldArmor;
        /// <summary>
        /// Handed to the shield in Start; 1 leaves explosive damage unchanged.
        /// </summary>
        [SerializeField] float m_explosiveDmgMultiplier = 1;

        /// <summary>
        /// Last enabled state pushed to the shield, so power is toggled only on a change and not
        /// every frame.
        /// </summary>
        private bool m_functional = true;

        void Start() {
            // Multiplies the shield's existing scale, so with radius 3 a unit-scale shield becomes
            // three units across.
            this.m_shield.gameObject.transform.localScale *= m_radius;
            m_shield.SetShieldStats(m_absorbAmount, m_maxRegen, m_regenSpeed, m_regenDelay, m_shieldArmor);
            m_shield.ExplosiveDmgMultiplier = m_explosiveDmgMultiplier;
        }

        public override void SetSide(int value) {
            base.SetSide(value);
            this.m_shield.SetSide(value);
        }

        public override void OnModulePlaced() {
            base.OnModulePlaced();
            // A negative x scale is made positive and z is forced to 1, so a placed shield module
            // is never mirrored.
            if(transform.localScale.x < 0 ) {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, 1);
            }
            m_shield.Flash(m_shieldPlacementFlash);
        }

        protected override void ModuleUpdate() {
            base.ModuleUpdate();

            // Only a change in the enabled state turns the shield on or off.
            if((m_isEnabled != m_functional)) {
                m_functional = m_isEnabled;
                m_shield.powered = m_isEnabled;

                m_shield.ShieldActive(m_isEnabled);
            }
        }

        public override void StartBattle(List<Ship> enemies) {
            base.StartBattle(enemies);
            m_functional = m_isEnabled;
            m_shield.powered = m_isEnabled;
            // StartBattle sets power without comparing, so the shield state is correct from the
            // first frame even when m_functional already matched.
            m_shield.ShieldActive(m_isEnabled);
            m_shield.StartBattle();
        }

        #region Shield stats
        /// <summary>
        /// These values are read only in Start, so setting them afterwards does not reach an
        /// existing shield.
        /// </summary>
        public float radius {get {return m_radius; } set {m_radius = value; }}

        public float absorbAmount { get { return m_absorbAmount; } set { m_absorbAmount = value; } }

        public float regen { get { return m_maxRegen; } set { m_maxRegen = value; } }

        public float regenSpeed { get { return m_regenSpeed; } set { m_regenSpeed = value; } }
        #endregion

        public EnergyShield shield {get{return m_shield;} }
    }
}
