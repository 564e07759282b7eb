using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup {
  /// <summary>
  /// A popup that asks the player if he really wants to sell their ship.
  /// Shown only after a failed battle.
  /// </summary>
  public class SellShipAfterBattlePopup : Popup {
    [SerializeField]
    private Text m_hardReward; // hard count that you'll receive if you sell

    [SerializeField]
    private Text m_text; // the text that describes the situaton better

    private string m_blueprintName;
    private int m_hardCount;
    
    /// <summary>
    /// SetValues the on screen display text
    /// </summary>
    /// <param name="hardReward">Hard Currency reward</param>
    /// <param name="shipName">Name of the ship being sold</param>
    public void SetValues(int hardReward, string shipName, string blueprintName) {
      m_hardReward.text = hardReward.ToString();
      m_text.text = Utils.Localizer.Instance.Convert("%SELL_MODULES_A%" + shipName + "%SELL_MODULES_B%");
      m_hardCount = hardReward;
      m_blueprintName = blueprintName;
    }

    /// <summary>
    /// Called from the YES button.
    /// Performs the logic that makes a player sell a ship.
    /// After the sale is completed we go back to the shipyard.
    /// </summary>
    public void SellShip() {
      // The listener is attached before the request so a sale event that arrives quickly is not
      // missed. OnError and Close detach it again.
      EventManager.Attach<ServerManager.ShipSellEvent>(OnShipSold);
      BehaviourSingleton<ServerManager>.Instance.
        SellShip(BattleManager.Instance.canSellSlot, OnError);

      // track the sale
      AnalyticsManager.Instance.TrackCigarDude(1, m_hardCount, m_blueprintName);
    }

    /// <summary>
    /// If the sale failed, we just close the popup.
    /// </summary>
    /// <param name="result">what happened?</param>
    private void OnError(string result) {
      EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
      Close();
    }

    /// <summary>
    /// Callback when a ship has been sold. We'll use the ship
    /// that's inside the BattleManager as reference to what was sold.
    /// </summary>
    /// <param name="e">Event data</param>
    private void OnShipSold(ServerManager.ShipSellEvent e) {
      // The sold slot is read from BattleManager.canSellSlot, which must still name the sold ship
      // here, because the blueprint is looked up before ClearShip empties that slot.
      Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>
        (Shipyard.Instance.GetMainShipData(BattleManager.Instance.canSellSlot));
      DebugWrapper.Log("selling " + (string)data["blueprint"]);
      // The gain is the new server value minus the local value, so this line must run before
      // hardCurrency is overwritten. Otherwise the tracked gain is always zero.
      AnalyticsManager.Instance.TrackHardGain("SellShip", (string)data["blueprint"], e.newHardValue - PlayerData.hardCurrency);

      PlayerData.softCurrency = e.newSoftValue;
      PlayerData.hardCurrency = e.newHardValue;

      NonPersistentSingleton<ShipyardUI>.Instance.ClearShip(
        BattleManager.Instance.canSellSlot);
      Close();
    }

    /// <summary>
    /// Stop listening for the sale and don't offer selling the last ship again.
    /// </summary>
    public override void Close() {
      EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
      // Every exit path (sold, error, or refusal) goes through here, so the last-ship sale offer
      // is shown at most once.
      BattleManager.Instance.canSellLastShip = false;
      base.Close();
    }
    
    /// <summary>
    /// Called from the NO button.
    /// Player decides not to sell his ship :(
    /// </summary>
    public void DontSell() {
      // track if the player opts not to sell the ship
      AnalyticsManager.
        Instance.TrackCigarDude(0, m_hardCount, m_blueprintName);
      Close();
    }
  }
}
