using Assets;
using Assets.Code;
using Assets.Code.Managers;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The invites scroller item class.
/// </summary>
public class InvitesScrollerItem : ScrollerItem
{
    /// <summary>
    /// The player name text.
    /// </summary>
    public Text PlayerName;

    /// <summary>
    /// The bonus time left text.
    /// </summary>
    public Text BonusTimeLeft;

    /// <summary>
    /// The ticket panel for rewards.
    /// </summary>
    public GameObject TicketsPanel;

    /// <summary>
    /// The spins panel for rewards.
    /// </summary>
    public GameObject SpinsPanel;

    /// <summary>
    /// The claim button screen space group.
    /// </summary>
    public CanvasGroup ClaimGroup;

    /// <summary>
    /// The spinner game object.
    /// </summary>
    public GameObject SpinnerCenter;

    /// <summary>
    /// The spinner rotation script.
    /// </summary>
    private SpinnerRotation spinner;

    /// <summary>
    /// Whether to show spinner or not.
    /// </summary>
    private bool ShouldShowSpinner;

    /// <summary>
    /// The ticket emitter particle.
    /// </summary>
    public ParticleSystem ticketEmitter;

    /// <summary>
    /// The spin emitter particle.
    /// </summary>
    public ParticleSystem spinEmitter;

    /// <summary>
    /// The odd color of background.
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The even color of the background.
    /// </summary>
    public Color EvenColor;

    /// <summary>
    /// The player avatar sprite.
    /// </summary>
    public Image PlayerAvatar;

    /// <summary>
    /// The player invite.
    /// </summary>
    private Invites invite;

    /// <inheritdoc />
    public override int GetTotalItemsInList(ScrollerItem.ReturnFunction returnFunc)
    {
        return MyInvitesPage.Instance.MyInvites.Count;
    }

    /// <inheritdoc />
    public override void UpdateToNew(int pos, int PosInItemsList)
    {
        // No range check after CheckPos; MyInviteIds must cover every wrapped position.
        this.Pos = pos;
        this.CheckPos();
        // MyInviteIds maps the display position to a key in MyInvites.
        this.invite = MyInvitesPage.Instance.MyInvites[MyInvitesPage.Instance.MyInviteIds[this.Pos]];
        // Both reward panels are hidden first so a reused item keeps none from its previous
        // invite.
        this.TicketsPanel.SetActive(false);
        this.SpinsPanel.SetActive(false);

        // if no rewards unclaimed disable the claim button
        if (this.invite.PendingSpins == 0 && this.invite.PendingTickets == 0)
        {
            // Alpha 0 with interaction and raycasts off removes the claim button entirely; tapping
            // the item then shows status.
            this.ClaimGroup.alpha = 0;
            this.ClaimGroup.interactable = false;
            this.ClaimGroup.blocksRaycasts = false;
            this.ButtonClick = this.BtnShowStatus;
        }
        else
        {
            this.ClaimGroup.alpha = 1;
            this.ClaimGroup.interactable = true;
            this.ClaimGroup.blocksRaycasts = true;
            this.ButtonClick = this.ClaimReward;

            // if something to claim show spinner
            if (this.invite.PendingTickets > 0)
            {
                this.TicketsPanel.SetActive(true);
                this.TicketsPanel.GetComponentInChildren<Text>().text = "+" + this.invite.PendingTickets;
            }

            if (this.invite.PendingSpins > 0)
            {
                this.SpinsPanel.SetActive(true);
                this.SpinsPanel.GetComponentInChildren<Text>().text = "+" + this.invite.PendingSpins;
            }
        }

        this.ID = this.invite.ID;
        this.PlayerName.text = this.invite.DisplayName;

        // if no bonus coins remove text
        if (this.invite.BonusDaysLeft <= 0)
        {
            // Zero or negative days both count as ended.
            this.BonusTimeLeft.text = "BONUS DAYS ENDED";
        }
        else
        {
            this.BonusTimeLeft.text = "BONUS DAYS LEFT " + this.invite.BonusDaysLeft;
        }

        ImageManager.Instance.GetAvatar(this.invite.AvatarID, this.SpriteReturn);

        // set colors
        if (this.Pos % 2 == 0)
        {
            this.GetComponent<Image>().color = this.OddColor;
        }
        else
        {
            this.GetComponent<Image>().color = this.EvenColor;
        }
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        // onlt show it id correct
        if (sprite != null && id == this.invite.AvatarID && this.PlayerAvatar != null)
        {
            this.PlayerAvatar.sprite = sprite;
        }
    }

    /// <summary>
    /// Claims the inviter's reward.
    /// </summary>
    /// <param name="data">The API manager call back.</param>
    public void ClaimReward(string data)
    {
        if (isDragging)
            return;

        // Disabled while the claim is in flight; only a failed reply enables it again.
        this.ClaimGroup.interactable = false;
        this.ShouldShowSpinner = true;
        // The spinner appears only if the reply has not arrived within 1000 ms; the reply clears
        // ShouldShowSpinner first.
        Main.Instance.StartCoroutineAsync(this.CheckDelay(1000));
        // Sends the pending spins and tickets as held on the invite at tap time.
        Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.ClaimInvitesRewards, this.ParseClaimRewardsReturn, new List<object>() { this.invite.ID, this.invite.PendingSpins, this.invite.PendingTickets }));
    }

    /// <inheritdoc />
    public override void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft)
    {
        MyInvitesPage.Instance.GetMore(callbackFunction, isLeft);
    }

    /// <summary>
    /// Parses the loot claimer API response.
    /// </summary>
    /// <param name="data">The API manager call back string.</param>
    public void ParseClaimRewardsReturn(string data)
    {
        // Cleared before destroying so a late CheckDelay does not create a spinner after the
        // reply.
        this.ShouldShowSpinner = false;
        this.DestroySpinner(this.spinner);
        JSONNode obj = JSON.Parse(data);

        // if successful update ticket coins everywhere it needs to update
        if (UtilityFunctions.GetDataBool(obj, "Success", false))
        {
            // The counter is floored at 0.
            if (Player.Instance.InviteRewardsCount > 0)
            {
                Player.Instance.InviteRewardsCount -= 1;
            }

            Player.Instance.Spins += this.invite.PendingSpins;
            // Each reward kind plays its own emitter and sound; any of them hides the claim after
            // 250 ms.
            if (this.invite.PendingSpins > 0 && this.invite.PendingTickets > 0)
            {
                this.ticketEmitter.Play();
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectTicket, 0, 1f, false);
                }

                this.spinEmitter.Play();
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 0, 1f, false);
                }

                Main.Instance.StartCoroutineAsync(this.DelayClaimHide(250));
            }
            else if (this.invite.PendingTickets > 0)
            {
                this.ticketEmitter.Play();
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectTicket, 0, 1f, false);
                }

                Main.Instance.StartCoroutineAsync(this.DelayClaimHide(250));
            }
            else if (this.invite.PendingSpins > 0)
            {
                this.spinEmitter.Play();
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 0, 1f, false);
                }

                Main.Instance.StartCoroutineAsync(this.DelayClaimHide(250));
            }

            // Pending amounts are cleared only after the branches above have read them.
            this.invite.PendingSpins = 0;
            this.invite.PendingTickets = 0;
            this.ClaimGroup.alpha = 0f;
            this.ClaimGroup.interactable = false;
            this.ClaimGroup.blocksRaycasts = false;
            // Later taps on the item open the status modal.
            this.ButtonClick = this.BtnShowStatus;
        }
        else
        {
            // On failure the button is usable again and the server's Message is shown.
            this.ClaimGroup.interactable = true;
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, (string)obj["Message"], "Subtitle");
        }
    }

    /// <summary>
    /// Shows the status modal.
    /// </summary>
    /// <param name="data">The player name call back.</param>
    public void BtnShowStatus(string data)
    {
        if (isDragging)
            return;

        var modal = ModalManager.Instance.InstanceModal(ModalTypes.InviteStatusModal);
        if (modal != null)
        {
            modal.GetComponent<InviteStatusModal>().SetInfo(this.PlayerAvatar.sprite, this.invite);
        }
    }

    /// <summary>
    /// Delays the claim and avatar icon hide so we can see the click animation when claiming the spins/tickets.
    /// </summary>
    /// <param name="msDelay">The ms delay before hiding avatar anc claim button.</param>
    /// <returns>The stuff to do inside.</returns>
    private IEnumerator DelayClaimHide(int msDelay)
    {
        // Runs on the background thread started by StartCoroutineAsync; JumpToUnity returns to the
        // main thread before any UI is touched.
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        this.ClaimGroup.alpha = 0;
        this.ClaimGroup.interactable = false;
        this.ClaimGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Waits for API to callback and removes spinners from rewards.
    /// </summary>
    /// <param name="msDelay">The ms delay.</param>
    /// <returns>The stuff to do.</returns>
    private IEnumerator CheckDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        // Unity objects are used below this point, so the switch back to the main thread must come
        // first.
        yield return Ninja.JumpToUnity;

        // Created only while the reply is still pending and no spinner exists yet.
        if (this.ShouldShowSpinner && this.spinner == null && this.SpinnerCenter != null)
        {
            this.spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
            this.spinner.transform.SetParent(this.SpinnerCenter.transform, false);
            this.spinner.transform.localScale = new Vector3(1, 1, 1);
            this.spinner.transform.localPosition = new Vector3(0, 0, -805);
        }
    }

    /// <summary>
    /// Destroys the spinner.
    /// </summary>
    /// <param name="spinner">The spinner to destroy.</param>
    private void DestroySpinner(SpinnerRotation spinner)
    {
        if (spinner != null)
        {
            Destroy(spinner.gameObject);
            spinner = null;
        }
    }
}
