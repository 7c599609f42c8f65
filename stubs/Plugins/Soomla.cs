// Stand-in for the Soomla Store billing plug-in (namespace Soomla.Store). A billing stand-in that answers unpaid:
// StoreInventory.BuyItem completes no purchase and reports the failure through StoreEvents.OnUnexpectedErrorInStore.
// Nothing here raises OnMarketPurchase; StoreEvents.RaiseMarketPurchase exists only for tests, which call it to stand
// for the market reporting a paid purchase.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public static class SoomlaStore
	{
		// The store's catalogue, by item id (what VirtualItem.Save writes).
		internal static readonly Dictionary<string, VirtualItem> Items = new Dictionary<string, VirtualItem>();

		public static bool Initialized { get; private set; }

		// Takes in the game's catalogue and answers the market refresh with the packs' market items.
		public static void Initialize(IStoreAssets storeAssets)
		{
			var packs = storeAssets.GetCurrencyPacks();
			foreach (var item in storeAssets.GetCurrencies().Concat<VirtualItem>(storeAssets.GetGoods()).Concat(packs)) item.Save();
			Initialized = true;
			StoreEvents.MarketItemsRefreshed(packs.Select(p => p.PurchaseType).OfType<PurchaseWithMarket>().Select(p => p.MarketItem).ToList());
		}
	}

	public static class StoreEvents
	{
		public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static event Action<string> OnUnexpectedErrorInStore;
		public static event Action<List<MarketItem>> OnMarketItemsRefreshFinished;

		// Only tests call this.
		public static void RaiseMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
		{
			if (OnMarketPurchase != null) OnMarketPurchase(item, payload, extra);
		}

		internal static void UnexpectedError(string message)
		{
			if (OnUnexpectedErrorInStore != null) OnUnexpectedErrorInStore(message);
		}

		internal static void MarketItemsRefreshed(List<MarketItem> items)
		{
			if (OnMarketItemsRefreshFinished != null) OnMarketItemsRefreshFinished(items);
		}
	}

	public static class StoreInventory
	{
		public static void BuyItem(string itemId, string payload)
		{
			VirtualItem item;
			SoomlaStore.Items.TryGetValue(itemId, out item);
			StoreEvents.UnexpectedError("Billing is not available: " + (item == null ? itemId : item.Name) + " was not bought.");
		}
	}

	public abstract class VirtualItem
	{
		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			ItemId = itemId;
		}

		internal string Name { get; private set; }
		public string ItemId { get; private set; }

		public void Save() { SoomlaStore.Items[ItemId] = this; }
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}

		internal PurchaseType PurchaseType { get; private set; }
	}

	// The pack's spins are credited by the game's server (PurchaseTapsIOS), not by the store.
	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class VirtualCategory
	{
	}

	public abstract class PurchaseType
	{
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }

		internal MarketItem MarketItem { get; private set; }
	}

	public class MarketItem
	{
		public MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}

		public string ProductId { get; private set; }
		public double Price { get; private set; }
	}
}
