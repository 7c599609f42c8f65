//A row of a leaderboard panel.
public class LeaderboardItem
{
	public string rank;
	public string name;
	public string countValue;
	public string type;
}
