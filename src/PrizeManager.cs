/*
 * Keeps the app's single collection of prizes keyed by id, plus an ordered list of running prize
 * ids that drives left and right browsing. A selected id and its _index in that list must stay in
 * step. Server JSON enters through the static parsing helpers, which build or patch a dictionary
 * and report new or changed versions. It then goes into UpdatePrizes and the AddBasicData methods,
 * which fill the running list, and SortPrizeList orders that list. Selection moves through the
 * CurrentlySelectedPrizeID property, RedirectUserToPrize and the removal methods, and listeners
 * are told through SelectedPrizeChanged. Per-prize view counts and times are saved to and consumed
 * from a metrics file and exported as a JSON fragment, and a repeating background task pings one
 * tap-off prize and feeds the replies to TapOffUpdateFinished.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Globalization;
using Assets.Code.ThreadsAndTasks;
using System;
using Assets.Code;

/// <summary>
/// Only one instance exists, reached through Instance; the private constructor and the static
/// readonly field keep any other instance from being made.
/// </summary>
public sealed class PrizeManager 
{
    private PrizeManager() { }
    private static readonly PrizeManager _instance = new PrizeManager();
    /// <summary>
    /// UpdatePrizes clears this dictionary and then swaps in the caller's, so a reference kept from
    /// before that call sees an empty dictionary.
    /// </summary>
    public Dictionary<int, Prize> Prizes = new Dictionary<int, Prize>();
    /// <summary>
    /// Navigation order of prizes. SortPrizeList rebuilds it from scratch and
    /// SetBasicDataAndAddToRunningPrizes appends to it; _index points into it.
    /// </summary>
    private List<int> _runningPrizeIds = new List<int>();
    public int NotificiationPrizeID = 0;
    public float TimeSpent = 0;
    /// <summary>
    /// The one active tap-off ping task, or null; StartTapOffPing starts no second task while this
    /// is set.
    /// </summary>
    private TapOffPingTask _tapOffPing;
    /// <summary>
    /// Moment the current prize began to be viewed; RecordTimeOnPrize measures from here and then
    /// restarts it.
    /// </summary>
    private DateTime _StartTimeOnPrize = DateTime.UtcNow;
    public float PrizeViewedStartTime = 0;
    public bool CanTap = true;
    /// <summary>
    /// Position of _currentlySelectedPrizeID within _runningPrizeIds. It can go stale when the list
    /// is rebuilt or shrinks, and the CurrentlySelectedPrizeID getter re-syncs it.
    /// </summary>
    private int _index;
    private int _currentlySelectedPrizeID;
    public delegate void PrizeChanged();
    public event PrizeChanged SelectedPrizeChanged;

    public delegate void TapOffUpdateChanged(int prizeID);
    public event TapOffUpdateChanged TapOffUpdate;

    public static PrizeManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public DateTime StartTimeOnPrize
    {
        get { return _StartTimeOnPrize; }
        set { _StartTimeOnPrize = value; }
    }
    /// <summary>
    /// The getter is not a plain read: it may re-sync _index, pick a selection when none is set,
    /// and raise SelectedPrizeChanged. The setter uses value only for direction: a smaller value
    /// steps one place back, a larger one steps forward, wrapping at the ends.
    /// </summary>
    public int CurrentlySelectedPrizeID
    {
        get
        {
            // this continuation of old prize
            if (_currentlySelectedPrizeID != 0 && (_runningPrizeIds.Count > _index && _currentlySelectedPrizeID == _runningPrizeIds[_index]))
            {
                // Fast path: a selection is set and _index still points at it.
                return _currentlySelectedPrizeID;
            }
            // The list changed under _index (it shrank past it or was reordered), so the selected
            // id is looked up again. When Count equals _index neither this test nor the one above
            // holds, and the code below picks a selection afresh.
            if (_currentlySelectedPrizeID != 0 && (_runningPrizeIds.Count < _index || (_runningPrizeIds.Count > _index && _currentlySelectedPrizeID != _runningPrizeIds[_index])))
            {
                int save = _index;
                // IndexOf returns -1 when the selected id is no longer in the running list.
                _index = _runningPrizeIds.IndexOf(_currentlySelectedPrizeID);
                if (_index != -1 && _runningPrizeIds.Count > _index)
                {
                    _currentlySelectedPrizeID = _runningPrizeIds[_index];
                    return _currentlySelectedPrizeID;
                }
                else
                {
                    // The id was not found, so the old index is restored and the old id is still
                    // returned, even though it is no longer in the list.
                    _index = save;
                    return _currentlySelectedPrizeID;
                }
            }

            // No selection yet, or the Count equals _index case: restore the id saved in
            // SelectedPrize.txt, falling back to the first running prize.
            if (_runningPrizeIds.Count > 0)
            {
                var saveID = DataStorage.Instance.LoadData("SelectedPrize.txt", FilePath.Basic);
                if (saveID != null)
                {
                    // int.Parse throws on non-numeric file content.
                    int id = int.Parse(saveID);
                    _index = _runningPrizeIds.IndexOf(id);
                    if (_index == -1)
                    {
                        _index = 0;
                    }
                    _currentlySelectedPrizeID = _runningPrizeIds.Contains(id) ? id : _runningPrizeIds.First();
                }
                else
                {
                    _index = 0;
                    _currentlySelectedPrizeID = _runningPrizeIds.First();
                }
                // Only this branch of the getter announces a change, because only here is the
                // selection chosen anew.
                if (SelectedPrizeChanged != null) SelectedPrizeChanged();
                return _currentlySelectedPrizeID;
            }
            else
            {
                return 0;
            }
        }
        set
        {
            // With no running prizes, the assigned value is ignored.
            if (_runningPrizeIds.Count > 0)
            {
                if (value < _currentlySelectedPrizeID)
                {
                    // Example: list [5,9,12] with _index 0. Assigning any value below the current
                    // id gives GetNextIndex(-1), which is 2, so 12 is selected.
                    _index = GetNextIndex(_index - 1);
                    _currentlySelectedPrizeID = _runningPrizeIds[_index];

                    if (SelectedPrizeChanged != null)
                    {
                        SelectedPrizeChanged();
                    }
                }
                else if (value > _currentlySelectedPrizeID)
                {
                    _index = GetNextIndex(_index + 1);
                    _currentlySelectedPrizeID = _runningPrizeIds[_index];

                    if (SelectedPrizeChanged != null)
                    {
                        SelectedPrizeChanged();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses value only to tell direction relative to _index and returns _index - 1 or _index + 1,
    /// wrapped around the list, so any value below _index means one step back. When value equals
    /// _index both tests fail and it returns 0, not _index.
    /// </summary>
    public int GetNextIndex(int value)
    {
        int index = 0;
        if (value < _index)
        {
            if (_index - 1 < 0)
            {
                index = _runningPrizeIds.Count - 1;
            }
            else
            {
                index = _index - 1;
            }
        }
        if (value > _index)
        {
            if (_index + 1 > _runningPrizeIds.Count - 1)
            {
                index = 0;
            }
            else
            {
                index = _index + 1;
            }
        }
        return index;
    }

    /// <summary>
    /// Looks one step right or left without changing _index or the selection. With an empty list,
    /// GetNextIndex yields 0 (right) or -1 (left), and the bounds check returns null in both cases.
    /// </summary>
    public Prize GetNextPrize(bool isToRight)
    {
        int index = 0;

        if (isToRight)
            index = GetNextIndex(_index + 1);
        else
            index = GetNextIndex(_index - 1);

        if ((_runningPrizeIds.Count - 1) < index || index < 0)
        {
            return null;
        }

        var prizeId = _runningPrizeIds[index];
        // Returns null when the running id has no entry in Prizes.
        if (Prizes.ContainsKey(prizeId))
        {
            return Prizes[prizeId];
        }
        return null;
    }

    /// <summary>
    /// Subscribes to logout so user-specific prize data is wiped; each call adds another handler.
    /// </summary>
    public void Awake()
    {
        Player.Instance.PlayerLogout += Player_Logout;
    }

    /// <summary>
    /// Passes each server prize to CreatePrizeFromJson and strikes every id it sees from oldPrizes,
    /// so whatever is left in oldPrizes afterwards is a prize the reply did not contain. A null or
    /// empty array clears oldPrizes, so such a reply marks no prize as old.
    /// </summary>
    public static void ParsePrizeJson(JSONArray json, ref List<int> oldPrizes, ref Dictionary<int, Prize> prizes, ref List<int> idsToUpdate)
    {
        if (json == null || json.Count == 0)
        {
            if (json == null)
            {
                LoggingManager.Instance.debugLog("====================json was null======================");
            }
            oldPrizes.Clear();
            return;
        }

        for (int i = 0; i < json.Count; i++)
        {
            JSONNode currentItem = json[i];

            int prizeId = CreatePrizeFromJson(currentItem, ref prizes, ref idsToUpdate);
            if (oldPrizes.Contains(prizeId))
                oldPrizes.Remove(prizeId);
        }
    }

    /// <summary>
    /// Returns the id found, or 0 when the node or its Id is missing, and adds to idsToUpdate the
    /// ids that are new or whose version differs. Example: prizes holds 7 at version 2; input Id 7
    /// with V 3 adds 7 to idsToUpdate, while V 2 adds nothing.
    /// </summary>
    public static int CreatePrizeFromJson(JSONNode jsonData, ref Dictionary<int, Prize> prizes, ref List<int> idsToUpdate)
    {
        int id = 0;
        if (jsonData != null)
        {
            if (jsonData["Id"] != null)
            {
                id = jsonData["Id"].AsInt;

                if (jsonData["V"] != null || jsonData["Version"] != null)
                {
                    // The short key V wins over Version when both are present.
                    int prizeVersion = (jsonData["V"] != null ? jsonData["V"] : jsonData["Version"]).AsInt;

                    if (prizes.ContainsKey(id))
                    {
                        if (prizes[id].Version != prizeVersion)
                        {
                            idsToUpdate.Add(id);
                        }
                        // The stored prize and its Version are left untouched here.
                        return id;
                    }
                    else
                    {
                        // A new prize starts with only its id and version; its other data comes
                        // from later calls.
                        prizes.Add(id, new Prize(id, prizeVersion));
                        idsToUpdate.Add(id);
                    }
                }
                else
                {
                    LoggingManager.Instance.logError("Bad JSON input. Version is null. CreatePrizeFromJson() in PrizeManager.cs");
                }
            }
            else
            {
                LoggingManager.Instance.logError("Bad JSON input. Id is null. CreatePrizeFromJson() in PrizeManager.cs");
            }
        }
        else
        {
            LoggingManager.Instance.logError("Bad JSON input. CreatePrizeFromJson() in PrizeManager.cs");
        }
        return id;
    }

    //-----------------Update/Modification Functions-------------------------
    public void ClearPrizeList()
    {
        Prizes.Clear();
        _runningPrizeIds.Clear();
    }

    /// <summary>
    /// Adopts the caller's dictionary as Prizes after clearing the current one.
    /// </summary>
    public void UpdatePrizes(Dictionary<int, Prize> prizeList)
    {
        // TimeSpent accumulates real time spent in prize bookkeeping across calls.
        float startTime = Time.realtimeSinceStartup;

        Prizes.Clear();
        Prizes = null;
        Prizes = prizeList;

        TimeSpent += Time.realtimeSinceStartup - startTime;

        // Read only for its side effects: re-syncing _index, and possibly picking and announcing a
        // selection.
        var id = CurrentlySelectedPrizeID;
    }

    /// <summary>
    /// Jumps straight to a prize by id, animates the scroller to it and toggles tap-off avatars.
    /// SelectedPrizeChanged fires whenever id differs from the current selection, even when id is
    /// not in Prizes and nothing else changed.
    /// </summary>
    public void RedirectUserToPrize(int id)
    {
        bool fireChange = !(_currentlySelectedPrizeID == id);

        if (fireChange)
        {
            if (Prizes.ContainsKey(id))
            {
                _currentlySelectedPrizeID = id;
                // IndexOf gives -1 when the prize is in Prizes but not in the running list.
                _index = _runningPrizeIds.IndexOf(_currentlySelectedPrizeID);

                Prize prize = Prizes[id];
                Main.Instance.PrizeScroller.switchAndAnimateBackground(Scroller.direction.right, prize);

                // Enable tap-off; ping delayed until after toggle is complete
                Main.Instance.PrizeScroller.ToggleTapOffAvatars(prize.IsTapOff, 1.5f);
            }
        }

        if (fireChange)
        {
            if (SelectedPrizeChanged != null) SelectedPrizeChanged();
        }
    }

    /// <summary>
    /// Attaches per-user data to prizes by PrizeId. An unknown id gets a version-0 placeholder so
    /// its data is kept. Because of that 0, CreatePrizeFromJson later flags the prize for update
    /// unless the server also reports version 0.
    /// </summary>
    public static void AddUserDataToPrize(JSONArray jsonData, ref Dictionary<int, Prize> prizes)
    {
        for (int i = 0; i < jsonData.Count; i++)
        {
            JSONNode tempNode = jsonData[i];
            if (tempNode["PrizeId"] != null)
            {
                int prizeId = tempNode["PrizeId"].AsInt;
                if (prizes.ContainsKey(prizeId))
                {
                    prizes[prizeId].SetUserPrizeData(tempNode);
                }
                else
                {
                    Prize prize = new Prize(prizeId, 0);
                    prizes.Add(prizeId, prize);
                    prizes[prizeId].SetUserPrizeData(tempNode);
                }
            }
            else
            {
                LoggingManager.Instance.logError("Bad JSON input. PrizeId is null. AddUserDataToPrize() in PrizeManager.cs");
            }
        }
    }

    /// <summary>
    /// The array holds bare prize ids. Unknown ids are skipped, and the flag is only ever set here,
    /// never cleared.
    /// </summary>
    public void AddBonusToPrizes(JSONArray jsonData)
    {
        if (jsonData == null)
        {
            return;
        }

        foreach (JSONNode prizeID in jsonData)
        {
            if (Prizes.ContainsKey(prizeID.AsInt))
            {
                Prizes[prizeID.AsInt].HasBuyNowBonus = true;
            }
        }

    }

    /// <summary>
    /// Sorting runs only while a loading screen exists; otherwise new ids stay appended in arrival
    /// order by SetBasicDataAndAddToRunningPrizes.
    /// </summary>
    public void AddBasicDataToPrizes(JSONArray jsonData)
    {
        float startTime = Time.realtimeSinceStartup;

        for (int i = 0; i < jsonData.Count; i++)
        {
            JSONNode tempNode = jsonData[i];
            AddBasicDataToPrize(tempNode);
        }

        if (Main.Instance.LoadingScreen != null)
        {
            SortPrizeList();
        }

        TimeSpent += Time.realtimeSinceStartup - startTime;
    }

    /// <summary>
    /// Nodes without Id are skipped silently. For a new id, Version is read from details before the
    /// basic data is applied.
    /// </summary>
    public void AddBasicDataToPrize(JSONNode details, bool isSavedToFile = false)
    {
        float startTime = Time.realtimeSinceStartup;

        if (details["Id"] != null)
        {
            int prizeId = details["Id"].AsInt;

            if (Prizes.ContainsKey(prizeId))
            {
                SetBasicDataAndAddToRunningPrizes(prizeId, details, isSavedToFile);
            }
            else
            {
                Prize prize = new Prize(prizeId, details["Version"].AsInt);
                Prizes.Add(prizeId, prize);
                SetBasicDataAndAddToRunningPrizes(prizeId, details, isSavedToFile);
            }
        }

        TimeSpent += Time.realtimeSinceStartup - startTime;
    }
    
    /// <summary>
    /// The id is added to the running list only once, so repeated basic data for one prize does not
    /// duplicate it in navigation.
    /// </summary>
    private void SetBasicDataAndAddToRunningPrizes(int id, JSONNode details, bool isSavedToFile)
    {
        Prizes[id].SetBasicPrizeData(details, isSavedToFile, false, true);
        if (!_runningPrizeIds.Contains(id))
        {
            _runningPrizeIds.Add(id);
        }
    }

    public Prize GetPrize(int prizeId)
    {
        if (Prizes.ContainsKey(prizeId))
        {
            return Prizes[prizeId];
        }

        return null;
    }

    /// <summary>
    /// Preloads the current prize's images first so the visible one is ready soonest, then those of
    /// every other prize. id stays -1 when there is no current prize, so the loop then covers all
    /// prizes.
    /// </summary>
    public void PreloadPrizes()
    {
        if (Prizes.Count > 0)
        {
            var prize = GetCurrentPrize();

            int id = -1;
            if (prize != null)
            {
                prize.PreloadImages();
                id = prize.Id;
            }

            foreach (var p in Prizes.Values)
            {
                if (p.Id != id)
                {
                    p.PreloadImages();
                }
            }
        }
    }

    /// <summary>
    /// Reads the backing field directly, so unlike CurrentlySelectedPrizeID it never changes the
    /// selection or raises events.
    /// </summary>
    public Prize GetCurrentPrize()
    {
        return !Prizes.ContainsKey(_currentlySelectedPrizeID) ? null : Prizes[_currentlySelectedPrizeID];
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller's changes alter navigation order.
    /// SortPrizeList later replaces the list reference, which leaves a caller holding the old list.
    /// </summary>
    public List<int> GetRunningPrizeIds()
    {
        return _runningPrizeIds;
    }

    /// <summary>
    /// Indexing Prizes requires every running id to have a prize entry; a missing one throws
    /// KeyNotFoundException.
    /// </summary>
    public List<int> GetSharePrizeList()
    {
        List<int> sharePrizes = new List<int>();
        for (int i = 0; i < _runningPrizeIds.Count; i++)
        {
            int tempId = _runningPrizeIds[i];
            if (!Prizes[tempId].IsPrivate && Prizes[tempId].Status == PrizeStatus.Running)
            {
                sharePrizes.Add(tempId);
            }
        }

        return sharePrizes;
    }

    public void RemoveOldPrizes(List<int> oldIds)
    {
        foreach (int id in oldIds)
        {
            RemovePrize(id);
        }
    }

    /// <summary>
    /// Snapshot of the current ids, in the shape ParsePrizeJson takes as oldPrizes.
    /// </summary>
    public List<int> GetOldIds()
    {
        return Prizes.Select(x => x.Key).ToList(); //get the keys in the prize dictionary
    }

    /// <summary>
    /// Versions come out in dictionary enumeration order, which matches GetOldIds when both are
    /// taken with no change in between.
    /// </summary>
    public List<int> GetOldVersions()
    {
        return Prizes.Select(x => x.Value.Version).ToList();
    }

    public void Player_Logout()
    {
        foreach (Prize prize in Prizes.Values)
        {
            prize.ClearUserData();
        }
    }

    /// <summary>
    /// Id and version pair used only inside GetListCopy.
    /// </summary>
    private class PrizeShortInfo
    {
        private int _id;
        private int _version;

        public PrizeShortInfo(int id, int vers)
        {
            this._id = id;
            this._version = vers;
        }

        public int GetId()
        {
            return _id;
        }

        public int GetVersion()
        {
            return _version;
        }
    }

    /// <summary>
    /// Drops the id from the running list first, so the CurrentlySelectedPrizeID reads below run
    /// against the shortened list and may re-sync _index. With no loading screen, a selected prize
    /// stays in Prizes and on disk. Otherwise the selection moves on and the prize's file and entry
    /// are deleted.
    /// </summary>
    public void RemovePrize(int prizeId)
    {
        if (_runningPrizeIds.Contains(prizeId))
        {
            _runningPrizeIds.Remove(prizeId);
        }

        if (prizeId == CurrentlySelectedPrizeID && Main.Instance.LoadingScreen == null)
        {
            return;
        }

        
        if(prizeId == CurrentlySelectedPrizeID)
        {
            // GetNextPrize works from _index against the already shortened list to find the
            // neighbour.
            this.RedirectUserToPrize(this.GetNextPrize(true).Id);
        }
 

        if (Prizes.ContainsKey(prizeId))
        {

            LoggingManager.Instance.LogEvent("Beginning deletion of a prize");
            DataStorage.Instance.DeleteDataFile(Prizes[prizeId].GetFileName());
            LoggingManager.Instance.LogEvent("Finished deletion of a prize");
            Prizes.Remove(prizeId);
        }        
    }

    /// <summary>
    /// Re-keys a prize in memory and on disk. The saved file is read and deleted using the file
    /// name from before Id changes. The selection moves to newID without raising
    /// SelectedPrizeChanged, and the running order is rebuilt. The file is then re-saved with Id,
    /// and optionally TapoffPlayers, rewritten.
    /// </summary>
    public void ChangeIDOfPrize(int newID, Prize prize, JSONNode tapOffAvatars = null)
    {
        string data = DataStorage.Instance.LoadData(prize.GetFileName(),FilePath.Prize);
        DataStorage.Instance.DeleteDataFile(prize.GetFileName());

        this._currentlySelectedPrizeID = newID;

        Prizes.Remove(prize.Id);
        prize.Id = newID;
        Prizes.Add(newID, prize);
        this.SortPrizeList();

        // When parsing yields null nothing is re-saved, though the in-memory re-key has already
        // happened.
        JSONNode json = JSONNode.Parse(data ?? string.Empty);
        if (json == null)
        {
            return;
        }
        json["Id"] = prize.Id.ToString();

        if (tapOffAvatars != null)
        {
            json["TapoffPlayers"] = tapOffAvatars;
        }

        DataStorage.Instance.SaveData(json.ToString(), prize.GetFileName(), FilePath.Prize, false);

    }

    /// <summary>
    /// Like RemovePrize, but it unlists the id only for Running status and steps the selection
    /// forward instead of redirecting. Here the early return happens while a loading screen exists,
    /// the opposite test to RemovePrize.
    /// </summary>
    public void RemovePrizeByStatus(PrizeStatus status, int id)
    {
        if (status == PrizeStatus.Running && _runningPrizeIds.Contains(id))
        {
            _runningPrizeIds.Remove(id);
        }

	
        if (id == CurrentlySelectedPrizeID && Main.Instance.LoadingScreen != null)
        {
            return;
        }

        if (id == CurrentlySelectedPrizeID)
        {
            // ++ reads the getter and assigns that id plus one, which the setter treats only as
            // move one place forward.
            CurrentlySelectedPrizeID++;
        }

        if (Prizes.ContainsKey(id))
        {
            LoggingManager.Instance.LogEvent("Beginning deletion of a prize");
            DataStorage.Instance.DeleteDataFile(Prizes[id].GetFileName());
            LoggingManager.Instance.LogEvent("Finished deletion of a prize");
            Prizes.Remove(id);
        }
    }

    public int GetPrizeCount()
    {
        return Prizes.Count;
    }

    /// <summary>
    /// Fills output with id-to-version pairs using the same key comparer as Prizes, and also
    /// returns it.
    /// </summary>
    public Dictionary<int, int> GetListCopy(out Dictionary<int, int> output)
    {
        output = new Dictionary<int, int>(Prizes.Count, Prizes.Comparer);

        for (int i = 0; i < Prizes.Count; i++)
        {
            PrizeShortInfo temp = new PrizeShortInfo(Prizes.ElementAt(i).Value.Id, Prizes.ElementAt(i).Value.Version);
            output.Add(temp.GetId(), temp.GetVersion());
        }

        return output;
    }

    /// <summary>
    /// Lets outside code announce a status change, but only for the selected prize. Reading
    /// CurrentlySelectedPrizeID may itself raise the event when it picks a selection.
    /// </summary>
    public void PrizeStatusChanged(int id)
    {
        if (CurrentlySelectedPrizeID == id && SelectedPrizeChanged != null)
        {
            SelectedPrizeChanged();
        }
    }

    /// <summary>
    /// Reads PrizeMetrics.txt as SavePrizeMetrics writes it: userId:prizeId:views:ms:detailViews
    /// records each ending in ';', then '|' and the bundle version. Records from another bundle
    /// version are dropped. Matching prizes get their counters replaced, with negatives becoming 0.
    /// The file is deleted on every path, so each saved batch is consumed once.
    /// </summary>
    public void LoadPrizeMetrics()
    {
        string saveString = DataStorage.Instance.LoadData("PrizeMetrics.txt",FilePath.Basic);
        string[] outerSplit;
        if (saveString != null && saveString.Contains('|'))
        {
            outerSplit = saveString.Split('|');
        }
        else
        {
            DataStorage.Instance.DeleteDataFile("PrizeMetrics.txt");
            return;
        }

        if (outerSplit != null && outerSplit.Length > 1 && outerSplit[1] != null && outerSplit[1] == CurrentBundleVersion.version)
        {
            string[] metrics = outerSplit[0].Split(';');
            if (metrics.Any())
            {
                // Length - 1 skips the empty piece after the final ';'. Example: "1:7:3:2500:1;"
                // splits into "1:7:3:2500:1" and "".
                for (int i = 0; i < metrics.Length - 1; i++)
                {
                    string line = metrics[i];
                    string[] subItems = line.Split(':');
                    // subItems[1] is the prize id; the user id in subItems[0] is not checked.
                    int prizeID = int.Parse(subItems[1]);
                    if (subItems.Count() > 4 && Prizes.ContainsKey(prizeID))
                    {
                        Prize prize = Prizes[prizeID];

                        if (int.Parse(subItems[2]) < 0)
                        {
                            prize.TimesPrizeViewed = 0;
                        }
                        else
                        {
                            prize.TimesPrizeViewed = int.Parse(subItems[2]);
                        }

                        if (float.Parse(subItems[3]) < 0f)
                        {
                            prize.MsTimeOnPrize = 0;
                        }
                        else
                        {
                            prize.MsTimeOnPrize = float.Parse(subItems[3]);
                        }

                        if (int.Parse(subItems[4]) < 0)
                        {
                            prize.TimesPrizeDetailsViewed = 0;
                        }
                        else
                        {
                            prize.TimesPrizeDetailsViewed = int.Parse(subItems[4]);
                        }
                    }
                }
            }
        }
        DataStorage.Instance.DeleteDataFile("PrizeMetrics.txt");
    }

    /// <summary>
    /// Pulls saved metrics into memory, then builds a PrizeTelemetry JSON fragment by concatenation
    /// with every number quoted. Each prize's counters are zeroed as it is written, so each call
    /// reports only what accumulated since the last report or save. Returns null when there are no
    /// prizes.
    /// </summary>
    public string GetPrizeMetricJSON()
    {
        LoadPrizeMetrics();
        if (Prizes.Count == 0)
        {
            return null;
        }

        string output = "\"PrizeTelemetry\":[";
        for (int i = 0; i < Prizes.Count; i++)
        {
            output += "{\"PrizeId\":\"" + Prizes.ElementAt(i).Value.Id + "\",";
            if (Prizes.ElementAt(i).Value.TimesPrizeViewed < 0)
            {
                LoggingManager.Instance.debugLog("Times prize viewed is less than 0;");
            }

            output += "\"Views\":\"" + Prizes.ElementAt(i).Value.TimesPrizeViewed + "\",";
            if ((Prizes.ElementAt(i).Value.MsTimeOnPrize / 1000) < 0)
            {
                LoggingManager.Instance.debugLog("(Prizes.ElementAt(i).Value.MsTimeOnPrize/1000) is less than 0");
            }

            // Milliseconds become seconds, formatted with the invariant culture so the decimal
            // separator is always a dot.
            output += "\"ViewSeconds\":\"" + (Prizes.ElementAt(i).Value.MsTimeOnPrize / 1000).ToString(CultureInfo.InvariantCulture) + "\",";
            if (Prizes.ElementAt(i).Value.TimesPrizeDetailsViewed < 0)
            {
                LoggingManager.Instance.debugLog("Prizes.ElementAt(i).Value.TimesPrizeDetailsViewed is less than 0");
            }

            output += "\"DetailViews\":\"" + Prizes.ElementAt(i).Value.TimesPrizeDetailsViewed + "\"";
            if (i != Prizes.Count - 1)
            {
                output += "},";
            }
            else
            {
                output += "}]}";
            }

            Prizes.ElementAt(i).Value.TimesPrizeViewed = 0;
            Prizes.ElementAt(i).Value.MsTimeOnPrize = 0;
            Prizes.ElementAt(i).Value.TimesPrizeDetailsViewed = 0;
        }
        
        if (Prizes.Count == 0)
        {
            output += "]}";
        }
        return output;
    }

    /// <summary>
    /// First loads the earlier metrics file, which replaces the in-memory counters of the prizes it
    /// lists. It then records viewing time for the selected prize when no modal or the prize
    /// description modal is open. Finally it writes every counter with the bundle version and
    /// zeroes them.
    /// </summary>
    public void SavePrizeMetrics()
    {
        LoadPrizeMetrics();

        if (ModalManager.Instance.modals.Count == 0 ||
            ModalManager.Instance.GetReferenceToModal(ModalTypes.PrizeDescription))
        {
            RecordTimeOnPrize(CurrentlySelectedPrizeID);
        }

        string saveString = string.Empty;
        foreach (KeyValuePair<int, Prize> prize in Prizes)
        {
            saveString = saveString + Player.Instance.UserID.ToString() + ":" + prize.Value.Id.ToString() + ":" + prize.Value.TimesPrizeViewed.ToString() + ":" +
                         prize.Value.MsTimeOnPrize.ToString() + ":" + prize.Value.TimesPrizeDetailsViewed.ToString() + ";";

            prize.Value.TimesPrizeViewed = 0;
            prize.Value.TimesPrizeDetailsViewed = 0;
            prize.Value.MsTimeOnPrize = 0.0f;
        }
        saveString = saveString + "|" + CurrentBundleVersion.version;

        DataStorage.Instance.SaveData(saveString, "PrizeMetrics.txt",FilePath.Basic, false);
    }

    /// <summary>
    /// Sets, rather than adds to, the prize's time: the span since StartTimeOnPrize, after which
    /// the clock restarts. Example: ending 4.5 seconds after the start stores 4500. An unknown
    /// prize returns without restarting the clock.
    /// </summary>
    public void RecordTimeOnPrize(int prizeID, DateTime? endTime = null)
    {
        if (endTime == null || !endTime.HasValue)
        {
            endTime = DateTime.UtcNow;
        }

        if (!Prizes.ContainsKey(prizeID))
            return;
        
        TimeSpan timeSpent = endTime.Value.Subtract(StartTimeOnPrize);
        double msSpent = timeSpent.TotalMilliseconds;
        Prizes[prizeID].MsTimeOnPrize = msSpent;
        StartTimeOnPrize = DateTime.UtcNow;        
    }

    /// <summary>
    /// Handles a ping reply for the prize held by _tapOffPing. A null or unsuccessful reply stops
    /// the ping and removes the prize. Otherwise the estimated wait and avatar ids are updated,
    /// TapoffPlayers is written into the saved file, and the status is applied. TapOffUpdate is
    /// raised on every path: through StopTapOffPing on failure, otherwise at the end, even for an
    /// unknown prize.
    /// </summary>
    public void TapOffUpdateFinished(string data)
    {
        var prizeID = this._tapOffPing.prizeID;
        if (Prizes.ContainsKey(prizeID))
        {
            var prize = Prizes[prizeID];

            var json = JSONNode.Parse(data);
            if (json == null || !json["Success"].AsBool)
            {
                this.StopTapOffPing();
                this.RemovePrize(prize.Id);
                return;
            }
            prize.TapOffEstimatedWait = UtilityFunctions.GetDataString(json, "TapoffEstimatedWait", false, prize.TapOffEstimatedWait);
            prize.ParseTapOffAvatarIDs(json);

            string savedPrize = DataStorage.Instance.LoadData(prize.GetFileName(), FilePath.Prize);
            JSONNode container = JSONNode.Parse(savedPrize ?? string.Empty);
            if (container != null && json["TapoffPlayers"] != null)
            {
                container["TapoffPlayers"] = json["TapoffPlayers"];
            }
            if (container != null)
                DataStorage.Instance.SaveData(container.ToString(), prize.GetFileName(), FilePath.Prize, false);

            prize.SetStatus(UtilityFunctions.GetDataInt(json, "PrizeStatus", 0), true);
        }
        if (this.TapOffUpdate != null)
            this.TapOffUpdate(prizeID);
    }

    /// <summary>
    /// At most one ping runs; a call for another prize is ignored until StopTapOffPing. The task
    /// repeats on the main thread, starting 10 seconds from now and ending after 7 days.
    /// </summary>
    public void StartTapOffPing(int prizeID)
    {
        if (this._tapOffPing != null)
            return;

        var instance = MainBackgroundThread.Instance;
        this._tapOffPing =  new TapOffPingTask()
            {
                EndTime = DateTime.UtcNow.AddDays(7),
                NeedsToRunOnMainThread = true,
                IsRepeating = true,
                ID = "tapOffPing",
                prizeID = prizeID,
                StartTime = DateTime.UtcNow.AddSeconds(10)
            };
        instance.AddTask(this._tapOffPing);
        Debug.Log("Starting TapOffPing");
    }

    public void StopTapOffPing()
    {
        if (this._tapOffPing == null)
            return;
        // Listeners are notified before the task ends and the field is cleared, so the event still
        // carries the ping's prize id.
        if (this.TapOffUpdate != null)
            this.TapOffUpdate(this._tapOffPing.prizeID);
        this._tapOffPing.EndTask();
        this._tapOffPing = null;
        Debug.Log("Ending TapOffPing");
    }

    /// <summary>
    /// Rebuilds the navigation order. Non-ended public prizes go in dictionary order. Every later
    /// group (local, private, ended, tap-off) is inserted one prize at a time at position 1, so
    /// each lands right after the first entry and ahead of those inserted before it. Example:
    /// public [A,B], then local L, then ended E gives [A,E,L,B].
    /// </summary>
    public void SortPrizeList()
    {
        var prizeIDs = new List<int>();
        var prizes = this.Prizes;

        Prize prize;

        // add running public prizes
        for (int i = 0; i < prizes.Count; i++)
        {
            prize = prizes.ElementAt(i).Value;

            // Any status other than Ended counts as running here.
            if (prize.Status != PrizeStatus.Ended
                && !prize.IsPrivate && !prize.IsLocal && !prize.IsTapOff && !prizeIDs.Contains(prize.Id))
            {
                prizeIDs.Add(prize.Id);
            }
        }

        // add running local prizes
        for (int i = 0; i < prizes.Count; i++)
        {
            prize = prizes.ElementAt(i).Value;

            if ((prize.IsLocal) && prize.Status != PrizeStatus.Ended && !prize.IsTapOff && !prizeIDs.Contains(prize.Id))
            {
                prizeIDs.Insert(Math.Min(1, prizeIDs.Count), prize.Id);
            }
        }

        // add running private prizes
        for (int i = 0; i < prizes.Count; i++)
        {
            prize = prizes.ElementAt(i).Value;

            if (prize.IsPrivate && prize.Status != PrizeStatus.Ended && !prize.IsTapOff && !prizeIDs.Contains(prize.Id))
            {
                prizeIDs.Insert(Math.Min(1, prizeIDs.Count), prize.Id);
            }
        }

        // add ended prizes
        for (int i = 0; i < prizes.Count; i++)
        {
            prize = prizes.ElementAt(i).Value;

            if (prize.Status == PrizeStatus.Ended && !prize.IsTapOff && !prizeIDs.Contains(prize.Id))
            {
                prizeIDs.Insert(Math.Min(1, prizeIDs.Count), prize.Id);
            }
        }

        // add tap-off prizes
        foreach (var p in prizes.Where(x => x.Value.IsTapOff))
        {
            if (!prizeIDs.Contains(p.Value.Id))
                prizeIDs.Insert(Math.Min(1, prizeIDs.Count), p.Value.Id);
        }

        // _index is not adjusted here; the CurrentlySelectedPrizeID getter re-syncs it on its next
        // read.
        this._runningPrizeIds = prizeIDs;
    }
}
