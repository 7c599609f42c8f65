/*
 * Plays the bonus wheel click when the selector touches the wheel, chosen by the wheel's angular
 * velocity: collisions click at or below 50 once dragging has started, and trigger contacts click
 * above 50.
 */
using Assets.Code.Managers;
using UnityEngine;

public class SelectorController : MonoBehaviour
{
    int pastID;

    void Start()
    {                  
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (SpinWheelManager.Instance.AngularVelocity <= 50 && SpinWheelManager.Instance.HasStartedDragging)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BonusWheelClick);
        }
    }

    // This is only called if the spinner hits an item slice
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (SpinWheelManager.Instance.AngularVelocity > 50)
        {
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BonusWheelClick, 300);
        }
    }
}
