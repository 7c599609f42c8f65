using System;
using System.Collections;
using SimpleJSON;
using System.Linq;
using Assets.Code.Managers;
using System.Threading;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ThreadNinja;

namespace Assets.Code.Modals
{
    class PGWelcomeModal : MonoBehaviour
    {
        //This is a combined modal for all the private group pages
        //0 we requested to join, 1 accepted, 2 refused
        public Text Header, Message, PlaceHolderText, Identifier, ButtonText, StatusText;
        public Image Logo;
        public GameObject Button;
        private string _code;
        private bool isRequesting;
        
        SpinnerRotation LogoSpinner;
        bool ShouldShowLogoSpinner;
        public GameObject LogoSpinnerCenter;

        SpinnerRotation RequestSpinner;
        bool ShouldShowRequestSpinner;
        public GameObject RequestSpinnerCenter;
        public PrivateGame ThisPrivateGame;

        /// <summary>
        /// Welcome or status
        /// </summary>
        /// <param name="thisPrivateGame"></param>
        /// <param name="isWelcome"></param>
        public void Setup(PrivateGame thisPrivateGame, Sprite logoSprite = null, bool isWelcome = false)
        {
            ThisPrivateGame = thisPrivateGame;
            Header.text = ThisPrivateGame.Name.ToUpper();
            Message.text = ThisPrivateGame.StatusMessage;
            if (PlaceHolderText != null)
            {
                PlaceHolderText.text = ThisPrivateGame.IdentifierText.ToUpper();
            }
            // Status 0 means requested, 1 accepted and 2 refused. A refused game hides the button
            // because there is no request left to cancel or remove.
            if (!isWelcome)
            {
                //it's not a welcome modal, set up the status thing
                if (ThisPrivateGame.Status == 1)
                {
                    StatusText.text = "ACCEPTED!";
                    StatusText.color = new Color(0.2235294f, 0.7098039f, 0.2901961f, 1);
                    ButtonText.text = "REMOVE";
                }
                else if (ThisPrivateGame.Status == 2)
                {
                    StatusText.text = "DENIED!";
                    StatusText.color = new Color(0.7333333f, 0.1294118f, 0.1490196f, 1);


                    //hide the remove button
                    Button.active = false;
                }
                else if (ThisPrivateGame.Status == 0)
                {
                    //leave everything alone, the status message is good
                    //and they'll just cancel the request
                    ButtonText.text = "CANCEL REQUEST";
                }
            }
            _code = ThisPrivateGame.Code;
            Logo.sprite = ImageManager.Instance.DefaultSprite;
            // A download happens only when no sprite was passed in and a logo URL exists. Until it
            // returns, the default sprite set above stays visible.
            if(logoSprite == null &&  !String.IsNullOrEmpty(thisPrivateGame.Logo))
            {
                //get logo
                ShouldShowLogoSpinner = true;
                Main.Instance.StartCoroutineAsync(CheckDelay(0, false));
                // The cache file name is the last URL segment, so ".../img/logo.png" becomes
                // "logo.png".
                ImageManager.Instance.GetOnlineImageOrFile(ThisPrivateGame.Logo, ThisPrivateGame.Logo.Split('/').Last(), new ImageManager.ReturnFunction(LogoImageReturn), 0, false, true, true);
            }
            else
            {
                Logo.sprite = logoSprite;
            }
        }
        //cancel or remove it's the same API call
        public void CancelOrRemoveClick()
        {
            // isRequesting blocks a second API call while one is outstanding. Every return path in
            // the callbacks resets it, so a failed call still lets the user try again.
            if (isRequesting)
            {
                return;
            }
            isRequesting = true;
            ShouldShowRequestSpinner = true;
            Main.Instance.StartCoroutineAsync(CheckDelay(0, true));
            StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PrivateGame_CancelOrRemove, CancelReturn, new List<object> { ThisPrivateGame.ID }));
        }
        public void CancelReturn(String data)
        {
            // The spinner is removed before parsing so it goes away on every outcome, including an
            // unparseable response.
            DestroySpinner(true);
            //48, cancel, or remove

            //sets our join time to now so that we know we don't have to immediately recheck if we don't have to
            //it's been long enough that we should probably recheck, if we got here from our earlier validations, so don't bother, just reset out timer
            JSONNode jsonData = JSONNode.Parse(data);

            if(jsonData == null)
            {
                isRequesting = false;
                return;
            }

            if (jsonData["Success"] != null && UtilityFunctions.GetDataBool(jsonData, "Success", false))
            {
                // Resets the background update timer so a recheck isn't triggered right after this
                // change.
                Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow;
                //pop the modal closed 
                ModalManager.Instance.RemoveModal(ModalTypes.PGStatusModal);
                //remove it from contests
                PrivateGamePage.Instance.PrivateGameIds.Remove(ThisPrivateGame.ID);
                PrivateGamePage.Instance.gameObject.GetComponentInChildren<AvatarScroller>().SetupScroller();
                //they should now be back at private game page
            }
            else if(jsonData["IsErrorIgnorable"] != null && !UtilityFunctions.GetDataBool(jsonData, "IsErrorIgnorable", false))
            {
                ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, UtilityFunctions.GetDataString(jsonData, "Message", false, string.Empty), "Subtitle");
            }

            isRequesting = false;
        }
        public void SendRequestClick()
        {
            if (isRequesting)
            {
                return;
            }

            // An empty identifier sends nothing and leaves isRequesting false.
            if(Identifier != null && !String.IsNullOrEmpty(Identifier.text))
            {
                isRequesting = true;
                //do the API Call
                ShouldShowRequestSpinner = true;
                Main.Instance.StartCoroutineAsync(CheckDelay(0, true));
                StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PrivateGame_Join, JoinPrivateGameReturn, new List<object> { _code, Identifier.text }));
            }
        }
        public void CloseModalClick()
        {
            // Closing is ignored while a request is pending, so the callback never acts on a modal
            // that has already been removed.
            if (!isRequesting)
            {
                ModalManager.Instance.RemoveModal(ModalTypes.PGWelcomeModal);
                ModalManager.Instance.RemoveModal(ModalTypes.PGStatusModal);
            }
        }
        public void LogoClick()
        {
            ModalManager.Instance.SpawnSponsorDetails(Logo.sprite, ThisPrivateGame);
        }
        public void JoinPrivateGameReturn(string data)
        {
            DestroySpinner(true);
            JSONNode jsonData = JSONNode.Parse(data);

            if (jsonData == null)
            {
                isRequesting = false;
                return;
            }

            if (jsonData["Success"] != null && UtilityFunctions.GetDataBool(jsonData, "Success", false))
            {
                //valid, fill in with our data and then close this and start the status thing
                ThisPrivateGame.ParseJoinInfo(jsonData);
                // Only an accepted join (Status 1) resets the background timer. A pending request
                // leaves it as it is.
                if(ThisPrivateGame.Status == 1)
                {
                    Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow;
                }
                //close our modal and add it to the private games
                ModalManager.Instance.RemoveModal(ModalTypes.PGWelcomeModal);
                //since our PG will be present in the next API call, we can check prizes then for a modal
                if (!PrivateGamePage.Instance.PrivateGames.ContainsKey(ThisPrivateGame.ID))
                {
                    PrivateGamePage.Instance.PrivateGames.Add(ThisPrivateGame.ID, ThisPrivateGame);
                }
                PrivateGamePage.Instance.PrivateGameIds.Add(ThisPrivateGame.ID);
                PrivateGamePage.Instance.gameObject.GetComponentInChildren<AvatarScroller>().SetupScroller();
            }
            else if (jsonData["IsErrorIgnorable"] != null && !UtilityFunctions.GetDataBool(jsonData, "IsErrorIgnorable", false))
            {
                //show a dialogue that something went wrong
                //the API doesn't really send anything back, so we'll have to assume the error code means no code exists
                ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, jsonData["Message"] ?? "Unknown Error", "Subtitle");
            }
            isRequesting = false;
        }
        public void LogoImageReturn(Sprite sprite, int id, Texture2D texture)
        {
            ShouldShowLogoSpinner = false;
            DestroySpinner(false); 
            // Logo is checked because the modal can be destroyed before the download completes.
            if (sprite != null && Logo != null)
            {
                Logo.sprite = sprite;
            }
        }


        /// <summary>
        /// Starts on a background thread via StartCoroutineAsync, so the sleep blocks only that
        /// thread. Ninja.JumpToUnity must come before any Instantiate or transform call, because
        /// those are Unity API calls and need the main thread.
        /// </summary>
        public IEnumerator CheckDelay(int msDelay, bool isForRequest)
        {
            Thread.Sleep(msDelay);
            yield return Ninja.JumpToUnity;

            // The flag is read after the jump to the main thread. If the logo has already arrived,
            // LogoImageReturn has cleared ShouldShowLogoSpinner and no spinner is spawned.
            if (isForRequest ? ShouldShowRequestSpinner : ShouldShowLogoSpinner)
            {
                //spawn the spinner

                if (isForRequest)
                {
                    // The null check stops a second request spinner from being stacked on one that
                    // already exists.
                    if (RequestSpinner == null && RequestSpinnerCenter != null)
                    {
                        RequestSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                        RequestSpinner.transform.SetParent(RequestSpinnerCenter.transform, false);
                        RequestSpinner.transform.localScale = new Vector3(1, 1, 1);
                        RequestSpinner.transform.localPosition = new Vector3(0, 0, 0);
                        yield return Ninja.JumpBack;
                    }
                }
                else
                {
                    LogoSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
                    LogoSpinner.transform.SetParent(LogoSpinnerCenter.transform, false);
                    LogoSpinner.transform.localScale = new Vector3(1, 1, 1);
                    LogoSpinner.transform.localPosition = new Vector3(0, 0, 0);
                    yield return Ninja.JumpBack;
                }
            }
        }
        public void DestroySpinner(bool isForRequest)
        {
            if(LogoSpinner != null && !isForRequest)
            {
                Destroy(LogoSpinner.gameObject);
                LogoSpinner = null;
            }
            if(RequestSpinner != null && isForRequest)
            {
                Destroy(RequestSpinner.gameObject);
                RequestSpinner = null;
                ShouldShowRequestSpinner = false;
            }
        }
    }
}
