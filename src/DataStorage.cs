/*
 * Keeps all on-disk storage behind a single shared instance. Its constructor fixes one folder per
 * FilePath value and creates the missing folders. Single strings are stored through a
 * BinaryFormatter that accepts only strings. Images and logs are written as raw bytes or text. The
 * shared fields FileName, Data and ImageData act as defaults whenever a method gets a null name or
 * payload. Data is also overwritten by each successful load. Sweep methods compare the prize and
 * boost folders against the managers' lists and delete stale files. A dated marker file decides
 * when cleanup runs.
 */
using Assets.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;

public sealed class DataStorage
{
    private BinaryFormatter _binaryFormatter;
    /// <summary>
    /// This is the fallback name for the save, load and image methods when they are given no name;
    /// SetFileName assigns it.
    /// </summary>
    public string FileName = null;
    public string _persistantFilePath;
    private string _persistantPrizeFilePath;
    public string _persistantImageFilePath;
    private string _persistantBoostFilePath;
    private string _persistantPrizeDateFilePath;
    private string _resourceDataPath;
    private string _logFilePath;
    public string _temperaryFilePath;
	private string _minigamesFilePath;
    /// <summary>
    /// SaveData writes this when it gets a null payload, and every successful deserializing load
    /// overwrites it.
    /// </summary>
    public string Data;
    public byte[] ImageData;

    /// <summary>
    /// MinValue lets the first disk-full error show the modal at once. SaveData and SaveImage share
    /// this field for a five-minute throttle.
    /// </summary>
    private DateTime _dateLastShownDiskFull = DateTime.MinValue;

    private DataStorage()
    {
        _binaryFormatter = new BinaryFormatter();
        // Every read through this formatter goes through the binder below.
        _binaryFormatter.Binder = new StringOnlyBinder();
        _persistantFilePath = Application.persistentDataPath;

        Debug.Log("***********perstanceFIle path = " + Application.persistentDataPath);

        _persistantBoostFilePath = Application.persistentDataPath + "/Boosts";

        Debug.Log("***********perstanceBoostPath = " + _persistantBoostFilePath);

        _persistantImageFilePath = Application.persistentDataPath + "/Images";
        _persistantPrizeFilePath = Application.persistentDataPath + "/Prizes";
        _persistantPrizeDateFilePath = Application.persistentDataPath + "/Last_Modified";
        _logFilePath = Application.persistentDataPath + "/Logs";
        _resourceDataPath = Application.dataPath + "/Resources/TextFiles";
        _temperaryFilePath = Application.temporaryCachePath;
		_minigamesFilePath = Application.persistentDataPath + "/Minigames";

        if (!Directory.Exists(_persistantBoostFilePath))
        {
            Directory.CreateDirectory(_persistantBoostFilePath);
        }
        if (!Directory.Exists(_persistantImageFilePath))
        {
            Directory.CreateDirectory(_persistantImageFilePath);
        }
        if (!Directory.Exists(_persistantPrizeFilePath))
        {
            Directory.CreateDirectory(_persistantPrizeFilePath);
        }
        if (!Directory.Exists(_logFilePath))
        {
            Directory.CreateDirectory(_logFilePath);
        }
        if (!Directory.Exists(_persistantPrizeDateFilePath))
        {
            Directory.CreateDirectory(_persistantPrizeDateFilePath);
        }
		if (!Directory.Exists(_minigamesFilePath))
		{
			Directory.CreateDirectory(_minigamesFilePath);
		}
    }

    //Saved files only ever hold strings; refuse any other type.
    private sealed class StringOnlyBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            throw new SerializationException("Unexpected type in saved data: " + typeName);
        }
    }

    //Singleton Pattern
    private static readonly DataStorage _instance = new DataStorage();
    public static DataStorage Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// DataStorage is not a MonoBehaviour, so this runs only when called. Each call adds one more
    /// Player_Logout subscription.
    /// </summary>
    public void Awake()
    {
        Player.Instance.PlayerLogout += Player_Logout;
    }

    #region Save Data Functions
    //saveData :: Data to save to disk
    public void SaveData(string saveData = null, string fName = null, FilePath path = FilePath.Basic, bool backup = false)
    {
        FileStream file = null;

        var fPath = GetFilePath(path);

        try
        {
            if (saveData == null)
            {
                saveData = Data;
            }
            
            if (string.IsNullOrEmpty(saveData))
            {
                return;
            }

            if (fName == null)
            {
                if (FileName != null)
                    fName = FileName;
                else
                {
                    fName = "default";
                }
            }

            if (File.Exists(fPath + "/" + fName))
            {
                file = File.OpenWrite(fPath + "/" + fName);

                _binaryFormatter.Serialize(file, saveData);

                file.Close();
            }
            else
            {
                file = File.Create(fPath + "/" + fName);

                _binaryFormatter.Serialize(file, saveData);

                file.Close();
            }
        }
        catch (Exception e)
        {
            LoggingManager.Instance.logError("Error Saving File 'SaveData': " + fName + " | Error: " + e.Message);

            if (file != null)
            {
                file.Close();
            }

            // Example: if the modal was last shown at 10:00, a disk-full error at 10:03 only logs,
            // and one at 10:06 shows it again and resets the time.
            if (e.Message.Contains("Disk full"))
            {
                if (_dateLastShownDiskFull.AddMinutes(5) < DateTime.UtcNow)
                {
                    ModalManager.Instance.instanceModal(ModalTypes.ErrorOneLine, "Your phone is out of storage. Enter email in My Information to save player data.", null, null, 750f);
                    _dateLastShownDiskFull = DateTime.UtcNow;
                }
            }
        }
    }

    /// <summary>
    /// Both branches write logEvent plus ";" as one line. The first creates the file, and later
    /// calls append to it.
    /// </summary>
    public void AppendLogData(string logEvent, string fileName, bool isFirstLog)
    {
        if (!File.Exists(_logFilePath + "/" + fileName))
        {
            var stream = new StreamWriter(_logFilePath + "/" + fileName);
            if (!isFirstLog)
            {
                stream.WriteLine(logEvent + ";");
            }
            else
            {
                stream.WriteLine(logEvent + ";");
            }
            stream.Close();
        }
        else
        {
            var stream = File.AppendText(_logFilePath + "/" + fileName);
            if (!isFirstLog)
            {
                stream.WriteLine(logEvent + ";");
            }
            else
            {
                stream.WriteLine(logEvent + ";");
            }
            stream.Close();
        }
    }

    /// <summary>
    /// This returns the raw text lines as AppendLogData wrote them, or null when the file is
    /// absent.
    /// </summary>
    public string[] LoadLogData(string fName)
    {
        if (File.Exists(_logFilePath + "/" + fName))
        {
            string[] dataLines = File.ReadAllLines(_logFilePath + "/" + fName);
            return dataLines;
        }
        return null;
    }

    /// <summary>
    /// This reads plain text without the formatter. By default it looks in
    /// Application.dataPath/Resources/TextFiles, so it does not read files written by SaveData.
    /// </summary>
    public string LoadResourceFile(string fName = null, FilePath path = FilePath.Resource)
    {
        if (fName == null)
        {
            fName = FileName;     //Use class's variable as filename.
        }

        if (fName == null)
        {
            LoggingManager.Instance.logError("Filename is null. loadResourceFile() in DataStorage.cs");
            return null;
        }

        var fPath = GetFilePath(path);

        if (File.Exists(fPath + "/" + fName))
        {
            string data = File.ReadAllText(fPath + "/" + fName);
            return data;
        }

        return null;
    }

    /// <summary>
    /// An enum value with no case falls through to the base persistent folder.
    /// </summary>
    public string GetFilePath(FilePath path)
    {
        switch (path)
        {
            case FilePath.Boost:
                return _persistantBoostFilePath;
            case FilePath.Log:
                return _logFilePath;
            case FilePath.Resource:
                return _resourceDataPath;
            case FilePath.Prize:
                return _persistantPrizeFilePath;
            case FilePath.Basic:
                return _persistantFilePath;
            case FilePath.Modified:
                return _persistantPrizeDateFilePath;
            case FilePath.Image:
                return _persistantImageFilePath;
            case FilePath.Cache:
                return _temperaryFilePath;
			case FilePath.Minigames:
				return _minigamesFilePath;
        }

        return _persistantFilePath;    //default file path
    }

    public void SaveUserInfo(string data)
    {
        SaveData(data, "/UserInfo.txt", FilePath.Basic, true); //saves Userinfo with true variable for backup implementation.
    }

    /// <summary>
    /// data is expected as "state:rest", and a leading "0" means reset. A reset deletes any saved
    /// file, and with no saved file it does nothing. A non-reset is skipped when data contains the
    /// saved state's first part; for example, saved "3:a" and new "3:b" leaves the file unchanged.
    /// </summary>
    public void SaveAppState(string data)
    {        
        var isReset = data.Split(':')[0] == "0"; // the state 0 (AppStates.StateNormal) is the reset
        string savedState;
        if ((savedState = Instance.LoadData("AppState.txt")) != null)
        {
            var savedStateParts = savedState.Split(':');

            if(data.Contains(savedStateParts[0]) && !isReset) // Data already exists and not reset method
            {
                return;
            }
            else if(!data.Contains(savedStateParts[0]) && !isReset)
            {
                SaveData(data, "/AppState.txt", FilePath.Basic, false);
            }
            else if(isReset) // Reset
            {
                DeleteDataFile("AppState.txt");
            }
        }
        else if(!isReset) // Data not found and not reset
        {
            SaveData(data, "/AppState.txt", FilePath.Basic, false);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// This sets Data as a side effect. Any read or deserialization error is logged, and null is
    /// returned.
    /// </summary>
    public string GetUserInfo()
    {
        try
        {
            if (File.Exists(_persistantFilePath + "/UserInfo.txt"))
            {
                using (FileStream file = File.Open(_persistantFilePath + "/UserInfo.txt", FileMode.Open))
                {
                    Data = (string)_binaryFormatter.Deserialize(file);
                    file.Close();
                    return Data;
                }
            }
        }
        catch (Exception e)
        {
            LoggingManager.Instance.logError("Error when loading user info: " + e.Message);
        }
        return null;
    }

    /// <summary>
    /// Unlike GetUserInfo, this catches nothing, so a read or deserialization error reaches the
    /// caller.
    /// </summary>
    public string GetTutorialInfo()
    {
        if (File.Exists(_persistantFilePath + "/TutorialInfo.txt"))
        {
            using (FileStream file = File.Open(_persistantFilePath + "/TutorialInfo.txt", FileMode.Open))
            {
                Data = (string)_binaryFormatter.Deserialize(file);
                file.Close();
                return Data;
            }
        }
        return null;
    }

    public bool CheckForUserInfo()
    {
        if (File.Exists(_persistantFilePath + "/UserInfo.txt"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// This clears the stored user info and the avatar inventory file. DeleteDataFile checks the
    /// base folder first.
    /// </summary>
    public void Player_Logout()
    {
        if (File.Exists(_persistantFilePath + "/UserInfo.txt"))
            File.Delete(_persistantFilePath + "/UserInfo.txt");
        DeleteDataFile("AvatarInventory.txt");
    }

    /// <summary>
    /// This writes raw bytes into the Images folder. Null data falls back to ImageData, and a null
    /// name falls back to FileName and then "default".
    /// </summary>
    public void SaveImage(byte[] saveData = null, string fName = null)
    {
        try
        {
            if (saveData == null)
            {
                saveData = ImageData;       //If savedata is null use the global data.
            }
            if (saveData == null)
            {
                LoggingManager.Instance.logError("Image byte[] is null. saveImage() in DataStorage.cs");
                return;
            }
            if (fName == null)
            {
                fName = FileName;     //Use class variable for filename
            }
            if (fName == null)
            {
                fName = "default";
            }

            File.WriteAllBytes(_persistantImageFilePath + "/" + fName, saveData);
        }
        catch (Exception e)
        {
            LoggingManager.Instance.logError("Error when Saving Image: " + e.Message);

            if (e.Message.Contains("Disk full") && _dateLastShownDiskFull.AddMinutes(5) < DateTime.UtcNow)
            {
                ModalManager.Instance.instanceModal(ModalTypes.ErrorOneLine, "Your phone is out of storage. Enter email in My Information to save player data.", null, null, 750f);
                _dateLastShownDiskFull = DateTime.UtcNow;
            }
        }
    }
    #endregion

    #region Load Data Functions
    /// <summary>
    /// This returns null for a missing name, a missing file, an empty file, the log folder or any
    /// caught error. An EndOfStreamException makes it return the file's raw text instead.
    /// </summary>
    public string LoadData(string fName = null, FilePath path = FilePath.Basic)
    {
        FileStream file = null;
        try
        {
            if (fName == null)
            {
                fName = FileName;     //Use class's variable as filename.
            }

            if (fName == null)
            {
                LoggingManager.Instance.logError("FileName is null. loadData() in DataStorage.cs");
                return null;
            }

            var fPath = GetFilePath(path);

            // Log files are plain text lines, so they are sent to LoadLogData rather than the
            // formatter.
            if (fPath == _logFilePath)
            {
                LoggingManager.Instance.logError("FilePath points to log path. please call loadLogData() for log files.");
                return null;
            }

            if (File.Exists(fPath + "/" + fName))
            {
                file = File.Open(fPath + "/" + fName, FileMode.Open);

                try
                {
                    // An empty file returns null before deserializing and leaves Data unchanged.
                    if (file.Length == 0)
                    {
                        file.Close();
                        return null;
                    }
                    Data = (string)_binaryFormatter.Deserialize(file);
                    file.Close();
                }
                catch (EndOfStreamException)
                {
                    file.Close();
                    string fileText = File.ReadAllText(fPath + "/" + fName); //allows for the old save file format
                    return fileText;
                }

                return Data;
            }
        }
        catch (Exception e)
        {
            if (file != null)
            {
                file.Close();
            }
            LoggingManager.Instance.logError("Error when Loading data: " + fName + " Message: " + e.Message);
        }

        return null;
    }

    /// <summary>
    /// This loads each file in the folder through LoadData, so a file that fails to load adds a
    /// null entry. The list is empty if the folder is missing.
    /// </summary>
    public List<string> LoadPrizeOrBoostData(FilePath path)
    {
        List<string> tempList = new List<string>();

        string prizePath = GetFilePath(path);

        if (Directory.Exists(prizePath))
        {
            tempList.AddRange(Directory.GetFiles(prizePath).ToList().Select(Path.GetFileName).Select(fName => LoadData(fName, path)));
        }
        return tempList;
    }

    /// <summary>
    /// This is true only when the file exists, BackgroundManager.BackgroundPrefix is non-empty and
    /// the last access is older than the limit. For example, a file accessed 12 days ago passes the
    /// 10-day limit, but with the prefix in its name it is kept for 30 days.
    /// </summary>
    public bool CanFileBePurged(string fName = "", FilePath path = FilePath.Basic)
    {
        var fPath = GetFilePath(path);

        if (File.Exists(fPath + "/" + fName) && !string.IsNullOrEmpty(BackgroundManager.BackgroundPrefix))
        {
            int daysToKeepBackground = (fName.Contains(BackgroundManager.BackgroundPrefix)) ? 30 : 10;

            var date = Directory.GetLastAccessTimeUtc(fPath + "/" + fName);

            if (DateTime.UtcNow > date.AddDays(daysToKeepBackground)) return true;
        }

        return false;
    }
    #endregion

    #region Caching Image Functions
    /// <summary>
    /// This writes to the temporary cache folder with no try/catch, so write errors reach the
    /// caller. Null data or a null name only logs.
    /// </summary>
    public void CacheImage(byte[] saveData = null, string fName = null)
    {
        if (saveData == null)
        {
            saveData = ImageData;
        }
        if (saveData == null)
        {
            LoggingManager.Instance.logError("SaveData is null. cacheImage() in DataStorage.cs");
            return;
        }
        if (fName == null)
        {
            fName = FileName;
        }
        if (fName == null)
        {
            LoggingManager.Instance.logError("filename is null. cacheImage() in DataStorage.cs");
            return;
        }
        File.WriteAllBytes(_temperaryFilePath + "/" + fName, saveData);
    }

    /// <summary>
    /// This is a coroutine that calls returnFunction exactly once, with null when no name resolves
    /// or the file is absent.
    /// </summary>
    public IEnumerator LoadCacheImage(ReturnFunctionBytes returnFunction, string fName = null)
    {
        if (fName == null)
        {
            fName = FileName;
        }
        if (fName == null)
        {
            LoggingManager.Instance.logError("filename is null. loadCacheImage() in DataStorage.cs");
            returnFunction(null);
            yield break;
        }
        if (File.Exists((Application.temporaryCachePath) + "/" + fName))
        {
            byte[] cacheData = null;

            // The read runs on a background thread, and the coroutine yields one frame at a time
            // until the thread ends. The callback then runs on the coroutine's side, not on the
            // worker.
            Thread thread = new Thread(() => {
                Thread.CurrentThread.IsBackground = true;
                cacheData = File.ReadAllBytes(_temperaryFilePath + "/" + fName);
            });
            thread.Start();
            while (thread.IsAlive) { yield return null; }
            returnFunction(cacheData);
            yield break;
        }
        returnFunction(null);
        yield break;
    }
    #endregion

    #region Loading Image Functions
    /// <summary>
    /// This is the synchronous read of a file saved by SaveImage, with the same FileName fallback.
    /// </summary>
    public byte[] LoadImage(string fName = null)
    {
        if (fName == null)
        {
            fName = FileName;
        }
        if (fName == null)
        {
            LoggingManager.Instance.logError("filename is null. loadImage() in DataStorage.cs");
            return null;
        }
        if (File.Exists(_persistantImageFilePath + "/" + fName))
        {
            byte[] data = File.ReadAllBytes(_persistantImageFilePath + "/" + fName);
            return data;
        }
        return null;
    }

    public List<string> GetListOfSavedImages()
    {
        if (!Directory.Exists(_persistantImageFilePath))
        {
            return new List<string>();
        }

        return Directory.GetFiles(_persistantImageFilePath).ToList().Select(Path.GetFileName).ToList();
    }

    /// <summary>
    /// Disk files go first, then the managers' in-memory lists are cleared.
    /// </summary>
    public void ClearGameData()
    {
        var prizeList = GetListOfSavedPrizes();
        DeleteList(prizeList);
        var boostList = GetListOfSavedBoosts();
        DeleteList(boostList);
        
        PrizeManager.Instance.ClearPrizeList();
        BoostManager.Instance.ClearBoostList();
    }

    public List<string> GetListOfSavedPrizes()
    {
        if (!Directory.Exists(_persistantPrizeFilePath))
        {
            return new List<string>();
        }

        return Directory.GetFiles(_persistantPrizeFilePath).ToList().Select(Path.GetFileName).ToList();
    }

    public List<string> GetListOfSavedBoosts()
    {
        if (!Directory.Exists(_persistantBoostFilePath))
        {
            return new List<string>();
        }

        return Directory.GetFiles(_persistantBoostFilePath).ToList().Select(Path.GetFileName).ToList();
    }

    public void DeleteList(List<string> filenames)
    {
        foreach (var filename in filenames)
        {
            Instance.DeleteDataFile(filename);
        }
    }

    /// <summary>
    /// This checks the base, boost and prize folders in that order and deletes only the first
    /// match. Images and cache files are handled by the methods below.
    /// </summary>
    public void DeleteDataFile(string fileName)
    {
        if (File.Exists(_persistantFilePath + "/" + fileName))
        {
            File.Delete(_persistantFilePath + "/" + fileName);
        }
        else if (File.Exists(_persistantBoostFilePath + "/" + fileName))
        {
            File.Delete(_persistantBoostFilePath + "/" + fileName);
        }
        else if (File.Exists(_persistantPrizeFilePath + "/" + fileName))
        {
            File.Delete(_persistantPrizeFilePath + "/" + fileName);
        }
    }

    public void DeleteSavedImage(string fileName)
    {
        if (!File.Exists(_persistantImageFilePath + "/" + fileName))
        {
            return;
        }
        File.Delete(_persistantImageFilePath + "/" + fileName);
    }

    public void DeleteCachedImage(string fileName)
    {
        if (!File.Exists(_temperaryFilePath + "/" + fileName))
        {
            return;
        }
        File.Delete(_temperaryFilePath + "/" + fileName);
    }
    #endregion

    public void SetFileName(string filename)
    {
        FileName = filename;
    }

    /// <summary>
    /// Prize files are named "id_version.ext". For example, "42_3.txt" splits into "42" and "3.txt"
    /// and gives version 3. The file is kept only if the manager maps 42 to 3. Unparsable names and
    /// unknown ids are deleted.
    /// </summary>
    public void UpdatePrizeFiles()
    {
        Dictionary<int, int> prizeVersions;                 //Holds Current Status
        PrizeManager.Instance.GetListCopy(out prizeVersions); //gets local list of prizes

        string[] dataFiles = Directory.GetFiles(_persistantPrizeFilePath).ToList().Select(Path.GetFileName).ToArray();//Get Prize Files

        foreach (string fName in dataFiles) //Loop through prize files.
        {
            string[] pIDandVersion = fName.Split('_');                              //For each Prize we have saved.
            if (pIDandVersion.Length > 1)
            {
                pIDandVersion[1] = pIDandVersion[1].Split('.')[0];
            }
            int prizeId, pVersion;
            if (!int.TryParse(pIDandVersion[0], out prizeId))
            {
                DeleteDataFile(fName);        //Error try to delete it
                LoggingManager.Instance.logError("Failed to convert string to int. updatePrizeFiles() in DataStorage.cs");
                continue;
            }
            if (pIDandVersion.Length < 2 || !int.TryParse(pIDandVersion[1], out pVersion))
            {
                DeleteDataFile(fName);        //Error try to delete it
                LoggingManager.Instance.logError("Failed to convert string to int. updatePrizeFiles() in DataStorage.cs");
                continue;
            }
            else
            {
                if (prizeVersions.ContainsKey(prizeId))
                {
                    if (prizeVersions[prizeId] != pVersion)
                    {
                        LoggingManager.Instance.debugLog("Deleting Prize: " + prizeId + " From Disk. Version did not match"); //debug
                        DeleteDataFile(fName);                          //delete the file it doesn't match
                    }
                }
                else   //Doesn't exist in our list we delete it.
                {
                    LoggingManager.Instance.debugLog("Deleting Prize: " + prizeId + " From Disk."); //debug
                    DeleteDataFile(fName);                              //delete the file.
                }
            }
        }
    }

    /// <summary>
    /// CleanUp.txt holds a saved UTC time. This returns true once its day of year differs from
    /// today's. The first call creates the file and returns false.
    /// </summary>
    public bool IsFileCleaningTime()
    {
        string fPath = GetFilePath(FilePath.Modified);//path to cleanUp File
        if (File.Exists(fPath + "/" + "CleanUp.txt"))//if we have a cleanup time stored
        {
            string temp = LoadData("CleanUp.txt", FilePath.Modified);   //Read File
            if (DateTime.Parse(temp).DayOfYear != DateTime.UtcNow.DayOfYear) //if it is still the same day don't clean it up.
            {
                return true;
            }
            return false;
        }
        else
        {
            SaveData(DateTime.UtcNow.ToString(), "CleanUp.txt", FilePath.Modified, false);
        }
        return false;
    }

    /// <summary>
    /// Restarts the cleanup clock at now, so IsFileCleaningTime stays false for the rest of today.
    /// </summary>
    public void ResetCleanupTime()
    {
        string fPath = GetFilePath(FilePath.Modified);
        if (File.Exists(fPath + "/" + "CleanUp.txt"))//if we have a cleanup time stored
        {
            File.Delete(fPath + "/" + "CleanUp.txt");
        }
        SaveData(DateTime.UtcNow.ToString(), "CleanUp.txt", FilePath.Modified, false);
    }

    //////////////////////////////////////////////////////////////////////////
    /// Checks the Boost Folder for files that are not in our Master List
    /// If they are not in the master list they are removed.
    /// output: void.
    //////////////////////////////////////////////////////////////////////////
    public void UpdateBoostFiles()
    {
        int[] boostIds;                                             //Holds Current Status
        BoostManager.Instance.getBoostListCopy(out boostIds);       //gets local list of Boosts

        string[] dataFiles = Directory.GetFiles(_persistantBoostFilePath, "*.txt").ToList().Select(Path.GetFileName).ToArray();//Get Boost Files

        foreach (string fName in dataFiles) //Loop through boost files.
        {
            int boostId;
            string[] idAndExtension = fName.Split('.');                             //For each Boost we have saved.
            if (!int.TryParse(idAndExtension[0], out boostId))
            {
                DeleteDataFile(fName);                              //Error try to delete it
                LoggingManager.Instance.logError("Failed to convert string to int. updatePrizeFiles() in DataStorage.cs");
                continue;
            }
            else
            {
                if(!boostIds.Contains(boostId))
                {
                    LoggingManager.Instance.debugLog("Deleting Boost: " + boostId + " From Disk."); //debug
                    DeleteDataFile(fName);                              //delete the file.
                }
            }
        }
    }

    /// <summary>
    /// Directory.GetFiles throws if the folder is missing. The constructor does not create the base
    /// folder or the cache folder itself.
    /// </summary>
    public int GetFileCount(FilePath path = FilePath.Basic)
    {
        string fPath = GetFilePath(path);
        return Directory.GetFiles(fPath).Length;
    }

    public string[] GetFilesFromDirectory(FilePath path = FilePath.Basic)
    {
        string fPath = GetFilePath(path);
        return Directory.GetFiles(fPath);
    }

    /// <summary>
    /// Files use the layout "head|||rest", and this replaces only the head. For example,
    /// "old|||tail" with data "new" becomes "new|||tail". A file without the marker becomes
    /// "new|||" plus the old text. A missing file is left alone.
    /// </summary>
    public void AppendFile(string data, string filename = "", FilePath path = FilePath.Basic)
    {
        string fPath = GetFilePath(path);
        if (File.Exists(fPath + "/" + filename))
        {
            //Write to the top of the file.
            string temp = LoadData(filename, path);                 //Load old data
            if (temp.Contains("|||"))                               //Append File
            {
                string[] parse = temp.Split(new string[] { "|||" }, 2, StringSplitOptions.None);
                if (parse[0] != null)
                {
                    parse[0] = data;                                //Reset Data File
                }
                temp = parse[0] + "|||" + parse[1];                 //Reformat String
                SaveData(temp, filename, path, false);                  //Save File.
            }
            else
            {
                SaveData(data + "|||" + temp, filename, path, false);   //else file doesnt contain the format to be appended to. Create the format and save.
            }
        }//end if file exists
    }

    /// <summary>
    /// LoadCacheImage passes the bytes it read, or null, to this callback type.
    /// </summary>
    public delegate void ReturnFunctionBytes(byte[] data);//return bytes
}
