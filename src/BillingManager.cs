/*
 * Links the Soomla store and the game server for spin purchases. Start publishes the instance and
 * waits for DataManager's UpdateFinished; two seconds later it builds the product list from
 * StoreManager and initialises Soomla once. When the market reports a purchase, the item is held
 * in a field and the payload and token are sent to the server. The server's reply decides the
 * outcome: either the item is saved, the player's spin total is replaced and the wheel is told, or
 * an error modal is shown. Unexpected store errors go to the same error modal.
 */
using System.Collections;
using System.Collections.Generic;
using Assets;
using Assets.Code.Managers;
using Soomla.Store;
using UnityEngine;

public class BillingManager : MonoBehaviour
{
	public static BillingManager Instance;
	PurchasableVirtualItem item;
  
	 public void Initialize()
	{
        // If the store is already initialised, a repeated invoke does nothing.
        if (SoomlaStore.Initialized)
        {
            return;
        }

		// Each in-app id from StoreManager becomes one product, in the order the ids are listed.
		IList<int> idsIAP = StoreManager.Instance.getInAppList();		
		List<InAppStoreItem> newProducts = new List<InAppStoreItem>();
		
		foreach(int iap in idsIAP)
		{
			newProducts.Add(StoreManager.Instance.getInAppItem(iap));
		}

		
        AlmeRiaIAProducts.Init(newProducts);
		SoomlaStore.Initialize(new AlmeRiaIAProducts());
        DataManager.Instance.UpdateFinished -= Initialize;
	}

	void OnEnable() 
    {
	    StoreEvents.OnMarketPurchase += onMarketPurchase;
		StoreEvents.OnUnexpectedErrorInStore += onUnexpectedErrorInStore;
        StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshFinished;
    }
    
    void OnDisable() 
    {
    	StoreEvents.OnMarketPurchase -= onMarketPurchase;
		StoreEvents.OnUnexpectedErrorInStore -= onUnexpectedErrorInStore;
        StoreEvents.OnMarketItemsRefreshFinished -= onMarketItemsRefreshFinished;
    }

	/// <summary>
	/// Unsubscribes itself, so only the first UpdateFinished schedules initialisation, and only
	/// after a two-second delay.
	/// </summary>
	void DelayedStart()
	{
		Invoke("Initialize",2);
        DataManager.Instance.UpdateFinished -= DelayedStart;
    }

    void Start()
	{
		Instance = this;
        DataManager.Instance.UpdateFinished += DelayedStart;
	}
    
    void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
        LoggingManager.Instance.debugLog("onMarketPurchase");
		// Kept until the server confirms, because PurchaseCallback saves this item on success.
		item = pvi;
		var purchaseToken = extra.ContainsKey("purchaseToken") ? extra["purchaseToken"] : extra.ContainsKey("token") ? extra["token"] : string.Empty;
        // The server call carries the payload passed to BuyItem together with whichever token the
        // market supplied.
        StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PurchaseTapsIOS, PurchaseCallback, new List<object> { payload, purchaseToken}));
    }
    
    public void PurchaseCallback(string data)
    {
        // An empty reply returns silently, leaving the held item unsaved and showing no modal.
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        var json = SimpleJSON.JSONNode.Parse(data);
        if (json == null)
        {
            LoggingManager.Instance.LogEvent("PurchaseTaps API call returned with null json! Data: " + data);
            return;
        }
		
	    var bSuccess = json["Success"].AsBool;
        LoggingManager.Instance.LogEvent("PurchaseTaps API call finished as " + bSuccess);

        if (bSuccess)
        {
            item.Save();
            item = null;

            // Spins is the player's new total and replaces the current value. SpinsPurchased below
            // is only the amount added, and a value under 1 in either field is reported as an
            // error.
            var spinAmount = int.Parse(json["Spins"]);
            if(spinAmount < 1)
            {
                BuySpinsError("Error adding spins. (Try restarting)");
                return;
            }
            Player.Instance.Spins = spinAmount;

            ShowSuccessfulPurchaseModal(int.Parse(json["SpinsPurchased"]));
            SpinWheelManager.Instance.BoughtSpins();
        }
        else
        {
            LoggingManager.Instance.debugLog("Error: " + json["Message"]);
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
            LoggingManager.Instance.logError("API call failed with message of: " + json["Message"] + " | data: " + data);
        }
    }
    
    void onMarketItemsRefreshFinished(List<MarketItem> items) 
    {

    }
    
    void onUnexpectedErrorInStore(string error)
    {
        BuySpinsError(error);
    }

    /// <summary>
    /// Tier 1 buys the first pack and tier 2 the second, with the item id also sent as the payload
    /// that comes back in onMarketPurchase. Any other tier does nothing.
    /// </summary>
    public void BuySpins(int tier = 1)
	{
		switch(tier)
		{
		case 1:
            StoreInventory.BuyItem(AlmeRiaIAProducts.packs[0].ItemId, AlmeRiaIAProducts.packs[0].ItemId);
            break;
        case 2:
            StoreInventory.BuyItem(AlmeRiaIAProducts.packs[1].ItemId, AlmeRiaIAProducts.packs[1].ItemId);
            break;
        }
    }
    
    void ShowSuccessfulPurchaseModal(int taps)
	{
        if (taps < 1)
        {
			BuySpinsError("Error adding spins.");
            return;
        }

        string SuccessMessage = taps + " SPINS have been added to your account";
		SoundManager.Instance.ResumeTheme();
    }
    
    /// <summary>
    /// Resumes the theme music if a SoundManager exists, logs the raw error text, and shows a
    /// generic one-line modal titled Error.
    /// </summary>
    void BuySpinsError(string error)
    {
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.ResumeTheme ();
		}
        string Message = "There was an error buying SPINS";
        LoggingManager.Instance.debugLog(error);
        Modal modal = ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, Message, "Subtitle");
        modal.SetText("Error", "Title");
    }

	public void OnDestroy()
	{
		// Unhooks DelayedStart in case this object is destroyed before the first update finishes.
		Instance = null;
        DataManager.Instance.UpdateFinished -= DelayedStart;
    }
}
