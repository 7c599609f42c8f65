/*
 * Holds one invite record parsed from a JSON node, with one public field per value the server
 * sends. The JSON constructor fills each field through UtilityFunctions lookups keyed by the
 * server's names. getData is a separate helper for fetching a child node by key.
 */
using System;
using SimpleJSON;

namespace Assets.Code{
    public class Invites
    {
        public int ID;
        public string DisplayName;
        public DateTime TimeAcceptedInvite;
        public int AvatarID;
        public int TicketsEarned;
        public int GiftCardsEarned;
        public int SpinsEarned;
        public int BonusDaysLeft;
        public int PendingSpins;
        public int PendingTickets;
        public bool AmInviter;

        public Invites(){}

        public Invites(JSONNode data)
        {
            ID = UtilityFunctions.GetDataInt(data, "InviteId");
            // The date arrives as a string and is converted using the current culture's date
            // rules.
            TimeAcceptedInvite = Convert.ToDateTime(UtilityFunctions.GetDataString(data, "DateAcceptedInvite"));
            DisplayName = UtilityFunctions.GetDataString(data, "DisplayName");
            AvatarID = UtilityFunctions.GetDataInt(data, "AvatarId");
            TicketsEarned = UtilityFunctions.GetDataInt(data, "LifetimeTickets");
            GiftCardsEarned = UtilityFunctions.GetDataInt(data, "GiftcardsWon");
            SpinsEarned = UtilityFunctions.GetDataInt(data, "LifetimeSpins");
            BonusDaysLeft = UtilityFunctions.GetDataInt(data, "DaysLeft");
            PendingTickets = UtilityFunctions.GetDataInt(data, "PendingTickets");
            PendingSpins = UtilityFunctions.GetDataInt(data, "PendingSpins");
        }

        public JSONNode getData(JSONNode node, string whatToGet)
        {
            if (node[whatToGet] != null)
            {
                return node[whatToGet];
            }
            // A missing key yields an empty node rather than null, so callers can keep indexing
            // into the result.
            return new JSONNode();
        }
    }
}
