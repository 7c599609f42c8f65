/*
 * Drives the on-screen prize card. Once the loading screen closes, it subscribes to selected-prize
 * changes. On each change it refreshes the tap and fill bars, records viewing time for the prize
 * shown before, and redraws the product image, the local/private/virtual badge and, for ended
 * prizes, the winner's avatar and name. The product image arrives asynchronously:
 * ProductImageReturn applies it only if its id still matches ID, and CheckPrizeDelay adds a
 * spinner if the image is still pending after half a second. Taps on the prize and milestone areas
 * open modals unless the card is being dragged, and OnDestroy drops both event subscriptions.
 */
using System;
using Assets.Code;
using Assets.Code.Utilities;
using ThreadNinja;
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Threading;
using UnityEngine.UI;

public class PrizeControl : MonoBehaviour
{
	public GameObject Background;

	public RawImage ProductImage;

	public Image PrivateLocalImage;

	public GameObject Avatar;

	public Image WinnerAvatarImage;

	public Text WinnerName;

	public CanvasGroup PrivateLocalGroup;

	public Sprite LocalSprite;

	public Sprite PrivateSprite;

	public Sprite FlashSprite;

	public GameObject SpinnerCenter;

	private SpinnerRotation imageSpinner;

	/// <summary>
	/// Id of the prize currently displayed. Zero means nothing has been shown yet, so time
	/// recording and view marking are skipped.
	/// </summary>
	private int ID;

	/// <summary>
	/// Cleared when the image returns or the prize has no image, so a delayed spinner check that
	/// runs afterwards creates nothing.
	/// </summary>
	private bool ShouldShowPrizeSpinner;

	public TapButtonController TapbarController;

	public FillBarController FillbarController;

	public DragClickHelper MilestoneDragHelper;

	public DragClickHelper PrizeDragHelper;

	/// <summary>
	/// Static, so it is shared by every instance and holds whichever winner avatar loaded last.
	/// </summary>
	public static Sprite SelectedAvatar;

	private Prize prize;

	private CanvasGroup avatarGroup;

	public void Awake()
	{
	}

	public void Start()
	{
		// Drag events go to the prize scroller, so swiping over the card scrolls the list; the tap
		// handler is the fourth argument.
		this.MilestoneDragHelper.Setup(new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnBeginDrag), new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnDrag), new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnEndDrag), new DragClickHelper.buttonClick(this.MilestoneAreaTapped));
		this.PrizeDragHelper.Setup(new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnBeginDrag), new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnDrag), new DragClickHelper.parentDrag(Main.Instance.PrizeScroller.OnEndDrag), new DragClickHelper.buttonClick(this.PrizeAreaTapped));
		// Prize setup waits for the loading screen; LoadingScreenClosed unsubscribes itself, so it
		// runs once.
		Main.Instance.LoadingScreenClosed += new Main.Event(this.LoadingScreenClosed);			
		this.avatarGroup = this.Avatar.GetComponent<CanvasGroup>();
		if (this.ID != 0)
		{
			PrizeManager.Instance.GetPrize(this.ID).TimesPrizeViewed = 1;
		}
		// Two seconds after Start, DelayedStart resets the moment from which viewing time is
		// measured.
		base.Invoke("DelayedStart", 2f);
	}

	public void DelayedStart()
	{
		PrizeManager.Instance.StartTimeOnPrize = DateTime.UtcNow;
	}

	public void LoadingScreenClosed()
	{
		Main.Instance.LoadingScreenClosed -= new Main.Event(this.LoadingScreenClosed);
		PrizeManager.Instance.SelectedPrizeChanged += new PrizeManager.PrizeChanged(this.PrizeChanged);
		this.PrizeChanged();
	}

	public void PrizeChanged()
	{
        this.TapbarController.UpdateWithoutAnimation();
		this.FillbarController.PrizeChangeUpdate();
		// Records time for the prize shown before this change, measured from StartTimeOnPrize,
		// which is reset further down.
		if (this.ID != 0)
		{
			PrizeManager.Instance.RecordTimeOnPrize(this.ID, null);
		}
		this.prize = PrizeManager.Instance.GetCurrentPrize();
		if (this.prize == null)
		{
			return;
		}
        if (this.prize.ButtonStatus == ButtonStatus.PendingFulfillment)
        {
			TapButtonController.PlayTapButtonEffect (true);
        } else {
			TapButtonController.PlayTapButtonEffect (false);
		}
		// The image reload and the view mark happen only when a different prize is selected;
		// reselecting the same prize refreshes just the badge and winner details.
		if (this.prize.Id != this.ID)
		{
			this.prize.TimesPrizeViewed = 1;
			this.ID = this.prize.Id;				
			this.ProductImage.texture = ImageManager.Instance.DefaultTexture;

            if (this.prize.ImageKeys != null && this.prize.ImageKeys.Count > 0)
			{
				// The first image key is the source, and its last '/' segment is the file name, so
				// "a/b/c.png" gives "c.png". ID travels with the request so the reply can be
				// matched.
				ImageManager.Instance.GetOnlineImageOrFile(this.prize.ImageKeys.First<string>(),this.prize.ImageKeys.First<string>().Split(new char[]{'/'}).Last<string>(), new ImageManager.ReturnFunction(this.ProductImageReturn), this.ID, true, false,true);

				this.ShouldShowPrizeSpinner = true;
				// Runs through ThreadNinja starting off the main thread; see CheckPrizeDelay.
				Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
			}
			else
			{
				this.ShouldShowPrizeSpinner = false;
				this.DestroySpinner(this.imageSpinner);
			}
		}
		PrizeManager.Instance.StartTimeOnPrize = DateTime.UtcNow;
		// Badge priority is local, then private, then virtual; a prize with none of these hides
		// the badge group.
		if (this.prize.IsLocal)
		{
			this.PrivateLocalGroup.alpha = 1f;
			this.PrivateLocalImage.sprite = this.LocalSprite;
		}
		else if (this.prize.IsPrivate)
		{
			this.PrivateLocalGroup.alpha = 1f;
			this.PrivateLocalImage.sprite = this.PrivateSprite;
		}
		else if (this.prize.IsVirtual)
		{
			this.PrivateLocalGroup.alpha = 1f;
			this.PrivateLocalImage.sprite = this.FlashSprite;
		}
		else
		{
			this.PrivateLocalGroup.alpha = 0f;
		}
		if (this.prize.Status == PrizeStatus.Ended)
		{
			this.avatarGroup.alpha = 1f;
			ImageManager.Instance.GetAvatar(this.prize.WinnerAvatarId,new ImageManager.ReturnFunction(SpriteReturn));
			this.WinnerName.text = this.prize.WinnerName;
		}
		else
		{
			this.avatarGroup.alpha = 0f;
		}
	}


	public void SpriteReturn(Sprite sprite, int id, Texture2D texture){
		// Unity's overloaded comparison is true once the component is destroyed, so avatars
		// arriving after destruction are ignored.
		if(this != null){
			this.WinnerAvatarImage.sprite = sprite;
			PrizeControl.SelectedAvatar = sprite;
		}
	}


	public void ProductImageReturn(Sprite sprite, int id, Texture2D texture)
	{
		this.ShouldShowPrizeSpinner = false;
		this.DestroySpinner(this.imageSpinner);
		// A reply whose id differs from the prize now shown is dropped, so a slow download for an
		// earlier prize cannot overwrite the current image.
		if (texture == null || id != this.ID || texture.Equals("null"))
		{
			return;
		}
		this.ProductImage.texture = texture;
		// Frees assets no longer referenced after the texture swap, such as the previous product
		// texture.
		Resources.UnloadUnusedAssets();
	}

	public void PrizeAreaTapped()
	{
		if (Scroller.CanTap() && !this.PrizeDragHelper.isDragging)
		{
			ModalManager.Instance.SpawnPrizeDetails(PrizeManager.Instance.CurrentlySelectedPrizeID, null, Area.Description);
		}
	}

	public void MilestoneAreaTapped()
	{
		if (Scroller.CanTap() && !this.MilestoneDragHelper.isDragging)
		{
			// Uses the displayed prize; ended prizes do not open the milestone centre.
			Prize prize = PrizeManager.Instance.GetPrize(this.ID);
			if (prize == null)
			{
				return;
			}
			if (prize.Status == PrizeStatus.Ended)
			{
				return;
			}
			ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
			ModalManager.Instance.InstanceModal(ModalTypes.MilestoneCenter, null, null);
		}
	}

	private IEnumerator CheckPrizeDelay(int msDelay)
	{
		// Sleeps a background thread, so the main thread keeps running during the 500 ms wait.
		Thread.Sleep(msDelay);
		yield return Ninja.JumpToUnity;

        // Re-checks the flag because the image may have arrived during the wait; the imageSpinner
        // check avoids stacking a second spinner.
        if (this.ShouldShowPrizeSpinner && this.imageSpinner == null && this.SpinnerCenter != null)
		{
			this.imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
			this.imageSpinner.transform.SetParent(this.SpinnerCenter.transform, false);
			this.imageSpinner.transform.localScale = new Vector3(1f, 1f, 1f);
			this.imageSpinner.transform.localPosition = default(Vector3);
			yield return Ninja.JumpBack;
		}
	}

	private void DestroySpinner(SpinnerRotation spinner)
	{
		if (spinner != null)
		{
			Destroy(spinner.gameObject);
			spinner = null;
		}
	}

	public void OnDestroy()
	{
		// Unsubscribing stops the managers from calling into this destroyed object.
		PrizeManager.Instance.SelectedPrizeChanged -= new PrizeManager.PrizeChanged(this.PrizeChanged);
		Main.Instance.LoadingScreenClosed -= new Main.Event(this.LoadingScreenClosed);
	}
}
