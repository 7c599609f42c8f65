/*
 * Keeps push-notification registration through the GCM wrapper in step with the player's
 * Notifications setting. Start sets up GCM callbacks, runs RegisterForNotifications once, and runs
 * it again whenever Player raises NotificationsChanged. Registration either asks GCM for a token,
 * which later arrives in the registered callback, or reuses the stored registration id. Either way
 * the token is then sent to the server through APIManager. Turning off unregisters, clears the
 * player flag and reports an empty token to the server, while incoming messages are forwarded to
 * the notificationReceived event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets;

public sealed class PushNotificationManager
{
	public event NotificationReceivedEvent notificationReceived;
	public delegate void NotificationReceivedEvent(System.Collections.IDictionary notificationData);

	/// <summary>
	/// Eagerly created single shared instance, reached through Instance.
	/// </summary>
	private static readonly PushNotificationManager _instance = new PushNotificationManager();
    public static PushNotificationManager Instance
    {
        get
        {
            return _instance;
        }
    }

	private string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };   //Paste project number here
	private string _text = "(null)";
	
	public string notificationToken = string.Empty;
		
	public void Start()
    {
        LoggingManager.Instance.debugLog("PushNotificationManager.cs Start");
        InitAndroid();
		
		RegisterForNotifications();
		// Removing before adding keeps the handler subscribed only once even if Start runs more
		// than once.
		Player.Instance.NotificationsChanged -= RegisterForNotifications;
		Player.Instance.NotificationsChanged += RegisterForNotifications;
    }
	
	public void TurnOffNotifications()
	{
		LoggingManager.Instance.debugLog("Turning Push Notifications Off...");
		GCM.Unregister();
		GCM.SetRegisteredOnServer(false);
		Player.Instance.Notifications = false;
		NotifyServerAboutNotifications(string.Empty, Player.Instance.Notifications);
	}
	
	public bool NotificationsEnabled()
	{
		if(GCM.IsRegistered())
		{
			return true;
		}

		return false;
	}
	
	/* Tells the server to start/stop sending the player push notifications */
	void NotifyServerAboutNotifications(string token = "", bool enabled = true)
	{
		LoggingManager.Instance.debugLog("Notify server about notification: " + notificationToken + " | " + enabled);
		// The server call receives a two-item list in token, enabled order.
		List<object> data = new List<object> { token, enabled };
		APIManager.Instance._monoBehavior.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.NotificationPreference, null, data));
	}
	
	private void InitAndroid()
	{
		GCM.Initialize();
		
		GCM.SetErrorCallback((string errorId) =>
		{
			LoggingManager.Instance.debugLog("Error!!! " + errorId);
		});
         
        GCM.SetRegisteredCallback((string registrationId) =>
		{
			LoggingManager.Instance.LogEvent("Registered for push notification: " + registrationId);
			LoggingManager.Instance.debugLog("Registered!!! " + registrationId);
			// This callback is the delayed result of GCM.Register; the token is stored first so
			// later calls can read it.
			notificationToken = registrationId;
			NotifyServerAboutNotifications(notificationToken);
		});
		
		GCM.SetUnregisteredCallback((string registrationId) =>
		{
			LoggingManager.Instance.debugLog("Unregistered!!! " + registrationId);
		});
		
		GCM.SetDeleteMessagesCallback((int total) =>
		{
			LoggingManager.Instance.debugLog("DeleteMessages!!! " + total);
		});	

		GCM.SetMessageCallback(NotificationReceived);
	}
	
	public void RegisterForNotifications()
	{
		LoggingManager.Instance.debugLog("Turning Push Notifications On...");
		LoggingManager.Instance.debugLog("GCM: " + GCM.IsRegistered() + ", " + GCM.IsRegisteredOnServer());
		if(Player.Instance.Notifications)
		{
			// A new registration is requested if either the local or the server-side flag is
			// missing. The server is told later, from the registered callback.
			if(!GCM.IsRegisteredOnServer() || !GCM.IsRegistered())
			{
				GCM.Register(SENDER_IDS);
				GCM.SetRegisteredOnServer(true);
				GCM.SetRegisterOnServerLifespan(604800000);
			}
			else
			{
				notificationToken = GCM.GetRegistrationId();
				NotifyServerAboutNotifications(notificationToken);
			}
		}
		else
		{
			// A disabled setting goes through TurnOffNotifications, which also sends an empty
			// token to the server.
			TurnOffNotifications();
		}
	}

	private void NotificationReceived(Dictionary<string, object> notification)
	{
		notificationReceived(notification);
	}
}
