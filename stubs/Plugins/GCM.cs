// Stand-in for the unity-gcm push plug-in (global GCM, Google Cloud Messaging): registration is kept in memory and
// answered at once through the registered callback with a new registration id; "registered on the game's server"
// lasts the lifespan set. DeliverMessage exists only for tests: it hands a push message to the message callback as
// the device would.
using System;
using System.Collections.Generic;

public static class GCM
{
	private static string _registrationId = string.Empty;
	private static DateTime? _registeredOnServer;
	private static long _lifespanMs = 604800000;
	private static Action<string> _registered, _unregistered, _error;
	private static Action<int> _deleteMessages;
	private static Action<Dictionary<string, object>> _message;

	public static void Initialize() { }

	public static void Register(params string[] senderIds)
	{
		if (senderIds.Length == 0)
		{
			Call(_error, "INVALID_SENDER");
			return;
		}
		if (_registrationId.Length == 0) _registrationId = Guid.NewGuid().ToString("N");
		Call(_registered, _registrationId);
	}

	public static void Unregister()
	{
		var old = _registrationId;
		_registrationId = string.Empty;
		if (old.Length > 0) Call(_unregistered, old);
	}

	public static bool IsRegistered() { return _registrationId.Length > 0; }

	public static string GetRegistrationId() { return _registrationId; }

	public static bool IsRegisteredOnServer() { return _registeredOnServer.HasValue && DateTime.UtcNow < _registeredOnServer.Value.AddMilliseconds(_lifespanMs); }

	public static void SetRegisteredOnServer(bool registered) { _registeredOnServer = registered ? DateTime.UtcNow : (DateTime?)null; }

	public static void SetRegisterOnServerLifespan(long lifespanMs) { _lifespanMs = lifespanMs; }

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
