/*
 * Pulses a sponsor logo's animator by setting its AnimStart flag true and, 500 ms later, false.
 * The cycle starts only on a prize selection change, waiting 3 seconds at first and 15 seconds
 * between later pulses. The reset sleeps on a background thread, then jumps back to the main
 * thread.
 */
using UnityEngine;
using System.Collections;
using ThreadNinja;
using System.Threading;
using UnityEngine.UI;

public class SponsorAnimationControllerScript : MonoBehaviour {

    public GameObject SponsorLogo;

    Animator SponsorAnimator;

    float _DelayRepeat = 15; //15 Sec Delay
    public float DelayRepeat
    {
        get { return _DelayRepeat; }
        set { _DelayRepeat = value; }
    }

    /// <summary>
    /// Reads and writes happen only while the animator's object is active; otherwise reads return
    /// false and writes are dropped.
    /// </summary>
    bool AnimationStart
    {
        get
        {
            if (SponsorAnimator != null && SponsorAnimator.gameObject.activeSelf)
            {
                return SponsorAnimator.GetBool("AnimStart");
            }
            return false;
        }
        set
        {
            if (SponsorAnimator != null && SponsorAnimator.gameObject.activeSelf)
            {
                SponsorAnimator.SetBool("AnimStart", value);
            }
        }
    }

    // Use this for initialization
    public void Start () {

        SponsorAnimator = SponsorLogo.GetComponent<Animator>();
        PrizeManager.Instance.SelectedPrizeChanged += PrizeChanged;
    }

    public void OnDestroy()
    {
        PrizeManager.Instance.SelectedPrizeChanged -= PrizeChanged;
    }

    public void PrizeChanged()
    {
        DelayRepeat = 3;    //3 Sec Delay
        // Stopping by name first keeps a single scheduling loop alive when prize changes arrive
        // quickly.
        StopCoroutine("OnAnimationStart");
        StartCoroutine("OnAnimationStart");
    }

    IEnumerator OnAnimationStart()
    {
        yield return new WaitForSeconds(DelayRepeat);

        //Check Objects
        if (SponsorAnimator != null)
        {
            if (SponsorAnimator.gameObject.activeSelf)
            {
                // If the animator is missing, inactive or still flagged, nothing is rescheduled
                // and the loop ends until the next prize change.
                if (!AnimationStart)
                {
                    AnimationStart = true;
                    DelayRepeat = 15; //15 Sec Delay

                    Main.Instance.StartCoroutineAsync(OnAnimationEnd(500));
                    StartCoroutine("OnAnimationStart");
                }
            }
        }
    }

    IEnumerator OnAnimationEnd(int msDelay)
    {
        // Blocks a background thread for msDelay milliseconds, then resumes on the main thread so
        // the animator can be touched.
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;

        //Check Objects
        if (SponsorAnimator != null)
        {
            if (SponsorAnimator.gameObject.activeSelf)
            {
                AnimationStart = false;
            }
        }
    }
}
