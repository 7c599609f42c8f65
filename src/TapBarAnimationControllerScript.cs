/*
 * Plays a tap-bar animation periodically by pulsing the Animator's StartAnim bool. A countdown in
 * Update fires every five seconds, or half a second after the selected prize changes, whenever the
 * object is active. Firing sets the flag, and a background coroutine clears it 500 ms later after
 * returning to the Unity thread. Update also advances the Animator itself each frame with a capped
 * step. The PrizeManager subscription made in Start is removed in OnDestroy.
 */
using System.Collections;
using System.Threading;
using ThreadNinja;
using UnityEngine;

public class TapBarAnimationControllerScript : MonoBehaviour {
   
    public GameObject TapBarAnimationObject;

    Animator TapBarAnimator;

    /// <summary>
    /// Seconds left before the next attempt to start the animation; it goes negative once time runs
    /// out.
    /// </summary>
    float _DelayRepeat = 5; //5 Sec Delay
    public float DelayRepeat
    {
        get { return _DelayRepeat; }
        set { _DelayRepeat = value; }
    }

    bool TapBarAnimationStart
    {
        get
        {
            if (TapBarAnimator != null)
            {
                return TapBarAnimator.GetBool("StartAnim");
            }
            return false;
        }
        set
        {
            if (TapBarAnimator != null)
            {
                TapBarAnimator.SetBool("StartAnim", value);
            }
        }
    }

    // Use this for initialization
    public void Start () {

        TapBarAnimator = TapBarAnimationObject.GetComponent<Animator>();
        // Removed in OnDestroy so the manager holds no handler for a destroyed object.
        PrizeManager.Instance.SelectedPrizeChanged += PrizeChanged;
    }

    public void OnDestroy()
    {
        PrizeManager.Instance.SelectedPrizeChanged -= PrizeChanged;
    }

    // Update is called once per frame
    public void Update () {

        // Once the count is below zero it stays there until the object is active, so an inactive
        // bar plays as soon as it shows.
        if (DelayRepeat >= 0)
        {
            DelayRepeat -= Time.deltaTime;
        }
        else
        {
            //Check Objects
            if (TapBarAnimator != null)
            {
                if (TapBarAnimationObject != null)
                {
                    if (TapBarAnimationObject.gameObject.activeSelf)
                    {
                        TapBarAnimationStart = true;
                        DelayRepeat = 5; //5 Sec Delay

                        // Clears the flag 500 ms later, so the Animator sees StartAnim true for
                        // that span.
                        Main.Instance.StartCoroutineAsync(OnAnimationEnd(500));
                    }
                }
            }
        }

        if (TapBarAnimator != null)
        {
            if (TapBarAnimationObject != null)
            {
                if (TapBarAnimationObject.gameObject.activeSelf)
                {
                    float deltaTime = Time.deltaTime;

                    // Caps the step, so a 0.1-second frame advances the Animator only 0.02
                    // seconds.
                    if (deltaTime > 0.02f)
                    {
                        deltaTime = 0.02f;
                    }

                    TapBarAnimator.Update(deltaTime);
                }
            }
        }
    }

    public void PrizeChanged()
    {
        // Shortens the wait so the animation plays half a second after a prize change.
        DelayRepeat = 0.5f;    //0.5 Sec Delay
    }

    IEnumerator OnAnimationEnd(int msDelay)
    {
        // The sleep blocks only the coroutine's background thread; JumpToUnity returns to the main
        // thread before the Animator is touched.
        Thread.Sleep(msDelay);
        yield return ThreadNinja.Ninja.JumpToUnity;

        //Check Objects
        if (TapBarAnimator != null)
        {
            if (TapBarAnimationObject != null)
            {
                if (TapBarAnimationObject.gameObject.activeSelf)
                {
                    TapBarAnimationStart = false;
                }
            }
        }
    }
}
