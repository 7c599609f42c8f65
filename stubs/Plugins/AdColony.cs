// Stand-in for the AdColony SDK (global AdColony; ADCAdManager and ADCVideoZone in namespace AdColonyVC): a V4VC
// (rewarded) video is always available; ShowV4VC plays a 15-second video (AdVideo) and then calls OnVideoFinished(true).
using System;

public static class AdColony
{
	public static Action<bool, string> OnAdAvailabilityChange;
	public static Action<bool> OnVideoFinished;

	public static void Configure(string appVersion, string appId, params string[] zoneIds) { }

	// The id goes with the network's reward report to the publisher's server; nothing reads it here.
	public static void SetCustomID(string customId) { }

	public static bool IsV4VCAvailable(string zoneId) { return true; }

	public static void ShowV4VC(bool popup, string zoneId)
	{
		AdVideo.Play(() =>
		{
			if (OnVideoFinished != null) OnVideoFinished(true);
		});
	}
}

namespace AdColonyVC
{
	public class ADCVideoZone
	{
	}

	public static class ADCAdManager
	{
		public static ADCVideoZone GetVideoZoneObjectByKey(string key) { return new ADCVideoZone(); }
	}
}
