/*
 * Exercises the Spin Center against a local GameServer: the wheel, the bonus spin, buying spins,
 * videos, extra puzzle plays and sharing. Steps open the center through the top bar and wait for a
 * spin id from the server, then act through simulated touches and wheel drags. Balances gives
 * spins, taps and coins in one order, either from the client or, under server.Sync, from the
 * server's account, so the two arrays compare element by element. Cases are staged by editing
 * server data, either in a lambda before launch or under lock during a step; the bonus test runs
 * the server itself so it can change data between two launches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Managers;
using Soomla.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 9-12, 15, 17: the Spin Center, opened from the top bar - the wheel, the bonus spin, buying spins, videos,
	// extra mini-game plays and sharing a prize.
	public class SpinCenterTests
	{
		private static void Setting(GameServer.GameData data, string name, int value)
		{
			// First throws when no setting has that name, which fails the test.
			data.Settings.First(s => s.name == name).value = value;
		}

		// Opens the Spin Center as the top bar does, and runs until its wheel has the server's prepared spin.
		internal static SpinCenter OpenSpinCenter()
		{
			TopBarController.Instance.GoToSpinCenter();
			// NextSpinID stays 0 until the server has supplied a spin id.
			Game.Until(() => SpinCenter.Instance != null && SpinWheelManager.Instance.NextSpinID != 0, "the Spin Center opens with a prepared spin");
			return SpinCenter.Instance;
		}

		private static SpinOptionsScrollerItem Option(string name)
		{
			// Options are matched by the name the player's EarnSpinOptions holds at the item's
			// Pos.
			return SpinCenter.Instance.GetComponentsInChildren<SpinOptionsScrollerItem>().First(o => Player.Instance.EarnSpinOptions[o.Pos] == name);
		}

		// A touch on a scroller item: down and up at one place.
		private static void Tap(ScrollerItem item)
		{
			// One event at a single point serves both the up and the down.
			var touch = new PointerEventData { position = new Vector2(540, 960) };
			item.OnDragUp(touch);
			item.OnDragDown(touch);
		}

		// A finger dragged round the wheel's centre from one angle to another, a step of degrees per move.
		internal static void Drag(SpinWheel wheel, float from, float to, float step)
		{
			// Maps an angle in degrees to a point 300 from the origin: 0 gives (300, 0) and 90
			// gives (0, 300).
			Func<float, PointerEventData> at = a => new PointerEventData { position = new Vector2((float)Math.Cos(a * Math.PI / 180), (float)Math.Sin(a * Math.PI / 180)) * 300f };
			wheel.OnBeginDrag(at(from));
			// Moves come every step degrees after from, up to to, and the drag always ends at to.
			// Drag(wheel, 20, 110, 30) moves to 50, 80 and 110, while Drag(wheel, 0, 10, 1) makes
			// ten 1-degree moves, which is a slow drag.
			for (var a = from + step; a <= to; a += step) wheel.OnDrag(at(a));
			wheel.OnEndDrag(at(to));
		}

		private static Modal Shown(ModalTypes type)
		{
			// Waits for the modal to exist, then returns it.
			Game.Until(() => ModalManager.Instance.GetReferenceToModal(type) != null, "the " + type + " modal shows");
			return ModalManager.Instance.GetReferenceToModal(type);
		}

		private static string Text(Modal modal, string field)
		{
			return modal.transform.Find(field).GetComponent<Text>().text;
		}

		private static int[] Balances()
		{
			// Spins, taps, coins, the same order as the server overload.
			return new[] { Player.Instance.Spins, Player.Instance.Taps, Player.Instance.Coins };
		}

		private static int[] Balances(GameServer server)
		{
			var account = Game.Account(server);
			lock (server.Sync) return new[] { account.Spins, account.Taps, account.Coins };
		}

		[Fact]
		public void AFastDragSpinsTheWheelOntoTheAnnouncedSliceAndASlowOneSpendsNothing()
		{
			Launch.Serve(Wheel);
		}

		private static void Wheel(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var wheel = OpenSpinCenter().GetComponentInChildren<SpinWheel>();
			var before = Balances();
			// After a slow drag and 300 frames, nothing is spent on either side.
			Drag(wheel, 0, 10, 1);
			Game.Frames(300);
			Assert.Equal(before, Balances());
			Assert.Equal(before, Balances(server));

			GameServer.Slice slice;
			// The slice the server has chosen for this account, which the spin must land on.
			lock (server.Sync) slice = server.Data.SpinnerSlices.First(s => s.Id == Game.Account(server).SliceId);
			Drag(wheel, 20, 110, 30);
			// A fast drag spends one spin at once.
			Assert.Equal(before[0] - 1, Player.Instance.Spins);
			var won = new[] { before[0] - 1 + slice.Spins, before[1] + slice.Taps, before[2] + slice.Coins };
			Game.Until(() => won.SequenceEqual(Balances()) && !SpinWheelManager.Instance.IsSpinning, "the wheel stops and the slice is awarded");
			Assert.Equal(won, Balances(server));
			// Sixteen slices 22.5 degrees apart, with slice i at i × 22.5.
			var sliceAngle = 360f / 16 * server.Data.SpinnerSlices.IndexOf(slice);
			// The wheel's angle minus the slice's, folded into -180..180 by adding 540 and taking
			// the remainder. A wheel at 350 with slice 0 gives 890 % 360 - 180 = -10, which is
			// inside half a slice either side.
			Assert.InRange((wheel.TheWheel.transform.eulerAngles.z - sliceAngle + 540f) % 360f - 180f, -11.25f, 11.25f);
		}

		[Fact]
		public void AutoSpinSpinsUntilTheSpinsAreGoneAndThenTheWheelWillNotSpin()
		{
			Launch.Serve(AutoSpin);
		}

		private static void AutoSpin(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var wheel = OpenSpinCenter().GetComponentInChildren<SpinWheel>();
			wheel.ToggleAutoSpin();
			// Auto spin runs until no spins are left, the wheel has stopped and both sides agree.
			Game.Until(() => Player.Instance.Spins == 0 && !SpinWheelManager.Instance.IsSpinning && Balances().SequenceEqual(Balances(server)), "the spins are spun", 60);

			// A fast drag with no spins left shows this error, and the wheel stays still.
			Drag(wheel, 0, 90, 30);
			Assert.Equal("You are out of SPINS! Choose an option above to get more.", Text(Shown(ModalTypes.ErrorOneLine), "Subtitle"));
			Game.Frames(60);
			Assert.False(SpinWheelManager.Instance.IsSpinning);
			Assert.Equal(Balances(server), Balances());
		}

		[Fact]
		public void ASpinTheServerDidNotPrepareIsRefusedAndTheSpinGivenBack()
		{
			Launch.Serve(UnpreparedSpin);
		}

		private static void UnpreparedSpin(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var wheel = OpenSpinCenter().GetComponentInChildren<SpinWheel>();
			var account = Game.Account(server);
			// The server moves to a new spin id, so the one the client holds is stale.
			lock (server.Sync) account.SpinId = server.Data.NextSpinId++; // spun meanwhile on another device
			var before = Balances();
			Drag(wheel, 0, 90, 30);
			Assert.Equal("There was a problem with the spin. Please spin again.", Text(Shown(ModalTypes.ErrorOneLine), "Subtitle"));
			// The spent spin comes back, and the client takes the server's new id.
			Game.Until(() => !SpinWheelManager.Instance.IsSpinning && Player.Instance.Spins == before[0], "the spin is given back");
			Assert.Equal(before, Balances(server));
			Assert.Equal(account.SpinId, SpinWheelManager.Instance.NextSpinID);
		}

		[Fact]
		public void AWheelChangedOnTheServerSpinsOnlyOnceTheSpinCenterShowsIt()
		{
			Launch.Serve(ChangedWheel);
		}

		private static void ChangedWheel(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var account = Game.Account(server);
			lock (server.Sync)
			{
				account.SpinId = server.Data.NextSpinId++;
				// Slice 3 is given id 99 and made the account's slice before the center opens.
				account.SliceId = server.Data.SpinnerSlices[3].Id = 99; // a slice changed since the game's sync
			}
			var wheel = OpenSpinCenter().GetComponentInChildren<SpinWheel>();
			var before = Balances();
			// The fast drag spends nothing.
			Drag(wheel, 20, 110, 30);
			Game.Frames(300);
			Assert.Equal(before, Balances());
			Assert.Equal(before, Balances(server));

			// After the center is closed and reopened, with two frames between, the drag spends a
			// spin.
			ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter).CloseButtonPressed();
			Game.Frames(2);
			Drag(OpenSpinCenter().GetComponentInChildren<SpinWheel>(), 20, 110, 30);
			Assert.Equal(before[0] - 1, Player.Instance.Spins);
		}

		[Fact]
		public void OpeningTheSpinCenterCollectsTheBonusSpinOnceItIsDue()
		{
			// Runs the server itself rather than through Launch.Serve, so it can set the bonus due
			// between the two launches on one folder. The finally block stops the server even when
			// a step fails.
			var server = new GameServer();
			server.Start(GameServer.FreePort());
			var folder = Launch.NewFolder();
			try
			{
				Launch.Run(BonusNotDue, server, folder);
				lock (server.Sync) server.Data.Accounts.Values.Single().NextBonusUtc = DateTime.UtcNow; // its time has come
				Launch.Run(BonusDue, server, folder);
			}
			finally { server.Stop(); }
		}

		// Asked early (the device's clock ahead), the server refuses with the time left and the spins stay.
		private static void BonusNotDue(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var spins = Player.Instance.Spins;
			var answered = false;
			// Set when the server answers the bonus call.
			Player.Instance.BonusReadyAPIReturned += () => answered = true;
			OpenSpinCenter().GetComponentInChildren<BonusAnimationControllerScript>().BeginBonusAnimation();
			Game.Until(() => answered, "the server answers");
			// Spins are unchanged on the client and the server, and the top bar countdown is not
			// finished.
			Assert.Equal(new[] { spins, spins }, new[] { Player.Instance.Spins, Balances(server)[0] });
			Assert.False(Main.Instance.TopBar.countDown.FinishedCountdown);
			EngineLoop.Pause(false); // a resume with no pause before it, as a device sends one at start
			Game.Frames(1);
			// The resume does not mark the bonus as due either.
			Assert.False(Main.Instance.TopBar.countDown.FinishedCountdown);
		}

		private static void BonusDue(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			// With NextBonusUtc set to now, the top bar shows the bonus as due on launch.
			Game.Until(() => Main.Instance.TopBar.countDown.FinishedCountdown, "the top bar shows the bonus is due");
			var spins = Player.Instance.Spins;
			OpenSpinCenter();
			// Opening the center collects SpinsForBonus spins.
			Game.Until(() => Player.Instance.Spins == spins + CurrencyManager.Instance.SpinsForBonus, "the bonus spin is added");
			Assert.Equal(Player.Instance.Spins, Balances(server)[0]);
			Assert.False(Main.Instance.TopBar.countDown.FinishedCountdown);
			// The next bonus is a fresh countdown in milliseconds, between MinutesForBonus - 1 and
			// MinutesForBonus minutes; with 60, it lies from 3,540,000 to 3,600,000.
			Assert.InRange(Player.Instance.TimeTilBonus, (CurrencyManager.Instance.MinutesForBonus - 1) * 60000, CurrencyManager.Instance.MinutesForBonus * 60000);
		}

		[Fact]
		public void BuyingSpinsIsRefusedByTheStoreAndAPaidPurchaseTheServerCannotVerifyAddsNone()
		{
			Launch.Serve(BuySpins);
		}

		private static void BuySpins(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// Billing must know the spin packs before the option is tried.
			Game.Until(() => SoomlaStore.Initialized, "billing knows the server's spin packs");
			OpenSpinCenter();
			var before = Balances();
			Tap(Option("BuySpinsOne"));
			var error = Shown(ModalTypes.ErrorOneLine);
			Assert.Equal("There was an error buying SPINS", Text(error, "Subtitle"));
			error.CloseButtonPressed();

			var pack = AlmeRiaIAProducts.packs[0];
			// A purchase event raised by hand, with a token the server cannot verify.
			StoreEvents.RaiseMarketPurchase(pack, pack.ItemId, new Dictionary<string, string> { { "purchaseToken", "market-token" } });
			Assert.Equal("This purchase could not be verified. You have not been charged for SPINS.", Text(Shown(ModalTypes.ErrorOneLine), "Subtitle"));
			// Nothing is added on either side.
			Assert.Equal(before, Balances());
			Assert.Equal(before, Balances(server));
		}

		[Fact]
		public void WatchingAVideoToTheEndRewardsASpin()
		{
			Launch.Serve(Video);
		}

		private static void Video(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			OpenSpinCenter();
			int spins = Player.Instance.Spins, videos = Player.Instance.Videos;
			var option = Option("WatchVideo");
			// With 1/60 second per frame, 12 real seconds take 720 frames.
			EngineLoop.RealFrameSeconds = 1f / 60; // the reward needs 12 real seconds of video
			Tap(option);
			Game.Frames(2);
			Assert.True(AdManager.alreadyShowingVideo); // for 30 seconds from the video's start
			// The video count drops by one when the video's reward arrives.
			Game.Until(() => Player.Instance.Videos == videos - 1, "the video ends and its reward arrives", 60);
			Assert.Equal(spins + CurrencyManager.Instance.SpinsForWatchingVideo, Player.Instance.Spins);
			var account = Game.Account(server);
			Assert.Equal(new[] { account.Spins, account.Videos }, new[] { Player.Instance.Spins, Player.Instance.Videos });
			// The option's label shows the new video count.
			Assert.Equal(Player.Instance.Videos.ToString(), option.VideoCount.text);
		}

		[Fact]
		public void AnExtraPuzzlePlayCostsTheServersPriceInCoinsAndOpensThePuzzle()
		{
			Launch.Serve(data =>
			{
				// The puzzle, minigame 0, gets no daily plays, and an extra play costs 300 coins.
				data.Minigames.First(g => g.Id == 0).DailyPlays = 0;
				Setting(data, "minigame_coin_cost", 300);
			}, ExtraPlay);
		}

		private static void ExtraPlay(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			OpenSpinCenter();
			var coins = Player.Instance.Coins;
			Tap(Option("PlayPuzzle"));
			var limit = Shown(ModalTypes.ErrorTwoLine);
			Assert.Equal("PLAY FOR 300 COINS", Text(limit, "ButtonText"));
			limit.PositiveButtonPressed();
			// The puzzle counts as open once a SlidePuzzle appears under the object tagged Modals.
			Game.Until(() => GameObject.FindWithTag("Modals").GetComponentsInChildren<SlidePuzzle>().Any(), "the puzzle opens");
			var account = Game.Account(server);
			Assert.Equal(new[] { coins - 300, 1 }, new[] { Player.Instance.Coins, Player.Instance.Puzzles });
			// Coins are 300 lower and one puzzle play is counted, and the server's account matches
			// both.
			Assert.Equal(new[] { account.Coins, account.Plays[0] }, new[] { Player.Instance.Coins, Player.Instance.Puzzles });
		}

		[Fact]
		public void SharingAPrizePostsItAndTheServerRewardsSpins()
		{
			Launch.Serve(Share);
		}

		// Opens the prizes to share from the Spin Center's SHARE option.
		private static ShareImageScrollerItem[] OpenSharePrize()
		{
			OpenSpinCenter();
			Tap(Option("Share"));
			// Items with ID 0 are left out. The list is read again on each call, so it reflects
			// the modal as it is now.
			Func<ShareImageScrollerItem[]> items = () => Shown(ModalTypes.SharePrize).GetComponentsInChildren<ShareImageScrollerItem>().Where(i => i.ID != 0).ToArray();
			// The wait also covers the Facebook SDK's initialisation.
			Game.Until(() => items().Any() && FB.IsInitialized, "the prizes to share are shown");
			return items();
		}

		private static void Share(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var item = OpenSharePrize()[0];
			var prize = PrizeManager.Instance.GetPrize(item.ID);
			int spins = Player.Instance.Spins, shares = Player.Instance.Shares;
			Tap(item);
			// The share is confirmed in a yes/no modal before the Share modal shows.
			Shown(ModalTypes.YesNoModal).PositiveButtonPressed();
			Shown(ModalTypes.Share);
			// The feed text prepared for Facebook names the prize.
			Assert.Contains(prize.Title, FacebookManager.feedData.FeedLinkDescription);
			var account = Game.Account(server);
			// One share is spent for SpinsForSharingPrize spins, and the server matches.
			Assert.Equal(new[] { spins + CurrencyManager.Instance.SpinsForSharingPrize, shares - 1 }, new[] { Player.Instance.Spins, Player.Instance.Shares });
			Assert.Equal(new[] { account.Spins, account.PrizeShares }, new[] { Player.Instance.Spins, Player.Instance.Shares });
		}

		[Fact]
		public void APrizeWithoutImagesIsSharedToo()
		{
			// Runs the same steps as Share, with every prize's image list emptied.
			Launch.Serve(data => data.Prizes.ForEach(p => p.ImageKeys.Clear()), Share);
		}

		[Fact]
		public void AShareOfAPrizeThatEndedMeanwhileIsRefusedWithTheServersMessage()
		{
			Launch.Serve(ShareEnded);
		}

		private static void ShareEnded(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var item = OpenSharePrize()[0];
			// The prize ends on the server after the list is shown.
			lock (server.Sync) server.Data.Prizes.First(p => p.Id == item.ID).Status = GameServer.PrizeStatus.Ended;
			int spins = Player.Instance.Spins, shares = Player.Instance.Shares;
			Tap(item);
			Shown(ModalTypes.YesNoModal).PositiveButtonPressed();
			// The server's refusal shows in SharingLimit with its message.
			Assert.Equal("This prize cannot be shared.", Text(Shown(ModalTypes.SharingLimit), "Subtitle"));
			Game.Frames(30);
			Assert.Null(ModalManager.Instance.GetReferenceToModal(ModalTypes.Share));
			var account = Game.Account(server);
			// There is no Share modal, and spins and shares are unchanged on both sides.
			Assert.Equal(new[] { spins, shares, spins, shares }, new[] { Player.Instance.Spins, Player.Instance.Shares, account.Spins, account.PrizeShares });
		}

		[Fact]
		public void DailyLimitsAndTooFewCoinsStopTheOptionsBeforeTheyReachTheServer()
		{
			Launch.Serve(data =>
			{
				// Zero daily videos and shares, no starting coins and no daily puzzle plays.
				Setting(data, "daily_videos", 0);
				Setting(data, "daily_prize_shares", 0);
				Setting(data, "starting_coins", 0); // the welcome message gives 100
				data.Minigames.First(g => g.Id == 0).DailyPlays = 0;
			}, Limits);
		}

		private static void Limits(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			OpenSpinCenter();
			var before = Balances();
			foreach (var option in new[] { "WatchVideo", "Share", "PlayPuzzle" })
			{
				Tap(Option(option));
				// The newest modal is the one the option opened.
				var limit = ModalManager.Instance.modals.Last();
				Assert.Equal("DAILY LIMIT", Text(limit, "Title"));
				limit.PositiveButtonPressed();
			}
			// After the puzzle's limit is accepted, the coins fall short of an extra play.
			Assert.Equal("You don't have enough COINS to play again.", Text(Shown(ModalTypes.ErrorOneLine), "Subtitle"));
			Game.Frames(60);
			// No video is playing, no share list is open and the balances are unchanged, so
			// nothing reached the server.
			Assert.False(AdManager.alreadyShowingVideo);
			Assert.Null(ModalManager.Instance.GetReferenceToModal(ModalTypes.SharePrize));
			Assert.Equal(before, Balances());
			Assert.Equal(before, Balances(server));
		}
	}
}
