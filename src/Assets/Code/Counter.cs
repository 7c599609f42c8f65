/*
 * Animates a Text label from its current integer value to a target, formatted with commas, and can
 * pulse the BrightBar image while it counts. AnimateCount stores the target and timing, then
 * either jumps straight to the value or starts the AnimateCount2 coroutine through StartCounting.
 * The bar's fade steps (SingleFade, FadeBar) are passed to UtilityFunctions.fadeAlphaOnImage, but
 * each does nothing unless fadeNow is true. Update sets fadeNow only after the timeToFade delay
 * has run out. The counting coroutine ends a pulse cycle by clearing _isFading.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code
{
    internal class Counter : MonoBehaviour
    {
        public Text Text;
		public Image BrightBar;

        /// <summary>
        /// When true, the next AnimateCount call shows its value at once with no animation or fade.
        /// AnimateCount then clears it, so every later call animates.
        /// </summary>
        public bool DontCountFirstSet = true;

        private float waitSeconds = 0.01f;

        private string stringFormat = "{0}";

        private float timeToAnimate = 2f;


        /// <summary>
        /// The value currently shown, which the coroutine updates as it counts; _destCount is the
        /// value it counts toward.
        /// </summary>
        public int _count;
        private int _destCount;

        private bool _isAnimating = false;
        private bool _isFading = false;

        private float timeToFade = 0f;


		private bool fadeNow = false;
		/// <summary>
		/// Parity of the last FadeBar step: 1 after a fade in (0 to 1), 2 after a fade out, so the
		/// next step goes the other way.
		/// </summary>
		private int FadeCount;

		private int countMethod;

		private bool singleFade = false;
		private Coroutine _anmiationCorutine;

		public void Start()
        {
          
        }

		public void StopCounting () {
			StopAllCoroutines();
		}

		public void AnimateCount(int count, int countMethod = 2, float timeToAnimate = 3f, string format = "{0}") {
            
			this.stringFormat = format;

			this.timeToAnimate = timeToAnimate;

			this.countMethod = countMethod;

			_destCount = count;

            // The first-set path only writes the text, so it starts no fade and leaves _isFading
            // unchanged.
            if (DontCountFirstSet)
            {
                _count = count;
                Text.text = string.Format(this.stringFormat, UtilityFunctions.AddCommas(_count));
            }
            else
            {
			    var difference = Mathf.Abs(_destCount - _count);

			    if (difference <= 5) {
				    singleFade = true;
			    }

			    // A change of exactly one skips the coroutine and writes the new value directly.
			    if (difference == 1) {
				    if (_anmiationCorutine != null) StopCoroutine("AnimateCount2");

				    Text.text = string.Format(this.stringFormat, UtilityFunctions.AddCommas(count));
				    _count = count;
			    }
			    else {
				    StartCounting();
			    }
            
                // A second call while a pulse is running does not restart the fade; it only
                // retargets the count.
                if ( BrightBar != null && _isFading == false ) {
				    FadeCount = 1;
				    _isFading = true;
				    if (singleFade) {
					    StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 0, 1, (5f) * ( 1f - Time.deltaTime * 0.3f), SingleFade));
					    // At 60 fps (deltaTime about 0.0167) this delay is 0.75 * (0.05 + 0.5), or
					    // about 0.41 s.
					    timeToFade = 0.75f * (( 3f ) * Time.deltaTime + .5f);
					    fadeNow = false;
				    }
				    else {
					    StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 0, 1, (5f) * (1f - Time.deltaTime * waitSeconds), FadeBar));
					    // With waitSeconds 0.01 at 60 fps this is 0.75 * (0.00167 + 0.5), or about
					    // 0.38 s.
					    timeToFade = 0.75f * ((waitSeconds * 10f) * Time.deltaTime + .5f);
					    fadeNow = false;
				    }
			    }
            }
			DontCountFirstSet = false;
		}

		public void StartSingleFade()
		{
			StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 0, 1, (5f) * ( 1f - Time.deltaTime * 0.3f), SingleFade));
			timeToFade = 0.75f * (( 3f ) * Time.deltaTime + .5f);
			fadeNow = false;
		}

		/// <summary>
		/// Fades the bar back to transparent once and ends the pulse by clearing singleFade and
		/// _isFading.
		/// </summary>
		public void SingleFade () {
			if (fadeNow == true) {
			
				singleFade = false;
				StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 1, 0, (5f) * (1f - Time.deltaTime * .15f), null));
				_isFading = false;
				fadeNow = false;
			
			}
		}

		/// <summary>
		/// While _isFading is set, each call alternates between fade in and fade out and restarts
		/// the delay, so the bar blinks until the coroutine clears _isFading. After that, a fully
		/// white bar gets one last fade out.
		/// </summary>
		public void FadeBar () {
            
			if (fadeNow == true) {
				if (_isFading == true) {
					
					if (FadeCount % 2 == 0) {
						FadeCount = 1;
						StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 0, 1, (5f) * (1f - Time.deltaTime * waitSeconds), FadeBar));
						timeToFade = 0.75f * ((waitSeconds * 10f) * Time.deltaTime + .5f);
						fadeNow = false;
					}
					else {
						FadeCount = 2;
						StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 1, 0, (5f) * (1f - Time.deltaTime * waitSeconds), FadeBar));
						timeToFade = 0.75f * ((waitSeconds * 10f) * Time.deltaTime + .5f);
						fadeNow = false;
					}
				}
				else if (BrightBar != null && BrightBar.color == new Color(1, 1, 1, 1)) {
					StartCoroutine(UtilityFunctions.fadeAlphaOnImage(BrightBar, 1, 0, (5f) * (1f - Time.deltaTime * waitSeconds), null));
					fadeNow = false;
				}
			}
		}

        public void Update()
        {
			// While the delay runs, fadeNow is held false, so fade callbacks that fire early do
			// nothing.
			if (timeToFade >=0)
            {
                timeToFade -= Time.deltaTime;
				fadeNow = false;
            }

			else if (singleFade && _isFading == true && timeToFade < 0) {
				fadeNow = true;
				SingleFade();
			}

			else if (_isFading == true && timeToFade < 0) {
				fadeNow = true;
				FadeBar();
			}

			else if (BrightBar != null && BrightBar.color == new Color(1, 1, 1, 1)) {
				fadeNow = true;
				SingleFade();
			}
				
			
        }

		
        private void StartCounting()
        {
            {
                

                var difference = Mathf.Abs(_destCount - _count);
                // A duration of -1 asks for one derived from the gap. For example, a gap of 2500
                // gives .5 + 2500/1000, where integer division gives 2, so the duration is 2.5 s;
                // larger gaps are capped at 2.5 s.
                if (timeToAnimate == -1)
                {
                    if (difference == 1)
                        timeToAnimate = .1f;
                    else if (difference < 20)
                        timeToAnimate = .3f;
                    else if(difference < 100)
                        timeToAnimate = .5f;
					else
                        timeToAnimate = .5f + (difference / 1000);

					if (timeToAnimate > 2.5)
					{
						timeToAnimate = 2.5f;
					}
					
                }

                if (_anmiationCorutine != null) StopCoroutine("AnimateCount2");
                _anmiationCorutine = StartCoroutine("AnimateCount2");
            }
        }

        private IEnumerator AnimateCount2() {

			float target = _destCount;
			float start = _count;
			float duration = timeToAnimate;

			// A start of zero is treated as one when choosing the branch and as the first number
			// shown.
			if (start == 0) {
				start = 1f;
			}

			float count = 1;

			if (Mathf.Abs(target - start) == 1) {
				Text.text = String.Format(this.stringFormat, UtilityFunctions.AddCommas(target));
				_count = (int)target;
				yield return new WaitForSeconds(timeToAnimate);
				_isFading = false;
				yield break;
			}
			else if (Mathf.Abs(target - start) <= 5) {
				float timer = 0;
				while (timer < duration)
				{
					float progress = timer / duration;
					count = Mathf.Lerp(start, target, progress);
					start = (int)Mathf.Ceil(count);
					Text.text = String.Format(stringFormat, UtilityFunctions.AddCommas(start));
					yield return null;
					timer += Time.deltaTime;
				}
				Text.text = String.Format(this.stringFormat, UtilityFunctions.AddCommas(target));
				_count = (int)target;
				yield return new WaitForSeconds(timeToAnimate);
				_isFading = false;

				yield break;
			}
			else if(Mathf.Abs(target - start) > 5){
				float timer = 0;
				while (timer < duration)
				{
					float progress = timer / duration;
					count = Mathf.Lerp(start, target, progress);
					start = (int)Mathf.Ceil(count);
					Text.text = String.Format(stringFormat, UtilityFunctions.AddCommas(start));
					yield return null;

					if (Mathf.Abs (target - start) < 5) {
						break;
					}

					timer += Time.deltaTime;
				}

			}

			// Each frame covers a share 3 * deltaTime of the remaining gap, about 5% at 60 fps, so
			// the numbers slow as they approach. There is a 0.25 s pause once the value is within
			// one of the target.
			do {
				count = Mathf.Lerp (start, target, 3 * Time.deltaTime);
				start = count;
				_count = (int)count;
				Text.text = String.Format (stringFormat, UtilityFunctions.AddCommas (start));
				if (Math.Abs(start - target) < 1) {
					start = target;
					yield return new WaitForSeconds (.25f);
				}
				yield return null;
			} while (Mathf.Abs(count + .3f) < Mathf.Abs(target));
			// Writes the exact target and closes the pulse so Update can fade the bar out.
			Text.text = String.Format (stringFormat, UtilityFunctions.AddCommas (target));
			_count = (int)target;
		
			_isFading = false;
			fadeNow = false;
        }
    }
}
