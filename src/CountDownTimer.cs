/*
 * Counts a float number of seconds down each frame, shows it as mm:ss, and raises StatusChanged
 * only when the finished state changes, optionally hiding itself when done.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CountDownTimer : MonoBehaviour {

	private float _countDownTime;

	public bool FinishedCountdown;

	public bool HideWhenFinished;

	public Text TimeText;

	public delegate void Changed(bool isFinished);
	public event Changed StatusChanged;

	public void SetTimer(float seconds){
		_countDownTime = seconds;
		ChangeStatus(false);
		CheckTime();
		UpdateTime();
	}

	public void Update () {
		SubtractDuration(Time.deltaTime);

	}

	public void SubtractDuration(float time){
		// Once the time reaches zero it stays clamped there, and further frames leave it
		// unchanged.
		if(_countDownTime > 0){
			_countDownTime -= time;
			CheckTime();
		}
	}

	private void CheckTime(){
		if(_countDownTime <= 0){
			_countDownTime = 0;
			ChangeStatus(true);
        }
        UpdateTime();
	}

	private void ChangeStatus(bool isFinished){

		if(FinishedCountdown != isFinished && StatusChanged != null){
			StatusChanged(isFinished);
		}

		FinishedCountdown = isFinished;

		if(HideWhenFinished){
			this.gameObject.SetActive(!isFinished);
		}
	}

	private void UpdateTime(){
		// For example, 125.7 s truncates to 125, which shows as "02:05".
		float displaySeconds = ((int)_countDownTime % 60);
		float displayMinutes =  ((int)_countDownTime / 60);

		TimeText.text = String.Format("{0:00}:{1:00}", displayMinutes, displaySeconds);
	}
}
