// Stands in for the AlmeRia game server: its state. Field names are the JSON keys of GameData.json and of the replies.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

public partial class GameServer
{
	public enum PrizeStatus
	{
		Queued = 0,
		Running = 1,
		Ended = 2,
		Open = 3 // the tap-off offer (Id -100)
	}

	public class GameData
	{
		public List<ServerSetting> Settings = new List<ServerSetting>();
		public List<PrizeData> Prizes = new List<PrizeData>();
		public List<BoostData> Boosts = new List<BoostData>();
		public List<StoreItem> StoreItems = new List<StoreItem>();
		public List<Slice> SpinnerSlices = new List<Slice>();
		public List<MinigameData> Minigames = new List<MinigameData>();
		public RaffleData Raffle;
		public List<AdNetwork> AdNetworks = new List<AdNetwork>();
		public SlotMachineData SlotMachine;
		public List<int> StartingAvatars = new List<int>();
		// copied into every new account
		public List<MessageData> Messages = new List<MessageData>();
		public List<InviteData> Invites = new List<InviteData>();
		public List<PrivateGameData> PrivateGames = new List<PrivateGameData>();
		public StopMessageData StopMessage; // sent with GetGameData while set: the app must be updated

		// what play adds
		public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(); // by access token
		public Dictionary<int, UserGame> UserGames = new Dictionary<int, UserGame>();
		public Dictionary<string, List<Leader>> Leaderboards = new Dictionary<string, List<Leader>>(); // by "<LevelId>/<the start of its day (Today), yyyy-MM-ddTHH:mm:ss>"
		public int NextUserId = 1;
		public int NextSpinId = 1;
		public int NextUserGameId = 1;
	}

	public class ServerSetting
	{
		public string name;
		public JsonNode value;
	}

	public class ColorData
	{
		public int R;
		public int G;
		public int B;
	}

	public class PrizeData
	{
		public int Id;
		public int Version;
		public string Title;
		public string Description;
		public List<string> ImageKeys = new List<string>();
		public List<Video> Videos;
		public int BackgroundId;
		public ColorData TapAmountColor;
		public int TapsRequired;
		public List<Milestone> Milestones = new List<Milestone>();
		public PrizeStatus Status;
		public bool IsPrivate;
		public bool IsLocal;
		public bool IsTapOff;
		public bool IsVirtual;
		public string SponsoredBy;
		public string SponsorText;
		public string SponsorLogoUrl;
		public string SponsorEmailContact;
		public string SponsorFacebookUrl;
		public string SponsorTwitterUrl;
		public string SponsorInstagramUrl;
		public string SponsorGooglePlusUrl;
		public string SponsorMapUrl;
		public string SponsorPhoneNumber;
		public string SponsorWebsiteUrl;
		public string BuynowUrl;
		public string BuynowText;
		public string FlashPrizeBannerUrl;
		public string TapOffPrizeTitle;
		public string TapoffEstimatedWait;
		public List<TapOffPlayer> TapoffPlayers;
		public string WinnerDisplayName;
		public int WinnerAvatarId;
		public int WinnerTapsUsed;
		public int WinnerBoostId;
		public DateTime? DateWonUtc;

		[ServerOnly] public int TapCount;
		[ServerOnly] public int TapCooldownMs = 1000;
		[ServerOnly] public int WinnerUserId;
		[ServerOnly] public int PrivateGameId;
		[ServerOnly] public bool HasBuyNowBonus;
		[ServerOnly] public int TapOffPlayersNeeded;
		[ServerOnly] public int BuyNowClicks;
		[ServerOnly] public Dictionary<int, int> SponsorClicks = new Dictionary<int, int>(); // by link kind
		[ServerOnly] public List<TapRecord> TapLog = new List<TapRecord>();
	}

	public class Video
	{
		public int Index;
		public string Url;
	}

	public class Milestone
	{
		public int MilestoneTapNumber;
		public int CoinsAwarded;
		public int SpinsAwarded;
		public int TapsAwarded;
		public int TicketsAwarded;
		public int? AvatarAwarded;
		public int? BoostAwarded;
	}

	public class TapOffPlayer
	{
		[ServerOnly] public int UserId;
		public int AvatarId;
		public string DisplayName;
	}

	public class TapRecord
	{
		public int UserId;
		public int TapPosition;
		public int BoostId;
		public DateTime Utc = DateTime.UtcNow;
	}

	public class BoostData
	{
		public int Id;
		public string DisplayName;
		[ServerOnly] public float DurationMinutes;
		[ServerOnly] public float CooldownFactor = 1;
		[ServerOnly] public int TapMultiplier = 1;
	}

	public class StoreItem
	{
		public int Id;
		public int StoreCategory; // 0 boosts, 1 avatars, 2 gifts, 3 in-app
		public bool IsAvailable;
		public string Name;
		public string Description;
		public int? CoinCost;
		public string Contents;
		public string PictureUrl;
		public bool? OnSale;
		public int? Remaining;
		public float? PriceInDollars;
		public int? InAppPurchaseId;
		public int? OperatingSystem;
	}

	public class Slice
	{
		public int Id;
		public int Taps;
		public int Coins;
		public int Spins;
		public bool BigWin;
		[ServerOnly] public int Weight = 1;
	}

	public class MinigameData
	{
		public int Id;
		public string StartString;
		public string EndString;
		public string SponsorName;
		public string SponsorLink;
		public string SponsorLinkText;
		public ColorData FillBarColor;
		public ColorData FillBarBackground;
		public List<Asset> Assets = new List<Asset>();
		public List<LevelData> Levels = new List<LevelData>();
		[ServerOnly] public int DailyPlays;
		[ServerOnly] public int SponsorClicks;
		[ServerOnly] public int Shares;
	}

	public class Asset
	{
		public string Name;
		public string Key;
	}

	public class LevelData
	{
		public int Level;
		public int LevelId;
		public int NumOfShuffles;
		public int NumsPieceWrong;
		public float Threshold;
		public int SpinsRewardBelow;
		public int SpinsRewardAbove;
		public int CoinsRewardBelow;
		public int CoinsRewardAbove;
		public ColorData PieceInfo;
	}

	public class RaffleData
	{
		public int Id;
		public int RedemptionType;
		public string Name;
		public string Description;
		public string BuynowText;
		public string BuynowUrl;
		public string SponsoredBy;
		public string SponsorLogoUrl;
		public string SponsorText;
		public string SponsorEmailContact;
		public string SponsorFacebookUrl;
		public string SponsorTwitterUrl;
		public string SponsorInstagramUrl;
		public string SponsorPhoneNumber;
		public string SponsorGooglePlusUrl;
		public string SponsorWebsiteUrl;
		public int Status = 1; // 1 running, 2 ended
		public DateTime DrawingUtc;
		public string ImageFile1;
		public string ImageFile2;
		public string ImageFile3;
		[ServerOnly] public string LastWinnerName;
		[ServerOnly] public int LastWinnerAvatarId;
		[ServerOnly] public bool HasBonus;
		[ServerOnly] public int BuyNowClicks;
	}

	public class AdNetwork
	{
		public int Priority;
		public string AdNetworkName;
		public bool IsVideo;
		public bool IsApp;
	}

	public class SlotMachineData
	{
		public List<int> SymbolWeights = new List<int>(); // bar, two bars, three bars, seven, bell, coin, almeria, tappertina
		public int JackpotBase;
		public int JackpotPercent; // of each bet, added to the jackpot
		public int JackpotAmount;
		public List<JackpotWin> Winners = new List<JackpotWin>(); // newest last
	}

	/// <summary>A coin prize won: a slot machine jackpot or a prize milestone (the recent winners' JACKPOTS and MILESTONES).</summary>
	public class JackpotWin
	{
		public int coins_won;
		public DateTime awarded_utc;
		public int avatar_id;
		public string display_name;
	}

	public class MessageData
	{
		public int Id;
		public int MessageType;
		public string Subject;
		public string Subtitle;
		public int CoinAmount;
		public int SpinAmount;
		public int TicketAmount;
		[ServerOnly] public bool Read;
	}

	public class StopMessageData
	{
		public string Title;
		public string Body;
		public bool DirectToAppStore;
	}

	public class InviteData
	{
		public int InviteId;
		public string DateAcceptedInvite;
		public string DisplayName;
		public int AvatarId;
		public int LifetimeTickets;
		public int GiftcardsWon;
		public int LifetimeSpins;
		public int DaysLeft;
		public int PendingTickets;
		public int PendingSpins;
	}

	public class PrivateGameData
	{
		public int Id;
		public string Code;
		public string Name;
		public string EventName;
		public string IdentifierText;
		public string Logo;
		public string SponsoredByText;
		public string SponsorWebsite;
		public string Email;
		public string Phone;
		public string FacebookUrl;
		public string TwitterUrl;
		public string InstagramUrl;
		public string LinkedinUrl;
		public string GooglePlusUrl;
		public DateTime StartTime;
		[ServerOnly] public string AcceptIdentifiersContaining; // identifiers containing it are accepted at once, others wait
	}

	public class Account
	{
		public int UserId;
		public string AccessToken;
		public string RefreshToken;
		public DateTime TokenIssued;
		public DateTime Created;
		public string DisplayName;
		public int Taps;
		public int Coins;
		public int Spins;
		public int Videos;
		public int PrizeShares;
		public int AvatarId;
		public List<int> AvatarInventory = new List<int>();
		public Dictionary<int, int> BoostCounts = new Dictionary<int, int>();
		public Dictionary<int, int> Plays = new Dictionary<int, int>(); // plays left today by mini-game id
		public DateTime Day; // the game's day (Today) of the daily allowances
		public DateTime NextBonusUtc;
		public int TapsToNextRaffleTicket;
		public int RaffleTickets;
		public int RaffleBonusClaimed; // raffle id whose Buy Now bonus was paid
		public HashSet<int> BuyNowClaimed = new HashSet<int>();
		public Dictionary<int, PrizeState> Prizes = new Dictionary<int, PrizeState>();
		public Dictionary<DateTime, int> TapsByDay = new Dictionary<DateTime, int>(); // by the game's day (Today)
		public int SpinId;
		public int SliceId;
		public HashSet<string> VideoIds = new HashSet<string>();
		public Dictionary<int, int> PrivateGames = new Dictionary<int, int>(); // status by private game id
		public List<MessageData> Messages = new List<MessageData>();
		public List<InviteData> Invites = new List<InviteData>();
		public string NotificationToken;
		public bool NotificationsOn;
		public string Zipcode;
		public string EmailAddress;
		public string PlayerInviteCode;
		public int CoinsSpent;
		public List<int> Gifts = new List<int>(); // store ids of the merchandise bought
	}

	public class PrizeState
	{
		public int TapPosition;
		public int TapsUsed;
		public DateTime NextTapUtc;
		public int BoostId;
		public DateTime BoostEndUtc;
		public bool SawWinner;
	}

	public class UserGame
	{
		public int Id;
		public int UserId;
		public int MinigameId;
		public int LevelId;
		public object Result; // the EndGame reply, given again if the end is sent twice
	}

	public class Leader
	{
		public int UserId;
		public int UserAvatarId;
		public string UserDisplayName;
		public float UserScore;
	}
}
