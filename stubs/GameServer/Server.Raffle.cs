// Stands in for the AlmeRia game server: player statistics and the weekly raffle (SERVER.md 5.18-5.20).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class GameServer
{
	/// <summary>Taps the player used today, in the last 7 days and ever (by the game's day); taps and prizes of the whole game.</summary>
	object GetPlayerOverview(Account account, JsonElement[] args)
	{
		var today = Today();
		return new
		{
			Success = true,
			LifetimeTaps = account.TapsByDay.Values.Sum(),
			WeeklyTaps = account.TapsByDay.Where(d => d.Key > today.AddDays(-7)).Sum(d => d.Value),
			DailyTaps = account.TapsByDay.GetValueOrDefault(today),
			GameLifetimeTaps = Data.Prizes.Sum(p => p.TapCount),
			GameLifetimePrizes = Data.Prizes.Count(p => p.Status == PrizeStatus.Ended),
			DatePlayerWasCreated = account.Created.ToString("o")
		};
	}

	/// <summary>The current raffle, the player's tickets (earned by taps) and last week's winner.</summary>
	object GetRaffleDetails(Account account, JsonElement[] args)
	{
		Draw();
		var raffle = Data.Raffle;
		return new
		{
			Success = true,
			UserCurrentRaffleTickets = account.RaffleTickets,
			TapsToUserNextRaffleTicket = account.TapsToNextRaffleTicket,
			rafflePrize = raffle,
			WinnerDisplayName = raffle.LastWinnerName,
			WinnerAvatarId = raffle.LastWinnerAvatarId,
			HasBonus = raffle.HasBonus && account.RaffleBonusClaimed != raffle.Id
		};
	}

	/// <summary>Arguments: raffle id, Guid. A Buy Now click; pays the raffle's bonus once per raffle.</summary>
	object BuyNow(Account account, JsonElement[] args)
	{
		var raffle = Data.Raffle;
		if (Int(args, 0) != raffle.Id)
			return Fail("This raffle has ended.");
		raffle.BuyNowClicks++;
		if (raffle.HasBonus && account.RaffleBonusClaimed != raffle.Id)
		{
			account.RaffleBonusClaimed = raffle.Id;
			account.Coins += Setting("coins_for_raffle_more_info_click");
		}
		return new { Success = true };
	}

	/// <summary>Milliseconds until the drawing.</summary>
	private long RaffleMs()
	{
		Draw();
		return (long)(Data.Raffle.DrawingUtc - DateTime.UtcNow).TotalMilliseconds;
	}

	/// <summary>Once the drawing time has passed: a winner drawn by tickets, tickets cleared, the next raffle a week later.</summary>
	private void Draw()
	{
		var raffle = Data.Raffle;
		while (DateTime.UtcNow >= raffle.DrawingUtc)
		{
			var players = Data.Accounts.Values.Where(a => a.RaffleTickets > 0).ToList();
			if (players.Count > 0)
			{
				int roll = Random.Next(players.Sum(a => a.RaffleTickets));
				var winner = players.First(a => (roll -= a.RaffleTickets) < 0);
				raffle.LastWinnerName = winner.DisplayName;
				raffle.LastWinnerAvatarId = winner.AvatarId;
			}
			foreach (var player in players)
				player.RaffleTickets = 0;
			raffle.Id++;
			raffle.DrawingUtc = raffle.DrawingUtc.AddDays(7);
		}
	}
}
