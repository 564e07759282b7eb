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
            Listen(info.transform.Find("close").GetComponent<Button>(), info.Close);
            NotEnoughSoftPopup soft = Resources.Load<NotEnoughSoftPopup>("Prefabs/NotEnoughSoftPopup");
            Listen(soft.transform.Find("useHard").GetComponent<Button>(), soft.AcceptAndUseHard);
            Listen(soft.transform.Find("close").GetComponent<Button>(), soft.Close);
            NotEnoughHardPopup hard = Resources.Load<NotEnoughHardPopup>("Prefabs/NotEnoughHardPopup");
            Listen(hard.transform.Find("shop").GetComponent<Button>(), hard.CloseAndShowShop);
            Listen(hard.transform.Find("close").GetComponent<Button>(), hard.Close);
            BlueprintUnlockPopup unlock = Resources.Load<BlueprintUnlockPopup>("Prefabs/BlueprintUnlockPopup");
            Listen(unlock.transform.Find("ok").GetComponent<Button>(), unlock.Close);
            Set(popups, "m_moduleInfoPopup", info);
            Set(popups, "m_notEnoughSoft", soft);
            Set(popups, "m_notEnoughHard", hard);
        }

        // A prefab's button keeps one listener, however often its scene is built.
        private static void Listen(Button button, UnityAction action)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }
    }
}
