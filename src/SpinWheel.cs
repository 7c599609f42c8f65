/*
 * Runs a prize wheel that the player flings by dragging, or that spins itself in auto mode. Start
 * restores the last saved rotation, asks the server to prepare a spin and fills the slice images
 * from SpinWheelManager's slice data. The drag handlers turn the wheel under the pointer and
 * measure its angular velocity. On release, SpinTheWheel does one of two things: it plays a short
 * slow spin that costs nothing, or it deducts a spin, tweens the wheel onto the manager's next
 * slice and requests the result. The award waits for both the tween and the server reply,
 * whichever ends last, and a Spinner overlay and Blocker cover any wait.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using Assets;
using Assets.Code.Managers;
using System;

public class SpinWheel : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public GameObject TheWheel;
	public GameObject Blocker;
	public ParticleSystem Confetti;
	/// <summary>
	/// Offset between the wheel's z rotation and the pointer's angle at drag start, so OnDrag keeps
	/// the same part of the wheel under the pointer.
	/// </summary>
	private float startAngle;
    public Sprite[] WheelAssets;
    public CanvasGroup TooSlowText;
    /// <summary>
    /// True from a slow spin until WheelFinishedSlowSpin runs; while it is set, Update keeps
    /// sampling velocity and the next drag start hides the prompt.
    /// </summary>
    private bool tooSlow = false;
    /// <summary>
    /// The running fade of TooSlowText; it is stopped before each new fade so two fades never
    /// compete for the alpha.
    /// </summary>
    private Coroutine fadeTooSlowText;
    public Image AutoSpinBackground;
    public Image AutoSpinGlow;
    public Image AutoSpinText;
    private bool AutoSpinOn = false;
    /// <summary>
    /// Direction of the glow pulse in Update: true raises alpha toward 1, false lowers it toward
    /// 0.7.
    /// </summary>
    private bool pulseUp = false;

    /// <summary>
    /// Wheel slice objects in wheel order; PopulateWheel treats the first Image found under each as
    /// the center image and the second as the outer number image.
    /// </summary>
    public GameObject[] slices = new GameObject[16];
    /// <summary>
    /// Maps a slice ID to its position in slices; its count, compared with the manager's slice
    /// count, decides whether PopulateWheel does any work.
    /// </summary>
    private Dictionary<int, int> sliceIndexes = new Dictionary<int, int>();

//Start-Custom
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0067
#pragma warning disable 0108
#pragma warning disable 0168
	private List<Image> bigWinSlice = new List<Image>();
    private SpinnerRotation Spinner;
    public GameObject SpinnerCenter;
    /// <summary>
    /// Raw server reply for the current spin; string.Empty means the reply has not arrived yet,
    /// which wheelFinishedSpinning uses to choose between waiting and awarding.
    /// </summary>
    private string spinResultCallBackData;
#pragma warning restore 0169
#pragma warning restore 0414
#pragma warning restore 0067
#pragma warning restore 0108
//END-Custom

    private float previousAngle;
    /// <summary>
    /// previousAngle and currentAngle are the wheel's z angle on the last two samples, taken per
    /// drag event or per frame while spinning; UpdateAngularVelocity and the direction check in
    /// SpinTheWheel compare them.
    /// </summary>
    private float currentAngle;
    private float startTime = 0;
    /// <summary>
    /// Screen position where the current drag began; OnEndDrag compares it with the values saved on
    /// Player to drop a release identical to the previous one.
    /// </summary>
    private Vector2 beginDragLocation = new Vector2(0, 0);
    /// <summary>
    /// Copied from the chosen slice when a spin starts and read in AwardWin after the wheel and the
    /// reply are both done.
    /// </summary>
    private bool isBigWin = false;

    public void Awake()
    {
        // Clears shared drag state so a new wheel does not start from a velocity or drag flag left
        // in the manager.
        SpinWheelManager.Instance.HasStartedDragging = false;
        SpinWheelManager.Instance.AngularVelocity = 0;		
	}

    // Use this for initialization
    public void Start () 
	{
        // Restores the rotation saved in OnDestroy, so the wheel reopens where it last stopped.
        TheWheel.transform.rotation = Player.Instance.LastSpinLocation;
        
        // Runs on Main's coroutine host rather than on this component, so the request is not cut
        // off if this object is disabled or destroyed first.
        Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PrepareSpin, PrepareSpinCallback));      

        // Fills the wheel now if the manager already holds slice data; with no new slices
        // PopulateWheel does nothing.
        PopulateWheel();
    }
    
    public void PopulateWheel()
    {
        // Runs only while fewer slices are indexed than the manager holds, so repeated calls from
        // Start, AwardWin or a resume do not redo the images.
        if(sliceIndexes.Count < SpinWheelManager.Instance.SpinnerSlices.Count)
        {
            WheelAssets = Resources.LoadAll<Sprite>("SpinWheelAssets");

            for (int i = 0; i < SpinWheelManager.Instance.SpinnerSlices.Count; i++) 
			{
                int tapOrCoin = 0;
				// Position i on the wheel shows the slice whose ID is SliceIds[i], looked up in
				// SpinnerSlices by that ID.
				int sliceId = SpinWheelManager.Instance.SliceIds[i];
				SpinWheelManager.SpinnerSlice slice = SpinWheelManager.Instance.SpinnerSlices[sliceId];

                try
                {
                    // A slice ID that is already indexed raises a duplicate-key exception here; it
                    // is caught, so the first position stays in place.
                    sliceIndexes.Add(slice.ID, i);
                }
                catch (Exception e) { }

                //Set Center Image
                Component[] imageOnly = slices[i].GetComponentsInChildren(typeof(Image));

                // Picks the center sprite by reward type in this order: taps only when no spins
                // are set, then coins, then spins. A slice with none of these gets fixed center
                // and outer sprites. tapOrCoin keeps the amount for the outer number, and an
                // amount outside the listed values leaves the outer sprite unchanged.
                if (slice.Taps != 0 && slice.Spins == 0)
                {
                    tapOrCoin = slice.Taps;
                    ((imageOnly[0] as Image)).sprite = WheelAssets[2];
                }
                else if (slice.Coins != 0)
                {
                    tapOrCoin = slice.Coins;
                    ((imageOnly[0] as Image)).sprite = WheelAssets[0];
                }
                else if(slice.Spins != 0)
                {
                    tapOrCoin = slice.Spins;
                    ((imageOnly[0] as Image)).sprite = WheelAssets[1];
                }
                else
                {
                    (imageOnly[0] as Image).sprite = WheelAssets[2];
                    (imageOnly[1] as Image).sprite = WheelAssets[3];
                }

                //Set Outer number
                if (tapOrCoin == 2)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[3];
                }
                else if (tapOrCoin == 5)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[4];
                }
                else if (tapOrCoin == 10)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[5];
                }
                else if (tapOrCoin == 15)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[6];
                }
                else if (tapOrCoin == 20)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[7];
                }
                else if (tapOrCoin == 25)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[8];
                }
                else if (tapOrCoin == 50)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[9];
                }
                else if (tapOrCoin == 75)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[10];
                }
                else if (tapOrCoin == 100)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[11];
                }
                else if (tapOrCoin == 150)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[12];
                }
                else if (tapOrCoin == 250)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[13];
                }
                else if (tapOrCoin == 500)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[14];
                }
                else if (tapOrCoin == 1000)
                {
                    (imageOnly[1] as Image).sprite = WheelAssets[15];
                }

                (imageOnly[0] as Image).color = new Color(1, 1, 1, 1);
                (imageOnly[1] as Image).color = new Color(1, 1, 1, 1);

                // Stores the slice position as a fraction of a turn, i/16, so i = 4 gives 0.25;
                // SpinTheWheel adds this to land on the slice.
                slice.RotationLocation = 360f / 16 * i / 360;
            }

            // Marks the wheel ready; the drag handlers ignore spins until this is true.
            SpinWheelManager.Instance.SpinPrepared = true;
        }
    }

    public void PrepareSpinCallback(string data)
    {
        SpinWheelManager.Instance.ParsePrepareSpinReturn(data);
    }   

    

    public void OnBeginDrag(PointerEventData eventData)
	{
		SpinWheelManager.Instance.HasStartedDragging = true;
        
        // A new drag hides the slow-spin prompt and removes any Spinner overlay.
        if(tooSlow)
        {
            WheelFinishedSlowSpin();
        }

        // Set before the early returns, so the manager sees a drag even while a spin runs or the
        // wheel is not prepared.
        SpinWheelManager.Instance.IsDraggingWheel = true;

		if(SpinWheelManager.Instance.IsSpinning)
		{
			return;
		}

        //Start-Custom
        if (SpinWheelManager.Instance.SpinPrepared == false)
        {
            return;
        }
        //END-Custom


        beginDragLocation = eventData.position;
       
       
        startTime = Time.realtimeSinceStartup;        
		
        // Direction from the wheel center to the pointer, turned below into degrees from the x
        // axis.
        Vector3 vec = Camera.main.ScreenToWorldPoint(eventData.position) - TheWheel.transform.position;
		vec.Normalize();
		
        float mouseAngle = Mathf.Atan2(vec.y, vec.x) * 180 / Mathf.PI;
        // The +90 here and the -90 in OnDrag cancel, so OnDrag sets the start rotation plus how
        // far the pointer has turned: start z 30, pointer moving from 45 to 60 gives 45.
        startAngle = TheWheel.transform.rotation.eulerAngles.z - mouseAngle + 90;

        // Seeds currentAngle so the first OnDrag has a valid previous angle.
        currentAngle = TheWheel.transform.eulerAngles.z;
    }
	
	public void OnDrag(PointerEventData eventData)
	{	
		if(SpinWheelManager.Instance.IsSpinning || SpinWheelManager.Instance.SpinPrepared == false)
		{
			return;
		}
		Vector3 vec = Camera.main.ScreenToWorldPoint(eventData.position) - TheWheel.transform.position;
		vec.Normalize();
		float mouseAngle = Mathf.Atan2(vec.y, vec.x) * 180 / Mathf.PI;
		mouseAngle += startAngle;
        TheWheel.transform.rotation = Quaternion.Euler(0, 0, mouseAngle - 90);
       
        // Shifts the sample pair before measuring, so velocity reflects only this drag step.
        previousAngle = currentAngle;
        currentAngle = TheWheel.transform.eulerAngles.z;
        
        UpdateAngularVelocity();
	}

    public void OnEndDrag(PointerEventData eventData)
    {
        // Cleared before the early returns so the flag never stays set after release.
        SpinWheelManager.Instance.IsDraggingWheel = false;
       
        if (SpinWheelManager.Instance.IsSpinning || SpinWheelManager.Instance.SpinPrepared == false)
        {
            return;
        }

        // With no spins left, the out-of-spins modal replaces the spin.
        if(Player.Instance.Spins < 1)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You are out of SPINS! Choose an option above to get more.", "Subtitle");

            return;
        }

        //Added to prevent accidently spining
        if (Player.Instance.LastSpinDragBeginLocation == beginDragLocation && Player.Instance.LastSpinDragEndLocation == eventData.position)
        {
            return;
        }
        // Saved on Player so a later release with exactly the same start and end positions is
        // ignored.
        Player.Instance.LastSpinDragBeginLocation = beginDragLocation;
        Player.Instance.LastSpinDragEndLocation = eventData.position;

        SpinTheWheel();
    }

    /// <summary>
    /// Chooses direction, duration and extra turns from the throw, then tweens toward the manager's
    /// next slice; an auto spin skips the throw, picks a random direction and takes 4 seconds.
    /// </summary>
    private void SpinTheWheel(bool autoSpin = false)
    {
        bool CCW = true;
        int loops = 1;
        float time = 5.5f;
        bool fastSpin = true;
        // Captured before the UpdateAngularVelocity call below, so the tiers use the last sampled
        // velocity.
        float ThrowSpeed = SpinWheelManager.Instance.AngularVelocity;

        if (!autoSpin)
        {
            UpdateAngularVelocity();

            // Tiers in degrees per second: above 2000 gives six turns over 8 seconds, down to two
            // turns over 6 above 500; from 250 to 500 keeps one turn over 5.5, and below 250
            // becomes a slow spin.
            if (ThrowSpeed > 2000)
            {
                loops = 6;
                time = 8;
            }
            else if (ThrowSpeed > 1600)
            {
                loops = 5;
                time = 7.5f;
            }
            else if (ThrowSpeed > 1100)
            {
                loops = 4;
                time = 7;
            }
            else if (ThrowSpeed > 800)
            {
                loops = 3;
                time = 6.5f;
            }
            else if (ThrowSpeed > 500)
            {
                loops = 2;
                time = 6;
            }
            else if (ThrowSpeed < 250)
            {
                fastSpin = false;
            }

            // A rising angle sets CCW to false; a falling one keeps it true, which later gives a
            // negative amount, so the spin continues the throw's direction.
            if (previousAngle - TheWheel.transform.rotation.eulerAngles.z < 0)
            {
                CCW = false;
            }

            float Delta = Mathf.Abs(previousAngle - TheWheel.transform.rotation.eulerAngles.z);

            // A gap above 180 means the angle wrapped past 0/360, so the result is reversed: 350
            // to 10 gives a gap of 340, first read as falling, then flipped to rising.
            if (Delta > 180)
            {
                CCW = !CCW;
            }
        }
        else
        {
            // For ints, Range(0, 2) returns 0 or 1, so either direction is equally likely.
            CCW = UnityEngine.Random.Range(0, 2) == 1;
            time = 4;
        }

        //Grab current slice from manager
        SpinWheelManager.SpinnerSlice slice = SpinWheelManager.Instance.GetNextSpinnerSlice();

        //Start-Custom
        //Convert Transform Position value (Not really rotation in angles) to Rotation Value
        float rotationAngle = TheWheel.transform.rotation.eulerAngles.z / 360 * -1;
        // rotationAngle is minus the current angle in turns, so adding it rewinds the wheel to
        // zero before slice.RotationLocation moves it to the target; the random offset below
        // varies the stop point within a range that depends on direction.
        float spinnerSlicelocation = 0;

        if (CCW)
        {
            spinnerSlicelocation = UnityEngine.Random.Range(-.027f, .02f);
        }
        else
        {
            spinnerSlicelocation = UnityEngine.Random.Range(-.009f, .0255f);
        }

        // Example: z = 90 gives -0.25; with the slice at 0.125 and an offset of 0, the total is
        // -0.125.
        float totalSpinAmount = rotationAngle + slice.RotationLocation + spinnerSlicelocation;
        //END-Custom

        int SpinDirection = CCW ? -1 : 1;

        //If user doesn't spin fast run a short spin animation.
        if (!fastSpin)
        {
            // RotateAdd takes degrees, so the wheel coasts 0.75 of the throw speed: 200 gives 150
            // degrees. It stops wherever that lands, with no spin spent and no result requested.
            totalSpinAmount = ThrowSpeed * 0.75f * SpinDirection;

            float timeSpin = 2;

            if (ThrowSpeed > 200)
            {
                timeSpin = 3.5f;
            }
            else if (ThrowSpeed > 130)
            {
                timeSpin = 3f;
            }
            else if (ThrowSpeed > 75)
            {
                timeSpin = 2.5f;
            }

            // Stops any tween already on the wheel so the new one does not stack on it.
            iTween.Stop(TheWheel);
            iTween.RotateAdd(TheWheel, iTween.Hash("amount", new Vector3(0, 0, totalSpinAmount), "easetype", iTween.EaseType.easeOutExpo, "time", timeSpin, "oncomplete", "WheelFinishedSlowSpin", "oncompletetarget", this.gameObject, "ignoretimescale", true));

            if (fadeTooSlowText != null)
            {
                StopCoroutine(fadeTooSlowText);
            }
            fadeTooSlowText = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TooSlowText, TooSlowText.alpha, 1, 2, null));
            // Lets WheelFinishedSlowSpin, the next drag and Update react to this slow spin.
            tooSlow = true;
            return;
        }

        // RotateBy multiplies by 360, so this is in whole turns: 3 CCW loops with -0.125 gives
        // -3.125.
        float RotationsToComplete = (loops * SpinDirection) + totalSpinAmount;

        // Keeps at least one full turn: 0.4 becomes 1.4 and -0.3 becomes -1.3.
        if (RotationsToComplete < 0 && RotationsToComplete > -1)
        {
            RotationsToComplete -= 1;
        }
        else if (RotationsToComplete >= 0 && RotationsToComplete < 1)
        {
            RotationsToComplete += 1;
        }

        // Set before the tween so the drag handlers and auto spin ignore input until
        // wheelFinishedSpinning clears it.
        SpinWheelManager.Instance.IsSpinning = true;

        iTween.Stop(TheWheel);
        iTween.RotateBy(TheWheel, iTween.Hash("amount", new Vector3(0, 0, RotationsToComplete), "easetype", iTween.EaseType.easeOutExpo, "time", time, "oncomplete", "wheelFinishedSpinning", "oncompletetarget", this.gameObject, "ignoretimescale", true));

        //Start-Custom
        Player.Instance.Spins -= 1;
        Player.Instance.ResetLastChangedVariables();
        
        // Saved now because the award runs later, after both the tween and the reply.
        isBigWin = slice.BigWin;

        // Cleared so wheelFinishedSpinning can tell whether this spin's reply has arrived.
        spinResultCallBackData = string.Empty;
        // Make Async Call for Server to determine Spin Result, Do not award win until spin finishes and Result is Known

        //Start-Custom
        //This Will only Call the API for Result there is no access to Player Based Commands
        StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.SpinReturn, SpinAwardCallback, new List<object> { SpinWheelManager.Instance.NextSpinID }));
        //END-Custom
    }

    
    /// <summary>
    /// If the reply arrives while the wheel still turns, Spinner is null and DestroySpinner does
    /// nothing, so wheelFinishedSpinning awards. If the wheel stopped first, DestroySpinner removes
    /// the waiting overlay and awards.
    /// </summary>
    public void SpinAwardCallback(string data)
    {
        //Using Data From the Call to Determine Result.
        //Start-Custom
        spinResultCallBackData = data;

        DestroySpinner();
        //END-Custom
    }
    
    public void OnDestroy()
    {
		// Saves the final rotation for Start to restore next time.
		Player.Instance.LastSpinLocation = TheWheel.transform.rotation;
        Player.Instance.SaveUserData();
    }

    private void WheelFinishedSlowSpin()
    {
        // The guard makes cleanup run once, whether it comes from the tween's oncomplete or from
        // an earlier drag.
        if(!tooSlow)
        {
            return;            
        }

        tooSlow = false;

        if (fadeTooSlowText != null)
        {
            StopCoroutine(fadeTooSlowText);
        }
        fadeTooSlowText = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TooSlowText, TooSlowText.alpha, 0, 2, null));

        if (Spinner != null)
        {
            //Start-Custom
            Destroy(Spinner.gameObject);
            Spinner = null;
            Blocker.SetActive(false);
            //END-Custom
        }
    }

    private void wheelFinishedSpinning()
	{
		// Cleared first so input can resume; auto spin is still held back by Blocker while the
		// overlay waits.
		SpinWheelManager.Instance.IsSpinning = false;

        //Start-Custom
        if (spinResultCallBackData == string.Empty)
        {
            // No reply yet, so the waiting overlay is shown; SpinAwardCallback awards when the
            // reply arrives.
            EnsureResult();
        }
        else
        {
            AwardWin();
        }

    }
    //Called After Spin is Complete and Server Callback has retried Results.
    public void AwardWin()
    {
        // Big-win effects play before the reply is parsed; the flag is reset so they play once per
        // spin.
        if (isBigWin)
        {
            Confetti.Play(true);
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.WinLarge);
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.Confetti, 0);
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.Confetti, 8000);
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.Confetti, 19000);
            isBigWin = false;

            if(DateTime.UtcNow > Player.Instance.DateToNextShowRateModal)
            {
                // Invoke calls ShowRateModal by name one second later.
                Invoke("ShowRateModal", 1);
            }
        }

        //This has been moved here from the Callback to insure animations finish before any updates occur.
        int tapsRewarded, coinsRewarded;
        int spinsRewarded;
        bool result = SpinWheelManager.Instance.ParseSpinReturn(spinResultCallBackData, out tapsRewarded, out coinsRewarded, out spinsRewarded);

        // A failed parse repopulates the wheel, but PopulateWheel only does work if the manager
        // now holds more slices than are indexed.
        if (!result)
        {
            PopulateWheel();     
        }
        else
        {
            TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.EntersSpinCenterPage, true);
        }
    }

    private void ShowRateModal()
    {
        ModalManager.Instance.InstanceModal(ModalTypes.RateModal);
    }
    
    private void EnsureResult()
    {
        // Creates at most one overlay, and only when a parent for it is set.
        if (Spinner == null && SpinnerCenter != null)
        {
            Spinner = Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation))) as SpinnerRotation;
            Spinner.transform.SetParent(SpinnerCenter.transform, false);

            //Ensure the scale of the prefab is 1
            Spinner.transform.localScale = new Vector3(1f, 1f, 1f);
            Spinner.transform.localPosition = new Vector3(0, 0, 0);

            // Blocker stays active until the reply removes the overlay, which also keeps Update
            // from starting an auto spin.
            Blocker.SetActive(true);
        }
    }
    
    private void DestroySpinner()
    {
        // Does nothing when no overlay is up, which is the case when the reply arrives before the
        // wheel stops.
        if (Spinner != null)
        {
            Destroy(Spinner.gameObject);
            Spinner = null;
            Blocker.SetActive(false);

            AwardWin();
        }
    }

    public void UpdateAngularVelocity()
	{
        float angularDistance = Mathf.Abs(previousAngle - TheWheel.transform.rotation.eulerAngles.z);

        // Takes the shorter way around: samples at 350 and 10 differ by 340, which becomes 20.
        if (angularDistance > 180)
        {
            angularDistance = 360 - angularDistance;
        }


        // Degrees per second: a 20-degree step in a 0.02-second frame gives 1000.
        float AnglarVeliocity = angularDistance / Time.deltaTime;

		SpinWheelManager.Instance.AngularVelocity = AnglarVeliocity;
	} 

    public void Update() 
	{
        // While the wheel tweens, its angle is sampled each frame so AngularVelocity stays current
        // for the next throw.
        if (SpinWheelManager.Instance.IsSpinning || tooSlow)
        {
            previousAngle = currentAngle;
            currentAngle = TheWheel.transform.eulerAngles.z;

            UpdateAngularVelocity();
        }
        else if(AutoSpinOn)
        {
            // Auto spin switches itself off without a modal when spins run out.
            if (Player.Instance.Spins <= 0)
            {
                ToggleAutoSpin(false);
                return;
            }
            else 
            {
                // An active Blocker means a result overlay is up, so the next auto spin waits for
                // it.
                if (!Blocker.activeSelf)
                {
                    SpinTheWheel(true);
                }
            }
        }


        if (AutoSpinOn)
        {
            Color newColor = AutoSpinGlow.color;

            // The glow alpha moves between 0.7 and 1 at 1.3 per second, so each half of the pulse
            // takes about 0.23 seconds.
            if (pulseUp)
            {
                newColor.a += Time.deltaTime * 1.3f;

                if (newColor.a >= 1)
                {
                    newColor.a = 1;
                    pulseUp = false;
                }
            }
            else
            {
                newColor.a -= Time.deltaTime * 1.3f;

                if (newColor.a <= 0.7f)
                {
                    newColor.a = 0.7f;
                    pulseUp = true;
                }
            }

            AutoSpinGlow.color = newColor;
        }
        else if (AutoSpinGlow.enabled)
        {
            AutoSpinGlow.enabled = false;
        }
    }

    public void ToggleAutoSpin(bool TriggerModal = true)
    {
        // The modal does not stop the toggle; with no spins, Update switches auto spin back off on
        // the next idle frame.
        if (TriggerModal && Player.Instance.Spins <= 0)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You are out of SPINS! Choose an option above to get more.", "Subtitle");
        }

        AutoSpinOn = !AutoSpinOn;

        if (AutoSpinOn)
        {
            AutoSpinText.color = new Color(0.463f, 0.655f, 0.702f);
            AutoSpinBackground.color = new Color(1, 1f, 0.5f);
            AutoSpinGlow.enabled = true;
        }
        else
        {
            AutoSpinText.color = new Color(0.102f, 0.424f, 0.502f);
            AutoSpinBackground.color = new Color(1, 1, 1);
            AutoSpinGlow.enabled = false;
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // On resume, refills the wheel only if the manager now has more slices than are
            // indexed.
            PopulateWheel();
        }
    }
}
