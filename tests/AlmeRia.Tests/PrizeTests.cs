/*
 * Drives the game's prize page against a local GameServer. Each [Fact] hands Launch.Serve one or
 * two step methods, sometimes after a lambda that edits the server's data, and each step gets the
 * server and a save folder. Steps start the game, act through its singletons and compare client
 * state with the server's records, which are read and staged under lock on server.Sync. The
 * helpers Swipe, Tap and Sync each end by waiting for their effect, so the asserts after them see
 * settled state. Where a Fact passes two steps, the second starts the game again from its folder,
 * as a later launch.
 */
using System;
using System.Linq;
using System.Net.Http;
using Assets.Code;
using Assets.Code.Modals;
using Assets.Code.Scroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 4-8: browse prizes, tap to win, Tap-Off, prize details and sponsor, boosts; then the tap rules they rest on.
	public class PrizeTests
	{
		// A finger dragged across the prize page, left to right when rightwards.
		private static void Swipe(bool rightwards)
		{
			var scroller = Main.Instance.PrizeScroller;
			// Kept so the closing wait can tell that the swipe moved the selection to another
			// prize.
			var selected = PrizeManager.Instance.CurrentlySelectedPrizeID;
			var drag = new PointerEventData();
			// Five pointer positions 150 apart at height 900: rightwards runs 300, 450, 600, 750,
			// 900 and leftwards the reverse. The first opens the drag and each later one moves it,
			// with a frame between so the scroller sees motion over time.
			for (var i = 0; i <= 4; i++)
			{
				drag.position = new Vector2(rightwards ? 300 + i * 150 : 900 - i * 150, 900);
				// The mouse position is kept equal to the event's, so code that reads either one
				// sees the same finger.
				Input.mousePosition = drag.position;
				if (i == 0) scroller.OnBeginDrag(drag); else scroller.OnDrag(drag);
				Game.Frames(1);
			}
			scroller.OnEndDrag(drag);
			// A swipe that leaves the same prize selected, or leaves the scroller not accepting
			// taps, fails here with the given message.
			Game.Until(() => PrizeManager.Instance.CurrentlySelectedPrizeID != selected && Scroller.CanTap(), "the swipe selects another prize");
		}

		// The TAP button, once the player has closed any tutorial over it.
		private static void Tap(bool spends = true)
		{
			Modal tutorial;
			while ((tutorial = ModalManager.Instance.GetReferenceToModal(ModalTypes.Tutorials)) != null) tutorial.CloseButtonPressed();
			var taps = Player.Instance.Taps;
			TapButtonController.Instance.PlayerTapped();
			// With spends false the helper does not wait. This is for taps that should be refused
			// or that open a modal instead of spending, such as joining a tap-off or tapping
			// during a cooldown.
			if (spends) Game.Until(() => Player.Instance.Taps < taps, "the tap is counted");
		}

		// The update the background timer runs.
		private static void Sync()
		{
			var synced = false;
			// The handler is hooked before CheckForUpdate so an update that finishes at once is
			// still seen. It is unhooked afterwards so repeated calls do not leave handlers
			// behind.
			DataManager.UpdateFinishedReturn done = () => synced = true;
			DataManager.Instance.UpdateFinished += done;
			DataManager.Instance.CheckForUpdate();
			Game.Until(() => synced, "the update finishes");
			DataManager.Instance.UpdateFinished -= done;
		}

		private static GameServer.PrizeData ServerPrize(GameServer server, int id)
		{
			// Returns null when the server no longer has the prize, as after RemovedPrize takes it
			// out; callers that dereference the result expect the prize to be present.
			lock (server.Sync) return server.Data.Prizes.FirstOrDefault(p => p.Id == id);
		}

		private static int TapsOnServer(GameServer server, int prizeId)
		{
			var user = Game.Account(server).UserId;
			// The nested lock in ServerPrize is on the same object, and Monitor locks are
			// re-entrant, so this does not block. It counts only this account's entries in the
			// prize's tap log.
			lock (server.Sync) return ServerPrize(server, prizeId).TapLog.Count(t => t.UserId == user);
		}

		private static string Text(ModalTypes type, string field = "Subtitle")
		{
			// Reads the Text of a named child on the modal of that type; it throws if the modal or
			// the child is absent, which fails the test.
			return ModalManager.Instance.GetReferenceToModal(type).transform.Find(field).GetComponent<Text>().text;
		}

		[Fact]
		public void SwipingShowsTheNextPrizeCard() { Launch.Serve(Browse); }

		private static void Browse(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// Two swipes right from the first card land on a prize the server lists as ended,
			// which is checked just below.
			Swipe(true);
			Swipe(true);
			var control = Main.Instance.PrizeScroller.GetComponent<PrizeControl>();
			var ended = ServerPrize(server, PrizeManager.Instance.CurrentlySelectedPrizeID);
			Assert.Equal(GameServer.PrizeStatus.Ended, ended.Status);
			// The image arrives later, so the wait is for the texture to differ from the
			// placeholder.
			Game.Until(() => control.ProductImage.texture != ImageManager.Instance.DefaultTexture, "the prize's image is shown");
			Assert.Equal(ended.WinnerDisplayName, control.WinnerName.text);
			var scroller = Main.Instance.PrizeScroller;
			// The scroller has two background objects; the active one is the one on screen.
			var background = (scroller.Background1.activeSelf ? scroller.Background1 : scroller.Background2).GetComponent<RawImage>();
			Assert.NotEqual(BackgroundManager.Instance.DefaultBackground, background.texture);
		}

		[Fact]
		public void TappingSpendsTapsAndTheWinningTapWins() { Launch.Serve(TapToWin); }

		private static void TapToWin(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var prize = PrizeManager.Instance.GetCurrentPrize();
			// Staged so the next tap is number TapsRequired - 1, which carries the milestone, and
			// the one after is the last. With TapsRequired 100, the count is set to 98, the first
			// tap is 99 and the second, tap 100, wins.
			lock (server.Sync)
			{
				ServerPrize(server, prize.Id).TapCount = prize.TapsRequired - 2;
				ServerPrize(server, prize.Id).Milestones.Add(new GameServer.Milestone { MilestoneTapNumber = prize.TapsRequired - 1, CoinsAwarded = 40, SpinsAwarded = 1, BoostAwarded = 1 });
			}
			var meter = TapButtonController.Instance.fillbarController;
			Tap();
			// The five named fields on the milestone modal, in order. The boost award of 1 shows
			// as FAST TAP, and taps and tickets show +0.
			Assert.Equal(new[] { "+40", "+1", "+0", "+0", "FAST TAP" }, new[] { "Coins", "Spins", "Taps", "Tickets", "Boost" }.Select(f => Text(ModalTypes.MilestoneWon, f)));
			// After the milestone, the client's taps must match the server's account.
			Assert.Equal(Game.Account(server).Taps, Player.Instance.Taps);
			Assert.Equal(prize.TapsRequired - 1, prize.LastTapPosition);
			Game.Until(() => meter.BarFillImage.fillAmount > 0.9f, "the tap meter fills up to the tap");
			var said = "You were TAP " + UtilityFunctions.AddCommas(prize.TapsRequired - 1) + " out of " + UtilityFunctions.AddCommas(prize.TapsRequired);
			Game.Until(() => meter.TapPosition.text == said, "the tap meter says which tap it was");
			// The second tap must wait out the cooldown, or it would be refused as in TapRules.
			Game.Until(() => prize.GetTapTime() == 0, "the tap button cools down");
			Tap();
			Assert.Equal(PrizeStatus.Ended, prize.Status);
			Assert.Equal(ModalTypes.PrizeWon, ModalManager.Instance.GetTopModalType());
			Assert.Equal(Player.Instance.DisplayName, TapButtonController.Instance.WinnerName.text);
			Assert.Equal(Game.Account(server).UserId, ServerPrize(server, prize.Id).WinnerUserId);
		}

		[Fact]
		public void JoiningATapOffFollowsItUntilItStarts() { Launch.Serve(TapOff, TapOffAfterRetry); }

		// Another player's app: a new guest who joins the tap-off.
		private static void OtherPlayerJoins(GameServer server)
		{
			// A plain HttpClient stands in for another device. It registers a new account, sends
			// its AccessToken as X-Auth-Token and joins; both requests carry an empty JSON array
			// as body.
			using (var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + server.Port + "/api/") })
			{
				var tokens = SimpleJSON.JSON.Parse(http.PostAsync("AutoRegister", new StringContent("[]")).Result.Content.ReadAsStringAsync().Result);
				http.DefaultRequestHeaders.Add("X-Auth-Token", (string)tokens["AccessToken"]);
				http.PostAsync("JoinTapOff", new StringContent("[]")).Wait();
			}
		}

		// Starts a new guest and joins the tap-off offer, one swipe from the first prize (its saved file gone first, if asked).
		private static Prize JoinTheOffer(GameServer server, string folder, bool withoutItsFile = false)
		{
			Game.StartAsGuest(folder, server.Port);
			Swipe(true);
			var offer = PrizeManager.Instance.GetCurrentPrize();
			// The offer card carries Id -100 until the player joins; the wait further down wants
			// it to take the tap-off's own id.
			Assert.Equal(-100, offer.Id);
			if (withoutItsFile) DataStorage.Instance.DeleteDataFile(offer.GetFileName());
			// Tap(false) is used because tapping the offer opens the TapOffJoin modal instead of
			// spending a tap.
			Tap(false);
			ModalManager.Instance.GetReferenceToModal(ModalTypes.TapOffJoin).PositiveButtonPressed();
			Game.Until(() => offer.Id != -100, "the offer becomes the player's tap-off");
			return offer;
		}

		// A tap-off whose saved file is gone is still joined and followed by its ping.
		[Fact]
		public void ATapOffWhoseSavedFileIsGoneIsStillFollowed() { Launch.Serve(TapOffWithoutItsFile); }

		private static void TapOffWithoutItsFile(GameServer server, string folder)
		{
			var offer = JoinTheOffer(server, folder, true);
			// Three more accounts join through the API. The client learns that the tap-off has
			// started only from its ping, hence the wait.
			for (var i = 0; i < 3; i++) OtherPlayerJoins(server);
			Game.Until(() => offer.Status == PrizeStatus.Running, "the ping finds the tap-off running", 30);
		}

		private static void TapOff(GameServer server, string folder)
		{
			var offer = JoinTheOffer(server, folder);
			var game = ServerPrize(server, offer.Id);
			Assert.Equal(offer.Id, PrizeManager.Instance.CurrentlySelectedPrizeID);
			// The tap-off is still queued while the player is its only member.
			Assert.Equal(PrizeStatus.Queued, offer.Status);
			// After joining, the client's coins must match the server's account.
			Assert.Equal(Game.Account(server).Coins, Player.Instance.Coins);
			var names = Main.Instance.PrizeScroller.GetComponent<TapOffAvatarController>().AvatarNames;
			// The player's own name fills the first avatar slot.
			Assert.Equal(Player.Instance.DisplayName, names[0].text);

			for (var i = 0; i < 3; i++) OtherPlayerJoins(server);
			Game.Until(() => offer.Status == PrizeStatus.Running, "the ping finds the tap-off running", 30);
			// Once the tap-off is running, the avatar names must match the server's players in the
			// server's order.
			Assert.Equal(game.TapoffPlayers.Select(p => p.DisplayName), names.Select(n => n.text));
			var countDown = TapButtonController.Instance.TapOffCountDown.gameObject;
			Assert.True(countDown.activeSelf);
			// The tap-off countdown shows only while the tap-off card is selected: it is hidden
			// after swiping away and shown again after swiping back.
			Swipe(true);
			Assert.False(countDown.activeSelf);
			Swipe(false);
			Assert.True(countDown.activeSelf);
			EngineLoop.Pause(true); // the player leaves the app on the tap-off
		}

		// The next launch fails to reach the server; its retry rebuilds the page, which shows the tap-off's players at once.
		private static void TapOffAfterRetry(GameServer server, string folder)
		{
			// Failing makes the server fail requests, so the launch shows ConnectionFailed. It is
			// cleared before RunRequest so the retry succeeds.
			server.Failing = true;
			Host.Program.Start(folder, server.Port);
			Game.Until(() => ModalManager.Instance.GetTopModalType() == ModalTypes.ConnectionFailed, "the connection error shows");
			server.Failing = false;
			ModalManager.Instance.GetReferenceToModal(ModalTypes.ConnectionFailed).GetComponent<ConnectionFailed>().RunRequest();
			Game.Frames(2); // the page is rebuilt at the end of a frame and starts in the next
			// The server record of whichever prize is selected after the rebuild supplies the
			// expected player names.
			var game = ServerPrize(server, PrizeManager.Instance.CurrentlySelectedPrizeID);
			var names = Main.Instance.PrizeScroller.GetComponent<TapOffAvatarController>().AvatarNames;
			Assert.Equal(game.TapoffPlayers.Select(p => p.DisplayName), names.Select(n => n.text));
		}

		[Fact]
		public void PrizeDetailsShowTappersBuyNowAndSponsor() { Launch.Serve(Details); }

		private static void Details(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var prize = PrizeManager.Instance.GetCurrentPrize();
			// A tap first, so the player shows up among the recent tappers in the details.
			Tap();
			var control = Main.Instance.PrizeScroller.GetComponent<PrizeControl>();
			Game.Touch(control.MilestoneDragHelper);
			// The milestone touch area opens MilestoneCenter; all modals are cleared before the
			// prize area is touched.
			Assert.Equal(ModalTypes.MilestoneCenter, ModalManager.Instance.GetTopModalType());
			ModalManager.Instance.RemoveAllModals();
			Game.Touch(control.PrizeDragHelper);
			var details = ModalManager.Instance.GetReferenceToModal(ModalTypes.PrizeDescription);
			Assert.Equal(prize.Title, details.GetComponent<PrizeDescrptionModal>().prizeTitle.text);
			// One opening of the details counts once.
			Assert.Equal(1, prize.TimesPrizeDetailsViewed);
			Game.Until(() => details.GetComponentsInChildren<RecentTapperScrollerItem>().Any(t => t.DisplayName.text == Player.Instance.DisplayName), "the player is listed as a recent tapper");

			// Panels are told apart by Pos: 0 holds the Buy Now control and 1 holds the phone
			// control.
			var panels = details.GetComponentsInChildren<PrizeDetailsInfoScrollerItem>();
			var coins = Player.Instance.Coins;
			Game.Touch(panels.First(p => p.Pos == 0).GetComponentInChildren<PrizeDetailsPrefab>().BuyNowDrag);
			Game.Touch(panels.First(p => p.Pos == 1).GetComponentInChildren<PrizeDetailsPrefab>().PhoneDrag);
			Game.Until(() => EngineLoop.OpenedUrls.Contains(prize.BuyNowUrl), "Buy Now opens the prize's page");
			Assert.Contains("tel://" + prize.TelephoneNumber, EngineLoop.OpenedUrls);
			// The touches raise coins on the client first; the server's account must agree once it
			// has recorded both clicks.
			Assert.True(coins < Player.Instance.Coins);
			Game.Until(() => ServerPrize(server, prize.Id).BuyNowClicks == 1 && ServerPrize(server, prize.Id).SponsorClicks.ContainsKey(4), "the server hears of both");
			Assert.Equal(Game.Account(server).Coins, Player.Instance.Coins);
		}

		[Fact]
		public void ConfirmedAutoTapBoostTapsUntilItEnds() { Launch.Serve(AutoTap); }

		private static void AutoTap(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// The account gets one boost of id 2, lasting 0.06 minutes (3.6 seconds), and Sync
			// brings that to the client.
			lock (server.Sync)
			{
				Game.Account(server).BoostCounts[2] = 1;
				server.Data.Boosts.First(b => b.Id == 2).DurationMinutes = 0.06f;
			}
			Sync();
			var prize = PrizeManager.Instance.GetCurrentPrize();
			Main.Instance.PrizeScroller.GetComponent<BoostButtonController>().displayBoostModal();
			var store = ModalManager.Instance.GetReferenceToModal(ModalTypes.AvatarBoostModal);
			// Two frames pass so the store's boost items exist before one is used.
			Game.Frames(2);
			store.GetComponentsInChildren<BoostScrollerItem>().First(b => b.ID == 2).UseMe(null);
			ModalManager.Instance.GetReferenceToModal(ModalTypes.YesNoModal).PositiveButtonPressed();
			Game.Until(() => prize.BoostActive, "the boost is on");
			// Once confirmed, the boost is used up on both sides.
			Assert.Equal(0, BoostManager.Instance.getBoost(2).Count);
			Assert.Equal(0, Game.Account(server).BoostCounts[2]);
			Game.Until(() => !prize.BoostActive, "the boost ends");
			var taps = TapsOnServer(server, prize.Id);
			// At least two auto taps must reach the server while the boost ran.
			Assert.True(taps >= 2, taps + " auto taps");
			// Two more seconds with no new taps show that the auto tapping stopped with the boost.
			EngineLoop.Run(2f);
			Assert.Equal(taps, TapsOnServer(server, prize.Id));
			Assert.Equal(Game.Account(server).Taps, Player.Instance.Taps);
		}

		[Fact]
		public void TapsAreRefusedDuringTheCooldownAndWhenNoneAreLeft() { Launch.Serve(TapRules); }

		private static void TapRules(GameServer server, string folder)
		{
			// Two starting taps and a 3000 ms cooldown. The first tap spends one (2 to 1), the
			// next one at once is refused, and after the cooldown the third spends the last (1 to
			// 0).
			lock (server.Sync) server.Data.Settings.First(s => s.name == "starting_taps").value = 2;
			Game.StartAsGuest(folder, server.Port);
			var prize = PrizeManager.Instance.GetCurrentPrize();
			lock (server.Sync) ServerPrize(server, prize.Id).TapCooldownMs = 3000;
			Tap();
			Tap(false);
			Game.Until(() => prize.GetTapTime() == 0, "the tap button cools down");
			Tap();
			Assert.Equal(2, TapsOnServer(server, prize.Id));
			// The refused tap showed no one-line error.
			Assert.False(ModalManager.Instance.ModalExistsOnScreen(ModalTypes.ErrorOneLine));
			Assert.Equal(0, Player.Instance.Taps);

			Tap(false);
			// Out of taps, a tap opens a Tutorials modal. Tap closes only the tutorials present
			// before it taps, so this one stays.
			Assert.Equal(ModalTypes.Tutorials, ModalManager.Instance.GetTopModalType());
			Assert.StartsWith("You're out of TAPS", ModalManager.Instance.GetReferenceToModal(ModalTypes.Tutorials).GetComponent<TextTyper>().TextToType.text);
			// Thirty frames later the server still has two taps from the player, so the refused
			// tap sent nothing.
			Game.Frames(30);
			Assert.Equal(2, TapsOnServer(server, prize.Id));
		}

		[Fact]
		public void APrizeWithoutBuyNowShowsNoBuyNowButtonInItsDetails() { Launch.Serve(data => data.Prizes.ForEach(p => p.BuynowUrl = string.Empty), NoBuyNow); }

		private static void NoBuyNow(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Game.Touch(Main.Instance.PrizeScroller.GetComponent<PrizeControl>().PrizeDragHelper);
			var details = ModalManager.Instance.GetReferenceToModal(ModalTypes.PrizeDescription);
			Game.Until(() => details.GetComponentsInChildren<PrizeDetailsInfoScrollerItem>().Any(p => p.Pos == 0), "the description is shown");
			// One frame more after the panel appears, before its children are read.
			Game.Frames(1);
			var description = details.GetComponentsInChildren<PrizeDetailsInfoScrollerItem>().First(p => p.Pos == 0).GetComponentInChildren<PrizeDetailsPrefab>();
			// Enumerating a Transform yields only its direct children, so this checks the
			// description's immediate child names.
			Assert.DoesNotContain("BuyNowButton", description.transform.Cast<Transform>().Select(t => t.name));
		}

		[Fact]
		public void WithNoPrizeShownATapSaysSoAndItsDetailsStillOpen() { Launch.Serve(data => data.Prizes.Clear(), NoPrize); }

		private static void NoPrize(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// With the server's prize list cleared, there is no current prize.
			Assert.Null(PrizeManager.Instance.GetCurrentPrize());
			Tap(false);
			// A tap with no prize is refused with this message and spends nothing.
			Assert.Equal("This prize has been removed!", Text(ModalTypes.ErrorOneLine));
			ModalManager.Instance.RemoveAllModals();
			Game.Touch(Main.Instance.PrizeScroller.GetComponent<PrizeControl>().PrizeDragHelper);
			Assert.Equal(ModalTypes.PrizeDescription, ModalManager.Instance.GetTopModalType());
		}

		[Fact]
		public void PrizeRemovedWhileSelectedIsDroppedOnceLeft() { Launch.Serve(RemovedPrize); }

		private static void RemovedPrize(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var prize = PrizeManager.Instance.GetCurrentPrize();
			// The prize is taken off the server while it is selected. After Sync it is no longer
			// running but stays the same current object.
			lock (server.Sync) server.Data.Prizes.Remove(ServerPrize(server, prize.Id));
			Sync();
			Assert.DoesNotContain(prize.Id, PrizeManager.Instance.GetRunningPrizeIds());
			Assert.Same(prize, PrizeManager.Instance.GetCurrentPrize());
			Tap(false);
			Game.Until(() => ModalManager.Instance.ModalExistsOnScreen(ModalTypes.ErrorOneLine), "the refusal is shown");
			Assert.Equal("This prize has been removed!", Text(ModalTypes.ErrorOneLine));
			ModalManager.Instance.GetReferenceToModal(ModalTypes.ErrorOneLine).CloseButtonPressed();

			// Once the player swipes away and another update runs, the prize is dropped from the
			// client and its saved file is gone.
			Swipe(true);
			Sync();
			Assert.False(PrizeManager.Instance.Prizes.ContainsKey(prize.Id));
			Assert.Null(DataStorage.Instance.LoadData(prize.GetFileName(), FilePath.Prize));
		}
	}
}
