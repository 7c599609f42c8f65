/*
 * Taps a prize automatically while a boost lasts. StartTask sends a TapPrize API call only when
 * the current time is past StartTime and before EndTime, the player has at least one tap, and no
 * earlier call is pending. hasResetDate is the pending-call guard: it is cleared before the call
 * and set again in TapPrizeFinished. An empty response allows a retry at once. A parsed response
 * schedules the next tap after the delay that processTap returns. EndTask reports the boost's end
 * to the prize.
 */
using System;
using System.Collections.Generic;
using ThreadNinja;
using UnityEngine;

namespace Assets.Code.ThreadsAndTasks
{
    public class AutoTapTask : Task
    {
        public int PrizeIDToTap;
        public Boost boost;
        public float timeLeftTilNextTap;
        public bool hasResetDate = true;

        public override void StartTask()
        {
            if (DateTime.UtcNow >= EndTime || Player.Instance.Taps < 1 || !hasResetDate)
            {
                return;
            }

            if (DateTime.UtcNow < StartTime)
            {
                return;
            }

            // Cleared before the request so later StartTask calls skip until the response has been
            // handled.
            hasResetDate = false;

            // Each call carries a fresh GUID string alongside the prize ID.
            Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.TapPrize, TapPrizeFinished,
                new List<object>() { PrizeIDToTap, Guid.NewGuid().ToString()}));
        }

        public void TapPrizeFinished(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                hasResetDate = true;
                // An empty reply makes the task eligible again straight away.
                StartTime = DateTime.UtcNow;
                return;
            }

            var jsonData = SimpleJSON.JSONNode.Parse(data);

            if (jsonData == null)
            {
                // Non-empty data that does not parse opens a connection-error modal with a rebuilt
                // request; hasResetDate is left false on this path.
                ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.TapPrize,
                    new List<object>() { PrizeIDToTap, Guid.NewGuid().ToString()}), TapPrizeFinished);
                return;
            }

            timeLeftTilNextTap = TapButtonController.processTap(data);

            // With a delay of 1500 ms, the next tap becomes due 1.5 seconds from now. The
            // StartTime setter also notifies the background thread.
            StartTime = DateTime.UtcNow.AddMilliseconds(timeLeftTilNextTap);
            hasResetDate = true;
        }

        public override void EndTask()
        {
            LoggingManager.Instance.debugLog("Ending AutoTap Task... for prize ID: " + PrizeIDToTap);
            PrizeManager.Instance.GetPrize(PrizeIDToTap).BoostEnded(boost.ID);
        }

        public override void ResetDates()
        {
        }
    }
}
