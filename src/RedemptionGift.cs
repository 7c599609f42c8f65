using SimpleJSON;

//Merchandise of the coin store; Contents holds {"imageType": n} (1 shirt, 2 stickers, else double sticker).
public class RedemptionGift
{
	public int StoreId;
	public string Name;
	public int CoinCost;
	public int ImageType;

	public RedemptionGift(int id)
	{
		StoreId = id;
	}

	public void SetData(JSONNode data)
	{
		Name = UtilityFunctions.GetDataString(data, "Name", false, string.Empty);
		CoinCost = UtilityFunctions.GetDataInt(data, "CoinCost");
		ImageType = UtilityFunctions.GetDataInt(JSON.Parse((string)data["Contents"]), "imageType");
	}
}
