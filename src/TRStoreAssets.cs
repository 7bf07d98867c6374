/*
 * Describes the store for Soomla: a single coin currency, plus one coin pack per purchase item in
 * SettingsManager's list at the moment GetCurrencyPacks is called.
 */
using Soomla.Store;

/// <summary>
/// ストアのアセット: コインと、設定の購入アイテムごとのコインパック
/// </summary>
public class TRStoreAssets : IStoreAssets
{
    const string coinItemId = "coin";

    static VirtualCurrency coin = new VirtualCurrency("Coin", coinItemId);

    public VirtualCurrency[] GetCurrencies()
    {
        return new VirtualCurrency[] { coin };
    }

    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        var items = SettingsManager.Instance.purchaseItems;
        var packs = new VirtualCurrencyPack[items.Count];
        for (int i = 0; i < items.Count; i++)
        {
            // Each pack gives the item's amount of coin, uses the item's Android product id as its
            // market id, and shows its price text.
            packs[i] = new VirtualCurrencyPack(
                items[i].name,
                items[i].itemId,
                items[i].amount,
                coinItemId,
                new MarketItem(items[i].productIdForAndroid, items[i].priceText)
            );
        }
        return packs;
    }
}
