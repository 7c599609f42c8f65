// Stands in for the AlmeRia game server: the lists of the recent winners, leaderboards, messages, invites and private
// games pages, and the coin store purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

public partial class GameServer
{
	/// <summary>Items of a paged list in one reply.</summary>
	private const int PageSize = 20;

	/// <summary>The mini-game boards of TopTapperPage's menu: mini-game id = index / 2, level = index % 2 + 1.</summary>
	private static readonly string[] DailyBoards = { "DAILY 3x3 PUZZLE", "DAILY 4x4 PUZZLE", "DAILY 3 LIFE BRICK TAPPER", "DAILY 1 LIFE BRICK TAPPER" };

	/// <summary>Arguments: the list (PRIZES, DRAWINGS, MILESTONES, TAPOFFS or JACKPOTS), how many the client holds. Newest first.</summary>
	object GetRecentPrizes(Account account, JsonElement[] args)
	{
		IEnumerable<object> items;
		string list = Str(args, 0);
		switch (list)
		{
			case "PRIZES":
			case "TAPOFFS":
				items = Data.Prizes.Where(p => p.Status == PrizeStatus.Ended && p.IsTapOff == (list == "TAPOFFS") && (p.PrivateGameId == 0 || Visible(p, account)))
					.OrderByDescending(p => p.DateWonUtc);
				break;
			case "DRAWINGS":
				items = LastDrawing();
				break;
			case "MILESTONES":
				items = MilestoneWins().OrderByDescending(w => w.awarded_utc);
				break;
			case "JACKPOTS":
				items = Data.SlotMachine.Winners.OrderByDescending(w => w.awarded_utc);
				break;
			default:
				return Fail("There is no list " + list + ".");
		}
		return new { Success = true, Items = items.Skip(Int(args, 1)).Take(PageSize).ToList() };
	}

	/// <summary>The stand-in keeps one past drawing: last week's, with the current raffle's details and last week's winner.</summary>
	private IEnumerable<object> LastDrawing()
	{
		Draw();
		var raffle = Data.Raffle;
		if (raffle.LastWinnerName == null)
			return new object[0];
		var drawing = Json(raffle).AsObject();
		drawing["Id"] = raffle.Id - 1;
		drawing["Status"] = 2;
		drawing["DrawingUtc"] = raffle.DrawingUtc.AddDays(-7);
		drawing["WinnerDisplayName"] = raffle.LastWinnerName;
		drawing["WinnerAvatarId"] = raffle.LastWinnerAvatarId;
		return new object[] { drawing };
	}

	/// <summary>Coins paid by prize milestones, to the tap that reached each one (of the taps this server logged).</summary>
	private IEnumerable<JackpotWin> MilestoneWins()
	{
		foreach (var prize in Data.Prizes)
			foreach (var milestone in prize.Milestones.Where(m => m.CoinsAwarded > 0))
			{
				var tap = prize.TapLog.FirstOrDefault(t => t.TapPosition >= milestone.MilestoneTapNumber);
				var player = tap == null ? null : Data.Accounts.Values.FirstOrDefault(a => a.UserId == tap.UserId);
				if (player != null)
					yield return new JackpotWin { coins_won = milestone.CoinsAwarded, awarded_utc = tap.Utc, avatar_id = player.AvatarId, display_name = player.DisplayName };
			}
	}

	/// <summary>
	/// Argument: the board's name (TopTapperPage's menu). TOP TAPPERS (taps used), TOP TAP HOARDERS (taps held), TOP COIN
	/// SPENDERS, TOP COIN HOARDERS (coins held) rank the accounts; the DAILY boards are the mini-game levels' of today.
	/// </summary>
	object GetLeaderboard(Account account, JsonElement[] args)
	{
		string board = Str(args, 0);
		int count = Setting("leaderboard_items");
		int daily = Array.IndexOf(DailyBoards, board);
		if (daily >= 0)
		{
			var level = Data.Minigames.First(g => g.Id == daily / 2).Levels.First(l => l.Level == daily % 2 + 1);
			var leaders = Data.Leaderboards.GetValueOrDefault(level.LevelId + "/" + Today().ToString("s"), new List<Leader>());
			return new { Success = true, Leaders = leaders.OrderBy(l => l.UserScore).Take(count).ToList() };
		}
		Func<Account, int> value;
		switch (board)
		{
			case "TOP TAPPERS": value = a => a.TapsByDay.Values.Sum(); break;
			case "TOP TAP HOARDERS": value = a => a.Taps; break;
			case "TOP COIN SPENDERS": value = a => a.CoinsSpent; break;
			case "TOP COIN HOARDERS": value = a => a.Coins; break;
			default: return Fail("There is no leaderboard " + board + ".");
		}
		var ranked = Data.Accounts.Values.Where(a => value(a) > 0).OrderByDescending(value).Take(count).ToList();
		return new
		{
			Success = true,
			Leaders = ranked.Select((a, i) => new { Rank = i + 1, Username = a.DisplayName, UserID = a.UserId, AvatarID = a.AvatarId, Value = value(a) }).ToList()
		};
	}

	/// <summary>Argument: how many the client holds. The player's messages, newest first; listed ones count as read.</summary>
	object GetMessages(Account account, JsonElement[] args)
	{
		var page = Enumerable.Reverse(account.Messages).Skip(Int(args, 0)).Take(PageSize).ToList();
		foreach (var message in page)
			message.Read = true;
		return new { Success = true, Messages = page };
	}

	/// <summary>Argument: how many the client holds. The friends who joined with the player's code, newest first, with their pending rewards.</summary>
	object GetInvites(Account account, JsonElement[] args)
	{
		return new { Success = true, Invites = account.Invites.OrderByDescending(i => i.DateAcceptedInvite).Skip(Int(args, 0)).Take(PageSize).ToList() };
	}

	/// <summary>The private games the player joined or asked to join, with the player's status (0 requested, 1 accepted).</summary>
	object GetPrivateGames(Account account, JsonElement[] args)
	{
		var games = new JsonArray();
		foreach (var game in Data.PrivateGames.Where(g => account.PrivateGames.ContainsKey(g.Id)))
		{
			var node = Json(game).AsObject();
			node["Status"] = account.PrivateGames[game.Id];
			node["StatusMessage"] = account.PrivateGames[game.Id] == 1 ? "Welcome to " + game.Name + "!" : "Your request to join " + game.Name + " was sent.";
			games.Add(node);
		}
		return new { Success = true, PrivateGames = games };
	}

	/// <summary>Argument: store id. Buys a coin-store item: a boost (+1), an avatar (owned from now) or merchandise (to ship).</summary>
	object PurchaseStoreItem(Account account, JsonElement[] args)
	{
		var item = Data.StoreItems.FirstOrDefault(i => i.Id == Int(args, 0) && i.StoreCategory != 3);
		if (item == null || !item.IsAvailable || item.Remaining == 0)
			return Fail("This item is not available.");
		var contents = JsonNode.Parse(item.Contents ?? "{}");
		if (item.StoreCategory == 1 && account.AvatarInventory.Contains((int)contents["avatarId"]))
			return Fail("You already own this avatar.");
		int cost = item.CoinCost.GetValueOrDefault();
		if (account.Coins < cost)
			return Fail("You don't have enough COINS to buy " + item.Name + ".");

		account.Coins -= cost;
		account.CoinsSpent += cost;
		if (item.Remaining != null)
			item.Remaining--;
		if (item.StoreCategory == 0)
			account.BoostCounts[(int)contents["boostId"]] = account.BoostCounts.GetValueOrDefault((int)contents["boostId"]) + 1;
		else if (item.StoreCategory == 1)
			account.AvatarInventory.Add((int)contents["avatarId"]);
		else
			account.Gifts.Add(item.Id);
		return new { Success = true, CoinsRemaining = account.Coins };
	}
}
