/*
 * Base for scheduled work run by MainBackgroundThread: subclasses supply StartTask, EndTask and
 * ResetDates. Changing StartTime to a different value asks the background thread to recompute its
 * earliest task time.
 */
using System;

namespace Assets.Code
{
    public abstract class Task
    {
        public string ID;

        private DateTime _startTime;

        /// <summary>
        /// A plain field, so setting it does not notify the background thread.
        /// </summary>
        public DateTime EndTime;

        public bool IsRepeating;

        public bool NeedsToRunOnMainThread;

        public abstract void StartTask();

        public abstract void EndTask();

        public abstract void ResetDates();

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                //A changed start time makes the background thread look at its tasks again
                if (_startTime != value)
                {
                    MainBackgroundThread.Instance.ResetEarliestTaskTime();
                }

                _startTime = value;
            }
        }
    }
}
