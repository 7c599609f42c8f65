/*
 * Drives the main menu panel: it shows the player's name, avatar, message and invite reward badges
 * and an unverified-email warning, and closes or opens pages from it. Start tags the object "menu"
 * so Main.BackButtonPressed can find it, fills the display from Player and subscribes to Player
 * and DataManager events; OnDestroy unsubscribes them and removes the tag. If player data looks
 * missing at Start it is reloaded, and RefreshFinished closes the menu and shows the welcome modal
 * when the refresh still finds no user.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Assets.Code;
using Assets.Code.Modals;


public class MainMenu : MonoBehaviour {

	public GameObject Menu;
	
	public Image MenuAvatar, NumberImage;
	public Text MessagesNumberText, InvitesNumberText, DisplayNameText;
	public CanvasGroup messagesNumberGroup, invitesNumberGroup, warningSign, warningText, warningSign2;

	/// <summary>
	/// ID of the avatar the menu is showing, refreshed from Player before each sprite check.
	/// </summary>
	private int AvaterId;

	void Start () {
		this.tag = "menu";
		GlobalOptimizations.Instance.OptimizationUpdate();
		// A user ID of 0, or a display name that is empty or the text "null", counts as missing
		// data. RefreshFinished is hooked only when the background task exists.
		if(Player.Instance.UserID == 0 || Player.Instance.DisplayName.Equals("null") || Player.Instance.DisplayName.Equals(string.Empty))
		{
			Player.Instance.LoadUserData();
			Player.Instance.LoadUserInfo();

			if (Main.Instance.BackgroundUpdateTask != null)
			{
				DataManager.Instance.UpdateFinished += RefreshFinished;
			}

		}
		getMessagesNumbers ();
		getInviteNumbers ();
		Player.Instance.MessageAddedRemoved += getMessagesNumbers;
		Player.Instance.InviteRewardsAddedRemoved += getInviteNumbers;
		SetDisplayNameText();
		Player.Instance.AvatarChanged += AvatarChanged;
		SetNotVerified ();
		Player.Instance.VerifiedEmailChanged += SetNotVerified;
		DataManager.Instance.UpdateFinished += ChangeDisplayName;
	}

	public void SetNotVerified(){
		if (Player.Instance.VerfivedEmail){
			this.warningSign.alpha = 0.0f;
			this.warningText.alpha = 0.0f;
			this.warningSign2.alpha = 0.0f;
		}else{
			this.warningSign.alpha = 1.0f;
			this.warningText.alpha = 1.0f;
			this.warningSign2.alpha = 1.0f;
		}
	}

	public void SetDisplayNameText()
	{
		this.DisplayNameText.text = Player.Instance.DisplayName;
	}
	
	public void SpriteReturn(Sprite sprite, int id){
		AvaterId = Player.Instance.GetAvatar();
		// A sprite for any ID other than the current avatar is ignored, so a late reply for an
		// older avatar cannot replace it.
		if(sprite != null && id == AvaterId){
			if(MenuAvatar != null){
				MenuAvatar.sprite = sprite;
			}
		}
	}

	public void OnDestroy(){
		Player.Instance.AvatarChanged -= AvatarChanged;
		Player.Instance.MessageAddedRemoved -= getMessagesNumbers;
		Player.Instance.VerifiedEmailChanged -= SetNotVerified;
		Player.Instance.InviteRewardsAddedRemoved -= getInviteNumbers;
		DataManager.Instance.UpdateFinished -= ChangeDisplayName;
		DataManager.Instance.UpdateFinished -= RefreshFinished;
		this.tag = "Untagged";

		GlobalOptimizations.Instance.RunOptimizationUpdate();
	}

	public void AvatarChanged(Sprite sprite)
	{
		AvaterId = Player.Instance.GetAvatar();
		SpriteReturn(sprite, AvaterId);
	}

	public void getMessagesNumbers () {
		int number = Player.Instance.MessageCount;
		displayMessagesNumbers (number);
	}
	public void getInviteNumbers () {
		int number = Player.Instance.InviteRewardsCount;;
		displayInvitesNumbers (number);
	}

	/// <summary>
	/// Zero hides the badge by alpha and leaves its old text in place.
	/// </summary>
	public void displayMessagesNumbers (int number) {
		if (number == 0) {
			this.messagesNumberGroup.alpha = 0f;
		}
		else{
			this.messagesNumberGroup.alpha = 1f;
			this.MessagesNumberText.text = number.ToString();
		}
	}
	public void displayInvitesNumbers (int number) {
		if (number == 0) {
			this.invitesNumberGroup.alpha = 0f;
		}
		else{
			this.invitesNumberGroup.alpha = 1f;
			this.InvitesNumberText.text = UtilityFunctions.AddCommas(number);
		}
	}

	public void avatarTapped () {
	}

	public void closeMenu () {
		Destroy (Menu);
		Scroller.CanSwitchPrize = true;
	}
	/// <summary>
	/// Unlike closeMenu, this also restarts the time counted on the current prize.
	/// </summary>
	public void MenuExitButton() {
		Destroy (Menu);
		Scroller.CanSwitchPrize = true;
		PrizeManager.Instance.StartTimeOnPrize = DateTime.UtcNow;
	}

	public void LaunchAvatarSelection(){
		var boostModal = ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal);
		boostModal.GetComponent<BoostModal>().Setup(false, false);
	}

	/// <summary>
	/// Parents the page under the first object tagged "Modals" and hands TopTappers or MyAccount
	/// the menu's current sprite and avatar ID; a missing prefab does nothing.
	/// </summary>
	public void changeScene(string sceneId){
		UnityEngine.Object loadObj = Resources.Load("Prefabs/"+sceneId);
		if(loadObj == null)
		{
			return;
		}
		GameObject go = Instantiate(loadObj) as GameObject;
		go.transform.SetParent(GameObject.FindGameObjectsWithTag("Modals")[0].transform);
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		go.transform.localPosition = new Vector3(0,0,-1790);
		if(sceneId == "TopTappers"){
			go.GetComponent<TopTapperPage>().SpriteReturn(MenuAvatar.sprite, AvaterId);
		}
		else if(sceneId == "MyAccount")
		{
			go.GetComponent<MyAccount>().SpriteReturn(MenuAvatar.sprite, AvaterId);
		}
		RectTransform rectTransform = go.transform.GetComponent<RectTransform>();
		rectTransform.offsetMax = new Vector3 (0, 0, 0);
		rectTransform.offsetMin = new Vector3 (0, 0, 0);
	}

	public void playerLogout()
	{
		LoggingManager.Instance.debugLog("Logging out from Main Menu");
		Player.Instance.Logout();
		Destroy(Menu);
	}

	public void FlipVerify(){
		Player.Instance.VerfivedEmail = !Player.Instance.VerfivedEmail;
	}

	public void ChangeDisplayName()
	{
		this.DisplayNameText.text = Player.Instance.DisplayName;
	}

	public void RefreshFinished ()
	{
		// After a finished update a user ID still at 0 means no account loaded, so the menu closes
		// and the welcome modal opens.
		if (Player.Instance.UserID == 0)
		{
			DataManager.Instance.SetUpdatedRefresh();
			closeMenu();
			ModalManager.Instance.InstanceModal(ModalTypes.Welcome);
		}
	}
}
