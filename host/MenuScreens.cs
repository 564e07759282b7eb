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
        /// The social, leaderboard, profile and options screens, and the menu bar.
        /// </summary>
        private static void MenuScreens(GameObject menuObject)
        {
            Screen(menuObject, "m_social", typeof(SocialNavigation), typeof(FriendsList));
            Screen(menuObject, "m_leaderboards", typeof(League));
            Screen(menuObject, "m_profile", typeof(UI.ProfileNavigation), typeof(Profile), typeof(UI.ProfileStats));
            Screen(menuObject, "m_options", typeof(Options));
            Screen(menuObject, "m_menuBar", typeof(CurrencyBar), typeof(DailyQuest));
        }
    }
}
