// Stands in for the AlmeRia game server: accounts, start-up and data sync (SERVER.md 5.1-5.9).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

public partial class GameServer
{
	/// <summary>Arguments: refresh token, "true" x6, {prize id: version} the client holds.</summary>
	[Open]
	object Startup(Account ignored, JsonElement[] args)
	{
		string refreshToken = Str(args, 0);
		var account = Data.Accounts.Values.FirstOrDefault(a => refreshToken != null && a.RefreshToken == refreshToken);
		if (account != null)
			NewDay(account);

		var held = new Dictionary<int, int>();
		if (args.Length > 7 && args[7].ValueKind == JsonValueKind.Object)
			foreach (var entry in args[7].EnumerateObject())
				held[int.Parse(entry.Name)] = (int)entry.Value.GetDouble();

		var visible = Data.Prizes.Where(p => Visible(p, account)).ToList();
		var reply = account != null ? Tokens(account, false) : new JsonObject { ["Success"] = true };
		reply["AdNetworks"] = Json(Data.AdNetworks);
		reply["IapCatalog"] = Json(Data.StoreItems.Where(i => i.StoreCategory == 3));
		reply["NextRaffleInMs"] = RaffleMs();
		reply["SpinnerSlices"] = Json(Data.SpinnerSlices);
		reply["JackpotAmount"] = Data.SlotMachine.JackpotAmount;
		reply["Settings"] = Json(Data.Settings);
		reply["UserProperties"] = account != null ? Json(UserProperties(account)) : new JsonObject { ["UserPrizeData"] = new JsonArray() };
		reply["Prizes"] = Json(visible.Where(p => !held.ContainsKey(p.Id) || held[p.Id] != p.Version));
		reply["Boosts"] = Json(Data.Boosts);
		reply["PrizesToRemove"] = Json(held.Keys.Where(id => !visible.Any(p => p.Id == id)));
		return reply;
	}

	/// <summary>Renews the access token of the account of the X-Refresh-Token header.</summary>
	[Open]
	object RefreshAuthUser(Account ignored, JsonElement[] args)
	{
		var account = Data.Accounts.Values.FirstOrDefault(a => _refreshHeader != null && a.RefreshToken == _refreshHeader);
		if (account == null)
			return Fail("Please sign in again.");
		Data.Accounts.Remove(account.AccessToken);
		account.AccessToken = Guid.NewGuid().ToString("N");
		account.TokenIssued = DateTime.UtcNow;
		Data.Accounts[account.AccessToken] = account;
		return Tokens(account, false);
	}

	/// <summary>A new guest account with the starting balances and the messages, credited with what they give.</summary>
	[Open]
	object AutoRegister(Account ignored, JsonElement[] args)
	{
		var account = new Account
		{
			UserId = Data.NextUserId++,
			AccessToken = Guid.NewGuid().ToString("N"),
			RefreshToken = Guid.NewGuid().ToString("N"),
			TokenIssued = DateTime.UtcNow,
			Created = DateTime.UtcNow,
			Taps = Setting("starting_taps"),
			Coins = Setting("starting_coins") + Data.Messages.Sum(m => m.CoinAmount),
			Spins = Setting("starting_spins") + Data.Messages.Sum(m => m.SpinAmount),
			RaffleTickets = Data.Messages.Sum(m => m.TicketAmount),
			TapsToNextRaffleTicket = Setting("taps_for_raffle_ticket"),
			NextBonusUtc = DateTime.UtcNow.AddMinutes(Setting("minutes_for_bonus")),
			AvatarInventory = Data.StartingAvatars.ToList(),
			AvatarId = Data.StartingAvatars.FirstOrDefault(),
			Messages = Copy(Data.Messages),
			Invites = Copy(Data.Invites)
		};
		account.DisplayName = "Tapper" + account.UserId;
		account.PlayerInviteCode = "TAP" + account.UserId;
		NewDay(account);
		Data.Accounts[account.AccessToken] = account;
		return Tokens(account, true);
	}

	/// <summary>Every prize the player sees, as {Id, V}; the stop message while there is one.</summary>
	object GetGameData(Account account, JsonElement[] args)
	{
		return new
		{
			Data.StopMessage,
			Prizes = Data.Prizes.Where(p => Visible(p, account)).Select(p => new { p.Id, V = p.Version }),
			NextRaffleInMs = RaffleMs(),
			Data.SlotMachine.JackpotAmount,
			UserProperties = UserProperties(account)
		};
	}

	/// <summary>Argument: the prize ids whose details the client needs.</summary>
	object PlayGameData(Account account, JsonElement[] args)
	{
		var ids = args.Length > 0 && args[0].ValueKind == JsonValueKind.Array ? args[0].EnumerateArray().Select(e => (int)e.GetDouble()).ToList() : new List<int>();
		var prizes = Data.Prizes.Where(p => ids.Contains(p.Id) && Visible(p, account)).ToList();
		return new { Prizes = prizes, Boosts = Data.Boosts, PrizesToRemove = ids.Where(id => !prizes.Any(p => p.Id == id)) };
	}

	[Open]
	object GetCoinStoreItems(Account account, JsonElement[] args)
	{
		return Data.StoreItems.Where(i => i.StoreCategory != 3);
	}

	[Open]
	object GetInAppItems(Account account, JsonElement[] args)
	{
		return new { CurrentIapItems = Data.StoreItems.Where(i => i.StoreCategory == 3) };
	}

	[Open]
	object AdNetworks(Account account, JsonElement[] args)
	{
		return Data.AdNetworks;
	}

	/// <summary>Arguments: push token, enabled.</summary>
	object NotificationPreference(Account account, JsonElement[] args)
	{
		account.NotificationToken = Str(args, 0);
		account.NotificationsOn = args.Length > 1 && args[1].ValueKind == JsonValueKind.True;
		return new { Success = true };
	}

	private JsonObject Tokens(Account account, bool newUser)
	{
		var reply = new JsonObject
		{
			["Success"] = true,
			["AccessToken"] = account.AccessToken,
			["RefreshToken"] = account.RefreshToken,
			["TokenIssueDate"] = account.TokenIssued.ToString("o"),
			["TokenExpirationDate"] = account.TokenIssued.AddDays(1).ToString("o")
		};
		if (newUser)
			reply["NewUser"] = true;
		return reply;
	}

	/// <summary>The player's balances and profile (SERVER.md 3.2).</summary>
	public object UserProperties(Account a)
	{
		return new
		{
			UserPrizeData = a.Prizes.Select(p => new
			{
				PrizeId = p.Key,
				p.Value.TapPosition,
				MillisecondsToNextTap = Ms(p.Value.NextTapUtc),
				p.Value.BoostId,
				MillisecondsLeftInBoost = Ms(p.Value.BoostEndUtc),
				SpecialFunctionality = Data.Prizes.Where(x => x.Id == p.Key).Select(Electric).FirstOrDefault()
			}),
			BuyNowBonusIds = Data.Prizes.Where(p => p.HasBuyNowBonus && !a.BuyNowClaimed.Contains(p.Id)).Select(p => p.Id),
			BoostCounts = Data.Boosts.Select(b => new { id = b.Id, c = a.BoostCounts.GetValueOrDefault(b.Id) }),
			a.UserId,
			a.Taps,
			a.Coins,
			a.Spins,
			a.Videos,
			TapsUsed = a.TapsByDay.Values.Sum(),
			a.PrizeShares,
			Minigames = a.Plays.GetValueOrDefault(0),
			BrickTappers = a.Plays.GetValueOrDefault(1),
			Messages = a.Messages.Count(m => !m.Read),
			a.AvatarId,
			a.AvatarInventory,
			UnclaimedInviteRewards = a.Invites.Count(i => i.PendingSpins + i.PendingTickets > 0),
			a.TapsToNextRaffleTicket,
			SpinBonusNextAvailableMilliseconds = Ms(a.NextBonusUtc),
			a.Zipcode,
			a.DisplayName,
			a.PlayerInviteCode,
			a.EmailAddress,
			ZipCodeRewarded = a.Zipcode != null,
			DisplayNameRewarded = false,
			EmailRewarded = a.EmailAddress != null,
			IsInvited = false
		};
	}

	/// <summary>Public, local, ended prizes and the tap-off offer are seen by all; a tap-off game by its players; a private game's prizes by accepted members.</summary>
	public bool Visible(PrizeData prize, Account account)
	{
		if (prize.PrivateGameId != 0)
			return account != null && account.PrivateGames.GetValueOrDefault(prize.PrivateGameId) == 1;
		if (prize.IsTapOff && prize.Status != PrizeStatus.Open)
			return account != null && prize.TapoffPlayers.Any(p => p.UserId == account.UserId);
		return true;
	}

	/// <summary>The TAP button turns electric (SpecialFunctionality 1) in the last tenth of a prize.</summary>
	private static int Electric(PrizeData prize)
	{
		return prize.Status == PrizeStatus.Running && prize.TapCount * 10 >= prize.TapsRequired * 9 ? 1 : 0;
	}

	private static List<T> Copy<T>(List<T> records)
	{
		return JsonSerializer.Deserialize<List<T>>(JsonSerializer.Serialize(records, DataJson), DataJson);
	}
}
