/*
 * Runs one slot spin from start to payout. StartSpinning takes the bet off the shown balance,
 * starts every reel and asks the spin API for a result, with FinishSpinning as the callback.
 * FinishSpinning parses the reply into fields: per-reel symbols, win amount, paying lines and
 * server balances. It then tells each reel where to stop. Update polls the last reel and, once it
 * stops, AwardWin shows the win by lighting symbols on each paying line, growing pay line images,
 * running reel effects and timing the coin display and hide with Invoke. Those fields hold one
 * spin's result until the next reply overwrites them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code;
using Assets.Code.Managers;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
///     SlotMachineReels handles spinning the reels
/// </summary>
public class SlotMachineReels : MonoBehaviour
{
    public GameObject SlotImagePrefab;

    public Sprite[] slotReelSprites = new Sprite[9];

    /// <summary>
    /// Replaced in Awake by every SlotMachineReel found under this object; Update,
    /// showWinEffectsOnReel and showWin index up to 4, so at least five reels must be present.
    /// </summary>
    private SlotMachineReel[] slots = new SlotMachineReel[5];

    public SlotMachine slotMachine;

    public CanvasGroup RewardInformationGroup;

    public Text WinAmountText;

    public ParticleSystem confetti;

    public bool SlotSpinPrepared;

    private int NextSlotSpinID;

    private int CoinsWon;
    /// <summary>
    /// Snapshot of CoinsWon taken in AwardWin, read by showWin and by the delayed showCoinsAwarded.
    /// </summary>
    private int CoinsWonLast;

    private bool IsJackpot;

    private bool IsBonus;

    private Dictionary<int, spriteTypes[]> reelResults = new Dictionary<int, spriteTypes[]>();

    private List<LinePay> linePays = new List<LinePay>();

    private string slotSpinResultCallback = string.Empty;

    private Coroutine fadeRewardGroup;

    private Coroutine animateRewardGroupCR;

    private int jackpotAmount = 10000;

    /// <summary>
    /// Balance reported by the server, written to Player.Instance.Coins only in showCoinsAwarded,
    /// so the shown coins change after the win is revealed.
    /// </summary>
    private int playerCoinsRemaining;
    private Coroutine WinEffects;

    /// <summary>
    /// Maps a line number (1 to 9) to the row to read on each of the five reels, so entry i is the
    /// place on reel i; showWin reads it per matched reel.
    /// </summary>
    private readonly Dictionary<int, reelPlaces[]> payLineChart =
        new Dictionary<int, reelPlaces[]>
        {
            {1, new[] {reelPlaces.middle, reelPlaces.middle, reelPlaces.middle, reelPlaces.middle, reelPlaces.middle}},
            {2, new[] {reelPlaces.top, reelPlaces.top, reelPlaces.top, reelPlaces.top, reelPlaces.top}},
            {3, new[] {reelPlaces.bottom, reelPlaces.bottom, reelPlaces.bottom, reelPlaces.bottom, reelPlaces.bottom}},
            {4, new[] {reelPlaces.top, reelPlaces.middle, reelPlaces.bottom, reelPlaces.middle, reelPlaces.top}},
            {5, new[] {reelPlaces.bottom, reelPlaces.middle, reelPlaces.top, reelPlaces.middle, reelPlaces.bottom}},
            {6, new[] {reelPlaces.middle, reelPlaces.bottom, reelPlaces.middle, reelPlaces.top, reelPlaces.middle}},
            {7, new[] {reelPlaces.middle, reelPlaces.top, reelPlaces.middle, reelPlaces.bottom, reelPlaces.middle}},
            {8, new[] {reelPlaces.top, reelPlaces.top, reelPlaces.middle, reelPlaces.top, reelPlaces.top}},
            {9, new[] {reelPlaces.bottom, reelPlaces.bottom, reelPlaces.middle, reelPlaces.bottom, reelPlaces.bottom}}
        };

    public float winEffectSpeed { get { return 0.85f; } }

    public enum spriteTypes
    {
        bar,
        bar2,
        bar3,
        seven,
        bell,
        coin,
        almeria,
        tappertina
    }

    public enum reelPlaces
    {
        bottom = 1,
        middle = 2,
        top = 3
    }

    private class LinePay
    {
        public int LineNumber;
        public int Amount;
        public int Matches;
    }

    public void Awake()
    {
        slots = gameObject.GetComponentsInChildren<SlotMachineReel>();
    }

    public void Start()
    {

        jackpotAmount = CurrencyManager.Instance.SL_JackpotAmount;
        playerCoinsRemaining = Player.Instance.Coins;
    }

    /// <summary>
    ///     If the reels are not all stopped and spinning already do nothing.
    ///     make the API call and start spinning the reels.
    /// </summary>
    public void StartSpinning()
    {
        // A spin request is ignored unless every reel is stopped, which also blocks a second API
        // call while one is in flight.
        if (slots.Any(s => s.reelState != SlotMachineReel.ReelState.stopped))
        {
            return;
        }
        APIManager.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.SlotMachineSpin, FinishSpinning,
                                                                           new List<object>
                                                                           {
                                                                               slotMachine.betAmount
                                                                           }));

        for (var i = 0; i < slots.Length; i++)
        {
            slots[i].startSpinning();
        }
        hideWin();
        // The bet is taken off the shown balance before the server answers; the failure branch in
        // FinishSpinning adds it back.
        slotMachine.UpdateCoins(slotMachine.betAmount * -1);
        slotMachine.IsSpinningReels = true;
        SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_SpinReelLoop);
    }

    public void FinishSpinning(string data)
    {
        var json = JSON.Parse(data);
        if(json == null)
        {
            // Null JSON means the reply could not be parsed; the connection error modal gets
            // FinishSpinning again so a retry feeds back into this method.
            ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.SlotMachineSpin, null), FinishSpinning);
            return;
        }
        if (!json["Success"].AsBool)
        {
            // no spin: the reels come to rest with no win and the bet goes back
            CoinsWon = 0;
            for (var i = 0; i < slots.Length; i++)
            {
                slots[i].reelState = SlotMachineReel.ReelState.bouncing;
            }
            slotMachine.UpdateCoins(slotMachine.betAmount);
            return;
        }
        ParseSpinInfo(json);
        // Each reel gets a larger rotation count than the one before it, so reels stop left to
        // right; for example 1.2, then 1.2 plus 0.22 to 3.65, and so on.
        var randomRotations = Random.Range(0.95f, 1.75f);
        for (var i = 0; i < slots.Length; i++)
        {
            slots[i].FinishSpinning(reelResults[i], randomRotations);

            // spin the reels for a little while to keep players from knowing next spin.
            randomRotations += Random.Range(.22f, 3.65f);
        }
    }

    public void Update()
    {
        // Only the last reel is checked because it receives the largest rotation count; AwardWin
        // clears IsSpinningReels, so this fires once per spin.
        if (slotMachine.IsSpinningReels && slots[4].reelState == SlotMachineReel.ReelState.stopped)
        {
            reelsFinishedSpinning();
        }
    }

    public void HoldResult(string data)
    {
        // Stored only for the debug log in AwardWin.
        slotSpinResultCallback = data;
    }

    private void ParseSpinInfo(JSONNode json)
    {
        CoinsWon = json["CoinsWon"].AsInt;
        if (!json["IsJackpot"].AsBool)
        {
            // Non-jackpot wins are scaled by betAmount / 100 in integer division: a bet of 250
            // doubles the reported coins, and a bet under 100 makes the win zero.
            CoinsWon *= slotMachine.betAmount / 100;
        }
        // Clearing first keeps lines from an earlier spin out of this spin's highlights.
        linePays.Clear();
        foreach (JSONNode line in json["LinePays"].AsArray)
        {
            var linePay = new LinePay();
            linePay.LineNumber = line["LineNumber"].AsInt;
            linePay.Amount = line["Amount"].AsInt;
            linePay.Matches = line["Matches"].AsInt;
            linePays.Add(linePay);
        }
        var reelKey = 0;
        var reelResultIndex = 0;
        // Each entry of Wheels fills reelResults under keys 0, 1, 2… matching reel index; a wheel
        // with more than three symbols would overrun the three-slot array, and fewer than one
        // wheel per reel makes FinishSpinning's lookup fail or reuse an old entry.
        foreach (JSONNode wheel in json["Wheels"].AsArray)
        {
            reelResultIndex = 0;
            var sprites = new spriteTypes[3];
            foreach (JSONNode sprite in wheel.AsArray)
            {
                // Server integers are cast straight to spriteTypes by position, so the server's
                // numbering must follow the enum order.
                sprites[reelResultIndex++] = (spriteTypes)sprite.AsInt;
            }
            reelResults[reelKey++] = sprites;
        }

        IsJackpot = json["IsJackpot"].AsBool;

        IsBonus = json["IsBonus"].AsBool;

        jackpotAmount = json["JackpotAmount"].AsInt;
        Player.Instance.Taps = json["TapsRemaining"].AsInt;
        playerCoinsRemaining = json["CoinsRemaining"].AsInt;
        Player.Instance.Spins = json["SpinsRemaining"].AsInt;
    }

    /// <summary>
    ///     Al the reels are stopped display results
    /// </summary>
    private void reelsFinishedSpinning()
    {
        SoundManager.Instance.StopSound(SoundManager.SoundEffectsList.SL_SpinReelLoop);
        AwardWin();
    }
    /// <summary>
    ///     When the reels are all stopped show if you won anything.
    /// </summary>
    public void AwardWin()
    {
        slotMachine.IsSpinningReels = false;
        CoinsWonLast = CoinsWon;
        showWin();
        //Set Jackpot to final amount after spin
        if ((CurrencyManager.Instance.SL_JackpotAmount - jackpotAmount) > 10)
        {
            CurrencyManager.Instance.SL_JackpotAmount = jackpotAmount;
        }
        Debug.Log(slotSpinResultCallback);
    }

    private void showWin()
    {
        // With no win the reels just drop any lit images and no sound, text or timers start.
        if (CoinsWonLast <= 0)
        {
            foreach(SlotMachineReel reel in slots)
            {
                reel.clearLitImages();
            }
            return;
        }
        SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_PreWin);
        WinAmountText.text = UtilityFunctions.AddCommas(CoinsWonLast) + " COINS!";

        // The coin total appears one second in and everything is hidden at four seconds.
        Invoke("showCoinsAwarded", 1.0f);
        Invoke("hideWin", 4.0f);
        slotMachine.PayLineGroup.alpha = 1.0f;
        StartCoroutine("growLine");

        // Matches counts reels from the left, so a line with 3 matches flashes reels 0, 1 and 2 at
        // that line's row on each.
        foreach (LinePay line in linePays)
        {
            for (var i = 0; i < line.Matches; i++)
            {
                Debug.Log("Flashing reel: " + i + "payline: " + line.LineNumber);
                slots[i].setFlashReelObject(payLineChart[line.LineNumber][i]);
            }
        }

        // Any earlier effects coroutine is stopped so two sequences never drive the reels at once.
        if(WinEffects != null)
        {
            StopCoroutine(WinEffects);
        }

        WinEffects = StartCoroutine("showWinEffectsOnReel"); 
    }

    private void showCoinsAwarded()
    {

        // The bigger sound needs a win over twice the bet: with a bet of 100, 250 coins gets
        // SL_WinMedium and 200 gets SL_Win; over 10000 also fires confetti.
        if (CoinsWonLast > slotMachine.betAmount * 2)
        {
            if (CoinsWonLast > 10000)
            {
                confetti.Play(true);
            }
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_WinMedium);
        }
        else
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_Win);
        }

        // Stopping the running fade first keeps a fade-out from hideWin from fighting this
        // fade-in.
        if (fadeRewardGroup != null)
        {
            StopCoroutine(fadeRewardGroup);
        }
        fadeRewardGroup = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(
                    RewardInformationGroup, RewardInformationGroup.alpha,
                    1, 3));
        

        if (animateRewardGroupCR != null)
        {
            StopCoroutine(animateRewardGroupCR);
        }
        animateRewardGroupCR = StartCoroutine("animateRewardGroup");

        Player.Instance.Coins = playerCoinsRemaining;
        // A change of zero refreshes the display from the balance just copied from the server.
        slotMachine.UpdateCoins(0);
    }

    /// <summary>
    /// After winning an animation plays on the end of the panel. 
    /// This makes the stars twinkle.
    /// </summary>
    private IEnumerator animateRewardGroup()
    {
        for(int i = 0; i < slotMachine.RewardStars.Count(); i++)
        {
            var star = slotMachine.RewardStars[i];
            var rotScale = Random.Range(80f, 130.2f);
            iTween.PunchRotation(star.gameObject, new Vector3(0, 0, rotScale), 10);
            star.gameObject.transform.localScale = new Vector3(1.0f, 1.0f,1.0f);
        }

        var delay = 0.35f;
        var volume = 0f;
        bool animating = true;
        int previousIndex = -1;
        // Star indices are drawn from 0 to 4, so RewardStars needs at least five entries.
        int index = Random.Range(0,5);

        do
        {
            // Redraws until the index differs from the last one, so the same star never twinkles
            // twice in a row.
            while(index == previousIndex)
            {
                index = Random.Range(0,5);    
            }

            previousIndex = index;
            var star = slotMachine.RewardStars[index];
            var scale = Random.Range(0.5f, 1.1f);
            
            
            star.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            iTween.PunchScale(star.gameObject, new Vector3(scale, scale, 0), 1f);

            // Volume starts at zero, so the first twinkle is silent and each later one is 0.2
            // louder, while the gap between twinkles grows by 0.02 seconds.
            if (volume != 0)
            {
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_Stars, 0, .15f * volume);
            }

            yield return new WaitForSeconds(delay);
            delay += 0.02f;
            volume += 0.2f;

            // The loop ends once hideWin has faded the reward group to half alpha or less.
            if (RewardInformationGroup.alpha <= 0.5f)
            {
                animating = false;
                break;
            }
        } while (animating);

        // Stops every running iTween tween, including the punch effects started above.
        iTween.Stop();
    }

    /// <summary>
    ///     In the outcome show the animations on the reels that won, paylines grow, etc.
    /// </summary>
    private IEnumerator showWinEffectsOnReel()
    {
        var count = 0;
        var sequencer = 1f;
        var nextStart = 1f;
        do
        {
            // Reel 0 fires on the first frame; each later reel waits until sequencer falls another
            // 0.06, about 0.07 seconds at the 0.85 rate, so effects ripple left to right.
            if (nextStart >= sequencer)
            {
                slots[count].showWinEffects();
                count++;
                nextStart -= 0.06f;
            }
            sequencer -= (Time.deltaTime * winEffectSpeed);

            yield return null;
        } while (count < 5);
    }

    /// <summary>
    ///     The winning paylines grow using the image fill, until full or hidden.
    /// </summary>
    private IEnumerator growLine()
    {
        // Works on a copy so that ParseSpinInfo clearing linePays for a new spin cannot change the
        // list mid-loop.
        LinePay[] lines = new LinePay[linePays.Count];
        linePays.CopyTo(lines);
        var fill = 0.0f;
        do
        {
            foreach(var line in lines)
            {
                var img = slotMachine.PayLines[line.LineNumber - 1];
                img.SetActive(true);
                var imgComp = img.GetComponent<Image>();
                // Fill rises by frame time, so each line fills in about one second; fill keeps
                // only the last line's value, and the loop ends when that is full or the pay line
                // group is hidden.
                imgComp.fillAmount += Time.deltaTime;
                fill = imgComp.fillAmount;
            }
            yield return null;
        } while (fill < 1.0f && slotMachine.PayLineGroup.alpha > 0);
    }

    /// <summary>
    ///     Hide winning animations, start fading outcome label.
    /// </summary>
    private void hideWin()
    {
        // Called at the start of every spin and four seconds after a win, so the previous win
        // display is cleared either way.
        slotMachine.fadePayLinesAfterWin();

        if (fadeRewardGroup != null)
        {
            StopCoroutine(fadeRewardGroup);
        }
        // Only fades when something is visible, avoiding a needless coroutine on an already hidden
        // group.
        if (RewardInformationGroup.alpha != 0)
        {
            fadeRewardGroup = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(
                    RewardInformationGroup, RewardInformationGroup.alpha,
                    0, 3));
        }
    }

    private void ShowRateModal()
    {
        ModalManager.Instance.InstanceModal(ModalTypes.RateModal);
    }

    private void EnsureResult()
    {
        var spinner = slotMachine.Spinner;
        // Builds a spinner from the Resources prefab under SpinnerCenter, centred and at unit
        // scale, only when none exists and a centre object is set.
        if (spinner == null && slotMachine.SpinnerCenter != null)
        {
            spinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
            spinner.transform.SetParent(slotMachine.SpinnerCenter.transform, false);
            spinner.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            spinner.transform.localPosition = new Vector3();
        }
    }

    private void DestroySpinner()
    {
        // Removing the spinner also runs AwardWin to show whatever result is stored.
        if (slotMachine.Spinner != null)
        {
            Destroy(slotMachine.Spinner.gameObject);
            slotMachine.Spinner = null;
            AwardWin();
        }
    }
}
