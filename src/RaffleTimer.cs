/*
 * Counts a raffle down in seconds: setTimer loads a millisecond value and raises TimerUpdateReset,
 * Update must run each frame to subtract elapsed time, and the formatters turn the remainder into
 * display text.
 */
using UnityEngine;

public class RaffleTimer
{
    //Class variables
    public bool enabled = false;
    public bool isGreaterThanZero = false; // Used so that when a user first loads paying scene -- there isn't a flashing text "Drawing"
    private double countDownTime = 0;

    //Events
    public event Event TimerUpdateReset;
    public delegate void Event();

    public void setTimer(long miliseconds)
    {
        // Stored as seconds, so 90000 ms becomes 90.
        countDownTime = ((double)miliseconds) / 1000.0f;
        if(miliseconds > 0)
            isGreaterThanZero = true;
        enabled = true;
        if(TimerUpdateReset != null)
            TimerUpdateReset();
    }

    public void Update()
    {
        // Frame time is subtracted, and any overshoot below zero is clamped just below, which ends
        // the timer.
        if(countDownTime > 0)
            countDownTime -= Time.deltaTime;
        if(countDownTime < 0)
        {
            countDownTime = 0;
            enabled = false;
        }

        // Catches a timer set to exactly zero, which the subtraction never touches.
        if(countDownTime == 0 && enabled )
        {
            enabled = false;
        }
    }

    public void RemoveTime(int time)
    {
        // Takes whole seconds and only clamps; enabled is cleared by the next Update.
        countDownTime -= time;
        if(countDownTime < 0)
            countDownTime = 0;
    }

    public string GetLongTime()
    {
        string ret = string.Empty;
        int seconds = (int)countDownTime % 60;
        int minutes = ((int)countDownTime / 60);
        int hours = minutes / 60;
        minutes =  minutes % 60;
        int days = hours / 24;
        hours = hours % 24;

        if(days == 0 && hours == 0 && minutes == 0 && seconds == 0)
            return string.Empty;

        // Under a minute rounds up, so 45 seconds reads 00d 00h 01m, while 3725 seconds reads 00d
        // 01h 02m.
        if(days == 0 && hours == 0 && minutes == 0)
            minutes = 1;

        ret = string.Format("{0:00}d {1:00}h {2:00}m", days, hours, minutes);

        return ret;
    }

    public string GetShortTime()
    {
        string ret = string.Empty;
        int seconds = (int)countDownTime % 60;
        int minutes = ((int)countDownTime / 60);
        int hours = minutes / 60;
        minutes =  minutes % 60;
        int days = hours / 24;
        hours = hours % 24;

        if(days == 0 && hours == 0 && minutes == 0 && seconds == 0)
        {
            return "Drawing";
        }

        // Only the largest nonzero unit is shown, and anything under a minute shows as one minute.
        if(days > 0)
            ret = UtilityFunctions.PluralCheck(days, "DAY", "S", true);
        else if(hours > 0)
            ret = UtilityFunctions.PluralCheck(hours, "HOUR", "S", true);
        else if(minutes > 0)
            ret = UtilityFunctions.PluralCheck(minutes, "MIN", "S", true);
        else if(seconds > 0)
            ret = UtilityFunctions.PluralCheck( 1,"MIN", "S", true);
        else
            ret = "Drawing";
        return ret;
    }

    public bool RaffleEnded()
    {
        // Also true before setTimer is first called, since enabled starts false.
        return !enabled;
    }

}
