/*
 * Turns horizontal drags on the prize screen into prize switches, with a tilt-driven background
 * parallax and a cross-fading background. While a drag is in progress, Update and OnDrag make the
 * prize window, taps meter and tap-off avatars trail the finger at different rates. On release,
 * CheckToSeeIfPrizeShouldSwitch and AnimateAndSwitchPrize judge swipe speed and distance. They
 * then either let Update ease everything back to centre or call SwitchPrize. SwitchPrize starts a
 * chain of iTween callbacks (animateItem, teleportAndMove, finishSwitching) that slides items out,
 * wraps them to the far side, changes the selected prize ID and slides them back in.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

[System.Runtime.InteropServices.Guid("228A8712-804D-4B56-9C0B-82067B07682A")]
public class Scroller : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {

	public Scroller(){
	}

	public delegate void Event();
	public static event Event oldPrizeFinishedAnimating;
	public static bool CanSwitchPrize = true;

	public enum direction {left, right};
	/// <summary>
	/// Minimum finger travel in screen pixels before a drag counts. It is multiplied by _dpiScale,
	/// so at 320 dpi the threshold is 15 * 3.2 = 48 pixels.
	/// </summary>
	public const float SWIPE_SENSITIVITY = 15;
	private int lastBackgroundID = 0;
	private iTween.EaseType OutAnimationType = iTween.EaseType.easeInExpo;
	public iTween.EaseType InAnimationType = iTween.EaseType.easeOutBack;

	public GameObject AttachedGameObject;

    public GameObject BackgroundPanel;
    public GameObject Background1, Background2;
	private bool useBackground1 = true;
	public float animationTime = 0.2f;
	private bool canSwipe = true;
	private bool oldEventsTriggered = false;
	
	public CanvasGroup TapOffAvatars;
	/// <summary>
	/// TapOffTiming has four slots indexed in step with this array, so it must not hold more than
	/// four items.
	/// </summary>
	public GameObject[] TapOffAvatar = new GameObject[4];
	public GameObject[] TapOffAvatarImages = new GameObject[4];
	private float[] TapOffTiming = new float[4];
	
	private Coroutine fadeTOAvatars;

	public GameObject BoostButton;
	public GameObject PrizeWindow;
	public GameObject TapsMeter;
	public GameObject MileStones;

	private	bool right = true;
	private bool mouseDown = false;
	private bool _startedSwipe = false;
	private float startX;
	private float lastX;
	private float _dpiScale = 1;
	private bool isRight = true;
	private float _dpi = 100;
	private	float rotationX = 0;
	private	float rotationY = 0;
	private float startTime = 0;
	private float pauseTime = 0;
	/// <summary>
	/// Static, so CanTap can read it without an instance; while true, new drags are ignored and
	/// Update stops re-centring.
	/// </summary>
	static private bool isAnimating = false;
	static private bool isDragging = false;
	public static bool prizePageBlockSwipe = false;
	/// <summary>
	/// Swipe speed factor, 0.15 to 1, set in AnimateAndSwitchPrize. Smaller values shorten every
	/// switch animation delay and duration and quicken the background fade.
	/// </summary>
	private float velMod = 0.10f;

	private float startingXPosition = 0;
	private float previousXPosition = 0;
	private float targetXPosition = 0;

	private float parallaxWidth;
	private float parallaxHeight;
	private static bool isCentering = false;

	private float dpiConpensation = 1;
	private float dpiRatio = 1;
	private bool dragStarted = false;

	private CanvasScaler _scaler;
	private float halfWidth;
	public void Awake(){
		parallaxWidth = Screen.width * 0.03f;
		parallaxHeight = Screen.height * 0.03f;
		if (Screen.dpi != 0) {
			_dpi = Screen.dpi;
		}
				
		// With no reported dpi, _dpi stays at 100, so the scale is 1.
		_dpiScale = _dpi / 100;
		_scaler = Main.Instance.CanvasScaler;
		// dpiRatio converts screen pixels to canvas reference units. dpiConpensation is its
		// inverse, clamped to 0.8–2.5 and used to scale lerp factors. Example: a 1080 reference on
		// a 720 pixel screen gives a ratio of 1.5 and a compensation of 0.667, clamped to 0.8.
		dpiRatio = _scaler.referenceResolution.x / Screen.width;
		dpiConpensation = Screen.width / _scaler.referenceResolution.x;
		
		if (dpiConpensation < 0.8f) {
			dpiConpensation = 0.8f;
		} else if (dpiConpensation > 2.5f) {
			dpiConpensation = 2.5f;
		}

		if(BackgroundPanel != null && BackgroundPanel.transform != null){
			startingXPosition = BackgroundPanel.transform.localPosition.x;
		}
		
		halfWidth = PrizeWindow.transform.GetComponent<RectTransform>().GetWidth() / 2;
		
		seedTapOffTiming();
	}

	private void FixedUpdate(){
		// Tilt parallax: a full 1g tilt on an axis pushes the target 3% of the screen size.
		// Lerping 10% per fixed step smooths sensor noise.
		Vector3 target = new Vector3 (Input.acceleration.x * parallaxWidth, -Input.acceleration.y * parallaxHeight, BackgroundPanel.transform.position.z);
		BackgroundPanel.transform.position = Vector3.Lerp (BackgroundPanel.transform.position, target, 0.1f);
	}

	public void LoadInitalScreen(){
		try{
			Prize currentPrize = PrizeManager.Instance.GetPrize(PrizeManager.Instance.CurrentlySelectedPrizeID);
			int backgroundID = currentPrize != null ? currentPrize.BackgroundID : 0;

			if(currentPrize != null){
				SetBackgroundImage(currentPrize, Background2);
				// Fades the tap-off avatars at speed 100 rather than the default 1.5, so the first
				// screen shows its final state at once. Any exception is only logged.
				ToggleTapOffAvatars(currentPrize.IsTapOff, 100);
			}
		}catch(Exception ex){
			Debug.Log(ex.Message);
		}
	}

	/// <summary>
	/// Blocks swiping and marks the switch as animating until finishSwitching runs. If GetNextPrize
	/// returns null, both flags are restored and nothing moves. Right maps to GetNextPrize(true).
	/// </summary>
	private void SwitchPrize(direction dir){
		canSwipe = false;
		isAnimating = true; 
		oldEventsTriggered = false;
		Prize nextPrize = PrizeManager.Instance.GetNextPrize(dir != direction.left);
		if (nextPrize == null)
		{
			isAnimating = false;
			canSwipe = true;
			return;
		}

        switchAndAnimateBackground(dir == direction.left ? direction.left : direction.right, nextPrize); 
		PrizeManager.Instance.CanTap = false; //Wait until the handing is complete

		// Every item slides out with its own delay. Only TapsMeter is flagged last, so its
		// completion alone advances the prize ID and finishes the switch.
		animateItem(dir, PrizeWindow, 0, animationTime);

		int timingIndex = 0;
		foreach (GameObject item in TapOffAvatar) {
			animateItem(dir, item, TapOffTiming[timingIndex++], animationTime, false);
		}		

		animateItem(dir, TapsMeter, 0.06f, animationTime, true);
		
		Prize currentPrize = PrizeManager.Instance.GetCurrentPrize();
		// Flips the boost button if either prize has boost active, or if boost visibility differs
		// between the two prizes. Example: with velMod 0.5 and animationTime 0.2, the half-turn
		// takes 0.05 + 0.2 = 0.25 s before flipBoostButton turns it back.
		if (nextPrize.BoostActive || (currentPrize != null && currentPrize.BoostActive) 
		    || (currentPrize != null && !nextPrize.ShouldShowBoost() && currentPrize.ShouldShowBoost())
		    || (currentPrize != null && !currentPrize.ShouldShowBoost() && nextPrize.ShouldShowBoost()) )
		{
			iTween.RotateTo(
				BoostButton, 
				iTween.Hash(
					"y", 90, 
					"islocal", true,
					"easeType", this.OutAnimationType, 
					"delay", 0f, 
					"time", 0.10f * velMod + animationTime * velMod * 2f,
					"oncomplete", "flipBoostButton", 
					"oncompletetarget", AttachedGameObject
					)
				);
		}
	}

	/// <summary>
	/// Called by iTween on AttachedGameObject once the button has turned edge-on at 90 degrees. It
	/// rotates the button back to 0 with the in-ease. With velMod 0.5 this takes 0.15 + 0.15 + 0.2
	/// = 0.5 s.
	/// </summary>
	private void flipBoostButton(){
		iTween.RotateTo(
			BoostButton, 
			iTween.Hash(
				"y", 0, 
				"islocal", true,
				"easeType", this.InAnimationType, 
				"delay", 0f, 
				"time", 0.30f * velMod + 0.30f * velMod + animationTime * velMod * 2f
				)
			);
		
	}

	/// <summary>
	/// Both delay and time scale with velMod, so faster swipes animate faster. Screen width is
	/// floored at 500 so small screens still clear the item off view. The Hashtable keys 0–3
	/// (direction, item, start x, last flag) are read back by index in teleportAndMove.
	/// </summary>
	private void animateItem(direction dir, GameObject item, float delay, float time, bool isLastToAnimate = false) {
		delay *= velMod;
		time *= velMod * 2f;
		int width = Screen.width < 500 ? 500 : Screen.width;

		Hashtable h = new Hashtable();
		h.Add(0, dir);
		h.Add(1, item);
		h.Add(2, item.transform.localPosition.x);
		h.Add(3, isLastToAnimate);

		if (dir == direction.left) {
			iTween.MoveTo(
			item,
			iTween.Hash(
			    "x", width * -1.5f, 
			    "islocal", true,
			    "easeType", this.OutAnimationType, 
			    "delay", delay, 
			    "time", time,
			    "oncomplete", "teleportAndMove", 
			    "oncompletetarget", AttachedGameObject,
			    "oncompleteparams", h
			    )
			);
			
		} else {
			iTween.MoveTo(
			item, 
			iTween.Hash(
			    "x", width * 1.5f, 
			    "islocal", true,
			    "easeType", this.OutAnimationType, 
			    "delay", delay, 
			    "time", time,
			    "oncomplete", "teleportAndMove", 
			    "oncompletetarget", AttachedGameObject,
			    "oncompleteparams", h
			    )
			);
		}
	}

	/// <summary>
	/// Runs when an item has left the screen. It jumps the item to the opposite off-screen side
	/// (±1.5 × width) and slides it back to startingXPosition. A left swipe wraps from the right
	/// and decrements the selected ID; a right swipe does the reverse.
	/// </summary>
	private void teleportAndMove(Hashtable parameters){
		GameObject item = parameters[1] as GameObject;
		int width = Screen.width < 500 ? 500 : Screen.width;
		
		if ((direction)parameters[0] == direction.left) {
			item.transform.localPosition = new Vector3 (width * 1.5f, item.transform.localPosition.y, item.transform.localPosition.z);
			if((bool)parameters[3]) {
				PrizeManager.Instance.CurrentlySelectedPrizeID--;
			}
		} else {
			item.transform.localPosition = new Vector3 (width * -1.5f, item.transform.localPosition.y, item.transform.localPosition.z);
			if((bool)parameters[3]) {
				PrizeManager.Instance.CurrentlySelectedPrizeID++;
			}
		}
		
		Prize currentPrize = PrizeManager.Instance.GetCurrentPrize();
		
		// oldEventsTriggered, reset in SwitchPrize, limits the oldPrizeFinishedAnimating event to
		// once per switch.
		if(!oldEventsTriggered && (bool)parameters[3]){
			oldEventsTriggered = true;
			oldPrizeFinishedAnimating();
		}
		
		if((bool)parameters[3]){
			float modified = velMod * 2f;
			// Starts the avatar fade ahead of the slide-in, timed as the in-animation duration
			// minus 0.30 s. Only the last item's slide-in calls finishSwitching, which re-enables
			// swiping.
			this.Invoke("AnimateAvatars", animationTime * modified - 0.30f);
			iTween.MoveTo(
				item, 
				iTween.Hash(
					"x", this.startingXPosition, 
					"islocal", true,
					"easeType", this.InAnimationType, 
					"delay", 0.30f * velMod, 
					"time", animationTime * velMod * 2f,
					"oncomplete", "finishSwitching", 
					"oncompletetarget", AttachedGameObject
					)
				);
					
		}else{
			iTween.MoveTo(
				item, 
				iTween.Hash(
					"x", this.startingXPosition, 
					"islocal", true,
					"easeType", this.InAnimationType, 
					"delay", 0.30f * velMod, 
					"time", animationTime * velMod * 2f
					)
				);
		}
	}

	private void AnimateAvatars(){
		Prize currentPrize = PrizeManager.Instance.GetCurrentPrize();
		ToggleTapOffAvatars(currentPrize.IsTapOff, 1.5f);
	}
	
	/// <summary>
	/// Background1 and Background2 act as a double buffer, and useBackground1 picks which one fades
	/// in on top. When the background ID repeats and the visible image is not "background_0", the
	/// method returns early and the buffer is not swapped.
	/// </summary>
	public void switchAndAnimateBackground(direction dir, Prize upcomingPrize){
		int backgroundID = upcomingPrize.BackgroundID;
		
		if (SoundManager.Instance != null) {
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.Swish);
		}
		
		if(backgroundID < 0)
			backgroundID = 0;
		
		GameObject g = null;

		if(useBackground1){
			g = Background1;
			
			if(backgroundID == lastBackgroundID){
				RawImage i = Background2.GetComponent<RawImage>();
				if(i != null && i.texture != null && i.texture.name != "background_0"){
                    return;
				}
			}
		}else{
			g = Background2;
			
			if(backgroundID == lastBackgroundID){
				RawImage i = Background1.GetComponent<RawImage>();
				if(i != null && i.texture != null && i.texture.name != "background_0"){
                    return;
				}
			}
		}
		
		// Toggled before the fade starts, so that fadeBackground, on finishing, deactivates the
		// buffer now underneath.
		useBackground1 = !useBackground1;

		
		//Animate
		g.SetActive(true);
		SetBackgroundImage(upcomingPrize, g);
		
		
		//Pop background on top
		g.transform.SetAsLastSibling();
		
		RawImage img = g.GetComponent<RawImage>();
		// Starts fully transparent; fadeBackground raises alpha to 1 over the old image.
		img.color = new Color(img.color.r, img.color.g, img.color.b, 0);
		StartCoroutine(fadeBackground(img));
	}

    private void SetBackgroundImage(Prize upcomingPrize, GameObject newBackground = null)
    {
        int backgroundID = upcomingPrize.BackgroundID;
        if (backgroundID < 0)
            backgroundID = 0;
        // lastBackgroundID is recorded here, so both LoadInitalScreen and each switch feed the
        // repeat check above. Negative IDs are treated as 0.
        lastBackgroundID = backgroundID;

        BackgroundImageData backGroundImageData = BackgroundManager.Instance.GetBackground(upcomingPrize);

        RawImage img2 = newBackground.GetComponent<RawImage>();
        img2.texture = backGroundImageData.texture;
        img2.color = backGroundImageData.color;
    }

	//fade background
	public IEnumerator fadeBackground(RawImage i, bool forceSlowFade = false) {
		// Without forceSlowFade, fadeMod is (1 - velMod) * 2, clamped to 0.5–1.5. Alpha then rises
		// 3.5 × fadeMod per second. Example: velMod 0.5 gives 3.5 per second, about 0.29 s for a
		// full fade; a forced slow fade takes about 0.57 s.
		float fadeMod = 0.5f;
		
		if (!forceSlowFade) {
			fadeMod = (1f - velMod) * 2f;
			
			if (fadeMod > 1.5f) {
				fadeMod = 1.5f;
			} else if (fadeMod < 0.5f) {
				fadeMod = 0.5f;
			}
		}
		
		while(i.color.a < 1f){
			i.color = new Color(i.color.r, i.color.g, i.color.b, i.color.a + 3.5f * Time.deltaTime * fadeMod);
			
			yield return null;
		}
		
		// Pins alpha at exactly 1, since the last step usually overshoots.
		i.color = new Color(i.color.r, i.color.g, i.color.b, 1f);
		
		if(useBackground1)
			Background1.SetActive(false);
		else
			Background2.SetActive(false);
	}
	
	private void finishSwitching() {
		canSwipe = true;
		isAnimating = false;
	}


	public void Update () {
		//Tracks dragging position
		if (isDragging) {
			if(Input.touchCount > 0){
				FollowFinger(Input.GetTouch(0).position.x);
			}else{
				FollowFinger(Input.mousePosition.x);
			}
		} else if (!isAnimating) {
			
			if (PrizeWindow.transform.localPosition.x != startingXPosition) {
				if (Math.Abs(PrizeWindow.transform.localPosition.x - startingXPosition) > 0.75f) {
					PrizeWindow.transform.localPosition = Vector3.Lerp(PrizeWindow.transform.localPosition, new Vector3 (startingXPosition, PrizeWindow.transform.localPosition.y), 0.090f * dpiConpensation);
				} else {
					PrizeWindow.transform.localPosition = new Vector3 (startingXPosition, PrizeWindow.transform.localPosition.y, PrizeWindow.transform.localPosition.z);
				}
			}
			
			// The four avatars return at 0.10, 0.09, 0.08 and 0.07, giving a staggered settle.
			float centerBSpeed = 0.1f;
			foreach (GameObject item in TapOffAvatar) {
				if (item.transform.localPosition.x != startingXPosition) {
					if (Math.Abs(item.transform.localPosition.x - startingXPosition) > 0.75f) {
						item.transform.localPosition = Vector3.Lerp(item.transform.localPosition, new Vector3 (startingXPosition, item.transform.localPosition.y), centerBSpeed * dpiConpensation);
					} else {
						item.transform.localPosition = new Vector3 (startingXPosition, item.transform.localPosition.y, item.transform.localPosition.z);
					}
				}
				centerBSpeed -= 0.01f;
			}
			
			if (TapsMeter.transform.localPosition.x != startingXPosition) {
				if (Math.Abs(TapsMeter.transform.localPosition.x - startingXPosition) > 0.75f) {
					TapsMeter.transform.localPosition = Vector3.Lerp(TapsMeter.transform.localPosition, new Vector3 (startingXPosition, TapsMeter.transform.localPosition.y), 0.040f * dpiConpensation);
				} else {
					TapsMeter.transform.localPosition = new Vector3 (startingXPosition, TapsMeter.transform.localPosition.y, TapsMeter.transform.localPosition.z);
					// isCentering, set by a swipe too weak to switch, is cleared only when the
					// taps meter (the slowest element) snaps home.
					isCentering = false;
				}
			}
		}
	}

    public void OnEndDrag(PointerEventData data)
    {
        dragStarted = false;
        if (isDragging)
        {
            // Only a drag that passed the sensitivity threshold can switch prizes; a small touch
            // movement just ends.
            CheckToSeeIfPrizeShouldSwitch();
        }
        isDragging = false;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        // Drags are ignored mid-switch; dragStarted stays false, so OnDrag keeps retrying
        // OnBeginDrag until the animation ends.
        if (isAnimating)
            return;
        dragStarted = true;
        startTime = Time.realtimeSinceStartup;
        previousXPosition = startX = Input.mousePosition.x;
        targetXPosition = PrizeWindow.transform.localPosition.x;
        prizePageBlockSwipe = false;
        SetDraggingValues(false, startX, isRight);

        Prize tapOffPrize = PrizeManager.Instance.GetCurrentPrize();
        if (tapOffPrize != null && tapOffPrize.IsTapOff)
        {
            // A fresh random timing per drag on a tap-off prize makes the avatars trail the finger
            // differently each time.
            seedTapOffTiming();
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (!dragStarted)
        {
            OnBeginDrag(data);
            return;
        }
        
            isCentering = false;
            if (!isDragging)
            {
                // Dragging starts only once the finger passes the threshold away from startX,
                // which also fixes the initial direction.
                if (data.position.x < startX - SWIPE_SENSITIVITY * _dpiScale)
                {
                    SetDraggingValues(true, data.position.x, false);
                }
                else if (data.position.x > startX + SWIPE_SENSITIVITY * _dpiScale)
                {
                    SetDraggingValues(true, data.position.x, true);
                }
            } else {
                FollowFinger(data.position.x);
            
                // A move past the threshold from lastX refreshes direction and lastX. Staying
                // within it for over a second restarts the swipe clock, so a slow resumed fling
                // still counts as fast.
                if (data.position.x < lastX - SWIPE_SENSITIVITY * _dpiScale)
                {
                    SetDraggingValues(true, data.position.x, false);
                }
                else if (data.position.x > lastX + SWIPE_SENSITIVITY * _dpiScale)
                {
                    SetDraggingValues(true, data.position.x, true);
                }
                else if (pauseTime == 0)
                {
                    pauseTime = Time.realtimeSinceStartup;
                }
                else if (Time.realtimeSinceStartup - pauseTime > 1)
                {
                    startTime = Time.realtimeSinceStartup;
                }
            }
       
    }

    private void FollowFinger(float posX)
	{

		// targetXPosition accumulates finger deltas converted into canvas units by dpiRatio. Each
		// element lerps toward it at its own factor: the window at 0.185, the meter at 0.09 and
		// each avatar at its random 0.05–0.10. This makes them trail the finger in a spread.
		targetXPosition = targetXPosition + (posX - previousXPosition) * dpiRatio;
		PrizeWindow.transform.localPosition = Vector3.Lerp (PrizeWindow.transform.localPosition, new Vector3(targetXPosition, PrizeWindow.transform.localPosition.y), 0.185f * dpiConpensation);
		TapsMeter.transform.localPosition = Vector3.Lerp (TapsMeter.transform.localPosition, new Vector3(targetXPosition, TapsMeter.transform.localPosition.y), 0.090f * dpiConpensation);
		int timingIndex = 0;
		foreach (GameObject item in TapOffAvatar) {
			item.transform.localPosition = Vector3.Lerp (item.transform.localPosition, new Vector3(targetXPosition, item.transform.localPosition.y), TapOffTiming[timingIndex++] * dpiConpensation);
		}

		previousXPosition = posX;
	}

	private void seedTapOffTiming(){
		int timingIndex = 0;
		foreach (GameObject item in TapOffAvatar) {
			// Each value serves twice: as the avatar's slide-out delay, scaled by velMod, and as
			// its follow-finger lerp factor.
			float timing = UnityEngine.Random.Range(0.05f, 0.10f);
			TapOffTiming[timingIndex++] = timing;
        }
	}

	private void SetDraggingValues(bool _isDragging, float _lastPos, bool _isRight) {
		pauseTime = 0;
		isDragging = _isDragging;
		
		// On a direction change, the swipe restarts from this point and time, so speed is measured
		// only over the latest leg.
		if (right != _isRight) {
			startTime = Time.realtimeSinceStartup;
			startX = _lastPos;
		}
		
		right = _isRight;
		lastX = _lastPos;
	}

	private void CheckToSeeIfPrizeShouldSwitch()
	{
		if (!canSwipe) 
			return;

		if (ModalManager.Instance.ModalUp())
			return;

		if (!prizePageBlockSwipe) {
			AnimateAndSwitchPrize();
		}
	}

	private void AnimateAndSwitchPrize() {
		// Example: 400 pixels at dpiRatio 1.5 gives 600 units. Over 0.5 s that is 1200 units/s ×
		// 0.000245 = 0.294, so velMod is 0.706. Faster swipes drive velMod toward its 0.15 floor.
		float velocity = (startX - lastX) * dpiRatio;
		if (velocity < 0) {
			velocity *= -1;
		}

		float timeAlpha = Time.realtimeSinceStartup - startTime;

		float leanngthMod = velocity / timeAlpha * 0.000245f;

		velMod = 1f - leanngthMod;
		if (velMod < 0.15f) {
			velMod = 0.15f;
		}
		
		bool shouldSwitch = false;

		float modStr = 0.75f;

		// When the window already sits toward the swipe direction, a weaker swipe suffices: the
		// velMod threshold rises from 0.75 to 0.91.
		if ((right && PrizeWindow.transform.position.x > 0) || (!right && PrizeWindow.transform.position.x < 0)) {
			modStr = 0.91f;
		}
		
		// A switch happens on a fast enough swipe, a flick under 0.13 s, or a window dragged past
		// half its width. Otherwise the flags are left so that Update re-centres it.
		if (velMod < modStr || timeAlpha < 0.13) {
			shouldSwitch = true;
		} else if (Math.Abs( PrizeWindow.transform.position.x ) > halfWidth) {
			shouldSwitch = true; //the user has dragged the panel halfway across the screen
		}
		
		if (shouldSwitch) {
			isAnimating = true;
			SwitchPrize(right ? direction.right : direction.left);
		} else {
			isCentering = true;
		}
	}
	
	/// <summary>
	/// Tapping is allowed only with no switch, drag or re-centring in progress, and with
	/// Main.ReturnFromApp false.
	/// </summary>
	public static bool CanTap(){
		return !isAnimating && !isDragging && !Main.ReturnFromApp && !isCentering;
	}
	
	public static bool IsDragging(){
		return isDragging;
	}
	
	public void ToggleTapOffAvatars(bool enableAvatars, float fadeSpeed = 1.5f){
		// Stops any running fade first, so two coroutines never fight over the group alpha; the
		// new fade starts from the current alpha. The image objects switch on or off at once,
		// without waiting for the fade.
		if(fadeTOAvatars != null)
			StopCoroutine(fadeTOAvatars);
		
		if(enableAvatars){
			fadeTOAvatars = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapOffAvatars, TapOffAvatars.alpha, 1f, fadeSpeed));
		}else{
			fadeTOAvatars = StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TapOffAvatars, TapOffAvatars.alpha, 0f, fadeSpeed));
		}
		
		foreach(GameObject g in TapOffAvatarImages)
			g.SetActive(enableAvatars);
	}
}
