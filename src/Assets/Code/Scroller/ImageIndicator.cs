/*
 * Swaps which of two images is visible: turning on makes On opaque and Off fully transparent, and
 * turning off does the reverse.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Scroller
{
    class ImageIndicator : MonoBehaviour
    {
        private Color offColor = new Color(0f, 0f, 0f, 0f);
        private Color onColor = new Color(255f, 255f, 255f, 255f);

        public Image On;
        public Image Off;

        public void TurnOn(bool shouldTurnOn)
        {
            if(shouldTurnOn)
            {
                On.color = onColor;
                Off.color = offColor;
            }
            else
            {
                On.color = offColor;
                Off.color = onColor;
            }
        }
    }
}
