/*
 * Holds the game's reward amounts, costs, timers, slot pay tables and jackpot amount in one shared
 * instance. Values start from constructor defaults and are overwritten by server settings.
 * ParseCurrency receives an array of name/value objects and passes each one to SetValueWithName,
 * which matches the name against a fixed set of keys and stores the value in the matching
 * property. Unknown names are ignored, so a default stays in place unless the server sends its
 * key. Setting SL_JackpotAmount also stamps SL_JackpotSetDate with the current UTC time.
 */
using System;
using SimpleJSON;

namespace Assets.Code.Managers{
    public sealed class CurrencyManager{
        /// <summary>
        /// These defaults apply until settings arrive. Properties not assigned here, such as
        /// SpinsForInstalledApp, CoinsForRaffleTicket, InviteBonusLength and the invite strings,
        /// stay 0 or null until a matching setting is parsed.
        /// </summary>
        private CurrencyManager() {
            // starting values
            StartingTaps = 50;
            StartingCoins = 500;
            StartingSpins = 2;

            // variable values
            SpinsForWatchingVideo = 1;
            SpinsForSharingPrize = 2;
            CoinsforVerifyEmail = 100;
            CoinsForVerifyZipCode = 50;
            CoinsForDisplayName = 50;
            SpinsForBonus = 1;

            MiniGameDailyCost = 200;
            TapsForRaffleTicket = 20;
            MinutesForBonus = 90;
            MiniGameLeaderboardCount = 25;
            CostForTapOff = 500;

			// Each pay table has exactly three slots, filled from a comma-separated setting. Slots
			// the setting does not cover keep their earlier value, which is null at first.
			SL_CoinsPays = new string[3]; 

			SL_BellsPays = new string[3]; 

			SL_SevensPays = new string[3]; 

			SL_Bar1Pays = new string[3]; 

			SL_Bar2Pays = new string[3]; 

			SL_Bar3Pays = new string[3]; 
			SL_JackPotDescriptionPays = String.Empty;
			SL_TapperTinaDescriptionPays = String.Empty;
			// Assigning through the property also runs its setter, so the set date is stamped
			// during construction as well.
			SL_JackpotAmount = 10000;
		}

		//The single instance of the class
		private static readonly CurrencyManager _instance = new CurrencyManager();

		//Gets the single instance 
		public static CurrencyManager Instance
		{
			get{ return _instance; }
		}

		/// <summary>
		/// Backing field for SL_JackpotAmount; write through the property so the set date stays in
		/// step with the amount.
		/// </summary>
		private int _SL_JackpotAmount;

		/// <summary>
		/// UTC time of the last assignment to SL_JackpotAmount, whether from the constructor or
		/// from the server.
		/// </summary>
		public DateTime SL_JackpotSetDate = DateTime.UtcNow;

		// Getters and setters
		public int StartingTaps{ get; set; }

		public int StartingCoins{ get; set; }

		public int StartingSpins{ get; set; }

		public int SpinsForWatchingVideo{ get; set; }

		public int SpinsForSharingPrize{ get; set; }

		public string SpinsForInstalledApp{ get; set; }


		public int CoinsforVerifyEmail{ get; set; }

		public int CoinsForVerifyZipCode{ get; set; }

		public int CoinsForDisplayName{ get; set; }

		public int CoinsForRaffleTicket{ get; set; }

		public int SpinsForBonus{ get; set; }

	    public string SpinsForMinigame { get; set; }

		public int MiniGameDailyCost{ get; set; }

		public int TapsForRaffleTicket{get;set;}

		public int MinutesForBonus{get;set;}

		public int MiniGameLeaderboardCount{get;set;}

		public int InviteBonusLength{get;set;}

		public string InviteWonPrize{get;set;}

		public string InviteSpinsEarned{get;set;}

		public string InviteNeededForSpins{get;set;}

		public string InviteTicketEarned{get;set;}

		public string InviteNeededForTickets{get;set;}

		public int CostForTapOff{get;set;}

		public int CoinsEarnedForBuyBtn { get; set; }

		public int CoinsEarnedForRaffleMoreInfo { get; set; }

		//parsing out the Json
		public void ParseCurrency(JSONArray json){
			// Entries are applied in array order, so if a name appears twice the later value wins.
			foreach(JSONNode currencyVal in json){
				SetValueWithName(currencyVal);
			}
		}

		private void SetValueWithName(JSONNode valueWithName) {
            // SimpleJSON makes a missing key compare equal to null, so an entry lacking either key
            // is skipped and changes nothing.
            if(valueWithName["name"] == null || valueWithName["value"] == null) {
                return;
            }

            JSONNode valueNode = valueWithName["value"];
		    // Shared index for the pay-table cases. It starts at 0 here, and each later pay-table
		    // case resets it before filling its own array.
		    short counter = 0;
		    // Names are matched exactly and case-sensitively; any unlisted name falls through with
		    // no effect.
		    switch((string) valueWithName["name"]) {
                case "starting_spins":
                    StartingSpins = valueNode.AsInt;
                    break;
                case "spins_for_watching_video":
                    SpinsForWatchingVideo = valueNode.AsInt;
                    break;
                case "spins_for_sharing_prize":
                    SpinsForSharingPrize = valueNode.AsInt;
                    break;
                case "coins_for_verify_email":
                    CoinsforVerifyEmail = valueNode.AsInt;
                    break;
                case "coins_for_verify_zipcode":
                    CoinsForVerifyZipCode = valueNode.AsInt;
                    break;
                case "coins_for_display_name":
                    CoinsForDisplayName = valueNode.AsInt;
                    break;
                case "coins_for_raffle_ticket":
                    CoinsForRaffleTicket = valueNode.AsInt;
                    break;
                case "spins_for_bonus":
                    SpinsForBonus = valueNode.AsInt;
                    break;
                case "starting_taps":
                    StartingTaps = valueNode.AsInt;
                    break;
                case "starting_coins":
                    StartingCoins = valueNode.AsInt;
                    break;
                case "spins_for_installed_app":
                    // The node converts implicitly to its string value, so the text is kept as a
                    // string rather than read as a number.
                    SpinsForInstalledApp = valueNode;
                    break;
                case "max_spins_for_puzzle_game":
                    SpinsForMinigame = valueNode;
                    break;
                case "minigame_coin_cost":
                    MiniGameDailyCost = valueNode.AsInt;
                    break;
                case "taps_for_raffle_ticket":
                    TapsForRaffleTicket = valueNode.AsInt;
                    break;
                case "tapoff_coin_cost":
                    CostForTapOff = valueNode.AsInt;
                    break;
                case "minutes_for_bonus":
                    MinutesForBonus = valueNode.AsInt;
                    break;
                case "leaderboard_items":
                    MiniGameLeaderboardCount = valueNode.AsInt;
                    break;
                case "invite_days_length":
                    InviteBonusLength = valueNode.AsInt;
                    break;
                case "invite_prize_won_reward_string":
                    // Stored in upper case, so "free spins" becomes "FREE SPINS".
                    InviteWonPrize = ((string)valueNode).ToUpperInvariant();
                    break;
                case "invite_spins_needed_string":
                    InviteNeededForSpins = valueNode;
                    break;
                case "invite_spins_reward_string":
                    InviteSpinsEarned = valueNode;
                    break;
                case "invite_tickets_needed_string":
                    InviteNeededForTickets = valueNode;
                    break;
                case "invite_tickets_reward_string":
                    InviteTicketEarned = valueNode;
                    break;
                case "coins_for_buy_now_link_click":
                    CoinsEarnedForBuyBtn = valueNode.AsInt;
                    break;
                case "coins_for_raffle_more_info_click":
                    CoinsEarnedForRaffleMoreInfo = valueNode.AsInt;
                    break;
					case "coins_linepays":
					// Takes at most the first three comma-separated pieces: "5,10,20,40" fills the
					// slots with "5", "10", "20" and drops "40", while "5,10" fills only the first
					// two. Breaking at three keeps the index inside the array. Pieces are not
					// trimmed, so "5, 10" stores " 10".
					foreach (string o in ((string)valueNode).Split(',')) {
                        SL_CoinsPays[counter++] = o;

                        if (counter >= 3) break;
                    }
					break;
					case "bells_linepays":
                    counter = 0;
                    foreach (string o in ((string)valueNode).Split(',')) {
						SL_BellsPays[counter++] = o;

                        if (counter >= 3) break;
                    }
					break;
					case "sevens_linepays":
                    counter = 0;
                    foreach (string o in ((string)valueNode).Split(',')) {
						SL_SevensPays[counter++] = o;

                        if (counter >= 3) break;
                    }
					break;
					case "onebar_linepays":
					counter = 0;
					foreach (string o in ((string)valueNode).Split(',')) {
						SL_Bar1Pays[counter++] = o;

						if (counter >= 3) break;
					}
					break;
					case "twobar_linepays":
					counter = 0;
					foreach (string o in ((string)valueNode).Split(',')) {
						SL_Bar2Pays[counter++] = o;

						if (counter >= 3) break;
					}
					break;
					case "threebar_linepays":
					counter = 0;
					foreach (string o in ((string)valueNode).Split(',')) {
						SL_Bar3Pays[counter++] = o;

						if (counter >= 3) break;
					}
					break;
				case "almeria_linepays":
					// These two descriptions are stored as whole strings, not split like the pay
					// tables.
					SL_JackPotDescriptionPays = valueNode;
					break;
				case "tappertina_linepays":
					SL_TapperTinaDescriptionPays = valueNode;
					break;
            }
		}
        public string[] SL_CoinsPays { get; set; }
		public string[] SL_BellsPays {get;set;}
		public string[] SL_SevensPays {get;set;}
		public string[] SL_Bar1Pays {get;set;}
		public string[] SL_Bar2Pays {get;set;}
		public string[] SL_Bar3Pays {get;set;}
		public string SL_JackPotDescriptionPays {get;set;}
		public string SL_TapperTinaDescriptionPays {get;set;}

		public int SL_JackpotAmount {
			get { return _SL_JackpotAmount; }
			set {
				// Every assignment restamps the date, even when the amount is unchanged.
				_SL_JackpotAmount = value;
				SL_JackpotSetDate = DateTime.UtcNow;
			}
		}
	}
}
