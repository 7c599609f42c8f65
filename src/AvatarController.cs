using UnityEngine;
using UnityEngine.UI;

public class AvatarController : MonoBehaviour {
	
	public GameObject Menu;
	public Image Avatar;

	public Image AvatarMask;
	public Button AvatarButton;

	public Image NumberImage;
	public Image MenuGlowImage;
	public Text NumberText;

	private CanvasGroup numberGroup;
	private int avatarId;

	int FadeCount;
	bool Glowing;
	
	public void Start()
	{
		numberGroup = NumberImage.GetComponent<CanvasGroup>();


		Player instance = Player.Instance;
		if(instance != null)
		{
			// When logged out, hide the badge and only subscribe; the count and avatar follow when
			// PlayerDataSaved fires.
			if(!instance.IsLoggedIn())
			{
				numberGroup.alpha = 0;
				instance.PlayerLogout += Player_Logout;
				instance.PlayerDataSaved += PlayerLoggedIn;
				instance.AvatarChanged += AvaterChanged;
				instance.MessageAddedRemoved += UpdateNotitificationNumber;
				instance.InviteRewardsAddedRemoved += UpdateNotitificationNumber;
                return;
			}
		}

		UpdateNotitificationNumber();

		if(instance != null)
		{
			instance.PlayerLogout += Player_Logout;
			instance.PlayerDataSaved += PlayerLoggedIn;
			instance.AvatarChanged += AvaterChanged;
			instance.MessageAddedRemoved += UpdateNotitificationNumber;
			instance.InviteRewardsAddedRemoved += UpdateNotitificationNumber;

			ImageManager.Instance.GetAvatar(instance.GetAvatar(), instance.SpriteReturn);
		}
	}

	public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
	{
		// Replies for any id but the current avatar are dropped, so a late load cannot overwrite a
		// newer avatar; a null sprite keeps the old image.
		if(avatarId == id)
		{
			if(Avatar != null)
			{
				if(sprite != null)
				{
					Avatar.sprite = sprite;
				}
			}
		}

	}
	
	public void UpdateNotitificationNumber()
	{
		var count = Player.Instance.MessageCount + Player.Instance.InviteRewardsCount;

		// For example, 2 messages and 1 invite reward show "3"; a total of zero or less hides the
		// badge.
		if(count <= 0)
		{
			numberGroup.alpha = 0;
		}
		else
		{
			numberGroup.alpha = 1;
			NumberText.text = count.ToString();
		}

	}


	public void Player_Logout()
	{
		var mask = AvatarMask.GetComponent<Mask>();
		mask.showMaskGraphic = true;
		Avatar.sprite = null;
		numberGroup.alpha = 0;
	}

	void PlayerLoggedIn()
	{
		UpdateNotitificationNumber();

		avatarId = Player.Instance.GetAvatar();
		if(avatarId == 0)
		{
			ImageManager.Instance.GetAvatar(avatarId, SpriteReturn);
		}
	}

	void AvaterChanged(Sprite sprite)
	{
		// Set the id first so SpriteReturn's id check accepts this sprite.
		avatarId = Player.Instance.GetAvatar();
		SpriteReturn(sprite, avatarId, null);
	}

	public void avatarTapped()
	{
		if(Scroller.CanTap())
		{

			Scroller.CanSwitchPrize = false;

			
			GameObject menuLocation = GameObject.FindGameObjectsWithTag("Modals")[0];
			
			
			
			GameObject menuObj = Instantiate(Menu);
			
			menuObj.transform.SetParent(menuLocation.transform, false);
			menuObj.transform.localScale = new Vector3(1, 1,1);
			menuObj.transform.localPosition = new Vector3(0, 0, -1790);			
			
			menuObj.GetComponent<MainMenu>().SpriteReturn(Avatar.sprite, avatarId);		     
		}
	}
	
	public void OnDestroy()
	{
		var instance = Player.Instance;
		// Mirrors the five subscriptions made in Start so the Player stops calling into this
		// destroyed object.
		instance.PlayerLogout -= Player_Logout;
		instance.PlayerDataSaved -= PlayerLoggedIn;
		instance.AvatarChanged -= AvaterChanged;
		instance.MessageAddedRemoved -= UpdateNotitificationNumber;
		instance.InviteRewardsAddedRemoved -= UpdateNotitificationNumber;
	}
}
