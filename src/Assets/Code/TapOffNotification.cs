/*
 * Shows a notification for a prize's running tap-off when the player is not already looking at
 * that prize. Awake hooks two PrizeManager events and hides the object. On a tap-off update for a
 * running prize it remembers the prize ID, then shows itself if another prize is selected or a
 * modal, a "menu"-tagged object or a "Minigame"-tagged object is open; otherwise it turns the
 * countdown on instead. When the selected prize changes, the remembered ID decides whether the
 * notification hides and the countdown shows, or the countdown hides. CheckNotification guards
 * both handlers and hides the object once the prize is missing or ended.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code
{
    internal class TapOffNotification : MonoBehaviour
    {
        //The count down timer for this end time
        public GameObject CountDown;
        //The prize this controller is referencing
        private int _prizeID;

        public void Awake()
        {
            // The events are plain delegates, so the handlers still fire after the object
            // deactivates itself below and can turn it back on.
            PrizeManager.Instance.TapOffUpdate += TapOffUpdate;
            PrizeManager.Instance.SelectedPrizeChanged += SelectedPrizeChanged;
            gameObject.SetActive(false);
        }

        public void TapOffUpdate(int prizeID)
        {
            if (!CheckNotification(prizeID))
            {
                return;
            }

            if (PrizeManager.Instance.Prizes[prizeID].Status == PrizeStatus.Running)
            {
                // Only stored for running prizes; SelectedPrizeChanged works from this value,
                // which stays 0 until the first running update arrives.
                _prizeID = prizeID;

                var modals = ModalManager.Instance.modals;
                var menus = GameObject.FindGameObjectsWithTag("menu");
                var minigames = GameObject.FindGameObjectsWithTag("Minigame");
                //If another prize is selected or something is covering it, show the notification
                if (PrizeManager.Instance.CurrentlySelectedPrizeID != _prizeID ||
                    modals.Count > 0 || menus.Length > 0 || minigames.Length > 0)
                {
                    gameObject.SetActive(true);
                }
                else if (!CountDown.gameObject.activeSelf)
                {
                    // Nothing covers the selected prize, so the countdown shows in place of the
                    // notification.
                    CountDown.gameObject.SetActive(true);
                }

            }
        }

        public void SelectedPrizeChanged()
        {
            if (!CheckNotification(_prizeID))
            {
                return;
            }

            // When the player switches to the remembered prize, the notification is no longer
            // needed and its countdown appears; switching away hides the countdown.
            if (PrizeManager.Instance.CurrentlySelectedPrizeID == _prizeID)
            {
                gameObject.SetActive(false);
                if (!CountDown.gameObject.activeSelf)
                {
                    CountDown.gameObject.SetActive(true);
                }
            }
            else
            {
                CountDown.gameObject.SetActive(false);
            }
        }

        public bool CheckNotification(int prizeID)
        {
            // Removed and ended prizes are treated alike: the notification hides and the caller
            // stops.
            if (!PrizeManager.Instance.Prizes.ContainsKey(prizeID) ||
                PrizeManager.Instance.Prizes[prizeID].Status == PrizeStatus.Ended)
            {
                // Unity's overloaded == makes a destroyed component compare equal to null, so a
                // handler that fires after destruction does not touch the destroyed game object.
                if (this != null)
                {
                    this.gameObject.SetActive(false);
                }

                return false;
            }

            return true;
        } 
    }
}
