/*
 * Fills a scroller row for a virtual recent prize, found by mapping the row position through
 * RecentPrizePage.Instance.RecentPrizes to a key in its Prizes dictionary. Banner textures are
 * reused from CachedTextures, keyed by URL, or requested and cached on arrival, with CheckDelay
 * adding a spinner only if the banner is still missing after 500 ms.
 */
using System;
using System.Collections;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Linq;
using Assets.Code;
using Assets.Code.Scroller;

/// <summary>
/// RecentPrizeScrollerItem
/// </summary>
public class RecenVirtualPrizeScrollerItem : ScrollerItem
{
    #region Variables

    /// <summary>
    /// The Text field to hold the winner name
    /// </summary>
    public Text WinnerName;

    /// <summary>
    /// The Text field to hold the date won
    /// </summary>
    public Text WonOnText;

    /// <summary>
    /// The sprite of the winner avatar
    /// </summary>
    public Sprite Avatar;

    public Sprite Logo;

    /// <summary>
    /// The image holding the background
    /// </summary>
    public RawImage Background;

    /// <summary>
    /// The odd color
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The even color
    /// </summary>
    public Color EvenColor;

    private SpinnerRotation imageSpinner;

    /// <summary>
    /// Set when a banner request starts and cleared when it returns or the spinner is destroyed;
    /// CheckDelay reads it after its delay to decide whether to show a spinner.
    /// </summary>
    private bool ShouldShowSpinner;

    #endregion Variables

    private string url;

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
        IndexOfPrefab = 0;
        Pos = pos;
        CheckPos();

        // Pos is wrapped by CheckPos first, e.g. with 10 rows a pos of -1 becomes 9, and the
        // RecentPrizes entry at that index gives the key into Prizes.
        var prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.Instance.RecentPrizes[Pos]];

        if (prize.Id == ID) return;
        if (ID != 0) { Debug.Log("OLD ID: " + ID + " new ID:" + prize.Id); }
        if (Background == null) return;

        // Alternates row colours by position: Pos 3 is odd and gets OddColor, Pos 4 gets
        // EvenColor.
        if (Pos % 2 != 0)
        {
            Background.color = OddColor;
        }
        else
        {
            Background.color = EvenColor;
        }

        ID = prize.Id;
        ImageManager.Instance.GetAvatar(prize.WinnerAvatarId, SpriteReturn);
        if (prize.FlashPrizeBannerUrl != null)
        {
            url = prize.FlashPrizeBannerUrl;
            if (!RecentPrizePage.Instance.CachedTextures.ContainsKey(url))
            {
                DestroySpinner(imageSpinner);
                ShouldShowSpinner = true;
                // Runs CheckDelay off the main thread so the half-second wait does not block
                // rendering.
                Main.Instance.StartCoroutineAsync(CheckDelay(500));
                // The file name passed is the last URL segment, so a URL ending in /banner.png is
                // stored as banner.png; ID is passed back so the reply can be matched to this row.
                ImageManager.Instance.GetOnlineImageOrFile(url, url.Split('/').Last(), BackgroundImageReturn, ID, true, false, true);
            }
            else
            {
                DestroySpinner(imageSpinner);
                Background.color = Color.white;
                Background.texture = RecentPrizePage.Instance.CachedTextures[url];
            }
        }


        WinnerName.text = prize.WinnerName;
        var date = prize.DateWonUtc;
        WonOnText.text = "WON ON " + date.ToLocalTime().ToShortDateString();
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        // Unity reports a destroyed component as equal to null, so a reply arriving after the row
        // is gone is dropped.
        if (this == null) return;
        Avatar = sprite;
    }

    /// <summary>
    /// Sets the background image.
    /// </summary>
    private void BackgroundImageReturn(Sprite sprite, int id, Texture2D texture)
    {
        DestroySpinner(imageSpinner);
        // The id check drops replies for a prize this row no longer shows because it has been
        // reused for another position.
        if (Background == null || texture == null || id != ID)
        {
            LoggingManager.Instance.debugLog("Recent Prize is null: PrizeID: " + id);
            return;
        }

        if (!RecentPrizePage.Instance.CachedTextures.ContainsKey(url))
        {
            RecentPrizePage.Instance.CachedTextures.Add(url, texture);
        }

        Background.color = Color.white;


        Background.texture = texture;
        ShouldShowSpinner = false;
    }

    public override void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft)
    {
        RecentPrizePage.Instance.GetMore(callbackFunction, isLeft);
    }

    public void SpawnDetailsModal()
    {
        RecentPrizePage.SelectedPrize = ID;
        RecentPrizePage.SelectedAvatar = Avatar;
        ModalManager.Instance.SpawnPrizeDetails(ID, Logo, Area.Recent);
    }

    IEnumerator CheckDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        // Only after the delay, and back on the Unity thread where objects can be created, is the
        // flag checked, so fast loads never show a spinner.
        if (ShouldShowSpinner)
        {
            if (imageSpinner == null)
            {
                if (Background != null)
                {
                    imageSpinner = Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation))) as SpinnerRotation;
                    imageSpinner.transform.SetParent(Background.transform, false);
                    imageSpinner.transform.localScale = new Vector3(1f, 1f, 1f);
                    imageSpinner.transform.localPosition = new Vector3();
                }
                yield return Ninja.JumpBack;
            }
        }
    }

    public override int GetIndexOfPrefabAt(int i)
    {
        if (RecentPrizePage.Instance.RecentPrizes.Count <= i)
        {
            Debug.Log("Index is out of range: " + i);
            return -1;
        }
        int id = RecentPrizePage.Instance.RecentPrizes[i];

        if (!RecentPrizePage.Instance.Prizes.ContainsKey(id))
        {
            Debug.Log("ID: " + id + " PrizesListCount: " + RecentPrizePage.Instance.Prizes);
            return -1;
        }
        var prize = RecentPrizePage.Instance.Prizes[id];


        // Returns 0 for virtual prizes and -1 for out-of-range indices, unknown keys and
        // non-virtual prizes.
        if (prize.IsVirtual) return 0;
        return -1;
    }

    private void DestroySpinner(SpinnerRotation spinner)
    {
        // Clearing the flag stops a pending CheckDelay from adding a spinner afterwards.
        ShouldShowSpinner = false;
        if (spinner != null)
        {
            Destroy(spinner.gameObject);
            spinner = null;
        }
    }

    public void OnDestroy()
    {
        DestroySpinner(imageSpinner);
    }

    #endregion Methods
}
