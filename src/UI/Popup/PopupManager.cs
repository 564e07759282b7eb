/*
 * Creates, parents and tracks every popup under this object. Most Show methods instantiate a
 * prefab, localize its texts through Localizer.Convert, parent it with SetParent(transform, false)
 * and wire up callbacks. The loading popup is a scene object that is only toggled. Three
 * collections follow open popups: closable ones that CloseAllClosable shuts at once, warnings kept
 * to one per title, and a queue shown one popup at a time. A queued popup calls QueueClose from
 * Popup.Close, which shows the next one until the completion callback runs.
 */
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using Utils;

namespace UI.Popup {
  public class PopupManager : BehaviourSingleton<PopupManager> {

    [SerializeField]
    private GenericPopup m_okPopupPrefab;

    [SerializeField]
    private YesNoPopup m_yesNoPopup;

    [SerializeField]
    private NotEnoughHardPopup m_notEnoughHard;

    [SerializeField]
    private NotEnoughSoftPopup m_notEnoughSoft;

    [SerializeField]
    private ShopPopup m_shopPopupPrefab;

    [SerializeField]
    private Popup m_loadPopupPrefab;

    [SerializeField]
    private ModuleInfoPopup m_moduleInfoPopup;

    [SerializeField]
    private ShipEmptiedPopup m_shipEmptiedPopup;
    
    [SerializeField]
    private YesNoPopup m_rateGamePrefab;

    /// <summary>
    /// This is the caller's list object, not a copy, so QueueClose removes entries from that same
    /// list as popups close.
    /// </summary>
    List<Popup> m_popupQueue;
    /// <summary>
    /// The queue entry on screen now; ShowPopupQueue closes it when a new queue replaces the old
    /// one.
    /// </summary>
    Popup m_queuePopup;
    bool m_queueIsComplete;
    System.Action m_onQueueCompleteCallback;

    /// <summary>
    /// Entries can refer to popups that are already destroyed. Unity's null comparison is true for
    /// those, and the methods below skip or remove them.
    /// </summary>
    List<GenericPopup> m_warningPopups = new List<GenericPopup>();
    List<Popup> m_closablePopups = new List<Popup>();

    /// <summary>
    /// The one open shop instance; ShopClosed clears it, so the next ShowShop creates a fresh shop.
    /// </summary>
    ShopPopup m_shopPopup;

    [SerializeField]
    Popup m_loadingPopup;

    /// <summary>
    /// Texts are localized here, so callers pass unlocalized text; the callback runs before the
    /// popup closes.
    /// </summary>
    public void ShowOkPopup(string title, string message, string buttonText = "OK", System.Action callback = null) {
        var popup = Instantiate(m_okPopupPrefab);
        popup.title = BehaviourSingleton<Localizer>.Instance.Convert(title);
        popup.message = BehaviourSingleton<Localizer>.Instance.Convert(message);
        popup.buttonText = BehaviourSingleton<Localizer>.Instance.Convert(buttonText);
        popup.transform.SetParent(transform, false);
        popup.callback = callback;
    }

	public void CloseAllClosable() {
	  // Closes each tracked popup that is still alive, then forgets the whole list, including
	  // entries already destroyed.
	  for(int i = 0; i < m_closablePopups.Count; i++)
		if(m_closablePopups[i] != null)
		  m_closablePopups[i].Close();

	  m_closablePopups.Clear();
	}

    /// <summary>
    /// Only one warning per title stays open: an earlier one with the same title is closed, and it
    /// and destroyed entries are removed before the new one is added.
    /// </summary>
    public void ShowWarningPopup(string title, string message, string buttonText = "OK", System.Action callback = null) {
      // The popups hold the localized title.
      string shownTitle = BehaviourSingleton<Localizer>.Instance.Convert(title);
      // Walks backwards so that RemoveAt does not shift entries not yet visited.
      for(int i = m_warningPopups.Count - 1; i >= 0; i--)
        if(m_warningPopups[i] == null || m_warningPopups[i].title == shownTitle) {
          if(m_warningPopups[i] != null)
            m_warningPopups[i].Close();
          m_warningPopups.RemoveAt(i);
        }

      var popup = Instantiate(m_okPopupPrefab);
      popup.title = BehaviourSingleton<Localizer>.Instance.Convert(title);
      popup.message = BehaviourSingleton<Localizer>.Instance.Convert(message);
      popup.buttonText = BehaviourSingleton<Localizer>.Instance.Convert(buttonText);
      popup.transform.SetParent(transform, false);
      popup.callback = callback;

      m_warningPopups.Add(popup);
    }

    public void ShowYesNoPopup(string title, string message, string yesText = "YES", string noText = "NO", System.Action yesCallback = null, System.Action noCallback = null, bool closable = false) {
      YesNoPopup popup = Instantiate(m_yesNoPopup);
      popup.title = BehaviourSingleton<Localizer>.Instance.Convert(title);
      popup.message = BehaviourSingleton<Localizer>.Instance.Convert(message);
      popup.transform.SetParent(transform, false);
      popup.okButtonText = BehaviourSingleton<Localizer>.Instance.Convert(yesText);
      popup.yesCallback = yesCallback;
      popup.noButtonText = BehaviourSingleton<Localizer>.Instance.Convert(noText);
      popup.noCallback = noCallback;
      
      // When closable is true, the popup joins the list that CloseAllClosable shuts.
      if(closable)
        m_closablePopups.Add(popup);
    }

    /// <summary>
    /// Works like ShowYesNoPopup but uses the rate-game prefab and never tracks the popup as
    /// closable.
    /// </summary>
    public void ShowRateGamePopup(string title, string message, string yesText = "YES", string noText = "NO", System.Action yesCallback = null, System.Action noCallback = null) {
      YesNoPopup popup = Instantiate(m_rateGamePrefab);
      popup.title = BehaviourSingleton<Localizer>.Instance.Convert(title);
      popup.message = BehaviourSingleton<Localizer>.Instance.Convert(message);
      popup.transform.SetParent(transform, false);
      popup.okButtonText = BehaviourSingleton<Localizer>.Instance.Convert(yesText);
      popup.yesCallback = yesCallback;
      popup.noButtonText = BehaviourSingleton<Localizer>.Instance.Convert(noText);
      popup.noCallback = noCallback;
    }

    public void ShowLoadPopup() {
      // The loading popup is shown and hidden in place rather than instantiated; IsLoading reports
      // its own active flag.
      m_loadingPopup.gameObject.SetActive(true);
    }

    public void HideLoadPopup() {
      m_loadingPopup.gameObject.SetActive(false);
    }

    public bool IsLoading() {
      return m_loadingPopup.gameObject.activeSelf;
    }

    /// <summary>
    /// A queue that was already showing has its current popup closed first, out of that queue, so
    /// the old queue goes no further. Every popup in the new list is hidden and marked queued so
    /// that closing it moves the queue forward.
    /// </summary>
    public void ShowPopupQueue(List<Popup> popupQueue, System.Action onCompleteCallback = null) {
      if (m_queuePopup != null) {
        m_queuePopup.isQueued = false;
        m_queuePopup.Close();
      }

      m_onQueueCompleteCallback = onCompleteCallback;
      
      m_popupQueue = popupQueue;
      // Every popup is hidden here; ShowNextPopupInQueue activates them one at a time.
      foreach(Popup p in m_popupQueue) {
        p.gameObject.SetActive(false);
        p.isQueued = true;
      }

      ShowNextPopupInQueue();
      m_queueIsComplete = false;
    }

    /// <summary>
    /// Popup.Close calls this before the popup is destroyed, so a queue must already be set.
    /// </summary>
    public void QueueClose(Popup popup) {
      m_popupQueue.Remove(popup);
      ShowNextPopupInQueue();
    }

    /// <summary>
    /// Always shows the first remaining entry, so popups appear in list order. An empty list marks
    /// the queue complete and runs the completion callback.
    /// </summary>
    void ShowNextPopupInQueue() {
      if(m_popupQueue.Count > 0) {
        m_queuePopup = m_popupQueue[0];
        m_queuePopup.gameObject.SetActive(true);
        m_queuePopup.transform.SetParent(transform, false);
      }
      else {
        m_queueIsComplete = true;
        if(m_onQueueCompleteCallback != null) {
          m_onQueueCompleteCallback();
        }
      }
    }

    /// <summary>
    /// Only reparents a popup the caller already created; the popup is not queued or localized.
    /// </summary>
    public void ShowCustomPopup(Popup popup, bool addToClosable = false) {
      popup.transform.SetParent(transform, false);
      if (addToClosable)
        m_closablePopups.Add (popup);
    }

    public void ShopClosed() {
      m_shopPopup = null;
    }

    public void ShowShop() {
      // Creates the shop only when none is open, so repeated calls still show a single shop.
      if (m_shopPopup == null) {
        m_shopPopup = Instantiate(m_shopPopupPrefab);
        m_shopPopup.transform.SetParent(transform, false);
      }
    }

    internal void ShowNotEnoughHard() {
      NotEnoughHardPopup popup = Instantiate(m_notEnoughHard);
      popup.transform.SetParent(transform, false);
      // Tracked as closable, so CloseAllClosable shuts it.
      m_closablePopups.Add(popup);
    }

    internal void ShowNotEnoughSoft(int softAmount, int hardAmount, System.Action callback) {
      NotEnoughSoftPopup popup = Instantiate(m_notEnoughSoft);
      popup.transform.SetParent(transform, false);
      popup.SetAmounts(softAmount, hardAmount);
      // NotEnoughSoftPopup runs this callback when the player accepts spending hard currency.
      popup.callback = callback;
      m_closablePopups.Add(popup);
    }

    /// <summary>
    /// A price of -1 means no price. The price menu appears when the price is 0 or more or a buy
    /// callback is given, but the confirm button appears only with a callback: price 500 with no
    /// callback shows the price and no button. Confirming closes the popup, then runs
    /// onBuyCallback.
    /// </summary>
    public void ShowModuleInfo(ShipBuilding.Modules.Module module, System.Action onBuyCallback = null, long price = -1) {
      ModuleInfoPopup popup = Instantiate(m_moduleInfoPopup);
      popup.SetPrice(price);

      if (price > -1 || onBuyCallback != null)
        popup.ShowPriceMenu();

      if (onBuyCallback != null)
        popup.ShowButtons();

      if (onBuyCallback != null)
        popup.techYes.onClick.AddListener( () => { popup.Close(); onBuyCallback(); } );

      popup.transform.SetParent(transform, false);

      // Assigned last, because the setter fills the view through SetInfo.
      popup.module = module;
    }

    internal void ShowShipEmptiedPopup(int hardReward, int slot) {
      var popup = Instantiate(m_shipEmptiedPopup);
      popup.SetValues(hardReward, slot);
      popup.transform.SetParent(transform, false);
    }

    /// <summary>
    /// Returns the parented instance so the caller can configure it.
    /// </summary>
    internal Popup InstantiateCustom(Popup prefab) {
      var myPopup = Instantiate(prefab);
      myPopup.transform.SetParent(transform, false);
      return myPopup;
    }
  }
}
