/*
 * The single instance reads its discovery address from ServerAddress.txt when first used.
 * GetBaseURL asks that address for BaseUrl and ImageUrl, then hands on to Main.GotBaseUrl; until
 * then calls go to the bare call name, since BaseUrl starts empty. MakeAPICall encodes a Request
 * and returns an unstarted enumerator, which callers run through StartCoroutine, so
 * SetMonoBehavior must come first. RetryConnection sends a kept Request again with the same url
 * and body.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using SimpleJSON;
using UnityEngine;

namespace Assets
{
	/// <summary>
	/// Sends the game's calls to the server: POST BaseUrl + call name, the arguments as a JSON array, the tokens as headers.
	/// </summary>
	public class APIManager
	{
		public delegate void ReturnFunction(string data);

		public enum URLs
		{
			AdNetworks,
			ApplyBoost,
			AutoRegister,
			BuyNow,
			ClaimInvitesRewards,
			CollectSpinBonus,
			EndGame,
			EndMinigameEvent,
			GameCheckPayout,
			GameDailyIncrement,
			GameDailyIncrementBrickTapper,
			GetCoinStoreItems,
			GetGameData,
			GetInAppItems,
			GetPlayerOverview,
			GetRaffleDetails,
			JoinTapOff,
			LogMinigameSponsorLink,
			MinigameShare,
			MinigameStartEvent,
			NotificationPreference,
			PlayGameData,
			PlayTap,
			PrepareSpin,
			PrivateGame_CancelOrRemove,
			PrivateGame_Join,
			PrizeBuyNow,
			PrizeTaps,
			PurchaseTapsIOS,
			RefreshAuthUser,
			SetPlayerAvatar,
			shareprize,
			shareprizeconfirm,
			SlotMachineSpin,
			SpinReturn,
			StartGame,
			Startup,
			TapPrize,
			UpdateSponsorData,
			UpdateTapOff,
			VideoAd_AdColony,
			VideoAd_Chartboost,
			VideoAd_Unity,
			VideoAd_Vungle,
			PurchaseStoreItem,
			GetRecentPrizes,
			GetLeaderboard,
			GetMessages,
			GetInvites,
			GetPrivateGames,
			GetPrivateGame
		}

		/// <summary>
		/// Holds the finished url and encoded body, so a failed call can be sent again unchanged;
		/// callbackFunction is filled in only when a call with a callback fails.
		/// </summary>
		public class Request
		{
			public string url;
			public ReturnFunction callbackFunction;
			internal byte[] body;
		}

		private static APIManager _instance;

		/// <summary>
		/// Created on first use, and the constructor reads a resource file, so DataStorage must be
		/// able to load resources by then.
		/// </summary>
		public static APIManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new APIManager();
				}
				return _instance;
			}
		}

		public event ReturnFunction RegisterCallback;

		public string BaseUrl = string.Empty;
		public string ImageURL = string.Empty;
		public string _firstCall;
		public MonoBehaviour _monoBehavior;

		private APIManager()
		{
			_firstCall = DataStorage.Instance.LoadResourceFile("ServerAddress.txt").Trim();
		}

		public void SetMonoBehavior(MonoBehaviour monoBehavior, MonoBehaviour main)
		{
			_monoBehavior = monoBehavior;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return _monoBehavior.StartCoroutine(routine);
		}

		//the arguments are encoded now: callers may clear their lists once the call is made
		public IEnumerator MakeAPICall(URLs url, ReturnFunction callback = null, List<object> arguments = null)
		{
			// Nothing is sent until the caller runs the returned enumerator as a coroutine.
			return Send(GetRequestByUrl(url, arguments), callback);
		}

		public Request GetRequestByUrl(URLs url, List<object> arguments = null)
		{
			// A Dictionary<int, Prize> argument becomes a map of id to Version; for example, id 7
			// with Version 3 serialises as {"7":3}. Other arguments are serialised as they are,
			// and null arguments give "[]".
			var values = (arguments ?? new List<object>()).Select(a => a is Dictionary<int, Prize> ? ((Dictionary<int, Prize>)a).ToDictionary(p => p.Key, p => p.Value.Version) : a);
			// The enum name is appended to BaseUrl, so a BaseUrl of "B/" with GetMessages gives
			// "B/GetMessages".
			return new Request { url = BaseUrl + url, body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(values)) };
		}

		public IEnumerator RetryConnection(Request request, ReturnFunction callback, int retries)
		{
			return Send(request, callback);
		}

		//a failed request (no answer or an error status) goes to the connection error modal, which sends it again or calls back empty
		private IEnumerator Send(Request request, ReturnFunction callback)
		{
			// Tokens are read when the request is sent, not when it is built, so a resent request
			// carries the current tokens, and empty tokens add no header.
			var headers = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(Player.Instance.AuthToken))
			{
				headers.Add("X-Auth-Token", Player.Instance.AuthToken);
			}
			if (!string.IsNullOrEmpty(Player.Instance.RefreshToken))
			{
				headers.Add("X-Refresh-Token", Player.Instance.RefreshToken);
			}

			WWW www = new WWW(request.url, request.body, headers);
			yield return www;

			if (www.error != null)
			{
				LoggingManager.Instance.logError("Call failed: " + request.url + " | Error: " + www.error);
				// Without a callback, a failure is only logged and the call is dropped.
				if (callback != null)
				{
					request.callbackFunction = callback;
					ModalManager.Instance.SpawnConnectionError(request, callback);
				}
				yield break;
			}

			if (callback != null)
			{
				callback(www.text);
			}
		}

		/// <summary>
		/// Needs SetMonoBehavior first, because StartCoroutine runs on _monoBehavior; the discovery
		/// request carries no body.
		/// </summary>
		public void GetBaseURL(string data)
		{
			StartCoroutine(Send(new Request { url = _firstCall }, SetBaseURL));
		}

		private void SetBaseURL(string data)
		{
			// An empty answer leaves BaseUrl as it was and does not tell Main.
			if (string.IsNullOrEmpty(data))
			{
				return;
			}

			JSONNode json = JSON.Parse(data);
			BaseUrl = (string)json["BaseUrl"];
			ImageURL = (string)json["ImageUrl"];
			Main.Instance.GotBaseUrl();
		}

		/// <summary>
		/// Built apart from Send, so image requests carry no token headers and never reach the
		/// connection error modal.
		/// </summary>
		public HTTP.Request GetImageRequest(string url)
		{
			return new HTTP.Request("GET", url);
		}

		public string GetPort(string value)
		{
			return NetPoll.PollPort(value);
		}

		public IEnumerator GetZipCode(object data)
		{
			yield break;
		}
	}
}
