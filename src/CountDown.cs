/*
 * Shows a "GET READY" fade-in, then a numeric countdown and "GO!", raises CountDownFinished and
 * hides the object, with optional vibration at start and end. Awake starts the first run. OnEnable
 * either replays the intro or resumes counting, using isCounting and _isFirstTime, while _count
 * carries the remaining ticks across disables.
 */
using System.Collections;
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

public class CountDown : MonoBehaviour {

	public event Assets.APIManager.ReturnFunction CountDownFinished;

	public Text Text;
	public float Time = 1;
	public int Count = 3;

	public bool IncludeVibrate = true;
	public bool OnlyPlayViberateOnPlay = true;

	public bool FadeOut = true;

	private int _count = 0;
	
	private bool isCounting;

	public CanvasGroup FadeGroup;
	private bool _isFirstTime = true;

	void Awake () {
		_count = Count;
		Text.text = "GET READY";

		FadeGroup.alpha = 0;
		isCounting = true;
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(FadeGroup, 0, 1, 2f, DoneStartText));
	}

	/// <summary>
	/// The first enable, right after Awake, falls to the last branch and only clears _isFirstTime,
	/// because Awake has already started the intro.
	/// </summary>
	public void OnEnable () {

		if(!isCounting && _count > 0){
			FadeGroup.blocksRaycasts = true;
			Text.text = "GET READY";
			
			FadeGroup.alpha = 0;
			isCounting = true;
			
			StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(FadeGroup, 0, 1, 2f, DoneStartText));
			return;
		}
		else if(!_isFirstTime && _count > 0){
			FadeGroup.blocksRaycasts = true;
			StartCoroutine(CountDownEnumerator());
			return;
		}
		else{
			_isFirstTime = false;
		}

		if(Count <= 0){
			HideGameObject();
		}
	}

	public void ResetCount(){
		_count = Count;
	}
	
	public void DoneStartText () {
		StartCoroutine(CountDownEnumerator());
	}
	
	/// <summary>
	/// With Count 3 and Time 1, "GET READY" stays for 1 s, then 3, 2, 1 and 0 show a second apart,
	/// then "GO!" shows for 1 s before the event fires.
	/// </summary>
	public IEnumerator CountDownEnumerator(){
		Viberate();

		if (_count == Count) {
			yield return new WaitForSeconds(Time);
		}

		Text.text = _count.ToString();

		while (_count > 0) {
			yield return new WaitForSeconds(Time);

			_count--;
			Text.text = _count.ToString();
		}

		Text.text = "GO!";

		yield return new WaitForSeconds(Time);

		if (CountDownFinished != null) {
			CountDownFinished("");
		}

		if(FadeOut){
			StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(FadeGroup, 1, 0, 2f, HideGameObject));
		}
		else{
			HideGameObject();
		}

		Viberate();
		isCounting = false;
	}

	public void Viberate(){
		if(!IncludeVibrate){
			return;
		}

		// Vibrates only when no modal is open and no object tagged "menu" or "Minigame" exists.
		if(OnlyPlayViberateOnPlay){
			if (ModalManager.Instance.modals.Count == 0 && GameObject.FindGameObjectsWithTag ("menu").Length == 0 && GameObject.FindGameObjectsWithTag ("Minigame").Length == 0) {
				Handheld.Vibrate();
			}
		}
		else{
			Handheld.Vibrate();
		}
	}

	public void HideGameObject(){
		FadeGroup.blocksRaycasts = false;
		this.gameObject.SetActive(false);
	}
	
}
