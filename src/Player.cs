/*
 * Holds the app's single player state: counters such as taps, coins, spins and videos, profile
 * flags, login tokens and saved settings. Setters raise a matching event when the value changes.
 * Start loads stored user info, user data and the avatar inventory. UpdateData and ParseData apply
 * server JSON, and ParseTokens applies token responses and then saves. During UpdateData the
 * shared _isSettingFromUpdate flag makes the taps, coins, spins, videos and bonus-timer setters
 * ignore server values that arrive within 30 seconds of a local change. SaveData and SaveUserData
 * write semicolon-separated strings whose positions must match LoadUserInfo and LoadUserData.
 */
using Assets;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Singleton reached only through Instance, because the constructor is private and the single
/// object is built once in a static readonly field.
/// </summary>
public sealed class Player
{
    /// <summary>
    /// Length of the window after a local change during which values coming from a server update
    /// are dropped by the guarded setters.
    /// </summary>
    private const int SECONDS_TIL_CAN_UPDATE = 30;

    private int _taps;
    private int _coins;
    private int _spins;
    private int _videos;
    private int _puzzles;
    private int _brickTappers;
    private int _shares;
    private int _avatar;
    private int _userId;
    private int _messageCount;
    private int _invitesWithRewards;

    //local variables
    private bool _notifications = true;
    /// <summary>
    /// Time until the spin bonus is available. UpdateData and ParseData fill it from the server's
    /// "SpinBonusNextAvailableMilliseconds".
    /// </summary>
    private int _timeTilBonus;
    private int _nextTicket;

    //Since the local time will be behind or below the server
    //we need to wait before the next update call to
    //sync the numbers back up.
    private DateTime _timeTapsLastChanged;
    /// <summary>
    /// Each timestamp is stamped when its setter runs outside an update. They start at DateTime's
    /// default, so the first server value is accepted unless ResetLastChangedVariables has stamped
    /// them first.
    /// </summary>
    private DateTime _timeCoinsLastChanged;
    private DateTime _timeSpinsLastChanged;
    private DateTime _timeBonusLastChanged;
    private DateTime _timeVideosLastChanged;

    /// <summary>
    /// Running total of spin increases. The Spins setter adds every rise to it, and SaveUserData
    /// and LoadUserData keep it at index 11.
    /// </summary>
    public int EarnedSpins;
    /// <summary>
    /// Plain field with no event. UpdateData sets it from the server's "TapsUsed".
    /// </summary>
    public int TotalTaps;

    private bool _emailSet;
    private bool _zipcodeSet;
    private bool _verifiedEmail;
    private bool _displaynameSet;
    private bool _isRefreshLoginComplete;
    /// <summary>
    /// While true, guarded setters treat incoming values as server data and may drop them.
    /// UpdateData and LoadUserData set it and clear it at their end.
    /// </summary>
    private bool _isSettingFromUpdate;
    private bool _hasInviteCode;
    public bool StartLoad;
    /// <summary>
    /// Host for coroutines. It must be supplied through SetMonoBehavior before AutoRegister is
    /// called.
    /// </summary>
    private MonoBehaviour _monobehavior;
    public bool SoundEffects;
    public bool Music;
    public bool ShouldShowTutorial = true;
    /// <summary>
    /// Starts at the time the singleton is built. LoadUserData can overwrite it from saved index
    /// 13.
    /// </summary>
    public DateTime DateToNextShowRateModal = DateTime.UtcNow;
    public bool DontShowOfferwallNotice;
    public string ZipCode;
    public string Email;
    public string Zip;
    public string CurrentLocation;
    public string DisplayName;
    public string AuthToken;
    public string RefreshToken;
    public string TokenIssueDate;
    public string TokenExpirationDate;
    public string LowSecCreditentials;
    public string UnverifiedEmail = String.Empty;
    public string MyInviteCode;
    public DateTime LowSecExpires;
    public DateTime PlayerStartDate;
    public Quaternion LastSpinLocation = new Quaternion();
    public Vector2 LastTapButtonTappedLocation = new Vector2();
    public Vector2 LastSpinDragBeginLocation = new Vector2();
    public Vector2 LastSpinDragEndLocation = new Vector2();
    public bool HasSeenSlotMachineOverlay;
    public List<string> EarnSpinOptions;

    public List<int> AvatarInventory;
    public delegate void AvatarChange(Sprite sprite);
    public delegate void Event();

    /// <summary>
    /// Each of these is raised with DynamicInvoke by its setter or method, usually only after a
    /// null check and only when the value actually changed.
    /// </summary>
    public event Event PlayerLogout;
    public event Event PlayerDataSaved;
    public event Event FinishedParsingPlayerData;
    public event Event UpdateTopBar;
    public event Event UpdateBonusTimer;
    public event Event RefreshLoginComplete;
    public event Event MessageAddedRemoved;
    public event AvatarChange AvatarChanged;
    public event Event VerifiedEmailChanged;
    public event Event NotificationsChanged;
    public event Event UserIdChanged;
    public event Event EmailSetChanged;
    public event Event ZipcodeSetChanged;
    public event Event DisplaynameSetChanged;
    public event Event BonusReadyAPIReturned;
    public event Event UpdateVideoCount;
    public event Event UpdatePuzzleCount;
    public event Event UpdateBrickTapperCount;
    public event Event UpdateShareCount;
    public event Event PurchasedAvatar;
    public event Event NextRaffleTicketChanged;
    public event Event InputtedCodeSet;
    public event Event InviteRewardsAddedRemoved;
    /// <summary>
    /// One-shot callback stored by AutoRegister. ParseTokensAndUpdate runs it once and then clears
    /// it.
    /// </summary>
    private Event AutoRegisterCallback;

    private static readonly Player instance = new Player();

    private Player()
    {

    }

    public static Player Instance
    {
        get
        {
            return instance;
        }
    }

    public bool Notifications
    {
        get
        {
            return _notifications;
        }
        set
        {
            // The change is measured before assigning. Setting the same value again stores it but
            // raises no event.
            bool changed = !_notifications.Equals(value);

            _notifications = value;

            if (!changed)
            {
                return;
            }

            if (NotificationsChanged != null)
            {
                NotificationsChanged.DynamicInvoke();
            }
        }
    }

    public int Taps
    {
        get
        {
            return _taps;
        }
        set
        {
            // A local write stamps the time and is always applied. A server write (flag set)
            // inside the 30-second window returns early without changing the value or raising
            // UpdateTopBar. Example: a local change at 12:00:00 drops an update arriving at
            // 12:00:20, but accepts one at 12:00:31.
            if (!_isSettingFromUpdate)
            {
                _timeTapsLastChanged = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow < _timeTapsLastChanged.AddSeconds(SECONDS_TIL_CAN_UPDATE))
            {
                return;
            }

            bool changed = !_taps.Equals(value);

            _taps = value;

            if (changed && UpdateTopBar != null)
            {
                UpdateTopBar.DynamicInvoke();
            }
        }
    }
    
    public int Coins
    {
        get
        {
            return _coins;
        }
        set
        {
            if (!_isSettingFromUpdate)
            {
                _timeCoinsLastChanged = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow < _timeCoinsLastChanged.AddSeconds(SECONDS_TIL_CAN_UPDATE))
            {
                return;
            }

            bool changed = !_coins.Equals(value);
            _coins = value;
            if (changed && UpdateTopBar != null)
            {
                UpdateTopBar.DynamicInvoke();
            }
        }
    }
    
    public int Spins
    {
        get
        {
            return _spins;
        }
        set
        {
            if (!_isSettingFromUpdate)
            {
                _timeSpinsLastChanged = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow < _timeSpinsLastChanged.AddSeconds(SECONDS_TIL_CAN_UPDATE))
            {
                return;
            }

            // Only increases count toward EarnedSpins. Example: going from 3 to 5 spins adds 2,
            // while going from 5 to 2 adds nothing.
            if(_spins < value)
            {
                EarnedSpins += value - _spins;
            }

            bool changed = !_spins.Equals(value);

            _spins = value;

            if (!changed)
            {
                return;
            }

            if (UpdateTopBar != null)
            {
                LoggingManager.Instance.LogEvent("UPDATE TOP BAR DYNAMIC INVOKE.");
                UpdateTopBar.DynamicInvoke();
            }
            
        }
    }
    
    public int Videos
    {
        get {
            return _videos;
        }
        set
        {
            if (!_isSettingFromUpdate)
            {
                _timeVideosLastChanged = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow < _timeVideosLastChanged.AddSeconds(SECONDS_TIL_CAN_UPDATE))
            {
                return;
            }

            bool changed = !_videos.Equals(value);
            _videos = value;
            if (!changed)
            {
                return;
            }

            if (UpdateVideoCount != null)
            {
                LoggingManager.Instance.LogEvent("UPDATE VIDEO COUNT DYNAMIC INVOKE.");
                UpdateVideoCount.DynamicInvoke();
            }
        }
    }

    public int Puzzles
    {
        get
        {
            return _puzzles;
        }
        set
        {
            // Unlike the guarded counters, this setter has no time window, so server values always
            // overwrite it.
            bool changed = !_puzzles.Equals(value);
            _puzzles = value;
            if (!changed)
            {
                return;
            }

            if (UpdatePuzzleCount != null)
            {
                LoggingManager.Instance.LogEvent("UPDATE VIDEO COUNT DYNAMIC INVOKE.");
                UpdatePuzzleCount.DynamicInvoke();
            }
        }
    }

    public int BrickTappers
    {
        get
        {
            return _brickTappers;
        }
        set
        {
            bool changed = !_brickTappers.Equals(value);
            _brickTappers = value;
            if (!changed)
            {
                return;
            }

            if (UpdateBrickTapperCount != null)
            {
                LoggingManager.Instance.LogEvent("UPDATE VIDEO COUNT DYNAMIC INVOKE.");
                UpdateBrickTapperCount.DynamicInvoke();
            }
        }
    }

    public int Shares
    {
        get
        {
            return _shares;
        }
        set
        {
            bool changed = !_shares.Equals(value);
            _shares = value;
            if (!changed)
            {
                return;
            }

            if (UpdateShareCount != null)
            {
                LoggingManager.Instance.LogEvent("UPDATE VIDEO COUNT DYNAMIC INVOKE.");
                UpdateShareCount.DynamicInvoke();
            }
        }
    }

    public bool VerfivedEmail
    {
        get
        {
            return _verifiedEmail;
        }
        set
        {
            bool changed = !_verifiedEmail.Equals(value);
            _verifiedEmail = value;

            if(changed && VerifiedEmailChanged != null)
            {
                VerifiedEmailChanged.DynamicInvoke();
            }
        }
    }

    public bool IsRefreshLoginComplete
    {
        get
        {
            return _isRefreshLoginComplete;
        }

        set
        {
            bool changed = !_isRefreshLoginComplete.Equals(value);
            _isRefreshLoginComplete = value;

            // The event fires only on a transition to true. Going from true to false, or setting
            // true twice, raises nothing.
            if(changed && _isRefreshLoginComplete && RefreshLoginComplete != null)
            {
                RefreshLoginComplete.DynamicInvoke();
            }
        }
    }

    public int UserID
    {
        get
        {
            return _userId;
        }
        set
        {
            bool changed = !_userId.Equals(value);
            _userId = value;

            if (!changed)
            {
                return;
            }

            if (UserIdChanged != null)
            {
                UserIdChanged.DynamicInvoke();
            }
        }
    }

    public bool EmailSet
    {
        get
        {
            return _emailSet;
        }
        set
        {
            bool changed = !_emailSet.Equals(value);
            _emailSet = value;

            if (!changed)
            {
                return;
            }

            if (EmailSetChanged != null)
            {
                EmailSetChanged.DynamicInvoke();
            }
        }
    }

    public bool ZipcodeSet
    {
        get
        {
            return _zipcodeSet;
        }
        set
        {
            bool changed = !_zipcodeSet.Equals(value);
            _zipcodeSet = value;

            if (!changed)
            {
                return;
            }

            if (ZipcodeSetChanged != null)
            {
                ZipcodeSetChanged.DynamicInvoke();
            }
        }
    }

    public bool DisplayNameSet
    {
        get
        {
            return _displaynameSet;
        }
        set
        {
            bool changed = !_displaynameSet.Equals(value);
            _displaynameSet = value;

            if (!changed)
            {
                return;
            }

            if (DisplaynameSetChanged != null)
            {
                DisplaynameSetChanged.DynamicInvoke();
            }
        }
    }

    public int TimeTilBonus
    {
        get
        {
            return _timeTilBonus;
        }
        set
        {
            if (!_isSettingFromUpdate)
            {
                _timeBonusLastChanged = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow < _timeBonusLastChanged.AddSeconds(SECONDS_TIL_CAN_UPDATE))
            {
                return;
            }

            // The event is raised only when the value jumps by more than 5000 in either direction.
            // Example: 60000 to 58000 gives a delta of 2000 and no event, while 60000 to 0 gives
            // 60000 and raises UpdateBonusTimer. Small drifts are absorbed silently.
            int delta = _timeTilBonus - value;

            _timeTilBonus = value;
            if(delta < -5000 || delta > 5000)
            {
                UpdateBonusTimer.DynamicInvoke();
            }
        }
    }

    public int MessageCount
    {
        get
        {
            return _messageCount;
        }
        set
        {
            bool changed = !_messageCount.Equals(value);
            _messageCount = value;

            if (!changed)
            {
                return;
            }

            if(MessageAddedRemoved != null)
            {
                MessageAddedRemoved.DynamicInvoke();
            }
        }
    }

    public int InviteRewardsCount
    {
        get
        {
            return _invitesWithRewards;
        }
        set
        {
            bool changed = !_invitesWithRewards.Equals(value);
            _invitesWithRewards = value;

            if (!changed)
            {
                return;
            }

            if (InviteRewardsAddedRemoved != null)
            {
                InviteRewardsAddedRemoved.DynamicInvoke();
            }
        }
    }

    public int NextTicketCount
    {
        get
        {
            return _nextTicket;
        }
        set
        {
            bool changed = !_nextTicket.Equals(value);
            _nextTicket = value;

            if (!changed)
            {
                return;
            }

            if (NextRaffleTicketChanged != null)
            {
                NextRaffleTicketChanged.DynamicInvoke();
            }
        }
    }

    public bool HasInputedInviteCode
    {
         get
        {
            return _hasInviteCode;
            }
        set
        {
            bool changed = !_hasInviteCode.Equals(value);
            _hasInviteCode = value;
            if (!changed)
            {
                return;
            }

            if(InputtedCodeSet != null)
            {
                InputtedCodeSet.DynamicInvoke();
            }
        }
    }

    public void SetMonoBehavior(MonoBehaviour mono)
    {
        _monobehavior = mono;
    }

    /// <summary>
    /// Fills the list of ways to earn spins, then loads the stored avatar inventory, token/settings
    /// info and user data in that order, and subscribes to registration results. LoadUserData needs
    /// AvatarInventory to exist, and LoadAvatarInventory creates it first.
    /// </summary>
    public void Start()
    {
        EarnSpinOptions = new List<string>();
        EarnSpinOptions.Add("BuySpinsOne");
        EarnSpinOptions.Add("BuySpinsTwo");
        EarnSpinOptions.Add("PlayPuzzle");
        EarnSpinOptions.Add("PlayBreakout");
        EarnSpinOptions.Add("WatchVideo");
        EarnSpinOptions.Add("Share");
        DontShowOfferwallNotice = false;
        LoadAvatarInventory();
        LoadUserInfo();
        LoadUserData();
        APIManager.Instance.RegisterCallback += RegisterCallBack;
    }

    /// <summary>
    /// Stamps every guarded counter as changed now, so server updates during the next 30 seconds
    /// cannot overwrite those values.
    /// </summary>
    public void ResetLastChangedVariables()
    {
        _timeTapsLastChanged = DateTime.UtcNow;
        _timeCoinsLastChanged = DateTime.UtcNow;
        _timeSpinsLastChanged = DateTime.UtcNow;
        _timeBonusLastChanged = DateTime.UtcNow;
        _timeVideosLastChanged = DateTime.UtcNow;
    }

    /// <summary>
    /// Reads the string SaveData writes:
    /// AuthToken;RefreshToken;Notifications;SoundEffects;Music;bundle version. Missing trailing
    /// fields keep their current values.
    /// </summary>
    public void LoadUserInfo()
    {
        string data = DataStorage.Instance.GetUserInfo();

        if (data != null)
        {
            string oldBundleId = string.Empty;
            string[] split = data.Split(';');

            if (split.Length > 0)
            {
                AuthToken = split[0];
            }
            if (split.Length > 1)
            {
                RefreshToken = split[1];
            }
            if (split.Length > 2)
            {
                // SaveData writes bools with ToString, which gives "True" or "False". Any other
                // text here reads as false.
                Notifications = split[2] == "True";
            }
            if (split.Length > 3)
            {
                SoundEffects = split[3] == "True";
            }
            if (split.Length > 4)
            {
                Music = split[4] == "True";
            }
            if (split.Length > 5)
            {
                oldBundleId = split[5];
            }
            // A stored string with no sixth field leaves oldBundleId empty. That deletes all
            // cached images and game data, while a different non-empty version clears only game
            // data.
            if (oldBundleId == string.Empty)
            {
                // The app is new from the previous version and doesn't have a bundle id stored.
                // Clear previous data just to be sure there is nothing stale
                ImageManager.Instance.DeleteAllImages();
                DataStorage.Instance.ClearGameData();
            }
            else if (oldBundleId != CurrentBundleVersion.version)
            {
                // The bundle version is newer than the previous. Clear the creative data file
                DataStorage.Instance.ClearGameData();
            }
            
        }
        else
        {
            // With nothing stored, both audio settings default on, and Notifications keeps its
            // field default of true.
            Music = true;
            SoundEffects = true;
        }
    }

    public void LoadUserData()
    {
        // Reads the string SaveUserData writes. Positions are fixed, so a field added there must
        // be added here at the same index.
        _isSettingFromUpdate = true;
        string data = DataStorage.Instance.LoadData("UserData.txt");
      
        if (data != null)
        {
            string[] split = data.Split(';');
            if (split.Length > 0)
            {
                // These fields are written straight to the backing fields, so no events fire and
                // no timestamps are stamped. int.Parse throws on a malformed stored number.
                _userId = int.Parse(split[0]);
            }
            if (split.Length > 1)
            {
                DisplayName = split[1];
            }
            if (split.Length > 2)
            {
                Zip = split[2];
            }
            if (split.Length > 3)
            {
                Email = split[3];
            }
            if (split.Length > 4)
            {
                SetAvatar(int.Parse(split[4]));
            }
            if (split.Length > 5)
            {
                _taps = int.Parse(split[5]);
            }
            if (split.Length > 6)
            {
                _coins = int.Parse(split[6]);
            }
            // Index 7 holds SoundEffects as written by SaveUserData and is not read here. Audio
            // settings come from LoadUserInfo instead.
            if (split.Length > 8)
            {
                // Index 8 is the comma-separated inventory written by SaveUserData, and it
                // replaces whatever LoadAvatarInventory loaded.
                OverwriteAvatarInventory(split[8]);
            }
            if (split.Length > 9)
            {
                string[] rotation = split[9].Split(',');
                // The invariant culture matches SaveUserData, so a decimal comma in some locales
                // cannot break the comma-separated x,y,z,w parsing.
                LastSpinLocation = new Quaternion(float.Parse(rotation[0], CultureInfo.InvariantCulture), float.Parse(rotation[1], CultureInfo.InvariantCulture), float.Parse(rotation[2], CultureInfo.InvariantCulture), float.Parse(rotation[3], CultureInfo.InvariantCulture));
            }
            else
            {
                LastSpinLocation = new Quaternion();
            }
            if (split.Length > 10)
            {
                DontShowOfferwallNotice = string.Equals(split[10], "true", StringComparison.OrdinalIgnoreCase);
            }
            if (split.Length > 11 && !split[11].Equals(string.Empty))
            {
                EarnedSpins = int.Parse(split[11]);
            }
            if (split.Length > 12 && !split[12].Equals(string.Empty))
            {
                ShouldShowTutorial = string.Equals(split[12], "true", StringComparison.OrdinalIgnoreCase);
            }
            if (split.Length > 13 && !split[13].Equals(string.Empty))
            {
                // If parsing fails, TryParse writes DateTime.MinValue into the field, replacing
                // its earlier value.
                DateTime.TryParse(split[13], out DateToNextShowRateModal);
            }
            if (split.Length > 14 && !split[14].Equals(string.Empty))
            {
                // Unlike the line above, Parse throws if the stored date text is malformed.
                PlayerStartDate = DateTime.Parse(split[14]);
            }
            if(split.Length > 15 && !split[15].Equals(string.Empty))
            {
                MyInviteCode = split[15];
            }
            if(split.Length > 16 && !split[16].Equals(string.Empty))
            {
                HasInputedInviteCode = string.Equals(split[16], "true", StringComparison.OrdinalIgnoreCase);
            }
            if(split.Length > 17 && !split[17].Equals(string.Empty))
            {
                HasSeenSlotMachineOverlay = string.Equals(split[17], "true", StringComparison.OrdinalIgnoreCase);
            }
        }
        _isSettingFromUpdate = false;
    }

    /// <summary>
    /// Replaces the list with entries from a colon-separated file. SaveAvatarInventory writes a
    /// trailing colon, so the final empty element fails TryParse, is logged and skipped.
    /// </summary>
    public void LoadAvatarInventory()
    {
        AvatarInventory = new List<int>();

        string data = DataStorage.Instance.LoadData("AvatarInventory.txt");
        if (data != null)
        {
            string[] split = data.Split(':');
            foreach (string element in split)
            {
                int num = 0;
                if (!int.TryParse(element, out num))
                {
                    LoggingManager.Instance.logError("Failed to convert string to int. Start() in Player.cs");
                    continue;
                }
                AvatarInventory.Add(num);
            }
        }
    }

    /// <summary>
    /// Applies a server profile. Each getter call passes the key and the current value. The flag is
    /// raised only when the incoming UserId matches the current one. For a different user the flag
    /// stays false, so every guarded setter applies the value and stamps its time.
    /// </summary>
    public void UpdateData(JSONNode jsonData)
    {
        int newId = UtilityFunctions.GetDataInt(jsonData, "UserId", _userId);

        if(UserID == newId)
        {
            _isSettingFromUpdate = true;
        }

        Taps = UtilityFunctions.GetDataInt(jsonData, "Taps", _taps);
        Videos = UtilityFunctions.GetDataInt(jsonData, "Videos", _videos);
        TotalTaps = UtilityFunctions.GetDataInt(jsonData, "TapsUsed", TotalTaps);
        Shares = UtilityFunctions.GetDataInt(jsonData, "PrizeShares", _shares);
        BrickTappers = UtilityFunctions.GetDataInt(jsonData, "BrickTappers", _brickTappers);
        Puzzles = UtilityFunctions.GetDataInt(jsonData, "Minigames", _puzzles);
        Coins = UtilityFunctions.GetDataInt(jsonData, "Coins", _coins);
        MessageCount = UtilityFunctions.GetDataInt(jsonData, "Messages", _messageCount);
        Zip = UtilityFunctions.GetDataString(jsonData, "Zipcode", false, Zip);
        SetAvatar(UtilityFunctions.GetDataInt(jsonData, "AvatarId", _avatar));
        ZipcodeSet = UtilityFunctions.GetDataBool(jsonData, "ZipCodeRewarded", true);
        DisplayNameSet = UtilityFunctions.GetDataBool(jsonData, "DisplayNameRewarded", true);
        EmailSet = UtilityFunctions.GetDataBool(jsonData, "EmailRewarded", true);
        ParseAvatarInventory(jsonData["AvatarInventory"].AsArray);
        // UserID is assigned after the counters, so the comparison above always used the previous
        // id.
        UserID = newId;
        DisplayName = UtilityFunctions.GetDataString(jsonData, "DisplayName", false, DisplayName);
        MyInviteCode = UtilityFunctions.GetDataString(jsonData, "PlayerInviteCode", false, MyInviteCode);
        HasInputedInviteCode = UtilityFunctions.GetDataBool(jsonData, "IsInvited", true);
        InviteRewardsCount = UtilityFunctions.GetDataInt(jsonData, "UnclaimedInviteRewards", _invitesWithRewards);
        NextTicketCount = UtilityFunctions.GetDataInt(jsonData, "TapsToNextRaffleTicket", _nextTicket);
        TimeTilBonus = UtilityFunctions.GetDataInt(jsonData, "SpinBonusNextAvailableMilliseconds", _timeTilBonus);
        Main.Instance.TopBar.ResetTimer();
        // Spins is written to the backing field, bypassing the setter. That means no 30-second
        // window and no EarnedSpins increase, so the top-bar event is raised by hand when the
        // count changed.
        int before = _spins;
        _spins = UtilityFunctions.GetDataInt(jsonData, "Spins", _spins);
        if(before != _spins && UpdateTopBar != null)
        {
            LoggingManager.Instance.LogEvent("UPDATE TOP BAR DYNAMIC INVOKE.");
            UpdateTopBar.DynamicInvoke();
        }
        Email = UtilityFunctions.GetDataString(jsonData, "EmailAddress", false, Email);
        // A non-empty email only ever turns VerfivedEmail on. An empty one leaves the flag as it
        // was.
        if (!string.IsNullOrEmpty(Email))
        {
            VerfivedEmail = true;
        }

        IsRefreshLoginComplete = true;

        if(IsLoggedIn() && ModalManager.Instance.ModalExistsOnScreen(ModalTypes.Welcome))
        {
            ModalManager.Instance.RemoveModal(ModalTypes.Welcome);
        }

        // The flag is cleared before FinishedParsingPlayerData, so listeners that write counters
        // are treated as local changes.
        _isSettingFromUpdate = false;

        if(FinishedParsingPlayerData != null)
        {
            FinishedParsingPlayerData.DynamicInvoke();
        }
    }

    /// <summary>
    /// A non-null array replaces the whole inventory, while a null one leaves it untouched.
    /// AvatarInventory must already exist.
    /// </summary>
    private void ParseAvatarInventory(JSONArray inventory)
    {
        if (inventory != null)
        {
            AvatarInventory.Clear();
            for (int i = 0; i < inventory.Count; i++)
            {
                JSONNode avatar = inventory[i];
                AvatarInventory.Add(avatar.AsInt);
            }
        }
        else
        {
            LoggingManager.Instance.logError("BadJSON input. ParseAvatarInventory() in DataManager.cs");
        }
    }


    /// <summary>
    /// Returns an empty string when Zip is null, empty or the literal text "null"; otherwise it
    /// returns Zip.
    /// </summary>
    public string GetZip()
    {
        String zipString = String.Empty;
        if (!String.IsNullOrEmpty(Zip) && !Zip.Equals("null"))
        {
            zipString += Zip;
        }
        return zipString;
    }

    /// <summary>
    /// Fetches a sprite only when the id differs. Because _avatar starts at 0, SetAvatar(0) on a
    /// fresh player does nothing.
    /// </summary>
    public void SetAvatar(int avatar)
    {
        if (avatar != _avatar)
        {
            _avatar = avatar;
            ImageManager.Instance.GetAvatar(_avatar, SpriteReturn);
        }
    }

    /// <summary>
    /// Drops replies for ids that are no longer current. Example: after SetAvatar(4) and then
    /// SetAvatar(7), a late sprite for 4 is ignored and only 7's raises AvatarChanged.
    /// </summary>
    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        if (id != _avatar)
        {
            return;
        }

        if(sprite != null && AvatarChanged != null)
        {
            AvatarChanged.DynamicInvoke(sprite);
        }        

    }

    public int GetAvatar()
    {
        return _avatar;
    }

    public void SaveAvatarInventory()
    {
        // Builds colon-terminated entries; for example, [3, 5] becomes "3:5:". LoadAvatarInventory
        // splits this on ':'.
        string saveData = AvatarInventory.Aggregate("", (current, entry) => current + (entry + ":"));

        LoggingManager.Instance.LogEvent("Beginning avatar inventory save");
        DataStorage.Instance.SaveData(saveData, "AvatarInventory.txt");
        LoggingManager.Instance.LogEvent("Finished Avatar inventory save");
    }

    public void AutoRegister(Event Callback)
    {
        // The callback is stored before the call starts, so ParseTokensAndUpdate can find it when
        // the response arrives.
        AutoRegisterCallback = Callback;
        _monobehavior.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.AutoRegister, ParseTokensAndUpdate));
    }

    public void ParseTokensAndUpdate(string data)
    {
        // The callback runs before the tokens are parsed, and it is cleared so a later response
        // cannot run it again. Parsing then uses shouldUpdate true.
        if(AutoRegisterCallback != null)
        {
            AutoRegisterCallback.DynamicInvoke();
            AutoRegisterCallback = null;
        }
        ParseTokens(data, true);
    }

    /// <summary>
    /// Applies a token response. It reads new tokens, clears the refresh token if no auth token
    /// exists after a success, stores low-security credentials, and on success saves and schedules
    /// updates. On failure it shows the server message.
    /// </summary>
    public void ParseTokens(string data, bool shouldUpdate = false, bool isEmail = false)
    {
        Debug.Log("\n\n\n\n\nGot into PArse Tokens");
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        JSONNode json = JSONNode.Parse(data);
        StartLoad = false;
        if (json == null)
        {
            LoggingManager.Instance.debugLog(data);
            return;
        }

        bool success = json["Success"] != null ? json["Success"].AsBool : false;

        // On the email path, only the literal text "null" blocks assignment, so an empty or
        // missing token can still overwrite the current one.
        if (isEmail)
        {
            string access = (string)json["AccessToken"];
            if (access != "null")
            {
                AuthToken = access;
            }

            string refresh = (string)json["RefreshToken"];
            if (refresh != "null")
            {
                RefreshToken = (string)json["RefreshToken"];
            }

        }
        else
        {
            JSONNode auth = json["AccessToken"];
            // An empty new access token is ignored while either old token exists. If both are
            // empty, the empty value is taken.
            if (string.IsNullOrEmpty(auth) && (!string.IsNullOrEmpty(AuthToken) || !string.IsNullOrEmpty(RefreshToken)))
            {
                // Something is wrong. In the past we've hit this so we do backup the authtoken just as the refresh.
                LoggingManager.Instance.logError("NewAuth was empty while current auth was not! success = " + success);
            }
            else
            {
                // Auth is valid. Set it.
                AuthToken = auth;
            }
            

            JSONNode refresh = json["RefreshToken"];
            if (!string.IsNullOrEmpty(refresh))
            {
                RefreshToken = (string)json["RefreshToken"];
            } else if(Instance.UserID != 0)
            {
                LoggingManager.Instance.logError("RefreshToken was empty on Startup response! success = " + success);
            }
            
        }
        TokenIssueDate = (string)json["TokenIssueDate"];
        TokenExpirationDate = (string)json["TokenExpirationDate"];

        // A success with no auth token discards the refresh token. It shows the Welcome modal only
        // when no loading screen is present.
        if (AuthToken == null && success)
        {

            if (!String.IsNullOrEmpty(RefreshToken))
            {
                LoggingManager.Instance.logError(" AuthToken was null! Success = true while a RefreshToken was set");
            }
            RefreshToken = null;
            if (Main.Instance.LoadingScreen == null)
            {
                ModalManager.Instance.InstanceModal(ModalTypes.Welcome);
            }
        }

        if (json["LowSecCredentials"] != null)
        {
            ParseLowSec(json["LowSecCredentials"]);
        }

        if (success)
        {
            // Saving happens before update scheduling, so the new tokens are stored even if
            // scheduling fails.
            SaveData();
            // With a background task running, it is told about the refresh and, when shouldUpdate
            // is set, reset. Otherwise shouldUpdate triggers an immediate update check.
            if (Main.Instance.BackgroundUpdateTask != null)
            {
                DataManager.Instance.SetUpdatedRefresh();
                if (shouldUpdate)
                {
                    //If it has been 24 hours, we are not going to start a new background task,
                    //So we need to cancel the last one.
                    DataManager.Instance.ResetManager();
                }
            }
            else if (shouldUpdate)
            {
                DataManager.Instance.CheckForUpdate();
            }
            if (json["NewUser"] != null)
            {
                if (json["NewUser"].AsBool)
                {
                    UnityEngine.Debug.Log("I am going into the function for ad tracking.");
                    AdManager.Instance.TrackAppInstall();
                }
            }

        }
        else
        {
            LoggingManager.Instance.debugLog("Error:" + (string)json[" Message"]);
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, (string)json["Message"], "Subtitle");
            LoggingManager.Instance.logError("API call failed with message of: " + (string)json["Message"] + " || data: " + data);
        }
    }

    public void ParseLowSec(JSONNode n)
    {

        if (n == null)
        {
            return;
        }

        // If ExpiresUtc fails to parse, TryParse sets LowSecExpires to DateTime.MinValue.
        LowSecCreditentials = (string)n["Credential"];
        DateTime.TryParse((string)n["ExpiresUtc"], out LowSecExpires);
    }

    public void RefreshedTokens(string auth, string refresh)
    {
        // Both arguments must be non-empty and not the text "null", but only auth is stored;
        // RefreshToken keeps its current value.
        if (auth != string.Empty && refresh != string.Empty && auth != "null" && refresh != "null")
        {
            AuthToken = auth;
            SaveData();
        }

    }

    public void SaveData()
    {
        // Field order must match LoadUserInfo. Bools print as "True"/"False", the form
        // LoadUserInfo compares against, and the current bundle version marks the data so the next
        // load does not clear it.
        string data = AuthToken + ';' + RefreshToken + ';' + Notifications + ';' + SoundEffects + ';' + Music + ';' + CurrentBundleVersion.version;
        LoggingManager.Instance.LogEvent("Beginning save of user info");
        DataStorage.Instance.SaveUserInfo(data);
        // Invoked without a null check, so it assumes a listener has subscribed to
        // PlayerDataSaved.
        PlayerDataSaved.DynamicInvoke();
    }

    /// <summary>
    /// Subscribed in Start to APIManager's registration result. A success needs no action here; a
    /// failure or null reply shows an error modal.
    /// </summary>
    public void RegisterCallBack(string data)
    {
        if (data == null)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "Data returned as null", "Subtitle");
            LoggingManager.Instance.logError("Data from server is null. CreateAccount() in Login.cs");
            return;
        }

        JSONNode json = JSONNode.Parse(data);
        bool success = json != null ? json["Success"].AsBool : false;

        LoggingManager.Instance.LogEvent("Create Account API call finished as " + success);

        if (success)
        {
        }
        else
        {
            if (json == null) { return; }
            LoggingManager.Instance.debugLog("Error:" + (string)json["Message"] ?? " Null json in registercallback");
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, (string)(json["Message"] ?? "Unknown Error."), "Subtitle");
            LoggingManager.Instance.logError("API call failed with message of: " + (string)json["Message"] + " ||| data: " + data);
        }
    }

    /// <summary>
    /// Counters go through their setters with the flag off, so they raise UpdateTopBar and stamp
    /// their times. RefreshToken and UserID are kept, but IsLoggedIn turns false because AuthToken
    /// is now empty.
    /// </summary>
    public void Logout()
    {
        Taps = 0;
        Coins = 0;
        MessageCount = 0;
        DisplayName = string.Empty;
        AuthToken = string.Empty;
        if (PlayerLogout != null)
        {
            PlayerLogout.DynamicInvoke();
        }
    }

    /// <summary>
    /// Both tokens must be non-null, non-empty and not the literal text "null" for the player to
    /// count as logged in.
    /// </summary>
    public bool IsLoggedIn()
    {
        if (AuthToken == null || AuthToken.Equals(string.Empty) || AuthToken.Equals("null") ||
            RefreshToken == null || RefreshToken.Equals(string.Empty) || RefreshToken.Equals("null"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Promotes the pending email and clears the pending value to null, not to empty.
    /// </summary>
    public void SetNewEmail()
    {
        Email = UnverifiedEmail;
        UnverifiedEmail = null;
    }

    /// <summary>
    /// Writes 18 semicolon-terminated fields in the index order LoadUserData reads them. Dates use
    /// the current culture's ToString, and LoadUserData reads them back with culture-sensitive
    /// parsing.
    /// </summary>
    public void SaveUserData()
    {
        StringBuilder data = new StringBuilder();
        data.Append(UserID + ";");
        data.Append(DisplayName + ";");
        data.Append(Zip + ";");
        data.Append(Email + ";");
        data.Append(_avatar + ";");
        data.Append(_taps + ";");
        data.Append(_coins + ";");
        data.Append(SoundEffects + ";");

        // Inventory entries end in commas, for example "3,5,". OverwriteAvatarInventory skips the
        // resulting empty entry.
        foreach (int avatar in AvatarInventory)
        {
            data.Append(avatar + ",");
        }
        data.Append(";");

        data.Append(LastSpinLocation.x.ToString(CultureInfo.InvariantCulture) + ",");
        data.Append(LastSpinLocation.y.ToString(CultureInfo.InvariantCulture) + ",");
        data.Append(LastSpinLocation.z.ToString(CultureInfo.InvariantCulture) + ",");
        data.Append(LastSpinLocation.w.ToString(CultureInfo.InvariantCulture) + ";");

        data.Append(DontShowOfferwallNotice + ";");

        data.Append(EarnedSpins + ";");
        data.Append(ShouldShowTutorial + ";");
        data.Append(DateToNextShowRateModal + ";");
        data.Append(PlayerStartDate + ";");

        data.Append(MyInviteCode + ";");
        data.Append(_hasInviteCode + ";");
        data.Append(HasSeenSlotMachineOverlay + ";");
        DataStorage.Instance.SaveData(data.ToString(), "UserData.txt");
    }

    /// <summary>
    /// Clears or creates the list, then adds each non-empty comma-separated id. int.Parse throws on
    /// a non-numeric entry, leaving the list partly filled.
    /// </summary>
    public void OverwriteAvatarInventory(string newInventory)
    {

        if (AvatarInventory != null)
        {
            AvatarInventory.Clear();
        }
        else
        {
            AvatarInventory = new List<int>();
        }

        string[] splitInventory = newInventory.Split(',');

        foreach (string entry in splitInventory)
        {
            if (!entry.Equals(string.Empty))
            {
                AvatarInventory.Add(int.Parse(entry));
            }
        }
    }

    /// <summary>
    /// Applies a spin-bonus response. On success, it sets the bonus timer before raising
    /// BonusReadyAPIReturned and then sets the spins. On failure, it applies both only when the
    /// timer is at or below zero, but still raises the event.
    /// </summary>
    public void ParseData(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        JSONNode json = JSON.Parse(data);

        bool success = UtilityFunctions.GetDataBool(json, "Success", false);

        if (success)
        {
            Instance.TimeTilBonus = UtilityFunctions.GetDataInt(json, "SpinBonusNextAvailableMilliseconds", 0);

            if (BonusReadyAPIReturned != null)
            {
                BonusReadyAPIReturned.DynamicInvoke();
            }

            // This goes through the Spins setter with the flag off, so any increase is added to
            // EarnedSpins and the time is stamped.
            Instance.Spins = UtilityFunctions.GetDataInt(json, "CurrentAvaiableSpins", 0);
        }
        else
        {
            if (UtilityFunctions.GetDataInt(json, "SpinBonusNextAvailableMilliseconds", 0) <= 0)
            {
                Instance.TimeTilBonus = UtilityFunctions.GetDataInt(json, "SpinBonusNextAvailableMilliseconds", 0);
                Instance.Spins = UtilityFunctions.GetDataInt(json, "CurrentAvaiableSpins", 0);
            }

            if (BonusReadyAPIReturned != null)
            {
                BonusReadyAPIReturned.DynamicInvoke();
            }
        }

        Main.Instance.TopBar.ResetTimer();
        // BackgroundUpdateTask must be non-null here, because its StartTime is set without a
        // check.
        Main.Instance.BackgroundUpdateTask.StartTime = DateTime.UtcNow;
    }

    /// <summary>
    /// Forces listeners of UpdateTopBar to redraw, whether or not any counter changed.
    /// </summary>
    public void appStart()
    {
        if (UpdateTopBar != null)
        {
            UpdateTopBar.DynamicInvoke();
        }
    }

    /// <summary>
    /// Appends without checking for duplicates and does not save; SaveAvatarInventory or
    /// SaveUserData must run to keep the change.
    /// </summary>
    public void addNewAvatarToList(int avatarId)
    {
        AvatarInventory.Add(avatarId);

        if (PurchasedAvatar != null)
        {
            PurchasedAvatar.DynamicInvoke();
        }
    }
}
