// Stand-in for the Unibill billing plug-in: a billing stand-in that answers UNPAID. Its store knows six
// consumable bundles with placeholder prices; initiatePurchase raises onPurchaseFailed unless a test
// set Unibill.UnibillTestStore.Pays, in which case it completes with a stand-in receipt.
using System;
using System.Collections.Generic;

namespace Unibill
{
    public static class UnibillTestStore
    {
        public static bool Pays;
    }
}

public enum PurchaseType
{
    Consumable,
    NonConsumable,
    Subscription
}

public enum UnibillState
{
    SUCCESS,
    SUCCESS_WITH_ERRORS,
    CRITICAL_ERROR
}

public class PurchasableItem
{
    internal PurchasableItem(string id, PurchaseType purchaseType, decimal price)
    {
        Id = id;
        PurchaseType = purchaseType;
        name = id;
        description = id;
        priceInLocalCurrency = price;
        isoCurrencySymbol = "USD";
        localizedPriceString = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    public string Id { get; private set; }
    public PurchaseType PurchaseType { get; private set; }
    public string name { get; private set; }
    public string description { get; private set; }
    public decimal priceInLocalCurrency { get; private set; }
    public string isoCurrencySymbol { get; private set; }
    public string localizedPriceString { get; private set; }
}

public class PurchaseEvent
{
    internal PurchaseEvent(PurchasableItem item, string receipt, string transactionId)
    {
        PurchasedItem = item;
        Receipt = receipt;
        TransactionId = transactionId;
    }

    public PurchasableItem PurchasedItem { get; private set; }
    public string Receipt { get; private set; }
    public string TransactionId { get; private set; }
}

public static class Unibiller
{
    // The store's hard-currency bundles (the server config's iaps ids), bundle N priced N - 0.01.
    private const string BundlePrefix = "hard.package";
    private static readonly PurchasableItem[] s_items = CreateItems();
    private static readonly Dictionary<string, int> s_purchaseCounts = new Dictionary<string, int>();
    private static int s_transactions;

    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseFailed;
#pragma warning disable CS0067 // raised by a real store's cancel dialog; this one never shows one
    public static event Action<PurchasableItem> onPurchaseCancelled;
#pragma warning restore CS0067

    public static bool Initialised { get; private set; }

    public static PurchasableItem[] AllPurchasableItems
    {
        get { return (PurchasableItem[])s_items.Clone(); }
    }

    public static PurchasableItem[] AllConsumablePurchasableItems
    {
        get { return Array.FindAll(s_items, item => item.PurchaseType == PurchaseType.Consumable); }
    }

    /// <summary>
    /// This reports SUCCESS at once, during this call, so a handler added afterwards never hears
    /// it, whereas real Unibill answers only after it has reached the store.
    /// </summary>
    public static void Initialise()
    {
        Initialised = true;
        if (onBillerReady != null)
        {
            onBillerReady(UnibillState.SUCCESS);
        }
    }

    // Null when the store does not sell the id.
    public static PurchasableItem GetPurchasableItemById(string id)
    {
        return Array.Find(s_items, item => item.Id == id);
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        return item == null ? 0 : GetPurchaseCount(item.Id);
    }

    public static int GetPurchaseCount(string id)
    {
        int count;
        return s_purchaseCounts.TryGetValue(id, out count) ? count : 0;
    }

    public static void initiatePurchase(string id, string developerPayload = "")
    {
        initiatePurchase(GetPurchasableItemById(id) ?? new PurchasableItem(id, PurchaseType.Consumable, 0m), developerPayload);
    }

    // Answers at once: failed (unpaid), or completed when a test made the store pay. An id the store
    // does not sell always fails.
    public static void initiatePurchase(PurchasableItem item, string developerPayload = "")
    {
        if (!Unibill.UnibillTestStore.Pays || GetPurchasableItemById(item.Id) == null)
        {
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(item);
            }
            return;
        }
        s_purchaseCounts[item.Id] = GetPurchaseCount(item.Id) + 1;
        string transactionId = "standin-" + (++s_transactions);
        string receipt = "{\"store\":\"stand-in\",\"productId\":\"" + item.Id + "\",\"transactionId\":\"" + transactionId
            + "\",\"payload\":\"" + developerPayload + "\"}";
        if (onPurchaseCompleteEvent != null)
        {
            onPurchaseCompleteEvent(new PurchaseEvent(item, receipt, transactionId));
        }
    }

    /// <summary>
    /// The catalogue is fixed in code: hard.package1 to hard.package6, priced 0.99 to 5.99 in USD
    /// (i = 0 gives hard.package1 at 0.99), whereas real Unibill takes its items from its inventory
    /// configuration and its prices from the store.
    /// </summary>
    private static PurchasableItem[] CreateItems()
    {
        PurchasableItem[] items = new PurchasableItem[6];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = new PurchasableItem(BundlePrefix + (i + 1), PurchaseType.Consumable, i + 0.99m);
        }
        return items;
    }
}
