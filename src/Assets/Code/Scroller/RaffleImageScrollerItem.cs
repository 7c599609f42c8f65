/*
 * Shows one image of a raffle in each scroller item, loads it asynchronously and, when tapped,
 * plays a video or opens an enlarged copy. GetTotalItemsInList chooses the raffle, from the
 * recent-prize page first and otherwise the raffle manager's current raffle. It stores the raffle
 * and its image count in static fields that every item shares, so it has to run before UpdateToNew
 * and GetNext. UpdateToNew wraps the position, shows the default texture, schedules a spinner
 * after 500 ms and requests the image. ImageReturn shows the image only if the item still shows
 * that position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Code;
using ThreadNinja;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Code.Scroller
{
    public class RaffleImageScrollerItem : ScrollerItem
    {
        /// <summary>
        /// Shared image count; CheckPos and GetNext wrap positions against it.
        /// </summary>
        private static int _count = 0;
        public RawImage image;
        public Image VideoPlayIcon;
        public Image ImagePopupIcon;
        public Button imageButton;
        /// <summary>
        /// Static raffle read by every item; only GetTotalItemsInList or the fallback in
        /// UpdateToNew set it.
        /// </summary>
        private static Raffle _raffle = null;
        private int _videoIndex = 0;
        private SpinnerRotation imageSpinner;
        private bool ShouldShowSpinner = false;
        private string playVideoFile;
        private Modal modal;

        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            _raffle = RecentPrizePage.Instance != null ? RecentPrizePage.Instance.Drawings[RecentPrizePage.SelectedPrize] : RaffleManager.Instance.currentRaffle;
            _count = _raffle == null || _raffle.ImageKeys == null ? 0 : _raffle.ImageKeys.Count;
            return _count;
        }

        public override void UpdateToNew(int pos, int posInItemsList)
        {
            if (posInItemsList > -1)
            {
                PosInItemsList = posInItemsList;
            }
            Pos = pos;
            CheckPos();

            if (_raffle == null)
            {
                // This fallback asks only the raffle manager, not the recent-prize page.
                _raffle = RaffleManager.Instance.currentRaffle;
            }
            if (_raffle == null) return;

            // ID tags the request with this position, so ImageReturn can reject an image that
            // arrives after the item has moved.
            ID = Pos;

            ButtonClick = ImageClick;

            image.texture = ImageManager.Instance.DefaultTexture;
            ShouldShowSpinner = true;
            // Started with StartCoroutineAsync, so the delay sleeps off the main thread; a spinner
            // appears only if the image has not arrived within 500 ms.
            Main.Instance.StartCoroutineAsync(CheckDelay(500));
            if (_raffle.ImageKeys != null)
                ImageManager.Instance.GetOnlineImageOrFile(_raffle.ImageKeys[Pos], _raffle.ImageKeys[Pos].Split('/').Last(), ImageReturn, ID, true, false, true);
        }

        private void ImageReturn(Sprite sprite, int id, Texture2D texture)
        {
            DestroySpinner();
            ShouldShowSpinner = false;
            // A late image still removes the spinner above but is not shown.
            if (id != ID || image == null || image.Equals("null"))
            {
                return;
            }
            image.texture = texture;
            // Positions in VideoIndex show the play icon and hide the popup icon; the active play
            // icon also makes ImageClick ignore taps.
            if (_raffle.VideoIndex != null && _raffle.VideoIndex.Contains(Pos))
            {
                if (VideoPlayIcon != null)
                {
                    VideoPlayIcon.gameObject.SetActive(true);
                }
                if (ImagePopupIcon != null)
                {
                    ImagePopupIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                if (VideoPlayIcon != null)
                {
                    VideoPlayIcon.gameObject.SetActive(false);
                }
            }
            if (imageSpinner)
            {
                Object.Destroy(imageSpinner.gameObject);
                imageSpinner = null;
            }
        }

        protected override void CheckPos()
        {
            // With _count 4, Pos -1 becomes 3 and Pos 5 becomes 1.
            if (Pos < 0)
            {
                Pos = _count + Pos;
            }
            else if (Pos > _count - 1)
            {
                Pos = 0 + (Pos - _count);
            }
        }

        public override int? GetNext(bool isHigh, bool isInfinit)
        {
            // With _count 4 and Pos 3 moving high, 4 is past the end and gives 0 when scrolling is
            // infinite, or null otherwise.
            int result = isHigh ? Pos + 1 : Pos - 1;
            if (result < 0)
            {
                if (isInfinit)
                {
                    return _count - 1;
                }
                return null;
            }
            if (result > _count - 1)
            {
                if (isInfinit)
                {
                    return 0;
                }
                return null;
            }
            return result;
        }

        public override void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft = false)
        {
            // There are no further pages; the callback is answered at once with an empty string.
            callbackFunction(string.Empty);
        }

        private IEnumerator CheckDelay(int msDelay)
        {
            Thread.Sleep(msDelay);
            yield return Ninja.JumpToUnity;
            if (ShouldShowSpinner && imageSpinner == null && image != null)
            {
                imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                // The spinner is parented to the image itself and centred by the zero local
                // position.
                imageSpinner.transform.SetParent(image.transform, false);
                imageSpinner.transform.localScale = new Vector3(1f, 1f);
                imageSpinner.transform.localPosition = new Vector3();
                yield return Ninja.JumpBack;
            }
        }

        private void DestroySpinner()
        {
            if (imageSpinner != null)
            {
                UnityEngine.Object.Destroy(imageSpinner.gameObject);
                imageSpinner = null;
            }
        }

        public override int GetCenter()
        {
            return 0;
        }

        public void OnClick()
        {
            // OnClick reacts only to positions listed in VideoIndex.
            if (_raffle.VideoIndex != null && _raffle.VideoIndex.Contains(Pos))
            {
                if (!AdManager.CheckCanExitApp(PlayVideo))
                {
                    return;
                }
                if (Player.Instance.Taps > 0)
                {
                    // Checked only when the player has taps: if any prize has a boost with id 2, 5
                    // or 7 active, a yes/no modal appears and PlayVideo runs from its positive
                    // callback instead.
                    if (PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
                    {
                        Modal modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, "Your AUTO TAP Boost will be interrupted.", "Subtitle");
                        modal.PositiveCallback = PlayVideo;
                        return;
                    }
                }
                playVideoFile = APIManager.Instance.ImageURL + "/VideoFile";
                PlayVideo(string.Empty);
            }
        }

        public void PlayVideo(string data)
        {
            // VideoUrls is indexed by the image position itself, so it must have an entry at every
            // video position.
            Handheld.PlayFullScreenMovie(APIManager.Instance.ImageURL + _raffle.VideoUrls[Pos]);
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.ResumeTheme();
            }
        }

        public void ImageClick(string data)
        {
            // Ignores taps while the placeholder shows, on video slots, and during a drag.
            if (image.texture == ImageManager.Instance.DefaultTexture)
            {
                return;
            }
            if (VideoPlayIcon.gameObject.active)
            {
                return;
            }
            if (isDragging)
            {
                return;
            }
            Canvas canvas = Main.Instance.GetComponentInParent<Canvas>();

            // Disabled until the modal's positive callback, unlockButton, re-enables it, so one
            // tap opens one enlarged image.
            imageButton.interactable = false;
            Object largeImagePrefab = Resources.Load("Prefabs/Modals/Individual/PrizeDetailPages/LargeImage", typeof(Modal));
            modal = (Modal)Instantiate(largeImagePrefab);
            modal.transform.GetComponentInChildren<RawImage>().texture = image.texture;
            // DestroyLargeImage destroys the modal held in the field, which is the last one this
            // item opened.
            modal.NegativeCallback += DestroyLargeImage;
            modal.transform.SetParent(canvas.transform, false);
            modal.transform.localScale = new Vector3(1f, 1f);
            modal.PositiveCallback = unlockButton;
            ModalManager.Instance.modals.Add(modal);
        }

        public void unlockButton(string data)
        {
            imageButton.interactable = true;
        }

        public void DestroyLargeImage(string data)
        {
            Destroy(modal.gameObject);
        }
    }
}
