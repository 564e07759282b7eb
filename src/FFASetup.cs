/*
 * Builds and runs the FFA fleet setup screen. Each OnEnable rebuilds it: it gates on player level,
 * shows a one-time help popup, fills the nine fleet slots from PlayerData.FFAShips, lists every
 * buyable blueprint with its FFA price, and restores the list's scroll position. BuyShip checks
 * fleet size and currency; when soft currency is short it shows a popup whose callback re-enters
 * BuyShip with useHard set. A purchase subscribes to the server's purchase event before sending
 * the request, and OnShipPurchased unsubscribes, applies the returned currency, records the ship
 * on success and calls PlayerMenu.GoToFFA. Update keeps the combat button showing either the
 * cooldown or the combat label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Data;
using Utils;
using UI;
using UI.Popup;
using StringUtil = Utils.StringUtil;

public class FFASetup : NonPersistentSingleton<FFASetup>
{
    [SerializeField] FFAFleetView m_fleetView;
    [SerializeField] GameObject m_shipTemplate;
    [SerializeField] GameObject m_ffaLocked;
    [SerializeField] RectTransform m_shipsContainer;
    [SerializeField] ScrollRect m_scrollRect;
    [SerializeField] Sprite m_emptySlotIcon;
    [SerializeField] Text m_flagShipBonusText;
    [SerializeField] Text m_slotsText;
    [SerializeField] Text m_ffaButtonText;
    [SerializeField] Button m_ffaButton;
    [SerializeField] Popup m_helpPopup;

    string m_purchaseShipBp;
    string m_lastPurchaseBp;
    /// <summary>
    /// Static, so the position outlives re-enables of this screen; 1.0 is the top of a vertical
    /// ScrollRect.
    /// </summary>
    private static float m_lastScrollRectPosition = 1.0f;

    public Sprite emptySlotIcon { get { return m_emptySlotIcon; } }

    void Update()
    {
        if(PlayerData.FFATimer > 0)
        {
            // The cooldown is shown as h:mm:ss, e.g. 3725.4 s gives 1:02:05.
            var seconds = Mathf.FloorToInt(PlayerData.FFATimer);
            // Minutes come from the raw timer and hours from the unwrapped minutes; the modulo
            // steps run only after that.
            var minutes = Mathf.FloorToInt(PlayerData.FFATimer / 60f);
            var hours = Mathf.FloorToInt(minutes / 60f);
            minutes = minutes % 60;
            seconds = seconds % 60;
            m_ffaButtonText.text = hours + ":" + StringUtil.WrapZeroFront(minutes.ToString(), 2) + ":" + StringUtil.WrapZeroFront(seconds.ToString(), 2);
            m_ffaButton.interactable = false;
        }
        else
        {
            m_ffaButtonText.text = Localizer.Instance.Convert("%FFA_COMBAT%");
            m_ffaButton.interactable = true;
        }
        
    }

    void OnEnable()
    {
        // check level req.
        if (PlayerData.playerLevel < Settings.Instance.ffaLevelRequirement)
        {
            // Returning here leaves the fleet icons and ship list as the last unlocked build left
            // them.
            m_ffaLocked.gameObject.SetActive(true);
            return;
        }
        m_ffaLocked.gameObject.SetActive(false);

        // The achievement value acts as a one-shot flag, saved and uploaded so the help popup is
        // not shown again.
        if (Achievements.Instance.Get("FFA_Setup") == 0)
        {
            PopupManager.Instance.ShowCustomPopup(Instantiate(m_helpPopup), false);
            Achievements.Instance.Set("FFA_Setup", 1);
            Achievements.Instance.SaveFile();
            Achievements.Instance.UploadFile();
        }
        // destroy previous ships
        foreach(Transform child in m_shipsContainer)
        {
            // Destroy takes effect at the end of the frame, so these children are still present
            // while the new entries are added.
            Destroy(child.gameObject);
        }
        // clear fleet
        for (int i = 0; i < 9; i++)
            m_fleetView.SetSlotIcon(i, m_emptySlotIcon);

        // set fleet sprites
        List<Blueprint> fleet = new List<Blueprint>();

        foreach (var bpName in PlayerData.FFAShips)
        {
            fleet.Add(BlueprintDatabase.Instance.GetBlueprint(bpName));
        }
        m_slotsText.text = PlayerData.FFAShips.Count + "/9";
        // After this sort slot 0 holds the ship with the highest required level.
        fleet.Sort(HighestLevelFirst);

        for (int i = 0; i < fleet.Count; i++)
        {
            m_fleetView.SetSlotIcon(i, fleet[i].icon);
        }

        // Ascending sort then Reverse gives highest required level first; this reorders the
        // database's shared list in place.
        BlueprintDatabase.Instance.values.Sort(LowestLevelFirst);
        BlueprintDatabase.Instance.values.Reverse();

        // Create new ships
        
        m_shipTemplate.SetActive(false);
        int entries = 0;
        foreach(var bp in BlueprintDatabase.Instance.values)
        {
            // Hidden blueprints and any the player's level doesn't yet reach get no entry.
            if (bp.category == Blueprint.ShipCategory.Hidden || (PlayerData.playerLevel < bp.requiredLevel))
                continue;
            
            ++entries;
            var entry = Instantiate(m_shipTemplate);
            entry.SetActive(true);
            entry.transform.SetParent(m_shipsContainer, false);

            float discountModifier = 1.0f;
            discountModifier -= Settings.Instance.GetBPDiscount(bp.requiredLevel);
            // Same formula as BuyShip; e.g. cost 1000, discount 0.1 and multiplier 2 give
            // ceil(1000 × 0.9 × 2) = 1800, plus an extra of 50 gives 1850.
            int cost = Mathf.CeilToInt((bp.cost * discountModifier) * Settings.Instance.ffaPriceMultiplier);
            cost += bp.ffaPriceExtra;
            var iconImage = entry.transform.FindChild("ShipIcon").GetComponent<Image>();
            var nameTxt = entry.transform.FindChild("ShipName").GetComponent<Text>();
            var creditsTxt = entry.transform.FindChild("CreditsArea/Soft").GetComponent<Text>();            

            iconImage.sprite = bp.icon;
            nameTxt.text = Localizer.Instance.Convert(bp.bpName);
            creditsTxt.text = TextNumberDotDivider.Convert(cost.ToString());
            // The listener passes the blueprint's name, which BuyShip looks up again; bpName is
            // only used for the localized label.
            var copy = bp.name;
            var buyBtn = entry.transform.FindChild("PlusIcon").GetComponent<Button>();

            buyBtn.onClick.AddListener(() => { BuyShip(copy); });
            // Set once while building, so it reflects the fleet size at enable time; BuyShip
            // repeats the check.
            buyBtn.interactable = PlayerData.FFAShips.Count < 9;
        }

        #region Info Text

        // The flag ship bonus grows per ship; e.g. 4 ships with an HP bonus of 0.05 show floor(4 ×
        // 0.05 × 100) = 20%.
        var dmgProc = Mathf.FloorToInt(PlayerData.FFAShips.Count * Settings.Instance.ffaFlagDmgBonus * 100.0f);
        var hpProc = Mathf.FloorToInt(PlayerData.FFAShips.Count * Settings.Instance.ffaFlagHPBonus * 100.0f);
        m_flagShipBonusText.text = Localizer.Instance.Convert("%FFA_FLAG_SHIP_BONUS% HP: " + hpProc + "%, DMG: " + dmgProc + "%" );

        #endregion

        #region Container Resize

        // Counts created entries rather than children, since the destroyed entries still count as
        // children this frame; e.g. 7 entries of height 120 give 840.
        float rectHeight = (m_shipTemplate.transform as RectTransform).sizeDelta.y * entries;
        m_shipsContainer.sizeDelta = new Vector2(m_shipsContainer.sizeDelta.x, rectHeight);


        #endregion

        #region LastScrollRect

        m_scrollRect.verticalNormalizedPosition = m_lastScrollRectPosition;

        #endregion
    }

    public void OnScrolled()
    {
        // Stores the position in the static field that OnEnable restores.
        m_lastScrollRectPosition = m_scrollRect.verticalNormalizedPosition;
    }

    public void BuyShip(string bp, bool useHard = false)
    {
        if(PlayerData.FFAShips.Count >= 9)
        {
            PopupManager.Instance.ShowOkPopup("%FLEET_FULL%", "%FLEET_FULL_MESSAGE%", "OK", null);
            return;
        }

        // The not-enough-soft callback takes no arguments, so it reads the blueprint name from
        // this field.
        m_lastPurchaseBp = bp;

        Blueprint blueprint = BlueprintDatabase.Instance.GetBlueprint(bp);
        float discountModifier = 1.0f;
        // apply higher level bp discount
        discountModifier -= Settings.Instance.GetBPDiscount(blueprint.requiredLevel);

        int cost = Mathf.CeilToInt((blueprint.cost * discountModifier) * Settings.Instance.ffaPriceMultiplier);
        cost += blueprint.ffaPriceExtra;
        int hardCost = 0;

        // hardCost stays 0 when soft currency covers the price, so the hard-currency check below
        // then passes for any balance.
        if (PlayerData.softCurrency < cost)
            hardCost = Mathf.CeilToInt(MathUtil.ShipPriceSoftToHardWithDiscount(blueprint, PlayerData.softCurrency, cost, blueprint.hardCost) * Settings.Instance.ffaPriceMultiplier);

        // The first attempt with too little soft currency only offers the hard-currency price; the
        // popup's callback retries with useHard true, which skips to the hard-currency check.
        if (PlayerData.softCurrency < cost && !useHard)
        {
            PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, hardCost, BuyShipUseHard);
        }
        else if (PlayerData.hardCurrency >= hardCost)
        {
            // Attached before the request is sent so the response event isn't missed;
            // OnShipPurchased detaches it.
            EventManager.Attach<ServerManager.FFAShipPurchaseEvent>(OnShipPurchased);
            // Kept apart from m_lastPurchaseBp so the response is matched to the name actually
            // sent to the server.
            m_purchaseShipBp = bp;
            ServerManager.Instance.PurchaseFFAShip(bp, PlayerData.FFAShips.Count);
            AnalyticsManager.Instance.TrackCurrencyUse("FFAPurchase", hardCost, cost, bp);
            PopupManager.Instance.ShowLoadPopup();
        }
        else
        {
            PopupManager.Instance.ShowNotEnoughHard();
        }
    }

    private void BuyShipUseHard()
    {
        BuyShip(m_lastPurchaseBp, true);
    }

    void OnShipPurchased(ServerManager.FFAShipPurchaseEvent e)
    {
        EventManager.Detach<ServerManager.FFAShipPurchaseEvent>(OnShipPurchased);
        DebugWrapper.Log("ermahgerd");

        // The server's currency values are applied whether or not the purchase succeeded.
        PlayerData.hardCurrency = e.newHardValue;
        PlayerData.softCurrency = e.newSoftValue;

        PopupManager.Instance.HideLoadPopup();

        if (e.success)
        {
            DebugWrapper.Log("Success");
            // The local fleet list grows only on success; GoToFFA runs in both cases.
            PlayerData.FFAShips.Add(m_purchaseShipBp);
        }

        PlayerMenu.Instance.GoToFFA();
    }

    public void GoToBattle()
    {
        // A battle needs at least one ship in the fleet.
        if (PlayerData.FFAShips.Count > 0)
        {
            ServerManager.Instance.EnterFFABattle();
            PlayerMenu.Instance.GoToFFABattle();
        }
        else
        {
            PopupManager.Instance.ShowOkPopup("%FLEET_EMPTY%", "%FLEET_EMPTY_MESSAGE%", "OK", null);
        }
    }

    /// <summary>
    /// Gives the discounted base price without the FFA multiplier or extra; e.g. cost 1000 with a
    /// 0.25 discount gives 750.
    /// </summary>
    public int GetCost(Blueprint bp)
    {
        float discountModifier = 1.0f;
        // apply higher level bp discount
        discountModifier -= Settings.Instance.GetBPDiscount(bp.requiredLevel);

        return Mathf.CeilToInt((bp.cost * discountModifier));
    }

    /// <summary>
    /// Comparer for List.Sort ordering blueprints by ascending required level.
    /// </summary>
    private int LowestLevelFirst(Blueprint x, Blueprint y)
    {
        return x.requiredLevel < y.requiredLevel ? -1 : 1;
    }

    /// <summary>
    /// Comparer for List.Sort ordering blueprints by descending required level.
    /// </summary>
    private int HighestLevelFirst(Blueprint x, Blueprint y)
    {
        return x.requiredLevel > y.requiredLevel ? -1 : 1;
    }
}
