using Assets;
using Assets.Code.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rotating avatar scroller item class.
/// </summary>
public class AvatarScrollerItem : ScrollerItem
{
    /// <summary>
    /// The avatar icon.
    /// </summary>
    public Image avatarIcon;

    /// <summary>
    /// The image behind the cost text.
    /// </summary>
    public Image CostBackground;

    /// <summary>
    /// The selected check mark.
    /// </summary>
    public Image Check;

    /// <summary>
    /// The sprite for selected check.
    /// </summary>
    public Sprite SelectedCheck;

    /// <summary>
    /// The sprite for unselected check.
    /// </summary>
    public Sprite UnSelectedCheck;

    /// <summary>
    /// The sprite for the owned.
    /// </summary>
    public Sprite OwnedImage;

    /// <summary>
    /// The sprite for the not owned.
    /// </summary>
    public Sprite NotOwnedImage;

    /// <summary>
    /// The cost text of the item.
    /// </summary>
    public Text Cost;

    /// <summary>
    /// The title text of the item.
    /// </summary>
    public Text Title;

    /// <summary>
    /// The color of odd item.
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The color of even item.
    /// </summary>
    public Color EvenColor;

    /// <summary>
    /// The currently selected avatar.
    /// </summary>
    private static AvatarScrollerItem SelectedAvatar;

    /// <summary>
    /// The avatar whose Updated event this item is subscribed to; it is unhooked before another is
    /// shown and in OnDestroy.
    /// </summary>
    private RedemptionAvatar avatar;

    /// <inheritdoc />
    public override int GetTotalItemsInList(ScrollerItem.ReturnFunction returnFunc)
    {
        return StoreManager.Instance.RedeemAvatars.Count;
    }

    /// <summary>
    /// Resetting ID to 0 defeats the same-avatar early return in UpdateToNew, so cost, check and
    /// title are redrawn.
    /// </summary>
    public void SomethingChanged()
    {
        // the shown avatar's data changed: set it up anew
        this.ID = 0;
        this.UpdateToNew(this.Pos, this.PosInItemsList);
    }

    /// <inheritdoc />
    public override void UpdateToNew(int pos, int posInItemsList)
    {
        // -1 keeps the stored PosInItemsList.
        if (posInItemsList > -1)
        {
            this.PosInItemsList = posInItemsList;
        }

        StoreManager manager = StoreManager.Instance;

        // instance arrays so they are immediately ordered correctly
        this.Pos = pos;

        // check pos makes a local version of pos so the scroller doesnt have to jump
        this.CheckPos();
        // Unhook before any return so the item never stays subscribed to an avatar it may stop
        // showing.
        if (this.avatar != null)
        {
            this.avatar.Updated -= this.SomethingChanged;
        }

        // Out-of-range positions leave the current display as it is, with no Updated handler
        // attached.
        if (this.Pos < 0 || this.Pos > StoreManager.Instance.RedeemAvatars.Count - 1)
        {
            return;
        }

        this.ButtonClick = this.UseMe;

        // grab correct avatar
        this.avatar = manager.RedeemAvatars[manager.AvatarPos[this.Pos]];

        // ID 0 means nothing drawn yet; the same avatar needs only the Updated handler that was
        // unhooked above.
        if (this.ID != 0)
        {
            if (this.ID == this.avatar.AvatarId)
            {
                this.avatar.Updated += this.SomethingChanged;
                return;
            }
        }

        this.ID = this.avatar.AvatarId;

        // set up other images/text
        if (Player.Instance.AvatarInventory.Contains(this.ID))
        {
            this.Cost.text = string.Empty;
            this.CostBackground.sprite = this.OwnedImage;
            this.Check.color = new Color(1f, 1f, 1f, 1f);
            // Only the equipped avatar becomes the static SelectedAvatar; other owned avatars show
            // the check at half alpha.
            if (Player.Instance.GetAvatar() == this.ID)
            {
                SelectedAvatar = this;
                this.Check.sprite = this.SelectedCheck;
                this.Check.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                this.Check.sprite = SelectedCheck;
                this.Check.color = new Color(1, 1, 1, .5f);
            }
        }
        else
        {
            this.CostBackground.sprite = this.NotOwnedImage;
            // Alpha 0 hides the check on avatars not owned.
            this.Check.color = new Color(1f, 1f, 1f, 0f);
            this.Cost.text = UtilityFunctions.AddCommas(avatar.getCoinCost()) + "\nCOINS";
        }

        this.Title.text = avatar.getName();

        this.avatar.Updated += SomethingChanged;

        // get avatar
        ImageManager.Instance.GetAvatar(this.ID, this.SpriteReturn);

        // set colors
        if (this.Pos % 2 != 0)
        {
            // Odd and even positions alternate background colours.
            this.GetComponent<Image>().color = this.OddColor;
        }
        else
        {
            this.GetComponent<Image>().color = this.EvenColor;
        }
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        // An image can arrive after the item was reused for another avatar; the id check drops it,
        // and a null sprite keeps the current icon.
        if (this.ID == id && this.avatarIcon != null && sprite != null)
        {
            this.avatarIcon.sprite = sprite;
        }
    }

    public void OnDestroy()
    {
        // Without this the avatar's Updated event would still call into a destroyed item.
        if (this.avatar != null)
        {
            this.avatar.Updated -= this.SomethingChanged;
        }
    }

    /// <summary>
    /// Checks if already purchased and handles image/text changes
    /// for the selected avatar.
    /// </summary>
    /// <param name="data">The unused API manager call back string.</param>
    public void UseMe(string data)
    {
        // if not purchased yet just return
        if (!Player.Instance.AvatarInventory.Contains(this.ID))
        {
            // An unowned avatar goes to purchase confirmation instead.
            this.BuyMe();
            return;
        }

        // if not already selected
        if (Player.Instance.GetAvatar() != this.ID)
        {
            // update player avatar and do api call to save it
            Player.Instance.SetAvatar(this.ID);
            // The avatar is set locally before the server call returns; ParseResponse saves only
            // on a non-empty reply.
            Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.SetPlayerAvatar, this.ParseResponse, new List<object>() { this.ID }));
        }
    }

    /// <summary>
    /// Checks the API call for errors.
    /// </summary>
    /// <param name="data">The string data received from the API call.</param>
    public void ParseResponse(string data)
    {
        // On an empty reply nothing is saved and the modal stays open, though SetAvatar has
        // already run.
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        Player.Instance.SaveUserData();

        this.CloseModal(string.Empty);
    }

    /// <summary>
    /// Buys the avatar.
    /// </summary>
    public void BuyMe()
    {
        if (!Player.Instance.AvatarInventory.Contains(this.ID))
        {
            // Only the positive button is hooked; CloseModal then draws this item as owned and
            // selected.
            Modal confirmModal = ModalManager.Instance.SpawnConfirmPurchaseAvatar(avatar.getStoreId(), this.ID);
            confirmModal.PositiveCallback += this.CloseModal;
        }
        else
        {
            this.UseMe(string.Empty);
        }
    }

    /// <summary>
    /// Closes the modal.
    /// </summary>
    /// <param name="data">The confirm modal cancel button call back string.</param>
    public void CloseModal(string data)
    {
        // Redraws from fixed sprites without reading Player; the previous SelectedAvatar drops to
        // half alpha, the owned-but-not-equipped look.
        this.Cost.text = string.Empty;
        this.CostBackground.sprite = this.OwnedImage;
        this.Check.sprite = this.SelectedCheck;
        if (SelectedAvatar != null)
        {
            SelectedAvatar.Check.color = new Color(1, 1, 1, .5f);
        }

        // Runs after the dimming so this item ends at full alpha even when it was already
        // SelectedAvatar.
        this.Check.color = new Color(1f, 1f, 1f, 1f);
        SelectedAvatar = this;
        Modal modal = this.GetComponentInParent<Modal>();
        ModalManager.Instance.RemoveModal(modal);
    }
}
