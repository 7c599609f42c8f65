/*
 * Holds one mini-game read from a JSON node. SetBasicPrizeData fills the texts, sponsor, colours,
 * an asset-name-to-key table and a level table. GetAsset and GetLevel read those tables
 * afterwards, so both depend on SetBasicPrizeData having run first.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

//A mini-game as GameCheckPayout describes it: texts, sponsor, colours, image assets and its levels (1 and 2).
public class Minigame
{
	public int ID;
	public string StartString = string.Empty;
	public string EndString = string.Empty;
	public string SponsorName = string.Empty;
	public string SponsorLink = string.Empty;
	public string SponsorLinkText = string.Empty;
	public Color FillBarColor;
	public Color FillBarBackground;

	private Dictionary<string, string> _assets = new Dictionary<string, string>();
	private Dictionary<int, Level> _levels = new Dictionary<int, Level>();

	public void SetBasicPrizeData(JSONNode data)
	{
		ID = UtilityFunctions.GetDataInt(data, "Id");
		StartString = UtilityFunctions.GetDataString(data, "StartString", false, string.Empty);
		EndString = UtilityFunctions.GetDataString(data, "EndString", false, string.Empty);
		SponsorName = UtilityFunctions.GetDataString(data, "SponsorName", false, string.Empty);
		SponsorLink = UtilityFunctions.GetDataString(data, "SponsorLink", false, string.Empty);
		SponsorLinkText = UtilityFunctions.GetDataString(data, "SponsorLinkText", false, string.Empty);
		JSONNode color = data["FillBarColor"];
		// Colour channels arrive as 0–255 integers and are scaled to Unity's 0–1 range, so R 255,
		// G 128, B 0 gives (1, 0.502, 0); alpha stays 1.
		FillBarColor = new Color(color["R"].AsInt / 255f, color["G"].AsInt / 255f, color["B"].AsInt / 255f);
		color = data["FillBarBackground"];
		FillBarBackground = new Color(color["R"].AsInt / 255f, color["G"].AsInt / 255f, color["B"].AsInt / 255f);

		foreach (JSONNode asset in data["Assets"].AsArray)
		{
			// The assignment goes through the indexer, so a repeated Name keeps the last Key
			// instead of throwing.
			_assets[asset["Name"]] = asset["Key"];
		}
		foreach (JSONNode level in data["Levels"].AsArray)
		{
			// Keyed by each level's Level number; a repeated number replaces the earlier Level.
			_levels[level["Level"].AsInt] = new Level(level);
		}
	}

	//image key of the named asset, or "" when the game has none
	public string GetAsset(string name)
	{
		return _assets.ContainsKey(name) ? _assets[name] : string.Empty;
	}

	public Level GetLevel(int level)
	{
		// There is no fallback here: a level number that was not in Levels throws
		// KeyNotFoundException.
		return _levels[level];
	}
}
