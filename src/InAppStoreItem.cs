/*
 * Describes one in-app store product. The constructor records only its store id, and setData fills
 * in the rest from a JSON node, including a nested JSON string of contents. The getters expose the
 * purchase id, price, app store id, spin count and store id.
 */
using SimpleJSON;
using System;
using Assets.Code;

public class InAppStoreItem
{    
    int StoreId;
    string name;
    public string CardImageUrl;
    int remaining;
    bool onSale;
    string description;
    float priceInDollars;
    int inAppPurchaseID;
    string pictureURL;
    string appStoreId;
    int spinNumber = 0;
    int operatingSystem;
    DateTime saleStart;
    DateTime saleEnd;
        

    public InAppStoreItem(int id)
    {
        StoreId = id;
    }

    public void setData(JSONNode data, bool isSavedToFile = false)
    {
        name = UtilityFunctions.GetDataString(data, "Name");
        description = UtilityFunctions.GetDataString(data, "Description");

        onSale = UtilityFunctions.GetDataBool(data, "OnSale");

        remaining = UtilityFunctions.GetDataInt(data, "Remaining");

        // One cent is subtracted from the server price, so 5.00 becomes about 4.99.
        priceInDollars = data["PriceInDollars"].AsFloat - 0.01f;
        inAppPurchaseID = UtilityFunctions.GetDataInt(data, "InAppPurchaseId");

        operatingSystem = UtilityFunctions.GetDataInt(data, "OperatingSystem");

        pictureURL = UtilityFunctions.GetDataString(data, "PictureUrl");

        // Contents holds JSON text rather than an object, so it is parsed again before the spin
        // count and app store id are read from it.
        JSONNode InAppStoreContents = JSON.Parse(data["Contents"]);
        spinNumber = UtilityFunctions.GetDataInt(InAppStoreContents, "spins");
        appStoreId = UtilityFunctions.GetDataString(InAppStoreContents, "storeId");
    }

    public int getPurchaseId()
    {
        return inAppPurchaseID;
    }
    public float getDollarAmount()
    {
        return priceInDollars;
    }
    public string getAppStoreID()
    {
        return appStoreId;
    }
    public int getSpinAmount()
    {
        return spinNumber;
    }
    public int getID()
    {
        return StoreId;
    }
}
