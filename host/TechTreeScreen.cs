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
        /// An entry's button is drawn by its background, with the module's icon on it; an entry
        /// without a tech (a spacer of its column) hides the background and so the button. The
        /// button takes the name of the module it shows, the name the player presses.
        /// </summary>
        private static void TechTreeScreen(GameObject menuObject)
        {
            TechTree tree = Screen(menuObject, "m_techTree", typeof(TechTree)).GetComponent<TechTree>();
            TechTreeButton template = Asset<TechTreeButton>(Node("TechTreeButton", typeof(TechTreeButton),
                Node("m_background", typeof(Image), typeof(Button), Node("m_icon", typeof(Image)), Node("m_lock", typeof(Image)))));
            GameObject background = template.transform.Find("m_background").gameObject;
            Fill(template, "m_background", background);
            Fill(template, "m_button", background);
            Fill(template, "m_icon", background.transform.Find("m_icon").gameObject);
            Fill(template, "m_lock", background.transform.Find("m_lock").gameObject);
            NameShown(background, "", tech: template);
            Listen(template.button, template.ShowInfo);
            Set(tree, "m_techTemplate", template);
            AfterWire(() => ((ScrollRect)Get(tree, "m_scrollRect")).onValueChanged.AddListener(tree.OnScroll));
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
