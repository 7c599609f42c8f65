/*
 * Holds one raffle's data as read from a SimpleJSON node. SetRaffleData copies the server's keys
 * into the fields. Winner details come in separately through ParseWinnerInfo. String fields start
 * empty so views can read them before any data is set.
 */
using System;
using System.Collections.Generic;
using Assets.Code;
using SimpleJSON;

public class Raffle
{
	public int Id;

	public int RedemptionType;

	/// <summary>
	/// SetRaffleData never reads this, so it stays 25 unless a caller changes it.
	/// </summary>
	public int TapsPerTicket=25;

	public RaffleStatus Status;

	public string Title=string.Empty;

	public string SponsorName=string.Empty;

	public string Description=string.Empty;

	public string SponserDescription=string.Empty;

	public string LogoUrl=string.Empty;

	public string EmailLink=string.Empty;

	public string GooglePlus=string.Empty;

	public string TwitterLink=string.Empty;

	public string FacebookLink=string.Empty;

    public string InstagramLink = string.Empty;

	public string MapURL=string.Empty;

	public string TelephoneNumber=string.Empty;

	public string WebsetUrl=string.Empty;

	public string BuyNowUrl=string.Empty;

    /// <summary>
    /// This default only lasts until SetRaffleData, which replaces it with the node's value or an
    /// empty string.
    /// </summary>
    public string BuyNowText = "Buy Now";

	public string WinnerName;

	public int WinnerAvatarID;

	public DateTime DrawingUTC;

	/// <summary>
	/// SetRaffleData does not touch VideoIndex or VideoUrls, so they stay null unless a caller
	/// assigns them.
	/// </summary>
	public List<int> VideoIndex;

	public List<string> VideoUrls;

	public List<string> ImageKeys;

    public bool HasBuyNowBonus=false;

	public Raffle()
	{
	}

	public Raffle(JSONNode node)
	{
		this.SetRaffleData(node);
	}

	public void SetRaffleData(JSONNode node)
	{
		// Each getter takes the node, a key and a fallback value such as 0 or string.Empty.
		this.Id = UtilityFunctions.GetDataInt(node,"Id",0);
		this.RedemptionType = UtilityFunctions.GetDataInt(node,"RedemptionType",0);

		this.Description = UtilityFunctions.GetDataString(node,"Description",false,string.Empty);

        // The server keys use different casing and names from the fields, for example "BuynowText"
        // maps to BuyNowText.
        this.BuyNowText = UtilityFunctions.GetDataString(node, "BuynowText", false, string.Empty);

        this.BuyNowUrl = UtilityFunctions.GetDataString(node, "BuynowUrl", false, string.Empty);

        this.SponsorName = UtilityFunctions.GetDataString(node, "SponsoredBy", false, string.Empty);
			
        this.LogoUrl = UtilityFunctions.GetDataString(node,"SponsorLogoUrl",false,string.Empty);

        this.SponserDescription = UtilityFunctions.GetDataString(node,"SponsorText",false,string.Empty);

        this.EmailLink = UtilityFunctions.GetDataString(node,"SponsorEmailContact",false,string.Empty);

        this.FacebookLink = UtilityFunctions.GetDataString(node,"SponsorFacebookUrl",false,string.Empty);

        this.TwitterLink = UtilityFunctions.GetDataString(node,"SponsorTwitterUrl",false,string.Empty);

        this.InstagramLink = UtilityFunctions.GetDataString(node, "SponsorInstagramUrl", false, string.Empty);

        this.EmailLink = UtilityFunctions.GetDataString(node,"SponsorEmailContact",false,string.Empty);
			
        this.TelephoneNumber = UtilityFunctions.GetDataString(node,"SponsorPhoneNumber",false,string.Empty);
			
        this.GooglePlus = UtilityFunctions.GetDataString(node,"SponsorGooglePlusUrl",false,string.Empty);

        this.WebsetUrl = UtilityFunctions.GetDataString(node,"SponsorWebsiteUrl",false, string.Empty);

		
        this.SetStatus(UtilityFunctions.GetDataInt(node,"Status",0));

        // The date is only parsed when the key exists. A failed TryParse sets DrawingUTC to
        // DateTime.MinValue.
        if (node["DrawingUtc"] != null) {
            DateTime.TryParse((string)node["DrawingUtc"],out this.DrawingUTC);
        }

		// The list is rebuilt on every call from the keys ImageFile1, ImageFile2 and ImageFile3,
		// in that order.
		this.ImageKeys = new List<string>();
		for (int i = 1; i < 4; i++)
		{
			string imageFile = UtilityFunctions.GetDataString(node, "ImageFile"+i, false, string.Empty);
			if (imageFile != null)
			{
				this.ImageKeys.Add(imageFile);
			}
		}
			
		this.Title = UtilityFunctions.GetDataString(node,"Name",false,string.Empty);
	}

    /// <summary>
    /// Winner details are filled separately, so they can be added to a raffle that was loaded
    /// earlier.
    /// </summary>
    public void ParseWinnerInfo(JSONNode node)
    {
        this.WinnerName = UtilityFunctions.GetDataString(node,"WinnerDisplayName",false,string.Empty);

        this.WinnerAvatarID = UtilityFunctions.GetDataInt(node,"WinnerAvatarId", 0);
    }

	public void SetStatus(int stat)
	{
		// The int is cast straight to the enum without a range check, so 0 becomes whichever
		// RaffleStatus member has the value 0.
		this.Status = (RaffleStatus)stat;
	}
}
