// Stand-in for the Chartboost SDK (namespace ChartboostSDK), rewarded videos only: caching answers
// didCacheRewardedVideo a frame later; showing plays a 15-second video (AdVideo) and then raises didCloseRewardedVideo.
using System;

namespace ChartboostSDK
{
	public class CBLocation
	{
		private readonly string _name;

		private CBLocation(string name) { _name = name; }

		public static readonly CBLocation Default = new CBLocation("Default");

		public override string ToString() { return _name; }
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Action<CBLocation> didCloseRewardedVideo;

		public static void Create() { }

		// The id goes with the network's reward report to the publisher's server; nothing reads it here.
		public static void setCustomId(string customId) { }

		public static void cacheRewardedVideo(CBLocation location)
		{
			AdVideo.After(0f, () =>
			{
				if (didCacheRewardedVideo != null) didCacheRewardedVideo(location);
			});
		}

		public static void showRewardedVideo(CBLocation location)
		{
			AdVideo.Play(() =>
			{
				if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
			});
		}
	}
}
