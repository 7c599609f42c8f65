//The state saved in AppState.txt as "state:argument" (DataStorage.SaveAppState); 0 is the reset.
public enum AppStates
{
    StateNormal = 0,
    StateChangeEmail = 1,
    StateInviteCode = 2,
    StateLeaderBoard = 3,
    StateLoadPastPlayMyInfo = 4,
    StateLoadPastPlayWelcome = 5,
    StateMessages = 6,
    StateRaffleCenter = 7,
    StateRecentPrizes = 8,
    StateRedirectPrize = 9
}
