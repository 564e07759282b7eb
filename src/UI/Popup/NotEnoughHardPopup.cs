/*
 * Sends the player to the shop: it closes itself, then opens the shop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup {
  public class NotEnoughHardPopup : Popup {
    public void CloseAndShowShop() {
      Close();
      BehaviourSingleton<PopupManager>.Instance.ShowShop();
    }
  }
}
