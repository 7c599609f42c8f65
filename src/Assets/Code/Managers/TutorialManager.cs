/*
 * Tracks which one-time tutorial pop-ups have been shown, stores that progress, and shows each
 * pop-up through the modal system. ParseData must run first: it reads the saved string, sets
 * Player.Instance.ShouldShowTutorial, and fills a static map from tutorial number to a shown flag,
 * plus a per-device tap count. TryTapTutorial runs on taps and asks TryTriggerTutorial for the
 * tap-based tutorials, while other callers name a tutorial directly. TryTriggerTutorial shows the
 * pop-up with ShowTutorial, marks the entry shown and calls SaveData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Managers
{
    class TutorialManager
    {
        /// <summary>
        /// The integer value of each member is the key written to and read from the saved string,
        /// so reordering members changes what stored data means.
        /// </summary>
        public enum Tutorials
        {
            WelcomeMessage,
            TapOne,
            EarnRaffleTicket,
            TapTen,
            OneThousandCoins,
            EntersRafflePage,
            EntersSpinCenterPage,
            DownToFiveTaps,
            ReachesMilestone,
            EntersMilestonePage,
            FirstAutoTapBoost,
            FirstHaywireButton,
            LeaderBoards
        }

        public const int TAPS_TIL_SHOW_TAP_ONE = 1;
        public const int TAPS_TIL_SHOW_MILESTONES = 3;
        public const int TAPS_TIL_SHOW_BOOSTS = 8;
        public const int TAPS_TIL_SHOW_LOW = 5;
        public const int COINS_TIL_SHOW = 1000;
        /// <summary>
        /// SaveData writes the finished marker only when the map holds at least this many entries
        /// and all are true.
        /// </summary>
        public const int TUTORIAL_COUNT = 13;
        public static DateTime LastDateCheck;
        /// <summary>
        /// Null means every tutorial is finished (a stored "true"), and TryTriggerTutorial and
        /// SaveData both check for it.
        /// </summary>
        static Dictionary<int, bool> _tutorialTriggers = new Dictionary<int, bool>();
        static int _tapsOnThisDevice = 0;

        public static void ParseData()
        {
            try
            {

                LastDateCheck = DateTime.UtcNow;
                string rawData = DataStorage.Instance.GetTutorialInfo();
                // With no stored data the map stays as it was and ShouldShowTutorial is left
                // untouched.
                if (rawData == null)
                    return;

                if (rawData == "true")
                {
                    Player.Instance.ShouldShowTutorial = false;
                    _tutorialTriggers = null;
                }
                else
                {
                    Player.Instance.ShouldShowTutorial = true;
                    // Expected form is "taps;key,flag;key,flag;", for example "4;0,True;3,True;"
                    // gives 4 taps and keys 0 and 3 marked shown. The empty piece after the
                    // trailing ';' splits into fewer than two fields and is skipped.
                    var all = rawData.Split(';');
                    var x = 0;
                    foreach (var userdata in all)
                    {
                        if (x == 0)
                        {
                            var fulldata = userdata.Split(',');
                            // Only the first comma field of the first piece is read, and an
                            // unparsable value falls back to 0.
                            if (!int.TryParse(fulldata[0], out _tapsOnThisDevice))
                                _tapsOnThisDevice = 0;
                            x++;
                        }
                        else
                        {
                            var level = 0;
                            var show = false;
                            var data = userdata.Split(',');
                            if (data.Count() < 2)
                                continue;

                            if (int.TryParse(data[0], out level) && bool.TryParse(data[1], out show))
                            {
                                _tutorialTriggers[level] = show;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
              LoggingManager.Instance.logError("Exception in TutorialManager ParseData: " + ex);
            }
        }


        public static void TryTapTutorial()
        {
            if (!Player.Instance.ShouldShowTutorial)
                return;

            // The count grows only while it is at most 8 or at most TapsForRaffleTicket. With 20
            // taps per ticket it stops at 21, so the comparisons below never see a larger number.
            if (_tapsOnThisDevice <= TAPS_TIL_SHOW_BOOSTS || _tapsOnThisDevice <= CurrencyManager.Instance.TapsForRaffleTicket)
                _tapsOnThisDevice++;

            // TapOne needs the count to equal 1 exactly. The next two use >=, so if an open modal
            // blocks them they are tried again on later taps. DownToFiveTaps checks the player's
            // Taps value, not the device count.
            if (_tapsOnThisDevice == TAPS_TIL_SHOW_TAP_ONE)
                TryTriggerTutorial(Tutorials.TapOne);
            if (_tapsOnThisDevice >= TAPS_TIL_SHOW_MILESTONES)
                TryTriggerTutorial(Tutorials.ReachesMilestone);
            if (_tapsOnThisDevice >= TAPS_TIL_SHOW_BOOSTS)
                TryTriggerTutorial(Tutorials.TapTen);
            if (Player.Instance.Taps <= TAPS_TIL_SHOW_LOW)
                TryTriggerTutorial(Tutorials.DownToFiveTaps);
        }

        public static void TryTriggerTutorial(Tutorials level, bool shouldTrigger = true)
        {
            if (!Player.Instance.ShouldShowTutorial)
                return;
            var contains = _tutorialTriggers != null && _tutorialTriggers.ContainsKey((int)level);

            // A tutorial already flagged true is never shown again.
            if (_tutorialTriggers == null || (contains && _tutorialTriggers[(int)level]))
                return;
            // With shouldTrigger false the tutorial is marked shown and saved without being
            // displayed.
            if (shouldTrigger)
            {
                // A case that returns leaves the entry unmarked, so the tutorial can be tried
                // again later, for example once no modal or "menu" object is open. A case that
                // breaks without showing, such as a null RaffleCenter, SpinCenter or
                // TopTapperPage, still marks it shown below.
                switch (level)
                {
                    case Tutorials.WelcomeMessage:
                        if (!ShowTutorial("Welcome")) return;
                        break;
                    case Tutorials.TapOne:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("FirstTap", Main.Instance.PrizeScroller.TapsMeter)) return;
                        break;
                    case Tutorials.EarnRaffleTicket:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("RaffleEarned", Main.Instance.TopBar.RaffleTicket)) return;
                        break;
                    case Tutorials.TapTen:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("Boost", Main.Instance.PrizeScroller.BoostButton)) return;
                        break;
                    case Tutorials.OneThousandCoins:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("UseCoins", Main.Instance.TopBar.Coins)) return;
                        break;
                    case Tutorials.EntersRafflePage:
                        if (RaffleCenter.Instance == null) break;
                        // The text is built on each call, so it reflects the current
                        // TapsForRaffleTicket value.
                        if (!ShowTutorial("WeeklyRaffle", RaffleCenter.Instance.RaffleTicket, "What can we say, we like prizes! Each week we RAFFLE off an exclusive prize. Every " + CurrencyManager.Instance.TapsForRaffleTicket + " TAPS will earn you a TICKET and increases your chance of winning.")) return;
                        break;
                    case Tutorials.EntersSpinCenterPage:
                        if (SpinCenter.Instance == null) break;
                        if (!ShowTutorial("SpinCenter", SpinCenter.Instance.Options)) return;
                        break;
                    case Tutorials.DownToFiveTaps:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("LowTaps", Main.Instance.TopBar.TapAndSpinsHolder, "Earn more by using a SPIN on the reward wheel. Come back every " + CurrencyManager.Instance.MinutesForBonus + " minutes for a bonus SPIN.")) return;
                        break;
                    case Tutorials.ReachesMilestone:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("Milestones", Main.Instance.PrizeScroller.MileStones)) return;
                        break;
                    case Tutorials.EntersMilestonePage:
                        if (!ShowTutorial("MilestoneCenter")) return;
                        break;
                    case Tutorials.FirstAutoTapBoost:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0) return;
                        if (!ShowTutorial("FirstBoost", Main.Instance.PrizeScroller.BoostButton)) return;
                        break;
                    case Tutorials.FirstHaywireButton:
                        if (ModalManager.Instance.modals.Count > 0 || GameObject.FindGameObjectsWithTag("menu").Length > 0 || !Player.Instance.IsLoggedIn()) return;
                        // The boost button's z position is passed as the modal depth. ShowTutorial
                        // replaces a value whose integer part is 0 with 750.
                        if (!ShowTutorial("FirstHaywire", TapButtonController.Instance.gameObject, "", Main.Instance.PrizeScroller.BoostButton.gameObject.transform.position.z)) return;
                        break;
                    case Tutorials.LeaderBoards:
                        if (TopTapperPage.Instance != null) if (!ShowTutorial("LeaderBoard", TopTapperPage.Instance.LeftTitle)) return;
                        break;

                }
            }

            // contains was computed before the pop-up was shown, and it decides whether to add the
            // key or overwrite it.
            if (!contains)
                _tutorialTriggers.Add((int)level, true);
            else
                _tutorialTriggers[(int)level] = true;

            SaveData();
        }


        private static bool ShowTutorial(string fileName, GameObject objToTake = null, string text = "", float zPos = 0)
        {
            Modal modal = null;
            // The cast truncates, so a zPos of 0.6 is treated as 0 and the default depth of 750 is
            // used.
            if ((int)zPos == 0)
                modal = ModalManager.Instance.instanceModal(ModalTypes.Tutorials, "Prefabs/Modals/Individual/TutorialPages/" + fileName, null, null, 750f);
            else
                modal = ModalManager.Instance.instanceModal(ModalTypes.Tutorials, "Prefabs/Modals/Individual/TutorialPages/" + fileName, null, null, zPos);


            if (modal == null) return false;
            // Without an object to highlight the modal alone counts as success.
            if (objToTake == null) return true;
            // The local position is recorded before re-parenting. In Unity, setting
            // transform.parent keeps the world position, so the local position changes afterwards.
            // The old parent, the old position and the object itself are stored on the modal.
            var oldParent = objToTake.transform.parent;
            modal.OldLocalPosition = objToTake.transform.localPosition;
            objToTake.transform.parent = modal.transform;
            modal.OldParentForObj = oldParent;
            modal.ObjToSendBack = objToTake;
            if (!string.IsNullOrEmpty(text))
            {
                // Replaces the second Text found in the modal's hierarchy. If there are fewer than
                // two, the text is ignored.
                var t = modal.GetComponentsInChildren<Text>();
                if (t.Count() > 1) t[1].text = text;
            }
            return true;
        }


        public static void SaveData()
        {
            if (_tutorialTriggers == null)
                return;
            string data = "true";
            // For example, 13 entries that are all true save just "true". Twelve entries, or any
            // false one, save the full list instead.
            if (_tutorialTriggers.Any(x => !x.Value) || _tutorialTriggers.Count < TUTORIAL_COUNT)
            {
                data = _tapsOnThisDevice + ";";
                // Each pair becomes "key,value;". A bool prints as "True" or "False", which
                // bool.TryParse in ParseData reads back.
                data += _tutorialTriggers.Aggregate(string.Empty, (current, item) => current + (item.Key + "," + item.Value + ";"));
            }
            DataStorage.Instance.SaveData(data, "TutorialInfo.txt", FilePath.Basic, false);
        }

        public static void ResetTutorial()
        {
            // This also rebuilds the map after a "true" load had set it to null, but
            // ShouldShowTutorial is not changed here.
            if (_tutorialTriggers == null)
                _tutorialTriggers = new Dictionary<int, bool>();
            else
                _tutorialTriggers.Clear();
            _tapsOnThisDevice = 0;
            DataStorage.Instance.DeleteDataFile("TutorialInfo.txt");
        }
    }
}
