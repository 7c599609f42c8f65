/*
 * Drives the game's top bar: the coin, tap and spin counters, the raffle timer and the bonus wheel
 * area. Start registers the static Instance and hooks Player, DataManager and countdown events,
 * and OnDestroy unhooks them. Changed counts animate through Counter components, with the old*
 * fields remembering the last value shown. The bonus wheel turns on when the countdown reports it
 * has finished, and Update fades the wheel's CanvasGroup and steps its Animator by hand each
 * frame. Fewer than 6 taps turns the tap text red and starts a self-repeating blink.
 */
using Assets.Code.Managers;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using Debug = UnityEngine.Debug;

public class TopBarController : MonoBehaviour
{
    //Top Bar
    public Text PlayerCoinCount;
    public Text PlayerTapCount;
    public Text PlayerSpinCount;

    public Text RaffleTimeText;

    public Button BonusArea;

    public GameObject TapAndSpinsHolder;

    public GameObject RaffleTicket;

    public GameObject Coins;

    private int oldTapNumber = 0;
    private int oldCoinNumber = 0;
    private int oldSpinNumber = 0;

    public GameObject LowTapsWarning;

    public GameObject BonusWheelObject;

    /// <summary>
    /// Reads or writes the Animator's "SpinWheel" bool only while the wheel object is active and
    /// has an Animator; otherwise the getter returns false and the setter does nothing.
    /// </summary>
    public bool SpinWheel
    {
        get
        {
            if (BonusWheelObject.gameObject.activeSelf && BonusWheelAnimator != null)
            {
                return BonusWheelAnimator.GetBool("SpinWheel");
            }
            return false;
        }
        set
        {
            if (BonusWheelObject.gameObject.activeSelf && BonusWheelAnimator != null)
            {
                BonusWheelAnimator.SetBool("SpinWheel", value);
            }
        }
    }

    private Animator BonusWheelAnimator;

    private CanvasGroup TapCountCanvasGroup;

    private bool animateTapCount = false;

    private float startingTime;

    public CountDownTimer countDown;

    CanvasGroup bonusArea;


    public static TopBarController Instance;

    //On start set the counter text and other handlers up
    public void Start ()
    {
        // The static Instance is set in Start, so it is null until this runs.
        Instance = this;
        Player.Instance.UpdateTopBar += DisplayCounts;
        Player.Instance.PlayerLogout += Player_Logout;
        Player.Instance.UpdateBonusTimer += ResetTimer;
        DataManager.Instance.UpdateFinished += UpdateFinished;

        countDown.StatusChanged += SetBonusWheelStatus;

        BonusWheelAnimator = BonusWheelObject.GetComponent<Animator>();

        // The bonus area starts unclickable until the countdown status or a timer reset enables
        // it.
        bonusArea = BonusArea.GetComponent<CanvasGroup>();
        bonusArea.interactable = false;
        bonusArea.blocksRaycasts = false;

        // The old values start at the player's current values, so the first DisplayCounts does not
        // animate counts that have not changed.
        oldCoinNumber = Player.Instance.Coins;
        oldTapNumber = Player.Instance.Taps;
        oldSpinNumber = Player.Instance.Spins;
        DisplayCounts();
    }

    public void UpdateFinished()
    {
        // Unsubscribes itself so the counters are filled only after the first finished update.
        DataManager.Instance.UpdateFinished -= UpdateFinished;
        if (!Player.Instance.IsLoggedIn())
        {
            // A logged-out player sees the starting amounts from CurrencyManager, not the player's
            // own counts.
            PlayerSpinCount.text = UtilityFunctions.AddCommas(CurrencyManager.Instance.StartingSpins);
            PlayerCoinCount.text = UtilityFunctions.AddCommas(CurrencyManager.Instance.StartingCoins);
            PlayerTapCount.text = UtilityFunctions.AddCommas(CurrencyManager.Instance.StartingTaps);
        }
        else
        {
            PlayerSpinCount.text = UtilityFunctions.AddCommas(Player.Instance.Spins);
            PlayerCoinCount.text = UtilityFunctions.AddCommas(Player.Instance.Coins);
            PlayerTapCount.text = UtilityFunctions.AddCommas(Player.Instance.Taps);
        }
    }

    public void Update()
    {
        // The raffle timer refreshes every frame, even when logged out.
        RaffleTimeText.text = RaffleManager.Instance.GetShortTime();

        if (!Player.Instance.IsLoggedIn())
        {
            bonusArea.interactable = false;
            bonusArea.blocksRaycasts = false;
            return;
        }
        if (SpinWheel)
        {
            // The wheel fades at 0.8 alpha per second, about 1.25 s for a full fade. Capping
            // deltaTime at 0.03 limits any one frame's change to 0.024; at 60 fps each frame adds
            // about 0.013.
            Time.maximumDeltaTime = 0.03f;
            if (BonusWheelObject.GetComponent<CanvasGroup>().alpha <= 1)
            {
                BonusWheelObject.GetComponent<CanvasGroup>().alpha += (.8f * Time.deltaTime);
                if (BonusWheelObject.GetComponent<CanvasGroup>().alpha > 1)
                {
                    BonusWheelObject.GetComponent<CanvasGroup>().alpha = 1;
                }
            }
        }
        else
        {
            Time.maximumDeltaTime = 0.03f;
            if (BonusWheelObject.GetComponent<CanvasGroup>().alpha >= 0)
            {
                BonusWheelObject.GetComponent<CanvasGroup>().alpha -= (.8f * Time.deltaTime);
                if (BonusWheelObject.GetComponent<CanvasGroup>().alpha < 0)
                {
                    BonusWheelObject.GetComponent<CanvasGroup>().alpha = 0;
                }
            }
        }

        if (BonusWheelAnimator != null && BonusWheelAnimator.gameObject.activeSelf)
        {
            Time.maximumDeltaTime = 0.03f;
            // The Animator is advanced by hand with this frame's deltaTime.
            BonusWheelAnimator.Update(Time.deltaTime);
        }
    }

    public void RemoveTimer(int time)
    {
        if (countDown != null)
        {
            // No-op when no countdown is assigned.
            countDown.SubtractDuration(time);
        }
    }

    public void Player_Logout()
    {
        // DisplayCounts sees the logged-out state, hides the bonus area and stops the tap blink;
        // the next lines also make the area unclickable.
        DisplayCounts();
        bonusArea.interactable = false;
        bonusArea.blocksRaycasts = false;
        bonusArea.alpha = 0;
    }

    public void ResetTimer()
    {
        // A TimeTilBonus of 90000 is passed to the countdown as 90. The status is then applied at
        // once instead of waiting for StatusChanged.
        countDown.SetTimer(Player.Instance.TimeTilBonus / 1000f);
        SetBonusWheelStatus(countDown.FinishedCountdown);
    }

    private void SetBonusWheelStatus(bool active)
    {
        bonusArea.interactable = active;
        bonusArea.blocksRaycasts = active;
        // Order matters: when activating, this first write is ignored because the wheel is still
        // inactive, and the write after SetActive takes effect. When deactivating, this write
        // clears the bool while the wheel is still active.
        SpinWheel = active;
        BonusWheelObject.gameObject.SetActive(active);
        SpinWheel = active;
        BonusWheelObject.GetComponent<Image>().gameObject.SetActive(true);
        BonusWheelObject.GetComponentInChildren<Image>().gameObject.SetActive(true);
    }

    //When we click on the coins to go to the spin center we want to remove the tutorial first
    public void GoToSpinCenter()
    {
        // Removes any tutorial modal before opening a center; the three methods below repeat this
        // for the other centers.
        ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
        ModalManager.Instance.InstanceModal(ModalTypes.SpinCenter, null, null);
    }

    //Same for raffles
    public void GoToRaffleCenter()
    {
        ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
        ModalManager.Instance.InstanceModal(ModalTypes.RaffleCenter, null, null);
    }

    //Same for taps
    public void GoToTapCenter()
    {
        ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
        ModalManager.Instance.InstanceModal(ModalTypes.TapCenter, null, null);
    }

    //Same Thing For Coins
    public void GoToCoinCenter()
    {
        ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
        ModalManager.Instance.InstanceModal(ModalTypes.CoinCenter, null, null);
    }

    //Display the data 
    void DisplayCounts()
    {
        if (Player.Instance.IsLoggedIn())
        {
            // With the spin center closed, only changed counts animate. With it open, all three
            // re-animate with DontCountFirstSet turned on.
            if (SpinCenter.Instance == null)
            {
                if (oldCoinNumber != Player.Instance.Coins)
                {
                    PlayerCoinCount.GetComponent<Assets.Code.Counter>().AnimateCount(Player.Instance.Coins, 2, 3f, "{0}");
                    oldCoinNumber = Player.Instance.Coins;
                }

                if (oldTapNumber != Player.Instance.Taps)
                {
                    PlayerTapCount.GetComponent<Assets.Code.Counter>().AnimateCount(Player.Instance.Taps, 2, 3f, "{0}");
                    oldTapNumber = Player.Instance.Taps;
                }

                if (oldSpinNumber != Player.Instance.Spins)
                {
                    PlayerSpinCount.GetComponent<Assets.Code.Counter>().AnimateCount(Player.Instance.Spins, 2, 3f, "{0}");
                    oldSpinNumber = Player.Instance.Spins;
                }

                // After the updates above, an old value of zero means the count is zero, so its
                // text is written directly with commas.
                if (oldCoinNumber == 0 && PlayerCoinCount != null)
                {
                    PlayerCoinCount.text = UtilityFunctions.AddCommas(Player.Instance.Coins);
                }
                if (oldSpinNumber == 0 && PlayerSpinCount != null)
                {
                    PlayerSpinCount.text = UtilityFunctions.AddCommas(Player.Instance.Spins);
                }
                if (oldTapNumber == 0 && PlayerTapCount != null)
                {
                    PlayerTapCount.text = UtilityFunctions.AddCommas(Player.Instance.Taps);
                }
            }
            else
            {
                var countText = PlayerCoinCount.GetComponent<Assets.Code.Counter>();

                countText.DontCountFirstSet = true;
                countText.AnimateCount(Player.Instance.Coins, 2, 3f, "{0}");
                oldCoinNumber = Player.Instance.Coins;

                countText = PlayerTapCount.GetComponent<Assets.Code.Counter>();

                countText.DontCountFirstSet = true;
                countText.AnimateCount(Player.Instance.Taps, 2, 3f, "{0}");
                oldTapNumber = Player.Instance.Taps;

                countText = PlayerSpinCount.GetComponent<Assets.Code.Counter>();
                countText.DontCountFirstSet = true;
                countText.AnimateCount(Player.Instance.Spins, 2, 3f, "{0}");
                oldSpinNumber = Player.Instance.Spins;
            }

            bonusArea.alpha = 1;
        }
        else
        {
            bonusArea.alpha = 0;
        }

        // Counts 0 through 5 start the low-tap warning; 6 or more, or logging out, stops it.
        if (Player.Instance.IsLoggedIn() && Player.Instance.Taps < 6)
        {
            SetStartAnimation();
        }
        else
        {
            SetStopAnimationValues();
        }
    }

    private void SetStartAnimation()
    {
        // Only black text is switched to red, so any other colour is left as it is.
        if (PlayerTapCount.color == Color.black)
        {
            PlayerTapCount.color = Color.red;
        }

        // The flag prevents stacking blink loops, and no blink starts while a loading screen
        // exists.
        if (animateTapCount == false && Main.Instance.LoadingScreen == null)
        {
            animateTapCount = true;
            BlinkTapCount();
        }
    }

    private void SetStopAnimationValues()
    {
        if (PlayerTapCount.color == Color.red)
        {
            PlayerTapCount.color = Color.black;
        }
        animateTapCount = false;
    }

    /// <summary>
    /// Loops by passing itself as the completion callback of each 1.5 s fade. Once animateTapCount
    /// is false, the loop stops the next time alpha is 1. The fade-in branch does not check the
    /// flag, so a stopped blink always ends fully visible.
    /// </summary>
    public void BlinkTapCount()
    {
        if (TapCountCanvasGroup == null)
        {
            // The CanvasGroup is looked up once and cached; without one, no blink runs.
            TapCountCanvasGroup = PlayerTapCount.GetComponent<CanvasGroup>();
        }

        if (TapCountCanvasGroup == null)
        {
            return;
        }
        if (TapCountCanvasGroup.alpha == 1)
        {
            if (animateTapCount)
            {
                StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapCountCanvasGroup, 1, 0, 1.5f, BlinkTapCount));
            }
        }
        else
        {
            StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapCountCanvasGroup, 0, 1, 1.5f, BlinkTapCount));
        }
    }

    //Unhook the handlers on destroy
    public void OnDestroy() 
	{
        // Removing a handler that UpdateFinished has already removed is harmless for C# events.
        DataManager.Instance.UpdateFinished -= UpdateFinished;
        Player.Instance.UpdateTopBar -= DisplayCounts;
        Player.Instance.PlayerLogout -= Player_Logout;
        Player.Instance.UpdateBonusTimer -= ResetTimer;
        countDown.StatusChanged -= SetBonusWheelStatus;
    }
}
