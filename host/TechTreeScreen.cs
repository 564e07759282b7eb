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
        /// The tech tree screen.
        /// </summary>
        private static void TechTreeScreen(GameObject menuObject)
        {
            Screen(menuObject, "m_techTree", typeof(UI.TechTree.TechTree));
        }
    }
}
