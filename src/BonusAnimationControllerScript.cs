/*
 * Plays a spin-bonus animation once the top bar countdown has finished, requests the spin bonus
 * from the API, and hides itself when the animation fades out. Start fetches the Animator and
 * CanvasGroup, then BeginBonusAnimation shows the canvas, sets the animator flag, plays a sound
 * and starts the API call whose reply goes to HoldData. Update steps the animator by hand and,
 * once the canvas alpha reaches 0, schedules DisableActiveSelf, which raises StartSpinner and
 * hides the object. When Player raises BonusReadyAPIReturned, OnAnimationEnd clears the flag and
 * removes any spinner.
 */
using System.Collections;
using System.Threading;
using ThreadNinja;
using UnityEngine;

public class BonusAnimationControllerScript : MonoBehaviour {

	public delegate void Event ();
	public static event Event StartSpinner;

	public GameObject AnimationObject;

	public GameObject SpinnerCenter;

	private Animator _bonusAnimator;
	private CanvasGroup _animationCanvasGroup;

	private SpinnerRotation _spinner;

	/// <summary>
	/// Reads and writes the animator's AnimationStart bool only while the animation object is
	/// active; otherwise the getter returns false and the setter does nothing.
	/// </summary>
	private bool AnimationStart {
		get {
			if(AnimationObject != null && _bonusAnimator != null){
				if(AnimationObject.gameObject.activeSelf){
					return _bonusAnimator.GetBool("AnimationStart");
				}
			}

			return false;
		}
		set {
			if(AnimationObject != null && _bonusAnimator != null){
				if(AnimationObject.gameObject.activeSelf){
					_bonusAnimator.SetBool("AnimationStart", value);
				}
			}
		}
	}

	private bool isDisabled;
		
	public void Start () {
		// If the countdown is still running, the object is hidden and the animator is never
		// fetched, so Update and OnAnimationEnd do nothing for this instance.
		if(!Main.Instance.TopBar.countDown.FinishedCountdown){
			AnimationObject.gameObject.SetActive(false);
			return;
		}
		_animationCanvasGroup = AnimationObject.GetComponent<CanvasGroup>();
		_bonusAnimator = AnimationObject.GetComponent<Animator>();
		AnimationStart = false;

		SpinCenter.Instance.ShouldShowSpinner = true;

		AnimationObject.gameObject.SetActive(true);
		BeginBonusAnimation();

		Player.Instance.BonusReadyAPIReturned += OnAnimationEnd;
	}

	public void OnDestroy(){
		// Also runs when Start returned early; removing a handler that was never added leaves the
		// event unchanged.
		Player.Instance.BonusReadyAPIReturned -= OnAnimationEnd;
	}
	
	public void BeginBonusAnimation () {
		if (AnimationObject.gameObject.activeSelf && _animationCanvasGroup != null) {
			_animationCanvasGroup.alpha = 1f;
			_animationCanvasGroup.interactable = true;
			_animationCanvasGroup.blocksRaycasts = true;
            
		}

		AnimationStart = true;

		if( SoundManager.Instance != null ) {
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.SpinBonus, 1000, 0.5f, false);
		}

		Main.Instance.StartCoroutine(Assets.APIManager.Instance.MakeAPICall(Assets.APIManager.URLs.CollectSpinBonus, HoldData));
	}
		
	public void Update(){
		if (_animationCanvasGroup != null) {
			if (_animationCanvasGroup.alpha == 0f) {
				// isDisabled keeps the hide coroutine from being started again on later frames
				// while alpha stays at 0.
				if(!isDisabled){
					Main.Instance.StartCoroutineAsync(DisableActiveSelf(250));
					isDisabled = true;
				}
			}
		}

		if (_bonusAnimator != null && _animationCanvasGroup != null) {
			// Time.maximumDeltaTime is a global setting, so this caps Time.deltaTime everywhere
			// and one long frame advances the animator by at most 0.03 seconds.
			Time.maximumDeltaTime = 0.03f;
			_bonusAnimator.Update(Time.deltaTime);
		}
	}

	private void OnAnimationEnd(){
		if(AnimationObject != null){
			if( AnimationObject.gameObject.activeSelf && _bonusAnimator != null && _animationCanvasGroup != null) {
				AnimationStart = false;
				DestroySpinner();
			}
		}
	}

	private IEnumerator DisableActiveSelf(int msDelay){
		// Sleeps off the main thread, then JumpToUnity moves the rest onto the main thread before
		// any Unity object is touched.
		Thread.Sleep(msDelay);
		yield return Ninja.JumpToUnity;

		if(StartSpinner != null){
			StartSpinner();
		}
		if(AnimationObject != null){
			AnimationObject.gameObject.SetActive(false);
		}

		if(_animationCanvasGroup != null){
			_animationCanvasGroup.interactable = false;
			_animationCanvasGroup.blocksRaycasts = false;
		}
	}

	
	private void HoldData(string data){
		if(SpinCenter.Instance != null){
			SpinCenter.Instance.ShouldShowSpinner = false;
		}
		
		Player.Instance.ParseData(data);
	}

	private IEnumerator CheckDelay(int msDelay){
		Thread.Sleep(msDelay);
		yield return Ninja.JumpToUnity;
		if(_spinner == null){
			if(SpinnerCenter != null){
				_spinner = (SpinnerRotation)Instantiate (Resources.Load ("Prefabs/Spinner", typeof(SpinnerRotation)));
				_spinner.transform.SetParent (SpinnerCenter.transform, false);
				_spinner.transform.localScale = new Vector3 (1f, 1f, 1f);
				_spinner.transform.localPosition = new Vector3 ();
				// Removes the spinner after 28 seconds if OnAnimationEnd has not already done so;
				// DestroySpinner tolerates a null spinner.
				Invoke("DestroySpinner", 28f);
				yield return Ninja.JumpBack;
			}
		}
		yield break;
	}

	private void DestroySpinner(){
		if(_spinner != null){
			Destroy(_spinner.gameObject);
			_spinner = null;
		}

		AdManager.Instance.ShouldShowSpinner = false;
	}
}
