/*
 * Shows one shareable prize in a scrolling list and runs the share flow for it. UpdateToNew maps
 * the item's position onto the share prize list, fills the title and image, and binds the click
 * handler; ImageReturned drops images tagged with an ID the item no longer shows. A click asks for
 * confirmation, then ShareOk asks the server to register the share and ShareReturn posts a feed
 * story with a card image. SharePrizeCallback sends the returned post id back for confirmation,
 * and that reply updates the player's spins and shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook;
using Assets;
using SimpleJSON;
using System.IO;
using System.Linq;

public class ShareImageScrollerItem : ScrollerItem{

	public RawImage PrizeImage;
	public Text PrizeTitle;

	private Prize prize;

	private void Awake(){
		Invoke ("InitFacebook", 0.2f);
	}

	private void InitFacebook(){
		FacebookManager.InitIfNeeded(null);
	}

	public override int GetTotalItemsInList(ScrollerItem.ReturnFunction returnFunc){

		return PrizeManager.Instance.GetSharePrizeList().Count;

	}

	public void UpdateData()
	{

	}

	public void CountChanged(){
		UpdateToNew(Pos, PosInItemsList);
	}

	public override void UpdateToNew(int pos, int posInItemsList)
	{

		// A negative posInItemsList keeps the current slot index, so CountChanged can pass the
		// stored values back unchanged.
		if (posInItemsList > -1) {
			PosInItemsList = posInItemsList;
		}

		PrizeManager PM = PrizeManager.Instance;
		ImageManager IM = ImageManager.Instance;

		Pos = pos;

		CheckPos();

		// A position outside the share list leaves the item showing its previous content.
		if (Pos < 0 || Pos > PM.GetSharePrizeList().Count - 1) {
			return;
		}

		prize = PM.Prizes[PM.GetSharePrizeList()[Pos]];

		// ID caches the shown prize id, so rebinding the same prize skips reloading; it is also
		// the tag ImageReturned checks.
		if (ID == prize.Id) 
			return;


		ButtonClick = ClickMe;
		ID = prize.Id;

		if (PrizeTitle) {
			PrizeTitle.text = prize.Title;
		}

		if (prize != null && prize.ImageKeys != null && prize.ImageKeys.Count > 0) {
			// The cache file name is the key's last path segment, e.g. "a/b/c.png" gives "c.png".
			IM.GetOnlineImageOrFile (prize.ImageKeys [0], prize.ImageKeys [0].Split (new [] { '/' }).Last (), ImageReturned, ID, true, false, true);
		} else {
			ImageReturned (null, prize.Id, IM.DefaultTexture);
		}


	}

	public void ImageReturned(Sprite sprite, int id, Texture2D texture)
	{

		if (id != ID)
			return;


		if (texture != null && PrizeImage != null) {
			PrizeImage.texture = texture;
		}


	}

	public override int GetCenter()
	{
		return 0;
	}

	public int getCenterPrize(){
		return prize.Id;
	}

	public void ClickMe(string data){
		
		if (isDragging) {
			return;
		}

		Modal modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, "Are you sure you want to share this prize?", "Subtitle");

		modal.SetText("SHARE PRIZE", "Title");

		modal.PositiveCallback = ShareOk;

	}

	public void ShareOk(string data){
		
		StartCoroutine (APIManager.Instance.MakeAPICall (APIManager.URLs.shareprize, ShareReturn,
			new List<object>{ prize.Id,0 }));

	}

	public void ShareReturn(string data){

		if (string.IsNullOrEmpty (data))
			return;

		var N = JSONNode.Parse (data);

		bool success = N != null && N.GetDataBool ("Success");

		if (success) {
			if (prize.ImageKeys != null && prize.ImageKeys.Count > 0) {
				if (prize.ImageKeys.Count > 1) {
				// With two image keys the card path joins both names without extensions: keys
				// "x/p.png" and "y/q.png" give "facebook-cards/p/q.jpg".
				makeFBCall (APIManager.Instance.ImageURL + "facebook-cards/" + Path.GetFileNameWithoutExtension (prize.ImageKeys [0]) + "/" + Path.GetFileNameWithoutExtension (prize.ImageKeys [1]) + ".jpg");
				} else {
					makeFBCall (APIManager.Instance.ImageURL + "facebook-cards/" + Path.GetFileNameWithoutExtension (prize.ImageKeys [0]) + ".jpg");
				}
			} else {
				makeFBCall (string.Empty);
			}
		} else {
			ModalManager.Instance.InstanceModal (ModalTypes.SharingLimit, N.GetDataString ("Message") ?? "Unknown error. Try again.", "Subtitle");
		}

	}

	private void makeFBCall(string url){
		FacebookManager.CallFBFeed ("shareprize", SharePrizeCallback, string.Empty, "http://share.example/",
			"I’m playing AlmeRia to WIN…",
			"share.example",
			"..." + "\"" + prize.Title + "\"",
			url,
			string.Empty,
			string.Empty,
			string.Empty
		);
	}


	public void SharePrizeCallback(FBResult result){
		// A result containing "cancelled" ends the flow without a confirm call.
		if (result.Text.Contains("cancelled")) {
		} else {
			string postId = JSON.Parse (result.Text) ["id"].ToString ();
			// ToString on the node keeps JSON quoting, so quotes and backslashes are stripped to
			// leave the bare post id.
			postId = postId.Replace ("\\", string.Empty);
			postId = postId.Replace ("\"", string.Empty);

			StartCoroutine (APIManager.Instance.MakeAPICall (APIManager.URLs.shareprizeconfirm, ShareConfirmReturn
				, new List<object>{ prize.Id, 0, postId }));
		}
	}

	public void ShareConfirmReturn(string data){

		if (string.IsNullOrEmpty (data))
			return;

		var N = JSONNode.Parse (data);

		bool success = N != null && N.GetDataBool ("Success");

		if (success) {
			// Each count is overwritten only when the reply carries its key.
			if (N.GetDataString ("SpinsAvailable") != null) {
				Player.Instance.Spins = N.GetDataInt ("SpinsAvailable");
			}

			if (N.GetDataString ("PrizeShares") != null) {
				Player.Instance.Shares = N.GetDataInt ("PrizeShares");
			}

			ModalManager.Instance.InstanceModal (ModalTypes.Share, null, null);
		} else {
			ModalManager.Instance.InstanceModal (ModalTypes.ErrorOneLine, N.GetDataString ("Message") ?? "Unknown error has occurred", "Subtitle");
		}

	}

}
