/*
 * Runs the shop. BuyPackage listens for the purchase result, shows a loading popup and asks the
 * biller to buy. OnBundlePurchased then stops listening, updates the currencies, shows a gain
 * popup and sends analytics, or shows a notice on failure. The static shopOpen flag is set in
 * Start and cleared in Close.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class ShopPopup : Popup {
    /// <summary>
    /// m_bundles and m_bundleIcons are parallel lists matched by index, so GetBundleIcon needs them
    /// in the same order.
    /// </summary>
    [SerializeField] private List<string> m_bundles;
    [SerializeField] private List<Sprite> m_bundleIcons;
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private HardCurrencyGainPopup m_hardGainPopup; // a popup shown a success

    /// <summary>
    /// Because this is static, every shop instance shares it, and other code can read it without a
    /// reference.
    /// </summary>
    public static bool shopOpen = false;

    private string m_bundleId; 

    private void Start() {
      shopOpen = true;
      // Scrolls the list to its leftmost position over 0.7 seconds.
      HOTween.To(m_scrollRect, 0.7f, "horizontalNormalizedPosition", 0f);
    }

    /// <summary>
    /// Player selected the 'buy' button in the pack of choice
    /// </summary>
    public void BuyPackage(string id) {
      // The handler is attached before the purchase starts so the result event is not missed, and
      // the handler detaches itself.
      EventManager.Attach<ServerManager.BundlePurchaseEvent>(OnBundlePurchased);
      BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
      BehaviourSingleton<Biller>.Instance.BuyItem(id);
      m_bundleId = id;
    }

    private void OnBundlePurchased(ServerManager.BundlePurchaseEvent e) {
      EventManager.Detach<ServerManager.BundlePurchaseEvent>(OnBundlePurchased);
      BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();

      if (e.success) {
        // The gain is taken before PlayerData.hardCurrency is overwritten below: a new value of
        // 120 against an old value of 20 gives 100.
        var hardGain = e.newHardValue - PlayerData.hardCurrency;
        HardCurrencyGainPopup hardGainPopup =
          Instantiate(m_hardGainPopup) as HardCurrencyGainPopup;
        hardGainPopup.amount = hardGain;
        hardGainPopup.icon = GetBundleIcon(e.bundle);
        BehaviourSingleton<PopupManager>.Instance.
          ShowCustomPopup(hardGainPopup, false);

        PlayerData.softCurrency = e.newSoftValue;
        PlayerData.hardCurrency = e.newHardValue;

      // track the purchase to game analytics
      PurchasableItem purchasableItem = Unibiller.GetPurchasableItemById(e.bundle);
      decimal priceInLocalCurrency = purchasableItem.priceInLocalCurrency;
      string isoCurrencySymbol = purchasableItem.isoCurrencySymbol;
      AnalyticsManager.Instance.
        TrackRevenue((double)priceInLocalCurrency, isoCurrencySymbol);
      
      // track the gain of hard currency
      AnalyticsManager.
        Instance.TrackHardGain("shop", m_bundleId, hardGain);
     
      // track overall bundle purchase ratio
      AnalyticsManager.Instance.TrackBundlePurchase(m_bundleId);
      
      } else if (!e.playerCancel) {
        // A failed purchase that the player did not cancel gets a notice; after a cancel, only the
        // loading popup is hidden.
        BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("%NOTICE%", "%THANK_PURCHASE%", "OK", null);
      }
    }

    private Sprite GetBundleIcon(string bundleId) {
      for (int i = 0; i < m_bundles.Count; i++) {
        if (m_bundles[i].Equals(bundleId)) {
          return m_bundleIcons[i];
        }
      }
      // Returns null when the bundle id is not in m_bundles.
      return null;
    }

    public override void Close() {
      shopOpen = false;
      // PopupManager is told the shop has closed before the base close runs.
      BehaviourSingleton<PopupManager>.Instance.ShopClosed();
      base.Close();
    }
  }
}
