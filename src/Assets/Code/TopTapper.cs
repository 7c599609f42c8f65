/*
 * Builds leaderboard rows from server JSON and picks field names by which feed the node came from.
 * The first JSON constructor reads either a ranked list, where the rank is in the data, or a
 * mini-game list, where the rank is passed in and the score is read as a float. The second reads a
 * tap count and a boost id. setBlankPerson fills a placeholder row.
 */
using SimpleJSON;

namespace Assets.Code
{
    public class TopTapper
    {
        public int ID;
        public string DisplayName;
        public int UserID;
        public int AvatarID;
        public float TapCount;
        public int BoostID;
        public CurrencyType currencyType;

        public TopTapper()
        {
        }

        /// <summary>
        /// rank is used only when isMiniGame is true; otherwise ID comes from the node's "Rank"
        /// field.
        /// </summary>
        public TopTapper(JSONNode data, CurrencyType type, bool isMiniGame = false, int rank = 0)
        {
            if (!isMiniGame)
            {
                ID = UtilityFunctions.GetDataInt(data, "Rank", 0);
                DisplayName = UtilityFunctions.GetDataString(data, "Username", false, string.Empty);
                UserID = UtilityFunctions.GetDataInt(data, "UserID", 0);
                AvatarID = UtilityFunctions.GetDataInt(data, "AvatarID", 0);
                TapCount = UtilityFunctions.GetDataInt(data, "Value", 0);
            }
            else
            {
                ID = rank;
                DisplayName = UtilityFunctions.GetDataString(data, "UserDisplayName", false, string.Empty);
                UserID = UtilityFunctions.GetDataInt(data, "UserId", 0);
                AvatarID = UtilityFunctions.GetDataInt(data, "UserAvatarId", 0);
                TapCount = UtilityFunctions.GetDataFloat(data, "UserScore", 0f);
            }
            currencyType = type;
        }

        /// <summary>
        /// This path stores the user id in ID and leaves UserID at 0; currencyType keeps its
        /// default.
        /// </summary>
        public TopTapper(JSONNode data, bool isCurrentTappers)
        {
            if (isCurrentTappers)
            {
                TapCount = UtilityFunctions.GetDataInt(data, "TapPosition", 0);
            }
            else
            {
                TapCount = UtilityFunctions.GetDataInt(data, "TapsUsed", 0);
            }
            ID = UtilityFunctions.GetDataInt(data, "UserId", 0);
            AvatarID = UtilityFunctions.GetDataInt(data, "UserAvatarId", 0);
            BoostID = UtilityFunctions.GetDataInt(data, "BoostId", 0);
            DisplayName = UtilityFunctions.GetDataString(data, "UserDisplayName", false, string.Empty);
        }

        public void setBlankPerson(int rank)
        {
            ID = rank;
            DisplayName = "Empty";
            UserID = 0;
            // -1 differs from the 0 the JSON readers fall back to, so a blank row can be told
            // apart from a parsed one.
            AvatarID = -1;
            TapCount = 0f;
            currencyType = CurrencyType.seconds;
        }
    }
}
