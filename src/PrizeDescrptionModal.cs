/*
 * Fills a prize detail modal according to the Area it is opened from. SetPrizeId removes the
 * header, share and buy objects that area does not use and stretches the text box into the space
 * they leave. It then reads the prize from PrizeManager or RecentPrizePage and fills in the title,
 * description and buy-now link. The winner's or the player's avatar is fetched through
 * ImageManager and arrives later in SpriteReturn. Button handlers open the share modal, the buy
 * URL or an error modal, and CloseModal removes the enclosing Modal through ModalManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Managers;
using UnityEngine;
using UnityEngine.UI;
using ThreadNinja;
using System.Linq;
using System.Threading;

public class PrizeDescrptionModal : MonoBehaviour
{
	public Text prizeTitle;

	public Text prizeDescrption;

	public Text BuyNowText;

	public Image LogoBackground;

	public Button shareButton;

	public GameObject Avatar;

	public Image AvatarImage;

	public CanvasGroup AvatarGroup;

	public Text WinnerName;

	public GameObject SpinnerCenter;

	public Text SpinCount;

	private SpinnerRotation spinner;

	private bool ShouldShowSpinner;

	private int ID;

	private int count;

	private List<Sprite> spriteList;

	private bool animated;

    public RectTransform textBox;

    public RectTransform ShareButtonArea;

    public RectTransform BuyButton;

    public GameObject WonHeader;

    public GameObject NormalHeader;

    public Image playerAvatar;

	private Area currentArea;

	public int PlayerAvatar=0;

	/// <summary>
	/// An empty value here makes BuyNowButtonClicked show an error modal instead of opening a URL.
	/// </summary>
	private string _buyNowUrl = string.Empty;

	private void Awake()
	{
		FacebookManager.InitIfNeeded(null);
	}

    public void Start(){
        if (SpinCount != null)
        {
            // Prefixes the spins awarded for sharing with a plus sign, so a value of 3 displays as
            // "+3".
            SpinCount.text = "+" + CurrencyManager.Instance.SpinsForSharingPrize;
        }
    }
	
	public void SetPrizeId(int id, Area myArea, Sprite logo)
	{
		currentArea = myArea;

        // In Won, the buy button, share button and normal header are all removed. In Recent, only
        // the share button and won header go. Any other area removes just the won header.
        if(myArea == Area.Won){
            textBox.anchorMin = BuyButton.anchorMin;
            DestroyObject(BuyButton.gameObject);
            Destroy(shareButton.gameObject);
            Destroy(NormalHeader);
        }else if(myArea==Area.Recent){
            textBox.anchorMin = ShareButtonArea.anchorMin;
            Destroy(shareButton.gameObject);
            Destroy(WonHeader);
        }else{
            Destroy(WonHeader);
        }

		this.animated = false;
		this.spriteList = new List<Sprite>();
		Prize prize;
		// Description and Won look the prize up by id, while Recent uses id as an index into
		// RecentPrizePage.Prizes.
		if (myArea == Area.Description || myArea == Area.Won)
		{
			prize = PrizeManager.Instance.GetPrize(id);
		}
		else
		{
			prize = RecentPrizePage.Instance.Prizes[id];
		}

        if (myArea == Area.Recent) {
            // Here the URL is trimmed, so a whitespace-only URL also removes the buy button. The
            // Description branch below only removes it on an exactly empty string.
            if (prize.BuyNowUrl.Trim() == string.Empty) {
                textBox.anchorMin = BuyButton.anchorMin;
                DestroyObject(BuyButton.gameObject);
            } else {
                this._buyNowUrl = prize.BuyNowUrl;
                BuyNowText.text = prize.BuyNowText;
            }
        } else if(myArea==Area.Description && prize != null){
			// Without a URL, the text box grows into the share area, and the share area moves into
			// the buy button's anchors before that button is destroyed.
			if (prize.BuyNowUrl == string.Empty) {
                textBox.anchorMin = ShareButtonArea.anchorMin;
                ShareButtonArea.anchorMin = BuyButton.anchorMin;
                ShareButtonArea.anchorMax = BuyButton.anchorMax;
                DestroyObject(BuyButton.gameObject);
			}else{
				this._buyNowUrl = prize.BuyNowUrl;
				// If BuyNowText is not wired, this returns before the title, description and
				// avatar are filled.
				if(this.BuyNowText==null){
					return;
				}
				BuyNowText.text = prize.BuyNowText;
			}
		}

		if (prize != null)
		{

			if (prize.Status == PrizeStatus.Ended)
			{
				Destroy(shareButton.gameObject);
			}
			this.ID = prize.Id;

			if (prizeTitle == null)
			{
				return;
			}
			this.prizeTitle.text = prize.Title;
			this.prizeDescrption.text = prize.Description;

            // Outside Won, the winner avatar group is only made visible for ended prizes. In Won,
            // AvatarImage is pointed at playerAvatar so SpriteReturn fills the player's own
            // picture.
            if (myArea != Area.Won) {
                if (prize.Status == PrizeStatus.Ended) {
                    AvatarGroup.alpha = 1f;
                    ImageManager.Instance.GetAvatar(prize.WinnerAvatarId, new ImageManager.ReturnFunction(SpriteReturn));
                    WinnerName.text = prize.WinnerName;
                } else {
                    AvatarGroup.alpha = 0f;
                }
            } else {
                AvatarImage = playerAvatar;
                AvatarGroup.alpha = 0f;
                ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), new ImageManager.ReturnFunction(SpriteReturn));
            }
		}
	}

	public void CloseDescription()
	{
		CloseModal();
	}

	public void CloseModal()
	{
		// Looks for the Modal component on this object or an ancestor, which is what ModalManager
		// tracks.
		Modal modal = GetComponentInParent<Modal>();
		ModalManager.Instance.RemoveModal(modal);
	}

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture){
        // Unity's overloaded equality makes a destroyed component compare equal to null, so an
        // avatar that arrives after the modal is closed is ignored.
        if(this != null){
            this.AvatarImage.sprite = sprite;
        }
    }

	private void ChangeImages()
	{

		// Wraps count back to 0 at spriteList.Count; with two sprites it cycles 0, 1, 0, 1.
		this.count++;
		if (this.count >= this.spriteList.Count)
		{
			this.count = 0;
		}
	}

	private void ProductImageReturn(Sprite sprite)
	{
		if (sprite == null)
		{
			return;
		}
		this.spriteList.Add(sprite);
	}

	private void ProductSecondImageReturn(Sprite sprite)
	{
		if (sprite == null)
		{
			return;
		}
		LoggingManager.Instance.debugLog("Got IN Second Image");
		this.spriteList.Add(sprite);
		// The animated flag makes sure the timer starts only once: after 1 second, then every 2.5
		// seconds.
		if (!this.animated)
		{
			base.InvokeRepeating("ChangeImages", 1f, 2.5f);
			this.animated = true;
		}
	}

	private IEnumerator CheckDelay(int msDelay)
	{
        Thread.Sleep(msDelay);
        // Ninja.JumpToUnity moves the rest of the coroutine onto Unity's main thread, which
        // Instantiate and the transform calls require.
        yield return Ninja.JumpToUnity;

		if (this.ShouldShowSpinner && this.spinner == null)
		{
			this.spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
			// Passing false keeps the local transform, and the spinner is then reset to unit scale
			// at the centre of SpinnerCenter.
			this.spinner.transform.SetParent(this.SpinnerCenter.transform, false);
			this.spinner.transform.localScale = new Vector3(1f, 1f, 1f);
			this.spinner.transform.localPosition = default(Vector3);
            yield return Ninja.JumpBack;
		}
	}

	private void DestroySpinner()
	{
		if (this.spinner != null)
		{
			Destroy(this.spinner.gameObject);
			// Clearing the field lets CheckDelay create a new spinner later.
			this.spinner = null;
		}
	}

	public void OpenShare()
	{
		ModalManager.Instance.InstanceModal(ModalTypes.Share, null, null);
	}

    public void BuyNowButtonClicked() {
         if (this._buyNowUrl != string.Empty) {
             Application.OpenURL(this._buyNowUrl);
        } else {
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "This prize is not available for purchase in our system.", "Subtitle");
        }
    }


}
