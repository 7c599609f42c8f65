using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;
using Assets.Code.Scroller;

namespace Assets.Code.Scroller
{
    /// <summary>
    /// ScrollerUpdatePage
    /// </summary>
    public class ScrollerUpdatePage : MonoBehaviour
    {
        #region Variables

        private SpinnerRotation TopSpinnerRotation, bottomSpinnerRotation;
        private float _timeForCall;
        /// <summary>
        /// The Random Sticky Avatar Scroller
        /// </summary>
        private AvatarScroller scroller;

        /// <summary>
        /// The GameObject for the bottom spinner
        /// </summary>
        public CanvasGroup BottomSpinner;

        public Image BottomSpinnerImage;
        /// <summary>
        /// The GameObject for the top spinner
        /// </summary>
        public CanvasGroup TopSpinner;

        public Image TopSpinnerImage;
        private ScrollerItem.ReturnFunctionWithVal updateCallback;

        #endregion

        #region Methods

        /// <summary>
        ///     Called when the object initializes, not every time its revealed.
        /// </summary>
        public virtual void Awake()
        {
            scroller = GetComponentInChildren<AvatarScroller>();
            _timeForCall = 0;
        }

        /// <summary>
        ///     Called when the object activates.
        ///     Gets the Rotation scripts from the top and bottom spinner.
        /// </summary>
        public virtual void Start()
        {
            if (TopSpinner != null) TopSpinnerRotation = TopSpinner.GetComponentInChildren<SpinnerRotation>();
            if (BottomSpinner != null) bottomSpinnerRotation = BottomSpinner.GetComponentInChildren<SpinnerRotation>();
        }
        /// <summary>
        ///     Called Every frame, updates the spinner and scroller
        /// </summary>
        public virtual void Update()
        {
            //Checks if we have called get more, and disables the update until the return
            if (_timeForCall != 0) return;

            //Checks to ensure that the scroller has been setup
            if (scroller != null)
            {
                //if the scroller can update, or we should update
                if (scroller.ShouldScroll || scroller.CanUpdate)
                {
                    #region Get Distances

                    var topDist = scroller.GetDistAwayFromDest(true);
                    var bottomDIst = scroller.GetDistAwayFromDest(false);

                    #endregion Get Distances

                    #region Spinner Rotation

                    if (topDist > 0 && scroller.ShouldScroll)
                    {
                        SetSpinnerFill(topDist, TopSpinner, TopSpinnerImage, TopSpinnerRotation);
                    }
                    else if (TopSpinner != null) TopSpinner.alpha = 0;
                    if (bottomDIst < 0)
                    {

                        SetSpinnerFill(Math.Abs(bottomDIst), BottomSpinner, BottomSpinnerImage, bottomSpinnerRotation);
                    }
                    else if (BottomSpinner != null) BottomSpinner.alpha = 0;


                    #endregion Spinner Rotation
                }
            }
        }

        private void SetSpinnerFill(float dist, CanvasGroup spinnerCanvas, Image spinnerImage, SpinnerRotation rotation)
        {
            if (dist > 0)
            {
                spinnerCanvas.alpha = 1;
                spinnerImage.fillClockwise = true;
                spinnerImage.fillAmount = (dist - 20) / 60;
                rotation.enabled = false;
            }
        }

        /// <summary>
        ///     Stores the callback and shows the spinners while more items are loaded.
        /// </summary>
        public virtual void GetMore(ScrollerItem.ReturnFunctionWithVal callbackFunction, bool isLeft)
        {
            updateCallback = callbackFunction;
            TopSpinnerRotation.enabled = bottomSpinnerRotation.enabled = true;

            TopSpinnerImage.fillAmount = BottomSpinnerImage.fillAmount = 1;
            _timeForCall = Time.realtimeSinceStartup;

            if (scroller.ShouldScroll)
                TopSpinner.alpha = 1;
            BottomSpinner.alpha = 1;

        }

        public virtual void GetMoreReturn(string data)
        {
            _timeForCall = Time.realtimeSinceStartup - _timeForCall;
        }
        public virtual IEnumerator SetupScroller(bool shouldCallCallback, int countAdded)
        {
            if (shouldCallCallback)
            {
                if (_timeForCall < .5)
                {
                    yield return new WaitForSeconds(0.5f - _timeForCall);
                }
                if (updateCallback != null)
                {
                    updateCallback.DynamicInvoke(countAdded <= 0 ? System.String.Empty : "data");
                }

                BottomSpinner.alpha = TopSpinner.alpha = 0;
                TopSpinnerRotation.SetBackToDefault(); bottomSpinnerRotation.SetBackToDefault();
            }
            else if (scroller != null)
                scroller.SetupScroller();
            _timeForCall = 0;
        }
        
        public virtual void OnDestroy()
        {
            Resources.UnloadUnusedAssets();
        }

        public void ReturnToPlayPage()
        {
            Destroy(gameObject);
        }
        #endregion Methods
    }
}
