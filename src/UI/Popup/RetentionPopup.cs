using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  /// <summary>
  /// Popup that is shown after the last shipbattle when the user has not fought
  /// the opponents in a few days.
  /// </summary>
  public class RetentionPopup : Popup {
  
    /// <summary>
    /// The prefab for the retention details popup
    /// </summary>
    [SerializeField]
    private RetentionDetailPopup m_retentionDetailPopupPrefab;

    [SerializeField]
    private Text m_softGainText; /// the soft currency gain

    [SerializeField]
    private Text m_summaryWins; /// the number of wins

    [SerializeField]
    private Text m_summaryLosses; /// the number of losses

    /// <summary>
    /// Stays true unless ShowDetails runs, so closing the summary normally clears the retention
    /// battles but moving on to the details keeps them for the next popup.
    /// </summary>
    private bool m_clear = true;
    
    public int wins {
      set { m_summaryWins.text = value.ToString(); }
    }

    public int losses {
      set { m_summaryLosses.text = value.ToString(); }
    }

    public long softCount {
      set { m_softGainText.text = value.ToString(); }
    }

    /// <summary>
    /// show the retention details popup
    /// </summary>
    public void ShowDetails() {
      // Must be cleared before Close, because Close checks it to decide whether to clear the
      // retention battles the details popup still needs.
      m_clear = false;
      Close();
      RetentionDetailPopup details = Instantiate(m_retentionDetailPopupPrefab);
      BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(details, false);
    }
    
    /// <summary>
    /// Clean up the retention server data
    /// </summary>
    public override void Close() {
      base.Close();
      if (m_clear) {
        BehaviourSingleton<ServerManager>.Instance.retentionBattles.Clear();
      }
    }
  }
}
