/*
 * Holds a jackpot winner's prize text, avatar id and name, parsed from JSON in one of two layouts.
 * The constructor flag chooses the layout, and only the recent layout also reads the award date.
 */
using System;
using SimpleJSON;
using UnityEngine;
using Assets.Code;

public class Jackpot : MonoBehaviour {
    private string _prizeName;
    private int _winnerAvatarId;
    private string _winnerName;

    public DateTime DateWon;

    public Jackpot(){}

    public Jackpot(JSONNode jackpot, bool isRecentJackpot = false)
    {
        if (!isRecentJackpot)
        {
            ParseJackpot(jackpot);
        }
        else
        {
            ParseRecentJackpot(jackpot);
        }
    }

    public string PrizeName
    {
        get { return _prizeName; }
        set { _prizeName = value; }
    }

    public int WinnerAvatarId
    {
        get { return _winnerAvatarId; }
        set { _winnerAvatarId = value; }
    }

    public string WinnerName
    {
        get { return _winnerName; }
        set { _winnerName = value; }
    }

    private void ParseRecentJackpot(JSONNode jackpot)
    {
        // Coins are formatted with thousands separators, so 1234567 becomes "1,234,567". A value
        // of 0 gives an empty string, because the pattern has only optional digits.
        PrizeName = string.Format("{0:##,###,###}", UtilityFunctions.GetDataInt(jackpot, "coins_won"));
        // If the date fails to parse, DateWon is set to DateTime.MinValue.
        DateTime.TryParse(jackpot["awarded_utc"], out DateWon); 
        WinnerAvatarId = UtilityFunctions.GetDataInt(jackpot, "avatar_id");
        WinnerName = UtilityFunctions.GetDataString(jackpot, "display_name");        
    }

    private void ParseJackpot(JSONNode jackpot)
    {        
        WinnerAvatarId = UtilityFunctions.GetDataInt(jackpot, "avatar_id");
        WinnerName = UtilityFunctions.GetDataString(jackpot, "display_name");
        PrizeName = UtilityFunctions.GetDataString(jackpot, "coins_won");
    }
}
