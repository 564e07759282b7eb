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
        /// The fleet arena's setup and battle screens.
        /// </summary>
        private static void FfaScreens(GameObject menuObject)
        {
            Screen(menuObject, "m_ffa", typeof(FFASetup));
            Screen(menuObject, "m_ffaBattle");
        }
    }
}
