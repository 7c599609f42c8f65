/*
 * Runs one reel of five stacked images that scroll vertically. Each image that drops below the
 * bottom row is moved back above the top, and that move counts as a teleport. Update drives a
 * state machine: startSpinning sets starting, the reel lifts briefly, then spins downward until
 * FinishSpinning has set a teleport goal and that many teleports have happened, then bounces past
 * the bottom, springs back and stops. The last teleports before the goal draw from goalSprites.
 * Afterwards setFlashReelObject and showWinEffects pulse chosen images, while SlotMachineReels
 * supplies the prefab, sprites and flash speed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SlotMachineReel : MonoBehaviour
{

    public enum ReelState { stopped, starting, spinning, bouncing, stopping };

    private SlotMachineReels parent;
    public GameObject SlotImagePrefab;

    public int speed;
    private bool reelsAreSpinning = false;

    #region Sprite Management
    /// <summary>
    /// teleports counts images moved from bottom to top in this spin. teleportsGoal is the count at
    /// which the reel stops, and zero means no stop has been requested.
    /// </summary>
    private int teleports;
    private int teleportsGoal = 5;

    /// <summary>
    /// Ring of five images. indexOfBottomSprite and indexOfTopSprite track which entries currently
    /// sit lowest and highest as the images cycle.
    /// </summary>
    private GameObject[] slotImages = new GameObject[5];

    /// <summary>
    /// bottomHeight and topHeight are the world y of the lowest and highest rows, set in Start.
    /// height is one image's height and also the row spacing.
    /// </summary>
    private float topHeight;
    private float bottomHeight;
    private float height;
    private bool bounceUpReached;

    public int indexOfBottomSprite=0;
    private int indexOfTopSprite=4;

    private float reelSpeed=200;

    private SlotMachineReels.spriteTypes[] goalSprites;

    #endregion //Sprite Management

    #region Sprite Display Management
    /// <summary>
    /// imagesToFlash holds winning images chosen by setFlashReelObject. litImages holds goal images
    /// of the special types, which are brightened when the reel stops.
    /// </summary>
    private List<Image> imagesToFlash = new List<Image>();
    private List<Image> litImages = new List<Image>();
    /// <summary>
    /// One direction flag per flash slot, indexed like imagesToFlash. startSpinning sets them all
    /// to false, so the next flash begins by brightening.
    /// </summary>
    public bool[] flashingDown = new bool[] { true, true, true, true, true };
    private Coroutine imageFlasher;

    #endregion //Sprite Display Management

    #region Sound Management
    private bool endingEffectsPlayed = false;

    #endregion //Sound Management

    public ReelState reelState;


    // Use this for initialization 
    public void Awake()
    {
        // The parent must be found before InitializeSlotImages, which reads its prefab and
        // sprites.
        parent = GetComponentInParent<SlotMachineReels>();

        InitializeSlotImages();
    }

    public void Start()
    {
        // Runs after Awake has created the images, so the first image's height is available. The
        // rows are placed before bottomHeight is read from image 0.
        height = ((RectTransform)slotImages[0].transform).GetHeight();
        Debug.Log("HEIGHT:==================================== " + height);
        PositionSlotImages();

        var posY = slotImages[0].transform.position.y; 
        bottomHeight = posY;
        // Image 0 sits two rows below the reel's centre and image 4 two rows above, so topHeight
        // is four rows over bottomHeight.
        topHeight = posY + height * 4;
    }

    private void InitializeSlotImages()
    {
        bool highlight;
        // Filled from index 4 down. During this call teleportsGoal is 5 and teleports is 0, so
        // getReelSprite takes the random branch and goalSprites, still null, is not read.
        for (int i = 4; i > -1; i--)
        {
            GameObject instance = Instantiate(this.parent.SlotImagePrefab);
            Image image = instance.GetComponent<Image>();
            image.sprite = getReelSprite(out highlight);
            instance.gameObject.transform.parent = this.gameObject.transform;
            slotImages[i] = instance;
        }
    }

    private void PositionSlotImages()
    {
        for (int i = 4; i > -1; i--)
        {
            // Places image i at the reel's y plus height times (i - 2). With height 100, the
            // images sit at -200, -100, 0, 100 and 200 relative to the reel.
            slotImages[i].gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y + (height * (-2) + height * i), this.gameObject.transform.position.z);
        }
    }

    private Sprite getReelSprite(out bool highlight)
    {
        highlight = false;
        // nextTeleport is the number of teleports still to come, because Update increments
        // teleports before this runs. Only the values 1 to 3 read goalSprites, at index
        // nextTeleport - 1. With a goal of 15, teleports 12, 13 and 14 draw goalSprites[2], [1]
        // and [0], and the 15th is random. A zero goal makes the value negative, so a reel with no
        // goal shows random sprites.
        int nextTeleport = teleportsGoal - teleports;
        if (nextTeleport < 4 && nextTeleport > 0)
        {
            SlotMachineReels.spriteTypes type = goalSprites[nextTeleport - 1];
            // These two types mark the image to be lit at stop, and they also select the end sound
            // in Update.
            if (type == SlotMachineReels.spriteTypes.almeria || type == SlotMachineReels.spriteTypes.tappertina)
            {
                highlight = true;
            }
            return parent.slotReelSprites[(int)type];
        }
        else
        {
            // Picks one of the parent's first seven sprites; the integer overload excludes 7.
            return parent.slotReelSprites[Random.Range(0, 7)];
        }
    }

    #region Reels Spinning Control
    public void startSpinning()
    {
        // A previous win flash is stopped, and its images are set back to 0.784 grey before the
        // list is emptied.
        if (imageFlasher != null)
        {
            this.StopCoroutine(this.imageFlasher);
            foreach (Image image in imagesToFlash)
            {
                Color c = image.color;
                c.r = .784f;
                c.g = .784f;
                c.b = .784f;
                image.color = c;
            }
            imagesToFlash.Clear();
            for (int i = 0; i < flashingDown.Count(); i++)
            {
                flashingDown[i] = false;
            }

        }
        teleports = 0;
        // A zero goal keeps Update from stopping the reel until FinishSpinning sets one.
        teleportsGoal = 0;
        reelSpeed = 500;
        reelState = ReelState.starting;
        
        endingEffectsPlayed = false;
    }

    /// <summary>
    /// The goal gives at least five more teleports and at least 12 in total, plus
    /// additionalRotations divided by 0.2, which rounds up from a fraction of 0.6. With 3 teleports
    /// done and 0.5 extra, the goal is 3 + 4 + 5 + (int)2.9 = 14.
    /// </summary>
    public void FinishSpinning(SlotMachineReels.spriteTypes[] goalSprites, float additionalRotations=0)
    {
        this.goalSprites = goalSprites;
        int extraSpins = 0;
        if (teleports < 7)
        {
            extraSpins = 7 - teleports;
        }
        teleportsGoal = teleports + extraSpins+5 + (int)((additionalRotations / .2f) + .4f);
    }

    public void Update()
    {
        if (reelState == ReelState.stopped)
            return;

        // Reaching the goal first switches a starting or spinning reel to bouncing. Once bouncing
        // has become stopping, the end sounds and lighting run a single time, guarded by
        // endingEffectsPlayed.
        if (teleportsGoal != 0 && teleports >= teleportsGoal)
        {
            if (reelState != ReelState.stopping && reelState != ReelState.bouncing)
            {
                reelState = ReelState.bouncing;
            }
            else if (!endingEffectsPlayed && reelState == ReelState.stopping)
            {
                endingEffectsPlayed = true;
                bool jackpot = false;
                bool minigame = false;
                foreach (SlotMachineReels.spriteTypes s in goalSprites)
                {
                    if (s == SlotMachineReels.spriteTypes.almeria)
                        jackpot = true;

                    if (s == SlotMachineReels.spriteTypes.tappertina)
                        minigame = true;
                }

                // The jackpot and minigame sounds can both play. The plain stop sound plays only
                // when neither type is among the goal sprites.
                if (jackpot)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_JackPotStop, 0, 1f, false);
                }
                if (minigame)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_MiniGameStop, 0, 1f, false);
                }
                else if(!jackpot)
                {
                    SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SL_ReelStop, 0, 1f, false);
                }

                // Goal images of the special types are raised to full white. clearLitImages later
                // sets them back to 0.784 grey.
                foreach (Image image in this.litImages)
                {
                    Color c = image.color;
                    c.r = 1;
                    c.g = 1;
                    c.b = 1;

                    image.color = c;
                }
            }
        }

        float distanceDelta = 0f;

        switch (reelState)
        {
            case ReelState.starting:
                // Starting moves the images upward while the speed drops to 75 percent each frame,
                // with a floor of 100. Once the top image is a third of a row above topHeight, the
                // reel switches to spinning at 1000.
                distanceDelta = Time.deltaTime * (reelSpeed);
                Vector3 startPos = slotImages[indexOfTopSprite].transform.position;

                reelSpeed = reelSpeed * .75f;

                if (reelSpeed < 100)
                    reelSpeed = 100;

                if (startPos.y > topHeight + height/3)
                {
                    reelState = ReelState.spinning;
                    reelSpeed = 1000;
                }
                break;

            case ReelState.spinning:
                // Spinning moves downward. With fewer than three teleports left, the speed drops
                // to 70 percent per frame, floored at 1900; otherwise it rises 2 percent per frame
                // up to 3000. With no goal set, the remaining count is zero or negative, so the
                // reel holds at 1900 until FinishSpinning.
                distanceDelta = Time.deltaTime * (reelSpeed) * -1;
                if (teleportsGoal - teleports < 3)
                { //about to stop 
                    if (reelSpeed > 1900)
                    {
                        reelSpeed = reelSpeed * .7f;
                    }
                    else
                    {
                        reelSpeed = 1900;
                    }
                }
                else if (reelSpeed < 3000)
                    reelSpeed = reelSpeed * 1.02f;
                else
                    reelSpeed = 3000;

                break;

            case ReelState.bouncing:
                // Bouncing keeps moving down without teleports, slowing by 20 percent per frame to
                // a floor of 750. When the bottom image would pass height/3.6 below bottomHeight,
                // the reel reverses as stopping at 900.
                distanceDelta = Time.deltaTime * -1 * reelSpeed;
                Vector3 endPos = slotImages[indexOfBottomSprite].transform.position;

                if (reelSpeed > 750)
                    reelSpeed = reelSpeed * .8f;
                else
                    reelSpeed = 750;

                if (endPos.y + distanceDelta < bottomHeight - height / 3.6f)
                {
                    reelSpeed = 900;
                    reelState = ReelState.stopping;
                }
                break;

            case ReelState.stopping:
                Vector3 endPos2 = slotImages[indexOfBottomSprite].transform.position;
                // Stopping moves back up until the bottom image is more than 7 percent of a row
                // above bottomHeight. On that frame the move is replaced by the exact offset that
                // puts the image on bottomHeight.
                distanceDelta = Time.deltaTime * reelSpeed;
                if (endPos2.y - height * .07 > bottomHeight)
                {
                    reelState = ReelState.stopped;
                    distanceDelta = bottomHeight - endPos2.y;
                }
                break;
        }


        // Every image moves by the same delta, with x and z pinned to the reel. Wrapping happens
        // only while spinning, so the bounce can carry images below the bottom row.
        for (int i = 0; i < slotImages.Length; i++)
        {
            Vector3 pos = slotImages[i].transform.position;
            pos.x = transform.position.x;
            pos.y += distanceDelta;
            pos.z = transform.position.z;

            if (i == indexOfBottomSprite && this.reelState == ReelState.spinning)
            {
                float bottom = this.bottomHeight;
                if (pos.y < bottom)
                {
                    // The image moves to one row above topHeight, minus how far it overshot the
                    // bottom, which keeps the spacing exact. The next image becomes the bottom
                    // one, with 4 wrapping back to 0, and the moved image becomes the top.
                    pos.y = topHeight + (pos.y - bottom) + height;
                    this.teleports++;
                    this.OnTeleport(i);

                    indexOfTopSprite = i;

                    if (indexOfBottomSprite == 4)
                        indexOfBottomSprite = 0;
                    else
                        indexOfBottomSprite++;

                }
            }
            slotImages[i].transform.position = pos;
        }
    }

    private void OnTeleport(int index)
    {
        bool goal;
        // The wrapped image gets its next sprite, and goal images of the special types are
        // remembered in litImages.
        Image image = slotImages[index].GetComponent<Image>();
        image.sprite = getReelSprite(out goal);
        if (goal)
        {
            litImages.Add(image);
        }
    }
    #endregion //Reels Spinning Control

    public void setFlashReelObject(SlotMachineReels.reelPlaces place)
    {
        // Counts place's integer value up from the current bottom image around the ring of five.
        // With the bottom at index 3 and a value of 3, index 6 wraps to 1. Adding the same image
        // twice is ignored.
        int index = indexOfBottomSprite + (int)place;
        if (index > 4)
        {
            index = index - 5;
        }
        Debug.Log("Index of bottom: " + indexOfBottomSprite + " | Target: " + index);
        Image image = slotImages[index].GetComponent<Image>();

        if (!imagesToFlash.Contains(image))
            imagesToFlash.Add(image);
    }

    public void showWinEffects()
    {
        // Special-type highlights are greyed and any running flash is stopped first, so only one
        // FlashWinEffect loop runs.
        clearLitImages();

        if (imageFlasher != null)
            this.StopCoroutine(this.imageFlasher);

        imageFlasher = StartCoroutine("FlashWinEffect");
    }

    public void clearLitImages()
    {
        foreach (Image image in litImages)
        {
            Color c = image.color;
            c.r = .784f;
            c.g = .784f;
            c.b = .784f;
            image.color = c;
        }
        litImages.Clear();
    }

    private IEnumerator FlashWinEffect()
    {
        float darkAmount = .684f;
        while (true)
        {
            // Each frame moves every chosen image's RGB toward 0.684 or 1 by deltaTime times the
            // parent's winEffectSpeed. Each image reverses at the bounds on its own, using
            // flashingDown at the same index. The loop runs until showWinEffects or startSpinning
            // stops it.
            float delta = Time.deltaTime * this.parent.winEffectSpeed;

            for (int i = 0; i < imagesToFlash.Count(); i++)
            {
                Image image = imagesToFlash[i];

                Color c = image.color;

                if (flashingDown[i])
                {
                    c.r -= delta;
                    c.g -= delta;
                    c.b -= delta;
                    if (c.r < darkAmount)
                    {
                        c.r = darkAmount;
                        c.g = darkAmount;
                        c.b = darkAmount;
                        flashingDown[i] = false;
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
                        flashingDown[i] = true;
                    }
                }
                image.color = c;
            }
            yield return null;
        }
    }
}
