/*
 * Builds the Soomla Store asset catalog for the game: one "spins" virtual currency plus a list of
 * currency packs made from in-app store items. Init fills the static packs list, and the
 * IStoreAssets getters hand that list and the currency to the store, so Init has to run before
 * GetCurrencyPacks is read. Because packs is static and Init only appends, calling Init twice
 * leaves each pack in the list twice.
 */
using System.Collections.Generic;
using Soomla.Store;

public class AlmeRiaIAProducts : IStoreAssets{
    public const string SPINS_CURRENCY_ITEM_ID = "spins";
    
    /// <summary>
    /// Shared by every instance; empty until Init adds packs.
    /// </summary>
    public static List<VirtualCurrencyPack> packs = new List<VirtualCurrencyPack>();

    public static VirtualCurrency SPINS_CURRENCY = new VirtualCurrency(
        "Spins",                               // name
        string.Empty,                         // description
        SPINS_CURRENCY_ITEM_ID                  // item id
    );

    /// <summary>
    /// Turns each in-app item into one pack granting its spin amount of the spins currency, bought
    /// through the platform market at the item's app store ID and dollar amount.
    /// </summary>
    public static void Init(List<InAppStoreItem> inAppItems)
    {
        var sortOrder = 0;

        foreach (var storeItem in inAppItems)
        {
            
            // For an item with a spin amount of 100, the pack is named "100 Spins" and its item id
            // is the item's purchase ID as a string.
            var point1 = new VirtualCurrencyPack(
                storeItem.getSpinAmount() + " Spins",                                         // name
                storeItem.getSpinAmount() + " Spins in AlmeRia",                               // description
                storeItem.getPurchaseId().ToString(),                                         // item id
                storeItem.getSpinAmount(),                                                    // number of currencies in the pack
                SPINS_CURRENCY_ITEM_ID,                                                  // the currency associated with this pack
                new PurchaseWithMarket(storeItem.getAppStoreID(), storeItem.getDollarAmount())       // purchase type
            );

            packs.Add(point1);

            sortOrder++;
        }
            
    }


    public int GetVersion(){
        return 1;
    }

    public VirtualCurrency[] GetCurrencies() {
        return new VirtualCurrency[]{SPINS_CURRENCY};
    }

    public VirtualGood[] GetGoods() {
        return new VirtualGood[]{};
    }

    public VirtualCurrencyPack[] GetCurrencyPacks() {
        return packs.ToArray();
    }

    public VirtualCategory[] GetCategories() {
        return new VirtualCategory[]{};
    }
}
