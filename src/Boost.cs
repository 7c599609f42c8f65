/*
 * Holds one boost's name, art, owned count and coin-store entry. Count, setBasicData and
 * SetStoreData each raise Updated so listeners can refresh. setBasicData takes server JSON and
 * saves it under the boost's id.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class Boost
{
	public enum BoostType
	{
		NA = 0
	}

	public int ID;

	public int StoreId;

	public int CoinCost;

	public string DisplayName = string.Empty;

	public Sprite BoostIcon;

	public Sprite BoostBackground;

	public event Action Updated;

	private int _count;

	public Boost(int id)
	{
		ID = id;
	}

	public int Count
	{
		get { return _count; }
		set
		{
			_count = value;
			if (Updated != null)
				Updated();
		}
	}

	//boost details (Startup / PlayGameData, or its saved file); art is picked by boost id
	public void setBasicData(JSONNode data, Sprite[] icons, Sprite[] backgrounds, bool isSavedToFile)
	{
		DisplayName = UtilityFunctions.GetDataString(data, "DisplayName", false, string.Empty);
		// ID indexes the sprite arrays directly, so ID 3 with three icons gets no art.
		BoostIcon = ID < icons.Length ? icons[ID] : null;
		BoostBackground = ID < backgrounds.Length ? backgrounds[ID] : null;

		if (!isSavedToFile)
		{
			// Only fresh server data is saved, as <ID>.txt in the Boost folder, so reloading from
			// that file does not write it again.
			DataStorage.Instance.SaveData(data.ToString(), ID + ".txt", FilePath.Boost, false);
		}
		if (Updated != null)
			Updated();
	}

	//the boost's coin-store item
	public void SetStoreData(JSONNode data, bool isSavedToFile)
	{
		StoreId = UtilityFunctions.GetDataInt(data, "Id");
		CoinCost = UtilityFunctions.GetDataInt(data, "CoinCost");
		if (Updated != null)
			Updated();
	}
}
