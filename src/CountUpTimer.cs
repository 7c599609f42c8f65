using UnityEngine;
using UnityEngine.UI;
using System;

public class CountUpTimer : MonoBehaviour {
	
	private float countDownTime;
	
	public bool enabled;

	private int roundedSeconds;

	private int displaySeconds;
	private int displayMinutes;

	public void setTimer( float seconds ) {
		this.countDownTime = seconds;
		this.enabled = true;
		
	} 
	// Update is called once per frame
	public void Update () {
		this.countDownTime += Time.deltaTime;
		this.enabled = false;
	}
	
	public string getTime()
	{
		displaySeconds = ((int)countDownTime % 60);
		displayMinutes = ((int)countDownTime / 60);
		
		string text = String.Format("{0:00}:{1:00}", displayMinutes, displaySeconds);
		this.enabled = true;
		return text;
	}

	public float GetSeconds(){
		return countDownTime;
	}

	public void AddTime(float time){
		this.countDownTime += time;
	}

	public void RemoveTime(int time){
		this.countDownTime -= time;
	}
}
