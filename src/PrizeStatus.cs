//The server's prize status numbers. Open: the tap-off offer (Id -100), not a game yet.
public enum PrizeStatus
{
	/// <summary>
	/// These numbers are the server's status values, so keep them when editing.
	/// </summary>
	Queued = 0,
	Running = 1,
	Ended = 2,
	Open = 3
}
