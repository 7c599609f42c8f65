/*
 * Holds the current raffle and its countdown, and collects per-raffle viewing metrics that persist
 * in RaffleMetrics.txt. Timer calls are handed straight to a private RaffleTimer. Metrics are kept
 * in memory, keyed by raffle id. Every save first merges the file's records back in through
 * Metrics.AddValue, rewrites the file and then empties the dictionary. GetRaffleMetricJSON merges
 * the file the same way, builds a JSON fragment and deletes the file, so each stored record is
 * reported once.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;

public class RaffleManager {
	RaffleTimer _raffleTimer;
	public Raffle currentRaffle;
	public Dictionary<int, Metrics> raffleMetrics;

	private RaffleManager()
    {
		_raffleTimer = new RaffleTimer();
		raffleMetrics = new Dictionary<int, Metrics>();
    }

    private static readonly RaffleManager _instance = new RaffleManager();
    public static RaffleManager Instance
    {
        get
        {
            return _instance;
        }
    }

	public void AddBasicDataToRaffle(JSONNode jsonData)
	{
		currentRaffle = new Raffle();
		currentRaffle.SetRaffleData(jsonData);
	}

	public string GetLongTime()
	{
		return "Drawing in " + _raffleTimer.GetLongTime();	
	}

	public string GetShortTime()
	{
		return _raffleTimer.GetShortTime();	
	}

	public void Update()
	{
		_raffleTimer.Update();	
	}

	public void RemoveTime(int time)
	{
		_raffleTimer.RemoveTime(time);	
	}
	public void SetTimer(long time)
	{
		_raffleTimer.setTimer(time);	
	}

	public void SetMetrics(int id, double timeOn, int views, int detailViews)
	{
		if (raffleMetrics == null)
			raffleMetrics = new Dictionary<int, Metrics>();

		if(!raffleMetrics.ContainsKey(id))
		{
			raffleMetrics.Add(id, new Metrics());
		}
		raffleMetrics[id].AddValue(timeOn, views, detailViews);
		SaveRaffleMetrics();
	}
	public void SaveRaffleMetrics()
	{
		LoadRaffleMetrics();
		string toSave = string.Empty;
		foreach (KeyValuePair<int, Metrics> temp in raffleMetrics)
		{
			// Each record is userId:raffleId:views:msTime:detailViews followed by ';', e.g.
			// 7:3:2:1500:1; LoadRaffleMetrics reads the id from index 1 and the values from 2 to
			// 4, ignoring the user id.
			toSave += Player.Instance.UserID + ":" + temp.Key + ":" + temp.Value.TotalViews + ":" + temp.Value.MSTimeOnRaffle + ":" + temp.Value.RaffleDetailsView + ";";
		}

		// The dictionary is emptied after writing so the same entries are not added again when the
		// file is next merged in.
		raffleMetrics = new Dictionary<int, Metrics>();
		DataStorage.Instance.SaveData(toSave, "RaffleMetrics.txt", FilePath.Basic, false);
	}

	public string GetRaffleMetricJSON()
	{
		LoadRaffleMetrics();
		// Builds only a property fragment, not a full object; with no metrics the result is
		// "RaffleTelemetry":[].
		string toReturn = "\"RaffleTelemetry\":[";
		if(raffleMetrics.Count < 1)
			return toReturn + "]";

		for (int i = 0; i < raffleMetrics.Count; i++) {
			toReturn += "{\"RaffleId\":\"" + raffleMetrics.ElementAt(i).Key + "\",";
			toReturn += "\"Views\":\"" + raffleMetrics.ElementAt(i).Value.TotalViews + "\",";
			// Milliseconds become seconds in invariant culture, so 1500 gives 1.5 whatever the
			// device locale.
			toReturn += "\"ViewSeconds\":\"" + (raffleMetrics.ElementAt(i).Value.MSTimeOnRaffle / 1000d).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\",";
			toReturn += "\"DetailViews\":\"" + raffleMetrics.ElementAt(i).Value.RaffleDetailsView + "\"";
			// The last element closes both the object and the array; earlier ones end with "},".
			if(i != raffleMetrics.Count - 1)
				toReturn += "},";
			else
				toReturn += "}]";
		}
		raffleMetrics = new Dictionary<int, Metrics>();
		// Deleting the file keeps these metrics from being sent again.
		DataStorage.Instance.DeleteDataFile("RaffleMetrics.txt");

		return toReturn;
	}

	public void LoadRaffleMetrics()
	{
		string[] loaded;
		string temp = DataStorage.Instance.LoadData("RaffleMetrics.txt", FilePath.Basic);
		if(temp != null)
		   loaded = temp.Split(";"[0]);
		else
			return;
		
		if(loaded.Any())
		{
			// Splitting on ';' leaves an empty element after the trailing separator, so the loop
			// stops before it.
			for (int i = 0; i < loaded.Length - 1; i++) 
			{
				string[] current = loaded[i].Split(":"[0]);
				int raffleId = int.Parse(current[1]);
				
				if(!raffleMetrics.ContainsKey(raffleId))
				{
					raffleMetrics.Add(raffleId, new Metrics());
				}
				
			   if(current.Count() >= 4) 
			   {
			       int views = int.Parse(current[2]);
				   float msTimeOn = float.Parse(current[3]);
			       int detailViews = int.Parse(current[4]);
				   raffleMetrics[raffleId].AddValue(msTimeOn, views, detailViews);
			   }
			} 
		}
		// The file is removed once its records are merged; callers then rewrite it or report and
		// discard the totals.
		DataStorage.Instance.DeleteDataFile("RaffleMetrics.txt");
	}
	public bool RaffleHasEnded()
	{
		return _raffleTimer.RaffleEnded();	
	}
}
