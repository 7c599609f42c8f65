/*
 * Runs a lazily created singleton scheduler that keeps a list of timed tasks and, from a coroutine
 * started through ThreadNinja, repeatedly starts tasks whose StartTime has passed and ends and
 * drops those that are finished or past their EndTime. AddTask and EndAndRemoveTask keep Tasks and
 * TaskIDs in step, and _earliestTaskTime lets the loop sleep in one-second steps until something
 * is due. Run stamps LastRun on every pass. Update acts as a watchdog, starting a fresh Run when
 * that stamp is over a minute old, and the _runCount check makes the older loop exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Assets.Code.ThreadsAndTasks;
using ThreadNinja;

using UnityEngine;
using Timer = System.Timers.Timer;

namespace Assets.Code
{
    public class MainBackgroundThread
    {
        private static MainBackgroundThread _instance;

        private bool _isRunning;

        /// <summary>
        /// Each Run keeps the value it increments and loops only while that value is still the
        /// latest, so a restarted Run retires the one before it.
        /// </summary>
        private int _runCount;

        private List<string> TaskIDs; 
    
        private List<Task> Tasks;

        public System.DateTime LastRun = DateTime.UtcNow;

        private DateTime _earliestTaskTime;

        private MainBackgroundThread()
        {
            Tasks = new List<Task>();
            TaskIDs = new List<string>();
            LastRun = DateTime.UtcNow;
        }

        public static MainBackgroundThread Instance
        {
            get { return _instance ?? (_instance = new MainBackgroundThread()); }
        }

        public void StopRunning()
        {
            _isRunning = false;
        }

        public void AddTask(Task task)
        {
            if (TaskIDs.Contains(task.ID))
            {
                // A repeated ID does not queue the new object; it moves the already queued task's
                // StartTime to now, so that task runs on the next pass.
                Tasks.FirstOrDefault(x => x.ID == task.ID).StartTime = DateTime.UtcNow;
            }
            else
            {
                Tasks.Add(task);
                TaskIDs.Add(task.ID);
                if (task.StartTime < _earliestTaskTime)
                {
                    _earliestTaskTime = task.StartTime;
                }
            }
        }

        public void ResetEarliestTaskTime()
        {
            _earliestTaskTime = DateTime.UtcNow;
        }

        public System.Collections.Generic.IEnumerator<object> Run()
        {
            // The first yield lets the coroutine start before the running check, so a second call
            // while a loop is active returns at once.
            yield return null;

            if (_isRunning)
            {
                yield break;
            }

            LoggingManager.Instance.debugLog("Starting thread");

            _isRunning = true;
            var run = ++_runCount;
            while (_isRunning && run == _runCount)
            {
                // Heartbeat read by Update: a loop stuck for more than a minute stops refreshing
                // it.
                LastRun = DateTime.UtcNow;
                if (DateTime.UtcNow < _earliestTaskTime)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    var i = 0;
                    var count = Tasks.Count;
                    // Counts down over the number of tasks present when the pass began, while i
                    // moves forward only when the task at i stays queued. With [A, B, C] and A due
                    // and not repeating, A is removed and the continue leaves i at 0, so B, now at
                    // index 0, is handled next.
                    for (; count > 0 && run == _runCount; count--)
                    {
                        //Execute all the tasks that need to execute
                        var task = GetTask(i);
                        if (task == null)
                        {
                            continue;
                        }

                        //Start the task
                        if (DateTime.UtcNow >= task.StartTime)
                        {
                            if (task.NeedsToRunOnMainThread)
                            {
                                // Steps onto the Unity main thread for this one task, then back to
                                // the background thread.
                                yield return Ninja.JumpToUnity;

                                RunTask(task);

                                yield return Ninja.JumpBack;
                            }
                            else
                            {
                                RunTask(task);
                            }

                            if (task.IsRepeating)
                            {
                                task.ResetDates();
                            }
                            else
                            {
                                EndAndRemoveTask(task);
                                continue;
                            }

                        }

                        //End the task
                        if (DateTime.UtcNow >= task.EndTime)
                        {
                            EndAndRemoveTask(task);
                            // Cancels the i++ below, because the removal shifted the next task
                            // into index i.
                            i--;
                        }
                        else if (i == 0)
                        {
                            // The first kept task of a pass resets the minimum, so the earliest
                            // time is rebuilt from the tasks still queued instead of only ever
                            // falling.
                            _earliestTaskTime = task.StartTime;
                        }
                        else if (task.StartTime < _earliestTaskTime)
                        {
                            _earliestTaskTime = task.StartTime;
                        }
                        
                        i++;
                    }
                }
            }
        }

        private Task GetTask(int i)
        {
            try
            {
                if (Tasks.Count > i)
                {
                    return Tasks[i];
                }
            }
            catch (Exception)
            {
                LoggingManager.Instance.debugLog("Out of range in task..." + i);
            }

            return null;
        }

        private void RunTask(Task task)
        {
            // Exceptions from StartTask are logged and swallowed so one failing task does not end
            // the loop; EndTask in EndAndRemoveTask has no such guard.
            try
            {
                task.StartTask();
            }
            catch (Exception e)
            {
                LoggingManager.Instance.debugLog("Error occured when calling start task in MainBackgroundThread: " + e.Message);
            }
        }

        private void EndAndRemoveTask(Task task)
        {
            task.EndTask();
            Tasks.Remove(task);
            TaskIDs.Remove(task.ID);
        }

        public void Update()
        {
            if (Main.Instance != null && Main.Instance.BackgroundUpdateTask != null && DateTime.UtcNow > LastRun.AddMinutes(1))
            {
                // LastRun is reset first so the check does not fire again before the new loop's
                // first pass. Clearing _isRunning lets the new Run get past its running check.
                LastRun = DateTime.UtcNow;
                _isRunning = false;
                LoggingManager.Instance.debugLog("!!!!Restarting Thread!!!!!");
                Main.Instance.StartCoroutineAsync(Run());
            }
        }

    }
}
