/*
 * Any held mouse button or touch sets the shared Scroller.prizePageBlockSwipe flag, and only
 * destroying this object clears it.
 */
using UnityEngine;

public class FlagOnPage : MonoBehaviour
{
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Scroller.prizePageBlockSwipe = true;
        }
        if (Input.touchCount > 0)
        {
            Scroller.prizePageBlockSwipe = true;
        }
    }

    public void OnDestroy()
    {
        Scroller.prizePageBlockSwipe = false;
    }
}
