/*
 * Checks push registration and the screen that a pushed message asks for. Launch.Serve runs each
 * given step in turn against one game server and one data folder, so a later step sees the
 * accounts and files an earlier one left. The server's account fields are read under server.Sync.
 * Game.Until polls for those values because the app sends its token and preference over later
 * frames. A message carrying an AppState entry is kept in Persistent/AppState.txt until a resume
 * or the next start opens that screen and deletes the file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 31-32: push registration and preference, and the screen a received notification asks for.
	public class NotificationTests
	{
		[Fact]
		public void TheRegistrationTokenReachesTheServerAndTurningOffTellsIt()
		{
			Launch.Serve(Register, SendToken);
		}

		private static void Register(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.True(GCM.IsRegistered());
			// The manager's cached token has to equal GCM's registration id, because SendToken
			// then waits for that same value to appear on the server.
			Assert.Equal(GCM.GetRegistrationId(), PushNotificationManager.Instance.notificationToken);
		}

		private static void SendToken(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			var account = Game.Account(server);
			// The preference and the token reach the server after the start, so this waits for
			// both rather than asserting once.
			Game.Until(() => { lock (server.Sync) return account.NotificationsOn && account.NotificationToken == GCM.GetRegistrationId(); }, "the server has the token");
			PushNotificationManager.Instance.TurnOffNotifications();
			// Turning off is expected to clear the server's token to an empty string and flip the
			// flag, and the next assert checks that GCM is unregistered too.
			Game.Until(() => { lock (server.Sync) return !account.NotificationsOn && account.NotificationToken == ""; }, "the server knows notifications are off");
			Assert.False(GCM.IsRegistered());
		}

		[Fact]
		public void NotificationsOffAtStartAndThenTurnedOnSendTheToken()
		{
			Launch.Serve(OffBeforeSignIn, TurnOn);
		}

		// turned off before the guest signs in, which saves the preference
		private static void OffBeforeSignIn(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			// The call comes before RegisterGuest, so the off preference is already stored when
			// the account is created.
			PushNotificationManager.Instance.TurnOffNotifications();
			Game.RegisterGuest();
		}

		private static void TurnOn(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			var account = Game.Account(server);
			// On the second launch the server's token is already empty, which shows the saved off
			// preference went up with the sign-in.
			Game.Until(() => { lock (server.Sync) return account.NotificationToken == ""; }, "the server knows notifications are off");
			// Setting the player's preference alone must be enough to register with GCM and send
			// the new token.
			Player.Instance.Notifications = true;
			Game.Until(() => { lock (server.Sync) return account.NotificationsOn && account.NotificationToken == GCM.GetRegistrationId(); }, "the server has the token");
			Assert.Equal(GCM.GetRegistrationId(), PushNotificationManager.Instance.notificationToken);
		}

		/// <summary>
		/// A saved app state exists only as this file, so its presence means a screen request is
		/// still pending.
		/// </summary>
		private static bool AppStateSaved(string folder) { return File.Exists(Path.Combine(folder, "Persistent", "AppState.txt")); }

		private static void Resume()
		{
			// Resume unpauses and runs one frame, and the asserts after it expect the pending
			// screen to be open within that frame.
			EngineLoop.Pause(false);
			Game.Frames(1);
		}

		[Fact]
		public void ANotificationNamingAScreenOpensItOnTheNextResumeOrStart()
		{
			Launch.Serve(OpenOnResume, OpenOnStart);
		}

		private static void OpenOnResume(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			EngineLoop.Pause(true);
			// While the engine is paused the message is only saved, and opening the screen waits
			// for the resume.
			GCM.DeliverMessage(new Dictionary<string, object> { { "AppState", "StateRaffleCenter" } });
			Assert.True(AppStateSaved(folder));
			Resume();
			Assert.True(ModalManager.Instance.ModalExistsOnScreen(ModalTypes.RaffleCenter));
			Assert.False(AppStateSaved(folder));
			// Delivered last so the saved request carries over into the OpenOnStart launch.
			GCM.DeliverMessage(new Dictionary<string, object> { { "AppState", "StateLeaderBoard" } });
		}

		private static void OpenOnStart(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			// The leaderboard request left by the previous launch opened TopTapperPage at start
			// and its file was consumed.
			Assert.True(TopTapperPage.Instance != null);
			Assert.False(AppStateSaved(folder));
		}

		[Fact]
		public void AnAppStateThatIsAResetDeletesTheSavedOne()
		{
			Launch.Serve(Reset);
		}

		private static void Reset(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			GCM.DeliverMessage(new Dictionary<string, object> { { "AppState", "StateRedirectPrize" }, { "Value", "105" } });
			Assert.True(AppStateSaved(folder)); // a 0 in the value is no reset
			GCM.DeliverMessage(new Dictionary<string, object> { { "AppState", "StateRaffleCenter" } });
			Assert.True(AppStateSaved(folder));
			// StateNormal acts as a reset: it deletes the saved request instead of replacing it.
			GCM.DeliverMessage(new Dictionary<string, object> { { "AppState", "StateNormal" } });
			Assert.False(AppStateSaved(folder));
			EngineLoop.Pause(true);
			Resume();
			// After the reset a resume opens nothing, so the earlier raffle request is truly gone.
			Assert.False(ModalManager.Instance.ModalExistsOnScreen(ModalTypes.RaffleCenter));
		}
	}
}
