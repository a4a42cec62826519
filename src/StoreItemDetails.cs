/*
 * Bundles a PlayFab catalog item with its price, kept both as an integer and as a complete string,
 * and a currency code.
 */
using PlayFab.ClientModels;

public class StoreItemDetails
{
    public CatalogItem catalogItem;
    public int itemPriceValue;
    public string itemPriceComplete;
    public string itemCurrencyCode;
    public bool isConsumable = true;

    /// <summary>
    /// Callers that omit consumable get true.
    /// </summary>
    public StoreItemDetails ( CatalogItem item, int priceValue, string priceComplete, string currencyCode, bool consumable = true )
    {
        catalogItem = item;
        itemPriceValue = priceValue;
        itemPriceComplete = priceComplete;
        itemCurrencyCode = currencyCode;
        isConsumable = consumable;
    }
}
