/*
 * Pings the server for a prize's tap-off while inside its start–end window, passing the reply to
 * PrizeManager.TapOffUpdateFinished. ResetDates schedules the next ping 30 seconds out. EndTask
 * stops repetition and closes the window at the current time.
 */
using System;
using System.Collections.Generic;
using ThreadNinja;
using UnityEngine;

namespace Assets.Code.ThreadsAndTasks
{
    public class TapOffPingTask : Task
    {
        public int prizeID;

        public override void StartTask()
        {
            if (DateTime.UtcNow < StartTime || DateTime.UtcNow > EndTime)
            {
                return;
            }

            Debug.Log("Ping...");

            Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateTapOff,
                PrizeManager.Instance.TapOffUpdateFinished, new List<object>() { prizeID}));
        }
        public override void EndTask()
        {
            IsRepeating = false;
            // Setting EndTime to now also makes any further StartTask call return before pinging.
            EndTime = DateTime.UtcNow;
        }
        public override void ResetDates()
        {
            StartTime = DateTime.UtcNow.AddSeconds(30);
        }
    }
}
