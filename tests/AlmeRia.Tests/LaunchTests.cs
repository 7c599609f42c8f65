using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets;
using Assets.Code;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 1-3: launch, staying in sync, keeping the player's state across launches.
	public class LaunchTests
	{
		[Fact]
		public void FirstLaunchRegistersAGuestAndLoadsTheServersPrizes()
		{
			Launch.Serve(FirstLaunch);
		}

		[Fact]
		public void FirstLaunchWhereOnlyLocalPrizesRunLoadsThem()
		{
			// The server keeps only its local prizes; the check on the client's list still goes
			// through VisiblePrizes, so it needs no change for this case.
			Launch.Serve(data => data.Prizes.RemoveAll(p => !p.IsLocal), FirstLaunch);
		}

		private static void FirstLaunch(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.False(Player.Instance.IsLoggedIn());
			Game.RegisterGuest();
			// Both sides are sorted ids, so the order in which the client stores its prizes does
			// not matter, only that the two sets match exactly.
			Assert.Equal(Game.VisiblePrizes(server), PrizeManager.Instance.Prizes.Keys.OrderBy(i => i).ToArray());
			Assert.Equal(Player.Instance.RefreshToken, Game.Account(server).RefreshToken);
			// Only the start of the saved line is checked: auth token, a semicolon, refresh token
			// and another semicolon; whatever follows is left free.
			Assert.StartsWith(Player.Instance.AuthToken + ";" + Player.Instance.RefreshToken + ";", DataStorage.Instance.LoadData("UserInfo.txt", FilePath.Basic));
		}

		[Fact]
		public void BackgroundSyncAddsAndRemovesPrizes()
		{
			Launch.Serve(Sync);
		}

		private static void Sync(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// The removed prize must not be the selected one, so that dropping it cannot also
			// change the selection; ids of 0 and below are passed over.
			var gone = PrizeManager.Instance.Prizes.Keys.First(id => id != PrizeManager.Instance.CurrentlySelectedPrizeID && id > 0);
			lock (server.Sync)
			{
				// A JSON round trip with the server's own options gives a separate copy, so
				// setting its Id to 900 leaves the original untouched until RemoveAll drops it.
				var added = System.Text.Json.JsonSerializer.Deserialize<GameServer.PrizeData>(System.Text.Json.JsonSerializer.Serialize(server.Data.Prizes.First(p => p.Id == gone), GameServer.DataJson), GameServer.DataJson);
				added.Id = 900;
				server.Data.Prizes.Add(added);
				server.Data.Prizes.RemoveAll(p => p.Id == gone);
			}
			// The background thread's task list is private, so it is read by reflection; the ad
			// task's start time is kept to show later that the sync did not move it.
			var adTask = ((List<Task>)typeof(MainBackgroundThread).GetField("Tasks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MainBackgroundThread.Instance)).Single(t => t.ID == "UpdateAdPriorityTask");
			var adRefresh = adTask.StartTime;
			var token = Player.Instance.AuthToken;
			var synced = false;
			DataManager.Instance.UpdateFinished += () => synced = true;
			typeof(DataManager).GetField("_lastRefresh", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DataManager.Instance, DateTime.UtcNow.AddHours(-20)); // the day's token refresh is due
			Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow; // the minute to the next sync has passed
			Game.Until(() => synced, "the next sync");
			// A new auth token shows that the daily refresh ran as part of this sync.
			Assert.NotEqual(token, Player.Instance.AuthToken);
			Assert.True(PrizeManager.Instance.Prizes.ContainsKey(900));
			Assert.False(PrizeManager.Instance.Prizes.ContainsKey(gone));
			Assert.Equal(adRefresh, adTask.StartTime); // the hourly ad refresh is not put off by the sync
		}

		[Fact]
		public void AfterTheWatchdogRestartsTheBackgroundLoopADueSyncRunsOnce()
		{
			Launch.Serve(Restart);
		}

		private static void Restart(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			MainBackgroundThread.Instance.LastRun = DateTime.UtcNow.AddMinutes(-2); // the loop has not come round for two minutes
			Game.Frames(1); // the watchdog starts the loop again
			var syncs = 0;
			// Counting starts only after the restart frame, so any sync the restart itself set off
			// before this point is not counted.
			DataManager.Instance.UpdateFinished += () => syncs++;
			Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow;
			System.Threading.Thread.Sleep(2500); // a long frame, while the sync falls due
			Game.Until(() => syncs > 0, "the sync");
			// Runs on further after the first sync, so that a second one started by the restarted
			// loop would have time to finish and raise the count above 1.
			EngineLoop.Run(3);
			Assert.Equal(1, syncs);
		}

		[Fact]
		public void TheServersStopMessageIsShownAndLeadsToTheDownload()
		{
			Launch.Serve(Stop);
		}

		private static void Stop(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// Set under the lock, as the server reads its data on its own threads; the next sync
			// carries the message to the client.
			lock (server.Sync) server.Data.StopMessage = new GameServer.StopMessageData { Title = "NEW VERSION", Body = "Please update AlmeRia.", DirectToAppStore = true };
			Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow;
			Game.Until(() => ModalManager.Instance.GetTopModalType() == ModalTypes.VersionInvalid, "the stop message is shown");
			var stop = ModalManager.Instance.GetReferenceToModal(ModalTypes.VersionInvalid);
			// The modal's Title and Subtitle children must show the server's title and body text
			// unchanged.
			Assert.Equal(new[] { "NEW VERSION", "Please update AlmeRia." }, new[] { "Title", "Subtitle" }.Select(f => stop.transform.Find(f).GetComponent<UnityEngine.UI.Text>().text));
			stop.PositiveButtonPressed();
			// With DirectToAppStore set, the positive button opens a link ending in
			// /download.html.
			Assert.EndsWith("/download.html", EngineLoop.OpenedUrls.Last());
		}

		[Fact]
		public void NextLaunchSignsInWithTheSavedTokenAndRestoresTheSelectedPrizeAndTheWheel()
		{
			var server = new GameServer();
			server.Start(GameServer.FreePort());
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"); // a device writing 0,5 for a half
			try
			{
				var folder = Launch.NewFolder();
				// Launch.Run returns the first launch's object array: the selected prize id and
				// the wheel's rotation as four floats. Each launch loads UnityEngine afresh, so a
				// Quaternion from one load is not the same type in the next; plain ints and floats
				// pass across.
				var first = (object[])Launch.Run(FirstLaunchSwipingToAnotherPrize, server, folder);
				// The account count taken between the launches must not grow, which shows the next
				// launch signed in with the saved token rather than registering a new guest.
				var accounts = server.Data.Accounts.Count;
				Launch.Run(NextLaunch, server, folder, first[0], first[1]);
				Assert.Equal(accounts, server.Data.Accounts.Count);
			}
			finally
			{
				// Both culture settings are put back even on failure, so later tests in the
				// process do not run under de-DE.
				CultureInfo.CurrentCulture = culture;
				CultureInfo.DefaultThreadCurrentCulture = null;
				server.Stop();
			}
		}

		private static object[] FirstLaunchSwipingToAnotherPrize(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var first = PrizeManager.Instance.CurrentlySelectedPrizeID;
			var scroller = Main.Instance.PrizeScroller;
			// The mouse is placed at the drag's start before it begins; the drag then moves 500
			// pixels to the left at the same height, a swipe to the next prize.
			Input.mousePosition = new Vector3(800, 900);
			scroller.OnBeginDrag(new PointerEventData { position = new Vector2(800, 900) });
			scroller.OnDrag(new PointerEventData { position = new Vector2(300, 900) });
			scroller.OnEndDrag(new PointerEventData { position = new Vector2(300, 900) });
			Game.Until(() => PrizeManager.Instance.CurrentlySelectedPrizeID != first, "the swipe selects the next prize");
			var wheel = SpinCenterTests.OpenSpinCenter().GetComponentInChildren<SpinWheel>();
			SpinCenterTests.Drag(wheel, 0, 10, 1); // too slow to spin: the wheel only turns
			Main.Instance.BackButtonPressed();
			// The wheel compares equal to null once its object is destroyed, which happens when
			// the Spin Center closes.
			Game.Until(() => wheel == null, "the Spin Center closes, keeping the wheel's place");
			var place = Player.Instance.LastSpinLocation;
			EngineLoop.Pause(true); // the player leaves the app
			return new object[] { PrizeManager.Instance.CurrentlySelectedPrizeID, new[] { place.x, place.y, place.z, place.w } };
		}

		private static void NextLaunch(GameServer server, string folder, int selected, float[] wheel)
		{
			// Plain Start, not StartAsGuest: the saved sign-in must be enough, with no Welcome
			// modal to answer.
			Game.Start(folder, server.Port);
			Assert.True(Player.Instance.IsLoggedIn());
			Assert.Null(ModalManager.Instance.GetReferenceToModal(ModalTypes.Welcome));
			Assert.Equal(selected, PrizeManager.Instance.CurrentlySelectedPrizeID);
			Assert.Equal(Game.Account(server).UserId, Player.Instance.UserID);
			var place = Player.Instance.LastSpinLocation;
			Assert.NotEqual(0f, wheel[2]); // the wheel was turned
			// Exact float equality: the rotation saved under de-DE, where a half is written 0,5,
			// must be read back with no loss.
			Assert.Equal(wheel, new[] { place.x, place.y, place.z, place.w });
		}
	}
}
