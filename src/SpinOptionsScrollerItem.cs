/*
 * Renders one row of an earn-spins carousel and handles taps on it. The row's option string comes
 * from the player's list of earn-spin options at the row's position, and it decides which of seven
 * icon groups is shown (by CanvasGroup alpha) and which labels are written. UpdateToNew rebinds a
 * recycled row: it drops the previous player-event subscriptions, fills the labels, and subscribes
 * again for the four options that show a remaining count. ClickMe ignores drags and taps while the
 * wheel spins. It then shows a daily-limit modal, plays an ad, opens a share or purchase flow, or
 * asks the server for a payout check. Server-bound paths call StartSpinner, and each response
 * handler calls DestroySpinner before reading the result. The shared shouldShowSpinner flag lets a
 * fast response stop the delayed spinner from ever appearing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code.Managers;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;

public class SpinOptionsScrollerItem : ScrollerItem
{
    public Text EarnType;
    public Text SpinsEarned;

    /// <summary>
    /// Remaining-count labels, refreshed by the Update*Count handlers while this row is subscribed
    /// to the matching Player event.
    /// </summary>
    public Text VideoCount;
    public Text PuzzleCount;
    public Text ShareCount;
    public Text BrickTapperCount;

    /// <summary>
    /// Each image carries a CanvasGroup that Awake caches; the code changes only its alpha, so a
    /// hidden group keeps all its other CanvasGroup settings.
    /// </summary>
    public Image OfferImage;
    public Image PuzzleImage;
    public Image BuyImage;
    public Image BuyBigImage;
    public Image WatchImage;
    public Image ShareImage;
    public Image BrickTapperImage;

    public Button thisButton;

    /// <summary>
    /// Both may be replaced in Awake by the SpinCenter modal's objects; the spinner code checks
    /// each for null before use.
    /// </summary>
    public GameObject LoadSpinner;
    public GameObject Blocker;

    /// <summary>
    /// Read once in Awake and indexed by Pos; GetCenter reads Player.Instance.EarnSpinOptions again
    /// instead of using this field.
    /// </summary>
    private List<string> options;
    /// <summary>
    /// Set only when the row binds to a counter option (video, share, puzzle, brick tapper). It is
    /// kept so those event handlers can be removed on rebind and destroy, and the daily-limit
    /// purchase methods read and write coins and plays through it.
    /// </summary>
    private Player player;
    private SpinnerRotation _spinner;
    /// <summary>
    /// Option string for the current position; ClickMe branches on it, so it must match one of the
    /// exact strings tested in UpdateToNew.
    /// </summary>
    private string typeName;
    /// <summary>
    /// Set true just before a request and cleared by DestroySpinner; CheckDelay reads it after its
    /// delay, so a response arriving within that delay means no spinner is shown.
    /// </summary>
    private bool shouldShowSpinner;

    private CanvasGroup offerGroup;
    private CanvasGroup puzzleGroup;
    private CanvasGroup breakoutGroup;
    private CanvasGroup buyGroup;
    private CanvasGroup buyBigGroup;
    private CanvasGroup watchGroup;
    private CanvasGroup shareGroup;

    /// <summary>
    /// Caches the seven CanvasGroups once so each rebind only flips alphas instead of looking
    /// components up again.
    /// </summary>
    public void Awake()
    {
        options = Player.Instance.EarnSpinOptions;

        offerGroup = OfferImage.GetComponent<CanvasGroup>();
        puzzleGroup = PuzzleImage.GetComponent<CanvasGroup>();
        breakoutGroup = BrickTapperImage.GetComponent<CanvasGroup>();
        buyGroup = BuyImage.GetComponent<CanvasGroup>();
        buyBigGroup = BuyBigImage.GetComponent<CanvasGroup>();
        watchGroup = WatchImage.GetComponent<CanvasGroup>();
        shareGroup = ShareImage.GetComponent<CanvasGroup>();

        // When the SpinCenter modal is open, its spinner centre and background replace the
        // inspector-assigned LoadSpinner and Blocker, so the loading spinner appears inside that
        // modal.
        if (ModalManager.Instance.ModalExistsOnScreen(ModalTypes.SpinCenter))
        {
            LoadSpinner = ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter).GetComponent<SpinCenter>().SpinnerCenter;
            Blocker = ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter).GetComponent<SpinCenter>().SpinnerBackground;
        }
    }

    /// <summary>
    /// The carousel length is just the option count; returnFunc is not used.
    /// </summary>
    public override int GetTotalItemsInList(ReturnFunction returnFunc)
    {
        return options.Count;
    }

    /// <summary>
    /// Binds this recycled row to position pos, rewriting the labels, the visible icon group and
    /// the event subscriptions for that option.
    /// </summary>
    public override void UpdateToNew(int pos, int PosInItemsList)
    {
        Pos = pos;
        CheckPos();

        // Every rebind routes the button to ClickMe, which branches on the typeName set below.
        ButtonClick = ClickMe;

        typeName = options[Pos];

        // Removes all four handlers from the previously bound player so a recycled row stops
        // updating labels for its old option. player is not cleared, so repeated rebinds may
        // remove handlers that were never added.
        if (player != null)
        {
            player.UpdateVideoCount -= UpdateVideoCount;
            player.UpdatePuzzleCount -= UpdatePuzzleCount;
            player.UpdateBrickTapperCount -= UpdateBrickTapperCount;
            player.UpdateShareCount -= UpdateShareCount;
        }

        // For a position outside the list, the method returns here and the labels and alphas keep
        // their previous binding's values.
        if (Pos < 0 || Pos > options.Count - 1)
        {
            return;
        }

        // Each branch sets all seven alphas, leaving exactly one group visible. An option string
        // matching no branch leaves the previous binding's labels and alphas in place.
        if (typeName == "Offers")
        {
            EarnType.text = "OFFERS";
            SpinsEarned.text = "EARN SPINS";
            offerGroup.alpha = 1;
            puzzleGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyGroup.alpha = 0;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 0;
            shareGroup.alpha = 0;
        }
        else if (typeName == "BuySpinsOne")
        {
            // The first in-app bag drives this row and the second drives BuySpinsTwo. With a null
            // or too-short list the text labels are not rewritten and keep their old text, though
            // the icon still switches.
            List<int> spinBags = StoreManager.Instance.getInAppList();
            if (spinBags != null && spinBags.Count > 0)
            {
                InAppStoreItem spinBag = StoreManager.Instance.getInAppItem(spinBags[0]);
                // If the bag reports a dollar amount of 4.99 and 500 spins, the labels read "$4.99
                // BUY SPINS" and "+500 SPINS".
                EarnType.text = "$" + spinBag.getDollarAmount() + " BUY SPINS";
                SpinsEarned.text = "+" + spinBag.getSpinAmount() + " SPINS";
            }
            
            offerGroup.alpha = 0;
            puzzleGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyGroup.alpha = 1;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 0;
            shareGroup.alpha = 0;
        }
        else if (typeName == "BuySpinsTwo")
        {
            List<int> spinBags = StoreManager.Instance.getInAppList();
            if (spinBags != null && spinBags.Count > 1)
            {
                InAppStoreItem spinBag = StoreManager.Instance.getInAppItem(spinBags[1]);
                EarnType.text = "$" + spinBag.getDollarAmount() + " BUY SPINS";
                SpinsEarned.text = "+" + spinBag.getSpinAmount() + " SPINS";
            }

            offerGroup.alpha = 0;
            puzzleGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyGroup.alpha = 0;
            buyBigGroup.alpha = 1;
            watchGroup.alpha = 0;
            shareGroup.alpha = 0;
        }
        else if (typeName == "WatchVideo")
        {
            EarnType.text = "WATCH VIDEO";
            // The unit is always the singular "SPIN", whatever amount CurrencyManager reports.
            SpinsEarned.text = "+" + CurrencyManager.Instance.SpinsForWatchingVideo + " SPIN";
            
            player = Player.Instance;
            offerGroup.alpha = 0;
            puzzleGroup.alpha = 0;
            buyGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 1;
            shareGroup.alpha = 0;
            VideoCount.text = Player.Instance.Videos.ToString();
            // Subscribing keeps VideoCount in step with the player's video count while this row
            // shows WatchVideo.
            player.UpdateVideoCount += UpdateVideoCount;
        }
        else if (typeName == "Share")
        {
            EarnType.text = "SHARE";
            SpinsEarned.text = "+" + CurrencyManager.Instance.SpinsForSharingPrize + " SPINS";
            offerGroup.alpha = 0;
            puzzleGroup.alpha = 0;
            buyGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 0;
            shareGroup.alpha = 1;
            player = Player.Instance;
            ShareCount.text = Player.Instance.Shares.ToString();
            player.UpdateShareCount += UpdateShareCount;
        }
        else if (typeName == "PlayPuzzle")
        {
            EarnType.text = "PLAY PUZZLE";
            SpinsEarned.text = "UP TO +" + CurrencyManager.Instance.SpinsForMinigame + " SPINS";
            offerGroup.alpha = 0;
            puzzleGroup.alpha = 1;
            buyGroup.alpha = 0;
            breakoutGroup.alpha = 0;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 0;
            shareGroup.alpha = 0;
            player = Player.Instance;

            // The label is written only when the count is above zero, so at zero it keeps whatever
            // text it already held.
            if (player.Puzzles > 0)
                PuzzleCount.text = Player.Instance.Puzzles.ToString();

            player.UpdatePuzzleCount += UpdatePuzzleCount;
        }
        else if (typeName == "PlayBreakout")
        {
            EarnType.text = "PLAY BRICK TAPPER";
            SpinsEarned.text = "UP TO +" + CurrencyManager.Instance.SpinsForMinigame + " SPINS";
            offerGroup.alpha = 0;
            puzzleGroup.alpha = 0;
            buyGroup.alpha = 0;
            breakoutGroup.alpha = 1;
            buyBigGroup.alpha = 0;
            watchGroup.alpha = 0;
            shareGroup.alpha = 0;
            player = Player.Instance;

            if (player.BrickTappers > 0)
                BrickTapperCount.text = Player.Instance.BrickTappers.ToString();

            player.UpdateBrickTapperCount += UpdateBrickTapperCount;
        }
    }

    /// <summary>
    /// The count handlers read Player.Instance rather than the stored player field.
    /// </summary>
    public void UpdateVideoCount()
    {
        VideoCount.text = Player.Instance.Videos.ToString();
    }

    public void UpdatePuzzleCount()
    {
        PuzzleCount.text = Player.Instance.Puzzles.ToString();
    }

    public void UpdateBrickTapperCount()
    {
        BrickTapperCount.text = Player.Instance.BrickTappers.ToString();
    }

    public void UpdateShareCount()
    {
        ShareCount.text = Player.Instance.Shares.ToString();
    }

    /// <summary>
    /// Picks which option the carousel should centre on. It normally picks the WatchVideo index
    /// (FindIndex gives -1 if absent). When EarnedSpins exceeds 20, it instead returns a uniformly
    /// random index in [0, count); for example, 21 earned spins with 7 options gives any of 0 to 6.
    /// A new System.Random is made on each call.
    /// </summary>
    public override int GetCenter()
    {
        int found = options.FindIndex(x => x == "WatchVideo");

        if (Player.Instance.EarnedSpins > 20)
        {
            // Chance to show BuyMore
            
            var random = new System.Random();
            int index = random.Next(Player.Instance.EarnSpinOptions.Count);
            
            return index;
        }

        return found;
    }

    /// <summary>
    /// Unsubscribes so Player events no longer call into this destroyed row.
    /// </summary>
    public void OnDestroy()
    {
        if (player != null)
        {
            player.UpdatePuzzleCount -= UpdatePuzzleCount;
            player.UpdateVideoCount -= UpdateVideoCount;
            player.UpdateBrickTapperCount -= UpdateBrickTapperCount;
            player.UpdateShareCount -= UpdateShareCount;
        }
    }

    public void ClickMe(string data)
    {
        // A tap that ends a drag of the carousel is not treated as a choice.
        if (isDragging)
            return;

        // While the wheel is spinning, every option is blocked and only an error modal is shown.
        if (SpinWheelManager.Instance.IsSpinning)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You have too much to lose to leave now. Your wheel is spinning.", "Subtitle");
            return;
        }

        LoggingManager.Instance.debugLog("Clicked " + typeName);

        if (typeName == "WatchVideo") {

            LoggingManager.Instance.debugLog("Video Count " + Player.Instance.Videos);

            // Only a count of exactly zero is treated as the daily limit; any other value plays an
            // ad.
            if (Player.Instance.Videos == 0)
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.ErrorOneLine,
                    "You have reached your daily limit, which will reset in " + UtilityFunctions.TimeTillMidnightAZ() + ".",
                    "Subtitle");

                // SetText targets the modal element by name, here replacing the title of the
                // one-line error modal.
                modal.SetText("DAILY LIMIT", "Title");
            }
            else
            {
                AdManager.Instance.PlayAd();
            }
        }
        else if (typeName == "PlayPuzzle")
        {
            // The puzzle limit uses the two-line modal, whose button offers to buy another play
            // for coins through GetMoreDailyLimitPuzzle.
            if (Player.Instance.Puzzles == 0)
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.ErrorTwoLine,
                    "You have reached your daily limit, which will reset in " + UtilityFunctions.TimeTillMidnightAZ() + ".",
                    "Subtitle");

                modal.SetText("DAILY LIMIT", "Title");
                modal.SetText("PLAY FOR " + UtilityFunctions.AddCommas(CurrencyManager.Instance.MiniGameDailyCost) + " COINS", "ButtonText");

                modal.PositiveCallback = GetMoreDailyLimitPuzzle;
            }
            else
            {
                // The flag must be set before StartSpinner, because CheckDelay reads it later to
                // decide whether to show the spinner. The payout check sends 0 on this path and 1
                // on the brick tapper path.
                shouldShowSpinner = true;
                StartSpinner();
                
                // See how many spins you have until they are paid
                StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameCheckPayout, ReturnSlideGame, new List<object> {
                    0
                }));
            }
        }
        else if (typeName == "PlayBreakout")
        {
            if (Player.Instance.BrickTappers == 0)
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.ErrorTwoLine,
                    "You have reached your daily limit, which will reset in " + UtilityFunctions.TimeTillMidnightAZ() + ".",
                    "Subtitle");

                modal.SetText("DAILY LIMIT", "Title");
                modal.SetText("PLAY FOR " + UtilityFunctions.AddCommas(CurrencyManager.Instance.MiniGameDailyCost) + " COINS", "ButtonText");

                modal.PositiveCallback = GetMoreDailyLimitBrickTapper;
            }
            else
            {
                shouldShowSpinner = true;
                StartSpinner();
                // See how many spins you have until they are paid
                StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameCheckPayout, ReturnBrickTapperGame, new List<object> {
                    1
                }));
            }
        }
        else if (typeName == "Share")
        {
            if (Player.Instance.Shares == 0)
            {
                // When we dont have shares
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.ErrorOneLine,
                    "You have reached your daily limit, which will reset in " + UtilityFunctions.TimeTillMidnightAZ() + ".",
                    "Subtitle");

                modal.SetText("DAILY LIMIT", "Title");
            }
            else
            {
                // Sharing warns first if the player has taps and any prize has an active boost
                // with id 2, 5 or 7. Confirming the warning opens the share modal through
                // SharePrize.
                if (Player.Instance.Taps > 0 && PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
                {
                    var modal = ModalManager.Instance.InstanceModal(
                        ModalTypes.YesNoModal,
                        "Your AUTO TAP Boost will be interrupted.",
                        "Subtitle");

                    modal.PositiveCallback = SharePrize;
                }
                else
                {
                    ModalManager.Instance.InstanceModal(ModalTypes.SharePrize);
                }
            }
        }
        else if (typeName == "Offers")
        {
            if (Player.Instance.Taps > 0 && PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.YesNoModal,
                    "Your AUTO TAP Boost will be interrupted.",
                    "Subtitle");

                modal.PositiveCallback = GotoOfferwall;
            }
            else
            {
                // CheckCanExitApp receives the action to continue with; when it returns false the
                // click stops here, otherwise the action runs at once.
                if (!AdManager.CheckCanExitApp(ShowOffers))
                {
                    return;
                }

                ShowOffers(string.Empty);
            }
        }
        else if (typeName == "BuySpinsOne")
        {
            if (Player.Instance.Taps > 0 && PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.YesNoModal,
                    "Your AUTO TAP Boost will be interrupted.",
                    "Subtitle");

                modal.PositiveCallback = BuySpin;
            }
            else
            {
                if (!AdManager.CheckCanExitApp(BuyTapsButton1))
                {
                    return;
                }

                BuyTapsButton1(string.Empty);
            }
        }
        else if (typeName == "BuySpinsTwo")
        {
            if (Player.Instance.Taps > 0 && PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
            {
                var modal = ModalManager.Instance.InstanceModal(
                    ModalTypes.YesNoModal,
                    "Your AUTO TAP Boost will be interrupted.",
                    "Subtitle");

                modal.PositiveCallback = BuySpin2;
            }
            else
            {
                if (!AdManager.CheckCanExitApp(BuyTapsButton2))
                {
                    return;
                }

                BuyTapsButton2(string.Empty);
            }
        }
    }

    /// <summary>
    /// Checks coins locally against the daily cost before asking the server to add a play. A new
    /// GUID is generated and sent with each request.
    /// </summary>
    public void GetMoreDailyLimitPuzzle(string data)
    {
        if (player.Coins < CurrencyManager.Instance.MiniGameDailyCost)
        {
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                "You don't have enough COINS to play again.",
                "Subtitle");
        }
        else
        {
            shouldShowSpinner = true;
            StartSpinner();
            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameDailyIncrement, DailyLimitPuzzleIncreaseReturn, new List<object> {
                Guid.NewGuid().ToString()
            }));
        }
    }

    public void GetMoreDailyLimitBrickTapper(string data)
    {
        if (player.Coins < CurrencyManager.Instance.MiniGameDailyCost)
        {
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                "You don't have enough COINS to play again.",
                "Subtitle");
        }
        else
        {
            shouldShowSpinner = true;
            StartSpinner();
            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameDailyIncrementBrickTapper, DailyLimitBrickTapperIncreaseReturn, new List<object> {
                Guid.NewGuid().ToString()
            }));
        }
    }

    /// <summary>
    /// Parses the server reply to a puzzle play purchase and removes the spinner whatever the
    /// outcome. On success it overwrites coins and remaining plays with the server values, read
    /// under the keys as spelled and defaulting to 0. It then chains the payout check, with no new
    /// spinner since StartSpinner is not called again.
    /// </summary>
    public void DailyLimitPuzzleIncreaseReturn(string data)
    {
        SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(data);

        DestroySpinner();

        bool success = UtilityFunctions.GetDataBool(response, "Success", false);

        if (success)
        {
            player.Coins = UtilityFunctions.GetDataInt(response, "CoinsRemining", 0);
            player.Puzzles = UtilityFunctions.GetDataInt(response, "PlaysRemining", 0);

            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameCheckPayout, ReturnSlideGame, new List<object> {
                0
            }));
        }
        else
        {
            // On failure the server's Message text is shown as the modal subtitle.
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                (string)response["Message"],
                "Subtitle");
        }
    }

    /// <summary>
    /// Same flow as the puzzle version, but writes BrickTappers and chains the brick tapper payout
    /// check.
    /// </summary>
    public void DailyLimitBrickTapperIncreaseReturn(string data)
    {
        SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(data);

        DestroySpinner();

        bool success = UtilityFunctions.GetDataBool(response, "Success", false);

        if (success)
        {
            player.Coins = UtilityFunctions.GetDataInt(response, "CoinsRemining", 0);
            player.BrickTappers = UtilityFunctions.GetDataInt(response, "PlaysRemining", 0);

            // See how many spins you have until they are paid
            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GameCheckPayout, ReturnBrickTapperGame, new List<object> {
                1
            }));
        }
        else
        {
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                (string)response["Message"],
                "Subtitle");
        }
    }

    public void PlayAd(string data)
    {
        AdManager.Instance.PlayAd();
    }

    public void SharePrize(string data)
    {
        ModalManager.Instance.InstanceModal(ModalTypes.SharePrize);
    }

    /// <summary>
    /// Handles the payout-check reply for the puzzle. On success it builds a Minigame from the
    /// response and opens the sliding puzzle prefab with it.
    /// </summary>
    public void ReturnSlideGame(string data)
    {
        SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(data);

        DestroySpinner();

        bool success = UtilityFunctions.GetDataBool(response, "Success", false);

        if (!success)
        {
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                (string)response["Message"],
                "Subtitle");
        }
        else
        {
            Minigame game = new Minigame();
            game.SetBasicPrizeData(response);

            // Load up the Slide Game
            SlidePuzzle gameDisplay = (SlidePuzzle)Instantiate(Resources.Load("Prefabs/MiniGames/SlidingPuzzle", typeof(SlidePuzzle)));
            // Parenting with worldPositionStays false keeps the prefab's local layout under the
            // first object tagged Modals. Only z is then forced to -1790, while x and y stay as
            // the prefab set them.
            gameDisplay.transform.SetParent(GameObject.FindGameObjectsWithTag("Modals")[0].transform, false);
            gameDisplay.transform.localScale = new Vector3(1f, 1f, 1f);
            gameDisplay.transform.localPosition = new Vector3(gameDisplay.transform.localPosition.x, gameDisplay.transform.localPosition.y, -1790);
            gameDisplay.SetMinigame(game);
        }
    }

    /// <summary>
    /// Brick tapper counterpart of ReturnSlideGame, loading the brick breaker prefab instead.
    /// </summary>
    public void ReturnBrickTapperGame(string data)
    {
        SimpleJSON.JSONNode response = SimpleJSON.JSON.Parse(data);

        DestroySpinner();

        bool success = UtilityFunctions.GetDataBool(response, "Success", false);

        if (!success)
        {
            ModalManager.Instance.InstanceModal(
                ModalTypes.ErrorOneLine,
                (string)response["Message"],
                "Subtitle");
        }
        else
        {
            Minigame game = new Minigame();
            game.SetBasicPrizeData(response);

            // Load up the Brick Tapper Game
            BreakoutGame gameDisplay = (BreakoutGame)Instantiate(Resources.Load("Prefabs/MiniGames/BrickBreakerGame", typeof(BreakoutGame)));
            gameDisplay.transform.SetParent(GameObject.FindGameObjectsWithTag("Modals")[0].transform, false);
            gameDisplay.transform.localScale = new Vector3(1f, 1f, 1f);
            gameDisplay.transform.localPosition = new Vector3(gameDisplay.transform.localPosition.x, gameDisplay.transform.localPosition.y, -1790);
            gameDisplay.SetMinigame(game);
        }
    }

    /// <summary>
    /// Runs when the auto-tap warning on the Offers row is confirmed, repeating the exit check that
    /// the unwarned path does inline.
    /// </summary>
    public void GotoOfferwall(string data)
    {
        if (!AdManager.CheckCanExitApp(ShowOffers))
        {
            return;
        }

        ShowOffers(string.Empty);
    }

    public void ShowOffers(string data)
    {
    }

    /// <summary>
    /// BuySpin and BuySpin2 run after the auto-tap warning is confirmed and follow the same exit
    /// check as the unwarned purchase paths.
    /// </summary>
    public void BuySpin(string data)
    {
        if (!AdManager.CheckCanExitApp(BuyTapsButton1))
        {
            return;
        }

        BuyTapsButton1(string.Empty);
    }

    public void BuySpin2(string data)
    {
        if (!AdManager.CheckCanExitApp(BuyTapsButton2))
        {
            return;
        }

        BuyTapsButton2(string.Empty);
    }

    /// <summary>
    /// The argument 1 or 2 is what BillingManager receives; the row labels for these options come
    /// from in-app list entries 0 and 1.
    /// </summary>
    public void BuyTapsButton1(string data)
    {
        BillingManager.Instance.BuySpins(1);
    }

    public void BuyTapsButton2(string data)
    {
        BillingManager.Instance.BuySpins(2);
    }

    /// <summary>
    /// Runs CheckDelay as a ThreadNinja async coroutine on Main.Instance, so its first part runs
    /// off the Unity main thread.
    /// </summary>
    public void StartSpinner()
    {
        Main.Instance.StartCoroutineAsync(CheckDelay(500));
    }

    /// <summary>
    /// Sleeping on the background thread delays the spinner without freezing the main thread.
    /// JumpToUnity returns to the main thread before any GameObject is touched.
    /// </summary>
    private IEnumerator CheckDelay(int msDelay)
    {
        // Launch time for the delayed spinner
        System.Threading.Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        
        // A response that arrived during the delay has already cleared the flag through
        // DestroySpinner, so nothing is shown.
        if (shouldShowSpinner)
        {
            if (Blocker != null)
                Blocker.gameObject.SetActive(true);
            
            // Only one spinner instance exists at a time, and it needs a LoadSpinner parent to
            // attach to.
            if (_spinner == null && LoadSpinner != null)
            {
                _spinner = (SpinnerRotation) Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                _spinner.transform.SetParent(LoadSpinner.transform, false);
                _spinner.transform.localScale = new Vector3(1f, 1f, 1f);
                _spinner.transform.localPosition = new Vector3();
                
                // A 25-second fallback removes the spinner if no response ever calls
                // DestroySpinner; DestroySpinner cancels this timer when it runs first.
                Invoke("DestroySpinner", 25f);
            
                // Moves the coroutine back to the background thread, after which it ends.
                yield return Ninja.JumpBack;
            }
        }
    }

    /// <summary>
    /// Cancels the timeout, destroys any spinner, hides the blocker and clears the flag. Clearing
    /// the flag also stops a CheckDelay still sleeping from showing a spinner afterwards.
    /// </summary>
    private void DestroySpinner()
    {
        CancelInvoke("DestroySpinner");
        if (_spinner != null)
        {
            Destroy(_spinner.gameObject);
            _spinner = null;
        }

        if (Blocker != null)
            Blocker.gameObject.SetActive(false);

        shouldShowSpinner = false;
    }
}
