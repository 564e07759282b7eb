using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  /// <summary>
  /// A confirmation popup where player can decide if he wants to trade his ship.
  /// </summary>
  public class TradeShipPopup : Popup {
    [SerializeField]
    private Text m_hardReward; // how much hard will we get if we trade

    [SerializeField]
    private Popup m_shipClearedPopup;

    /// <summary>
    /// Fill in the hard reward text
    /// </summary>
    public float rewardAmount {
      // Fractional rewards are floored for display, e.g. 12.9 shows as 12.
      set { m_hardReward.text = Mathf.FloorToInt(value).ToString(); }
    }

    /// <summary>
    /// If player clicks 'yes', we show the ship cleared popup.
    /// </summary>
    public void Yes() {
      // The cleared popup is shown before the trade, and this popup is closed last.
      BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(Instantiate(m_shipClearedPopup), false);
      NonPersistentSingleton<ShipyardUI>.Instance.TradeShip(); // we need to clear the ship
      Close(); // popup can be closed now
    }
  }
}
