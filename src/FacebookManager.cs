using UnityEngine;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using System;

public static class FacebookManager
{
		private const string permissions = "public_profile,email,user_friends";

		public static FBManagerCallback waitingCallback;
		
		public static ObjectMethodCallback waitingObjectCallback;
	
		public static string lastResponse = string.Empty;
		public static Dictionary<string, object> FBData = new Dictionary<string, object> ();

		public static FacebookFeedData feedData = new FacebookFeedData();
		public static Dictionary<string, string[]> FeedProperties = new Dictionary<string, string[]>();

		private static bool InitCalled = false;

		public static bool Init ()
		{
				LoggingManager.Instance.debugLog ("FB.Init Started");
				FB.Init (OnInitComplete);
				FeedProperties.Add("key1",new string[]{"valueString1"});
				FeedProperties.Add("key2",new string[]{"valueString2","http://game.example/"});
				return true;
		}
		
		private static void OnInitComplete ()
		{
				if (waitingCallback.method != null) {
					waitingCallback.method(waitingCallback.callback);
				} else {
						LoggingManager.Instance.debugLog ("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
				}
		}
		
		public static void Result (FBResult result)
		{
				LoggingManager.Instance.debugLog ("FB.Result | " + result.Error + " | " + result.Text);
				
				if (!string.IsNullOrEmpty (result.Error)) {
						lastResponse = "Error Response:\n" + result.Error;
				} else if (!string.IsNullOrEmpty (result.Text)) {
						lastResponse = "Success Response:\n" + result.Text;
						FBData = Json.Deserialize (result.Text) as Dictionary<string, object>;
				} else {
						lastResponse = "Empty Response\n";
				}
				Callback ();
		}
		
		public static void Callback ()
		{
				LoggingManager.Instance.debugLog ("FB.Callback: " + waitingCallback.method);
				//If we have a login method, fire
				if (waitingCallback.method != null) {

						//If there's no parameters, the callback was null at the point of intent - either a waiting callback won't activate at all, or will be called with nothing 
						if(waitingCallback.callback != null) {
			
			
								waitingCallback.method(waitingCallback.callback);
						}
						else {
								waitingCallback.method(null);
						}
				//If no login (or maybe other new) method, call through the callback
				} else  if(waitingCallback.callback != null) {

							waitingCallback.callback((FBResult)null);
				 }

				waitingCallback.callback = null;
				waitingCallback.method = null;
		}
		
		public static void GetUserInformation (string info)
		{	
				LoggingManager.Instance.debugLog("FB.GetUserInformation1 Call");
			GetUserInformation(null,info);
		}
		
		public static void GetUserInformation (FacebookDelegate returnCallback, string info = "id,name,email")
		{
				LoggingManager.Instance.debugLog("FB.GetUserInformation2 Call");

				waitingCallback = new FBManagerCallback{ callback = returnCallback};
				FB.API ("me?fields=" + info, HttpMethod.GET, Result);
		}
		
		public static void Login (FacebookDelegate loginCB = null)
		{
				LoggingManager.Instance.debugLog("FB.Login call: " + FB.IsInitialized);
				if (FB.IsInitialized == false)
				return;

				if (loginCB == null) {
						FB.Login (permissions, LoginCallback);
				} else {
						FB.Login (permissions, loginCB);
				}
		}
		
		private static void LoginCallback (FBResult result)
		{
				LoggingManager.Instance.debugLog("FB.LoginCallback: " + result.Error + " | " + result.Text);
				if (result.Error != null) {
						lastResponse = "Error Response:\n" + result.Error;
				} else if (!FB.IsLoggedIn) {
						lastResponse = "Login cancelled by Player";
				} else {
						lastResponse = "Login was successful!";	
						
						Callback ();	
				}
		}
		
		private static bool InitIfNeeded (FBManagerCallback callback)
		{
			LoggingManager.Instance.debugLog("FB.InitIfNeeded");
			waitingCallback = callback;

			return InitIfNeeded (null);
		}
		
		public static bool InitIfNeeded (InitDelegate callback = null)
		{
				if (InitCalled == true) {
						return false;
				}
				InitCalled = true;

				LoggingManager.Instance.debugLog("FB.InitIfNeeded2");
				if (FB.IsInitialized == false) {
						if (callback == null) {
								FB.Init (OnInitComplete);
						} else {
								FB.Init(callback);
						}
		
						return true;
				}
				return false;
		}
		
		/// <summary>
		/// Call the FB API's Feed system. To implement momentum, it can call FB.Login if Fb.isLoggedIn is false.
		/// </summary>
		/// <param name="FeedToId">FeedToId - profile ID of the person receiving the feed post. If empty the posting person's feed is used.</param>
		/// <param name="FeedLink">FeedLink - link on post</param>
		/// <param name="FeedLinkCaption">FeedLinkCaption - bold-formatted link caption</param>
		/// <param name="FeedLinkDescription">FeedLinkDescription - under-link description</param>
		/// <param name="FeedPicture">FeedPicture - 90px square image to appear beside the post</param>
		/// <param name="FeedMediaSource">FeedMediaSource - media source of the post</param>
		/// <param name="FeedActionName">FeedActionName - action name of the post</param>
		/// <param name="FeedActionLink">FeedActionLink</param>
		public static void CallFBFeed (String FeedReference, FacebookDelegate feedCallback, String FeedToId = "", String FeedLink = "", String FeedLinkName = "", String FeedLinkCaption = "", String FeedLinkDescription = "", String FeedPicture = "", String FeedMediaSource = "", String FeedActionName = "", String FeedActionLink = "")
		{
			LoggingManager.Instance.debugLog("FB.CallFBFeed1");
				feedData.FeedToId = FeedToId;
				feedData.FeedLink = FeedLink;
				feedData.FeedLinkName = FeedLinkName;
				feedData.FeedLinkCaption = FeedLinkCaption;
				feedData.FeedLinkDescription = FeedLinkDescription;
				feedData.FeedPicture = FeedPicture;
				feedData.FeedMediaSource = FeedMediaSource;
				feedData.FeedActionName = FeedActionName;
				feedData.FeedActionLink = FeedActionLink;
				feedData.FeedReference = FeedReference;
	
				CallFBFeed (feedCallback);
		}
		
		public static void CallFBFeed (FBResult result)
		{
			LoggingManager.Instance.debugLog("FB.CallFBFeed2");
			CallFBFeed(Result);
		}
		
		public static void CallFBFeed (FacebookDelegate feedCallback)
		{
			LoggingManager.Instance.debugLog("FB.CallFBFeed3");
			//It can't be null by default so a valid method route must be passed
			if (feedCallback == null) {

					feedCallback = Result;
			}

			LoggingManager.Instance.debugLog("FB.CallFBFeed3 - 1");

			if (FB.IsInitialized == false) {
					return;
			}

			LoggingManager.Instance.debugLog("FB.CallFBFeed3 - 2");

			waitingCallback.method = CallFBFeed;
			waitingCallback.callback = feedCallback;

			//Fb.IsLoggedIn is somewhat unreliable, but a login at T+1 is harmless so it's fine for this to occasionally go through redundancy
			if(FB.IsLoggedIn == false) {

				Login();
			} else {

				LoggingManager.Instance.debugLog("FB.CallFBFeed3 - 3");

				waitingCallback.method = null;
				waitingCallback.callback = null;
			
				FB.Feed (feedData.FeedToId, feedData.FeedLink, feedData.FeedLinkName, feedData.FeedLinkCaption, feedData.FeedLinkDescription, feedData.FeedPicture, feedData.FeedMediaSource, feedData.FeedActionName, feedData.FeedActionLink, feedData.FeedReference, FeedProperties, feedCallback);	
			LoggingManager.Instance.debugLog("FB.CallFBFeed3 - 4");

			}
		}
}
