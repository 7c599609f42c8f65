// Stand-in for the unity-gcm push plug-in (global GCM, Google Cloud Messaging): registration is answered at once
// through the registered callback with a new registration id; "registered on the game's server" lasts the lifespan
// set. Both are kept across launches in GCM.txt under persistentDataPath, as the plug-in keeps them in the app's
// preferences. DeliverMessage exists only for tests: it hands a push message to the message callback as the device would.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GCM
{
	private static string _registrationId = string.Empty;
	private static DateTime? _registeredOnServer;
	private static long _lifespanMs = 604800000;
	private static Action<string> _registered, _unregistered, _error;
	private static Action<int> _deleteMessages;
	private static Action<Dictionary<string, object>> _message;

	private static string Saved { get { return Path.Combine(Application.persistentDataPath, "GCM.txt"); } }

	static GCM()
	{
		if (!File.Exists(Saved)) return;
		var lines = File.ReadAllLines(Saved);
		_registrationId = lines[0];
		_registeredOnServer = lines[1].Length > 0 ? new DateTime(long.Parse(lines[1]), DateTimeKind.Utc) : (DateTime?)null;
		_lifespanMs = long.Parse(lines[2]);
	}

	private static void Save()
	{
		File.WriteAllLines(Saved, new[] { _registrationId, _registeredOnServer.HasValue ? _registeredOnServer.Value.Ticks.ToString() : "", _lifespanMs.ToString() });
	}

	public static void Initialize() { }

	public static void Register(params string[] senderIds)
	{
		if (senderIds.Length == 0)
		{
			Call(_error, "INVALID_SENDER");
			return;
		}
		if (_registrationId.Length == 0) _registrationId = Guid.NewGuid().ToString("N");
		Save();
		Call(_registered, _registrationId);
	}

	public static void Unregister()
	{
		var old = _registrationId;
		_registrationId = string.Empty;
		Save();
		if (old.Length > 0) Call(_unregistered, old);
	}

	public static bool IsRegistered() { return _registrationId.Length > 0; }

	public static string GetRegistrationId() { return _registrationId; }

	public static bool IsRegisteredOnServer() { return _registeredOnServer.HasValue && DateTime.UtcNow < _registeredOnServer.Value.AddMilliseconds(_lifespanMs); }

	public static void SetRegisteredOnServer(bool registered)
	{
		_registeredOnServer = registered ? DateTime.UtcNow : (DateTime?)null;
		Save();
	}

	public static void SetRegisterOnServerLifespan(long lifespanMs)
	{
		_lifespanMs = lifespanMs;
		Save();
	}

	public static void SetRegisteredCallback(Action<string> callback) { _registered = callback; }

	public static void SetUnregisteredCallback(Action<string> callback) { _unregistered = callback; }

	public static void SetErrorCallback(Action<string> callback) { _error = callback; }

	// Called when the push service dropped pending messages; that does not happen here.
	public static void SetDeleteMessagesCallback(Action<int> callback) { _deleteMessages = callback; }

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { _message = callback; }

	// Only tests call this.
	public static void DeliverMessage(Dictionary<string, object> message) { Call(_message, message); }

	private static void Call<T>(Action<T> callback, T value)
	{
		if (callback != null) callback(value);
	}
}
