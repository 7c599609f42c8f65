/*
 * Holds one prize: the shared details from the server or from its saved file, and the player's own
 * state on it, including tap cooldown and boost timing. SetBasicPrizeData reads the details and
 * writes them to a file named by id and version. SetUserPrizeData sets the position, the cooldown
 * and the boost through SetTapTime and SetActiveBoostData. GetTapTime and GetBoostTime turn the
 * stored end times into the fraction still left, and ActiveBoostId reads 0 once the boost time has
 * run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.ThreadsAndTasks;
using SimpleJSON;
using UnityEngine;

public class Prize
{
	public int Id;

	public int Version;

	public PrizeStatus Status;

	public string Title = string.Empty;

	public string Description = string.Empty;

	public List<string> ImageKeys = new List<string>();

	public List<string> VideoUrls = new List<string>();

	/// <summary>
	/// Paired by position with VideoUrls; both lists are refilled together from Videos.
	/// </summary>
	public List<int> VideoIndex = new List<int>();

	public int BackgroundID;

	public Color TapAmountColor = Color.white;

	public int TapsRequired;

	public List<PrizeMilestone> Milestones = new List<PrizeMilestone>();

	public bool IsPrivate;

	public bool IsLocal;

	public bool IsTapOff;

	public bool IsVirtual;

	public string SponsorName = string.Empty;

	public string SponserDescription = string.Empty;

	public string LogoUrl = string.Empty;

	public string EmailLink = string.Empty;

	public string FacebookLink = string.Empty;

	public string TwitterLink = string.Empty;

	public string InstagramLink = string.Empty;

	public string GooglePlus = string.Empty;

	public string MapURL = string.Empty;

	public string TelephoneNumber = string.Empty;

	public string WebsetUrl = string.Empty;

	public string BuyNowUrl = string.Empty;

	public string BuyNowText = string.Empty;

	public string FlashPrizeBannerUrl;

	public string TapOffPrizeTitle = string.Empty;

	public string TapOffEstimatedWait = string.Empty;

	public List<int> TapOffAvatarIDs = new List<int>();

	public List<string> TapOffAvatarNames = new List<string>();

	public string WinnerName = string.Empty;

	public int WinnerAvatarId;

	public int WinnerTapsUsed;

	public int WinnerBoostId;

	public DateTime DateWonUtc;

	public bool HasBuyNowBonus;

	public bool HasUserTappedSinceWon;

	public bool ShowSpinner;

	//the player's own state on this prize
	public int LastTapPosition;

	public int ButtonStatus;

	public bool BoostActive;

	public int TimesPrizeViewed;

	public int TimesPrizeDetailsViewed;

	public double MsTimeOnPrize;

	/// <summary>
	/// The UTC moment the cooldown ends. _tapDelay is the cooldown's full length in ms and the
	/// divisor in GetTapTime.
	/// </summary>
	private DateTime _nextTapTime;

	private float _tapDelay;

	private int _activeBoostId;

	/// <summary>
	/// _boostEndTime and _boostLength play the same roles for the boost in GetBoostTime.
	/// </summary>
	private DateTime _boostEndTime;

	private float _boostLength;

	//the boost in force on this prize, 0 once its time is over
	public int ActiveBoostId
	{
		// After the end, GetBoostTime is 0 and the getter returns 0, even though _activeBoostId
		// still holds the id.
		get { return GetBoostTime() > 0 ? _activeBoostId : 0; }
		set { _activeBoostId = value; }
	}

	public Prize(int id, int version)
	{
		Id = id;
		Version = version;
	}

	public string GetFileName()
	{
		// Id 12 with Version 3 gives 12_3.txt, so a new version gets a new file name.
		return Id + "_" + Version + ".txt";
	}

	//details of the prize (Startup / PlayGameData, or its saved file). Callers pass notify false (the status is set without
	//SetStatus's notice) and isRunning true for a prize in play, false for a recent one; neither changes what is read.
	public void SetBasicPrizeData(JSONNode data, bool isSavedToFile, bool notify, bool isRunning)
	{
		int version = UtilityFunctions.GetDataInt(data, "Version", Version);
		// A server reply with a different version deletes the file saved under the old version
		// before Version changes; data read from the file itself never deletes.
		if (!isSavedToFile && version != Version)
		{
			DataStorage.Instance.DeleteDataFile(GetFileName());
		}
		Version = version;

		Title = UtilityFunctions.GetDataString(data, "Title", false, string.Empty);
		Description = UtilityFunctions.GetDataString(data, "Description", false, string.Empty);
		// Lists are rebuilt rather than appended, so a second call replaces the earlier keys,
		// videos and milestones.
		ImageKeys = new List<string>();
		foreach (JSONNode key in data["ImageKeys"].AsArray)
		{
			ImageKeys.Add(key);
		}
		VideoUrls = new List<string>();
		VideoIndex = new List<int>();
		foreach (JSONNode video in data["Videos"].AsArray)
		{
			VideoIndex.Add(video["Index"].AsInt);
			VideoUrls.Add(video["Url"]);
		}
		BackgroundID = UtilityFunctions.GetDataInt(data, "BackgroundId");
		JSONNode color = data["TapAmountColor"];
		// The same 0–255 to 0–1 scaling as the other colours: R 51 gives 0.2.
		TapAmountColor = new Color(color["R"].AsInt / 255f, color["G"].AsInt / 255f, color["B"].AsInt / 255f);
		TapsRequired = UtilityFunctions.GetDataInt(data, "TapsRequired");
		Milestones = new List<PrizeMilestone>();
		foreach (JSONNode milestone in data["Milestones"].AsArray)
		{
			// Only the tap number is read from each milestone.
			Milestones.Add(new PrizeMilestone { MilestoneTapNumber = milestone["MilestoneTapNumber"].AsInt });
		}
		Status = (PrizeStatus)UtilityFunctions.GetDataInt(data, "Status");
		IsPrivate = UtilityFunctions.GetDataBool(data, "IsPrivate");
		IsLocal = UtilityFunctions.GetDataBool(data, "IsLocal");
		IsTapOff = UtilityFunctions.GetDataBool(data, "IsTapOff");
		IsVirtual = UtilityFunctions.GetDataBool(data, "IsVirtual");

		SponsorName = UtilityFunctions.GetDataString(data, "SponsoredBy", false, string.Empty);
		SponserDescription = UtilityFunctions.GetDataString(data, "SponsorText", false, string.Empty);
		LogoUrl = UtilityFunctions.GetDataString(data, "SponsorLogoUrl", false, string.Empty);
		EmailLink = UtilityFunctions.GetDataString(data, "SponsorEmailContact", false, string.Empty);
		FacebookLink = UtilityFunctions.GetDataString(data, "SponsorFacebookUrl", false, string.Empty);
		TwitterLink = UtilityFunctions.GetDataString(data, "SponsorTwitterUrl", false, string.Empty);
		InstagramLink = UtilityFunctions.GetDataString(data, "SponsorInstagramUrl", false, string.Empty);
		GooglePlus = UtilityFunctions.GetDataString(data, "SponsorGooglePlusUrl", false, string.Empty);
		MapURL = UtilityFunctions.GetDataString(data, "SponsorMapUrl", false, string.Empty);
		TelephoneNumber = UtilityFunctions.GetDataString(data, "SponsorPhoneNumber", false, string.Empty);
		WebsetUrl = UtilityFunctions.GetDataString(data, "SponsorWebsiteUrl", false, string.Empty);
		BuyNowUrl = UtilityFunctions.GetDataString(data, "BuynowUrl", false, string.Empty);
		BuyNowText = UtilityFunctions.GetDataString(data, "BuynowText", false, string.Empty);
		// This call uses GetDataString's own fallback rather than string.Empty, unlike the fields
		// around it.
		FlashPrizeBannerUrl = UtilityFunctions.GetDataString(data, "FlashPrizeBannerUrl");

		TapOffPrizeTitle = UtilityFunctions.GetDataString(data, "TapOffPrizeTitle", false, string.Empty);
		TapOffEstimatedWait = UtilityFunctions.GetDataString(data, "TapoffEstimatedWait", false, string.Empty);
		ParseTapOffAvatarIDs(data);

		WinnerName = UtilityFunctions.GetDataString(data, "WinnerDisplayName", false, string.Empty);
		WinnerAvatarId = UtilityFunctions.GetDataInt(data, "WinnerAvatarId");
		WinnerTapsUsed = UtilityFunctions.GetDataInt(data, "WinnerTapsUsed");
		WinnerBoostId = UtilityFunctions.GetDataInt(data, "WinnerBoostId");
		if (data["DateWonUtc"] != null)
		{
			// A failed parse sets DateWonUtc to DateTime.MinValue; an absent key keeps the earlier
			// value.
			DateTime.TryParse((string)data["DateWonUtc"], out DateWonUtc);
		}

		if (!isSavedToFile)
		{
			// Saved under the file name of the version just read. Passing isSavedToFile true when
			// loading from that file keeps it from being rewritten.
			DataStorage.Instance.SaveData(data.ToString(), GetFileName(), FilePath.Prize, false);
		}
	}

	//the player's own state on this prize (UserProperties.UserPrizeData)
	public void SetUserPrizeData(JSONNode data)
	{
		// Missing keys keep the current tap position and button status.
		LastTapPosition = UtilityFunctions.GetDataInt(data, "TapPosition", LastTapPosition);
		ButtonStatus = UtilityFunctions.GetDataInt(data, "SpecialFunctionality", ButtonStatus);
		int msToNextTap = UtilityFunctions.GetDataInt(data, "MillisecondsToNextTap");
		// A zero or absent delay leaves the last cooldown running.
		if (msToNextTap > 0)
		{
			SetTapTime(msToNextTap);
		}

		int boostId = UtilityFunctions.GetDataInt(data, "BoostId");
		float msLeftInBoost = UtilityFunctions.GetDataFloat(data, "MillisecondsLeftInBoost");
		// The boost is set only when time is left, the same boost is not already running, and
		// BoostManager knows the id. The last test matters because SetActiveBoostData indexes
		// Boosts for the auto-tap ids.
		if (msLeftInBoost > 0 && !(BoostActive && ActiveBoostId == boostId) && BoostManager.Instance.Boosts.ContainsKey(boostId))
		{
			SetActiveBoostData(boostId, msLeftInBoost, msToNextTap);
		}
	}

	public void ClearUserData()
	{
		LastTapPosition = 0;
		ButtonStatus = 0;
		// Goes through the setter, so _activeBoostId is reset. The end times stay, but count for
		// nothing once both lengths are 0.
		ActiveBoostId = 0;
		BoostActive = false;
		HasUserTappedSinceWon = false;
		_tapDelay = 0;
		_boostLength = 0;
	}

	//players of a tap-off: TapoffPlayers [{AvatarId, DisplayName}]
	public void ParseTapOffAvatarIDs(JSONNode data)
	{
		TapOffAvatarIDs = new List<int>();
		TapOffAvatarNames = new List<string>();
		foreach (JSONNode player in data["TapoffPlayers"].AsArray)
		{
			TapOffAvatarIDs.Add(player["AvatarId"].AsInt);
			TapOffAvatarNames.Add(player["DisplayName"]);
		}
	}

	//JoinTapOff reply: the offer (Id -100) becomes the player's tap-off game
	public void JoinTapOff(JSONNode data)
	{
		if (!data["Success"].AsBool)
		{
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, data["Message"], "Subtitle");
			return;
		}

		// Runs before SetStatus and the ping below, both of which read Id.
		PrizeManager.Instance.ChangeIDOfPrize(data["PrizeId"].AsInt, this, data["TapoffPlayers"]);
		// The estimated wait keeps its old text when the reply has none.
		TapOffEstimatedWait = UtilityFunctions.GetDataString(data, "TapoffEstimatedWait", false, TapOffEstimatedWait);
		ParseTapOffAvatarIDs(data);
		SetStatus(data["PrizeStatus"].AsInt, true);
		if (Status == PrizeStatus.Queued)
		{
			// Polling starts only when the joined tap-off is still queued.
			PrizeManager.Instance.StartTapOffPing(Id);
		}
	}

	public void SetStatus(PrizeStatus status)
	{
		Status = status;
	}

	public void SetStatus(int status, bool notify)
	{
		Status = (PrizeStatus)status;
		if (notify)
		{
			PrizeManager.Instance.PrizeStatusChanged(Id);
		}
	}

	public void SetActiveBoostData(int boostId, float msLeftInBoost, float msToNextTap)
	{
		ActiveBoostId = boostId;
		BoostActive = true;
		_boostLength = msLeftInBoost;
		// With 30000 ms left, the end is 30 s from now and _boostLength is 30000, so GetBoostTime
		// starts at 1.
		_boostEndTime = DateTime.UtcNow.AddMilliseconds(msLeftInBoost);
		// The cooldown is reset too, with the float cast to whole milliseconds.
		SetTapTime((int)msToNextTap);

		//auto-tap boosts tap for the player until they end
		if (boostId == 2 || boostId == 5 || boostId == 7)
		{
			// The task starts when the current cooldown ends and stops at the boost's end; its ID
			// is autoTap followed by the prize id, such as autoTap12.
			MainBackgroundThread.Instance.AddTask(new AutoTapTask
			{
				ID = "autoTap" + Id,
				PrizeIDToTap = Id,
				boost = BoostManager.Instance.Boosts[boostId],
				StartTime = DateTime.UtcNow.AddMilliseconds(msToNextTap),
				EndTime = _boostEndTime,
				IsRepeating = true,
				NeedsToRunOnMainThread = true
			});
		}
	}

	public void BoostEnded(int boostId)
	{
		// Only the matching boost is ended; an id for another boost is ignored. The field is
		// compared directly because the getter may already read 0.
		if (_activeBoostId == boostId)
		{
			BoostActive = false;
			_activeBoostId = 0;
			_boostLength = 0;
		}
	}

	//the part of the boost still left, 1 to 0
	public float GetBoostTime()
	{
		if (_boostLength <= 0)
		{
			return 0;
		}
		// A length of 20000 ms with 5000 ms left gives 0.25; past the end, the negative ratio
		// clamps to 0.
		return Mathf.Clamp((float)(_boostEndTime - DateTime.UtcNow).TotalMilliseconds / _boostLength, 0f, 1f);
	}

	public bool ShouldShowBoost()
	{
		// Tap-off prizes show a boost only while Running; other prizes show it until they have
		// Ended.
		return Status != PrizeStatus.Ended && (!IsTapOff || Status == PrizeStatus.Running);
	}

	//the part of the tap cooldown still left, 1 to 0
	public float GetTapTime()
	{
		if (_tapDelay <= 0)
		{
			return 0;
		}
		// The same ratio as GetBoostTime: 3000 of 6000 ms left gives 0.5.
		return Mathf.Clamp((float)(_nextTapTime - DateTime.UtcNow).TotalMilliseconds / _tapDelay, 0f, 1f);
	}

	public void SetTapTime(int ms)
	{
		_tapDelay = ms;
		_nextTapTime = DateTime.UtcNow.AddMilliseconds(ms);
	}

	public void PreloadImages()
	{
		foreach (string key in ImageKeys)
		{
			// The file name is the part after the last slash, so a/b/c.png gives c.png; a key
			// without a slash is used whole.
			ImageManager.Instance.PreloadImage(key, key.Split('/').Last());
		}
	}
}
