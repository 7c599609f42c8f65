/*
 * Rotates rewarded video requests across Unity Ads, AdColony, Vungle and Chartboost, and reports
 * each completed view to a backend that grants spins. playAd walks a priority dictionary keyed
 * from 1, starting at the stored videoIndex, and shows the first network that reports an ad ready.
 * The constructor and Init hook each network's completion callback; Vungle's end event is hooked
 * only in Init. Each callback checks that the twelve-second award time has passed, strips the user
 * prefix from that network's identifier, and sends it with a hash through APIManager.
 * AdViewFinished then applies the returned counts, and every request coroutine runs on the
 * MonoBehaviour stored by SetMonobehvario.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using SimpleJSON;
using Assets;
using ChartboostSDK;
using AdColonyVC;

public class VideoAdPlayer
{
    public string appVersion = CurrentBundleVersion.version;
    public string appId      = string.Empty;
    public string zoneString = string.Empty;

    public MonoBehaviour _monoBehaviour;

    /// <summary>
    /// Set true once a Vungle view has been reported and cleared in AdViewFinished, so a repeated
    /// end event cannot send a second report while the first is pending.
    /// </summary>
    private bool VungleAdPlaying = false;

    /// <summary>
    /// Each identifier has the form "UserID|guid" from GetUniqueVideoIdentifier; the prefix is
    /// removed just before reporting.
    /// </summary>
    private string _adColonyID  = string.Empty;
    private string _vungleID    = string.Empty;
    private string _unityID     = string.Empty;
    private string _tapjoyID    = string.Empty;
    private string _nativeXID   = string.Empty;
    private string _chartboostID = string.Empty;

    /// <summary>
    /// Set twelve seconds ahead whenever an ad is shown; completion handlers report only at or
    /// after this time, so an ad closed sooner earns nothing.
    /// </summary>
    private DateTime AwardSpinTime;
    public static VideoAdPlayer Instance;

    /// <summary>
    /// 1-based position in the priority dictionary where the next search starts; it persists
    /// between calls so successive ads rotate through networks.
    /// </summary>
    private int videoIndex = 1;

    /// <summary>
    /// Counts passes in the current playAd run; callback retries do not reset it, so they share the
    /// same limit.
    /// </summary>
    public int trycount = 0 ;
    /// <summary>
    /// Environment.TickCount in milliseconds at the moment an AdColony video is shown, read back in
    /// OnVideofinished.
    /// </summary>
    public float watchVideoStarted; //AdColony

    private bool NativeXAdReady;

    /// <summary>
    /// Set when Chartboost caches a rewarded video and cleared when it is shown, so each cached ad
    /// is picked once.
    /// </summary>
    private bool chartboosthasAD = false;

    public VideoAdPlayer()
    {
        // Only the AdColony id is refreshed on a user change; Unity and Vungle ids are regenerated
        // at show time and the Chartboost id after each completion.
        Player.Instance.UserIdChanged += UpdateUserID;
        ConfigureZoneString();
        _adColonyID   = GetUniqueVideoIdentifier();
        AdColony.SetCustomID(_adColonyID);
        AdColony.Configure(appVersion, appId, zoneString);
        AdColony.OnAdAvailabilityChange = OnAdAvailabilityChange;
        AdColony.OnVideoFinished += OnVideofinished;
        _unityID      = GetUniqueVideoIdentifier();
        _nativeXID    = GetUniqueVideoIdentifier();
        _chartboostID = GetUniqueVideoIdentifier();

        Chartboost.Create();
        Chartboost.setCustomId( _chartboostID );
        // Caching at startup lets ChartboostGotAd mark an ad ready before the first playAd call.
        Chartboost.cacheRewardedVideo(CBLocation.Default);
        Chartboost.didCacheRewardedVideo += ChartboostGotAd;
        Chartboost.didCloseRewardedVideo += ChartboostEndVideo;


        if(Advertisement.isSupported)
        {
            Advertisement.allowPrecache = true;
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
        else
        {
            LoggingManager.Instance.debugLog("PlatForm NotSupported");
        }

    }

    public void UpdateUserID()
    {
        _adColonyID   = GetUniqueVideoIdentifier();
        AdColony.SetCustomID(_adColonyID);
    }


    public void Init()
    {
        Vungle.init( "YOUR_VUNGLE_ANDROID_APP_ID", "YOUR_VUNGLE_IOS_APP_ID" );
        Vungle.onAdEndedEvent += () =>
        {
            VungleVideoEnded();
        };
    }

    public void SetMonobehvario(MonoBehaviour monoBehavior)
    {
        _monoBehaviour = monoBehavior;
        Instance = this;
    }

    private void Update()
    {
    }

    public void ConfigureZoneString()
    {
        appId = "YOUR_ADCOLONY_APP_ID"; 
zoneString = "YOUR_ADCOLONY_ZONE_ID";
    }

    public void OnAdAvailabilityChange(bool availability, string zoneId)
    {
    }

    /// <summary>
    /// Example: with {1:"Unity",2:"AdColony"} and videoIndex 2, a pass checks only AdColony; if
    /// none is ready, videoIndex becomes 3, the loop ends, and the next pass wraps to Unity. Four
    /// full passes run; on the fifth, trycount reaches 5 and ShownAdFailed is called.
    /// </summary>
    public IEnumerator playAd(Dictionary<int, string> adPriority, bool IsCallBack = false)
    {
        if(!IsCallBack)
        {
            trycount = 0;
        }

        do
        {
            LoggingManager.Instance.debugLog("TryCount"+ trycount);
            trycount++;
            if(trycount > 4)
            {
                LoggingManager.Instance.debugLog("Giving up trying to play an ad.");
                trycount = 0;
                ShownAdFailed();
                yield break;
            }
            // Set on every pass, before any ad is shown; ShownAdFailed clears it when the search
            // gives up.
            AdManager.alreadyShowingVideo = true;
            AdManager.startVideoTime = DateTime.UtcNow;

            // Wraps back to the first entry once the previous search ran past the end.
            if(videoIndex > adPriority.Count)
                videoIndex = 1;

            for(int i = 1; i <= adPriority.Count; i++)
            {
                // Overwriting i makes each pass start at videoIndex and scan to the end of the
                // dictionary; the for increment only ends the loop.
                i = videoIndex;

                if(!adPriority.ContainsKey(i))
                {
                    // A missing key is skipped: execution falls through to the videoIndex
                    // increment below.
                    yield return null;
                }
                else if(adPriority[i] == "Unity")
                {
                    LoggingManager.Instance.debugLog("Checking Unity");
                    if( Advertisement.isReady() )
                    {   
                        AwardSpinTime = DateTime.UtcNow.AddSeconds(12);
                        LoggingManager.Instance.debugLog("Play Unity");
                        _unityID = GetUniqueVideoIdentifier();
                        // Advanced before showing, so the next request starts at the following
                        // network.
                        videoIndex++;
                        PlayUnityAd();
                        yield break;
                    }
                }
                else if(adPriority[i] == "AdColony")
                {
                    LoggingManager.Instance.debugLog("Checking AdColony");
                    ADCVideoZone videoZone = ADCAdManager.GetVideoZoneObjectByKey(zoneString);
                    if(AdColony.IsV4VCAvailable(zoneString))
                    {
                        AwardSpinTime = DateTime.UtcNow.AddSeconds(12);
                        LoggingManager.Instance.debugLog("Play AdColony");
                        videoIndex++;
                        // Stored as a float so OnVideofinished can subtract it from the current
                        // tick count.
                        watchVideoStarted = Environment.TickCount;
                        AdColony.ShowV4VC(false, zoneString);
                        yield break;
                    }
                }
                else if(adPriority[i] == "Vungle")
                {
                    LoggingManager.Instance.debugLog("Checking Vungle");
                    if(Vungle.isAdvertAvailable())
                    {
                        AwardSpinTime = DateTime.UtcNow.AddSeconds(12);
                        LoggingManager.Instance.debugLog("Running Vungle");
                        _vungleID = GetUniqueVideoIdentifier();
                        videoIndex++;
                        Vungle.playAd( true, _vungleID );
                        yield break;
                    }
                }
                else if(adPriority[i] == "Chartboost")
                {
                    Debug.Log("Ok I got here");
                    if(chartboosthasAD)
                    {
                        Debug.Log("Playing chart");
                        AwardSpinTime = DateTime.UtcNow.AddSeconds(12);
                        videoIndex++;
                        Chartboost.showRewardedVideo(CBLocation.Default);
                        // Cleared here; only the next didCacheRewardedVideo event sets it again.
                        chartboosthasAD = false;
                        yield break;
                    }
                }
                // Reached when the network at this index had no ad ready, moving the search to the
                // next key.
                videoIndex++;
                yield return null;
            }
            // Short pause between passes before the next attempt.
            yield return new WaitForSeconds(0.1f);
        }while(trycount < 5);
        LoggingManager.Instance.debugLog("Done");
    }


    #region Chartboost

    /// <summary>
    /// Before AwardSpinTime nothing is reported, the id is kept, and no new video is cached.
    /// </summary>
    private void ChartboostEndVideo(ChartboostSDK.CBLocation obj)
    {
        LoggingManager.Instance.debugLog("Chartboost Ad API Call: " + _chartboostID);
        if(DateTime.UtcNow >= AwardSpinTime)
        {
            // For example, with user 42, "42|<guid>" becomes "<guid>"; if the user changed since
            // the id was built, the prefix no longer matches and stays.
            _chartboostID = _chartboostID.Replace(Player.Instance.UserID + "|", string.Empty);
            // Sends the stripped id plus a hash of it, keyed by a port derived from the device
            // identifier; the response goes to AdViewFinished.
            _monoBehaviour.StartCoroutine(Assets.APIManager.Instance.MakeAPICall(Assets.APIManager.URLs.VideoAd_Chartboost, (results) =>
            {
                AdViewFinished(results);
            }, new List<object> {_chartboostID,
                AdVerification.GetHash(_chartboostID, Assets.APIManager.Instance.GetPort(SystemInfo.deviceUniqueIdentifier))}));
            // The request arguments were already built, so the new id only affects the next
            // Chartboost view; re-caching lets ChartboostGotAd set the ready flag again.
            _chartboostID = GetUniqueVideoIdentifier();
            Chartboost.setCustomId( _chartboostID );
            Chartboost.cacheRewardedVideo(CBLocation.Default);
            AdManager.Instance.SetShouldShowSpinner(true);
        }
    }

    private void ChartboostGotAd(ChartboostSDK.CBLocation obj)
    {
        chartboosthasAD = true;
    }
    #endregion


    public void ShownAdFailed()
    {
        // Called when playAd gives up: shows an error modal, clears the showing flag and resumes
        // the theme music.
        ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You must love videos! We're trying to find more.", "Subtitle");
        AdManager.alreadyShowingVideo = false;
        if( SoundManager.Instance != null )
            SoundManager.Instance.ResumeTheme();
    }

    #region Vungle
    public void VungleVideoEnded()
    {
        // Reports only if no Vungle report is pending and the award time has passed; the spinner
        // flag is set in every case.
        if(!VungleAdPlaying && DateTime.UtcNow >= AwardSpinTime)
        {
            _vungleID = _vungleID.Replace(Player.Instance.UserID + "|", string.Empty);
            LoggingManager.Instance.debugLog("Vungle Ad API Call: " + _vungleID);
            _monoBehaviour.StartCoroutine(Assets.APIManager.Instance.MakeAPICall(Assets.APIManager.URLs.VideoAd_Vungle, (results) =>
            {
                AdViewFinished(results);
            }, new List<object> {_vungleID,
                AdVerification.GetHash(_vungleID, Assets.APIManager.Instance.GetPort(SystemInfo.deviceUniqueIdentifier))}));
            VungleAdPlaying = true;
        }
        AdManager.Instance.SetShouldShowSpinner(true);
    }
    #endregion


    #region Advertisements.Advertisement Video
    /// <summary>
    /// Regenerates the id already set in playAd, so gamerSid and the reported id are the same
    /// value.
    /// </summary>
    public void PlayUnityAd()
    {
        _unityID = GetUniqueVideoIdentifier();
        var options = new UnityEngine.Advertisements.Optional.ShowOptionsExtended
        {
            resultCallback = result =>
            {
                // The callback runs for every show result; only the elapsed time decides whether a
                // report is sent.
                if(DateTime.UtcNow >= AwardSpinTime)
                {
                    _unityID = _unityID.Replace(Player.Instance.UserID + "|", string.Empty);
                    LoggingManager.Instance.debugLog("Unity Ad API Call: " + _unityID);
                    _monoBehaviour.StartCoroutine(Assets.APIManager.Instance.MakeAPICall(Assets.APIManager.URLs.VideoAd_Unity, (results) =>
                    {
                        AdViewFinished(results);
                    }, new List<object> {_unityID,
                        AdVerification.GetHash(_unityID, Assets.APIManager.Instance.GetPort(SystemInfo.deviceUniqueIdentifier))}));
                    AdManager.Instance.SetShouldShowSpinner(true);
                }
            }
        };
        options.gamerSid = _unityID;


        Advertisement.Show(null, options);
    }
    #endregion



    #region AdColonyVC

    private void OnV4VCResult(bool success, string name, int amount)
    {

    }

    private void OnVideofinished(bool adWasShown)
    {
        // A finish within 2000 ms of showing is treated as a failed show, and AdManager is asked
        // to play another ad without awarding anything.
        if(Environment.TickCount - watchVideoStarted < 2000)
        {
            LoggingManager.Instance.debugLog("AdColony Problem Moving to next video");
            AdManager.Instance.PlayAd(true);
            return;
        }
        if(DateTime.UtcNow >= AwardSpinTime)
        {
            _adColonyID = _adColonyID.Replace(Player.Instance.UserID + "|", string.Empty);
            LoggingManager.Instance.debugLog("AdColony Ad API Call: " + _adColonyID);
            _monoBehaviour.StartCoroutine(Assets.APIManager.Instance.MakeAPICall(Assets.APIManager.URLs.VideoAd_AdColony, (results) =>
            {
                AdViewFinished(results);
            }, new List<object> {_adColonyID,
                AdVerification.GetHash(_adColonyID, Assets.APIManager.Instance.GetPort(SystemInfo.deviceUniqueIdentifier))}));
            // A fresh id and reconfiguration prepare AdColony for the next view; the request
            // already holds the old id.
            _adColonyID = GetUniqueVideoIdentifier();
            AdColony.SetCustomID(_adColonyID);
            AdManager.Instance.SetShouldShowSpinner(true);
            AdColony.Configure(appVersion, appId, zoneString);
        }
    }
    #endregion

    /// <summary>
    /// Hides the spinner, resumes music and clears VungleAdPlaying on every call, even when results
    /// are empty.
    /// </summary>
    public void AdViewFinished(string results)
    {
        AdManager.Instance.SetShouldShowSpinner(false);
        if (SoundManager.Instance != null)
            SoundManager.Instance.ResumeTheme();
        VungleAdPlaying = false;
        if(string.IsNullOrEmpty(results))
            return;
        JSONNode outerJSON = JSONNode.Parse(results);
        // A parse that yields null counts as a failure.
        bool isSuccess = outerJSON != null && outerJSON["Success"].AsBool;
        if(isSuccess)
        {
            LoggingManager.Instance.debugLog("Ad View Finished JSON: " + outerJSON);
            if (SoundManager.Instance != null)
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 0);
            // Spin and video counts are taken from the server response rather than computed
            // locally.
            Player.Instance.Spins = outerJSON["CurrentSpinCount"].AsInt;
            Player.Instance.Videos = outerJSON["Videos"].AsInt;
        }
        else
        {
            LoggingManager.Instance.debugLog("Ad View Finished JSON: " + outerJSON);
            // Falls back to a generic message when the response carries none.
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, outerJSON.GetDataString("Message") ?? "An Unknown Error Occurred.", "Subtitle");
        }
    }

    public string GetUniqueVideoIdentifier()
    {
        // A new GUID on every call makes each id distinct; the "UserID|" prefix is stripped before
        // the id is sent.
        string returnValue = Player.Instance.UserID + "|" + Guid.NewGuid();
        return returnValue;
    }

}
