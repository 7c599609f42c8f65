using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public sealed class StoreManager
{
    #region Instance

    private StoreManager()
    {
    }

    private static readonly StoreManager _instance = new StoreManager(); //Creates an object of its own type
    public static StoreManager Instance
    {
        get { return _instance; }
    }
    #endregion

    #region Vars

    //Store items

    public Dictionary<int, RedemptionAvatar> RedeemAvatars = new Dictionary<int, RedemptionAvatar>();
    public List<RedemptionGift> RedeemGifts = new List<RedemptionGift>();
    public Dictionary<int, InAppStoreItem> InAppItems = new Dictionary<int, InAppStoreItem>();

    public List<int> AvatarPos = new List<int>();
    public List<int> InAppList = new List<int>();

    #endregion

    #region Store Manager

    /// <summary>
    /// Creates all of the store items.
    /// </summary>
    /// <param name="jsonData">The json data.</param>
    public void CreateStoreItems(JSONArray jsonData)
    {
        if (jsonData == null) return;
        for (var i = 0; i < jsonData.Count; i++)
        {
            var jResult = jsonData[i];
            var isAvaliable = jResult["IsAvailable"].AsBool;
            if (isAvaliable) {
                var category = jResult["StoreCategory"].AsInt;
                if (category == (int)StoreCategory.Boosts) {
                    CreateRedemptionBoost(jResult);
                }
                else if (category == (int)StoreCategory.Avatars) {
                    CreateRedemptionAvatar(jResult, ref RedeemAvatars);
                }
                else if (category == (int)StoreCategory.Gifts) {
                    CreateRedemptionGift(jResult, ref RedeemGifts);
                }
                else if (category == (int)StoreCategory.InApp) {
                    CreateInAppItem(jResult, ref InAppItems);
                }
            }
        }
        RedeemGifts = RedeemGifts.OrderBy(x => x.CoinCost).ToList();
    }

    /// <summary>
    /// Creates a boost in store from server response.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="isSavedToFile">if set to <c>true</c> [is saved to file].</param>
    public static void CreateRedemptionBoost(JSONNode data, bool isSavedToFile = false)
    {
        var jParse = JSON.Parse((string)data["Contents"]);
        if (jParse["boostId"] != null) {
            var boostId = jParse["boostId"].AsInt;
            if (boostId != 0) {
                if (BoostManager.Instance.Boosts.ContainsKey(boostId)) {
                    BoostManager.Instance.Boosts[boostId].SetStoreData(data, isSavedToFile);
                }
                else {
                    var boost = new Boost(boostId);
                    boost.SetStoreData(data, isSavedToFile);
                    BoostManager.Instance.Boosts.Add(boostId, boost);
                }
            }
        }
        else {
            LoggingManager.Instance.logError("Bad JSON input. createRedemptionBoost() in StoreManager.cs");
        }
    }

    /// <summary>
    /// Creates a redemption avatar for the store.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="isSavedToFile">if set to <c>true</c> [is saved to file].</param>
    public static void CreateRedemptionAvatar(JSONNode data, ref Dictionary<int, RedemptionAvatar> redeemAvatars, bool isSavedToFile = false)
    {
        if (data["Id"] != null) {
            var id = data["Id"].AsInt;
            if (redeemAvatars.ContainsKey(id)) {
                redeemAvatars[id].setData(data, isSavedToFile);
            }
            else {
                var p = new RedemptionAvatar(id);
                p.setData(data);
                redeemAvatars.Add(id, p);
                Instance.AvatarPos.Add(id);
            }
        }
        else {
            LoggingManager.Instance.logError("Bad JSON input. createRedemptionAvatar() in StoreManager.cs");
        }
    }

    /// <summary>
    /// Creates a redemption gift for the store.
    /// </summary>
    /// <param name="data">The data.</param>
    public static void CreateRedemptionGift(JSONNode data, ref List<RedemptionGift> redeemGifts)
    {
        if (data["Id"] != null) {
            var id = data["Id"].AsInt;
            if (redeemGifts.Any(x => x.StoreId == id)) {
                redeemGifts.First(x => x.StoreId == id).SetData(data);
            }
            else {
                var p = new RedemptionGift(id);
                p.SetData(data);
                redeemGifts.Add(p);
            }
        }
        else {
            LoggingManager.Instance.logError("Bad JSON input. createRedemptionGift() in StoreManager.cs");
        }
    }

    /// <summary>
    /// Creates an InApp Store item.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="isSavedToFile">if set to <c>true</c> [is saved to file].</param>
    public static void CreateInAppItem(JSONNode data, ref Dictionary<int, InAppStoreItem> inApp, bool isSavedToFile = false)
    {
        if (data["Id"] != null)
        {
            var id = data["Id"].AsInt;

            if (inApp.ContainsKey(id))
            {
                inApp[id].setData(data, isSavedToFile);
            }
            else
            {
                var p = new InAppStoreItem(id);
                p.setData(data);
                inApp.Add(id, p);

                Instance.InAppList.Add(id);
            }
        }
        else
        {
            LoggingManager.Instance.logError("Bad JSON input. CreatInApp() in StoreManager.cs");
        }
    }

    /// <summary>
    /// Gets the avatar item.
    /// </summary>
    /// <param name="id">The avatar identifier.</param>
    /// <returns></returns>
    public RedemptionAvatar getRedeemAvatar(int id) {
        if (RedeemAvatars.ContainsKey(id)) {
            return RedeemAvatars[id];
        }
        LoggingManager.Instance.logError("AvatarID " + id + " doesn't exist. getRedeemAvatar(int id) in StoreManager.cs");
        return null;
    }

    /// <summary>
    /// Gets the redeem avatar count.
    /// </summary>
    /// <returns></returns>
    public int getRedeemAvatarCount()
    {
        return RedeemAvatars.Count;
    }

    /// <summary>
    /// Gets the in application item.
    /// </summary>
    /// <param name="id">The item identifier.</param>
    /// <returns></returns>
    public InAppStoreItem getInAppItem(int id)
    {
        if (InAppItems.ContainsKey(id))
        {
            return InAppItems[id];
        }
        LoggingManager.Instance.logError("In App Store ID " + id + " doesn't exist. getInAppItem(int id) in StoreManager.cs");
        return null;
    }

    /// <summary>
    /// Gets the in application item count.
    /// </summary>
    /// <returns></returns>
    public int getInAppItemCount()
    {
        return InAppItems.Count;
    }

    /// <summary>
    /// Gets the in application list.
    /// </summary>
    /// <returns></returns>
    public List<int> getInAppList()
    {
        return InAppList;
    }

    /// <summary>
    /// Gets the prize type based on the store id.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <returns></returns>
    public int getCategory(int storeId) {
        if (BoostManager.Instance.Boosts.Any(x => x.Value.StoreId == storeId)) {
            return 0;
        }
        if (RedeemAvatars.ContainsKey(storeId)) {
            return 1;
        }
        if (RedeemGifts.Any(x => x.StoreId == storeId)) {
            return 2;
        }
        return 4;
    }
    #endregion
}
