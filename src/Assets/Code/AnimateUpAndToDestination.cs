/*
 * Moves a UI object upward each frame, fading it in and then out as it rises. Once it passes
 * EndPosition above its start, it snaps back, re-enables Image, Text and RawImage components under
 * DestinationObject and deactivates itself. Start must run first, since Update relies on the
 * recorded start position and CanvasGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code
{
    internal class AnimateUpAndToDestination : MonoBehaviour
    {
        public GameObject DestinationObject;
        /// <summary>
        /// Local units per second; at 370 the 500 rise takes about 1.35 seconds.
        /// </summary>
        public int UpSpeed = 370;
        public int EndPosition = 500;
        /// <summary>
        /// Past this offset the object fades out; at a fade speed of 5 per second it clears in 0.2
        /// seconds, before reaching 500.
        /// </summary>
        public int StartFadePosition = 335;
        public float AlphaSpeedUp = 5;
        private float AlphaSpeedEnd = 5;
        private Vector3 startPos;
        private Vector3 startPosWorld;

        private CanvasGroup canvasGroup;

        public void Start()
        {
            this.startPos = this.transform.localPosition;
            this.canvasGroup = transform.GetComponent<CanvasGroup>();
            this.canvasGroup.alpha = 0f;
        }

        public void Update()
        {
            if (this.transform.position.y < this.startPos.y + this.EndPosition)
            {
                Vector3 loc = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y + this.UpSpeed * Time.deltaTime, this.transform.localPosition.z);
                this.transform.localPosition = loc;

                if (this.transform.position.y > this.startPos.y + this.StartFadePosition)
                {
                    this.canvasGroup.alpha = this.canvasGroup.alpha - this.AlphaSpeedEnd * Time.deltaTime;
                }
                else if (this.canvasGroup.alpha < 1)
                {
                    this.canvasGroup.alpha = this.canvasGroup.alpha + this.AlphaSpeedUp * Time.deltaTime;
                }
                else
                {
                    this.canvasGroup.alpha = 1;
                }
            }
            else
            {
                // Restoring the start position, scale and a zero alpha lets the next activation
                // replay the rise and fade in again.
                this.transform.localPosition = this.startPos;
                this.canvasGroup.alpha = 1;
                this.transform.localScale = new Vector2(1, 1);

                this.SetAllItemsActive(typeof(Image));
                this.SetAllItemsActive(typeof(Text));
                this.SetAllItemsActive(typeof(RawImage));
                gameObject.SetActive(false);
                this.canvasGroup.alpha = 0f;
            }
        }

        private void SetAllItemsActive(Type type)
        {
            var items = this.DestinationObject.GetComponentsInChildren(type);
            // Each found component is cast to MonoBehaviour so its enabled flag can be set.
            foreach (MonoBehaviour item in items)
            {
                item.enabled = true;
            }
        }
    }
}
