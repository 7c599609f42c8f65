/*
 * Builds the prize detail panels that scroll sideways. Position 0 is the description and buy-now
 * panel, 1 the sponsor, 2 top tappers, 3 recent tappers and 4 the winning tapper. The prize comes
 * from the recent-prize page when it exists, otherwise from the prize manager. Panel objects are
 * cached per position in a static dictionary: a free cached object is reused, and a busy one is
 * copied and later destroyed. Tapper data is fetched once into static lists shared by all
 * instances. These are cleared only when the last instance is destroyed, which countOfThese tracks
 * through Awake and OnDestroy.
 */
namespace Assets.Code.Scroller
{
    using Assets.Code.Managers;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ThreadNinja;
    using UnityEngine;
    using UnityEngine.UI;

    internal class PrizeDetailsInfoScrollerItem : ScrollerItem
    {
        public Text HeaderText;
        public GameObject SpinnerCenter;
        public Transform PanelForPrefab;
        public List<GameObject> PrefabsToUse;

        private GameObject thisPrefab;
        private SpinnerRotation Spinner;
        private bool _shouldShowSpinner;

        private Prize prize;

        private CachedGameObject thisCachedItem;
        private PrizeDetailsPrefab container;

        private bool isRecentTappers;
        private bool isCopy;
        private Sprite WinnerAvatarSprite = new Sprite();

        public static int countOfThese = 0;

        public void Awake()
        {
            countOfThese++;
        }

        /// <summary>
        /// Keyed by panel position; each entry holds one reusable panel object and whether an item
        /// is currently using it.
        /// </summary>
        public static Dictionary<int, CachedGameObject> cachedPrefabs = new Dictionary<int, CachedGameObject>();

        /// <summary>
        /// True while a tapper request is in flight, so later callers subscribe to TopTappersReturn
        /// instead of sending a second request.
        /// </summary>
        private static bool isGettingRecentTappers = false;
        public static List<TopTapper> currentTappers = new List<TopTapper>();
        public static List<TopTapper> topTappers = new List<TopTapper>();

        public static event ReturnFunction TopTappersReturn;

        /// <summary>
        /// Gets count of prize detail panels
        /// </summary>
        /// <param name="returnFunc"></param>
        /// <returns>count of prize detail panels</returns>
        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            if (RecentPrizePage.Instance == null)
                prize = PrizeManager.Instance.GetCurrentPrize();
            else if (RecentPrizePage.Instance.Prizes.ContainsKey(RecentPrizePage.SelectedPrize))
            {
                prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.SelectedPrize];
            }

            if (prize == null)
            {
                return 0;
            }

            if (prize.Status == PrizeStatus.Ended && PrefabsToUse.Count == 5)
                return PrefabsToUse.Count;

            // Trims PrefabsToUse in place, so this runs only once; later calls see fewer than 5
            // and skip it. The winning-tapper panel is dropped first, 5 to 4. A tap-off prize with
            // Id -100 also loses the last two, leaving description and sponsor. Any other tap-off
            // prize loses index 2, top tappers, leaving description, sponsor and recent tappers.
            if (RecentPrizePage.Instance == null && PrefabsToUse.Count == 5)
            {
                PrefabsToUse.Remove(PrefabsToUse[PrefabsToUse.Count - 1]);
                if (prize.IsTapOff && prize.Id == -100)
                {
                    PrefabsToUse.Remove(PrefabsToUse[PrefabsToUse.Count - 1]);
                    PrefabsToUse.Remove(PrefabsToUse[PrefabsToUse.Count - 1]);
                }
                else if (prize.IsTapOff)
                    PrefabsToUse.Remove(PrefabsToUse[PrefabsToUse.Count - 2]);
            }
            return PrefabsToUse.Count;
        }

        /// <summary>
        /// Sets item in list
        /// </summary>
        /// <param name="pos"> given position</param>
        /// <param name="posInItemsList"> postition in total list</param>
        public override void UpdateToNew(int pos, int posInItemsList)
        {
            Pos = pos;

            CheckPos();
            PosInItemsList = posInItemsList;

            // Skips a rebuild when this item already shows the position. At position 0 an ID of 0
            // also needs a built prefab, since the ID alone does not show that content was built.
            if (ID == Pos && ID != 0 || (Pos ==0 && ID == 0 && thisPrefab != null))
                return;
            ID = Pos;

            if (PrefabsToUse.Count > Pos)
            {
                if (thisPrefab != null)
                {
                    thisPrefab.SetActive(false);
                }

                // A copied panel is owned only by this item and is destroyed. A cached one is
                // marked free so another item can take it.
                if (isCopy)
                {
                    Destroy(thisPrefab);
                    isCopy = false;
                }
                else if (thisCachedItem != null)
                {
                    thisCachedItem.IsInUse = false;
                    thisCachedItem = null;
                }

                bool wasCached;
                container = CreatePrefab(out wasCached);

                if (RecentPrizePage.Instance == null)
                {
                    prize = PrizeManager.Instance.GetCurrentPrize();
                    WinnerAvatarSprite = PrizeControl.SelectedAvatar;
                }
                else if (RecentPrizePage.Instance.Prizes.ContainsKey(RecentPrizePage.SelectedPrize))
                {
                    prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.SelectedPrize];
                    WinnerAvatarSprite = RecentPrizePage.SelectedAvatar;
                }
                else
                {
                    return;
                }

                if (prize == null)
                {
                    return;
                }

                // After the tap-off trim, list index 2 holds the recent-tappers prefab.
                // CreatePrefab has already built from PrefabsToUse[2], and Pos is raised to 3 only
                // so the recent-tappers setup runs. It is lowered back at the end.
                if (prize.IsTapOff && Pos == 2)
                    Pos++;

                if (Pos == 0)
                {
                    // With no buy URL, the scroll area takes the button's bottom anchor so it
                    // covers the space of the hidden button.
                    if (string.IsNullOrEmpty(prize.BuyNowUrl) && container.Button1 != null)
                    {
                        container.ScrollArea.transform.GetComponent<RectTransform>().anchorMin = container.Button1.transform.GetComponent<RectTransform>().anchorMin;
                        container.Button1.SetActive(false);
                    }

                    HeaderText.text = prize.Title.ToUpper();
                    // The button label falls back to "BUY NOW" when BuyNowText is empty. The bonus
                    // text, e.g. "+" followed by CoinsEarnedForBuyBtn, and its image appear only
                    // when the prize has a bonus and a buy URL.
                    container.Setup(prize.Description, 
                        string.IsNullOrEmpty(prize.BuyNowUrl) ? string.Empty : (string.IsNullOrEmpty(prize.BuyNowText) ? "BUY NOW" : prize.BuyNowText),
                        prize.HasBuyNowBonus && !string.IsNullOrEmpty(prize.BuyNowUrl) ? "+" + CurrencyManager.Instance.CoinsEarnedForBuyBtn : string.Empty,
                         string.Empty, BuyNowButtonClicked, null,
                        string.Empty, null, false);

                    container.Image.gameObject.SetActive(prize.HasBuyNowBonus && !string.IsNullOrEmpty(prize.BuyNowUrl));
                }
                else if (Pos == 1)
                {
                    HeaderText.text = "PRIZE SPONSOR";
                    container.Setup(prize.SponserDescription, prize.SponsorName, string.Empty, string.Empty, null, null, prize.LogoUrl, null, true);
                }
                else if (Pos == 2)
                {
                    // wasCached is true when a cache entry already existed for this position,
                    // whether it was reused or copied. Only a freshly built panel starts a tapper
                    // fetch.
                    if (!wasCached)
                        GetRecentTappers(prize.Id);
                    HeaderText.text = "TOP TAPPERS";
                    isRecentTappers = false;
                }
                else if (Pos == 3)
                {
                    if (!wasCached)
                        GetRecentTappers(prize.Id);
                    HeaderText.text = "RECENT TAPPERS";
                    isRecentTappers = true;
                }
                else if (Pos == 4 && !wasCached)
                {
                    HeaderText.text = "WINNING TAPPER";
                    var boost = BoostManager.Instance.getBoost(prize.WinnerBoostId);
                    container.Setup(prize.WinnerName, "WON ON " + prize.DateWonUtc.ToLocalTime().ToShortDateString(),
                        boost == null ? string.Empty : boost.DisplayName + " BOOST",
                        "USING " + prize.WinnerTapsUsed + " TAPS", null, null, string.Empty, WinnerAvatarSprite, false);

                    if (boost != null)
                    {
                        container.ImageReturn(boost.BoostBackground, 0, null);
                        container.ImageReturn2(boost.BoostIcon, 0, null);
                    }
                    else
                    {
                        container.Image.gameObject.SetActive(false);
                        container.Image2.gameObject.SetActive(false);
                        container.Image3.gameObject.SetActive(false);
                        container.TextBox2.gameObject.SetActive(false);
                    }
                }

                if(prize.IsTapOff && Pos ==3)
                    Pos--;
            }
        }

        /// <summary>
        /// The starting panel is 4, the winning tapper, on the recent-prize page or for an ended
        /// prize, and otherwise 0.
        /// </summary>
        public override int GetCenter()
        {
            if (RecentPrizePage.Instance != null)
                return 4;

            return prize == null || prize.Status != PrizeStatus.Ended ? 0 : 4;
        }

        /// <summary>
        /// Returns a panel for Pos and sets wasCached, isCopy and thisCachedItem to match. A free
        /// cache entry is claimed. A busy one is cloned. With no entry, or one whose object is
        /// gone, the prefab from PrefabsToUse[Pos] is instantiated, and Pos must be below its
        /// count.
        /// </summary>
        private PrizeDetailsPrefab CreatePrefab(out bool wasCached)
        {
            GameObject newPrefab = null;
            wasCached = false;
            if (cachedPrefabs.ContainsKey(Pos) && cachedPrefabs[Pos] != null)
            {
                var cached = cachedPrefabs[Pos];
                wasCached = true;
                if (cached.IsInUse == false)
                {
                    newPrefab = cached.ThisGameObject;
                    thisCachedItem = cached;
                    cached.IsInUse = true;
                }
                else if (cached.ThisGameObject != null)
                {
                    newPrefab = Instantiate(cached.ThisGameObject);
                    isCopy = true;
                }
            }

            if (newPrefab == null)
            {
                wasCached = false;
                newPrefab = Instantiate(PrefabsToUse[Pos], PrefabsToUse[Pos].transform.position, PrefabsToUse[Pos].transform.rotation);
            }

            if (newPrefab == null)
            {
                return null;
            }

            // Reparents the panel and zeroes its offsets so its edges sit exactly on its anchors
            // inside PanelForPrefab.
            newPrefab.SetActive(true);
            newPrefab.transform.SetParent(PanelForPrefab);
            newPrefab.transform.localScale = new Vector3(1f, 1f, 1f);
            newPrefab.transform.localPosition = new Vector3(0f, 0f, 0f);
            newPrefab.transform.position = new Vector3(0f, 0f, 0f);

            var rect = newPrefab.transform.GetComponent<RectTransform>();
            rect.offsetMax = new Vector3(0f, 0f, 0f);
            rect.offsetMin = new Vector3(0f, 0f, 0f);
            rect.anchoredPosition = new Vector3(0f, 0f, 0f);

            thisPrefab = newPrefab;

            // A new entry starts in use, since this item holds it. An entry whose object was
            // destroyed is refilled with the new instance.
            var found = cachedPrefabs.ContainsKey(Pos);
            if (found == false)
            {
                thisCachedItem = new CachedGameObject(newPrefab);
                cachedPrefabs.Add(Pos, thisCachedItem);
            }
            else if (cachedPrefabs[Pos] == null || cachedPrefabs[Pos].ThisGameObject == null)
            {
                cachedPrefabs[Pos].ThisGameObject = newPrefab;
                cachedPrefabs[Pos].IsInUse = true;
            }

            return newPrefab.transform.GetComponent<PrizeDetailsPrefab>();
        }

        /// <summary>
        /// The static lists are not keyed by prize ID, so once filled they are reused for any ID
        /// until the last instance is destroyed. The spinner is only scheduled; it appears if the
        /// data has not arrived within 250 ms.
        /// </summary>
        public void GetRecentTappers(int id)
        {
            if (isGettingRecentTappers || currentTappers.Count > 0 || topTappers.Count > 0)
            {
                if (isGettingRecentTappers)
                    TopTappersReturn += TopTappersDataReturn;
                else
                    TopTappersDataReturn();
                return;
            }

            TopTappersReturn += TopTappersDataReturn;
            _shouldShowSpinner = true;
            Main.Instance.StartCoroutineAsync(CheckDelay(250));

            isGettingRecentTappers = true;
            Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(
                APIManager.URLs.PrizeTaps, RecentTappersReturn, new List<object> { id }));
        }

        /// <summary>
        /// Results are appended to the shared lists and subscribers are notified before the
        /// in-flight flag clears. If parsing gives null, only the flag and spinner are reset and
        /// subscribers are not called.
        /// </summary>
        public void RecentTappersReturn(string data)
        {
            var json = SimpleJSON.JSONNode.Parse(data);

            if (json == null)
            {
                isGettingRecentTappers = false;
                DestroySpinner();
                return;
            }

            var currentTaps = json["CurrentTappers"].AsArray;
            var topTaps = json["TopTappers"].AsArray;

            foreach (SimpleJSON.JSONNode item in currentTaps)
            {
                currentTappers.Add(new TopTapper(item, true));
            }

            foreach (SimpleJSON.JSONNode item in topTaps)
            {
                topTappers.Add(new TopTapper(item, false));
            }

            if (TopTappersReturn != null)
                TopTappersReturn();

            isGettingRecentTappers = false;
        }

        /// <summary>
        /// Shows the scroll area only when the list for this panel, recent or top, has entries. It
        /// then has the child avatar scroller build its rows.
        /// </summary>
        public void TopTappersDataReturn()
        {
            DestroySpinner();

            if (container == null)
                return;

            if (currentTappers.Count != 0 && isRecentTappers)
            {
                container.ScrollArea.SetActive(true);
            }
            else if (topTappers.Count != 0 && isRecentTappers == false)
            {
                container.ScrollArea.SetActive(true);
            }

            var scroller = GetComponentInChildren<AvatarScroller>();
            if (scroller == null)
                return;

            scroller.SetupScroller();
        }

        /// <summary>
        /// The bonus coins are granted once, because HasBuyNowBonus is cleared at once. The
        /// purchase is reported to the API with the prize ID and a new Guid only when a URL is
        /// being opened.
        /// </summary>
        public void BuyNowButtonClicked()
        {
            if (prize.HasBuyNowBonus)
            {
                Player.Instance.Coins += CurrencyManager.Instance.CoinsEarnedForBuyBtn;
                prize.HasBuyNowBonus = false;
                container.TextBox2.text = string.Empty;
                container.Image.gameObject.SetActive(false);
                container.GetComponentInChildren<ParticleSystem>().Play();
            }

            if (prize.BuyNowUrl != string.Empty)
                container.StartCoroutine(OpenWebsite());
            else
                return;

            Main.Instance.StartCoroutine(
                APIManager.Instance.MakeAPICall(APIManager.URLs.PrizeBuyNow, null, new List<object> { prize.Id, Guid.NewGuid() })
            );
        }

        /// <summary>
        /// Waits one second, letting the bonus particles play, before leaving the app. Spaces in
        /// the URL are encoded, e.g. "a b" becomes "a%20b".
        /// </summary>
        public IEnumerator OpenWebsite()
        {
            yield return new WaitForSeconds(1f);
            if (prize != null)
            {
                var url = prize.BuyNowUrl.Replace(" ", "%20");
                Application.OpenURL(url);
            }
        }

        /// <summary>
        /// Each instance removes its own handler. Only the last instance resets the shared tapper
        /// lists, request flag and panel cache.
        /// </summary>
        public void OnDestroy()
        {
            countOfThese--;
            TopTappersReturn -= TopTappersDataReturn;
            if (countOfThese == 0)
            {
                isGettingRecentTappers = false;
                currentTappers.Clear();
                topTappers.Clear();
                cachedPrefabs.Clear();
            }
        }

        /// <summary>
        /// Started with StartCoroutineAsync, so the sleep runs off the main thread. JumpToUnity
        /// moves back to the main thread before the spinner is created. The spinner appears only if
        /// no result has cleared _shouldShowSpinner meanwhile.
        /// </summary>
        public IEnumerator CheckDelay(int msDelay)
        {
            System.Threading.Thread.Sleep(msDelay);
            yield return Ninja.JumpToUnity;
            if (_shouldShowSpinner && Spinner == null && SpinnerCenter != null)
            {
                Spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                Spinner.transform.SetParent(SpinnerCenter.transform, false);
                Spinner.transform.localScale = new Vector3(1f, 1f, 1f);
                Spinner.transform.localPosition = new Vector3();
                yield return Ninja.JumpBack;
            }
        }

        /// <summary>
        /// Clearing the flag also stops a pending CheckDelay from creating a spinner after the data
        /// has arrived.
        /// </summary>
        public void DestroySpinner()
        {
            if (Spinner != null)
            {
                Destroy(Spinner.gameObject);
                Spinner = null;
            }
            _shouldShowSpinner = false;
        }
    }


    /// <summary>
    /// Holds one panel object per cache entry. IsInUse starts true because the item that creates
    /// the entry is already using it.
    /// </summary>
    public class CachedGameObject
    {
        public GameObject ThisGameObject;
        public bool IsInUse;

        public CachedGameObject(GameObject thisGameObj)
        {
            ThisGameObject = thisGameObj;
            IsInUse = true;
        }
    }
}
