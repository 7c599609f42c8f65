using SimpleJSON;
using UnityEngine;

//A level of a mini-game; the Below rewards are paid for a time under Threshold (seconds), the Above ones for a slower finish.
public class Level
{
	public int LevelId;
	public int NumOfShuffles;
	public int NumsPieceWrong;
	public float Threshold;
	public int SpinsRewaredBelow;
	public int SpinsRewardAbove;
	public int CoinsRewardBelow;
	public int CoinsRewardAbove;
	public Color PieceInfo;

	public Level(JSONNode data)
	{
		LevelId = UtilityFunctions.GetDataInt(data, "LevelId");
		NumOfShuffles = UtilityFunctions.GetDataInt(data, "NumOfShuffles");
		NumsPieceWrong = UtilityFunctions.GetDataInt(data, "NumsPieceWrong");
		Threshold = UtilityFunctions.GetDataFloat(data, "Threshold");
		SpinsRewaredBelow = UtilityFunctions.GetDataInt(data, "SpinsRewardBelow");
		SpinsRewardAbove = UtilityFunctions.GetDataInt(data, "SpinsRewardAbove");
		CoinsRewardBelow = UtilityFunctions.GetDataInt(data, "CoinsRewardBelow");
		CoinsRewardAbove = UtilityFunctions.GetDataInt(data, "CoinsRewardAbove");
		JSONNode color = data["PieceInfo"];
		PieceInfo = new Color(color["R"].AsInt / 255f, color["G"].AsInt / 255f, color["B"].AsInt / 255f);
	}
}
