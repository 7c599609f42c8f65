// Stands in for the AlmeRia game server: mini-games (0 slide puzzle, 1 brick tapper) and the slot machine (SERVER.md 5.26-5.35).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class GameServer
{
	// pay lines 1-9: the row (0 top, 1 middle, 2 bottom) on each of the 5 reels
	private static readonly int[][] PayLines =
	{
		new[] { 1, 1, 1, 1, 1 }, new[] { 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 2 },
		new[] { 0, 1, 2, 1, 0 }, new[] { 2, 1, 0, 1, 2 }, new[] { 1, 2, 1, 0, 1 },
		new[] { 1, 0, 1, 2, 1 }, new[] { 0, 0, 1, 0, 0 }, new[] { 2, 2, 1, 2, 2 }
	};

	// slot symbols 0-7 (bar, two bars, three bars, seven, bell, coin, almeria, tappertina) -> their "3,4,5 in a row" setting
	private static readonly string[] LinePays = { "onebar_linepays", "twobar_linepays", "threebar_linepays", "sevens_linepays", "bells_linepays", "coins_linepays", null, "tappertina_linepays" };

	private const int Almeria = 6;

	/// <summary>Argument: 0 puzzle, 1 brick tapper. The game's settings while the player has plays left today.</summary>
	object GameCheckPayout(Account account, JsonElement[] args)
	{
		var game = Data.Minigames.FirstOrDefault(g => g.Id == Int(args, 0));
		if (game == null)
			return Fail("This game is not available.");
		if (account.Plays.GetValueOrDefault(game.Id) < 1)
			return Fail("You have no plays left today.");
		var reply = Json(game).AsObject();
		reply["Success"] = true;
		return reply;
	}

	/// <summary>Argument: Guid. More puzzle plays for minigame_coin_cost coins.</summary>
	object GameDailyIncrement(Account account, JsonElement[] args)
	{
		return BuyPlays(account, 0);
	}

	object GameDailyIncrementBrickTapper(Account account, JsonElement[] args)
	{
		return BuyPlays(account, 1);
	}

	private object BuyPlays(Account account, int gameId)
	{
		int cost = Setting("minigame_coin_cost");
		if (account.Coins < cost)
			return Fail("You don't have enough COINS.");
		account.Coins -= cost;
		account.CoinsSpent += cost;
		account.Plays[gameId] = account.Plays.GetValueOrDefault(gameId) + 1;
		return new { Success = true, CoinsRemining = account.Coins, PlaysRemining = account.Plays[gameId] };
	}

	/// <summary>Arguments: mini-game id, level id, Guid. Starts a puzzle game.</summary>
	object MinigameStartEvent(Account account, JsonElement[] args)
	{
		return StartUserGame(account, args);
	}

	/// <summary>Arguments: mini-game id, level id, Guid. Starts a brick-tapper game.</summary>
	object StartGame(Account account, JsonElement[] args)
	{
		return StartUserGame(account, args);
	}

	private object StartUserGame(Account account, JsonElement[] args)
	{
		var game = Data.Minigames.FirstOrDefault(g => g.Id == Int(args, 0));
		if (game == null || !game.Levels.Any(l => l.LevelId == Int(args, 1)))
			return Fail("This game is not available.");
		if (account.Plays.GetValueOrDefault(game.Id) < 1)
			return Fail("You have no plays left today.");
		account.Plays[game.Id]--;
		var userGame = new UserGame { Id = Data.NextUserGameId++, UserId = account.UserId, MinigameId = game.Id, LevelId = Int(args, 1) };
		Data.UserGames[userGame.Id] = userGame;
		return new { Success = true, UserGameId = userGame.Id, CurrentUserCoinCount = account.Coins, Minigames = account.Plays[game.Id] };
	}

	/// <summary>Arguments: user game id, seconds (0 when not finished). Ends a puzzle game.</summary>
	object EndMinigameEvent(Account account, JsonElement[] args)
	{
		return EndUserGame(account, args);
	}

	/// <summary>Arguments: user game id, seconds (0 when bricks remain). Ends a brick-tapper game.</summary>
	object EndGame(Account account, JsonElement[] args)
	{
		return EndUserGame(account, args);
	}

	/// <summary>
	/// A finish under the level's Threshold pays its Below rewards, a slower one its Above rewards, an unfinished game
	/// only the Below coins. The time goes on the level's leaderboard of the day (the player's best).
	/// </summary>
	private object EndUserGame(Account account, JsonElement[] args)
	{
		UserGame userGame;
		if (!Data.UserGames.TryGetValue(Int(args, 0), out userGame) || userGame.UserId != account.UserId)
			return Fail("This game was not found.");
		if (userGame.Result != null)
			return userGame.Result;

		float seconds = Float(args, 1);
		var level = Data.Minigames.First(g => g.Id == userGame.MinigameId).Levels.First(l => l.LevelId == userGame.LevelId);
		string key = level.LevelId + "/" + Today().ToString("s");
		List<Leader> leaders;
		if (!Data.Leaderboards.TryGetValue(key, out leaders))
			Data.Leaderboards[key] = leaders = new List<Leader>();
		if (seconds > 0)
		{
			var mine = leaders.FirstOrDefault(l => l.UserId == account.UserId);
			if (mine == null)
				leaders.Add(mine = new Leader { UserId = account.UserId, UserScore = seconds });
			mine.UserScore = Math.Min(mine.UserScore, seconds);
			mine.UserAvatarId = account.AvatarId;
			mine.UserDisplayName = account.DisplayName;
			account.Coins += seconds < level.Threshold ? level.CoinsRewardBelow : level.CoinsRewardAbove;
			account.Spins += seconds < level.Threshold ? level.SpinsRewardBelow : level.SpinsRewardAbove;
		}
		else
			account.Coins += level.CoinsRewardBelow;

		userGame.Result = new
		{
			Success = true,
			CoinsRemining = account.Coins,
			SpinsRemaining = account.Spins,
			CurrentLeaders = leaders.OrderBy(l => l.UserScore).Take(Setting("leaderboard_items")).ToList()
		};
		return userGame.Result;
	}

	/// <summary>Arguments: mini-game id, Guid. A click on the puzzle's sponsor link.</summary>
	object LogMinigameSponsorLink(Account account, JsonElement[] args)
	{
		var game = Data.Minigames.FirstOrDefault(g => g.Id == Int(args, 0));
		if (game == null)
			return Fail("This game is not available.");
		game.SponsorClicks++;
		return new { Success = true };
	}

	/// <summary>Arguments: mini-game id, Guid. The brick tapper's "like" link.</summary>
	object MinigameShare(Account account, JsonElement[] args)
	{
		var game = Data.Minigames.FirstOrDefault(g => g.Id == Int(args, 0));
		if (game == null)
			return Fail("This game is not available.");
		game.Shares++;
		return new { Success = true };
	}

	/// <summary>
	/// Argument: the bet (100, 200 or 300). Takes the bet, feeds the jackpot, draws 5 reels of 3 symbols and pays every pay
	/// line whose first 3, 4 or 5 symbols match (the settings' pays per 100 coins bet); 5 almeria on a line win the jackpot,
	/// and the winner joins the jackpot winners.
	/// </summary>
	object SlotMachineSpin(Account account, JsonElement[] args)
	{
		int bet = Int(args, 0);
		var slot = Data.SlotMachine;
		if (bet != 100 && bet != 200 && bet != 300)
			return Fail("The bet must be 100, 200 or 300 COINS.");
		if (account.Coins < bet)
			return Fail("You don't have enough COINS.");
		account.Coins -= bet;
		account.CoinsSpent += bet;
		slot.JackpotAmount += bet * slot.JackpotPercent / 100;

		var wheels = new int[5][];
		for (int reel = 0; reel < 5; reel++)
		{
			wheels[reel] = new int[3];
			for (int row = 0; row < 3; row++)
			{
				int roll = Random.Next(slot.SymbolWeights.Sum());
				int symbol = 0;
				while ((roll -= slot.SymbolWeights[symbol]) >= 0)
					symbol++;
				wheels[reel][row] = symbol;
			}
		}

		int linesWon = 0;
		bool isJackpot = false;
		var linePays = new List<object>();
		for (int line = 0; line < PayLines.Length; line++)
		{
			int first = wheels[0][PayLines[line][0]];
			int matches = 1;
			while (matches < 5 && wheels[matches][PayLines[line][matches]] == first)
				matches++;
			if (matches < 3 || (first == Almeria && matches < 5))
				continue;
			int amount = first == Almeria ? slot.JackpotAmount : int.Parse(SettingText(LinePays[first]).Split(',')[matches - 3]);
			if (first == Almeria)
				isJackpot = true;
			else
				linesWon += amount;
			linePays.Add(new { LineNumber = line + 1, Amount = amount, Matches = matches });
		}

		// CoinsWon is per 100 coins bet, unless it is the jackpot
		int paid = linesWon * (bet / 100) + (isJackpot ? slot.JackpotAmount : 0);
		int coinsWon = isJackpot ? paid : linesWon;
		if (isJackpot)
		{
			slot.Winners.Add(new JackpotWin { coins_won = paid, awarded_utc = DateTime.UtcNow, avatar_id = account.AvatarId, display_name = account.DisplayName });
			slot.JackpotAmount = slot.JackpotBase;
		}
		account.Coins += paid;
		return new
		{
			Success = true,
			CoinsWon = coinsWon,
			IsJackpot = isJackpot,
			LinePays = linePays,
			Wheels = wheels,
			IsBonus = false,
			slot.JackpotAmount,
			TapsRemaining = account.Taps,
			CoinsRemaining = account.Coins,
			SpinsRemaining = account.Spins
		};
	}
}
