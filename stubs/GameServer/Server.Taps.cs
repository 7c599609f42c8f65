// Stands in for the AlmeRia game server: taps, boosts, tap-offs and prize details (SERVER.md 5.10-5.17).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class GameServer
{
	/// <summary>Arguments: prize id, Guid.</summary>
	object PlayTap(Account account, JsonElement[] args)
	{
		return Tap(account, Int(args, 0));
	}

	/// <summary>A tap of the auto-tap boost: as PlayTap.</summary>
	object TapPrize(Account account, JsonElement[] args)
	{
		return Tap(account, Int(args, 0));
	}

	private object Tap(Account account, int prizeId)
	{
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == prizeId);
		if (prize == null || !Visible(prize, account))
			return Fail("This prize has been removed!");
		var state = PrizeStateOf(account, prizeId);
		var boost = ActiveBoost(state);
		int tapsUsed = boost != null ? boost.TapMultiplier : 1;

		if (prize.Status == PrizeStatus.Ended)
		{
			if (prize.WinnerUserId == account.UserId || state.SawWinner)
				return Fail("This prize has ended.");
			// the first tap after someone else won: the tap is spent, a close tapper gets a ticket
			state.SawWinner = true;
			account.Taps = Math.Max(0, account.Taps - tapsUsed);
			int tickets = state.TapPosition * 10 >= prize.TapsRequired * 9 ? 1 : 0;
			account.RaffleTickets += tickets;
			return new
			{
				Success = true,
				PrizeId = prizeId,
				SomeoneElseWon = true,
				prize.WinnerTapsUsed,
				prize.WinnerBoostId,
				NameOfWinner = prize.WinnerDisplayName,
				MillisecondsSinceWon = (int)Math.Min(int.MaxValue, (DateTime.UtcNow - prize.DateWonUtc.GetValueOrDefault()).TotalMilliseconds),
				prize.WinnerAvatarId,
				TicketsAwarded = tickets,
				state.TapPosition,
				TapsRemaining = account.Taps,
				SpinsRemaining = account.Spins,
				CoinsRemaining = account.Coins
			};
		}
		if (prize.Status != PrizeStatus.Running)
			return Fail("This TAPOFF has not started yet.");
		if (account.Taps < 1)
			return Fail("You're out of TAPS.");
		if (DateTime.UtcNow < state.NextTapUtc)
			return new { Success = false, Message = "Tap too soon", MillisecondsToNextTap = Ms(state.NextTapUtc) };

		int from = prize.TapCount;
		prize.TapCount += tapsUsed;
		account.Taps = Math.Max(0, account.Taps - tapsUsed);
		state.TapPosition = prize.TapCount;
		state.TapsUsed += tapsUsed;
		int cooldown = (int)(prize.TapCooldownMs * (boost != null ? boost.CooldownFactor : 1));
		state.NextTapUtc = DateTime.UtcNow.AddMilliseconds(cooldown);
		account.TapsByDay[Today()] = account.TapsByDay.GetValueOrDefault(Today()) + tapsUsed;
		prize.TapLog.Add(new TapRecord { UserId = account.UserId, TapPosition = prize.TapCount, BoostId = boost != null ? boost.Id : 0 });

		var reply = Json(new { Success = true, PrizeId = prizeId, TapPosition = prize.TapCount, MillisecondsToNextTap = cooldown }).AsObject();

		// raffle tickets earned by taps
		int ticketsAwarded = 0;
		account.TapsToNextRaffleTicket -= tapsUsed;
		while (account.TapsToNextRaffleTicket <= 0)
		{
			ticketsAwarded++;
			account.TapsToNextRaffleTicket += Setting("taps_for_raffle_ticket");
		}

		// milestones passed by this tap
		int coins = 0, spins = 0, taps = 0;
		foreach (var milestone in prize.Milestones.Where(m => m.MilestoneTapNumber > from && m.MilestoneTapNumber <= prize.TapCount))
		{
			coins += milestone.CoinsAwarded;
			spins += milestone.SpinsAwarded;
			taps += milestone.TapsAwarded;
			ticketsAwarded += milestone.TicketsAwarded;
			if (milestone.AvatarAwarded != null)
			{
				reply["AvatarAwarded"] = milestone.AvatarAwarded.Value;
				if (!account.AvatarInventory.Contains(milestone.AvatarAwarded.Value))
					account.AvatarInventory.Add(milestone.AvatarAwarded.Value);
			}
			if (milestone.BoostAwarded != null)
			{
				reply["BoostAwarded"] = milestone.BoostAwarded.Value;
				account.BoostCounts[milestone.BoostAwarded.Value] = account.BoostCounts.GetValueOrDefault(milestone.BoostAwarded.Value) + 1;
			}
			reply["MilestoneWinner"] = Json(milestone);
		}
		account.Coins += coins;
		account.Spins += spins;
		account.Taps += taps;
		account.RaffleTickets += ticketsAwarded;
		reply["CoinsAwarded"] = coins;
		reply["SpinsAwarded"] = spins;
		reply["TapsAwarded"] = taps;
		reply["TicketsAwarded"] = ticketsAwarded;

		// the winning tap
		if (prize.TapCount >= prize.TapsRequired)
		{
			prize.Status = PrizeStatus.Ended;
			prize.Version++;
			prize.WinnerUserId = account.UserId;
			prize.WinnerDisplayName = account.DisplayName;
			prize.WinnerAvatarId = account.AvatarId;
			prize.WinnerTapsUsed = state.TapsUsed;
			prize.WinnerBoostId = boost != null ? boost.Id : 0;
			prize.DateWonUtc = DateTime.UtcNow;
			reply["IsWinningTap"] = true;
			reply["WinnerTapsUsed"] = prize.WinnerTapsUsed;
			reply["WinnerBoostId"] = prize.WinnerBoostId;
		}
		reply["SpecialFunctionality"] = Electric(prize);
		reply["TapsRemaining"] = account.Taps;
		reply["SpinsRemaining"] = account.Spins;
		reply["CoinsRemaining"] = account.Coins;
		return reply;
	}

	/// <summary>Arguments: prize id, boost id, Guid.</summary>
	object ApplyBoost(Account account, JsonElement[] args)
	{
		int prizeId = Int(args, 0), boostId = Int(args, 1);
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == prizeId);
		var boost = Data.Boosts.FirstOrDefault(b => b.Id == boostId);
		if (prize == null || !Visible(prize, account) || prize.Status != PrizeStatus.Running)
			return Fail("A boost cannot be used on this prize now.");
		if (boost == null || account.BoostCounts.GetValueOrDefault(boostId) < 1)
			return Fail("You don't have this boost.");
		var state = PrizeStateOf(account, prizeId);
		if (ActiveBoost(state) != null)
			return Fail("A boost is already active on this prize.");

		account.BoostCounts[boostId]--;
		state.BoostId = boostId;
		state.BoostEndUtc = DateTime.UtcNow.AddMinutes(boost.DurationMinutes);
		return new { Success = true, MillisecondsLeftInBoost = Ms(state.BoostEndUtc), MillisecondsToNextTap = Ms(state.NextTapUtc) };
	}

	/// <summary>Pays tapoff_coin_cost and joins the tap-off that is waiting for players, or opens one from the offer (Id -100).</summary>
	object JoinTapOff(Account account, JsonElement[] args)
	{
		var offer = Data.Prizes.FirstOrDefault(p => p.Id == -100);
		int cost = Setting("tapoff_coin_cost");
		if (offer == null)
			return Fail("There is no TAPOFF to join right now.");
		if (Data.Prizes.Any(p => p.IsTapOff && p.Status != PrizeStatus.Ended && p.Status != PrizeStatus.Open && p.TapoffPlayers.Any(x => x.UserId == account.UserId)))
			return Fail("You are already in a TAPOFF.");
		if (account.Coins < cost)
			return Fail("You don't have enough COINS to participate in a TAPOFF.");

		var game = Data.Prizes.FirstOrDefault(p => p.IsTapOff && p.Status == PrizeStatus.Queued);
		if (game == null)
		{
			game = JsonSerializer.Deserialize<PrizeData>(JsonSerializer.Serialize(offer, DataJson), DataJson);
			game.Id = Data.Prizes.Max(p => p.Id) + 1;
			game.Version = offer.Version + 1;
			game.Status = PrizeStatus.Queued;
			game.TapoffPlayers = new List<TapOffPlayer>();
			game.TapCount = 0;
			game.TapLog = new List<TapRecord>();
			Data.Prizes.Add(game);
		}
		account.Coins -= cost;
		account.CoinsSpent += cost;
		game.TapoffPlayers.Add(new TapOffPlayer { UserId = account.UserId, AvatarId = account.AvatarId, DisplayName = account.DisplayName });
		if (game.TapoffPlayers.Count >= game.TapOffPlayersNeeded)
		{
			game.Status = PrizeStatus.Running;
			game.Version++;
		}
		game.TapoffEstimatedWait = EstimatedWait(game);
		return new { Success = true, PrizeId = game.Id, PrizeStatus = (int)game.Status, game.TapoffEstimatedWait, game.TapoffPlayers };
	}

	/// <summary>Argument: the tap-off's prize id. Its status, players and estimated wait.</summary>
	object UpdateTapOff(Account account, JsonElement[] args)
	{
		int prizeId = Int(args, 0);
		var game = Data.Prizes.FirstOrDefault(p => p.Id == prizeId && p.IsTapOff && p.Status != PrizeStatus.Open);
		if (game == null || !game.TapoffPlayers.Any(p => p.UserId == account.UserId))
			return Fail("You are not in this TAPOFF.");
		game.TapoffEstimatedWait = EstimatedWait(game);
		return new { Success = true, PrizeStatus = (int)game.Status, game.TapoffEstimatedWait, game.TapoffPlayers };
	}

	/// <summary>Argument: prize id. The latest taps and the players who used most taps on it.</summary>
	object PrizeTaps(Account account, JsonElement[] args)
	{
		int prizeId = Int(args, 0);
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == prizeId);
		if (prize == null)
			return Fail("This prize has been removed!");
		var players = Data.Accounts.Values.ToDictionary(a => a.UserId);
		return new
		{
			Success = true,
			CurrentTappers = prize.TapLog.AsEnumerable().Reverse().Take(10).Where(t => players.ContainsKey(t.UserId)).Select(t => new
			{
				t.TapPosition,
				t.UserId,
				UserAvatarId = players[t.UserId].AvatarId,
				t.BoostId,
				UserDisplayName = players[t.UserId].DisplayName
			}),
			TopTappers = players.Values.Where(a => a.Prizes.ContainsKey(prizeId) && a.Prizes[prizeId].TapsUsed > 0).OrderByDescending(a => a.Prizes[prizeId].TapsUsed).Take(10).Select(a => new
			{
				a.Prizes[prizeId].TapsUsed,
				a.UserId,
				UserAvatarId = a.AvatarId,
				a.Prizes[prizeId].BoostId,
				UserDisplayName = a.DisplayName
			})
		};
	}

	/// <summary>Arguments: prize id, Guid. A Buy Now click; pays the prize's Buy Now bonus once.</summary>
	object PrizeBuyNow(Account account, JsonElement[] args)
	{
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == Int(args, 0));
		if (prize == null)
			return Fail("This prize has been removed!");
		prize.BuyNowClicks++;
		if (prize.HasBuyNowBonus && account.BuyNowClaimed.Add(prize.Id))
			account.Coins += Setting("coins_for_buy_now_link_click");
		return new { Success = true };
	}

	/// <summary>Arguments: prize id, link kind (0 Facebook .. 8 map), Guid.</summary>
	object UpdateSponsorData(Account account, JsonElement[] args)
	{
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == Int(args, 0));
		if (prize == null)
			return Fail("This prize has been removed!");
		prize.SponsorClicks[Int(args, 1)] = prize.SponsorClicks.GetValueOrDefault(Int(args, 1)) + 1;
		return new { Success = true };
	}

	private static PrizeState PrizeStateOf(Account account, int prizeId)
	{
		PrizeState state;
		if (!account.Prizes.TryGetValue(prizeId, out state))
			account.Prizes[prizeId] = state = new PrizeState();
		return state;
	}

	private BoostData ActiveBoost(PrizeState state)
	{
		return DateTime.UtcNow < state.BoostEndUtc ? Data.Boosts.FirstOrDefault(b => b.Id == state.BoostId) : null;
	}

	/// <summary>Two minutes for each player still missing.</summary>
	private static string EstimatedWait(PrizeData game)
	{
		int missing = game.TapOffPlayersNeeded - game.TapoffPlayers.Count;
		return missing <= 0 ? "less than a minute" : missing * 2 + " minutes";
	}
}
