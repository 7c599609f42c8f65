/*
 * Fills a prize or raffle detail panel that sits inside a horizontally scrolling AvatarScroller.
 * Setup writes the texts and images, starts an async logo download with a delayed spinner, lays
 * out sponsor contact icons from the current prize or raffle, and removes the buy-now button when
 * there is no buy URL. Each icon and the buy button get a DragClickHelper bound to the parent
 * AvatarScroller, so a drag that starts on them still scrolls the page while a tap runs the
 * matching click handler. The click handlers share one 10-second cooldown timestamp and report
 * each accepted tap to the server. OnBeginDrag, OnDrag and OnEndDrag lock a gesture to one axis
 * and stop forwarding it to the AvatarScroller once it is locked vertical.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ThreadNinja;
using Assets.Code.Utilities;
using UnityEngine;
using UnityEngine.UI;

using System.Linq;
using UnityEngine.EventSystems;

namespace Assets.Code.Scroller
{
    /// <summary>
    /// Setup expects an AvatarScroller among its parents, because the drag helpers for the buy
    /// button and the icons are bound to that scroller's drag methods.
    /// </summary>
    class PrizeDetailsPrefab : MonoBehaviour
    {
        /// <summary>
        /// Parameterless callbacks passed to Setup: ButtonClick1 runs from a buy-now tap through
        /// ButtonClickOne, ButtonClick2 from ButtonClickTwo.
        /// </summary>
        public delegate void ButtonClick1();

        public delegate void ButtonClick2();

        /// <summary>
        /// TextBox is always written by Setup; TextBox1 to TextBox3 are optional and get hidden
        /// when Setup receives an empty string for them.
        /// </summary>
        public Text TextBox;
        public Text TextBox1;
        public Text TextBox2;
        public Text TextBox3;

        public Image Image;
        public Image Image2;
        public Image Image3;
        public Image Image4;

        public GameObject Button1;
        public GameObject ScrollArea;
        /// <summary>
        /// Tap and drag helper for Button1; its tap goes to ButtonClickOne.
        /// </summary>
        public DragClickHelper BuyNowDrag;

        /// <summary>
        /// Second row of icons, used when more than four sponsor icons remain; with four or fewer
        /// its anchors are handed to the scroll area instead.
        /// </summary>
        public GameObject Container2;  
        /// <summary>
        /// Icons whose link is not empty, in the fixed order phone, Google+, Twitter, Facebook,
        /// Instagram, map, email, web; the layout code removes entries from it while splitting
        /// rows.
        /// </summary>
        public List<GameObject> SponsorButtons;
        public GameObject Telephone;
        public GameObject GooglePlus;
        public GameObject Twitter;
        public GameObject FaceBook;
        public GameObject Instgram;
        public GameObject Map;
        public GameObject Email;
        public GameObject Web;  
        public GameObject ScrollingArea;
        /// <summary>
        /// Targets opened by the click handlers; SetupIcons or SetupRaffle copies them from the
        /// prize or raffle data.
        /// </summary>
        public string PhoneNumber;
        public string GooglePlusLink;
        public string TwitterLink;
        public string FacebookLink;
        public string InstagramLink;
        public string MapLink;
        public string EmailAdress;
        public string WebsiteUrl;

        public DragClickHelper PhoneDrag;
        public DragClickHelper GoogleDrag;
        public DragClickHelper TwitterDrag;
        public DragClickHelper FacebookDrag;
        public DragClickHelper InstagramDrag;
        public DragClickHelper MapDrag;
        public DragClickHelper EmailDrag;
        public DragClickHelper WebDrag;

        private AvatarScroller avatarScroller;

        /// <summary>
        /// Axis locks for the current gesture, set in OnDrag and both cleared in OnEndDrag.
        /// </summary>
        private bool _isLockedVertical;
        private bool _isLockedHorizontal;
        /// <summary>
        /// Normalized vertical position of a child ScrollRect, kept so a horizontal drag can pin
        /// the vertical scroll where it was.
        /// </summary>
        private float _lastVerticalPosition;
        /// <summary>
        /// Screen position of the previous drag event; while the vertical lock returns early it is
        /// not updated, so those deltas are measured from the point where the lock began.
        /// </summary>
        private Vector3 _lastPosition;
        private SpinnerRotation imageSpinner;
        /// <summary>
        /// True from the start of a logo download until ImageReturn runs; CheckLogoDelay only
        /// creates the spinner while it is still true.
        /// </summary>
        private bool ShouldShowLogoSpinner;
        public GameObject SpinnerCenter;
        public Button BuyNowButton;
        public Prize prize;
        /// <summary>
        /// Shared cooldown stamp for every click handler; starting at DateTime.MinValue lets the
        /// first tap through.
        /// </summary>
        public DateTime buyTimePressed = DateTime.MinValue;
        /// <summary>
        /// Values of a child AvatarScroller's ShouldScroll and CanUpdate saved when a horizontal
        /// lock disables them, restored when the lock ends.
        /// </summary>
        private bool shouldScrollOld;
        private bool canUpdateOld;

        private event ButtonClick1 ButtonClkOne;
        private event ButtonClick2 ButtonClkTwo;

        /// <summary>
        /// Only textBox is required; every optional text left as "" hides its Text object, and an
        /// empty imageUrl with isSponsor set re-flows the layout as if there were no logo.
        /// </summary>
        public void Setup(string textBox, string textBox1="", string textBox2="",
            string textBox3="", ButtonClick1 buttonClk1=null, 
            ButtonClick2 buttonClk2=null, string imageUrl="", 
            Sprite image4Sprite = null, bool isSponsor= false)
        {
            // Stored for ButtonClickOne and ButtonClickTwo; passing null makes those taps do
            // nothing apart from the cooldown.
            ButtonClkOne = buttonClk1;
            ButtonClkTwo = buttonClk2;

            // Cached here because the DragClickHelper setups below and the drag handlers forward
            // to this scroller.
            avatarScroller = GetComponentInParent<AvatarScroller>();

            if (Button1 != null)
            {
                // The first three callbacks let a drag that starts on the buy button scroll the
                // parent; the fourth runs on a tap.
                BuyNowDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, ButtonClickOne);
            }

            TextBox.text = textBox;
            // Only the exact empty string hides a box; any other value, including null, is written
            // into the Text.
            if (TextBox1 != null && textBox1 != string.Empty)
                TextBox1.text = textBox1;
            else if(TextBox1 != null)
                TextBox1.gameObject.active = false;

            if (TextBox2 != null && textBox2 != string.Empty)
                TextBox2.text = textBox2;
            else if(TextBox2 != null)
                TextBox2.gameObject.active = false;

            if(TextBox3 != null && textBox3 != string.Empty)
                TextBox3.text = textBox3;
            else if(TextBox3 != null)
                TextBox3.gameObject.active = false;

            // The default "" and the literal path in this condition both skip the download and
            // fall through to the sponsor re-layout.
            if (imageUrl != string.Empty && imageUrl != "prizeImages/-750.jpg")
            {
                // The file name passed to the image manager is the last '/' segment of the url;
                // ImageReturn receives the sprite.
                ImageManager.Instance.GetOnlineImageOrFile(imageUrl, imageUrl.Split('/').Last(), ImageReturn, 0);
                ShouldShowLogoSpinner = true;
                // Runs on a background thread; the spinner only appears if the image has not
                // arrived after 500 ms.
                Main.Instance.StartCoroutineAsync(CheckLogoDelay(500));
            }
            else if(Image != null && TextBox1 != null && ScrollArea != null && isSponsor)
            {
                // No logo: the image is made fully transparent, the text block is raised to the
                // image's top edge keeping its height, and the scroll area is placed below it with
                // the old gap.
                Image.color =  new Color(1,1,1,0);
                var textrect = TextBox1.gameObject.GetComponent<RectTransform>();
                var scrollrect = ScrollArea.gameObject.GetComponent<RectTransform>();
                var imagerect = Image.gameObject.GetComponent<RectTransform>();

                // Example: text anchors y 0.5 to 0.6, scroll top 0.45 and image top 0.9 give gap
                // 0.05 and height 0.1, so the text moves to 0.8 to 0.9 and the scroll top to 0.75.
                float gap = textrect.anchorMin.y - scrollrect.anchorMax.y;
                float textHeight = textrect.anchorMax.y - textrect.anchorMin.y;
                textrect.anchorMax = new Vector2(textrect.anchorMax.x, imagerect.anchorMax.y);
                textrect.anchorMin = new Vector2(textrect.anchorMin.x, imagerect.anchorMax.y - textHeight);
                scrollrect.anchorMax = new Vector2(scrollrect.anchorMax.x, textrect.anchorMin.y - gap);
            }
            // The check is on Image while the sprite is assigned to Image4.
            if (image4Sprite != null && Image != null)
            {
                Image4.sprite = image4Sprite;
            }
            // Telephone doubles as the marker that this panel has the sponsor icon row.
            if (Telephone != null)
            {
                SetupIcons();
            }

            if (BuyNowButton != null)
            {
                Prize prize = null;

                // Same prize lookup as SetupIcons: the current prize when no RecentPrizePage
                // exists, otherwise the selected recent prize if the dictionary holds it, else
                // null.
                if (RecentPrizePage.Instance == null)
                {
                    prize = PrizeManager.Instance.GetCurrentPrize();
                }
                else if (RecentPrizePage.Instance.Prizes.ContainsKey(RecentPrizePage.SelectedPrize))
                {
                    prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.SelectedPrize];
                }

                // The button is kept when no prize is found; it is removed only for a found prize
                // whose BuyNowUrl is empty.
                if (prize != null && prize.BuyNowUrl == string.Empty)
                {
                    Destroy(BuyNowButton.gameObject);
                } 
            }
            // Facebook init is delayed by 0.2 seconds through Unity's Invoke, which calls
            // StartFacebook by name, so renaming that method breaks this call.
            Invoke("StartFacebook", 0.20f);
        }

        public void StartFacebook()
        {
            FacebookManager.InitIfNeeded(null);
        }

        /// <summary>
        /// Chooses raffle data when a RaffleCenter exists, otherwise prize data, then destroys each
        /// icon whose link is empty and binds the others before laying them out in one or two rows.
        /// </summary>
        void SetupIcons()
        {
            if (RaffleCenter.Instance != null)
            {
                SetupRaffle();
                return;
            } 
            // Cleared so the list only holds the icons added below.
            SponsorButtons.Clear();
            avatarScroller = GetComponentInParent<AvatarScroller>();
            Prize prize = null;
            if (RecentPrizePage.Instance == null)
            {
                prize = PrizeManager.Instance.GetCurrentPrize();
            }
            else if(RecentPrizePage.Instance.Prizes.ContainsKey(RecentPrizePage.SelectedPrize))
            {
                prize = RecentPrizePage.Instance.Prizes[RecentPrizePage.SelectedPrize];
            }
           
            // Kept on the component so the click handlers can send the prize id with their server
            // calls.
            this.prize = prize;
            if (prize == null)
            {
                // With no prize every icon stays as it is and nothing is laid out.
                return;
            }
            // Each icon follows one pattern: empty string destroys it, otherwise it joins
            // SponsorButtons, its target is copied and its drag helper forwards drags to the
            // AvatarScroller and taps to its handler.
            if (prize.TelephoneNumber == string.Empty)
            {
                Destroy(Telephone);
            } else
            {
                SponsorButtons.Add(Telephone);
                PhoneNumber = prize.TelephoneNumber;
                PhoneDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, MakePhone);
            }

            if (prize.GooglePlus == string.Empty)
            {
                Destroy(GooglePlus);
            }
            else
            {
                SponsorButtons.Add(GooglePlus);
                GooglePlusLink = prize.GooglePlus;

                GoogleDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToGooglePlus);
            }

            if (prize.TwitterLink == string.Empty)
            {
                Destroy(Twitter);
            }
            else
            {
                SponsorButtons.Add(Twitter);
                TwitterLink = prize.TwitterLink;

                TwitterDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToTwitter);
            }

            if (prize.FacebookLink == string.Empty)
            {
                Destroy(FaceBook);
            }
            else
            {
                SponsorButtons.Add(FaceBook);
                FacebookLink = prize.FacebookLink;

                FacebookDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToFacebook);
            }

            if (prize.InstagramLink == string.Empty)
            {
                Destroy(Instgram);
            }
            else
            {
                SponsorButtons.Add(Instgram);
                InstagramLink = prize.InstagramLink;

                InstagramDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToInstagram);
            }

            if (prize.MapURL == string.Empty)
            {
                Destroy(Map);
            }
            else
            {
                SponsorButtons.Add(Map);
                MapLink = prize.MapURL;

                MapDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToMap);
            }

            if (prize.EmailLink == string.Empty)
            {
                Destroy(Email);
            }
            else
            {
                SponsorButtons.Add(Email);
                EmailAdress = prize.EmailLink;

                EmailDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, MakeEmail);
            }

            if (prize.WebsetUrl == string.Empty)
            {
                Destroy(Web);
            }
            else
            {
                SponsorButtons.Add(Web);
                WebsiteUrl = prize.WebsetUrl;

                WebDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToWebsite);
            } 
            // Up to four icons go in one centered row; more are split into two rows.
            if (SponsorButtons.Count > 0)
            {
                if (SponsorButtons.Count > 4)
                {
                    // Integer halving: 5 icons give 2 removed into firstButtons and 3 left, 6 give
                    // 3 and 3, 7 give 3 and 4.
                    var firstButtonCount = SponsorButtons.Count / 2;
                    var firstButtons = SponsorButtons.Take(firstButtonCount).ToList();
                    foreach (var button in firstButtons)
                    {
                        SponsorButtons.Remove(button);
                    }
                    // With equal halves the first half stays in the original row, read from the
                    // parent of the first remaining icon before any reparenting, and the second
                    // half goes to Container2.
                    if (firstButtons.Count() == SponsorButtons.Count())
                    {
                        ButtonCenter(firstButtons, SponsorButtons.First().transform.parent.gameObject);
                        ButtonCenter(SponsorButtons, Container2);
                    }
                    else
                    {
                        // With unequal halves the larger one always takes the original row and the
                        // smaller one Container2, so 5 icons give 3 above and 2 below.
                        ButtonCenter(firstButtons.Count() > SponsorButtons.Count() ? firstButtons : SponsorButtons, SponsorButtons.First().transform.parent.gameObject);
                        ButtonCenter(firstButtons.Count() > SponsorButtons.Count() ? SponsorButtons : firstButtons, Container2);
                    }

                }
                else
                {
                    // Single row: the scroll area takes Container2's anchorMin, so it extends into
                    // the space the second row would use.
                    ScrollArea.GetComponent<RectTransform>().anchorMin = Container2.GetComponent<RectTransform>().anchorMin;
                    ButtonCenter(SponsorButtons, SponsorButtons.First().transform.parent.gameObject);
                }

            }
        }



        /// <summary>
        /// Mirrors the icon part of SetupIcons, reading the current raffle from RaffleManager; it
        /// neither clears SponsorButtons nor sets the prize field.
        /// </summary>
        void SetupRaffle()
        {
            Raffle raffle = null;

            // Only reached from SetupIcons, which has already checked RaffleCenter.Instance.
            if (RaffleCenter.Instance != null)
            {
                raffle = RaffleManager.Instance.currentRaffle;
            }


            avatarScroller = GetComponentInParent<AvatarScroller>();

            // Without a current raffle no icon is destroyed or laid out.
            if (raffle == null)
            {
                return;
            }
            if (raffle.TelephoneNumber == string.Empty)
            {
                Destroy(Telephone);
            }
            else
            {
                SponsorButtons.Add(Telephone);
                PhoneNumber = raffle.TelephoneNumber;
                PhoneDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, MakePhone);
            }

            if (raffle.GooglePlus == string.Empty)
            {
                Destroy(GooglePlus);
            }
            else
            {
                SponsorButtons.Add(GooglePlus);
                GooglePlusLink = raffle.GooglePlus;

                GoogleDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToGooglePlus);
            }

            if (raffle.TwitterLink == string.Empty)
            {
                Destroy(Twitter);
            }
            else
            {
                SponsorButtons.Add(Twitter);
                TwitterLink = raffle.TwitterLink;

                TwitterDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToTwitter);
            }

            if (raffle.FacebookLink == string.Empty)
            {
                Destroy(FaceBook);
            }
            else
            {
                SponsorButtons.Add(FaceBook);
                FacebookLink = raffle.FacebookLink;

                FacebookDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToFacebook);
            }

            if (raffle.InstagramLink == string.Empty)
            {
                Destroy(Instgram);
            }
            else
            {
                SponsorButtons.Add(Instgram);
                InstagramLink = raffle.InstagramLink;

                InstagramDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToInstagram);
            }

            if (raffle.MapURL == string.Empty)
            {
                Destroy(Map);
            }
            else
            {
                SponsorButtons.Add(Map);
                MapLink = raffle.MapURL;

                MapDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToMap);
            }

            if (raffle.EmailLink == string.Empty)
            {
                Destroy(Email);
            }
            else
            {
                SponsorButtons.Add(Email);
                EmailAdress = raffle.EmailLink;

                EmailDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, MakeEmail);
            }

            if (raffle.WebsetUrl == string.Empty)
            {
                Destroy(Web);
            }
            else
            {
                SponsorButtons.Add(Web);
                WebsiteUrl = raffle.WebsetUrl;

                WebDrag.Setup(avatarScroller.OnBeginDrag, avatarScroller.OnDrag,
                    avatarScroller.OnEndDrag, GoToWebsite);
            } 
            // Same two-row split as in SetupIcons, with the same sizes for the same icon counts.
            if (SponsorButtons.Count > 0)
            {
                if (SponsorButtons.Count > 4)
                {
                    var firstButtonCount = SponsorButtons.Count/2;
                    var firstButtons = SponsorButtons.Take(firstButtonCount).ToList();
                    foreach (var button in firstButtons)
                    {
                        SponsorButtons.Remove(button);
                    }
                    if (firstButtons.Count() == SponsorButtons.Count())
                    {
                        ButtonCenter(firstButtons, SponsorButtons.First().transform.parent.gameObject);
                        ButtonCenter(SponsorButtons, Container2);
                    }
                    else
                    {
                        ButtonCenter(firstButtons.Count() > SponsorButtons.Count() ? firstButtons : SponsorButtons, SponsorButtons.First().transform.parent.gameObject);
                        ButtonCenter(firstButtons.Count() > SponsorButtons.Count() ? SponsorButtons : firstButtons, Container2);
                    } 
                }
                else
                {
                    ScrollArea.GetComponent<RectTransform>().anchorMin = Container2.GetComponent<RectTransform>().anchorMin;
                    ButtonCenter(SponsorButtons, SponsorButtons.First().transform.parent.gameObject);
                }
                
            }
        }
        /// <summary>
        /// Reparents every object in list under container and spaces them one button width apart
        /// along local x so the row is centered on x = 0; scale is reset to 1.
        /// </summary>
        public void ButtonCenter(List<GameObject> list, GameObject container)
        {
            // An empty list would fail on First below.
            if (list.Count == 0)
            {
                return;
            }
            // All buttons are assumed to be as wide as the first one.
            float width = list.First().GetComponent<RectTransform>().rect.size.x;


            // The middle index is placed at 0 first; every other position is derived from a
            // neighbour already placed.
            var center = list.Count / 2;
            list[center].transform.parent = container.transform;
            list[center].transform.localPosition = new Vector3(0, 0, 0);
            list[center].transform.localScale = new Vector3(1, 1, 1);

            // Odd count, width 100, 3 items: center 1 sits at 0, item 2 at 100, item 0 at -100.
            if (list.Count % 2 != 0)
            {
                GameObject images = list[center];
                for (int i = center + 1; i < list.Count; i++)
                {
                    images = list[i];
                    images.transform.parent = container.transform;
                    images.transform.localPosition = new Vector3(list[i - 1].transform.localPosition.x + width, 0, 0);
                    images.transform.localScale = new Vector3(1, 1, 1);
                }

                for (int i = center - 1; i >= 0; i--)
                {
                    images = list[i];
                    images.transform.parent = container.transform;
                    images.transform.localPosition = new Vector3(list[i + 1].transform.localPosition.x - width, 0, 0);
                    images.transform.localScale = new Vector3(1, 1, 1);
                }
            }
            else if (list.Count > 1)
            {
                // Even count, width 100, 4 items: item 1 goes to -50 and item 0 to -150, then the
                // second loop moves item 2 from 0 to 50 and item 3 to 150.
                GameObject images = list[center];
                for (int i = center - 1; i >= 0; i--)
                {
                    images = list[i];
                    if (i == center - 1)
                    {
                        images.transform.parent = container.transform;
                        images.transform.localPosition = new Vector3(-width / 2, 0, 0);
                    }
                    else
                    {
                        images.transform.parent = container.transform;
                        images.transform.localPosition = new Vector3(list[i + 1].transform.localPosition.x - width,
                            0, 0);
                    }
                    images.transform.localScale = new Vector3(1, 1, 1);
                }

                for (int i = center; i < list.Count; i++)
                {
                    images = list[i];
                    images.transform.parent = container.transform;
                    images.transform.localPosition = new Vector3(list[i - 1].transform.localPosition.x + width, 0, 0);
                    images.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }

        /// <summary>
        /// Download callback from ImageManager; id and texture are not used.
        /// </summary>
        public void ImageReturn(Sprite sprite, int id, Texture2D texture)
        {
            // Clearing the flag first stops CheckLogoDelay from creating a spinner when the image
            // arrives within the delay.
            ShouldShowLogoSpinner = false;
            DestroySpinner(imageSpinner);
            if (sprite != null && Image != null)
            {
                Image.sprite = sprite;
            }
        }


        /// <summary>
        /// Started with StartCoroutineAsync, so the Sleep blocks a background thread rather than
        /// the main thread.
        /// </summary>
        IEnumerator CheckLogoDelay(int msDelay)
        {
            Thread.Sleep(msDelay);

            // Switches to Unity's main thread, where the flag check, Instantiate and transform
            // changes happen.
            yield return Ninja.JumpToUnity;
            if (ShouldShowLogoSpinner && imageSpinner == null && SpinnerCenter != null)
            {
                // Loads the spinner prefab from Resources and centers it at unit scale under
                // SpinnerCenter.
                imageSpinner = (SpinnerRotation) Instantiate(Resources.Load("Prefabs/Spinner", typeof (SpinnerRotation)));
                imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
                imageSpinner.transform.localScale = new Vector3(1, 1, 1);
                imageSpinner.transform.localPosition = new Vector3(0, 0, 0);
                // Returns the rest of the coroutine to the background thread.
                yield return Ninja.JumpBack;
            }
        }


        /// <summary>
        /// Destroys the spinner's GameObject when one exists.
        /// </summary>
        void DestroySpinner(SpinnerRotation spinner)
        {
            if (spinner != null)
            {
                Destroy(spinner.gameObject);
                spinner = null;
            }
        }

        /// <summary>
        /// Same pattern as ImageReturn but fills Image2 and leaves the spinner alone.
        /// </summary>
        public void ImageReturn2(Sprite sprite, int id, Texture2D texture)
        {
            if (sprite != null && Image2 != null)
            {
                Image2.sprite = sprite;
            }
        }


        /// <summary>
        /// Every contact handler follows one order: cooldown check, open the target unless the
        /// helper reports a drag, report the tap to the server when a prize is set, then restart
        /// the cooldown.
        /// </summary>
        public void MakePhone()
        {
            // The shared stamp means any accepted tap on any of these buttons blocks all of them
            // for 10 seconds.
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            // The drag check only gates opening the link; the server call and the new stamp run
            // either way.
            if (!PhoneDrag.isDragging)
            {
                Application.OpenURL("tel://" + PhoneNumber);
            }
            if (prize != null)
            {
                // Arguments are the prize id, a per-button integer and a fresh Guid generated for
                // each call.
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 4, Guid.NewGuid()}));
            }

            // Reached even when the link was not opened because the helper was dragging.
            buyTimePressed = DateTime.UtcNow;
        }

        public void GoToGooglePlus()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!GoogleDrag.isDragging)
            {
                Application.OpenURL(GooglePlusLink);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 5, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        public void GoToTwitter()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!TwitterDrag.isDragging)
            {
                Application.OpenURL(TwitterLink);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 1, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        public void GoToFacebook()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!FacebookDrag.isDragging)
            {
                Application.OpenURL(FacebookLink);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 0, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        public void GoToInstagram()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!InstagramDrag.isDragging)
            {
                Application.OpenURL(InstagramLink);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 2, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        public void GoToMap()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!MapDrag.isDragging)
            {
                Application.OpenURL(MapLink);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 8, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        public void MakeEmail()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (!EmailDrag.isDragging)
            {
                Application.OpenURL("mailto:" + EmailAdress);
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 3, Guid.NewGuid()}));
            }

            buyTimePressed = DateTime.UtcNow;
        }

        /// <summary>
        /// Here the server call is started before the site is opened, the reverse of the other
        /// handlers.
        /// </summary>
        public void GoToWebsite()
        {
            if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
            {
                return;
            }
            if (prize != null)
            {
                Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.UpdateSponsorData,
                    arguments: new List<object> {prize.Id, 7, Guid.NewGuid()}));
            }
            if (!WebDrag.isDragging)
            {
                Application.OpenURL(WebsiteUrl);
            }
            buyTimePressed = DateTime.UtcNow;
        }

        /// <summary>
        /// Unlike the contact handlers, a drag skips everything here, so it neither runs the
        /// callback nor starts the cooldown.
        /// </summary>
        public void ButtonClickOne()
        {
            if (!BuyNowDrag.isDragging)
            {
                if (DateTime.UtcNow < buyTimePressed.AddSeconds(10))
                {
                    return;
                }
                if (ButtonClkOne != null)
                {
                    // DynamicInvoke runs the parameterless delegate given to Setup.
                    ButtonClkOne.DynamicInvoke();
                }
                buyTimePressed = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// No cooldown or drag check applies to the second callback.
        /// </summary>
        public void ButtonClickTwo()
        {
            if (ButtonClkTwo != null)
            {
                ButtonClkTwo.DynamicInvoke();
            }
        }

        /// <summary>
        /// Ends a gesture: restores a child scroller's flags if a horizontal lock disabled them,
        /// records the vertical scroll position and forwards the end to the AvatarScroller unless
        /// the gesture was locked vertical.
        /// </summary>
        public void OnEndDrag(BaseEventData data)
        {
            if (_isLockedHorizontal)
            {
                // A child scroller found with GetComponentInChildren, separate from the cached
                // field.
                var avatarScroller = GetComponentInChildren<AvatarScroller>();
                if (avatarScroller != null)
                {
                    avatarScroller.ShouldScroll = shouldScrollOld;
                    avatarScroller.CanUpdate = canUpdateOld;
                }
            }

            // Saved so the next horizontal lock pins the vertical scroll at this position.
            var scrollRect = GetComponentInChildren<ScrollRect>();
            if (scrollRect != null)
            {
                _lastVerticalPosition = scrollRect.normalizedPosition.y;
            }

            // A vertically locked gesture was never passed on, so its end is not passed on either.
            if (avatarScroller != null && !_isLockedVertical)
            {
                avatarScroller.OnEndDrag(data as PointerEventData);
            }
            else
            {
                avatarScroller = GetComponentInParent<AvatarScroller>();
                if (avatarScroller != null && !_isLockedVertical)
                {
                    avatarScroller.OnEndDrag(data as PointerEventData);
                }
            }
            
            // Both locks reset so the next gesture starts unlocked.
            _isLockedVertical = false;
            _isLockedHorizontal = false;
        }

        /// <summary>
        /// Records the starting vertical scroll and pointer position that OnDrag measures against,
        /// then forwards the begin to the AvatarScroller, looking it up again if the field is null.
        /// </summary>
        public void OnBeginDrag(BaseEventData data)
        {
            var scrollRect = GetComponentInChildren<ScrollRect>();
            if (scrollRect != null)
            {
                _lastVerticalPosition = scrollRect.normalizedPosition.y;
            }

            // The event is assumed to be a PointerEventData; any other type would throw here.
            _lastPosition = (data as PointerEventData).position;

            if (avatarScroller != null)
            {
                avatarScroller.OnBeginDrag(data as PointerEventData);
            }
            else
            {
                avatarScroller = GetComponentInParent<AvatarScroller>();
                if (avatarScroller != null)
                {
                    avatarScroller.OnBeginDrag(data as PointerEventData);
                }
            }
        }

        /// <summary>
        /// Decides per event which axis owns the gesture: vertical movement hands it to the inner
        /// scroll content and stops the page scroller, horizontal movement freezes the inner
        /// vertical scroll and lets the page scroller move.
        /// </summary>
        public void OnDrag(BaseEventData data)
        {
            var vec = (data as PointerEventData).position;
            // Enters when already locked vertical, or when vertical movement since the last
            // position exceeds 25 pixels and no horizontal lock is held.
            if ((Math.Abs(_lastPosition.y - vec.y) > 25.0f && !_isLockedHorizontal) || _isLockedVertical)
            {
                // While locked vertical, more than 100 pixels of sideways movement from the lock
                // point releases the lock and lets the AvatarScroller drag again.
                if (_isLockedVertical && Math.Abs(_lastPosition.x - vec.x) > 100.0f)
                {
                    _isLockedVertical = false;
                    if (avatarScroller != null)
                    {
                        avatarScroller._isDragging = true;
                    }
                    else
                    {
                        avatarScroller = GetComponentInParent<AvatarScroller>();
                        if (avatarScroller != null)
                        {
                            avatarScroller._isDragging = true;
                        }
                    }
                }
                else
                {
                    // Vertical lock: the AvatarScroller is told it is not dragging and this event
                    // is not forwarded to it.
                    _isLockedVertical = true;
                    if (avatarScroller != null)
                    {
                        avatarScroller._isDragging = false;
                    }
                    else
                    {
                        avatarScroller = GetComponentInParent<AvatarScroller>();
                        if (avatarScroller != null)
                        {
                            avatarScroller._isDragging = false;
                        }
                    }
                    // Leaving early also skips the _lastPosition update at the end of the method.
                    return;
                }
            }
            // Horizontal path: more than 25 pixels sideways in one event, or an existing
            // horizontal lock.
            if ((Math.Abs(_lastPosition.x - vec.x) > 25.0f) || _isLockedHorizontal)
            {
                // A vertical jump above 25 pixels in one event ends the horizontal lock and
                // restores the child scroller's saved flags.
                if (_isLockedHorizontal && Math.Abs(_lastPosition.y - vec.y) > 25.0f)
                {
                    _isLockedHorizontal = false;
                    var avatarScroller = GetComponentInChildren<AvatarScroller>();
                    if (avatarScroller != null)
                    {
                        avatarScroller.ShouldScroll = shouldScrollOld;
                        avatarScroller.CanUpdate = canUpdateOld;
                    }
                }
                else
                {
                    var scrollRect = GetComponentInChildren<ScrollRect>();
                    if (scrollRect != null)
                    {
                        // Pins the inner vertical scroll at its recorded position so a sideways
                        // drag does not move it.
                        scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, _lastVerticalPosition);
                    }
                    else if (!_isLockedHorizontal)
                    {
                        // With no ScrollRect, a child AvatarScroller is stopped instead; its flags
                        // are saved only when the lock starts so they are not overwritten by the
                        // frozen values.
                        var avatarScroller = GetComponentInChildren<AvatarScroller>();
                        if (avatarScroller != null)
                        {
                            shouldScrollOld = avatarScroller.ShouldScroll;
                            canUpdateOld = avatarScroller.CanUpdate;

                            avatarScroller.ShouldScroll = false;
                            avatarScroller.CanUpdate = false;
                        }
                    }
                    // Set after the save so later events in this gesture skip the save.
                    _isLockedHorizontal = true;
                }
            }
            else
            {
                // Movement below both thresholds keeps updating the recorded vertical position.
                var scrollRect = GetComponentInChildren<ScrollRect>();
                if (scrollRect != null)
                {
                    _lastVerticalPosition = scrollRect.normalizedPosition.y;
                }
            }

            // Reached when no vertical lock ended the call, so horizontal and undecided movement
            // both reach the page scroller.
            if (avatarScroller != null)
            {
                avatarScroller.OnDrag(data as PointerEventData);
            }
            else
            {
                avatarScroller = GetComponentInParent<AvatarScroller>();
                if (avatarScroller != null)
                {
                    avatarScroller.OnDrag(data as PointerEventData);
                }
            }
            // Deltas outside the vertical lock are measured per event, so the 25 pixel thresholds
            // apply to movement between consecutive events.
            _lastPosition = (data as PointerEventData).position;
        }
    }
}
