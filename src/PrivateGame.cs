/*
 * Holds one private game parsed from a JSON node; the constructor and later ParseJoinInfo calls
 * both use the same parser. Each field falls back to its current value when its key is absent, so
 * a later partial reply updates only the keys it carries and keeps the rest.
 */
using System;
using SimpleJSON;

//A private game (a group's prizes); Status 0 requested, 1 accepted, 2 refused.
public class PrivateGame
{
	public int ID;
	/// <summary>
	/// Status is 0 until a reply carries one, and the type comment lists 0 as requested.
	/// </summary>
	public int Status;
	public string Code = string.Empty;
	public string Name = string.Empty;
	public string EventName = string.Empty;
	public string IdentifierText = string.Empty;
	public string Logo = string.Empty;
	public string StatusMessage = string.Empty;
	public string SponsoredByText = string.Empty;
	public string SponsorWebsite = string.Empty;
	public string Email = string.Empty;
	public string Phone = string.Empty;
	public string FacebookURL = string.Empty;
	public string TwitterURL = string.Empty;
	public string InstagramURL = string.Empty;
	public string LinkedinURL = string.Empty;
	public string GooglePlusURL = string.Empty;
	public DateTime StartTime;

	public PrivateGame(JSONNode data)
	{
		ParseJoinInfo(data);
	}

	//the game's record; also the PrivateGame_Join reply, which carries the player's Status in it
	public void ParseJoinInfo(JSONNode data)
	{
		// ID is passed as its own fallback, so a reply without Id keeps the game's dictionary key
		// valid.
		ID = UtilityFunctions.GetDataInt(data, "Id", ID);
		Status = UtilityFunctions.GetDataInt(data, "Status", Status);
		Code = UtilityFunctions.GetDataString(data, "Code", false, Code);
		Name = UtilityFunctions.GetDataString(data, "Name", false, Name);
		EventName = UtilityFunctions.GetDataString(data, "EventName", false, EventName);
		IdentifierText = UtilityFunctions.GetDataString(data, "IdentifierText", false, IdentifierText);
		Logo = UtilityFunctions.GetDataString(data, "Logo", false, Logo);
		StatusMessage = UtilityFunctions.GetDataString(data, "StatusMessage", false, StatusMessage);
		SponsoredByText = UtilityFunctions.GetDataString(data, "SponsoredByText", false, SponsoredByText);
		SponsorWebsite = UtilityFunctions.GetDataString(data, "SponsorWebsite", false, SponsorWebsite);
		Email = UtilityFunctions.GetDataString(data, "Email", false, Email);
		Phone = UtilityFunctions.GetDataString(data, "Phone", false, Phone);
		FacebookURL = UtilityFunctions.GetDataString(data, "FacebookUrl", false, FacebookURL);
		TwitterURL = UtilityFunctions.GetDataString(data, "TwitterUrl", false, TwitterURL);
		InstagramURL = UtilityFunctions.GetDataString(data, "InstagramUrl", false, InstagramURL);
		LinkedinURL = UtilityFunctions.GetDataString(data, "LinkedinUrl", false, LinkedinURL);
		GooglePlusURL = UtilityFunctions.GetDataString(data, "GooglePlusUrl", false, GooglePlusURL);
		if (data["StartTime"] != null)
		{
			// A failed parse sets StartTime to DateTime.MinValue, because TryParse resets its out
			// parameter; an absent key keeps the earlier value.
			DateTime.TryParse((string)data["StartTime"], out StartTime);
		}
	}
}
