/*
 * Shows a raffle's detail pages in a scroller. Each item instantiates one of PrefabsToUse into
 * PanelForPrefab and fills it with either the raffle description and an optional buy-now button,
 * the sponsor, or, on the recent-prize page, the winner. GetTotalItemsInList picks the raffle and
 * decides how many pages exist. UpdateToNew chooses the page from the position, destroys the
 * previous prefab and builds the new one through CreatePrefab. The buy-now button pays a one-time
 * coin bonus, opens the raffle's URL after a delay and reports the purchase to the API.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Assets.Code.Managers;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Code.Scroller
{
    internal class RaffleDetailsinfoScrollerItem : ScrollerItem
    {
        public Text HeaderText;
        public GameObject SpinnerCenter;
        public Transform PanelForPrefab;
            /// <summary>
            /// UpdateToNew uses index 0 for the description page, 1 for the sponsor page and 2 for
            /// the winner page.
            /// </summary>
            public List<GameObject> PrefabsToUse;
            /// <summary>
            /// The page currently built; kept so the next page change can destroy it.
            /// </summary>
            private GameObject thisPrefab;

            private SpinnerRotation Spinner;
            private bool _shouldShowSpinner;

        private Sprite WinnerAvatarSprite = new Sprite();
        private Raffle raffle;
        private PrizeDetailsPrefab container;

        private bool isRecentTappers;

        private static bool isGettingRecentTappers = false;

        public static List<TopTapper> currentTappers = new List<TopTapper>();
        public static List<TopTapper> topTappers = new List<TopTapper>();

        public static event ReturnFunction TopTappersReturn;

        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            raffle = RecentPrizePage.Instance != null ? RecentPrizePage.Instance.Drawings[RecentPrizePage.SelectedPrize] : RaffleManager.Instance.currentRaffle;
            if (raffle == null)
            {
                return 0;
            }

            // An ended raffle keeps all five prefabs. Otherwise, away from the recent-prize page,
            // the last one is removed from PrefabsToUse itself, so the count drops to 4 and later
            // calls skip the removal.
            if (raffle.Status == RaffleStatus.Ended && PrefabsToUse.Count == 5)
            {
                    return PrefabsToUse.Count;
            }

                  if (RecentPrizePage.Instance == null && PrefabsToUse.Count == 5)
                {
                    PrefabsToUse.Remove(PrefabsToUse[PrefabsToUse.Count-1]);
                }

                return PrefabsToUse.Count;
        }

        public override void UpdateToNew(int pos, int posInItemsList)
        {
            Pos = pos;
            CheckPos();
            PosInItemsList = posInItemsList;
            // Skips rebuilding the same page; since ID starts at 0, position 0 counts as built
            // only once a prefab exists.
            if (ID == Pos && ID != 0 || Pos == 0 && ID == 0 && thisPrefab != null)
            {
                return;
            }
            ID = Pos;

            // raffle is normally already set by GetTotalItemsInList; this fallback also takes the
            // avatar chosen in PrizeControl, while the recent-prize page supplies its own.
            if (RaffleManager.Instance != null && raffle == null)
            {
                raffle = RaffleManager.Instance.currentRaffle;
                WinnerAvatarSprite = PrizeControl.SelectedAvatar;
            }
            else if (RecentPrizePage.Instance != null)
            {
                WinnerAvatarSprite = RecentPrizePage.SelectedAvatar;
            }


            if (raffle == null)
            {
                return;
            }

            // On the recent-prize page, pos 0 and 3 give the winner page, 2 and 4 the description
            // and 1 the sponsor. Elsewhere parity alone decides: even positions show the
            // description, odd ones the sponsor.
            if (pos % 3 == 0 && RecentPrizePage.Instance != null)
            {
                Destroy(thisPrefab);
                container = CreatePrefab(2);
                HeaderText.text = "WINNING TAPPER";
                container.Setup(raffle.WinnerName, "WON ON " + raffle.DrawingUTC.ToLocalTime().ToShortDateString(), string.Empty, string.Empty, null, null, string.Empty, WinnerAvatarSprite);
                container.Image.gameObject.SetActive(false);
                container.Image2.gameObject.SetActive(false);
                container.Image3.gameObject.SetActive(false);
                container.TextBox2.gameObject.SetActive(false);
            }
            else if (Pos % 2 == 0)
            {
                Destroy(thisPrefab);
                container = CreatePrefab(0);
                // Without a buy-now URL the scroll area's lower anchor takes the button's, so the
                // text fills the space of the hidden button.
                if (string.IsNullOrEmpty(raffle.BuyNowUrl) && container.Button1 != null)
                {
                    container.ScrollArea.transform.GetComponent<RectTransform>().anchorMin = container.Button1.transform.GetComponent<RectTransform>().anchorMin;
                    container.Button1.SetActive(false);
                }
                HeaderText.text = raffle.Title.ToUpper();
                // The label falls back to "BUY NOW" when no custom text is set; the bonus amount
                // and its icon appear only while a bonus is pending and a URL exists.
                container.Setup(raffle.Description, string.IsNullOrEmpty(raffle.BuyNowUrl) ? string.Empty : string.IsNullOrEmpty(raffle.BuyNowText) ? "BUY NOW" : raffle.BuyNowText, raffle.HasBuyNowBonus && !string.IsNullOrEmpty(raffle.BuyNowUrl) ? "+" + CurrencyManager.Instance.CoinsEarnedForRaffleMoreInfo : string.Empty, string.Empty, BuyNowButtonClicked);
                container.Image.gameObject.SetActive(raffle.HasBuyNowBonus && !string.IsNullOrEmpty(raffle.BuyNowUrl));
            }
            else if (Pos % 2 != 0)
            {
                Destroy(thisPrefab);
                container = CreatePrefab(1);
                HeaderText.text = "PRIZE SPONSOR";
                container.Setup(raffle.SponserDescription, raffle.SponsorName, string.Empty, string.Empty, null, null, raffle.LogoUrl);
            }
        }

        public override int GetCenter()
        {
            // Returns 4, the last index of the five pages kept on the recent-prize page or for an
            // ended raffle; otherwise 0.
            if (RecentPrizePage.Instance != null)
            {
                return 4;
            }
            raffle = RaffleManager.Instance.currentRaffle;
            if (raffle != null && raffle.Status == RaffleStatus.Ended)
            {
                return 4;
            }

            return 0;
        }

        private PrizeDetailsPrefab CreatePrefab(int index)
        {
            // This local shadows the field, hence the explicit this.thisPrefab assignment below.
            var thisPrefab = Instantiate(PrefabsToUse[index], PrefabsToUse[index].transform.position, PrefabsToUse[index].transform.rotation);
            if (thisPrefab == null)
            {
                return null;
            }
            thisPrefab.transform.SetParent(PanelForPrefab);
            thisPrefab.transform.localScale = new Vector3(1f, 1f);
            thisPrefab.transform.localPosition = new Vector3(0f, 0f);
            thisPrefab.transform.position = new Vector3(0f, 0f);
            var t = thisPrefab.transform.GetComponent<RectTransform>();
            // Zero offsets make the rect match its anchors inside PanelForPrefab, so the page
            // fills the panel.
            t.offsetMax = new Vector3(0f, 0f);
            t.offsetMin = new Vector3(0f, 0f);
            t.anchoredPosition = new Vector3(0f, 0f);

            this.thisPrefab = thisPrefab;
            return thisPrefab.transform.GetComponent<PrizeDetailsPrefab>();
        }

        public void BuyNowButtonClicked()
        {
            // The bonus is paid once: clearing HasBuyNowBonus stops a second click from paying
            // again.
            if (raffle.HasBuyNowBonus)
            {
                Player.Instance.Coins += CurrencyManager.Instance.CoinsEarnedForRaffleMoreInfo;
                raffle.HasBuyNowBonus = false;
                container.TextBox2.text = string.Empty;
                container.Image.gameObject.SetActive(false);
                container.GetComponentInChildren<ParticleSystem>().Play();
            }

            if (raffle.BuyNowUrl != string.Empty)
            {
                // With no URL an error modal appears and the method returns before the BuyNow
                // call, so only clicks that open a site are reported.
                container.StartCoroutine(OpenWebsite());
            }
            else
            {
                ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "This prize is not available for purchase in our system.", "Subtitle");
                return;
            }
            Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.BuyNow, null, new List<object>{raffle.Id, Guid.NewGuid()}));
        }

        public IEnumerator OpenWebsite()
        { // Just so there is time for callback to work
            yield return new WaitForSeconds(1);
            if (raffle != null)
            {
                var url = raffle.BuyNowUrl;
                // Only spaces are encoded; every other character goes to OpenURL as is.
                url = url.Replace(" ", "%20");
                Application.OpenURL(url);
            }
        }

        public IEnumerator CheckDelay(int msDelay)
        {
            // Thread.Sleep blocks whichever thread runs this; Ninja.JumpToUnity moves the rest
            // onto Unity's main thread, where the spinner can be instantiated.
            Thread.Sleep(msDelay);
            yield return Ninja.JumpToUnity;
            if (_shouldShowSpinner && Spinner == null && SpinnerCenter != null)
            {
                Spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                Spinner.transform.SetParent(SpinnerCenter.transform, false);
                Spinner.transform.localScale = new Vector3(1f, 1f);
                Spinner.transform.localPosition = new Vector3();
                yield return Ninja.JumpBack;
            }
        }

        public void DestroySpinner()
        {
            if (Spinner != null)
            {
                Destroy(Spinner.gameObject);
                Spinner = null;
            }
            // Clearing the flag stops a CheckDelay that is still waiting from creating a spinner
            // later.
            _shouldShowSpinner = false;
        }
    }
}
