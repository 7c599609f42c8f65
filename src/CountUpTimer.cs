/*
 * Counts elapsed time upward from a value set by setTimer, adding the frame time on every Update,
 * and formats it as minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CountUpTimer : MonoBehaviour {
	
	private float countUpTime;
	
	public bool enabled;

	private int roundedSeconds;

	private int displaySeconds;
	private int displayMinutes;

	public void setTimer( float seconds ) {
		this.countUpTime = seconds;
		this.enabled = true;
		
	} 
	// Update is called once per frame
	public void Update () {
		this.countUpTime += Time.deltaTime;
		this.enabled = false;
	}
	
	public string getTime()
	{
		// Fractions are dropped and minutes are not capped: 125.7 gives "02:05" and 6000 gives
		// "100:00".
		displaySeconds = ((int)countUpTime % 60);
		displayMinutes = ((int)countUpTime / 60);
		
		string text = String.Format("{0:00}:{1:00}", displayMinutes, displaySeconds);
		this.enabled = true;
		return text;
	}

	public float GetSeconds(){
		return countUpTime;
	}

	public void AddTime(float time){
		this.countUpTime += time;
	}

	public void RemoveTime(int time){
		this.countUpTime -= time;
	}
}
