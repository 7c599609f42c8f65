/*
 * Holds one coin-store avatar entry: its store id is fixed at construction, and setData fills in
 * the name and coin cost, then reads the avatar id from the Contents string parsed as its own
 * JSON. setData raises Updated afterwards so listeners can refresh.
 */
using System;
using SimpleJSON;

//An avatar of the coin store; Contents holds {"avatarId": n}.
public class RedemptionAvatar
{
	public int AvatarId;

	public event Action Updated;

	private int _storeId;
	private string _name;
	private int _coinCost;

	public RedemptionAvatar(int id)
	{
		_storeId = id;
	}

	public void setData(JSONNode data, bool isSavedToFile = false)
	{
		_name = UtilityFunctions.GetDataString(data, "Name", false, string.Empty);
		_coinCost = UtilityFunctions.GetDataInt(data, "CoinCost");
		AvatarId = UtilityFunctions.GetDataInt(JSON.Parse((string)data["Contents"]), "avatarId");
		if (Updated != null)
			Updated();
	}

	public string getName()
	{
		return _name;
	}

	public int getCoinCost()
	{
		return _coinCost;
	}

	public int getStoreId()
	{
		return _storeId;
	}
}
