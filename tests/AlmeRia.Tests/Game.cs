using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace AlmeRia.Tests
{
	// Drives one launch of the game (inside Launch.Run): the host's start, frames, and what a touch reaches.
	public static class Game
	{
		// Starts the app on the folder as the host does and runs frames until the loading screen is closed.
		public static void Start(string folder, int port)
		{
			EngineLoop.RealFrameSeconds = 0.002f;
			Host.Program.Start(folder, port);
			Until(() => Main.Instance != null && Main.Instance.LoadingScreen == null, "the loading screen closes");
		}

		// Starts the app and signs in a new guest, as a first launch does.
		public static void StartAsGuest(string folder, int port)
		{
			Start(folder, port);
			RegisterGuest();
		}

		// Answers yes on the Welcome modal and runs until the new guest's first sync is done.
		public static void RegisterGuest()
		{
			var synced = false;
			// Subscribed before the button is pressed, so a sync that ends during that call is
			// still seen.
			DataManager.Instance.UpdateFinished += () => synced = true;
			ModalManager.Instance.GetReferenceToModal(ModalTypes.Welcome).PositiveButtonPressed();
			Until(() => synced && Player.Instance.IsLoggedIn(), "the guest is signed in and synced");
		}

		// A finger put down and lifted in one place on a button that also scrolls its list (DragClickHelper).
		public static void Touch(Assets.Code.Utilities.DragClickHelper button)
		{
			var finger = new UnityEngine.EventSystems.PointerEventData { position = new Vector2(500, 500) };
			Input.mousePosition = finger.position;
			button.OnBeginDrag(finger);
			button.OnEndDrag(finger);
		}

		/// <summary>
		/// Fails the test, naming what was awaited, when done is still false after the given
		/// seconds.
		/// </summary>
		public static void Until(Func<bool> done, string what, float seconds = 60f)
		{
			Assert.True(EngineLoop.RunUntil(done, seconds), "timed out waiting until " + what);
		}

		public static void Frames(int count)
		{
			for (var i = 0; i < count; i++) EngineLoop.Frame();
		}

		public static GameServer.Account Account(GameServer server)
		{
			// Read under the server's lock, as it changes Data while answering the game. Accounts
			// are keyed by auth token, so this throws before the game has signed in.
			lock (server.Sync) return server.Data.Accounts[Player.Instance.AuthToken];
		}

		public static int[] VisiblePrizes(GameServer server)
		{
			var account = Account(server);
			// Sorted, so it can be compared with the game's prize ids in any order.
			lock (server.Sync) return server.Data.Prizes.Where(p => server.Visible(p, account)).Select(p => p.Id).OrderBy(i => i).ToArray();
		}
	}
}
