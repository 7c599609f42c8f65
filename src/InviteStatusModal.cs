/*
 * Fills the invite status modal: the avatar sprite goes on the child named Avatar, and the
 * friend's name and earned counts go through Modal.SetText as labels.
 */
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

//What one invited friend has earned (ModalTypes.InviteStatusModal, opened from InvitesScrollerItem); fills the children named below.
public class InviteStatusModal : MonoBehaviour
{
    public void SetInfo(Sprite avatar, Invites invite)
    {
        // Throws if the prefab has no child named Avatar, since Find then returns null.
        transform.Find("Avatar").GetComponent<Image>().sprite = avatar;
        var modal = GetComponent<Modal>();
        modal.SetText(invite.DisplayName, "DisplayName");
        modal.SetText(invite.TicketsEarned.PluralCheck("TICKET", "S", true), "TicketsEarned");
        modal.SetText(invite.SpinsEarned.PluralCheck("SPIN", "S", true), "SpinsEarned");
        modal.SetText(invite.GiftCardsEarned.PluralCheck("GIFT CARD", "S", true), "GiftCardsEarned");
        modal.SetText(invite.BonusDaysLeft.PluralCheck("BONUS DAY", "S", true) + " LEFT", "BonusDaysLeft");
    }
}
