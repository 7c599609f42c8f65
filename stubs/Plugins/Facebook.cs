// Stand-in for the Facebook SDK for Unity 6.x (global FB and FBResult; namespace Facebook): a sign-in stand-in with
// one local user, the account of the machine's user. Init, Login, API and Feed answer at once through their callbacks
// (the game calls them on the main thread and tolerates the answer arriving during the call).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Facebook;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult
{
	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	private static readonly string UserId = new Random().NextInt64(100000000000000, 1000000000000000).ToString();
	private static readonly Dictionary<string, string> User = new Dictionary<string, string>
	{
		{ "id", UserId }, { "name", Environment.UserName }, { "email", Environment.UserName + "@localhost" }
	};
	private static int _posts;

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		IsLoggedIn = true;
		Answer(callback, new FBResult(JsonSerializer.Serialize(new Dictionary<string, object>
		{
			{ "is_logged_in", true }, { "user_id", UserId }, { "access_token", Guid.NewGuid().ToString("N") }
		})));
	}

	// Graph requests for the signed-in user: "me" or "/me", with "?fields=a,b" picking the fields (default id,name).
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		var parts = query.TrimStart('/').Split('?');
		if (!IsLoggedIn || parts[0] != "me" || method != HttpMethod.GET)
		{
			Answer(callback, new FBResult(null, IsLoggedIn ? "Unsupported request: " + query : "No user is signed in."));
			return;
		}
		var fieldList = parts.Length > 1 ? parts[1].Split('&').FirstOrDefault(p => p.StartsWith("fields=")) : null;
		var fields = fieldList == null ? new[] { "id", "name" } : fieldList.Substring(7).Split(',');
		Answer(callback, new FBResult(JsonSerializer.Serialize(fields.Distinct().Where(User.ContainsKey).ToDictionary(f => f, f => User[f]))));
	}

	// Posts to the user's feed; the answer holds the new post's id.
	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		_posts++;
		Answer(callback, new FBResult(JsonSerializer.Serialize(new Dictionary<string, string> { { "id", UserId + "_" + _posts } })));
	}

	private static void Answer(FacebookDelegate callback, FBResult result)
	{
		if (callback != null) callback(result);
	}
}
