// Stand-in for Soomla's store (Soomla.Store): in-app billing of the coin packs. There is no market
// here: the market items are the packs of the assets the store was initialised with, and a purchase
// is not paid, so no coins come. Only a test may set StoreInventory.IsPaidForTest to make a purchase
// paid; the store then keeps the balance and raises OnCurrencyBalanceChanged. Events are raised on the
// caller's thread before the call returns.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla
{
    public static class SoomlaUtils
    {
        public static void LogError(string tag, string message)
        {
            Debug.LogError(tag + " " + message);
        }
    }
}

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        VirtualCurrency[] GetCurrencies();
        VirtualCurrencyPack[] GetCurrencyPacks();
    }

    public class VirtualCurrency
    {
        public string Name;
        public string ItemId;

        public VirtualCurrency(string name, string itemId)
        {
            Name = name;
            ItemId = itemId;
        }
    }

    public class VirtualCurrencyPack
    {
        public string Name;
        public string ItemId;
        public int CurrencyAmount;
        public string CurrencyItemId;
        public MarketItem MarketItem;

        public VirtualCurrencyPack(string name, string itemId, int currencyAmount, string currencyItemId, MarketItem marketItem)
        {
            Name = name;
            ItemId = itemId;
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
            MarketItem = marketItem;
        }
    }

    /// <summary>
    /// A product of the market: its id and the price text the market shows.
    /// </summary>
    public class MarketItem
    {
        public string ProductId;
        public string MarketPriceAndCurrency;

        public MarketItem(string productId, string marketPriceAndCurrency)
        {
            ProductId = productId;
            MarketPriceAndCurrency = marketPriceAndCurrency;
        }
    }

    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized = delegate { };
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged = delegate { };
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
        public static Action<string> OnMarketItemsRefreshFailed = delegate { };
        public static Action<int> OnUnexpectedStoreError = delegate { };
    }

    public static class SoomlaStore
    {
        public static bool Initialized { get; private set; }

        internal static IStoreAssets assets;

        public static void Initialize(IStoreAssets storeAssets)
        {
            assets = storeAssets;
            Initialized = true;
            StoreEvents.OnSoomlaStoreInitialized();
        }

        public static void RefreshMarketItemsDetails()
        {
            if (!Initialized)
            {
                StoreEvents.OnMarketItemsRefreshFailed("SoomlaStore is not initialized");
                return;
            }
            var items = new List<MarketItem>();
            foreach (var pack in assets.GetCurrencyPacks())
            {
                items.Add(new MarketItem(pack.MarketItem.ProductId, pack.MarketItem.MarketPriceAndCurrency));
            }
            StoreEvents.OnMarketItemsRefreshFinished(items);
        }
    }

    public static class StoreInventory
    {
        /// <summary>
        /// Error code raised when the item id is not a pack of the store's assets.
        /// </summary>
        public const int ItemNotFoundErrorCode = 1;

        /// <summary>
        /// Only a test sets this: purchases are then paid and add the pack's coins.
        /// </summary>
        public static bool IsPaidForTest;

        static Dictionary<string, int> balances = new Dictionary<string, int>();

        public static void BuyItem(string itemId)
        {
            VirtualCurrencyPack pack = null;
            if (SoomlaStore.Initialized)
            {
                pack = Array.Find(SoomlaStore.assets.GetCurrencyPacks(), x => x.ItemId == itemId);
            }
            if (pack == null)
            {
                Debug.Log("[Store] unknown item: " + itemId);
                StoreEvents.OnUnexpectedStoreError(ItemNotFoundErrorCode);
                return;
            }
            if (!IsPaidForTest)
            {
                Debug.Log("[Store] purchase of " + pack.MarketItem.ProductId + " (" + pack.MarketItem.MarketPriceAndCurrency + ") was not paid: no coins added");
                return;
            }
            var currency = Array.Find(SoomlaStore.assets.GetCurrencies(), x => x.ItemId == pack.CurrencyItemId);
            int balance;
            balances.TryGetValue(pack.CurrencyItemId, out balance);
            balance += pack.CurrencyAmount;
            balances[pack.CurrencyItemId] = balance;
            Debug.Log("[Store] purchase of " + pack.MarketItem.ProductId + " paid: " + pack.CurrencyAmount + " " + currency.Name);
            StoreEvents.OnCurrencyBalanceChanged(currency, balance, pack.CurrencyAmount);
        }
    }
}
