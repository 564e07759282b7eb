using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.Popup {
  /// <summary>
  /// Popup is shown when the player empties his ship.
  /// First time this happens
  /// A cigar dude appears for winning over 5 battles in a row
  /// In both cases the ship is cleared out.
  /// </summary>
  public class ShipEmptiedPopup : Popup {
    private bool m_showCigarOnClose;

    [SerializeField] private Text m_hardReward;
    [SerializeField] private Text m_text;
    [SerializeField] private Image m_cigar, m_engineer;
    [SerializeField] private Transform m_hardContainer;
    private int m_hardRewardAmount;

    private string m_blueprintId;
    
    /// <summary>
    /// Called after a battle where winstreak is 5
    /// gives hard currency to the player!
    /// </summary>
    public void SetValues(int hardReward, int slot) {
      
      ShowEngineer();
      
      // The slot is cleared in both the model and the UI before GetShip reads the blueprint, so
      // GetShip must still return an object for a cleared slot.
      BehaviourSingleton<Shipyard>.Instance.ClearSlot(slot);

      NonPersistentSingleton<ShipyardUI>.Instance.ClearShip(slot);

      Ship battleShip = NonPersistentSingleton<ShipyardUI>.Instance.GetShip(slot);
      m_blueprintId = battleShip.blueprintId;
      
      /**
       * show different text if we've seen this popup before
       */
      if (Achievements.Instance.Get("shipEmptySeen") == 0) { // not seen
        Achievements.Instance.Set("shipEmptySeen", 1);
        m_text.text = Localizer.Instance.Convert("%SHIP_EMPTY_FIRST_TIME%");
      } else {
        m_text.text = Localizer.Instance.Convert("%SHIP_EMPTY%");
      }

      m_hardContainer.gameObject.SetActive(false);
      
      // A zero or negative reward leaves the cigar step off, so the first Close closes the popup
      // directly.
      if (hardReward > 0) {
        m_hardRewardAmount = hardReward;
        m_showCigarOnClose = true;
      }
    }

    /// <summary>
    /// Show the engineer part only
    /// </summary>
    private void ShowEngineer() {
      m_engineer.gameObject.SetActive(true);
      m_cigar.gameObject.SetActive(false);
    }
    
    private void ShowCigar() {
      m_hardContainer.gameObject.SetActive(true);
      m_engineer.gameObject.SetActive(false);
      m_cigar.gameObject.SetActive(true);
      
      AnalyticsManager.Instance.TrackHardGain("ShipEmptied", m_blueprintId, m_hardRewardAmount);
      // The reward is added on the client side only when the cigar step is shown, which happens
      // once because Close resets the flag first.
      PlayerData.hardCurrency += m_hardRewardAmount;
      m_text.text = Localizer.Instance.Convert("%SHIP_EMPTY_CIGAR%");
      m_hardReward.text = TextNumberDotDivider.Convert(m_hardRewardAmount.ToString());
    }
    
    /// <summary>
    /// Closing takes two steps when a reward is pending. The first Close swaps to the cigar view
    /// and pays out, and the second one really closes.
    /// </summary>
    public override void Close() {
      if (m_showCigarOnClose) {
        m_showCigarOnClose = false;
        ShowCigar();
      } else {
        BattleManager.Instance.shipEmptied = false;
        base.Close();
      }
    }
  }
}
