using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UI;
using UI.Popup;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The shipyard screen: the slots, building, buying and mods.
        /// </summary>
        private static void ShipyardScreen(GameObject menuObject)
        {
            GameObject shipyard = Screen(menuObject, "m_shipyard", typeof(UI.ShipyardUI), typeof(ModulePicker), typeof(UI.ModuleUIHandler),
                typeof(BuildCostPanel), typeof(BuildHelper), typeof(PowerMeter), typeof(HelpModuleDrag), typeof(FTFHighlighter), typeof(MouseOverFix));
            GameObject modPanel = Make("m_modPanel", shipyard.transform, typeof(UI.ModUI));
            Set(shipyard.GetComponent<UI.ShipyardUI>(), "m_modPanel", modPanel);
            Set(shipyard.GetComponent<UI.ShipyardUI>(), "m_shipPrefab", Resources.Load<Ship>("Prefabs/Ship"));
        }
    }
}
