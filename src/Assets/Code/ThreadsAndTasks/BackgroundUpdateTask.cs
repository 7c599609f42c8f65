/*
 * Periodic update task that either refreshes ad priorities or asks DataManager to check for a data
 * update, as chosen by the constructor flag. For data updates the constructor subscribes to
 * UpdateFinished, which moves StartTime MinutesToUpdate minutes ahead after each update completes.
 * ResetDates pushes EndTime a day out and sets the first start time for each kind.
 */
using System;
using ThreadNinja;

namespace Assets.Code.ThreadsAndTasks
{
    public class BackgroundUpdateTask : Task
    {
        public bool IsAdNetworkUpdate;
        /// <summary>
        /// Minutes between runs, counted from the moment UpdateFinished is called.
        /// </summary>
        public int MinutesToUpdate = 1;

        public BackgroundUpdateTask(bool isAdNetworkUpdate = false)
        {
            IsAdNetworkUpdate = isAdNetworkUpdate;
            if (!IsAdNetworkUpdate)
            {
                DataManager.Instance.UpdateFinished += UpdateFinished;          
            }
        }

        public override void StartTask()
        {
            if (IsAdNetworkUpdate)
            {
                AdManager.Instance.UpdateAdPriorities();
            }
            else
            {
                DataManager.Instance.CheckForUpdate();
            }
        }

        public void UpdateFinished()
        {
            StartTime = DateTime.UtcNow.AddMinutes(MinutesToUpdate);
        }

        public override void EndTask()
        {
            LoggingManager.Instance.debugLog("BackgroundUpdateTask Ended... It should never end!");
        }

        public override void ResetDates()
        {
            EndTime = DateTime.UtcNow.AddDays(1);
            if (!IsAdNetworkUpdate)
            {
                // A data task's start is parked a day away until the next UpdateFinished pulls it
                // in.
                StartTime = EndTime;
            }
            else
            {
                // Ad tasks have no completion event, so the next run is scheduled here directly.
                UpdateFinished();
            }
        }
    }
}
