using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UI;
using UI.Popup;
using UI.TechTree;
using static Host.Wiring;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The tech tree screen: a tech's button opens its info, the scroll view reports its position.
        /// </summary>
        private static void TechTreeScreen(GameObject menuObject)
        {
            TechTree tree = Screen(menuObject, "m_techTree", typeof(TechTree)).GetComponent<TechTree>();
            AfterWire(() =>
            {
                ((ScrollRect)Get(tree, "m_scrollRect")).onValueChanged.AddListener(tree.OnScroll);
                TechTreeButton template = (TechTreeButton)Get(tree, "m_techTemplate");
                Listen(template.button, template.ShowInfo);
            });
        }

        /// <summary>
        /// The popups of the module info, of too little currency and of a ship unlocked by a level-up,
        /// with their buttons' listeners.
        /// </summary>
        private static void TechTreePopups(PopupManager popups)
        {
            ModuleInfoPopup info = Resources.Load<ModuleInfoPopup>("Prefabs/ModuleInfoPopup");
            OnPress(info, "close", info.Close);
            NotEnoughSoftPopup soft = Resources.Load<NotEnoughSoftPopup>("Prefabs/NotEnoughSoftPopup");
            OnPress(soft, "useHard", soft.AcceptAndUseHard);
            OnPress(soft, "close", soft.Close);
            NotEnoughHardPopup hard = Resources.Load<NotEnoughHardPopup>("Prefabs/NotEnoughHardPopup");
            OnPress(hard, "shop", hard.CloseAndShowShop);
            OnPress(hard, "close", hard.Close);
            BlueprintUnlockPopup unlock = Resources.Load<BlueprintUnlockPopup>("Prefabs/BlueprintUnlockPopup");
            OnPress(unlock, "ok", unlock.Close);
            Set(popups, "m_moduleInfoPopup", info);
            Set(popups, "m_notEnoughSoft", soft);
            Set(popups, "m_notEnoughHard", hard);
        }
    }
}
