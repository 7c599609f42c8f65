/*
 * Runs the client's data refresh with the game server and passes the results to the prize, boost,
 * store, raffle, currency and player managers. CheckForUpdate picks one of three starts: the
 * Startup call on the first run after construction or ResetManager, a token refresh once the
 * interval has passed for a logged-in player, or the game-data call directly. Each API response
 * arrives in a callback that parses it and starts the next request or coroutine, so the calls form
 * a chain that ends in EndUpdate, which raises UpdateFinished. The flags and the _idsToUpdate list
 * persist across chains. SetMonoBehavior must be called first because requests run as coroutines
 * on the MonoBehaviour it supplies.
 */
using System;
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using ThreadNinja;
using Assets;
using Assets.Code;
using Assets.Code.Managers;

public sealed class DataManager {
    /// <summary>
    /// Raised by EndUpdate when a refresh chain ends, including when it ends because a response was
    /// empty.
    /// </summary>
    public delegate void UpdateFinishedReturn();
    public event UpdateFinishedReturn UpdateFinished;

    /// <summary>
    /// This value is passed to AddMinutes, so the login is refreshed only after 1200 minutes (20
    /// hours) have passed since the last refresh.
    /// </summary>
    private const int MINUTES_TO_REFRESH = 20 * 60;

    //The single instance of the class
    private static readonly DataManager _instance = new DataManager();

    private MonoBehaviour _monoBehaviour;
    private Main _main;
    private DateTime _lastRefresh = new DateTime();
    /// <summary>
    /// Ids of prizes whose details must be fetched. ParsePrizeJson adds to it and the PlayGameData
    /// request sends it. It is cleared once details are applied, and again after the disk load.
    /// </summary>
    private List<int> _idsToUpdate = new List<int>();

    /// <summary>
    /// Each flag makes its step run once, until ResetManager restores the flag.
    /// </summary>
    private bool _isFirstTime = true;
    private bool _hasCheckedPrizeFiles = false;
    private bool _hasCheckedBoostFiles = false;
    private bool _hasPreloadedImages = false;

    public DataManager() {}

    public static DataManager Instance {
        get { return _instance; }
    }

    public void SetMonoBehavior(MonoBehaviour monoBehavior, Main main) {
        _monoBehaviour = monoBehavior;
        _main = main;
    }

    public void SetUpdatedRefresh() {
        _lastRefresh = DateTime.UtcNow;
    }

    public void CheckForUpdate() {
		// Returns without raising UpdateFinished, so listeners get no callback when no server
		// address is set.
		if (APIManager.Instance.BaseUrl == string.Empty) return;

        //clear out the list of bad image URLs
        if(ImageManager.Instance != null) {
            ImageManager.Instance.BadURLS.Clear();
        }

        LoggingManager.Instance.debugLog("Updating...");
        LoadingBar.UpdateProgress("Connecting to Servers..");
        // The Startup request carries the refresh token, six "true" arguments and the current
        // prize collection; StartupReturn handles its response.
        if(_isFirstTime) {
            _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.Startup, StartupReturn,
                new List<object> { Player.Instance.RefreshToken, "true", "true", "true", "true", "true", "true", PrizeManager.Instance.Prizes }));
        } else if(DateTime.UtcNow >= _lastRefresh.AddMinutes(MINUTES_TO_REFRESH) && Player.Instance.IsLoggedIn()) {
            //refresh the login session
            _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.RefreshAuthUser, RefreshLoginReturn));
        } else {
            // Reached on every later run that needs no token refresh, including when the interval
            // has passed but the player is not logged in.
            ContinueUpdate();
        }
    }

    /// <summary>
    /// Makes the next CheckForUpdate go through Startup again and redo the one-time file checks and
    /// image preload. Spinner slices are cleared so the startup response can fill them again.
    /// </summary>
    public void ResetManager() {
        _isFirstTime = true;
        _hasCheckedPrizeFiles = false;
        _hasCheckedBoostFiles = false;
        _hasPreloadedImages = false;
        _idsToUpdate.Clear();
        Main.Instance.BackgroundUpdateTask.StartTime = System.DateTime.UtcNow;
	
        SpinWheelManager.Instance.SpinnerSlices.Clear();
    }

    public void StartupReturn(string data) {
        if(string.IsNullOrEmpty(data)) {
            LoadingBar.Error("Failed to startup");
            EndUpdate();
            return;
        }
        // The parsing is spread over frames in a coroutine on Main.Instance so the loading bar can
        // redraw between steps.
        Main.Instance.StartCoroutine(StartupReturnEnum(data));
    }

    public IEnumerator StartupReturnEnum(string data) {
        LoadingBar.UpdateProgress("Updating Prizes");

        yield return new WaitForEndOfFrame();

        // Cleared before the parse check, so a reply that fails to parse still marks startup as
        // done. The connection-error modal retries through StartupReturn with the same request.
        _isFirstTime = false;

        JSONNode jsonData = JSON.Parse(data);
        if(jsonData == null) {
            ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.Startup,
                new List<object> { Player.Instance.RefreshToken, "true", "true", "true", "true", "true", "true", PrizeManager.Instance.Prizes }), StartupReturn);
            yield break;
        }

        // Tokens are read from the raw response text rather than from the parsed node.
        Player.Instance.ParseTokens(data, false);
        LoadingBar.UpdateProgress("Updating Prizes.");
        yield return new WaitForEndOfFrame();

        AdManager.Instance.SetAdNetworks(jsonData["AdNetworks"].AsArray);
        LoadingBar.UpdateProgress("Updating Prizes..");
        yield return new WaitForEndOfFrame();

        StoreManager.Instance.CreateStoreItems(jsonData["IapCatalog"].AsArray);
        LoadingBar.UpdateProgress("Updating Prizes...");
        yield return new WaitForEndOfFrame();

        // The raffle timer is set from the millisecond value in the reply. JackpotAmount is
        // applied only when the key is present.
        RaffleManager.Instance.SetTimer(jsonData["NextRaffleInMs"].AsLong);

        if(jsonData["SpinnerSlices"] != null) {
            SpinWheelManager.Instance.ParseSpinnerSlices(jsonData["SpinnerSlices"].AsArray);
        }

        if(jsonData["JackpotAmount"] != null) {
            CurrencyManager.Instance.SL_JackpotAmount = jsonData["JackpotAmount"].AsInt;
        }
        CurrencyManager.Instance.ParseCurrency(jsonData["Settings"].AsArray);

        // StartCoroutineAsync starts ProcessUserProperties off the main thread until it jumps back
        // to Unity. Passing the raw data makes it finish by handing the same startup reply to
        // ProcessGameDetails, which reads its Prizes, Boosts and PrizesToRemove.
        _monoBehaviour.StartCoroutineAsync(ProcessUserProperties(jsonData["UserProperties"], data));
        SetUpdatedRefresh();
        LoadingBar.UpdateProgress("Updating Prizes....");
        yield return new WaitForEndOfFrame();
    }

    private void ContinueUpdate() {
        LoggingManager.Instance.LogEvent("Beginning CoreGameData API call");

        // Time on the selected prize is recorded only when no modal is open or the prize
        // description modal is among the open ones.
        if(ModalManager.Instance.modals.Count == 0 || ModalManager.Instance.GetReferenceToModal(ModalTypes.PrizeDescription) != null) {
            // Anything under 5 seconds counts as no viewing time: a metric time 3 seconds old
            // records null, while one 12 seconds old records its start time. The clock then
            // restarts below.
            if((DateTime.UtcNow - Main.Instance.PrizeMetricTime).TotalSeconds > 5) {
                //if the prize metric time is valid
                PrizeManager.Instance.RecordTimeOnPrize(PrizeManager.Instance.CurrentlySelectedPrizeID, Main.Instance.PrizeMetricTime);
            } else {
                //Save the time as null, which will not update the prize time
                PrizeManager.Instance.RecordTimeOnPrize(PrizeManager.Instance.CurrentlySelectedPrizeID, null);
            }
            Main.Instance.PrizeMetricTime = DateTime.UtcNow;
        }

        _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetGameData, ProcessData));
        // Runs once, on the first game-data refresh after startup has begun.
        CheckBoostFilesForVersions();
    }

    public void RefreshLoginReturn(string data) {
        LoadingBar.UpdateProgress("Updating User Info");
        if(string.IsNullOrEmpty(data)) {
            EndUpdate();
            return;
        }

        JSONNode jsonData = JSONNode.Parse(data);
        if(jsonData == null) {
            LoggingManager.Instance.logError("JSon was null for RefreshLoginReturn. Data: " + data);
            EndUpdate();
            return;
        }
        
        // On failure the Welcome modal is shown and the chain stops once the tokens are parsed;
        // only a successful refresh moves on to the game-data request.
        bool didSucceed = jsonData["Success"].AsBool;

        if(!didSucceed) {
            LoggingManager.Instance.logError("Logging out... Error Refreshing return: " + (string)jsonData["Message"]);
            ModalManager.Instance.InstanceModal(ModalTypes.Welcome);
        }

        // Tokens are parsed whether or not the refresh succeeded.
        Player.Instance.ParseTokens(data, false);
        if(didSucceed) {
            ContinueUpdate();
        }
    }

    //returns the json that contains the prize info
    public void ProcessData(string data) {
        if(string.IsNullOrEmpty(data)) {
            EndUpdate();
            return;
        }

        LoggingManager.Instance.LogEvent("Finished CoreGameData API call");
        JSONNode jsonData = JSON.Parse(data);

        if(jsonData == null) {
            ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.GetGameData), ProcessData);
            return;
        }


        
        //stop if the server sent a stop message
        if(jsonData["StopMessage"] != null) {
            // A stop message ends the chain here without calling EndUpdate. Its Title, Body and
            // DirectToAppStore flag go to the version message modal.
            JSONNode message = jsonData["StopMessage"];
            ModalManager.Instance.SpawnVersionInvalidMessage(message["Title"], message["Body"], message["DirectToAppStore"].AsBool);
            return;
        }

        //if prizes came back as null, print the data that caused it to the log
        if(jsonData["Prizes"].AsArray.Count == 0) {
            LoggingManager.Instance.debugLog("====================================Prizes were null: " + data + "================================================");
        }


        // Set before prize parsing is handed off to the coroutine.
        RaffleManager.Instance.SetTimer(jsonData["NextRaffleInMs"].AsLong); //do this before leaving here.

        if(jsonData["JackpotAmount"] != null) {
            CurrencyManager.Instance.SL_JackpotAmount = jsonData["JackpotAmount"].AsInt;
        }

        //deal with any updated prizes or new prize info
        _monoBehaviour.StartCoroutine(ProcessPrizeVersion(jsonData));
    }

    public IEnumerator ProcessPrizeVersion(JSONNode jsonData) {

        // Parsing works on copies of the prize dictionary and the old-id list, both passed by ref.
        // The manager is updated from them only after the jump back to Unity, and whatever ids
        // oldPrizeIds holds after parsing are removed.
        List<int> oldPrizeIds = PrizeManager.Instance.GetOldIds();
        Dictionary<int, Prize> prizes = new Dictionary<int, Prize>(PrizeManager.Instance.Prizes);

        PrizeManager.ParsePrizeJson(jsonData["Prizes"].AsArray, ref oldPrizeIds, ref prizes, ref _idsToUpdate);

        yield return ThreadNinja.Ninja.JumpToUnity;

        PrizeManager.Instance.UpdatePrizes(prizes);
        PrizeManager.Instance.RemoveOldPrizes(oldPrizeIds);

        //make another update call if there are updates to prize content
        if(_idsToUpdate.Count > 0) {
            LoggingManager.Instance.LogEvent("Beginning PlayGameData API call");
            _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.PlayGameData, ProcessGameDetails,
                new List<object> { _idsToUpdate }));
            _monoBehaviour.StartCoroutine(ProcessUserProperties(jsonData["UserProperties"]));
        } else {
            LoggingManager.Instance.debugLog("Nothing to update...");
            _monoBehaviour.StartCoroutine(ProcessUserProperties(jsonData["UserProperties"]));
        }
    }

    public IEnumerator ProcessUserProperties(JSONNode userProperties, string data = "") {
        // If UserPrizeData is not an array the coroutine stops here, skipping boosts, player data
        // and the EndUpdate below.
        JSONArray userPrizeData = userProperties["UserPrizeData"].AsArray;
        if(userPrizeData == null) {
            yield break;
        }

        if(userProperties["BuyNowBonusIds"] != null) {
            PrizeManager.Instance.AddBonusToPrizes(userProperties["BuyNowBonusIds"].AsArray);
        }

        Dictionary<int, int> boostCounts = new Dictionary<int, int>();
        if(userProperties["BoostCounts"] != null) {
            //load the count of each boost
            JSONArray boostJson = userProperties["BoostCounts"].AsArray;
            if(boostJson != null) {
                for(int i = 0; i < boostJson.Count; i++) {
                    JSONNode child = boostJson[i];
                    // Each entry gives a boost id under "id" and its count under "c";
                    // Dictionary.Add throws if an id repeats.
                    boostCounts.Add(child["id"].AsInt, child["c"].AsInt);
                }
            }
        }

        // Everything above only reads JSON. The manager calls below run after switching to Unity's
        // main thread, which matters when the coroutine was started with StartCoroutineAsync.
        yield return ThreadNinja.Ninja.JumpToUnity;

        BoostManager.Instance.CreateBoostWithCount(boostCounts);
	    
        LoadingBar.UpdateProgress("Powering-up TAP Button");
        yield return new WaitForEndOfFrame();

        if(userPrizeData != null) {
            PrizeManager.AddUserDataToPrize(userPrizeData, ref PrizeManager.Instance.Prizes);
        }
        PrizeManager.Instance.LoadPrizeMetrics();
        RaffleManager.Instance.LoadRaffleMetrics();

        LoadingBar.UpdateProgress("Powering-up Boosts.");
        yield return new WaitForEndOfFrame();

        if(userProperties != null) {
            Player.Instance.UpdateData(userProperties);
        }

        LoadingBar.UpdateProgress("Powering-up Boosts..");
        yield return new WaitForEndOfFrame();

        // Non-empty data means this came from the startup path, so the startup reply is processed
        // as game details. Otherwise the refresh finishes here, with the bar set to its final
        // count.
        if(data != string.Empty) {
            ProcessGameDetails(data);
        } else {
            LoadingBar.SetCount(4);
            LoadingBar.UpdateProgress("Happy Tapping!!");
            yield return new WaitForEndOfFrame();
            EndUpdate();
            _main.CloseLoadingScreen();
        }
    }

    public void ProcessGameDetails(string data) {
        Main.Instance.StartCoroutine(ProcessGameDetailsEnum(data));
    }

    public IEnumerator ProcessGameDetailsEnum(string data) {
        // A missing reply ends the update but still falls through to the store request below.
        if(string.IsNullOrEmpty(data)) {
            LoadingBar.Error("Failed to get prizes");
            yield return new WaitForEndOfFrame();
            LoggingManager.Instance.logError("JSON data is null. ProcessGameDetails() in DataManager.cs");
            EndUpdate();
        } else {
            LoggingManager.Instance.LogEvent("Finished PlayGameData API call");

            JSONNode jsonData = JSON.Parse(data);
            if(jsonData == null) {
                // The retry resends the current _idsToUpdate.
                ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.PlayGameData, new List<object> { _idsToUpdate }), ProcessGameDetails);
                yield break;
            }
        
            JSONArray prizeDetailArray = jsonData["Prizes"].AsArray;
            JSONArray boostDetailArray = jsonData["Boosts"].AsArray;
            JSONArray prizesToRemove = jsonData["PrizesToRemove"].AsArray;

            LoadingBar.UpdateProgress("Powering-up TAP Button");
            yield return new WaitForEndOfFrame();

            // Null entries in PrizesToRemove are skipped.
            if(prizesToRemove != null) {
                for(int i = 0; i < prizesToRemove.Count; i++) {
                    if(prizesToRemove[i] != null) {
                        PrizeManager.Instance.RemovePrize(prizesToRemove[i].AsInt);
                    }
                }
            }

            LoadingBar.UpdateProgress("Powering-up TAP Button.");
            yield return new WaitForEndOfFrame();

            PrizeManager.Instance.AddBasicDataToPrizes(prizeDetailArray);
            LoadingBar.UpdateProgress("Powering-up TAP Button..");
            yield return new WaitForEndOfFrame();

            BoostManager.Instance.createBoosts(boostDetailArray);

            // Cleared after details are applied, so the next game-data refresh starts with an
            // empty list.
            _idsToUpdate.Clear();

            // Images and backgrounds are precached only on the first successful details pass after
            // construction or reset.
            if(!_hasPreloadedImages) {
                LoadingBar.UpdateProgress("Powering-up TAP Button...");
                yield return new WaitForEndOfFrame();
                PrizeManager.Instance.PreloadPrizes();
                BackgroundManager.Instance.PrecacheAllCurrentBackgrounds();
                _hasPreloadedImages = true;
            }

            EndUpdate();
        }

        // Runs after both branches and chains the store items and then the in-app items.
        LoggingManager.Instance.LogEvent("Beginning StoreData API call");
        _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetCoinStoreItems, ProcessStoreDetails));

        LoadingBar.UpdateProgress("Powering-up TAP Button....");
        yield return new WaitForEndOfFrame();

        CheckPrizeFilesForVersons();
		_main.CloseLoadingScreen();

        LoadingBar.UpdateProgress("Happy Tapping!");
        yield return new WaitForEndOfFrame();
    }

    public void ProcessStoreDetails(string data) {
        LoggingManager.Instance.LogEvent("Finished StoreData API call");
        JSONNode jsonData = JSON.Parse(data);

        if(jsonData == null) {
            ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.GetCoinStoreItems), ProcessStoreDetails);
            return;
        }

        // The whole store reply is treated as an array of items.
        StoreManager.Instance.CreateStoreItems(jsonData.AsArray);

        LoggingManager.Instance.LogEvent("Beginning InAppData API call");
        _monoBehaviour.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetInAppItems, ProcessInAppDetails));
    }

    public void ProcessInAppDetails(string data) {
        LoggingManager.Instance.LogEvent("Finished StoreData API call");

        JSONNode jsonData = JSON.Parse(data);
        if(jsonData == null) { return; }
        // In-app items come from CurrentIapItems; a reply that does not parse is dropped without a
        // retry or EndUpdate.
        JSONArray jsonArray = jsonData["CurrentIapItems"].AsArray;
        StoreManager.Instance.CreateStoreItems(jsonArray.AsArray);
    }

    public void EndUpdate() {
        if(UpdateFinished != null) {
            UpdateFinished();
        }
    }

    public void CheckPrizeFilesForVersons() {
        // Runs on the first details pass only; ResetManager enables it again.
        if(!_hasCheckedPrizeFiles) {
            LoggingManager.Instance.LogEvent("Beginning update of prize files");
            //check the prize files on disk for a new version:
            DataStorage.Instance.UpdatePrizeFiles();
            LoggingManager.Instance.LogEvent("Finished update of prize files");
            _hasCheckedPrizeFiles = true;
        }
    }

    public void CheckBoostFilesForVersions() {
        // Needs startup to have begun, and runs once per reset.
        if(!_isFirstTime && !_hasCheckedBoostFiles) {
            LoggingManager.Instance.LogEvent("Beginning update of boost files");
            //check the boost files for version updates
            DataStorage.Instance.UpdateBoostFiles();
            LoggingManager.Instance.LogEvent("Finished update of boost files");
            _hasCheckedBoostFiles = true;
        }
    }

    public void LoadPrizesAndBoostsFromDisk() {
        List<string> data = new List<string>();
        try {
            LoggingManager.Instance.LogEvent("Beginning the load of the prize list");
            //Load the prize data from the files
            data = DataStorage.Instance.LoadPrizeOrBoostData(FilePath.Prize);
            LoggingManager.Instance.LogEvent("Finished the load of the prize lists");
            for(int i = 0; i < data.Count; i++) {
                string prizeString = data[i];
                if(prizeString == null) { continue; }
                //split the json if needed:
                if(prizeString.Contains("|||")) {
                    // Stored entries may carry a prefix before "|||", and only the part after the
                    // first separator is parsed. For example, "a|||{...}" becomes "{...}", while
                    // "a|||" is skipped.
                    string[] splitString = prizeString.Split(new string[] { "|||" }, 2, StringSplitOptions.None);
                    if(splitString[1] == string.Empty) {
                        continue;
                    } else {
                        prizeString = splitString[1];
                    }
                }
                JSONNode jsonData = JSONNode.Parse(prizeString);
                // Entries that fail to parse are skipped; each parsed prize is added directly to
                // the manager's collection and then given its basic data.
                if(jsonData == null) { continue; }

                //create reset of the data from the files and store into the prizes
                PrizeManager.CreatePrizeFromJson(jsonData, ref PrizeManager.Instance.Prizes, ref _idsToUpdate);
                PrizeManager.Instance.AddBasicDataToPrize(jsonData, true);
            }

            // Cleared so that ids collected while loading from disk are not sent in a later
            // PlayGameData request.
            _idsToUpdate.Clear();

            //load the boost data from the files
            LoggingManager.Instance.LogEvent("beginning the load of the boost list");
            data = DataStorage.Instance.LoadPrizeOrBoostData(FilePath.Boost);
            LoggingManager.Instance.LogEvent("Finished the load of the boost list");
            foreach(string boostValue in data) {
                if(boostValue == null) { continue; }

                JSONNode jsonData = JSONNode.Parse(boostValue);
                if(jsonData == null) { continue; }

                //create and add the boost to the list
                BoostManager.CreateBoostFromJson(jsonData, ref BoostManager.Instance.Boosts, true);
            }
        } catch(Exception e) {
            // Any exception stops loading the remaining prizes and boosts. The log includes
            // whichever list was loaded last, joined with " || ".
            LoggingManager.Instance.logError("DataManager Load Exception. Ex: " + e + " | Data: " + string.Join(" || ", data.ToArray()));
        }
    }
}
