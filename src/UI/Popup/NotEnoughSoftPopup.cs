/*
 * Shows the soft and hard amounts, and on accept closes and runs the callback set by
 * PopupManager.ShowNotEnoughSoft.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class NotEnoughSoftPopup : Popup {
    public System.Action callback;

    [SerializeField]
    private Text m_softText;

    [SerializeField]
    private Text m_hardText;

    public void SetAmounts(long soft, long hard) {
      m_softText.text = soft.ToString();
      m_hardText.text = hard.ToString();
    }

    public void AcceptAndUseHard() {
      Close();
      // The callback is called without a null check, so it must be set first.
      callback();
    }
  }
}
