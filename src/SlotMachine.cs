/*
 * Drives the slot machine screen: it fills the pay table from CurrencyManager, animates the pull
 * handle, starts the reels through ReelsController and shows or fades the pay-line overlay. A pull
 * runs pullHandle, which only sets flags; Update then calls checkHandle each frame to shrink the
 * handle to half height, call triggerReels, and grow the handle back. Every pay-line fade uses one
 * coroutine slot, PayLineFadingCR, so each new fade stops the previous one first, and
 * checkPaylines reads that slot to decide when to auto-hide. The jackpot display grows in Update
 * from the shared CurrencyManager amount.
 */
using Assets.Code;
using Assets.Code.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SlotMachine : MonoBehaviour
{
    public Text TxtJackPot;
    public Text TxtPlayerCoins;
    public Text TxtBetAmount;
    public Button betButton;

    public CanvasGroup InstructionsGroup;
    public CanvasGroup PayLineGroup;
    public CanvasGroup PayTable;
    public CanvasGroup Reels;
    public CanvasGroup MiniGame;

    public SlotMachineReels ReelsController;

    /// <summary>
    /// Cycled by BetClicked through 100, 200 and 300, and checked against the player's coins in
    /// triggerReels before a spin.
    /// </summary>
    public int betAmount = 100;
    public GameObject handle;
    public bool IsSpinningReels;

    public SpinnerRotation Spinner;
    public GameObject SpinnerCenter;
    public Image PullKnob;
    public Text JackpotText;

    /// <summary>
    /// Handle of the FlashHandle loop. pullHandle stops it and sets it to null, and
    /// QuestionMarkClicked does nothing while it is set.
    /// </summary>
    private Coroutine knobFlash = null;
    private Coroutine jackpotFlash = null;
    private bool pullKnobFlashingDown = false;
    private bool jackpotFlashingDown = false;

    /// <summary>
    /// handleReady and handlePulled together give the handle phase: ready and not pulled is idle,
    /// pulled is moving down, and neither is moving back up.
    /// </summary>
    private bool handleReady = true;
    private bool handlePulled = false;
    /// <summary>
    /// Full height read in Start. handleGoal is half of it, and the downward pull triggers the
    /// reels there.
    /// </summary>
    private float handleHeight;
    private float handleGoal;


    public GameObject[] PayLines = new GameObject[9];
    public Image[] RewardStars = new Image[5];
    public Text[] coinPayouts = new Text[3];
    public Text[] bellPayouts = new Text[3];
    public Text[] sevenPayouts = new Text[3];
    public Text[] barPayouts = new Text[3];
    public Text[] twoBarPayouts = new Text[3];
    public Text[] threeBarPayouts = new Text[3];

    /// <summary>
    /// The single running pay-line fade. Null means no fade is running, which checkPaylines
    /// requires before it auto-hides the lines.
    /// </summary>
    private Coroutine PayLineFadingCR;
    /// <summary>
    /// Real time at which the pay lines were last shown, used for the five-second auto-hide.
    /// </summary>
    private float payLinesShownTime;
    private bool showAllPaylines = false;

    private Counter counter;

    public void Awake()
    {
        TxtBetAmount.text = "BET: " + betAmount + " COINS";
        // The counter is animated toward the player's coin total with the arguments 2 and 3.0f,
        // the same call UpdateCoins makes.
        counter = GetComponentInChildren<Counter>();
        counter.AnimateCount(Player.Instance.Coins, 2, 3.0f);

        // Each pay array is read at indexes 0 to 2. A shorter array or an unassigned label throws,
        // and the catch logs the message, leaving the remaining labels unset.
        try
        {
            for (int i = 0; i < 3; i++)
            {
                coinPayouts[i].text = CurrencyManager.Instance.SL_CoinsPays[i];
            }
            for (int i = 0; i < 3; i++)
            {
                bellPayouts[i].text = CurrencyManager.Instance.SL_BellsPays[i];
            }
            for (int i = 0; i < 3; i++)
            {
                sevenPayouts[i].text = CurrencyManager.Instance.SL_SevensPays[i];
            }
            for (int i = 0; i < 3; i++)
            {
                barPayouts[i].text = CurrencyManager.Instance.SL_Bar1Pays[i];
            }
            for (int i = 0; i < 3; i++)
            {
                twoBarPayouts[i].text = CurrencyManager.Instance.SL_Bar2Pays[i];
            }
            for (int i = 0; i < 3; i++)
            {
                threeBarPayouts[i].text = CurrencyManager.Instance.SL_Bar3Pays[i];
            }
            JackpotText.text = CurrencyManager.Instance.SL_JackPotDescriptionPays;

        }
        catch (Exception EX)
        {
            LoggingManager.Instance.logError("Error setting payout values on slot machine. EX: " + EX.Message);
        }
    }

    /// <summary>
    /// Adds the given amount to the player's coins, then animates the counter to the new total.
    /// With the default of zero nothing is added and the counter's _count is left alone. With a
    /// nonzero amount, _count is set to the new total first.
    /// </summary>
    public void UpdateCoins(int amountToArtificiallyAdd=0)
    {
        Player.Instance.Coins += amountToArtificiallyAdd;

        if (amountToArtificiallyAdd != 0)
        {
            counter._count = Player.Instance.Coins;
        }
        counter.AnimateCount(Player.Instance.Coins, 2, 3.0f);
    }

    public void Start()
    {
        // checkHandle moves the height between handleHeight and handleGoal. For a 300-unit handle
        // the goal is 150.
        handleHeight = ((RectTransform)handle.transform).GetHeight();
        handleGoal = handleHeight / 2f;

        // The knob flashes until the first pull. The coroutine is started by name, and the stored
        // Coroutine lets pullHandle stop it.
        this.knobFlash = StartCoroutine("FlashHandle");

        InstructionsGroup.alpha = 1f;
        TxtJackPot.text = UtilityFunctions.AddCommas(CurrencyManager.Instance.SL_JackpotAmount);

    }


    public void Update()
    {
        checkHandle();
        checkPaylines();

        // On each frame in which more than one second has passed since SL_JackpotSetDate, the
        // shared jackpot amount is incremented by one before it is formatted.
        var dateDiff = DateTime.UtcNow - CurrencyManager.Instance.SL_JackpotSetDate;
        if (dateDiff.TotalSeconds > 1)
        {
            TxtJackPot.text = UtilityFunctions.AddCommas(++CurrencyManager.Instance.SL_JackpotAmount);
        }
    }

    #region Top Buttons

    public void PayTableClicked()
    {
        // Any alpha other than exactly zero, including a partly faded one, counts as shown and is
        // set to zero.
        if (PayTable.alpha == 0)
            PayTable.alpha = 1;
        else
            PayTable.alpha = 0;

    }

    public void BetClicked()
    {
        // The bet cannot change while the reels spin. Instead the button's highlight turns red,
        // and resetBetTextColor restores it one second later.
        if (IsSpinningReels) //It's spinning
        {
            ColorBlock cb = betButton.colors;
            cb.highlightedColor = Color.red;
            betButton.colors = cb;

            Invoke("resetBetTextColor", 1f);
            return;
        }

        // Steps the bet by 100 and wraps past 300, so 100 becomes 200, 200 becomes 300 and 300
        // becomes 100.
        betAmount += 100;
        if (betAmount > 300)
            betAmount = 100;

        TxtBetAmount.text = "BET: " + betAmount + " COINS";

    }



    #endregion //Top Buttons

    #region Reels
    public void pullHandle()
    {
        // The first pull ends the knob flash and sets the knob's RGB back to white, keeping its
        // alpha.
        if (knobFlash != null)
        {
            StopCoroutine(knobFlash);
            knobFlash = null;
            Color kColors = PullKnob.color;
            kColors.r = 1f;
            kColors.g = 1f;
            kColors.b = 1f;
            PullKnob.color = kColors;
        }

        if (InstructionsGroup.alpha == 1)
        {
            StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(this.InstructionsGroup, 1f, 0f, 4f));
        }
        
        // The sound plays only from the idle position, but the flags below are set on every call.
        // A pull during the return stroke therefore sends the handle down again and triggers the
        // reels a second time.
        if (handleReady)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_PullHandle, 0, 1f, false);
        }

        handlePulled = true;
        handleReady = false;
    }

    /// <summary>
    /// Called once per pull, when the handle reaches its goal height. With 250 coins and a 300 bet,
    /// the bet text turns red for three seconds and the reels do not start.
    /// </summary>
    void triggerReels()
    {
        if (Player.Instance.Coins < betAmount)
        {
            TxtBetAmount.color = Color.red;
            Invoke("resetBetTextColor", 3f);
            return;
        }

        ReelsController.StartSpinning();

        // The pay lines fade out toward zero through hideAllPayLines, while the pay table and
        // instructions vanish at once.
        if (PayLineGroup.alpha != 0)
            hideAllPayLines(0f);

        if (PayTable.alpha != 0)
            PayTable.alpha = 0;

        if (InstructionsGroup.alpha != 0)
            InstructionsGroup.alpha = 0;
    }

    /// <summary>
    /// Shared by both warnings, so it restores the bet text and the button highlight together,
    /// whichever warning was raised.
    /// </summary>
    void resetBetTextColor()
    {
        TxtBetAmount.color = Color.black;
        ColorBlock cb = betButton.colors;
        cb.highlightedColor = Color.white;
        betButton.colors = cb;
    }


    void checkHandle()
    {
        if (handlePulled)
        {
            RectTransform r = (RectTransform)handle.transform;
            float height = r.GetHeight();
            // Shrinks at 400 units per second. On the frame it would reach handleGoal it stops
            // short, ends the pull and triggers the reels. With a 300-unit handle, the 150-unit
            // pull takes about 0.375 seconds.
            var newheight = height - 400f * Time.deltaTime;
            if (newheight > handleGoal)
            {
                r.SetHeight(newheight);
            }
            else
            {
                handlePulled = false;
                this.triggerReels();
            }
        }
        else if (!this.handleReady)
        {
            RectTransform r = (RectTransform)handle.transform;
            float height = r.GetHeight();
            // Grows back at 500 units per second, then snaps to full height and marks the handle
            // ready. The 150-unit return takes about 0.3 seconds.
            var newheight = height + 500f * Time.deltaTime;
            if (newheight < handleHeight)
            {
                r.SetHeight(newheight);
            }
            else
            {
                r.SetHeight(handleHeight);
                handleReady = true;
            }
        }
    }

    #endregion //Reels

    #region Paylines
    void animateLines()
    {
        foreach (GameObject g in PayLines)
        {
            if (g.activeSelf)
            {
                Image i = g.GetComponent<Image>();

                if (i.fillAmount < 1)
                {
                    i.fillAmount += Time.deltaTime;
                }
            }
        }
    }

    void checkPaylines()
    {
        // Hides the lines five real seconds after they were shown, but only once the fade-in has
        // finished. PayLineFadingCR returns to null only through clearPayLineCR, the callback
        // given to that fade. Real time is used, so the time scale does not change the delay.
        if (showAllPaylines && PayLineFadingCR == null && Time.realtimeSinceStartup - payLinesShownTime > 5f)
        {
            this.hideAllPayLines(0);
        }
    }

    public void PayLinesClicked()
    {
        // The first pay line's active flag stands for the whole overlay, because show and disable
        // change every line together.
        if (PayLines[0].activeSelf)
        {
            hideAllPayLines();
        }
        else
        {
            showAllPayLines();
        }
    }

    void showAllPayLines()
    {
        // Setting this flag arms the auto-hide in checkPaylines.
        showAllPaylines = true;
        foreach (GameObject g in PayLines)
        {
            g.SetActive(true);
            Image i = g.GetComponent<Image>();
            i.fillAmount = 1;
        }

        if (this.PayLineFadingCR != null)
        {
            this.StopCoroutine(this.PayLineFadingCR);
        }

        // Any running fade, including a win pulse, is stopped and replaced by a fade of the group
        // from 0 to 1.
        PayLineFadingCR = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(this.PayLineGroup, 0f, 1f, 2.5f, clearPayLineCR));

        payLinesShownTime = Time.realtimeSinceStartup;

        // The pay table is hidden so the two overlays are not shown together.
        if (PayTable.alpha != 0)
            PayTable.alpha = 0;
    }

    public void hideAllPayLines(float goal=0f)
    {
        // The flag is cleared before the early return, so checkPaylines stops asking for a hide
        // even when the group is already invisible.
        showAllPaylines = false;
        if (PayLineGroup.alpha == 0)
            return;

        if (this.PayLineFadingCR != null)
        {
            this.StopCoroutine(this.PayLineFadingCR);
        }

        // Fades from the current alpha, so a half-shown group does not jump. Afterwards
        // disableAllPayLines turns the lines off.
        PayLineFadingCR = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(this.PayLineGroup, this.PayLineGroup.alpha, goal, 2.5f, disableAllPayLines));
    }


    /// <summary>
    /// Together with pulseFadeLinesAfterWin this forms a loop: each passes the other as the
    /// callback, so alpha swings between 0.25 and 0.75. The loop ends when a call finds alpha at
    /// zero, or when show or hide replaces PayLineFadingCR. From a fully shown group the fourth
    /// argument is 2; on later rounds, entered at 0.75, it is 0.75.
    /// </summary>
    public void fadePayLinesAfterWin()
    {
        float speed = 2f;
        if (PayLineGroup.alpha < .9f)
            speed = .75f;

        if (PayLineGroup.alpha == 0)
            return;

        if (this.PayLineFadingCR != null)
        {
            this.StopCoroutine(this.PayLineFadingCR);
        }

        PayLineFadingCR = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(this.PayLineGroup, this.PayLineGroup.alpha, .25f, speed, pulseFadeLinesAfterWin));

    }

    public void pulseFadeLinesAfterWin()
    {
        if (PayLineGroup.alpha == 0)
            return;

        if (this.PayLineFadingCR != null)
        {
            this.StopCoroutine(this.PayLineFadingCR);
        }

        PayLineFadingCR = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(this.PayLineGroup, this.PayLineGroup.alpha, .75f, .75f, fadePayLinesAfterWin));
    }

    /// <summary>
    /// Resets the fill to zero and deactivates each line, then empties the fade slot, so
    /// checkPaylines and the next fade start with no fade running.
    /// </summary>
    void disableAllPayLines()
    {
        foreach (GameObject g in PayLines)
        {
            Image i = g.GetComponent<Image>();
            i.fillAmount = 0;
            g.SetActive(false);
        }

        this.clearPayLineCR();
    }

    void clearPayLineCR()
    {
        if (this.PayLineFadingCR != null)
        {
            this.StopCoroutine(this.PayLineFadingCR);
        }
        this.PayLineFadingCR = null;
    }

    #endregion //Paylines

    public void QuestionMarkClicked()
    {
        // Ignored until the first pull, while the knob still flashes and the instructions shown by
        // Start stay up.
        if (knobFlash != null)
            return;

        if (InstructionsGroup.alpha == 0)
            InstructionsGroup.alpha = 1;
        else
            InstructionsGroup.alpha = 0;
    }

    /// <summary>
    /// Moves the knob's RGB back and forth between 0.7 and 1 at 0.5 per second, one step per frame,
    /// so a full dark-and-back cycle takes about 1.2 seconds. It starts by brightening and reverses
    /// at each bound.
    /// </summary>
    private IEnumerator FlashHandle()
    {
        float darkAmount = .7f;
        while (true)
        {
            Color c = PullKnob.color;
            float delta = Time.deltaTime * 0.5f;
            if (pullKnobFlashingDown)
            {
                c.r -= delta;
                c.g -= delta;
                c.b -= delta;
                if (c.r < darkAmount)
                {
                    pullKnobFlashingDown = false;
                    c.r = darkAmount;
                    c.g = darkAmount;
                    c.b = darkAmount;
                }
            }
            else
            {
                c.r += delta;
                c.g += delta;
                c.b += delta;
                if (c.r > 1)
                {
                    c.r = 1;
                    c.g = 1;
                    c.b = 1;
                    pullKnobFlashingDown = true;
                }
            }
            PullKnob.color = c;
            yield return null;
        }
    }

    private IEnumerator FlashJackpot()
    {
        float darkAmount = .25f;
        while (true)
        {
            Color c = TxtJackPot.color;
            float delta = Time.deltaTime;
            if (jackpotFlashingDown)
            {
                c.r += delta;
                c.g += delta;
                if (c.r > darkAmount)
                {
                    jackpotFlashingDown = false;
                    c.r = darkAmount;
                    c.g = darkAmount;
                }
            }
            else
            {
                c.r -= delta;
                c.g -= delta;
                if (c.r < 0)
                {
                    c.r = 0;
                    c.g = 0;
                    jackpotFlashingDown = true;
                    TxtJackPot.color = c;
                    yield return new WaitForSeconds(.5f);
                    continue;
                }
            }
            TxtJackPot.color = c;
            yield return null;
        }
    }

    public void OnDestroy()
    {

        // The overlay counts as seen only if the instructions are hidden when the screen closes. A
        // player who leaves with them open is not marked.
        if (!Player.Instance.HasSeenSlotMachineOverlay && InstructionsGroup.alpha == 0)
        {
            Player.Instance.HasSeenSlotMachineOverlay = true;
            Player.Instance.SaveUserData();
        }

        if (knobFlash != null)
            StopCoroutine(knobFlash);

        if (jackpotFlash != null)
            StopCoroutine(jackpotFlash);
    }
}
