/*
 * Creates modal screens from prefabs under Resources, parents them under the object tagged Modals,
 * and records each opened Modal in modals, so the top-modal queries read the last entry. Every
 * Spawn method goes through InstanceModal or instanceModal to OpenModal, then fills named text
 * children with Modal.SetText and sets callbacks. Closing, including the Modal buttons, ends in
 * RemoveModal(Modal), which unlists the modal, gives back any object it borrowed and destroys its
 * GameObject. The purchase confirmation also sends a PurchaseStoreItem call and applies its reply
 * to coins, boosts or avatars.
 */
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code.Modals;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

//Opens, finds and closes the modal screens; modals holds the open ones, top last.
public sealed class ModalManager
{
    /// <summary>
    /// Created once when the type loads; with the private constructor, Instance is the one
    /// ModalManager.
    /// </summary>
    private static readonly ModalManager _instance = new ModalManager();

    //The component each modal prefab carries besides Modal; Modal alone where the screen has no script of its own.
    private static readonly Dictionary<ModalTypes, System.Type> ScreenComponents = new Dictionary<ModalTypes, System.Type>
    {
        { ModalTypes.AvatarBoostModal, typeof(BoostModal) },
        { ModalTypes.InviteStatusModal, typeof(InviteStatusModal) },
        { ModalTypes.PGStatusModal, typeof(PGWelcomeModal) },
        { ModalTypes.PGWelcomeModal, typeof(PGWelcomeModal) },
        { ModalTypes.PrizeDescription, typeof(PrizeDescrptionModal) },
        { ModalTypes.RaffleCenter, typeof(RaffleCenter) },
        { ModalTypes.Share, typeof(ShareModal) },
        { ModalTypes.SharePrize, typeof(ShareModalScroller) },
        { ModalTypes.SpinCenter, typeof(SpinCenter) },
        { ModalTypes.TapCenter, typeof(TapCenter) },
        { ModalTypes.TapOffJoin, typeof(TapOffJoin) },
        { ModalTypes.Tutorials, typeof(TextTyper) },
        { ModalTypes.ConnectionFailed, typeof(ConnectionFailed) },
        { ModalTypes.SponsorDetails, typeof(SponsorModal) }
    };

    /// <summary>
    /// Opened by the VersionInvalid modal's positive button when directToAppStore is set.
    /// </summary>
    private const string DownloadUrl = "http://www.gamesite.example/download.html";

    /// <summary>
    /// Open modals in opening order, newest last. Within this class, OpenModal is the only code
    /// that adds to the list and RemoveModal the only code that removes from it.
    /// </summary>
    public List<Modal> modals = new List<Modal>();

    private ModalManager() {}

    public static ModalManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Loads the prefab named after the enum value, so ModalTypes.PrizeWon loads
    /// Prefabs/Modals/PrizeWon. A null text leaves the prefab's texts as they are. A null textField
    /// with a text sends the text to Subtitle, or to the first Text when there is no Subtitle.
    /// </summary>
    public Modal InstanceModal(ModalTypes type, string text = null, string textField = null)
    {
        return OpenModal(type, "Prefabs/Modals/" + type, text, textField);
    }

    //Tutorials pass the path of their page prefab as text; other modals pass their message. zPos places the modal in depth.
    //Callers pass no callbacks (null) and set the modal's own when they need one.
    public Modal instanceModal(ModalTypes type, string text, object positiveCallback, object negativeCallback, float zPos)
    {
        // For Tutorials, text is the prefab path itself, so nothing is written into a text field;
        // every other type puts its text into Subtitle.
        var modal = type == ModalTypes.Tutorials ? OpenModal(type, text) : InstanceModal(type, text, "Subtitle");
        var position = modal.transform.position;
        // Only z changes; x and y keep the position the modal got from parenting.
        modal.transform.position = new Vector3(position.x, position.y, zPos);
        return modal;
    }

    private Modal OpenModal(ModalTypes type, string path, string text = null, string textField = null)
    {
        // Types without an entry load as Modal. The type given to Resources.Load picks what comes
        // back: the prefab's component of that type.
        var screenComponent = ScreenComponents.ContainsKey(type) ? ScreenComponents[type] : typeof(Modal);
        var copy = Object.Instantiate(Resources.Load(path, screenComponent));
        // Instantiate copies whatever was loaded, a GameObject or a component, so both cases are
        // reduced to the GameObject.
        var modalObject = copy as GameObject ?? ((Component)copy).gameObject;
        var parent = GameObject.FindWithTag("Modals");
        // Without a Modals-tagged object, the modal stays at the scene root. worldPositionStays
        // false keeps the prefab's local layout under the parent.
        if (parent != null)
            modalObject.transform.SetParent(parent.transform, false);

        var modal = modalObject.GetComponent<Modal>();
        // Prefabs whose screen script is not a Modal get one added here, so every listed entry has
        // a Type and the close path.
        if (modal == null)
            modal = modalObject.AddComponent<Modal>();
        modal.Type = type;
        if (text != null)
            modal.SetText(text, textField);
        // Welcome is the one type whose positive callback is set here; it runs
        // Player.AutoRegister(null).
        if (type == ModalTypes.Welcome)
            modal.PositiveCallback = data => Player.Instance.AutoRegister(null);
        // Added last, so the newest modal is the one GetTopModalType and RemoveTopModal act on.
        modals.Add(modal);
        return modal;
    }

    public ModalTypes GetTopModalType()
    {
        // ModalTypes.None stands for no open modal.
        return modals.Count == 0 ? ModalTypes.None : modals[modals.Count - 1].Type;
    }

    public bool ModalExistsOnScreen(ModalTypes type)
    {
        return modals.Any(m => m.Type == type);
    }

    public Modal GetReferenceToModal(ModalTypes type)
    {
        // When several modals of the type are open, this returns the newest; when none is open, it
        // returns null.
        return modals.LastOrDefault(m => m.Type == type);
    }

    public bool ModalUp()
    {
        return modals.Count > 0;
    }

    public bool RemoveTopModal()
    {
        if (modals.Count == 0)
            return false;
        RemoveModal(modals[modals.Count - 1]);
        return true;
    }

    public void RemoveAllModals()
    {
        // The loop iterates a copy because RemoveModal removes from modals during the loop, and
        // changing the list under foreach would throw.
        foreach (var modal in modals.ToList())
            RemoveModal(modal);
    }

    public void RemoveModal(ModalTypes type)
    {
        // ToList collects the matches first, since each RemoveModal shrinks modals.
        foreach (var modal in modals.Where(m => m.Type == type).ToList())
            RemoveModal(modal);
    }

    //A Modal inside an open modal's prefab closes that open modal.
    public void RemoveModal(Modal modal)
    {
        if (modal == null)
            return;
        // The search starts at the parent and goes upward, so the modal itself is skipped. An
        // unlisted Modal with no Modal above it is destroyed as it is.
        if (!modals.Contains(modal) && modal.transform.parent != null && modal.transform.parent.GetComponentInParent<Modal>() != null)
            modal = modal.transform.parent.GetComponentInParent<Modal>();

        // Remove does nothing for a modal that is not listed; its GameObject is still destroyed
        // below.
        modals.Remove(modal);
        if (modal.ObjToSendBack != null)
        {
            // The borrowed object goes back to its old parent and local position before Destroy,
            // which would otherwise take it down with the modal's children.
            modal.ObjToSendBack.transform.parent = modal.OldParentForObj;
            modal.ObjToSendBack.transform.localPosition = modal.OldLocalPosition;
            modal.ObjToSendBack = null;
        }
        Object.Destroy(modal.gameObject);
    }

    public void SpawnConnectionError(APIManager.Request request, APIManager.ReturnFunction retryCallback)
    {
        // The retry callback fills the request only when it has none, so an existing callback
        // wins.
        if (request.callbackFunction == null)
            request.callbackFunction = retryCallback;
        var modal = GetReferenceToModal(ModalTypes.ConnectionFailed);
        // An already open ConnectionFailed modal receives the new request instead of a second one
        // being opened.
        if (modal == null)
            modal = InstanceModal(ModalTypes.ConnectionFailed);
        modal.GetComponent<ConnectionFailed>().SetRequest(request);
    }

    public Modal SpawnLoadPastCode(string code)
    {
        // The code goes into the child named Code, not into Subtitle.
        return InstanceModal(ModalTypes.LoadPastCode, code, "Code");
    }

    public void SpawnVersionInvalidMessage(string title, string body, bool directToAppStore)
    {
        var modal = InstanceModal(ModalTypes.VersionInvalid, body, "Subtitle");
        // The body goes into Subtitle and the title into Title; no positive action is set unless
        // directToAppStore is true.
        modal.SetText(title, "Title");
        if (directToAppStore)
            modal.PositiveCallback = data => Application.OpenURL(DownloadUrl);
    }

    //Opening a prize's details is a detail view of it (Prize.TimesPrizeDetailsViewed).
    public void SpawnPrizeDetails(int prizeId, Sprite logo, Area area)
    {
        var prize = PrizeManager.Instance.GetPrize(prizeId);
        // An unknown prize id still opens the modal, only without counting a view.
        if (prize != null)
            prize.TimesPrizeDetailsViewed++;
        InstanceModal(ModalTypes.PrizeDescription).GetComponent<PrizeDescrptionModal>().SetPrizeId(prizeId, area, logo);
    }

    public void SpawnSponsorDetails(Sprite logo, PrivateGame game)
    {
        InstanceModal(ModalTypes.SponsorDetails).GetComponent<SponsorModal>().SetId(game != null ? game.ID : 0, logo, game);
    }

    public void SpawnWonModal(int prizeId, string text, Sprite sprite)
    {
        var modal = InstanceModal(ModalTypes.PrizeWon, text, "Subtitle");
        // prizeId must be one PrizeManager knows, because its Title is read without a null check.
        modal.SetText(PrizeManager.Instance.GetPrize(prizeId).Title, "Title");
        if (sprite != null)
            SetAvatar(modal, sprite);
    }

    public void SpawnLoseModal(string text, int winnerAvatarId, string winnerName, int tickets, bool gotTickets)
    {
        var modal = InstanceModal(ModalTypes.PrizeLost, text, "Subtitle");
        modal.SetText(winnerName, "WinnerName");
        if (gotTickets)
            modal.SetText("+" + tickets, "Tickets");
        // The avatar arrives later. If the modal was closed in between, Unity's null comparison
        // sees the destroyed component and SetAvatar does nothing.
        ImageManager.Instance.GetAvatar(winnerAvatarId, (sprite, id, texture) => SetAvatar(modal, sprite));
    }

    private static void SetAvatar(Modal modal, Sprite sprite)
    {
        var avatar = modal != null ? modal.transform.Find("Avatar") : null;
        if (avatar != null)
            avatar.GetComponent<Image>().sprite = sprite;
    }

    //The milestone reached is the one of this tap; the prize names it. Shows what the milestone gave, as the message modals do.
    public void SpawnMilestoneWonModal(JSONNode milestoneWinner, int prizeId)
    {
        // Every amount is shown, including zero amounts as +0.
        var modal = InstanceModal(ModalTypes.MilestoneWon, "You reached a MILESTONE on " + PrizeManager.Instance.GetPrize(prizeId).Title + "!", "Subtitle");
        modal.SetText("+" + milestoneWinner["CoinsAwarded"].AsInt, "Coins");
        modal.SetText("+" + milestoneWinner["SpinsAwarded"].AsInt, "Spins");
        modal.SetText("+" + milestoneWinner["TapsAwarded"].AsInt, "Taps");
        modal.SetText("+" + milestoneWinner["TicketsAwarded"].AsInt, "Tickets");
        // A missing AvatarAwarded key compares equal to null in SimpleJSON, so no avatar is
        // fetched.
        if (milestoneWinner["AvatarAwarded"] != null)
            ImageManager.Instance.GetAvatar(milestoneWinner["AvatarAwarded"].AsInt, (sprite, id, texture) => SetAvatar(modal, sprite));
        var boost = BoostManager.Instance.getBoost(milestoneWinner["BoostAwarded"].AsInt);
        // When getBoost returns null, for example for id 0, the Boost text stays as the prefab has
        // it.
        if (boost != null)
            modal.SetText(boost.DisplayName, "Boost");
    }

    public void SpawnNotEnoughCoinsModal(string title, string text, int cost)
    {
        var modal = InstanceModal(ModalTypes.NotEnoughCoins, text, "Subtitle");
        modal.SetText(title, "Title");
        modal.SetText(cost.AddCommas() + " COINS", "Cost");
        // Yes opens the coin store; PositiveButtonPressed has already closed this modal before the
        // callback runs.
        modal.PositiveCallback = data => InstanceModal(ModalTypes.CoinCenter);
    }

    //Tutorial page that takes objToTake from the screen into the modal until it closes, as TutorialManager.ShowTutorial does.
    public void ShowNoTapsModal(string prefabPath, GameObject objToTake, string text)
    {
        // Opens the prefab at prefabPath as a Tutorials modal at z 750.
        var modal = instanceModal(ModalTypes.Tutorials, prefabPath, null, null, 750f);
        // The old parent and local position are recorded before reparenting, so RemoveModal can
        // put the object back exactly.
        modal.OldLocalPosition = objToTake.transform.localPosition;
        modal.OldParentForObj = objToTake.transform.parent;
        modal.ObjToSendBack = objToTake;
        // Assigning transform.parent keeps the world position, so the object stays where it was on
        // screen while it belongs to the modal.
        objToTake.transform.parent = modal.transform;
        modal.GetComponent<TextTyper>().TextToType.text = text;
    }

    //On yes: applies the boost to the selected prize and closes the store it was chosen in.
    public void SpawnBoostConfirm(int boostId, Modal parentModal)
    {
        var modal = InstanceModal(ModalTypes.YesNoModal, "Do you want to use " + BoostManager.Instance.getBoost(boostId).DisplayName + " on this prize?", "Subtitle");
        modal.SetText("USE BOOST", "Title");
        modal.PositiveCallback = data =>
        {
            // The item is looked up when Yes is pressed. If parentModal was closed by then, it
            // tests as null and the boost is applied with an empty callback.
            var item = parentModal != null ? parentModal.GetComponentInChildren<BoostScrollerItem>() : null;
            BoostManager.Instance.applyBoost(boostId, item != null ? item.boostCallback : (APIManager.ReturnFunction)delegate { });
            // Closes the store after the boost request starts; RemoveModal(null) returns at once.
            RemoveModal(parentModal);
        };
    }

    public void SpawnConfirmPurchaseBoost(int storeId, int boostId)
    {
        var boost = BoostManager.Instance.getBoost(boostId);
        SpawnConfirmPurchase(boost.DisplayName, boost.CoinCost, storeId, boostId);
    }

    public Modal SpawnConfirmPurchaseAvatar(int storeId, int id)
    {
        var avatar = StoreManager.Instance.getRedeemAvatar(storeId);
        return SpawnConfirmPurchase(avatar.getName(), avatar.getCoinCost(), storeId, id);
    }

    public void SpawnConfirmPurchaseMerchant(int id)
    {
        // First throws InvalidOperationException when no gift has that StoreId; the store id also
        // serves as the item id.
        var gift = StoreManager.Instance.RedeemGifts.First(item => item.StoreId == id);
        SpawnConfirmPurchase(gift.Name, gift.CoinCost, id, id);
    }

    //itemId: the boost id or avatar id the store item gives.
    private Modal SpawnConfirmPurchase(string name, float cost, int storeId, int itemId)
    {
        var modal = InstanceModal(ModalTypes.YesNoModal, "Do you want to buy " + name + " for " + UtilityFunctions.AddCommas(cost) + " COINS?", "Subtitle");
        modal.SetText("CONFIRM PURCHASE", "Title");
        modal.PositiveCallback = data =>
        {
            // Checked locally before any request, so a short balance never reaches the server. The
            // shortage modal shows cost truncated to int, so 99.5 shows as 99.
            if (Player.Instance.Coins < cost)
            {
                SpawnNotEnoughCoinsModal("OOPS!", "You don't have enough COINS to buy " + name + ".", (int)cost);
                return;
            }
            var arguments = new List<object> { storeId };
            // Declared as null first so the lambda can refer to itself as its own retry callback.
            APIManager.ReturnFunction purchaseReturn = null;
            purchaseReturn = reply =>
            {
                // An empty reply ends the flow silently; only unparsable JSON opens the connection
                // error.
                if (string.IsNullOrEmpty(reply))
                    return;
                var json = JSON.Parse(reply);
                if (json == null)
                {
                    // Rebuilds the same PurchaseStoreItem request with the same arguments and
                    // offers purchaseReturn as the retry, so a retried reply lands in this same
                    // handler.
                    SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.PurchaseStoreItem, arguments), purchaseReturn);
                    return;
                }
                if (!json["Success"].AsBool)
                {
                    InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
                    return;
                }
                // The server's remaining coins replace the local count, rather than cost being
                // subtracted.
                Player.Instance.Coins = json["CoinsRemaining"].AsInt;
                var category = StoreManager.Instance.getCategory(storeId);
                // Category 0 adds one to the boost's count; category 1 adds the avatar and saves
                // the inventory. Any other category changes only coins.
                if (category == 0)
                {
                    BoostManager.Instance.getBoost(itemId).Count++;
                }
                else if (category == 1)
                {
                    Player.Instance.addNewAvatarToList(itemId);
                    Player.Instance.SaveAvatarInventory();
                }
            };
            // The coroutine runs on APIManager, so the call outlives this modal, which has already
            // been removed when Yes was pressed.
            APIManager.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PurchaseStoreItem, purchaseReturn, arguments));
        };
        return modal;
    }

    //Message modals: subject, subtitle and the amounts the message gives.
    private void SpawnMessage(ModalTypes type, Message message)
    {
        // Every message type uses one layout: the subtitle, the subject upper-cased, and the coin,
        // spin and ticket amounts, with zeros shown as +0.
        var modal = InstanceModal(type, message.MessageSubtitle, "Subtitle");
        modal.SetText(message.MessageSubject.ToUpperInvariant(), "Title");
        modal.SetText("+" + message.CoinAmount, "Coins");
        modal.SetText("+" + message.SpinAmount, "Spins");
        modal.SetText("+" + message.TicketAmount, "Tickets");
    }

    public void SpawnMessageCoins(Message message)
    {
        SpawnMessage(ModalTypes.MessageCoins, message);
    }

    public void SpawnPrizeCoinMessage(Message message)
    {
        SpawnMessage(ModalTypes.PrizeCoinMessage, message);
    }

    public void SpawnPrizeShippingInfo(Message message)
    {
        SpawnMessage(ModalTypes.PrizeShippingInfo, message);
    }

    public void SpawnRecievedMessage(Message message)
    {
        SpawnMessage(ModalTypes.ReceivedMessage, message);
    }

    //Static texts, read from Resources/TextFiles when the file is there (else the prefab's own text stays).
    public void SpawnClaimPrizeAgreementModal()
    {
        InstanceModal(ModalTypes.ClaimPrizeAgreement, DataStorage.Instance.LoadResourceFile("ClaimPrizeAgreement.txt"), "Subtitle");
    }

    public void SpawnPrivacyPolicyModal()
    {
        InstanceModal(ModalTypes.PrivacyPolicy, DataStorage.Instance.LoadResourceFile("PrivacyPolicy.txt"), "Subtitle");
    }

    public void SpawnOfficalGameRulesModal()
    {
        InstanceModal(ModalTypes.OfficialGameRules, DataStorage.Instance.LoadResourceFile("OfficialGameRules.txt"), "Subtitle");
    }
}
