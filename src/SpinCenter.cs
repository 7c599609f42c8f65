/*
 * Drives a screen's top-bar counters (taps, coins, spins) and a temporary loading spinner overlay.
 * Start registers the static Instance and subscribes to ad, bonus and player events, and OnDestroy
 * removes those same handlers. StartSpinner runs CheckDelay as a ThreadNinja coroutine: it waits
 * on a background thread, then switches to the Unity thread to show the spinner. DestroySpinner
 * hides the spinner and clears both show flags, whether a timeout or an event triggers it.
 * SetNumbers animates only the counters whose player value has changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Assets.Code;
using Assets.Code.Managers;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;

public class SpinCenter : MonoBehaviour
{
    public static SpinCenter Instance;

    public GameObject SpinnerCenter;

    public GameObject SpinnerBackground;

    private bool _shouldShowSpinner;
    /// <summary>
    /// When true, the spinner shows with no delay and times out after 10 seconds instead of 5.
    /// </summary>
    public bool ShouldShowSpinner { get { return _shouldShowSpinner; } set { _shouldShowSpinner = value; } }

    public Text Spins;
    public Text Coins;
    public Text Taps;
    /// <summary>
    /// These hold the last values sent to each counter, so SetNumbers animates only real changes.
    /// </summary>
    private int _oldSpinNumber;
    private int _oldCoinNumber;
    private int _oldTapNumber;

    public GameObject Options;
    public AvatarScroller optionsScroller;

    /// <summary>
    /// Null while no spinner is shown; CheckDelay uses this to avoid creating a second spinner.
    /// </summary>
    private SpinnerRotation _spinner = null;

    private CanvasGroup countGoup;

    private void Awake()
    {
    }

    private void Start()
    {
        // Instance is assigned in Start, not Awake, so other scripts reading it before this runs
        // get null.
        Instance = this;
        TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.DownToFiveTaps, false);
        AdManager.Instance.StartSpinners += StartSpinner;
        AdManager.Instance.DestroySpinners += DestroySpinner;
        BonusAnimationControllerScript.StartSpinner += StartSpinner;
        Player.Instance.BonusReadyAPIReturned += DestroySpinner;
        Player.Instance.UpdateTopBar += SetNumbers;

        GlobalOptimizations.Instance.OptimizationUpdate();

        //Set numbers
        Taps.GetComponent<Counter>().AnimateCount(Player.Instance.Taps, 2, 3f, "{0}");
        Coins.GetComponent<Counter>().AnimateCount(Player.Instance.Coins, 2, 3f, "{0}");
        Spins.GetComponent<Counter>().AnimateCount(Player.Instance.Spins, 2, 3f, "{0}");
        // Storing the starting values means the first SetNumbers call skips counters that have not
        // changed.
        _oldCoinNumber = Player.Instance.Coins;
        _oldTapNumber = Player.Instance.Taps;
        _oldSpinNumber = Player.Instance.Spins;
    }

    public GameObject GetSpinnerCenter()
    {
        return SpinnerCenter;
    }

    public void SetNumbers()
    {
        if(_oldCoinNumber != Player.Instance.Coins)
        {
            Coins.GetComponent<Counter>().AnimateCount(Player.Instance.Coins, 2, 3f, "{0}");
            _oldCoinNumber = Player.Instance.Coins;
        }
        if(_oldTapNumber != Player.Instance.Taps)
        {
            Taps.GetComponent<Counter>().AnimateCount(Player.Instance.Taps, 2, 3f, "{0}");
            _oldTapNumber = Player.Instance.Taps;
        }
        if(_oldSpinNumber != Player.Instance.Spins)
        {
            Spins.GetComponent<Counter>().AnimateCount(Player.Instance.Spins, 2, 3f, "{0}");
            _oldSpinNumber = Player.Instance.Spins;
        }

        // After the checks above, each old value equals the current one, so a zero value also
        // writes its label directly. For example, coins dropping from 50 to 0 start an animation
        // and also set the text to the formatted zero at once.
        if (_oldCoinNumber == 0 && Coins != null)
        {
            Coins.text = UtilityFunctions.AddCommas(Player.Instance.Coins);
        }
        if (_oldSpinNumber == 0 && Spins != null)
        {
            Spins.text = UtilityFunctions.AddCommas(Player.Instance.Spins);
        }
        if (_oldTapNumber == 0 && Taps != null)
        {
            Taps.text = UtilityFunctions.AddCommas(Player.Instance.Taps);
        }
    }

    public void OnDestroy()
    {
        Instance = null;
        AdManager.Instance.DestroySpinners -= DestroySpinner;
        AdManager.Instance.StartSpinners -= StartSpinner;
        BonusAnimationControllerScript.StartSpinner -= StartSpinner;
        Player.Instance.BonusReadyAPIReturned -= DestroySpinner;
        Player.Instance.UpdateTopBar -= SetNumbers;
        // This runs after unsubscribing so a visible spinner is removed and AdManager's flag is
        // reset as the screen goes away.
        DestroySpinner();
        tag = "Untagged";
        Resources.UnloadUnusedAssets();
        GlobalOptimizations.Instance.RunOptimizationUpdate();
    }

    public void StartSpinner()
    {
        // A request not forced by this class waits 500 ms first. CheckDelay reads the flags again
        // afterwards, so if DestroySpinner ran during the wait, nothing is shown.
        if (ShouldShowSpinner == false)
        {
            Main.Instance.StartCoroutineAsync(CheckDelay(500));
        }
        else
        {
            Main.Instance.StartCoroutineAsync(CheckDelay(0));
        }
    }

    private IEnumerator CheckDelay(int msDelay )
    {
        // This sleep runs on the background thread, so it does not block rendering.
        Thread.Sleep(msDelay);

        // Unity objects may only be touched on the main thread, so everything below runs after
        // this switch.
        yield return Ninja.JumpToUnity;

        if (AdManager.Instance.ShouldShowSpinner == true || ShouldShowSpinner == true)
        {
            if (SpinnerBackground != null)
            {
                SpinnerBackground.gameObject.SetActive(true);
            }

            if (_spinner == null && SpinnerCenter != null)
            {
                _spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                _spinner.transform.SetParent(SpinnerCenter.transform, false);
                _spinner.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                _spinner.transform.localPosition = new Vector3();

                if (ShouldShowSpinner)
                {
                    // The timeout calls DestroySpinner by name, so renaming that method would
                    // silently break it.
                    Invoke("DestroySpinner", 10.0f);
                }
                else
                {
                    Invoke("DestroySpinner", 5.0f);
                }

                yield return Ninja.JumpBack;
            }
        }
    }

    private void DestroySpinner()
    {
        if (_spinner != null)
        {
            Destroy(_spinner.gameObject);
            _spinner = null;
        }

        if (SpinnerBackground != null)
        {
            SpinnerBackground.gameObject.SetActive(false);
        }

        // Both flags are cleared, so a later spinner needs a fresh request.
        AdManager.Instance.ShouldShowSpinner = false;
        ShouldShowSpinner = false;
    }

    public void ClosePopup()
    {
        // The popup cannot close while the wheel spins; an error modal is shown instead.
        if (SpinWheelManager.Instance.IsSpinning)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You have too much to lose to leave now. Your wheel is spinning.", "Subtitle");
            return;
        }

        Modal modal = GetComponentInParent<Modal>();
        ModalManager.Instance.RemoveModal(modal);
    }

    public void SpawnSharePrize()
    {
        ModalManager.Instance.InstanceModal(ModalTypes.SharePrize);
    }
}
