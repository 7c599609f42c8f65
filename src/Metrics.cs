//Time and views a raffle was looked at, summed until they are sent.
public class Metrics
{
	public double MSTimeOnRaffle;
	public int TotalViews;
	public int RaffleDetailsView;

	public void AddValue(double msTimeOn, int views, int detailViews)
	{
		MSTimeOnRaffle += msTimeOn;
		TotalViews += views;
		RaffleDetailsView += detailViews;
	}
}
