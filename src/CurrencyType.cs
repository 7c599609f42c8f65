//What a leaderboard entry counts (TopTapper.currencyType).
public enum CurrencyType
{
    seconds,
    taps,
    coins
}
