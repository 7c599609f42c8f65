/*
 * Opens the spin center modal only when the player is logged in and Scroller permits tapping.
 */
using UnityEngine;

public class TapBar : MonoBehaviour
{
    public void OpenSpincenter()
    {
        if (Player.Instance.IsLoggedIn() && Scroller.CanTap())
        {
            ModalManager.Instance.InstanceModal(ModalTypes.SpinCenter);
        }
    }
}
