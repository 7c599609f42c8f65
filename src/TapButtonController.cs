/*
 * Drives the main tap button for the selected prize. It reads the prize from PrizeManager and
 * sends a PlayTap API call when the player taps. It then turns the server's JSON reply into
 * balance changes, reward effects, cooldown state and win or lose modals. UpdateData sets the
 * button's look from the prize's tap-off and status fields, and Update drains the cooldown each
 * frame into the fill image and particle sizes. The static reply handlers reach the scene object
 * through the static Instance, which Start assigns and OnDestroy clears. They only change button
 * visuals when the reply is for the prize this instance shows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ThreadNinja;

using System;
using System.Linq;
using Assets.Code.Managers;
using Assets.Code.Modals;
using Assets;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class TapButtonController : MonoBehaviour
{
    public delegate void TapEvent();

    /// <summary>
    /// Raised from SuccessfulTap only for a tap on the prize this instance shows, after the bar
    /// animation and sound.
    /// </summary>
    public event TapEvent PrizeTapped;

    public static TapButtonController Instance;

    public Image ButtonFillImage;
    public Image TapButtonImage;
    public Image WinnerAvatarImage;
    public CountDown TapOffCountDown;
    public Button TapButton;
    public Image TapOffText;
    public Color TapOffColor;
    public Sprite TapOffPlay;
    public Sprite TapOffWait;
    /// <summary>
    /// Captured in Awake before any tap-off styling is applied, so the normal look can be restored
    /// later by UpdateData and CountDownFinished.
    /// </summary>
    private Color TapColorOrginal;
    private Sprite TapTextOrginal;
    public GameObject SpinnerCenter;
    public GameObject Avatar;
    public GameObject TapMeter;

    public ParticleSystem TapLightningEffect;
    /// <summary>
    /// Static so the static reply handlers can reach these systems. Awake fills them by looking up
    /// scene objects by name.
    /// </summary>
    public static ParticleSystem TapLightningSubEffect;
    public ParticleSystem TapGlowEffect;
    public static ParticleSystem TapLightningBurst;
    public ParticleSystem SpinEmitter;
    public ParticleSystem CoinEmitter;
    public ParticleSystem TicketsEmitter;
    public ParticleSystem AutoTapEmitter;
    public ParticleSystem FastTapEmitter;
    public Text AwardText;
    public Text AwardDescriptionText;
    public GameObject AwardStuff;
    /// <summary>
    /// Set when Stop was called on the effect and cleared when Play restarts it. This lets an
    /// effect that is still fading out be treated as stopped, both in PlayTapButtonEffect and in
    /// SuccessfulTap's check for whether to replay the effect.
    /// </summary>
    private bool TapLightningEffectStopping;
    private bool TapGlowEffectStopping;

    public Text WinnerName;

    public FillBarController fillbarController;

    public bool canTap = true;

    public Prize prize;

    private SpinnerRotation Spinner;
    /// <summary>
    /// Read by CheckSpinner after its delay. processTapData clears it, so a reply that arrives
    /// within the delay means no spinner is ever created.
    /// </summary>
    private bool ShouldSpinnerShow;
    private bool isAnimating;
    /// <summary>
    /// True while a tap cooldown may be running. Update only polls prize.GetTapTime while this is
    /// set and clears it once the time reaches zero.
    /// </summary>
    private bool isTapped;

    /// <summary>
    /// Button colors taken in Start before Update ever greys them. ResetTapButtonColor puts these
    /// back.
    /// </summary>
    private ColorBlock defaultColors;
    private CanvasGroup avatarGroup;

    public void Awake()
    {
        // Stores the original tap-off sprite and button color here, before UpdateData can
        // overwrite them.
        TapTextOrginal = TapOffText.sprite;
        TapColorOrginal = TapButtonImage.color;
        TapLightningBurst = GameObject.Find("LightningTapBurst").GetComponent<ParticleSystem>();
        TapLightningSubEffect = GameObject.Find("Lightning").GetComponent<ParticleSystem>();
    }

    public void Start()
    {
        defaultColors = TapButton.colors;
        // Runs before Instance is assigned, so any static handler running during this call sees no
        // Instance.
        UpdateWithoutAnimation();
        Player.Instance.PlayerLogout += UpdateWithAnimation;
        Instance = this;
        // After the old prize finishes animating, SetCanTap decides whether tapping is allowed
        // again.
        Scroller.oldPrizeFinishedAnimating += SetCanTap;
        avatarGroup = Avatar.GetComponent<CanvasGroup>();
    }

    public void UpdateWithAnimation()
    {
        UpdateData(true);
    }

    public void UpdateWithoutAnimation()
    {
        UpdateData(false);
    }

    /// <summary>
    /// Restyles the button from the current prize. It first restores full opacity and
    /// interactivity, and later branches may dim it again. With no current prize, only that reset
    /// happens. The shouldAnimate argument is not read here.
    /// </summary>
    private void UpdateData(bool shouldAnimate)
    {
        TapButton.interactable = true;
        TapButtonImage.color = new Color(TapButtonImage.color.r, TapButtonImage.color.g, TapButtonImage.color.b, 1f);

        prize = PrizeManager.Instance.GetCurrentPrize();

        if (prize != null)
        {
            if (prize.ShowSpinner == false)
            {
                DestroySpinner();
            }
            else
            {
                ShouldSpinnerShow = prize.ShowSpinner;
                CheckSpinner(0);
            }

            // A tap-off prize whose Id is -100 shows the play sprite, which PlayerTapped turns
            // into the join modal. A queued tap-off shows the wait sprite. Both use the tap-off
            // color.
            if (prize.IsTapOff && (prize.Id == -100 || prize.Status == PrizeStatus.Queued))
            {
                if (prize.Id == -100)
                    TapOffText.sprite = TapOffPlay;
                else if (prize.Status == PrizeStatus.Queued)
                    TapOffText.sprite = TapOffWait;
                
                TapButtonImage.color = TapOffColor;
            }
            else if (prize.IsTapOff && (TapOffText.sprite == TapOffWait || prize.Status == PrizeStatus.Running))
            {
                // Because && binds tighter than ||, this switches to the wait look either when the
                // play sprite is still showing while the prize runs, or when the countdown is
                // visible and blocking raycasts.
                if (TapOffText.sprite == TapOffPlay && prize.Status == PrizeStatus.Running || TapOffCountDown.gameObject.activeSelf && TapOffCountDown.FadeGroup.blocksRaycasts)
                {
                    TapOffText.sprite = TapOffWait;
                    TapButtonImage.color = TapOffColor;
                }

                if (TapOffText.sprite == TapOffWait && !TapOffCountDown.gameObject.activeSelf && prize.Status == PrizeStatus.Running)
                {
                    TapOffCountDown.gameObject.SetActive(true);
                }
                if (TapOffCountDown.gameObject.activeSelf)
                {
                    // CountDownFinished removes one subscription each time it runs, then restores
                    // the normal sprite and color.
                    TapOffCountDown.CountDownFinished += CountDownFinished;
                }
            }
            else
            {
                TapOffText.sprite = TapTextOrginal;
                TapButtonImage.color = TapColorOrginal;
            }

            // An ended prize leaves the button transparent and not interactable. A non-zero tap
            // time instead marks a cooldown for Update to track.
            if (prize.Status == PrizeStatus.Ended)
            {
                TapButtonImage.color = new Color(TapButtonImage.color.r, TapButtonImage.color.g,
                    TapButtonImage.color.b, 0f);

                TapButton.interactable = false;
            }
            else if (prize.GetTapTime() != 0)
            {
                isTapped = true;
            }
        }
    }

    /// <summary>
    /// Uses the remaining cooldown as a 0–1 fraction: it is written straight to fillAmount. Above
    /// 0.2 the button is locked; at 0 it is open with normal colors. In between it is clickable but
    /// drawn with the disabled colors, unless a delayed PlayerTapped retry is already pending. This
    /// lets a tap in the last stretch be queued by PlayerTapped.
    /// </summary>
    public void Update()
    {
        float RemainingTapTime = 0;
        // A logged-out player sees an empty fill bar, and none of the cooldown or effect logic
        // runs.
        if (!Player.Instance.IsLoggedIn())
        {
            ButtonFillImage.fillAmount = 0;
            return;
        }

        if (isTapped && PrizeManager.Instance != null && prize != null)
        {
            RemainingTapTime = prize.GetTapTime();

            // When the cooldown reaches zero, the button is unlocked, the fill cleared, tracking
            // stopped and the colors restored in one frame.
            if (RemainingTapTime == 0)
            {
                UnlockTapButton();
                isTapped = false;
                ResetTapButtonColor();
                return;
            }
        }

        if (RemainingTapTime > 0.2f)
        {
            TapButton.interactable = false;
            ResetTapButtonColor();
        }

        else if (RemainingTapTime == 0)
        {
            TapButton.interactable = true;
            ResetTapButtonColor();
        }

        else if (!IsInvoking("PlayerTapped"))
        {
            TapButton.interactable = true;
            var colors = TapButton.colors;
            colors.normalColor = colors.disabledColor;
            colors.highlightedColor = colors.disabledColor;
            colors.pressedColor = colors.disabledColor;
            TapButton.colors = colors;
        }      

        if (RemainingTapTime > 0)
        {
            Prize p = PrizeManager.Instance.GetCurrentPrize();
            // The lightning visuals apply when the prize's button status is PendingFulfillment;
            // any other status uses the glow effect.
            bool isElectricTap = p != null ? p.ButtonStatus == ButtonStatus.PendingFulfillment : false;

            ButtonFillImage.fillAmount = RemainingTapTime;

            if (isElectricTap)
            {
                // The sub-lightning particle cap rises as the cooldown drains: 0.6 gives 1, 0.4
                // gives 2, 0.2 gives 4, and below 0.1 it is back to 1000. At 0.8 or more the cap
                // is left as is, so the 0 set after an electric tap holds until the time falls
                // below 0.8.
                if (RemainingTapTime < 0.1f)
                    TapLightningSubEffect.maxParticles = 1000;
                else if (RemainingTapTime < 0.3f)
                    TapLightningSubEffect.maxParticles = 4;
                else if (RemainingTapTime < 0.5f)
                    TapLightningSubEffect.maxParticles = 2;
                else if (RemainingTapTime < 0.8f)
                    TapLightningSubEffect.maxParticles = 1;
                // The effect grows from half to full size as the cooldown drains. With 0.75
                // remaining, the fraction is 0.25 and the size is 100 + 100×0.25 = 125.
                AdjustEffectSize(TapLightningEffect, 200, 1 - RemainingTapTime);
            }
            else
            {
                AdjustEffectSize(TapGlowEffect, 150, 1 - RemainingTapTime);
            }
        }
        else
        {
            // With no cooldown, all effects are reset to full size and the full particle cap.
            TapLightningSubEffect.maxParticles = 1000;
            TapGlowEffect.startSize = 150;
            TapLightningEffect.startSize = 200;
        }
    }

    /// <summary>
    /// Entry point for a tap. Tap-off prizes in join or queued state are handled first. Next come
    /// tutorial clicks and repeated touch positions. Only after those checks is the button disabled
    /// and the API request sent. An invoke scheduled here for a near-finished cooldown re-enters
    /// this same method.
    /// </summary>
    public void PlayerTapped()
    {
        if (prize != null && prize.IsTapOff && prize.Id == -100)
        {
            SpawnPlayTapOffModal();
            return;
        }
        if (prize != null && prize.IsTapOff && prize.Status == PrizeStatus.Queued)
        {
            return;
        }

        var tutModal = ModalManager.Instance.GetReferenceToModal(ModalTypes.Tutorials);

        // While a tutorial modal exists, the tap advances its text typer. The tap stops here if
        // that modal is still open afterwards.
        if (tutModal != null)
        {
            TextTyper tt = tutModal.GetComponent<TextTyper>();
            tt.Click();
            if (tt.ThisModal != null) return;
        }

        if (Input.touches.Length > 0)
        {
            // A touch at exactly the stored last position is ignored, so the same touch is not
            // handled twice.
            if(Input.GetTouch(0).position == Player.Instance.LastTapButtonTappedLocation)
                return;
            Player.Instance.LastTapButtonTappedLocation = Input.GetTouch(0).position;
        }

        TapButton.interactable = false;
        if (prize == null)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "This prize has been removed!", "Subtitle");
            return;
        }
        else if (prize.Status == PrizeStatus.Ended && prize.HasUserTappedSinceWon)
        {
            return;
        }
        else if (prize.Status == PrizeStatus.Ended)
        {
            prize.HasUserTappedSinceWon = true;
        }

        // Taps are sent only when PrizeManager allows them and the prize scroller is not being
        // dragged.
        if (PrizeManager.Instance.CanTap && Scroller.IsDragging() == false)
        {
            // With zero or fewer taps, the low-taps tutorial modal opens instead of calling the
            // server.
            if (Player.Instance.Taps <= 0)
            {
                ModalManager.Instance.ShowNoTapsModal("Prefabs/Modals/Individual/TutorialPages/LowTaps",
                    Main.Instance.TopBar.TapAndSpinsHolder,
                    "You're out of TAPS. You can earn more by spinning the reward wheel. Every " +
                    CurrencyManager.Instance.MinutesForBonus + " minutes you will get a BONUS SPIN!");
                return;
            }

            var remainingTapTime = prize.GetTapTime();

            // If less than 0.3 of the cooldown remains, the tap is retried after that time plus
            // 0.05 seconds. For example, 0.2 remaining schedules the retry after 0.25 seconds,
            // rather than sending a tap that would be too soon.
            if (remainingTapTime > 0 && remainingTapTime < 0.3f)
            {
                base.Invoke("PlayerTapped", remainingTapTime + 0.05f);
                return;
            }

            LoggingManager.Instance.LogEvent("Player Tapped prize " + prize.Id + ". Beginning ProcessTap API call");
            ShouldSpinnerShow = true;
            // The spinner check sleeps 250 ms off the main thread before deciding. A reply faster
            // than that clears ShouldSpinnerShow first.
            this.StartCoroutineAsync(CheckSpinner(250));
            
            // Each request carries the prize id and a newly generated GUID string. The reply is
            // routed to processTapData.
            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PlayTap, processTapData,
                new List<object> {prize.Id, Guid.NewGuid().ToString()}));
        }
    }

    /// <summary>
    /// First handler for the PlayTap reply. It always hides the spinner, ignores an empty reply and
    /// offers a connection-error retry for unparsable JSON. Otherwise it passes the reply to
    /// processTap.
    /// </summary>
    public void processTapData(string data)
    {
        ShouldSpinnerShow = false;
        Instance.DestroySpinner();

        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        JSONNode N = JSON.Parse(data);
        if (N == null)
        {
            // The retry is rebuilt for the same prize with a fresh GUID. Its reply comes back into
            // this same method.
            ModalManager.Instance.SpawnConnectionError(
                APIManager.Instance.GetRequestByUrl(APIManager.URLs.PlayTap, new List<object> { prize.Id, Guid.NewGuid().ToString() }), processTapData);
            return;
        }
        else
        {
            processTap(data);
        }
    }

    /// <summary>
    /// Returns the delay until the next tap. A success returns SuccessfulTap's value. A failure
    /// returns the server's MillisecondsToNextTap, or 1000 when that is missing or 0. For example,
    /// a failure carrying 400 returns 400.
    /// </summary>
    public static float processTap(string data)
    {
        var jsonData = JSON.Parse(data);

        if (UtilityFunctions.GetDataBool(jsonData, "Success", false) == true)
            return SuccessfulTap(jsonData);

        // Errors the server marks as ignorable skip the error handler entirely, so the button is
        // not re-enabled here.
        if (UtilityFunctions.GetDataBool(jsonData, "IsErrorIgnorable", false) == false)
            ErorrOccuredTappingButton(UtilityFunctions.GetDataString(jsonData, "Message", false));

        var msToNextTap = UtilityFunctions.GetDataInt(jsonData, "MillisecondsToNextTap", 0);

        return msToNextTap != 0 ? msToNextTap : 1000f;
    }

    /// <summary>
    /// Re-enables the button whether or not the instance still exists. Messages containing "tap too
    /// soon", in any case, show no modal. They are logged as errors only when the trimmed lowercase
    /// text is not exactly that phrase.
    /// </summary>
    public static void ErorrOccuredTappingButton(string message)
    {
        if (Instance != null)
            Instance.TapButton.interactable = true;

        if (!message.ToLower().Contains("tap too soon"))
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, message, "Subtitle");
        LoggingManager.Instance.debugLog(message);
        if (message.ToLower().Trim() != "tap too soon")
            LoggingManager.Instance.logError(message);
    }
    
    /// <summary>
    /// Applies a successful tap reply. It charges taps for the active boost, updates the current
    /// button's visuals and sound, and applies rewards. It then stores the tap position and
    /// cooldown and branches to the milestone, win or loss handling. The value returned is the
    /// milestone-free cooldown in milliseconds, or 0 for wins and losses.
    /// </summary>
    public static int SuccessfulTap(JSONNode jsonData)
    {
        int tapsUsed = 1;

        var prizeId = UtilityFunctions.GetDataInt(jsonData, "PrizeId");
        var boostId = PrizeManager.Instance.GetPrize(prizeId).ActiveBoostId;

        // Sound and award effects only play when no modal is open and no object tagged "menu"
        // exists.
        bool shouldPlaySoundAndEffect = ModalManager.Instance.modals.Count == 0 &&
                                        GameObject.FindGameObjectsWithTag("menu").Length == 0;
        Prize prize = null;

        // Button visuals are only touched when the instance exists and shows the prize this reply
        // is for. Replies for other prizes only update that prize's data.
        bool isTapForCurrentPrize = Instance != null ? (Instance.prize != null && Instance.prize.Id == prizeId) : false;

        var tapButtonSpecialFunctionality = UtilityFunctions.GetDataInt(jsonData, "SpecialFunctionality", 0);

        // The boost id sets the taps charged: 4 costs 2, 6 costs 3, 8 costs 4, and anything else
        // costs 1. TotalTaps still rises by 1 either way.
        if (boostId == 4)
            tapsUsed = 2;
        else if (boostId == 6)
            tapsUsed = 3;
        else if (boostId == 8)
            tapsUsed = 4;

        Player.Instance.NextTicketCount -= tapsUsed;
        Player.Instance.TotalTaps++;

        if (isTapForCurrentPrize)
        {
            prize = Instance.prize;
            Instance.isAnimating = true;
            Instance.isTapped = true;
            Instance.PlayTapBarAnimation();
            // The effect is restarted when the server's special functionality differs from the
            // stored button status. It is also restarted when the effect matching the current
            // status is still fading out from a stop.
            if (tapButtonSpecialFunctionality != prize.ButtonStatus ||
                prize.ButtonStatus == ButtonStatus.PendingFulfillment && Instance.TapLightningEffectStopping ||
                prize.ButtonStatus != ButtonStatus.PendingFulfillment && Instance.TapGlowEffectStopping)
            {
                prize.ButtonStatus = tapButtonSpecialFunctionality;
                PlayTapButtonEffect(tapButtonSpecialFunctionality == ButtonStatus.PendingFulfillment);
            }
            if (shouldPlaySoundAndEffect)
            {
                if (prize.ButtonStatus == ButtonStatus.PendingFulfillment)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.ElectricShock, 0, 0.9f);
                }
                else
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.TapButton);
                }
            }

            if (Instance.PrizeTapped != null)
            {
                Instance.PrizeTapped.DynamicInvoke();
            }
        }
        else
        {
            prize = PrizeManager.Instance.GetPrize(prizeId);
            prize.ButtonStatus = tapButtonSpecialFunctionality;
        }
        
        if (prize == null)
        {
            return 0;
        }

        // Taps are charged inside ProcessRewardsIfAny. The milestone and win branches below then
        // overwrite taps, spins and coins with the server's remaining totals, so those replies end
        // on the server's values.
        ProcessRewardsIfAny(jsonData, isTapForCurrentPrize && shouldPlaySoundAndEffect, tapsUsed);
        TutorialManager.TryTapTutorial();
        var msToNextTap = -1;
        prize.LastTapPosition = UtilityFunctions.GetDataInt(jsonData, "TapPosition");
        msToNextTap = UtilityFunctions.GetDataInt(jsonData, "MillisecondsToNextTap", 0);
        // Stores the server's cooldown on the prize. Update reads it back through GetTapTime to
        // drive the fill bar.
        prize.SetTapTime(msToNextTap);

        if (jsonData["MilestoneWinner"] != null && jsonData["MilestoneWinner"] != string.Empty)
        {
            // The rate modal is offered only once its next-show date has passed, and never on a
            // tap-off prize.
            if (DateTime.UtcNow > Player.Instance.DateToNextShowRateModal && !prize.IsTapOff)
                ModalManager.Instance.InstanceModal(ModalTypes.RateModal, null);

            ModalManager.Instance.SpawnMilestoneWonModal(jsonData["MilestoneWinner"], prize.Id);
            Player.Instance.Taps = UtilityFunctions.GetDataInt(jsonData, "TapsRemaining");
            Player.Instance.Spins = UtilityFunctions.GetDataInt(jsonData, "SpinsRemaining");
            Player.Instance.Coins = UtilityFunctions.GetDataInt(jsonData, "CoinsRemaining");
        }

        if (UtilityFunctions.GetDataBool(jsonData, "IsWinningTap"))
        {
            prize.WinnerTapsUsed = UtilityFunctions.GetDataInt(jsonData, "WinnerTapsUsed");
            prize.WinnerBoostId = UtilityFunctions.GetDataInt(jsonData, "WinnerBoostId");
            Player.Instance.Taps = UtilityFunctions.GetDataInt(jsonData, "TapsRemaining");
            Player.Instance.Spins = UtilityFunctions.GetDataInt(jsonData, "SpinsRemaining");
            Player.Instance.Coins = UtilityFunctions.GetDataInt(jsonData, "CoinsRemaining");
            // Clearing the button status before the win or loss handlers means PlayTapButtonEffect
            // picks the glow branch, and TryPlayStaticSound stops the electric sound.
            prize.ButtonStatus = 0;
            return ProcessWinningTap(prize, isTapForCurrentPrize);
        }

        if (UtilityFunctions.GetDataBool(jsonData, "SomeoneElseWon"))
        {
            prize.WinnerTapsUsed = UtilityFunctions.GetDataInt(jsonData, "WinnerTapsUsed");
            prize.WinnerBoostId = UtilityFunctions.GetDataInt(jsonData, "WinnerBoostId");

            prize.ButtonStatus = 0;

            return ProcessLosingTap(prize, UtilityFunctions.GetDataString(jsonData, "NameOfWinner"),
                UtilityFunctions.GetDataInt(jsonData, "MillisecondsSinceWon"),
                UtilityFunctions.GetDataInt(jsonData, "WinnerAvatarId"), isTapForCurrentPrize,
                UtilityFunctions.GetDataInt(jsonData, "TicketsAwarded"),
                UtilityFunctions.GetDataInt(jsonData, "CoinsRemaining"));
        }

        if (isTapForCurrentPrize)
        {
            Instance.fillbarController.PrizeTappedUpdate(prize.Id);
        }

        // A successful electric tap empties the sub-lightning cap to 0. It plays the burst only
        // when effects are allowed, and Update raises the cap again as the cooldown drains.
        if (isTapForCurrentPrize && prize.ButtonStatus == ButtonStatus.PendingFulfillment)
        {
            TapLightningSubEffect.maxParticles = 0;
            if (shouldPlaySoundAndEffect)
                TapLightningBurst.Play();
        }
        
        return msToNextTap;
    }

    /// <summary>
    /// Credits the reply's rewards and charges taps. Effects are requested only for the shown prize
    /// with no menus open. Effects are dropped if someone else won. Because effects need the shown
    /// prize, Instance is non-null whenever the coin, spin and ticket branches run.
    /// </summary>
    public static void ProcessRewardsIfAny(JSONNode jsonData, bool shouldPlaySoundAndEffect, int tapsUsed)
    {
        var coinsAwarded = UtilityFunctions.GetDataInt(jsonData, "CoinsAwarded", 0);
        var spinsAwarded = UtilityFunctions.GetDataInt(jsonData, "SpinsAwarded", 0);
        var tapsAwarded = UtilityFunctions.GetDataInt(jsonData, "TapsAwarded", 0);
        var ticketsAwarded = UtilityFunctions.GetDataInt(jsonData, "TicketsAwarded", 0);
        var someoneElseWon = UtilityFunctions.GetDataBool(jsonData, "SomeoneElseWon", false);
        // Effects are suppressed for a losing reply, but the balances below are still credited.
        shouldPlaySoundAndEffect = shouldPlaySoundAndEffect && !someoneElseWon;
        Instance.AwardDescriptionText.text = String.Empty;

        if (jsonData["AvatarAwarded"] != null)
        {
            var avatarId = UtilityFunctions.GetDataInt(jsonData, "AvatarAwarded", 0);
            Player.Instance.AvatarInventory.Add(avatarId);
        }

        if (jsonData["BoostAwarded"] != null)
        {
            var boostId = UtilityFunctions.GetDataInt(jsonData, "BoostAwarded", 0);

            // Only boost ids already known to BoostManager get their count raised. Id 2 and id 1
            // each have their own emitter and label.
            if (BoostManager.Instance.Boosts.ContainsKey(boostId))
            {
                var boost = BoostManager.Instance.Boosts[boostId];
                boost.Count++;
                if (Instance != null && shouldPlaySoundAndEffect)
                {
                    Instance.AwardStuff.SetActive(true);
                    Instance.AwardText.text = "+1";
                    if (boostId == 2 && Instance != null)
                    {
                        Instance.AutoTapEmitter.Play();
                        Instance.AwardDescriptionText.text = "Auto Tap Boost";
                    }
                    else if (Instance != null && boostId == 1)
                    {
                        Instance.FastTapEmitter.Play();
                        Instance.AwardDescriptionText.text = "Fast Tap Boost";
                    }


                    if (SoundManager.Instance != null)
                        SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 5000);
                }
            }
        }

        // Each award overwrites AwardText, so the last non-zero award wins. Coins of 50 with
        // tickets of 3 display "+3". Only a boost sets a description, because it was cleared
        // above.
        if (shouldPlaySoundAndEffect)
        {
            if (coinsAwarded != 0)
            {
                Instance.AwardStuff.SetActive(true);
                Instance.AwardText.text = "+" + coinsAwarded;
                Instance.CoinEmitter.Play();
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectCoin, 5000);
            }

            if (spinsAwarded != 0)
            {
                Instance.AwardStuff.SetActive(true);
                Instance.AwardText.text = "+" + spinsAwarded;
                Instance.SpinEmitter.Play();
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 5000);
            }

            if (ticketsAwarded != 0)
            {
                Instance.AwardStuff.SetActive(true);
                Instance.AwardText.text = "+" + ticketsAwarded;
                Instance.TicketsEmitter.Play();
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectTicket, 5000);
            }
        }

        // Taps are charged and awarded in one step: 10 taps, 2 used and 1 awarded leaves 9.
        Player.Instance.Taps = Player.Instance.Taps - tapsUsed + tapsAwarded;
        Player.Instance.Coins += coinsAwarded;
        Player.Instance.Spins += spinsAwarded;
    }

    /// <summary>
    /// Marks the prize as ended with the other player as winner and opens the lose modal. When the
    /// prize is the one shown, it also fills in the winner avatar and name and hides the button.
    /// The lose margin arrives in milliseconds and always returns 0.
    /// </summary>
    public static int ProcessLosingTap(Prize prize, string winnerName, float lostBy, int avatarID, bool isSelectedPrize,
        int gotTickets, int currentCoins)
    {
        StringBuilder WonText = new StringBuilder();
        WonText.Append(string.Format("{0} won this prize ", winnerName));
        prize.WinnerName = winnerName;
        prize.WinnerAvatarId = avatarID;
        prize.HasUserTappedSinceWon = true;
        prize.SetStatus(PrizeStatus.Ended);
        prize.DateWonUtc = DateTime.UtcNow;

        // The margin wording depends on its size. 450 reads "450 milliseconds". 2500 reads "2.500
        // seconds". 125000 becomes 125 s, shown as 2 minutes and 5 seconds. 3,600,000 or more
        // reads "over an hour ago".
        if (lostBy < 1000)
            WonText.Append(string.Format("{0} milliseconds ahead of you. ", lostBy));
        else if (lostBy < 60000)
        {
            lostBy /= 1000;
            WonText.Append(string.Format("{0:n3} seconds ahead of you. ", lostBy));
        }
        else if (lostBy >= (60000 * 60))
        {
            WonText.Append(string.Format("over an hour ago. ", lostBy));
        }
        else
        {
            lostBy /= 1000;

            var seconds = (int) lostBy%60;
            var minutes = (int) lostBy/60;

            WonText.Append(UtilityFunctions.PluralCheck(minutes, "minute", "s", true) + " " +
                           UtilityFunctions.PluralCheck(seconds, "second", "s", true) + " ahead of you. ");
        }

        // Consolation tickets, when there are any, are added to the text, and the modal is told to
        // show them.
        if (gotTickets > 0)
        {
            WonText.Append("You get " + UtilityFunctions.PluralCheck(gotTickets, "TICKET", "S", true) + " for coming so close.");
            ModalManager.Instance.SpawnLoseModal(WonText.ToString(), avatarID, winnerName, gotTickets, true);
        }
        else
        {
            ModalManager.Instance.SpawnLoseModal(WonText.ToString(), avatarID, winnerName, gotTickets, false);
        }
        
        if (isSelectedPrize)
        {
            Instance.avatarGroup.alpha = 1f;
            ImageManager.Instance.GetAvatar(avatarID, Instance.SpriteReturn);
            Instance.WinnerName.text = prize.WinnerName;
            Instance.fillbarController.PrizeTappedUpdate(prize.Id);
            Instance.TapButtonImage.color = new Color(Instance.TapButtonImage.color.r,
                Instance.TapButtonImage.color.g, Instance.TapButtonImage.color.b, 0f);
            PlayTapButtonEffect(false);
        }

        return 0;
    }

    /// <summary>
    /// Records the local player as winner and ends the prize. It updates the shown button the same
    /// way as a loss, may offer the rate modal, then opens the won modal. Tap-off and virtual
    /// prizes get no claim-message sentence.
    /// </summary>
    public static int ProcessWinningTap(Prize prize, bool isSelectedPrize)
    {
        string WonText = "You always knew you were a winner and now we know it too!";
        if (!prize.IsTapOff && !prize.IsVirtual)
        {
            WonText += " You will receive a message shortly to claim your prize.";
        }
        prize.HasUserTappedSinceWon = true;
        prize.WinnerAvatarId = Player.Instance.GetAvatar();
        prize.WinnerName = Player.Instance.DisplayName;
        prize.DateWonUtc = DateTime.UtcNow;
        prize.SetStatus(PrizeStatus.Ended);

        Sprite winnerAvatar = null;
        if (isSelectedPrize)
        {
            Instance.avatarGroup.alpha = 1f;
            ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), Instance.SpriteReturn);
            Instance.WinnerName.text = Player.Instance.DisplayName;
            Instance.TapButtonImage.color = new Color(Instance.TapButtonImage.color.r,
                Instance.TapButtonImage.color.g, Instance.TapButtonImage.color.b, 0f);
            Instance.fillbarController.PrizeTappedUpdate(prize.Id);
            PlayTapButtonEffect(false);
        }

        if (DateTime.UtcNow > Player.Instance.DateToNextShowRateModal)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.RateModal, null);
        }

        ModalManager.Instance.SpawnWonModal(prize.Id, WonText, winnerAvatar);

        return 0;
    }

    /// <summary>
    /// Allows taps again only if the shown prize has not ended. With no prize, CanTap is left
    /// unchanged.
    /// </summary>
    public void SetCanTap()
    {
        if (prize == null)
            return;
        if (prize.Status != PrizeStatus.Ended)
            PrizeManager.Instance.CanTap = true;
        else
            PrizeManager.Instance.CanTap = false;
    }

    public void SpawnPlayTapOffModal()
    {
        // The join modal only opens when the player has at least the tap-off cost in coins.
        // Otherwise a not-enough-coins modal opens.
        if (Player.Instance.Coins < CurrencyManager.Instance.CostForTapOff)
        {
            ModalManager.Instance.SpawnNotEnoughCoinsModal("OOPS!",
                "You don’t have enough COINS to participate in a TAPOFF.",
                CurrencyManager.Instance.CostForTapOff);
        }
        else
        {
            Modal m = ModalManager.Instance.InstanceModal(ModalTypes.TapOffJoin, null, null);
            m.GetComponent<TapOffJoin>().Setup("Compete in a fast paced game against four other players to win " +
                                               prize.TapOffPrizeTitle + "!" +
                                               "\n\nEstimated wait is " + prize.TapOffEstimatedWait + ". " +
                                               "\n\n<b>" +
                                               UtilityFunctions.AddCommas(CurrencyManager.Instance.CostForTapOff) +
                                               " COINS</b> to PLAY");

            // Confirming the modal calls JoinTapOff, which sends the join request.
            m.PositiveCallback += JoinTapOff;
        }
    }

    public void JoinTapOff(string data)
    {
        // Started on Main's coroutine runner, with the reply handled by JoinTapOffReturn.
        Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.JoinTapOff, JoinTapOffReturn));
    }

    /// <summary>
    /// Handles the join reply. An empty reply does nothing, and unparsable JSON offers a retry into
    /// this method. Coins are deducted only when Success is true, but the prize state is updated
    /// from the reply either way.
    /// </summary>
    public void JoinTapOffReturn(string data)
    {
        if (!String.IsNullOrEmpty(data))
        {
            JSONNode N = JSON.Parse(data);
            if (N == null)
            {
                ModalManager.Instance.SpawnConnectionError(
                APIManager.Instance.GetRequestByUrl(APIManager.URLs.JoinTapOff, null), JoinTapOffReturn);
                return;
            }
            if (N["Success"].AsBool)
            {
                Player.Instance.Coins -= CurrencyManager.Instance.CostForTapOff;
            }

            Debug.Log(data);
            prize.JoinTapOff(N);

            TapOffCountDown.ResetCount();
            // A queued join shows the wait look. Otherwise the countdown is shown and
            // CountDownFinished is subscribed to restore the normal look.
            if (prize.Status == PrizeStatus.Queued)
            {
                TapOffText.sprite = TapOffWait;
                TapButtonImage.color = TapOffColor;
            }
            else
            {
                if (!TapOffCountDown.gameObject.activeSelf) TapOffCountDown.gameObject.SetActive(true);
                TapOffCountDown.CountDownFinished += CountDownFinished;
            }
        }
    }

    public void CountDownFinished(string data)
    {
        TapOffCountDown.CountDownFinished -= CountDownFinished;
        TapOffText.sprite = TapTextOrginal;
        TapButtonImage.color = TapColorOrginal;
    }

    /// <summary>
    /// Unity's overloaded equality makes this false once the component is destroyed, so an avatar
    /// that loads late is dropped.
    /// </summary>
    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        if (this != null)
            WinnerAvatarImage.sprite = sprite;
    }

    public void UnlockTapButton()
    {
        TapButton.interactable = true;
        ButtonFillImage.fillAmount = 0;
    }

    private void ResetTapButtonColor()
    {
        TapButton.colors = defaultColors;
    }

    /// <summary>
    /// Runs under ThreadNinja. The sleep happens on a background thread when started with
    /// StartCoroutineAsync, and the spinner is created only after jumping back to the Unity thread.
    /// ShouldSpinnerShow is checked after the delay, so a reply in the meantime cancels it.
    /// </summary>
    public IEnumerator CheckSpinner(int msDelay)
    {
        System.Threading.Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        if (ShouldSpinnerShow)
        {
            if (prize.ShowSpinner != ShouldSpinnerShow)
            {
                prize.ShowSpinner = ShouldSpinnerShow;
            }
            if (Spinner == null && SpinnerCenter != null)
            {
                // The spinner is loaded from Resources and parented under SpinnerCenter, keeping
                // its local layout. It is reset to unit scale and the center, with slight
                // transparency.
                Spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                Spinner.transform.SetParent(SpinnerCenter.transform, false);
                Spinner.transform.localScale = new Vector3(1f, 1f, 1f);
                Spinner.transform.localPosition = new Vector3(0, 0, 0);
                Spinner.GetComponent<Image>().color = new Color(1f, 1f, 1f, .9f);
                yield return Ninja.JumpBack;
            }
        }

        yield return Ninja.JumpToUnity;
    }

    public void DestroySpinner()
    {
        if (Spinner != null)
        {
            prize.ShowSpinner = false;
            Destroy(Spinner.gameObject);
            Spinner = null;
        }
    }

    /// <summary>
    /// Removes this object's event handlers and clears the static Instance. After that, static
    /// reply handlers skip the instance-only visuals.
    /// </summary>
    public void OnDestroy()
    {
        Player.Instance.PlayerLogout -= UpdateWithAnimation;
        Player.Instance.PlayerDataSaved -= UpdateWithAnimation;
        DataManager.Instance.UpdateFinished -= UpdateWithAnimation;
        Scroller.oldPrizeFinishedAnimating -= SetCanTap;
        Instance = null;
    }

    public void PlayTapBarAnimation()
    {
        iTween.PunchScale(TapMeter, iTween.Hash("amount", new Vector3(0.6f, 0.6f), "time", 0.75f, "ignoretimescale", true));
    }

    /// <summary>
    /// Picks which button effect plays. An ended prize stops both effects. Otherwise lightning and
    /// glow are mutually exclusive: one is started if stopped or fading, and the other is stopped.
    /// The stopping flags record each Stop. The electric sound is re-evaluated at the end.
    /// </summary>
    public static void PlayTapButtonEffect(bool turnLightningOn)
    {
        var inst = Instance;
        if (inst.prize.Status == PrizeStatus.Ended)
        {
            if (inst.TapLightningEffect.isPlaying)
            {
                inst.TapLightningEffect.Stop();
                inst.TapLightningEffectStopping = true;
            }

            if (inst.TapGlowEffect.isPlaying)
            {
                inst.TapGlowEffect.Stop();
                inst.TapGlowEffectStopping = true;
            }
        }
        else if (turnLightningOn)
        {
            // The first time lightning is requested, the haywire-button tutorial may be triggered.
            TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.FirstHaywireButton, true);
            if (inst.TapLightningEffect.isStopped || inst.TapLightningEffectStopping)
            {
                inst.TapLightningEffect.Play();
                inst.TapLightningEffectStopping = false;
            }

            inst.TapGlowEffect.Stop();
            inst.TapGlowEffectStopping = true;
        }
        else
        {
            if (inst.TapGlowEffect.isStopped || inst.TapGlowEffectStopping)
            {
                inst.TapGlowEffect.Play();
                inst.TapGlowEffectStopping = false;
            }

            inst.TapLightningEffect.Stop();
            inst.TapLightningEffectStopping = true;
        }
        TryPlayStaticSound();
    }

    /// <summary>
    /// Scales between half and full size. Integer division halves fullSize first: 150 gives 75, so
    /// percentOfSize 0.5 yields 112.5.
    /// </summary>
    private void AdjustEffectSize(ParticleSystem sys, int fullSize, float percentOfSize)
    {
        var half = fullSize/2;
        float size = half + (half*percentOfSize);
        sys.startSize = size;
    }

    /// <summary>
    /// Plays the electricity sound only when there is no loading screen, the instance exists, and
    /// its prize is PendingFulfillment and not ended. Any other state stops that sound.
    /// </summary>
    public static void TryPlayStaticSound()
    {
        if (Main.Instance.LoadingScreen == null && Instance != null && Instance.prize.ButtonStatus == ButtonStatus.PendingFulfillment &&
            Instance.prize.Status != PrizeStatus.Ended)
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.Electricity, 0, 0.1f, true);
        else
            StopStaticSound();
    }

    public static void StopStaticSound()
    {
        SoundManager.Instance.StopSound(SoundManager.SoundEffectsList.Electricity, true);
    }
}
