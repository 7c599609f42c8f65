//The server's raffle status numbers.
public enum RaffleStatus
{
	Running = 1,
	Ended = 2
}
