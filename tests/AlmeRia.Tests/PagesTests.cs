/*
 * Drives the menu pages of the running game and compares what they show with the game server's
 * data. A step signs in and opens a page from the avatar's menu or the top bar. It then waits for
 * the rows it needs and acts on them. Last it checks three places: the screen, the files the app
 * saved, and the account on the server. Row, Rows and Top search the objects under the Modals tag
 * and poll with Game.Until, because pages fill from server replies over later frames. A lambda on
 * the server data placed ahead of the steps changes that data before they run.
 */
using System;
using System.Linq;
using Assets;
using Assets.Code.Modals;
using Assets.Code.Scroller;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 18-26: raffle, tap statistics, avatars, invites, leaderboards, messages, private games, recent winners,
	// coin center. The pages open from the main menu (the avatar's tap), their rows are the items of their lists.
	public class PagesTests
	{
		/// <summary>
		/// Tapping the avatar opens the main menu as a modal, so the MainMenu is looked up under
		/// the Modals object only after the tap.
		/// </summary>
		private static MainMenu Menu()
		{
			Main.Instance.GetComponentInChildren<AvatarController>().avatarTapped();
			return GameObject.FindWithTag("Modals").GetComponentInChildren<MainMenu>();
		}

		// the rows of the open pages and modals, once their list holds one that fits
		private static T Row<T>(Func<T, bool> fits) where T : ScrollerItem
		{
			// The row is searched again after one more frame, so the returned row is the one
			// present after that frame rather than the one first seen.
			Game.Until(() => Rows<T>().Any(fits), "a " + typeof(T).Name + " fits");
			Game.Frames(1);
			return Rows<T>().First(fits);
		}

		/// <summary>
		/// GetComponentsInChildren returns rows in hierarchy order and skips inactive objects, so
		/// index 0 is the first active row under Modals.
		/// </summary>
		private static T[] Rows<T>() { return GameObject.FindWithTag("Modals").GetComponentsInChildren<T>(); }

		// a finger put down on a row, moved up the screen a frame at a time and lifted: its list scrolls on
		private static void DragUp(ScrollerItem row, int distance)
		{
			// The finger starts at (500,500) and moves 20 pixels per frame up to 500 + distance;
			// for 1400 that is y = 520 to 1900, 70 frames. It is then lifted at the last position,
			// and 120 more frames give the list its time to move on.
			var finger = new UnityEngine.EventSystems.PointerEventData { position = new Vector2(500, 500) };
			Input.mousePosition = finger.position;
			row.OnDragUp(finger);
			for (var y = 520; y <= 500 + distance; y += 20)
			{
				Input.mousePosition = new Vector3(500, y);
				Game.Frames(1);
			}
			finger.position = Input.mousePosition;
			row.OnDragDown(finger);
			Game.Frames(120);
		}

		private static T Top<T>(ModalTypes type)
		{
			// Waits until the given type is the top modal and then takes T from that modal's own
			// object, so T has to sit on the modal's root.
			Game.Until(() => ModalManager.Instance.GetTopModalType() == type, type + " is on top");
			return ModalManager.Instance.GetReferenceToModal(type).GetComponent<T>();
		}

		private static string Text(ModalTypes type, string field)
		{
			// field is a child path under the modal; if it is missing, Find returns null and
			// reading its Text throws.
			return Top<Modal>(type).transform.Find(field).GetComponent<Text>().text;
		}

		private static GameServer.Account Account(GameServer server) { lock (server.Sync) return Game.Account(server); }

		/// <summary>
		/// The edit runs while holding server.Sync, the same lock every read of the server's data
		/// here takes.
		/// </summary>
		private static void Change(GameServer server, Action<GameServer.Account> change) { lock (server.Sync) change(Game.Account(server)); }

		[Fact]
		public void RaffleCenterShowsTicketsAndWinnerAndBuyNowSendsBuyNow()
		{
			// One tap per ticket lets the single tap later in Raffle earn exactly one ticket.
			Launch.Serve(data => data.Settings.First(s => s.name == "taps_for_raffle_ticket").value = System.Text.Json.Nodes.JsonValue.Create(1), Raffle);
		}

		private static void Raffle(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.Equal(0.91f, GameObject.Find("TopBar").GetComponent<RaffleFillbarController>().PercentAmount);
			// The server's count is changed before the page opens, so the "3 TICKETS" text has to
			// come from the server.
			Change(server, a => a.RaffleTickets = 3);
			TopBarController.Instance.GoToRaffleCenter();
			var raffle = server.Data.Raffle;
			Game.Until(() => RaffleCenter.Instance != null && RaffleCenter.Instance.ID == raffle.Id, "the raffle is shown");
			Assert.StartsWith("YOU HAVE 3 TICKETS", RaffleCenter.Instance.CurrentlyInText.text);
			Assert.EndsWith(raffle.LastWinnerName, RaffleCenter.Instance.PrevWinnerText.text);
			// a tap (an auto-tap boost taps under the Raffle Center) earns a ticket, which its ticket bar counts
			ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
			TapButtonController.Instance.PlayerTapped();
			Game.Until(() => RaffleCenter.Instance.CurrentlyInText.text.StartsWith("YOU HAVE 4 TICKETS"), "the ticket bar counts the new ticket");

			RaffleCenter.Instance.SpawnRaffleDetails();
			// The row is matched by the raffle's name in upper case, and the touch goes to the Buy
			// Now control inside its prize details.
			Game.Touch(Row<RaffleDetailsinfoScrollerItem>(i => i.HeaderText.text == raffle.Name.ToUpper()).GetComponentInChildren<PrizeDetailsPrefab>().BuyNowDrag);
			// Buy Now has to do two things: count a click on the server and open the raffle's
			// buy-now URL.
			Game.Until(() => raffle.BuyNowClicks == 1 && EngineLoop.OpenedUrls.Contains(raffle.BuynowUrl), "Buy Now is sent and its page opened");
			ModalManager.Instance.RemoveAllModals();
			Game.Frames(2);
			// The metric is read only after the modals close and two frames run; the stored text
			// holds the raffle id and a count of 1 between colons.
			Assert.Contains(":" + raffle.Id + ":1:", DataStorage.Instance.LoadData("RaffleMetrics.txt", FilePath.Basic));
		}

		[Fact]
		public void ARaffleWithNoWinnerYetIsShown() { Launch.Serve(data => data.Raffle.LastWinnerName = null, FirstRaffle); }

		private static void FirstRaffle(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			TopBarController.Instance.GoToRaffleCenter();
			Game.Until(() => RaffleCenter.Instance != null && RaffleCenter.Instance.ID == server.Data.Raffle.Id, "the raffle is shown");
		}

		[Fact]
		public void TapCenterShowsTheTapTotals() { Launch.Serve(TapTotals); }

		private static void TapTotals(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var today = GameServer.Today();
			Change(server, a =>
			{
				// Today gets 7 taps, six days back 5, and seven days back 10. The week total then
				// takes 7 + 5 = 12, which leaves the seven-day-old entry outside the week, and the
				// total used is 7 + 5 + 10 = 22.
				a.TapsByDay[today] = 7;
				a.TapsByDay[today.AddDays(-6)] = 5;
				a.TapsByDay[today.AddDays(-7)] = 10;
			});
			TopBarController.Instance.GoToTapCenter();
			var center = Top<TapCenter>(ModalTypes.TapCenter);
			Game.Until(() => center.DayTaps.text != string.Empty, "the totals are shown");
			// The game total is the sum of every prize's TapCount, formatted with thousands
			// separators by "N0".
			Assert.Equal(new[] { "7", "12", "22", server.Data.Prizes.Sum(p => p.TapCount).ToString("N0"), "1" },
				new[] { center.DayTaps.text, center.WeekTaps.text, center.TotalUsedTaps.text, center.GameTotalTaps.text, center.PrizesWon.text });
		}

		[Fact]
		public void BuyingAnAvatarAddsItAndChoosingItSetsAndSavesIt() { Launch.Serve(Avatars); }

		private static void Avatars(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var menu = Menu();
			menu.LaunchAvatarSelection();
			Row<AvatarScrollerItem>(i => i.ID == 4); // the starting avatars are listed as owned
			// An empty cost text marks an owned avatar, and the seed account owns ids 1 to 4.
			Assert.Equal(new[] { 1, 2, 3, 4 }, Rows<AvatarScrollerItem>().Where(i => i.Cost.text == string.Empty).Select(i => i.ID).OrderBy(i => i));
			// a new price, sent with the next update of a changed prize, shows on the avatar's row
			lock (server.Sync)
			{
				server.Data.StoreItems.First(s => s.Id == 301).CoinCost = 450;
				server.Data.Prizes[0].Version++;
			}
			DataManager.Instance.CheckForUpdate();
			Game.Until(() => Rows<AvatarScrollerItem>().Any(i => i.ID == 10 && i.Cost.text == "450\nCOINS"), "the new price is shown");
			Row<AvatarScrollerItem>(i => i.ID == 11).ButtonClick(string.Empty);
			Top<Modal>(ModalTypes.YesNoModal).PositiveButtonPressed();
			Game.Until(() => Player.Instance.AvatarInventory.Contains(11), "the avatar is bought");
			// The balance drops from the 1,100 a new guest holds (see RefusedPurchase) to 800, and
			// the app and the server have to agree on it.
			Assert.Equal(800, Player.Instance.Coins);
			Assert.Equal(800, Account(server).Coins);
			Assert.Contains(11, Account(server).AvatarInventory);
			// The saved inventory is ids between colons, with the new one last.
			Assert.EndsWith(":11:", DataStorage.Instance.LoadData("AvatarInventory.txt"));
			// Buying must not open the boost modal; only choosing an avatar does, at 264, until
			// the choice is saved.
			Assert.False(ModalManager.Instance.ModalExistsOnScreen(ModalTypes.AvatarBoostModal));

			menu.LaunchAvatarSelection();
			Row<AvatarScrollerItem>(i => i.ID == 11).ButtonClick(string.Empty);
			Game.Until(() => !ModalManager.Instance.ModalExistsOnScreen(ModalTypes.AvatarBoostModal), "the choice is saved");
			Assert.Equal(11, Player.Instance.GetAvatar());
			Assert.Equal(11, Account(server).AvatarId);
			// UserData.txt is split on semicolons, and its fifth field holds the chosen avatar id.
			Assert.Equal("11", DataStorage.Instance.LoadData("UserData.txt").Split(';')[4]);
			var pivot = Main.Instance.GetComponentInChildren<AvatarController>().Avatar.sprite.pivot; // its centre, as a fraction of the cut-out (as Sprite.Create takes it)
			Assert.Equal(new[] { 0.5f, 0.5f }, new[] { pivot.x, pivot.y });
		}

		[Fact]
		public void TheInviteCodePageShowsTheCodeAndSharesIt() { Launch.Serve(ShareCode); }

		private static void ShareCode(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("ShareInviteCodeModal");
			var page = Rows<ShareInviteCodeModal>().Single();
			// Opening the page starts the share activity without any tap, so the step only waits
			// for it.
			Game.Until(() => EngineLoop.StartedActivities.Count > 0, "the code is shared");
			var code = Player.Instance.MyInviteCode;
			Assert.False(string.IsNullOrEmpty(code));
			Assert.Equal(code, page.InviteCode.text);
			// The shared text is the second argument of the activity's putExtra call whose key is
			// EXTRA_TEXT.
			var text = EngineLoop.StartedActivities.Single().Calls.Single(c => c.Key == "putExtra" && (string)c.Value[0] == "EXTRA_TEXT").Value[1];
			Assert.Contains("invite code " + code, (string)text);
		}

		[Fact]
		public void LeaderboardMenuOpensTheBoardWithRankedRows() { Launch.Serve(Leaderboard); }

		private static void Leaderboard(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// An account with more coins is added after sign-in, so it has to rank above the
			// player.
			lock (server.Sync) server.Data.Accounts["rich"] = new GameServer.Account { UserId = 99, DisplayName = "Rich", Coins = 9999 };
			Menu().changeScene("TopTappers");
			Row<LeaderboardMenuScrollerItem>(i => i.Title.text == "TOP COIN HOARDERS").ButtonClick(string.Empty);
			Game.Until(() => TopTapperPage.Instance.Title.text == "TOP COIN HOARDERS" && Rows<LeaderboardPanel>().Any(r => r.displayNameText.text == "Rich"), "the board is shown");
			var rows = Rows<LeaderboardPanel>().Take(3).Select(r => r.placeText.text + " " + r.displayNameText.text + " " + r.tapcountText.text);
			// Places are numbered with a period, coins use thousands separators, and a slot with
			// no account reads "Empty -".
			Assert.Equal(new[] { "1. Rich 9,999", "2. " + Player.Instance.DisplayName + " 1,100", "3. Empty -" }, rows);
		}

		[Fact]
		public void MessagesPageListsMessagesAndACoinMessageOpensItsModalAndTheyPay()
		{
			// The third seed message becomes type 12 with 2 tickets, which is where the 2 raffle
			// tickets checked at the end come from.
			Launch.Serve(data => { data.Messages[2].MessageType = 12; data.Messages[2].TicketAmount = 2; }, Messages);
		}

		private static void Messages(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("Messages");
			Row<MessageScrollerItem>(i => i.ID == 3);
			// The list runs newest first by id: the row with id 3 heads it and id 1 is "WELCOME TO
			// ALMERIA".
			Assert.Equal(new[] { "NEW PRIZES EVERY WEEK", "BONUS SPINS", "WELCOME TO ALMERIA" }, Rows<MessageScrollerItem>().Select(i => i.MessageSubject.text));
			Rows<MessageScrollerItem>().Single(i => i.ID == 1).ButtonClick(string.Empty);
			Assert.Equal("WELCOME TO ALMERIA", Text(ModalTypes.PrizeCoinMessage, "Title"));
			Assert.Equal("+100", Text(ModalTypes.PrizeCoinMessage, "Coins"));
			var account = Account(server);
			// Every message on the server counts as read, not only the one tapped.
			Assert.True(account.Messages.All(m => m.Read));
			// the starting 1,000 coins and 5 spins, and what the messages give
			Assert.Equal(new[] { 1100, 7, 2 }, new[] { Player.Instance.Coins, Player.Instance.Spins, account.RaffleTickets });
		}

		[Fact]
		public void JoiningAPrivateGameByCodeAndLeavingIt() { Launch.Serve(PrivateGames); }

		private static void PrivateGames(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("PrivateGames");
			// The code is typed into the page's field before the click, because EnterCodeClick
			// reads it from there.
			PrivateGamePage.Instance.Code.text = "PICNIC2025";
			PrivateGamePage.Instance.EnterCodeClick();
			var welcome = Top<PGWelcomeModal>(ModalTypes.PGWelcomeModal);
			Assert.Equal("ACME COMPANY PICNIC", welcome.Header.text);
			welcome.Identifier.text = "pat@acme.example";
			welcome.SendRequestClick();
			// After the request is sent the joined game appears as a row, and tapping it opens the
			// status modal used below.
			Row<PrivateGamesScrollerItem>(i => i.Name.text == "Acme Company Picnic").OnClick();
			// the empty list's notice, shown before the game was joined, is gone
			var list = PrivateGamePage.Instance.GetComponentInChildren<AvatarScroller>();
			// Unity names Instantiate copies after the prefab with "(Clone)", so this counts the
			// empty-list notices among the list's children.
			Func<int> notices = () => list.transform.Cast<Transform>().Count(c => c.name == list.NoItemsInListPrefab.name + "(Clone)");
			Assert.Equal(0, notices());
			// Prize 103 belongs to the private game and arrives only after joining.
			Game.Until(() => PrizeManager.Instance.Prizes.ContainsKey(103), "the game's prize comes");

			var status = Top<PGWelcomeModal>(ModalTypes.PGStatusModal);
			Assert.Equal("REMOVE", status.ButtonText.text);
			status.CancelOrRemoveClick();
			Game.Until(() => PrivateGamePage.Instance.PrivateGameIds.Count == 0, "the game is left");
			Assert.Empty(Account(server).PrivateGames);
			Assert.Empty(Rows<PrivateGamesScrollerItem>());
			// Leaving must bring back exactly one notice, not none and not a duplicate.
			Assert.Equal(1, notices());
		}

		[Fact]
		public void RecentWinnersListAnEndedPrizeAndOpenItsDetails() { Launch.Serve(RecentWinners); }

		private static void RecentWinners(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("RecentPrizes");
			Row<RecentPrizeMenuScrollerItem>(i => i.Title.text == "PRIZES").ButtonClick(string.Empty);
			var row = Row<RecentPrizeScrollerItem>(i => i.ID == 100);
			Assert.Equal(new[] { "AlmeRia T-Shirt", "TapQueen" }, new[] { row.Name.text, row.WinnerName.text });
			row.SpawnDetailsModal();
			var details = Top<PrizeDescrptionModal>(ModalTypes.PrizeDescription);
			Assert.Equal(new[] { "AlmeRia T-Shirt", "TapQueen" }, new[] { details.prizeTitle.text, details.WinnerName.text });
		}

		[Fact]
		public void MerchandiseIsRefusedWithTooFewCoinsAndBoughtWithEnough() { Launch.Serve(TooFewCoins, EnoughCoins); }

		// the coin center's merchandise: the confirm modal of the stickers
		private static void ConfirmStickers()
		{
			TopBarController.Instance.GoToCoinCenter();
			Row<CoinScrollerItem>(i => i.Category.text == "MERCHANDISE").ButtonClick(string.Empty);
			Row<MerchandiseScrollerItem>(i => i.Title.text == "AlmeRia Stickers").ButtonClick(string.Empty);
			Top<Modal>(ModalTypes.YesNoModal).PositiveButtonPressed();
		}

		private static void TooFewCoins(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			ConfirmStickers();
			// The stickers cost 1,500 and the guest holds 1,100, so the not-enough-coins modal
			// shows instead of a purchase.
			Assert.Equal("1,500 COINS", Text(ModalTypes.NotEnoughCoins, "Cost"));
			Game.Frames(20);
			Assert.Equal(1100, Account(server).Coins);
			Assert.Empty(Account(server).Gifts);
			// The server's balance is raised for the next launch, which has to pick it up by
			// syncing.
			Change(server, a => a.Coins = 2000);
		}

		// the next launch, with the coins the player earned since
		private static void EnoughCoins(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Game.Until(() => Player.Instance.Coins == 2000, "the coins are synced");
			ConfirmStickers();
			// 2,000 less the 1,500 stickers leaves 500.
			Game.Until(() => Player.Instance.Coins == 500, "the stickers are bought");
			// The bought merchandise is recorded on the server as gift 402.
			Assert.Equal(new[] { 402 }, Account(server).Gifts);
			Assert.Equal(500, Account(server).Coins);
		}
		// ---- the rules these jobs rest on ----

		[Fact]
		public void RaffleDrawingPicksTheWinnerByTicketsAndBuyNowPaysItsBonusOnce() { Launch.Serve(RaffleRules); }

		private static void RaffleRules(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var raffle = server.Data.Raffle;
			var id = raffle.Id;
			lock (server.Sync)
			{
				Game.Account(server).RaffleTickets = 2;
				// With the drawing due now, the next opening shows raffle id + 1 with the ticket
				// count back at 0 and the player named as the previous winner.
				raffle.DrawingUtc = DateTime.UtcNow;
			}
			// Buy Now is pressed once on each of two openings, and the server's click count must
			// follow each one.
			for (var clicks = 1; clicks <= 2; clicks++)
			{
				TopBarController.Instance.GoToRaffleCenter();
				Game.Until(() => RaffleCenter.Instance != null && RaffleCenter.Instance.ID == id + 1, "the next raffle is shown");
				Assert.StartsWith("YOU HAVE 0 TICKETS", RaffleCenter.Instance.CurrentlyInText.text);
				Assert.EndsWith(Player.Instance.DisplayName, RaffleCenter.Instance.PrevWinnerText.text);
				RaffleCenter.Instance.SpawnRaffleDetails();
				Row<RaffleDetailsinfoScrollerItem>(i => i.HeaderText.text == raffle.Name.ToUpper()).BuyNowButtonClicked();
				Game.Until(() => raffle.BuyNowClicks == clicks, "Buy Now is sent");
				ModalManager.Instance.RemoveAllModals();
				Game.Frames(2);
			}
			// 1,125 is the 1,100 start plus a 25-coin bonus, paid once although Buy Now was
			// pressed twice.
			Assert.Equal(1125, Player.Instance.Coins);
			Assert.Equal(1125, Account(server).Coins);
		}

		[Fact]
		public void AnInviteClaimedTwicePaysOnceAndOneWithNothingPendingShowsItsStatus() { Launch.Serve(InviteRules); }

		private static void InviteRules(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var spins = Player.Instance.Spins;
			Menu().changeScene("MyInvites");
			var bob = Row<InvitesScrollerItem>(i => i.PlayerName.text == "BuddyBob");
			bob.ButtonClick(string.Empty);
			// The second tap comes before the claim's answer and must get the nothing-to-claim
			// error instead of a second claim.
			bob.ButtonClick(string.Empty); // tapped again before the answer
			Assert.Equal("There is nothing to claim for this invite.", Text(ModalTypes.ErrorOneLine, "Subtitle"));
			// The spins arrive once, 5 in all.
			Game.Until(() => Player.Instance.Spins == spins + 5, "the spins are added");
			Assert.Equal(spins + 5, Player.Instance.Spins);
			// The claim also gave one raffle ticket on the server.
			Assert.Equal(new[] { spins + 5, 1 }, new[] { Account(server).Spins, Account(server).RaffleTickets });
			// claimed, its tap shows its status
			bob.ButtonClick(string.Empty);
			// A claimed invite's tap opens its status modal instead of claiming again.
			Assert.Equal("20 BONUS DAYS LEFT", Text(ModalTypes.InviteStatusModal, "BonusDaysLeft"));
			Top<Modal>(ModalTypes.InviteStatusModal).CloseButtonPressed();

			// An invite with nothing pending goes straight to its status, here 28 days.
			Row<InvitesScrollerItem>(i => i.PlayerName.text == "PalPam").ButtonClick(string.Empty);
			Assert.Equal("28 BONUS DAYS LEFT", Text(ModalTypes.InviteStatusModal, "BonusDaysLeft"));
		}

		[Fact]
		public void RowsScrolledOntoOlderInvitesShowOnlyTheirOwnRewards()
		{
			// Invite i is accepted i hours before a fixed time, so Friend1 is the newest, and only
			// invites 1 to 10 carry spins.
			Launch.Serve(data => data.Invites = Enumerable.Range(1, 40).Select(i => new GameServer.InviteData
			{
				InviteId = i, DisplayName = "Friend" + i, DaysLeft = 20, PendingTickets = 1, PendingSpins = i <= 10 ? 5 : 0,
				DateAcceptedInvite = new DateTime(2025, 5, 1).AddHours(-i).ToString("s") + "Z"
			}).ToList(), ScrolledInvites);
		}

		// the ten newest invites have spins to claim; the rows scrolled off the top are used again for older ones
		private static void ScrolledInvites(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("MyInvites");
			Row<InvitesScrollerItem>(i => i.PlayerName.text == "Friend10");
			// The first page ends before Friend40, so the scroller is asked for more until all 40
			// ids are listed.
			MyInvitesPage.Instance.GetComponentInChildren<AvatarScroller>().GetMoreRight();
			Game.Until(() => MyInvitesPage.Instance.MyInviteIds.Count == 40, "the older invites are listed");
			// Two 1400-pixel drags move the list far enough that rows scrolled off the top are
			// reused for older invites, down to Friend35.
			DragUp(Rows<InvitesScrollerItem>()[0], 1400);
			DragUp(Rows<InvitesScrollerItem>()[0], 1400);
			Row<InvitesScrollerItem>(i => i.PlayerName.text == "Friend35");
			// A row's Pos below 10 is one of the ten invites with spins, so SpinsPanel has to be
			// active for exactly those rows, reused ones included.
			Assert.All(Rows<InvitesScrollerItem>(), r => Assert.Equal(r.Pos < 10, r.SpinsPanel.activeSelf));
		}

		[Fact]
		public void AnUnknownCodeIsRefusedAndAnIdentifierThatDoesNotFitWaitsAsARequest() { Launch.Serve(PrivateGameRules); }

		private static void PrivateGameRules(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var menu = Menu();
			menu.changeScene("PrivateGames");
			PrivateGamePage.Instance.Code.text = "NOSUCHCODE";
			PrivateGamePage.Instance.EnterCodeClick();
			Assert.Equal("No private game has that code.", Text(ModalTypes.ErrorOneLine, "Subtitle"));
			Top<Modal>(ModalTypes.ErrorOneLine).PositiveButtonPressed();
			// The code in lower case is still accepted.
			PrivateGamePage.Instance.Code.text = "picnic2025";
			PrivateGamePage.Instance.EnterCodeClick();
			var welcome = Top<PGWelcomeModal>(ModalTypes.PGWelcomeModal);
			// An identifier that does not fit the game only sends a request rather than joining.
			welcome.Identifier.text = "pat@mail.example";
			welcome.SendRequestClick();
			// The request puts game 1 in the page's ids at once.
			Game.Until(() => PrivateGamePage.Instance.PrivateGameIds.Contains(1), "the request is sent");

			// the page opened again lists the request from the server
			Input.PressKey(KeyCode.Escape);
			Game.Until(() => PrivateGamePage.Instance == null, "the page is closed");
			menu.changeScene("PrivateGames");
			Row<PrivateGamesScrollerItem>(i => i.Name.text == "Acme Company Picnic").OnClick();
			Assert.Equal("CANCEL REQUEST", Top<PGWelcomeModal>(ModalTypes.PGStatusModal).ButtonText.text);
			// The server keeps the request at status 0, and the game's prize 103 stays hidden from
			// this player.
			Assert.Equal(0, Account(server).PrivateGames[1]);
			Assert.DoesNotContain(103, Game.VisiblePrizes(server));
		}

		[Fact]
		public void RecentDrawingsOpenTheRaffleWithItsWinnerAndJackpotsListNewestFirst() { Launch.Serve(RecentRules); }

		private static void RecentRules(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Menu().changeScene("RecentPrizes");
			Row<RecentPrizeMenuScrollerItem>(i => i.Title.text == "DRAWINGS").ButtonClick(string.Empty);
			var drawing = Row<RecentPrizeScrollerItem>(i => i.Name.text == "Weekend Getaway");
			Assert.Equal("LuckyLou", drawing.WinnerName.text);
			drawing.SpawnDetailsModal();
			// A drawing's details list the winner in a row headed "WINNING TAPPER".
			var winner = Row<RaffleDetailsinfoScrollerItem>(i => i.HeaderText.text == "WINNING TAPPER");
			Assert.Equal("LuckyLou", winner.GetComponentInChildren<PrizeDetailsPrefab>().TextBox.text);
			ModalManager.Instance.RemoveAllModals();

			Row<RecentPrizeMenuScrollerItem>(i => i.Title.text == "JACKPOTS").ButtonClick(string.Empty);
			Game.Until(() => RecentPrizePage.Instance.Jackpots.Count == 2, "the jackpots are listed");
			// The jackpots list newest first.
			Assert.Equal(new[] { "TapQueen", "SpinSam" }, RecentPrizePage.Instance.Jackpots.Select(j => j.WinnerName));
			// For a jackpot the name field shows its coin amount.
			Assert.Equal("10,800 COINS", Row<RecentPrizeScrollerItem>(i => i.WinnerName.text == "TapQueen").Name.text);
		}

		[Fact]
		public void APurchaseTheServerRefusesShowsWhyAndChangesNothing() { Launch.Serve(RefusedPurchase); }

		private static void RefusedPurchase(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// Only the server's balance is lowered; the app still shows 1,100, so the refusal that
			// follows has to come from the server.
			Change(server, a => a.Coins = 100);
			Menu().LaunchAvatarSelection();
			Row<AvatarScrollerItem>(i => i.ID == 10).ButtonClick(string.Empty);
			Top<Modal>(ModalTypes.YesNoModal).PositiveButtonPressed();
			Assert.Equal("You don't have enough COINS to buy Avatar 10.", Text(ModalTypes.ErrorOneLine, "Subtitle"));
			// After the refusal the app keeps its balance and does not add the avatar.
			Assert.Equal(1100, Player.Instance.Coins);
			Assert.DoesNotContain(10, Player.Instance.AvatarInventory);
			Assert.DoesNotContain(10, Account(server).AvatarInventory);
		}

		[Fact]
		public void MessagesComeAPageAtATimeNewestFirst() { Launch.Serve(MessagePages); }

		private static void MessagePages(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Change(server, a => a.Messages = Enumerable.Range(1, 25).Select(i => new GameServer.MessageData { Id = i, MessageType = 3, Subject = "Note " + i }).ToList());
			Menu().changeScene("Messages");
			Row<MessageScrollerItem>(i => i.ID == 25);
			// Of 25 messages only the first page of 20 is listed until more are asked for.
			Assert.Equal(20, MessagesPage.Instance.Messages.Count);
			MessagesPage.Instance.GetComponentInChildren<AvatarScroller>().GetMoreRight();
			Game.Until(() => MessagesPage.Instance.Messages.Count == 25, "the next page is added");
			// After the second page all 25 run newest first, 25 down to 1.
			Assert.Equal(Enumerable.Range(1, 25).Reverse(), MessagesPage.Instance.Messages.Select(m => m.ID));
		}

		[Fact]
		public void ABoardShorterThanTheOneBeforeShowsOnlyItsOwnRows() { Launch.Serve(ShorterBoard); }

		private static void ShorterBoard(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			lock (server.Sync)
			{
				server.Data.Settings.First(s => s.name == "leaderboard_items").value = 30; // raised after the app read it
				for (var i = 0; i < 30; i++) server.Data.Accounts["rich" + i] = new GameServer.Account { UserId = 200 + i, DisplayName = "Rich " + i, Coins = 5000 + i };
			}
			Menu().changeScene("TopTappers");
			Row<LeaderboardMenuScrollerItem>(i => i.Title.text == "TOP COIN HOARDERS").ButtonClick(string.Empty);
			// All 30 added hoarders fill the coin board.
			Game.Until(() => Rows<LeaderboardPanel>().Length == 30, "the 30 hoarders are shown");
			Row<LeaderboardMenuScrollerItem>(i => i.Title.text == "DAILY 3x3 PUZZLE").ButtonClick(string.Empty);
			Game.Until(() => Rows<LeaderboardPanel>()[0].displayNameText.text == "Empty", "the daily board is shown");
			// The daily board that replaces it shows 25 rows, all "Empty", with none left over
			// from the 30-row board.
			Assert.Equal(Enumerable.Repeat("Empty", 25), Rows<LeaderboardPanel>().Select(r => r.displayNameText.text));
		}

		[Fact]
		public void DailyMiniGameBoardsRankTheFastestTimes() { Launch.Serve(DailyBoard); }

		private static void DailyBoard(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			lock (server.Sync)
			{
				var level = server.Data.Minigames.First(g => g.Id == 0).Levels.First(l => l.Level == 1);
				var midnight = DateTime.UtcNow.AddHours(-7).Date.AddHours(7); // the game's day begins at midnight UTC-7
				// A daily board is keyed by the level id, a slash and the start of the game's day
				// in sortable "s" format.
				server.Data.Leaderboards[level.LevelId + "/" + midnight.ToString("s")] = new System.Collections.Generic.List<GameServer.Leader>
				{
					new GameServer.Leader { UserId = 7, UserDisplayName = "Slow", UserScore = 75.5f },
					new GameServer.Leader { UserId = 8, UserDisplayName = "Fast", UserScore = 12.25f }
				};
			}
			Menu().changeScene("TopTappers");
			Row<LeaderboardMenuScrollerItem>(i => i.Title.text == "DAILY 3x3 PUZZLE").ButtonClick(string.Empty);
			Game.Until(() => Rows<LeaderboardPanel>().Any(r => r.displayNameText.text == "Fast"), "the board is shown");
			var rows = Rows<LeaderboardPanel>().Take(3).Select(r => r.placeText.text + " " + r.displayNameText.text + " " + r.tapcountText.text);
			// Scores are seconds shown as minutes:seconds with two decimals, lowest first: 12.25
			// becomes 0:12.25 and 75.5 becomes 1:15.50.
			Assert.Equal(new[] { "1. Fast 0:12.25", "2. Slow 1:15.50", "3. Empty -" }, rows);
		}
	}
}
