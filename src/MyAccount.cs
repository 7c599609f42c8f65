/*
 * Shows the player's name, email, zip and invite code on the account page and keeps them current.
 * Start fills the fields and subscribes to avatar changes and finished data updates. OnDestroy
 * unsubscribes, so Player and DataManager stop calling a destroyed page.
 */
using UnityEngine;
using UnityEngine.UI;

//The player's account page (Prefabs/MyAccount): avatar, display name, email, zip code and invite code.
public class MyAccount : MonoBehaviour
{
	public static MyAccount instance;
	public Image Avatar;
	public Text DisplayNameText, EmailText, ZipCodeText, InviteCodeText;

	public void Awake()
	{
		instance = this;
		// The menu tag marks the page as open for as long as it lives; OnDestroy sets it back to
		// Untagged.
		tag = "menu";
	}

	public void Start()
	{
		ShowProfile();
		Player.Instance.AvatarChanged += AvatarChanged;
		DataManager.Instance.UpdateFinished += ShowProfile;
	}

	public void ShowProfile()
	{
		DisplayNameText.text = Player.Instance.DisplayName;
		EmailText.text = Player.Instance.Email;
		ZipCodeText.text = Player.Instance.GetZip();
		InviteCodeText.text = Player.Instance.MyInviteCode;
	}

	public void SpriteReturn(Sprite sprite, int id)
	{
		Avatar.sprite = sprite;
	}

	public void AvatarChanged(Sprite sprite)
	{
		Avatar.sprite = sprite;
	}

	public void ReturnToPlayPage()
	{
		Destroy(gameObject);
	}

	public void OnDestroy()
	{
		Player.Instance.AvatarChanged -= AvatarChanged;
		DataManager.Instance.UpdateFinished -= ShowProfile;
		tag = "Untagged";
		instance = null;
	}
}
