/*
 * Drives the shipyard's modification panel for the current ship: one numbered button per mod, a
 * name label, and a purchase box shown only for mods not yet owned. Mods are bits in the ship's
 * mods mask, with mod index i being bit 1 << i. OnEnable resets the panel and builds the buttons,
 * and SelectMod records m_lastModIndex for BuyMod and OnShipUpgraded to use. BuyMod sends the
 * upgrade request, and the ShipUpgradeEvent handler applies the result and rebuilds the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Utils;
using UI.Popup;

namespace UI
{
    public class ModUI : MonoBehaviour
    {
        [SerializeField] private Text m_cost;
        [SerializeField] private Text m_modName;
        [SerializeField] private Button m_purchase;
        [SerializeField] private GameObject m_modButtonTemplate;
        [SerializeField] private Transform m_modButtonContainer;
        [SerializeField] private GameObject m_purchaseContainer;
        [SerializeField] private Sprite m_selectedButtonSprite;
        [SerializeField] private Sprite m_deselectedButtonSprite;
        [SerializeField] private Color m_ownedColor;
        [SerializeField] private Color m_defaultColor;
        [SerializeField] private Popup.Popup m_modUnlockedPopup;

        /// <summary>
        /// Buttons are kept in index order, so m_buttons[i] belongs to mod i.
        /// </summary>
        private List<Button> m_buttons = new List<Button>();

        private int m_lastModIndex;

        void OnEnable()
        {
            Ship currentShip = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            if (currentShip == null)
            {
                // With no current ship the panel keeps whatever it showed before.
                return;
            }

            foreach (Transform child in m_modButtonContainer)
            {
                Destroy(child.gameObject);
            }

            // 0 is not a bit that any SelectMod call passes, since 1 << index is at least 1.
            currentShip.HighLightMod(0);
            currentShip.PreviewMods();
            currentShip.ShowGrid(false);

            m_modName.text = BehaviourSingleton<Localizer>.Instance.Convert("%SELECT_MODIFICATION%");
            m_modName.color = m_defaultColor;
            // Stays hidden until a mod is selected.
            m_purchaseContainer.SetActive(false);

            CreateButtons();
        }

        private void CreateButtons()
        {
            Ship currentShip = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();

            while(m_buttons.Count > 0)
            {
                Destroy(m_buttons[0].gameObject);
                m_buttons.RemoveAt(0);
            }

            for (int i = 0; i < currentShip.ModCount(); ++i)
            {
                // E.g. mods = 5 (binary 101): i = 0 and i = 2 are owned, i = 1 is not.
                int id = 1 << i;
                bool owned = (currentShip.mods & id) == id;
                // A for-loop variable is shared by all closures, so each listener captures its own
                // copy of i.
                int copy = i;

                GameObject modButton = Instantiate(m_modButtonTemplate);
                Button button = modButton.GetComponent<Button>();
                Text label = modButton.transform.FindChild("Text").GetComponent<Text>();
                button.onClick.AddListener(delegate { SelectMod(copy); });
                // Labels start at one: i = 2 reads III.
                label.text = StringUtil.ToRoman(i + 1);
                label.color = owned ? m_ownedColor : m_defaultColor;
                modButton.transform.SetParent(m_modButtonContainer, false);
                modButton.gameObject.SetActive(true);
                m_buttons.Add(button);
            }
        }

        private void SelectMod(int index)
        {
            int modId = 1 << index;
            Ship currentShip = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            currentShip.HighLightMod(modId);
            currentShip.ShowGrid(false);

            m_lastModIndex = index;
            foreach (Button button in m_buttons)
            {
                button.image.sprite = m_deselectedButtonSprite;
            }
            m_buttons[index].image.sprite = m_selectedButtonSprite;

            // Purchase is offered only when the mod's bit is clear.
            m_purchaseContainer.SetActive((currentShip.mods & modId) == 0);
            bool owned = (currentShip.mods & modId) == modId;
            int cost = currentShip.GetModHardCost(index);
            m_cost.text = cost.ToString();
            m_modName.color = owned ? m_ownedColor : m_defaultColor;
            // The owned token is appended before Convert so it is localized in the same call.
            m_modName.text = BehaviourSingleton<Localizer>.Instance.Convert(currentShip.GetModName(index) + (owned ? " (%OWNED%)" : string.Empty));
        }

        public void BuyMod()
        {
            Ship currentShip = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
            int cost = currentShip.GetModHardCost(m_lastModIndex);
            // A cost equal to the balance is allowed.
            if (cost > PlayerData.hardCurrency)
            {
                BehaviourSingleton<PopupManager>.Instance.ShowNotEnoughHard();
            }
            else
            {
                EventManager.Attach<ServerManager.ShipUpgradeEvent>(OnShipUpgraded);
                BehaviourSingleton<ServerManager>.Instance.UpgradeShip(m_lastModIndex, NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot);
                BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();

                // Tracked when the request is sent, before the server confirms it.
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("ModPurchase", cost, 0, currentShip.blueprintId);
            }
        }

        private void OnShipUpgraded(ServerManager.ShipUpgradeEvent e)
        {
            // Detached first so each request is handled once; on failure only the loading popup is
            // removed.
            EventManager.Detach<ServerManager.ShipUpgradeEvent>(OnShipUpgraded);
            BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
            if (e.success)
            {
                // The balance is taken from the server's value, not reduced locally.
                PlayerData.hardCurrency = e.newHardValue;
                BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(Instantiate(m_modUnlockedPopup), false);

                Ship currentShip = NonPersistentSingleton<ShipyardUI>.Instance.GetCurrentShip();
                int modId = 1 << m_lastModIndex;
                currentShip.ShowMod(modId);
                m_purchaseContainer.SetActive(false);
                BehaviourSingleton<Shipyard>.Instance.SetSlotMask(NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlot, currentShip.mods);
                m_modName.color = m_ownedColor;
                m_modName.text += BehaviourSingleton<Localizer>.Instance.Convert(" (%OWNED%)");
                // Rebuilds from currentShip.mods, so the owned colours follow whatever that mask
                // now holds.
                CreateButtons();
            }
        }
    }
}
