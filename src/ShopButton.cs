/*
 * Fills two labels for the item whose id matches id: its local price and currency symbol from the
 * Unibiller consumable list, and its value from the Settings iaps table.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopButton : MonoBehaviour
{
    public string id;

    [SerializeField]
    private Text m_priceText;
    [SerializeField]
    private Text m_hardText;

    private void Start()
    {
        // Both labels keep N/A when nothing matches, and with several matches the last one written
        // wins.
        m_priceText.text = "N/A";
        m_hardText.text = "N/A";

        foreach(PurchasableItem item in Unibiller.AllConsumablePurchasableItems)
        {
            if (item.Id == id)
            {
                m_priceText.text = item.priceInLocalCurrency + " " + item.isoCurrencySymbol;
            }
        }

        foreach(var kvp in Settings.Instance.iaps)
        {
            if(kvp.Key == id)
            {
                m_hardText.text = kvp.Value.ToString();
            }
        }
    }
}
