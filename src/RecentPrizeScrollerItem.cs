/*
 * Fills a scroller row from whichever RecentPrizePage list is non-empty, checked in the order
 * RecentPrizes, MileStones, Drawings, Jackpots. Each Parse method writes the title, winner name,
 * local win date and avatar for the entry at Pos; prizes and drawings also request a product image
 * and remember its URL. For prizes, CheckPrizeDelay shows a spinner only when the image is still
 * missing after 500 ms, and ProductImageReturn removes it. SpawnDetailsModal and
 * GetIndexOfPrefabAt pick the modal and prefab by checking the same lists.
 */
using System;
using System.Collections;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Linq;
using Assets.Code;

/// <summary>
/// RecentPrizeScrollerItem
/// </summary>
public class RecentPrizeScrollerItem : ScrollerItem
{
    #region Variables

    /// <summary>
    /// The Text field to hold the Prize Name
    /// </summary>
    public Text Name;

    /// <summary>
    /// The Text field to hold the date won
    /// </summary>
    public Text WonOnText;

    /// <summary>
    /// The Text field to hold the winner name
    /// </summary>
    public Text WinnerName;

    public Sprite Logo;

    /// <summary>
    /// The Image component for the prize image
    /// </summary>
    public RawImage PrizeImage;

    /// <summary>
    /// The Image component for the users avatar
    /// </summary>
    public Image Avatar;

    /// <summary>
    /// The GameObject to hold the Winner Picture and Text
    /// </summary>
    public CanvasGroup AvatarGroup;

    public GameObject SpinnerCenter;

    private SpinnerRotation imageSpinner;

    /// <summary>
    /// Set when a prize image request starts and cleared when it returns; CheckPrizeDelay reads it
    /// after its delay.
    /// </summary>
    private bool ShouldShowPrizeSpinner;
    /// <summary>
    /// The odd color
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The even color
    /// </summary>
    public Color EvenColor;

    private String url;

    #endregion Variables

    #region Methods

    public override int GetTotalItemsInList(ReturnFunction returnFunc)
    {
        return RecentPrizePage.Instance.Count;
    }
    /// <summary>
    /// Sets up a new recent prize item
    /// </summary>
    /// <param name="pos">The position of the item in space</param>
    public override void UpdateToNew(int pos, int PosInItemsList)
    {
        IndexOfPrefab = -1;
        Pos = pos;
        CheckPos();

        // Only the first non-empty list is used, and Pos indexes into it directly.
        if (RecentPrizePage.Instance.RecentPrizes.Any())
        {
            ParsePrize();

        }
        else if (RecentPrizePage.Instance.MileStones.Any())
        {

            ParseMilestone();

        }
        else if (RecentPrizePage.Instance.Drawings.Any())
        {
           ParseDrawing();
        }
        else if (RecentPrizePage.Instance.Jackpots.Any())
        {
            ParseJackpot();
        }

        // Odd positions get OddColor and even ones EvenColor, e.g. Pos 5 is odd.
        if (Pos % 2 != 0)
        {
            GetComponent<Image>().color = OddColor;
        }
        else
        {
            GetComponent<Image>().color = EvenColor;
        }
    }

    public void ParseDrawing()
    {
        var item = RecentPrizePage.Instance.Drawings[Pos];

        // A row already showing this drawing keeps it; otherwise the default texture replaces the
        // previous row's image until the new one loads.
        if (ID == item.Id) return;
        if (PrizeImage != null) PrizeImage.texture = ImageManager.Instance.DefaultTexture;
        ID = item.Id;

        Name.text = item.Title;
        AvatarGroup.alpha = 1f;
        ImageManager.Instance.GetAvatar(item.WinnerAvatarID, SpriteReturn);
        WinnerName.text = item.WinnerName;
        WonOnText.text = "WON ON " + item.DrawingUTC.ToLocalTime().ToShortDateString();

        // Only the first image key is used; its last URL segment becomes the file name, e.g. a key
        // ending in /item.png gives item.png.
        url = item.ImageKeys.First();
        ImageManager.Instance.GetOnlineImageOrFile(url, url.Split('/').Last(), ProductImageReturn, ID, true, false, true);
    }

    public void ParseMilestone()
    {
        // Unlike drawings and prizes, milestones set no ID and request no image, so the text and
        // avatar are rewritten on every call.
        var item = RecentPrizePage.Instance.MileStones[Pos];

        Name.text = item.PrizeName;
        AvatarGroup.alpha = 1f;
        ImageManager.Instance.GetAvatar(item.WinnerAvatarId, SpriteReturn);
        WinnerName.text = item.WinnerName;
        WonOnText.text = "WON ON " + item.DateWon.ToLocalTime().ToShortDateString();
    }

    public void ParseJackpot()
    {
        var item = RecentPrizePage.Instance.Jackpots[Pos];

        Name.text = item.PrizeName + " COINS";
        AvatarGroup.alpha = 1f;
        ImageManager.Instance.GetAvatar(item.WinnerAvatarId, SpriteReturn);
        WinnerName.text = item.WinnerName;
        WonOnText.text = "WON ON " + item.DateWon.ToLocalTime().ToShortDateString();
    }

    public void ParsePrize()
    {
        // Pos maps through RecentPrizes to a key in Prizes; after CheckPos, with 10 rows a pos of
        // 10 becomes 0.
        var prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.Instance.RecentPrizes[Pos]];

        if (prize.Id == ID) return;
        if (PrizeImage != null) PrizeImage.texture = ImageManager.Instance.DefaultTexture;
        ID = prize.Id;

        // An empty title triggers a second lookup by ID and logs the title before and after.
        if (prize.Title == string.Empty)
        {
            Debug.Log("Prize title is: " + prize.Title);
            prize = RecentPrizePage.Instance.Prizes[ID];
            Debug.Log("Prize title is now: " + prize.Title);
        }

        Name.text = prize.Title;

        // Prizes without image keys keep the default texture and never get a spinner.
        if (prize.ImageKeys != null && prize.ImageKeys.Count > 0)
        {
            ShouldShowPrizeSpinner = true;
            // Runs the delay off the main thread so the wait does not block rendering.
            Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
            url = prize.ImageKeys.First();
            ImageManager.Instance.GetOnlineImageOrFile(url, url.Split('/').Last(), ProductImageReturn, ID, true, false, true);
        }
        AvatarGroup.alpha = 1f;
        ImageManager.Instance.GetAvatar(prize.WinnerAvatarId, SpriteReturn);
        WinnerName.text = prize.WinnerName;
        var date = prize.DateWonUtc;
        WonOnText.text = "WON ON " + date.ToLocalTime().ToShortDateString();
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        // Unity compares a destroyed component equal to null, so avatar replies arriving after the
        // row is gone are dropped.
        if (this == null) return;
        Avatar.sprite = sprite;
    }

    private void ProductImageReturn(Sprite sprite, int id, Texture2D texture)
    {
        DestroySpinner(imageSpinner);
        ShouldShowPrizeSpinner = false;
        // The spinner is removed first, even when the reply is rejected because the row now shows
        // another ID.
        if (PrizeImage == null || texture == null || id != ID)
        {
            LoggingManager.Instance.debugLog("Recent Prize is null: PrizeID: " + id);
            return;
        }
        PrizeImage.texture = texture;
    }

    public override void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft)
    {
        RecentPrizePage.Instance.GetMore(callbackFunction, isLeft);
    }

    public void SpawnDetailsModal()
    {
        RecentPrizePage.SelectedAvatar = Avatar.sprite;
        // Drawings store the list position as the selection and open the raffle modal; milestones
        // and jackpots open nothing; prizes store the prize ID.
        if (RecentPrizePage.Instance.Drawings.Any())
        {
            RecentPrizePage.SelectedPrize = Pos;
            ModalManager.Instance.InstanceModal(ModalTypes.RaffleDetails, null, null);
        }
        else if (RecentPrizePage.Instance.MileStones.Any() || RecentPrizePage.Instance.Jackpots.Any())
        { }
            else
        {
            RecentPrizePage.SelectedPrize = ID;
            ModalManager.Instance.SpawnPrizeDetails(ID, Logo, Area.Recent);
        }
    }

    IEnumerator CheckPrizeDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        // Checked only after the delay and on the Unity thread, so an image arriving within 500 ms
        // never shows a spinner.
        if (ShouldShowPrizeSpinner)
        {
            if (imageSpinner == null)
            {
                if (PrizeImage != null)
                {
                    imageSpinner = Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation))) as SpinnerRotation;
                    imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
                    imageSpinner.transform.localScale = new Vector3(1f, 1f, 1f);
                    imageSpinner.transform.localPosition = new Vector3();
                }
                yield return Ninja.JumpBack;
            }
        }
    }

    public override int GetIndexOfPrefabAt(int i)
    {
        // Returns -1 for drawings, 1 for milestones or jackpots, and for prizes 0 when virtual, 1
        // when a tap-off and -1 otherwise.
        if (RecentPrizePage.Instance.Drawings.Any()) return -1;
        if (RecentPrizePage.Instance.MileStones.Any() || RecentPrizePage.Instance.Jackpots.Any()) return 1;

        if (RecentPrizePage.Instance.RecentPrizes.Count <= i)
        {
            Debug.Log("Index is out of range: " + i);
            return -1;
        }
        var prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.Instance.RecentPrizes[i]];

        if (prize.IsVirtual) return 0;
        if (prize.IsTapOff) return 1;
        return -1;
    }
    private void DestroySpinner(SpinnerRotation spinner)
    {
        // Removes the spinner's whole GameObject and does not touch ShouldShowPrizeSpinner, which
        // ProductImageReturn clears itself.
        if (spinner != null)
        {
            Destroy(spinner.gameObject);
            spinner = null;
        }
    }
    #endregion Methods
}
