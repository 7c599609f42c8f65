// Stands in for the AlmeRia game server: bonus spin, the wheel, spin purchases and rewarded videos (SERVER.md 5.21-5.25).
using System;
using System.Linq;
using System.Text.Json;

public partial class GameServer
{
	/// <summary>spins_for_bonus once minutes_for_bonus have passed since the last one.</summary>
	object CollectSpinBonus(Account account, JsonElement[] args)
	{
		if (DateTime.UtcNow < account.NextBonusUtc)
			return new { Success = false, Message = "Your BONUS SPIN is not ready yet.", SpinBonusNextAvailableMilliseconds = Ms(account.NextBonusUtc), CurrentAvaiableSpins = account.Spins };
		account.Spins += Setting("spins_for_bonus");
		account.NextBonusUtc = DateTime.UtcNow.AddMinutes(Setting("minutes_for_bonus"));
		return new { Success = true, SpinBonusNextAvailableMilliseconds = Ms(account.NextBonusUtc), CurrentAvaiableSpins = account.Spins };
	}

	/// <summary>The next spin is decided in advance: its id and the slice the wheel will stop on.</summary>
	object PrepareSpin(Account account, JsonElement[] args)
	{
		if (account.SpinId == 0)
			NextSpin(account);
		return new { Success = true, account.SpinId, account.SliceId, Data.SpinnerSlices };
	}

	/// <summary>Argument: the spin id. Spends a spin, awards the announced slice and announces the next spin.</summary>
	object SpinReturn(Account account, JsonElement[] args)
	{
		string message = null;
		int taps = 0, coins = 0, spins = 0;
		if (account.SpinId == 0)
			NextSpin(account);
		if (Int(args, 0) != account.SpinId)
			message = "There was a problem with the spin. Please spin again.";
		else if (account.Spins < 1)
			message = "You're out of SPINS.";
		else
		{
			var slice = Data.SpinnerSlices.First(s => s.Id == account.SliceId);
			taps = slice.Taps;
			coins = slice.Coins;
			spins = slice.Spins;
			account.Spins += spins - 1;
			account.Taps += taps;
			account.Coins += coins;
			NextSpin(account);
		}
		return new
		{
			Success = message == null,
			Message = message,
			TapsAwarded = taps,
			CoinsAwarded = coins,
			SpinsAwarded = spins,
			TapsRemaining = account.Taps,
			CoinsRemaining = account.Coins,
			SpinsRemaining = account.Spins,
			NextSpin = new { account.SpinId, account.SliceId }
		};
	}

	/// <summary>No store can verify a purchase here: never granted.</summary>
	object PurchaseTapsIOS(Account account, JsonElement[] args)
	{
		return Fail("This purchase could not be verified. You have not been charged for SPINS.");
	}

	/// <summary>Arguments: video id, hash. spins_for_watching_video while daily videos last.</summary>
	object VideoAd_Unity(Account account, JsonElement[] args)
	{
		return VideoAd(account, args);
	}

	object VideoAd_AdColony(Account account, JsonElement[] args)
	{
		return VideoAd(account, args);
	}

	object VideoAd_Vungle(Account account, JsonElement[] args)
	{
		return VideoAd(account, args);
	}

	object VideoAd_Chartboost(Account account, JsonElement[] args)
	{
		return VideoAd(account, args);
	}

	private object VideoAd(Account account, JsonElement[] args)
	{
		if (account.Videos < 1)
			return Fail("You have watched all of today's videos. Come back tomorrow!");
		if (string.IsNullOrEmpty(Str(args, 0)) || !account.VideoIds.Add(Str(args, 0)))
			return Fail("This video was already rewarded.");
		account.Videos--;
		account.Spins += Setting("spins_for_watching_video");
		return new { Success = true, CurrentSpinCount = account.Spins, account.Videos };
	}

	/// <summary>Draws the next spin's slice by the slices' weights.</summary>
	private void NextSpin(Account account)
	{
		int roll = Random.Next(Data.SpinnerSlices.Sum(s => s.Weight));
		var slice = Data.SpinnerSlices.First(s => (roll -= s.Weight) < 0);
		account.SpinId = Data.NextSpinId++;
		account.SliceId = slice.Id;
	}
}
