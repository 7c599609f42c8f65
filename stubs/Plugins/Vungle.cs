// Stand-in for the Vungle SDK (global Vungle): an ad is always available; playAd plays a 15-second video (AdVideo)
// and then raises onAdEndedEvent.
using System;

public static class Vungle
{
	public static event Action onAdEndedEvent;

	public static void init(string androidAppId, string iosAppId) { }

	public static bool isAdvertAvailable() { return true; }

	public static void playAd(bool incentivized = false, string user = "", int orientation = 6)
	{
		AdVideo.Play(() =>
		{
			if (onAdEndedEvent != null) onAdEndedEvent();
		});
	}
}
