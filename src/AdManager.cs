/*
 * Singleton that loads ad network priorities from an API, plays video ads through a VideoAdPlayer,
 * decides whether the player may leave the app, records installs and raises spinner events.
 * SetMonoBehavior has to be called before CreateAds, UpdateAdPriorities or PlayAd, because each of
 * those starts coroutines on the stored MonoBehaviour or hands it to the player.
 * UpdateAdPriorities fetches JSON, SetAdNetworks fills two priority-keyed dictionaries, and PlayAd
 * passes the video dictionary to the player. CheckCanExitApp pauses the theme music when it allows
 * leaving, and InstallApp(string) resumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code.Managers;
using UnityEngine;

public sealed class AdManager
{
	/// <summary>
	/// Created eagerly when the class is first used, and the private constructor stops any other
	/// instance from being made.
	/// </summary>
	private static readonly AdManager
		_instance = new AdManager();

	public delegate void Event ();
	public static DateTime startVideoTime;
	
	public event Event
		DestroySpinners,
		StartSpinners;

	private const string ConversionKey = "YOUR_CONVERSION_KEY";
	private const string AdvertiserID = "YOUR_ADVERTISER_ID";

	AdManager()
	{
		videoAdPriority = new Dictionary<int, string>();
		appInstalPriority = new Dictionary<int, string>();
	}

	MonoBehaviour _monoBehabior;
	public bool ShouldShowSpinner;

	public static AdManager Instance
	{
		get { return _instance; }
	}

	public void CreateAds()
	{
		// The flag makes repeat calls do nothing. The method also removes itself from
		// DataManager.UpdateFinished, so later update events do not call it again.
		if (!createdAds)
		{
			_videoAds = new VideoAdPlayer ();
			// The player receives whatever MonoBehaviour is stored at this moment, so
			// SetMonoBehavior must already have run.
			_videoAds.SetMonobehvario (_monoBehabior);
			_videoAds.Init ();
			createdAds = true;
			DataManager.Instance.UpdateFinished -= Instance.CreateAds;
        }
	}

	bool createdAds = false;
	VideoAdPlayer _videoAds;
	public static bool alreadyShowingVideo = false;

	Dictionary<int, string> videoAdPriority = new Dictionary<int, string>();
	Dictionary<int, string> appInstalPriority = new Dictionary<int, string>();

	#region  Build an Ad JSON hosted in DB for ad network information!

	public void UpdateAdPriorities()
	{
        _monoBehabior.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.AdNetworks, SetAdNetworks));
    }

    void SetAdNetworks(string data)
    {
        // On an empty response it calls GetBaseURL with an empty string and leaves both priority
        // tables unchanged.
        if (string.IsNullOrEmpty(data))
        {
            APIManager.Instance.GetBaseURL(string.Empty);
            return;  
        }
        SimpleJSON.JSONNode json = SimpleJSON.JSONNode.Parse(data);
		
		if (json == null)
		{
			// When parsing fails, it shows a connection error with this method as the retry
			// callback.
			ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.AdNetworks), SetAdNetworks);
			return;
		}
		
		// The response is read as an array of entries, each with Priority, AdNetworkName, IsVideo
		// and IsApp.
		SetAdNetworks(json.AsArray);
	}

	public void SetAdNetworks(SimpleJSON.JSONArray jsonData)
	{
		if (jsonData != null)
		{
			for (int jsonKey = 0; jsonKey < jsonData.Count; jsonKey++)
			{
				SimpleJSON.JSONNode jsonValue = jsonData[jsonKey];
				int priority = jsonValue["Priority"].AsInt;
				string adNetworkName = (string) jsonValue["AdNetworkName"];

				// One entry can set both flags and land in both tables under the same priority.
				if (jsonValue["IsVideo"].AsBool)
				{
					// A priority that is already present is overwritten, so the later entry wins.
					// For example, entries (1, "A") then (1, "B") leave videoAdPriority[1] = "B".
					if (videoAdPriority.ContainsKey(priority) && videoAdPriority[priority] != null)
					{
						videoAdPriority[priority] = adNetworkName;
					}
					else
					{
						videoAdPriority.Add(priority, adNetworkName);
					}

				}
				
				if (jsonValue["IsApp"].AsBool)
				{
					if (appInstalPriority.ContainsKey(priority) && appInstalPriority[priority] != null)
					{
						appInstalPriority[priority] = adNetworkName;
					}
					else
					{
						appInstalPriority.Add(priority, adNetworkName);
					}
				}
			}
		}
		else 
		{
		    LoggingManager.Instance.logError("Bad JSON input. SetAdNetworks() in AdManager.cs");
	    }
    }

    #endregion

    #region Ad Methods

    /// <summary>
    /// Sets the mono behaviors so that Ads can be playing
	/// while we're within different scenes(calling coroutines)
	/// </summary>
	/// <param name="mono">Mono.</param>
	public void SetMonoBehavior(MonoBehaviour mono) 
	{
		_monoBehabior = mono;
	}


	/// <summary>
	/// Plays the ad
	/// </summary>
	public void PlayAd()
	{
        // When leaving is blocked by the boost prompt, the overload that matches
        // APIManager.ReturnFunction becomes the modal's Yes callback.
        if (!CheckCanExitApp(PlayAd))
        {
            return;
        }
        LoggingManager.Instance.debugLog("Playing Ad..");
		// Frees unreferenced assets before the video starts.
		Resources.UnloadUnusedAssets ();
        PlayAd(string.Empty);
    }

	public void PlayAd(string data)
	{
		LoggingManager.Instance.debugLog("Starting coroutine to play ad...");
		// Passes false for IsCallBack. The bool overload below lets the caller choose that value.
		_monoBehabior.StartCoroutine (_videoAds.playAd (videoAdPriority, false));
    }

	public void PlayAd(bool IsCallBack)
	{
		_monoBehabior.StartCoroutine(_videoAds.playAd(videoAdPriority, IsCallBack));
    }

	public void InstallApp()
	{
        if (!CheckCanExitApp(InstallApp))
        {
            return;
        }
        InstallApp(string.Empty);
	}

    public void InstallApp(string data)
    {
        // Resumes the theme that CheckCanExitApp paused before the app was left.
        if (SoundManager.Instance != null)
        {
			SoundManager.Instance.ResumeTheme ();
        }
    }

    #endregion

    public static bool CheckCanExitApp(APIManager.ReturnFunction callbackFunc)
    {
        // A spinning wheel blocks leaving outright and offers no option to continue.
        if (SpinWheelManager.Instance.IsSpinning)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "You have too much to lose to leave now. Your wheel is spinning.", "Subtitle");
            return false;
        }

        if (Player.Instance.Taps > 0)
        {
            // The boost warning only appears while Taps > 0 and some prize has boost 2, 5 or 7
            // active. Yes then runs callbackFunc.
            if (PrizeManager.Instance.Prizes.Any(x => x.Value.BoostActive && (x.Value.ActiveBoostId == 2 || x.Value.ActiveBoostId == 5 || x.Value.ActiveBoostId == 7)))
            {
                Modal modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, "Your AUTO TAP Boost will be interrupted.", "Subtitle");
                modal.PositiveCallback = callbackFunc;
                return false;
            }
        }

		// The theme is paused only on the path that returns true.
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PauseTheme ();
		}

        return true;
    }

	public void TrackAppInstall()
	{
		// Initialises the tracker with the class constants, then measures the session, sets the
		// user id and records a "registration" event, in that order.
		MATSDK.MATBinding.Init (AdvertiserID, ConversionKey);
		MATSDK.MATBinding.MeasureSession ();
		MATSDK.MATBinding.SetUserId (Player.Instance.UserID.ToString ());
		MATSDK.MATBinding.MeasureEvent ("registration");
	}

	public void AppInstallFinished(string results)
	{
        SimpleJSON.JSONNode json = SimpleJSON.JSONNode.Parse(results);

        if (json == null) return;

        // On success it shows a modal and adds 10 taps. Otherwise it shows the server's Message
        // text.
        if (json["Success"].AsBool)
        {
            string SuccessMessage = "App installation confirmed!\nYou have just earned 10 taps";
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, SuccessMessage, "Subtitle");
            Player.Instance.Taps += 10;
        }
        else
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
        }
    }

    public void SetShouldShowSpinner(bool shouldShow)
    {
		ShouldShowSpinner = shouldShow;
		if (!ShouldShowSpinner) {
			// The null checks skip raising the event when nothing is subscribed.
			if (DestroySpinners != null)
				DestroySpinners ();
		} else {
			if (StartSpinners != null)
				StartSpinners ();
		}
    }

	//Gets the GoogleAdsId.
	public string GetAdId()
	{
		string Adid = string.Empty;
		// Uses Android JNI to get the current activity and pass it to
		// AdvertisingIdClient.getAdvertisingIdInfo, then reads getId. This depends on the Android
		// runtime.
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
		AndroidJavaObject infoObject = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
		Adid = infoObject.Call<string>("getId").ToString();

		return Adid;
	}
}
