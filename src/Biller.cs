/*
 * Unibiller callbacks drive the purchase flow. A completed purchase is kept in m_previousItem and
 * passed to ServerManager. Failures and cancellations go straight out as BundlePurchaseEvents
 * through EventManager. m_previousItem holds only the latest purchase awaiting an answer, and
 * RegisterPreviousItemForRetry moves it into m_retryQueue, which is saved to PlayerPrefs as JSON
 * on every change and read back in Awake. The queue is drained when ServerManager.ShipsLoadedEvent
 * arrives, and Awake loads the queue and attaches every handler before calling
 * Unibiller.Initialise.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// In-app purchases through Unibill. A completed store purchase is sent to the game server for
/// verification (ServerManager.VerifyPurchase), which answers with a BundlePurchaseEvent. A failed
/// or cancelled store purchase answers with a failed BundlePurchaseEvent at once. A purchase the
/// server could not verify is queued (kept in PlayerPrefs) and sent again after the next login.
/// </summary>
public class Biller : BehaviourSingleton<Biller>
{
    /// <summary>
    /// Newtonsoft writes and reads these public field names as JSON keys, so renaming a field
    /// leaves that value empty in purchases saved earlier.
    /// </summary>
    private class PendingPurchase
    {
        public string bundle;
        public string platform;
        public string purchaseId;
    }

    private const string RETRY_KEY = "BillerRetryQueue";

    /// <summary>
    /// Holds only the latest purchase sent for verification; a second completed purchase before
    /// RegisterPreviousItemForRetry overwrites it.
    /// </summary>
    private PendingPurchase m_previousItem;
    private List<PendingPurchase> m_retryQueue = new List<PendingPurchase>();

    public int queuedPurchaseCount
    {
        get { return m_retryQueue.Count; }
    }

    protected override void Awake()
    {
        base.Awake();
        // A duplicate stops here, so it neither subscribes to the store events nor initialises the
        // store a second time; OnDestroy skips unsubscribing for the same reason.
        if (m_isDestroyed)
        {
            return;
        }
        if (PlayerPrefs.HasKey(RETRY_KEY))
        {
            // The fallback covers a saved string of JSON null, which deserializes to null.
            m_retryQueue = JsonConvert.DeserializeObject<List<PendingPurchase>>(PlayerPrefs.GetString(RETRY_KEY)) ?? new List<PendingPurchase>();
        }
        Unibiller.onBillerReady += OnBillerReady;
        Unibiller.onPurchaseCompleteEvent += OnPurchaseComplete;
        Unibiller.onPurchaseFailed += OnPurchaseFailed;
        Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
        Unibiller.Initialise();
        EventManager.Attach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
    }

    private void OnDestroy()
    {
        if (m_isDestroyed)
        {
            return;
        }
        Unibiller.onBillerReady -= OnBillerReady;
        Unibiller.onPurchaseCompleteEvent -= OnPurchaseComplete;
        Unibiller.onPurchaseFailed -= OnPurchaseFailed;
        Unibiller.onPurchaseCancelled -= OnPurchaseCancelled;
        EventManager.Detach<ServerManager.ShipsLoadedEvent>(OnShipsLoaded);
    }

    public void BuyItem(string id)
    {
        if (!Unibiller.Initialised)
        {
            SendResult(id, false, false);
            return;
        }
        Unibiller.initiatePurchase(id);
    }

    /// <summary>
    /// Queues the last purchase sent for verification (the server's answer is the argument, unused).
    /// </summary>
    public void RegisterPreviousItemForRetry(string serverAnswer)
    {
        // Null when nothing awaits verification or it was already queued, so repeated calls add it
        // only once.
        if (m_previousItem == null)
        {
            return;
        }
        m_retryQueue.Add(m_previousItem);
        m_previousItem = null;
        SaveQueue();
    }

    private void OnBillerReady(UnibillState state)
    {
        if (state == UnibillState.CRITICAL_ERROR)
        {
            Debug.LogWarning("Biller: the store could not start");
        }
    }

    private void OnPurchaseComplete(PurchaseEvent e)
    {
        m_previousItem = new PendingPurchase
        {
            bundle = e.PurchasedItem.Id,
            platform = GetPlatform(),
            purchaseId = e.Receipt
        };
        BehaviourSingleton<ServerManager>.Instance.VerifyPurchase(m_previousItem.bundle, m_previousItem.platform, m_previousItem.purchaseId);
    }

    private void OnPurchaseFailed(PurchasableItem item)
    {
        SendResult(item != null ? item.Id : null, false, false);
    }

    private void OnPurchaseCancelled(PurchasableItem item)
    {
        SendResult(item != null ? item.Id : null, false, true);
    }

    private void OnShipsLoaded(ServerManager.ShipsLoadedEvent e)
    {
        if (m_retryQueue.Count == 0)
        {
            return;
        }
        // The queue is cleared only after the loop, because removing entries inside a foreach
        // would throw.
        foreach (PendingPurchase purchase in m_retryQueue)
        {
            BehaviourSingleton<ServerManager>.Instance.VerifyQueuedPurchase(purchase.bundle, purchase.platform, purchase.purchaseId);
        }
        m_retryQueue.Clear();
        SaveQueue();
    }

    private void SendResult(string bundle, bool success, bool cancelled)
    {
        EventManager.Send(new ServerManager.BundlePurchaseEvent
        {
            bundle = bundle,
            success = success,
            playerCancel = cancelled
        });
    }

    private void SaveQueue()
    {
        PlayerPrefs.SetString(RETRY_KEY, JsonConvert.SerializeObject(m_retryQueue));
    }

    private static string GetPlatform()
    {
        // The platform string goes to the server with the receipt; the editor and every platform
        // other than iPhone and Android count as standalone.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            case RuntimePlatform.Android:
                return "android";
            default:
                return "standalone";
        }
    }
}
