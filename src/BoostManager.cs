/*
 * Keeps the game's boost inventory in one shared instance: boosts keyed by id, plus BoostPos,
 * which records the order in which ids first appeared. Server data fills it through createBoosts
 * (full definitions) and CreateBoostWithCount (owned counts); each either updates an existing
 * entry or adds a new one. Applying a boost needs a MonoBehaviour, set through SetMonoBehavior, to
 * run the API coroutine. A successful reply decrements the boost's count, attaches it to the
 * selected prize and raises SelectedBoostActivated. Awake must be called explicitly, since this is
 * not a component; it hooks logout so every count drops to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Code.Managers;
using UnityEngine;

public sealed class BoostManager
{
	private static readonly BoostManager
		_instance = new BoostManager();

	public delegate void BoostActivated ();
	
	public event BoostActivated
		SelectedBoostActivated, BoostsAdded;

	private BoostManager() {}
	
	public Dictionary<int, Boost> Boosts = new Dictionary<int, Boost>();
	public List<int> BoostPos = new List<int>();
	public bool currentBoost = false;
	public int currentBoostId { get; set; }
	/// <summary>
	/// Id sent by the latest applyBoost. processBoostCall reads it, so a second apply before the
	/// first reply overwrites it.
	/// </summary>
	public int processedBoostId = 0;
	MonoBehaviour _monoBehaviour;
    public APIManager.ReturnFunction CallbackFunc;

	public static BoostManager Instance
	{
		get { return _instance; }
	}

	public void SetMonoBehavior(MonoBehaviour monoBehavior)
	{
		_monoBehaviour = monoBehavior;
	}
	
	public void Awake()
	{
    	Player.Instance.PlayerLogout += Player_Logout;
	}

	/// <summary>
	/// Null input only logs an error. BoostsAdded fires once after all entries are processed, even
	/// if some entries lacked an id.
	/// </summary>
	public void createBoosts(SimpleJSON.JSONArray jsonData)
	{
		if (jsonData != null)
		{
			for (int jsonKey = 0; jsonKey < jsonData.Count; jsonKey++)
			{
				SimpleJSON.JSONNode jsonValue = jsonData[jsonKey];
				CreateBoostFromJson(jsonValue, ref Boosts);
			}

			if (BoostsAdded != null)
				BoostsAdded();
		} else 
		{
		    LoggingManager.Instance.logError("Bad JSON input. createBoost() ln 38 in BoostManager.cs");
	    }
    }

    public void ClearBoostList()
    {
        Boosts.Clear();
        BoostPos.Clear();
}

    /// <summary>
    /// Static, yet it appends new ids to the singleton's BoostPos whatever dictionary is passed in.
    /// Both sprite folders are loaded from Resources on every call. An existing boost is refreshed
    /// with the caller's isSavedToFile flag, while a new one always gets false.
    /// </summary>
    public static void CreateBoostFromJson(SimpleJSON.JSONNode data, ref Dictionary<int, Boost> boosts, bool isSavedToFile = false)
    {
        var iconArray         = Resources.LoadAll<Sprite>("BoostIcons");
        var backgroundsArray  = Resources.LoadAll<Sprite>("BoostBackgrounds");
        if (data[Key.Id] != null)
		{
            int boostId = data[Key.Id].AsInt;
            if (boosts.ContainsKey(boostId))
            {
                boosts[boostId].setBasicData(data, iconArray, backgroundsArray, isSavedToFile);
            }
			else
			{
                Boost newBoost = new Boost(boostId);
                newBoost.setBasicData(data, iconArray, backgroundsArray, false);
			    boosts.Add(boostId, newBoost);
                Instance.BoostPos.Add(boostId);
			}
        }
		else 
		{
            LoggingManager.Instance.logError("Bad JSON input. createBoost() in BoostManager.cs");
	    }
	}

    #region Purchasing

    /// <summary>
    /// Sets Count from the map. Unknown ids get a bare Boost holding only its id and count, which
    /// is added to both Boosts and BoostPos.
    /// </summary>
    public void CreateBoostWithCount(Dictionary<int, int> jsonData)
    {
        if (jsonData.Count == 0)
        {
            return;
        }

        foreach (var item in jsonData)
        {
            int boostId = item.Key;
            if (Boosts.ContainsKey(boostId))
            {
                Boosts[boostId].Count = item.Value;
            }
            else
            {
                Boost newBoost = new Boost(boostId);
                newBoost.Count = item.Value;
                Boosts.Add(boostId, newBoost);
                Instance.BoostPos.Add(boostId);
            }
        }
    }
	#endregion

	/// <summary>
	/// Total units owned across all boost types, not the number of types; for example, counts 2 and
	/// 3 give 5.
	/// </summary>
	public int getBoostCount()
	{
		int count = 0;
		foreach (Boost boost in Boosts.Values)
		{
			count = count + boost.Count;
		}
		return count;
	}

	public Boost getBoost(int boostId)
	{
		// BoostType.NA returns null quietly. Any other unknown id also returns null, but logs an
		// error.
		if (boostId == (int) Boost.BoostType.NA)
		{
			return null;
		}
		else if (Boosts.ContainsKey(boostId))
		{
			return Boosts[boostId];
		}
		
		LoggingManager.Instance.logError("boostID " + boostId + " doesn't exist. getBoost(int boostId) in BoostManager.cs");
		return null;	
	}

	/// <summary>
	/// This function takes a win and connects the new boost to a main prize.
	/// NOTE! THIS METHOD HAS TO BE CALLED AFTER THE NORMAL PRIZES HAVE BEEN CREATED
	/// </summary>
	public void addBoostToPrize(int prizeId, int boostId, SimpleJSON.JSONNode data)
	{
		// Both timings come from the server reply and are passed through unchanged to the prize.
		float timeUntilNextTap = data["MillisecondsToNextTap"].AsFloat;
		float milisecondsLeft = data["MillisecondsLeftInBoost"].AsFloat;
        PrizeManager.Instance.GetPrize(prizeId).SetActiveBoostData(boostId, milisecondsLeft, timeUntilNextTap);

        if (SelectedBoostActivated != null)
		{
			SelectedBoostActivated();
		}
	}

	public void Player_Logout()
	{
		foreach (Boost boost in Boosts.Values)
		{
			boost.Count = 0;
		}
	}

    /// <summary>
    /// Fills output with the boost ids in the dictionary's enumeration order and returns that same
    /// array.
    /// </summary>
    public int[] getBoostListCopy(out int[] output)
    {
        output = new int[Boosts.Count];
        for (int i = 0; i < Boosts.Count; i++)
		{
            output[i] = Boosts.ElementAt(i).Value.ID;
		}

        return output;
    }
    
    #region Apply Boost

    public void applyBoost(int boostId, APIManager.ReturnFunction callbackFunc)
    {
        CallbackFunc = callbackFunc;
        processedBoostId = boostId;
        // The request carries the selected prize id, the boost id and a fresh GUID for each call.
        _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.ApplyBoost, processBoostCall, new List<object> { PrizeManager.Instance.CurrentlySelectedPrizeID,  boostId, Guid.NewGuid().ToString() }));
    }

    public void processBoostCall(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        var json = SimpleJSON.JSONNode.Parse(data);
        
        if (json == null)
        {
            LoggingManager.Instance.logError("Could not process boost return. Json was null. Data: " + data);
            return;
        }

        // The caller's callback receives the raw reply before success is checked, so it runs on
        // failures too.
        CallbackFunc(data);

        if (json["Success"].AsBool)
        {
            LoggingManager.Instance.debugLog("Successfully applied boost");
            // Indexes Boosts directly, so processedBoostId must already be in Boosts.
            var boost = Boosts[processedBoostId];
            boost.Count--;
            addBoostToPrize(PrizeManager.Instance.CurrentlySelectedPrizeID, processedBoostId, json);
        }
        else
        {
            LoggingManager.Instance.debugLog("Fail Message: " + json["Message"]);
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
        }
    }
    #endregion
}
