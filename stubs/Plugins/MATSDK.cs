// Stand-in for MobileAppTracking / TUNE install tracking (MATSDK.MATBinding): calls are accepted; nothing is tracked.
namespace MATSDK
{
	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey) { }

		public static void SetUserId(string userId) { }

		public static void MeasureSession() { }

		public static void MeasureEvent(string eventName) { }
	}
}
