// Stands in for the AlmeRia game server: sharing, avatars, invites and private games (SERVER.md 5.36-5.41).
using System;
using System.Linq;
using System.Text.Json;

public partial class GameServer
{
	/// <summary>Arguments: prize id, 0. The player may share a public running prize while daily shares last.</summary>
	object shareprize(Account account, JsonElement[] args)
	{
		var prize = Data.Prizes.FirstOrDefault(p => p.Id == Int(args, 0));
		if (prize == null || !Visible(prize, account) || prize.IsPrivate || prize.Status != PrizeStatus.Running)
			return Fail("This prize cannot be shared.");
		if (account.PrizeShares < 1)
			return Fail("You have shared all the prizes you can today. Come back tomorrow!");
		return new { Success = true };
	}

	/// <summary>Arguments: prize id, 0, Facebook post id. Uses a daily share and pays spins_for_sharing_prize.</summary>
	object shareprizeconfirm(Account account, JsonElement[] args)
	{
		if (account.PrizeShares < 1)
			return Fail("You have shared all the prizes you can today. Come back tomorrow!");
		if (string.IsNullOrEmpty(Str(args, 2)))
			return Fail("The post was not made.");
		account.PrizeShares--;
		account.Spins += Setting("spins_for_sharing_prize");
		return new { Success = true, SpinsAvailable = account.Spins, account.PrizeShares };
	}

	/// <summary>Argument: avatar id, one the player owns.</summary>
	object SetPlayerAvatar(Account account, JsonElement[] args)
	{
		if (!account.AvatarInventory.Contains(Int(args, 0)))
			return Fail("You don't own this avatar.");
		account.AvatarId = Int(args, 0);
		return new { Success = true };
	}

	/// <summary>Arguments: invite id, pending spins, pending tickets. Credits the invite's pending rewards.</summary>
	object ClaimInvitesRewards(Account account, JsonElement[] args)
	{
		var invite = account.Invites.FirstOrDefault(i => i.InviteId == Int(args, 0));
		if (invite == null || invite.PendingSpins + invite.PendingTickets == 0)
			return Fail("There is nothing to claim for this invite.");
		account.Spins += invite.PendingSpins;
		account.RaffleTickets += invite.PendingTickets;
		invite.LifetimeSpins += invite.PendingSpins;
		invite.LifetimeTickets += invite.PendingTickets;
		invite.PendingSpins = 0;
		invite.PendingTickets = 0;
		return new { Success = true };
	}

	/// <summary>Argument: a private game's code. The game, for its welcome, where the player asks to join it.</summary>
	object GetPrivateGame(Account account, JsonElement[] args)
	{
		var game = PrivateGameByCode(Str(args, 0));
		if (game == null)
			return Fail("No private game has that code.");
		var reply = Json(game).AsObject();
		reply["Success"] = true;
		reply["StatusMessage"] = "Enter your " + game.IdentifierText + " to join " + game.Name + ".";
		return reply;
	}

	private PrivateGameData PrivateGameByCode(string code)
	{
		return Data.PrivateGames.FirstOrDefault(g => string.Equals(g.Code, code, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Arguments: the game's code, the player's identifier. Accepted at once when the identifier fits the game, else requested.</summary>
	object PrivateGame_Join(Account account, JsonElement[] args)
	{
		var game = PrivateGameByCode(Str(args, 0));
		string identifier = Str(args, 1) ?? string.Empty;
		if (game == null)
			return new { Success = false, IsErrorIgnorable = false, Message = "No private game has that code." };
		if (identifier.Trim().Length == 0)
			return new { Success = false, IsErrorIgnorable = false, Message = "Please enter your " + game.IdentifierText + "." };
		bool accepted = !string.IsNullOrEmpty(game.AcceptIdentifiersContaining) && identifier.IndexOf(game.AcceptIdentifiersContaining, StringComparison.OrdinalIgnoreCase) >= 0;
		account.PrivateGames[game.Id] = accepted ? 1 : 0;
		var reply = Json(game).AsObject();
		reply["Success"] = true;
		reply["Status"] = account.PrivateGames[game.Id];
		reply["StatusMessage"] = accepted ? "Welcome to " + game.Name + "!" : "Your request to join " + game.Name + " was sent.";
		return reply;
	}

	/// <summary>Argument: private game id. Cancels the request or leaves the game.</summary>
	object PrivateGame_CancelOrRemove(Account account, JsonElement[] args)
	{
		if (!account.PrivateGames.Remove(Int(args, 0)))
			return new { Success = false, IsErrorIgnorable = false, Message = "You are not in this private game." };
		return new { Success = true };
	}
}
