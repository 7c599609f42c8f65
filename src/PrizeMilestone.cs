//A milestone of a prize: the tap number that earns its reward.
public class PrizeMilestone
{
	public int MilestoneTapNumber;
}
