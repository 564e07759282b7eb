/*
 * Asks the player to confirm replacing a ship. On accept it has ShipyardUI buy either the locked
 * item or a ship with the chosen currency, then closes.
 */
using UnityEngine;
using UI.Popup;
using UnityEngine.UI;
using Utils;

public class ReplacePopup : Popup {
  [SerializeField]
  private Text m_text;

  bool m_useHard;
  bool m_lockedBuy;

  public void SetHardUsageAndName(bool useHard, string name, bool lockedBuy = false) {
    m_useHard = useHard;
    // Appends the given name and a question mark to the localized text the prefab already holds.
    m_text.text = Localizer.Instance.Convert(m_text.text) + name + "?";
    m_lockedBuy = lockedBuy;
  }

  public void Accept() {
    if(m_lockedBuy)
      NonPersistentSingleton<UI.ShipyardUI>.Instance.ActuallyBuyLocked();
    else
      NonPersistentSingleton<UI.ShipyardUI>.Instance.ActuallyBuyShip(m_useHard, false);


    Close();
  }

  public void Cancel() {
    Close();
  }
}
