// Stand-in for Unity Ads 1.x (namespace UnityEngine.Advertisements, an asset-store package, not the engine): an ad
// is always ready; Show plays a 15-second video (AdVideo) and then reports ShowResult.Finished to resultCallback.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>
		/// Always true here; the real package answers true only on the platforms it supports.
		/// </summary>
		public static bool isSupported { get { return true; } }

		public static bool allowPrecache { get; set; }

		public static void Initialize(string appId, bool testMode = false) { }

		public static bool isReady(string zoneId = null) { return true; }

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			AdVideo.Play(() =>
			{
				if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
			});
		}
	}
}

namespace UnityEngine.Advertisements.Optional
{
	public class ShowOptionsExtended : ShowOptions
	{
		public string gamerSid { get; set; }
	}
}
