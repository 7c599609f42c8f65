/*
 * Boots the app from its one scene object and runs its lifecycle. Awake stores the singleton and
 * starts Startup, which wires the manager singletons to this behaviour and loads saved data in
 * stages, yielding a frame between stages so the loading bar text can redraw; it ends by
 * requesting the base URL. GotBaseUrl then starts the repeating background update task.
 * CloseLoadingScreen shows the first prize screen and replays any screen saved from a push
 * notification in AppState.txt. OnApplicationPause stops the background thread on leave, and on
 * return restarts it, shortens timers and replays the saved screen, sharing leftTime, _leaveTicks
 * and BackgroundUpdateTask between the two branches.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ThreadNinja;
using Assets;
using Assets.Code;
using Assets.Code.ThreadsAndTasks;
using HTTP;
using Assets.Code.Modals;
using Assets.Code.Managers;

public class Main : MonoBehaviour {

	/// <summary>
	/// Set on every resume and cleared by Update once 500 ms have passed since returnTime, so it
	/// marks a short window just after the app comes back.
	/// </summary>
	public static bool ReturnFromApp;

	/// <summary>
	/// Raised by CloseLoadingScreen right after the loading screen object is destroyed.
	/// </summary>
	public event Event LoadingScreenClosed;

	public string NotificationToken;
	public bool NotificationEnabled;

	public delegate void Event();

	/// <summary>
	/// Minutes between background updates; also the time away after which a resume forces an update
	/// at once.
	/// </summary>
	public const int MINUTES_TO_UPDATE = 1;
	/// <summary>
	/// The ad priority task first runs one interval after it is added, then once per interval.
	/// </summary>
	private const int MINUTES_TO_UPDATE_ADS = 60;

	public LoadingScreen LoadingScreen;

	public BackgroundUpdateTask BackgroundUpdateTask;

	public Scroller PrizeScroller;
	/// <summary>
	/// UTC ticks at the last pause; 0 until the first pause, so a resume without an earlier pause
	/// counts zero seconds away.
	/// </summary>
	private long _leaveTicks;

	public TopBarController TopBar;

	public static Main Instance = null;

	/// <summary>
	/// Makes SaveLastPrize write at most once until Start or a resume resets it.
	/// </summary>
	private bool _hasSavedPrize;

	private bool _hasNotification;

	private Sprite _playerAvater;

	private int _notificationValue;

	/// <summary>
	/// Tracks the two passes of a prize redirect: the first pass sets it and reopens the loading
	/// screen, the second redirects and clears it.
	/// </summary>
	private bool _hasReloaded = false;

	private DateTime returnTime;
	private DateTime leftTime;

	/// <summary>
	/// Start of the current one-second metric window read by CheckPrizeMetricTime.
	/// </summary>
	public DateTime PrizeMetricTime = DateTime.UtcNow;

	public GameObject TestingText;
	public CanvasScaler CanvasScaler;

	public void Awake () {
		Instance = this;
		CanvasScaler = this.GetComponent<CanvasScaler>();
		StartCoroutine(Startup());
		Screen.fullScreen = false;
	}

	/// <summary>
	/// The order matters: DataStorage wakes first, PrizeManager and BoostManager wake before
	/// DataManager loads prizes and boosts from disk, and Player.Start runs only after that load.
	/// </summary>
	private IEnumerator Startup ()
	{
		LoadingBar.UpdateProgress ("Powering Up");
		yield return new WaitForEndOfFrame();
		Screen.sleepTimeout = 180;
		Input.multiTouchEnabled = false;
		Screen.orientation = ScreenOrientation.Portrait;
		DataStorage.Instance.Awake ();
		LoadingBar.UpdateProgress ("Powering Up.");
		yield return new WaitForEndOfFrame();
		LoggingManager.Instance.LogEvent ("Starting the app.");
		APIManager.Instance.SetMonoBehavior (this, this);
		BoostManager.Instance.SetMonoBehavior (this);
		DataManager.Instance.SetMonoBehavior (this, this);
		ImageManager.Instance.SetMonoBehavior (this);
		LoadingBar.UpdateProgress ("Powering Up..");
		yield return new WaitForEndOfFrame();
		AdManager.Instance.SetMonoBehavior (this);
		Player.Instance.SetMonoBehavior (this);
		TutorialManager.ParseData ();
		yield return new WaitForEndOfFrame();

		LoggingManager.Instance.debugLog("Awaking Prize Manager: " + Time.realtimeSinceStartup);
		PrizeManager.Instance.Awake();
		LoggingManager.Instance.debugLog("Prize Manager Awoke: " + Time.realtimeSinceStartup);

		LoggingManager.Instance.debugLog("Awaking Boost Manager: " + Time.realtimeSinceStartup);
		BoostManager.Instance.Awake ();
		LoggingManager.Instance.debugLog("Boost Manager Awoke: " + Time.realtimeSinceStartup);

		LoggingManager.Instance.debugLog("Loading prizes and boosts from disk in Data Manager: " + Time.realtimeSinceStartup);
		DataManager.Instance.LoadPrizesAndBoostsFromDisk ();
		LoggingManager.Instance.debugLog("Finished loading prizes and boost in Data Manager: " + Time.realtimeSinceStartup);

		LoggingManager.Instance.debugLog("Starting player instance: " + Time.realtimeSinceStartup);
		Player.Instance.Start ();
		LoggingManager.Instance.debugLog("Finished starting player instance: " + Time.realtimeSinceStartup);

		LoadingBar.UpdateProgress ("Powering Up....");
		yield return new WaitForEndOfFrame();
		// Gives the first resume a baseline for the MINUTES_TO_UPDATE check in OnApplicationPause.
		leftTime = DateTime.UtcNow;
		LoggingManager.Instance.debugLog("Getting base URL: " + Time.realtimeSinceStartup);
		APIManager.Instance.GetBaseURL(string.Empty);
		LoggingManager.Instance.debugLog("Finished GetBaseURL: " + Time.realtimeSinceStartup);
		GetPlayerAvatar();
	}

	public void Start()
	{
		// Adds the testing overlay as a child of the main object whenever the first call value
		// contains "test".
		if(APIManager.Instance._firstCall.Contains("test"))
		{
			GameObject testingTextGO = GameObject.Instantiate(TestingText) as GameObject;
			testingTextGO.transform.SetParent(Instance.transform, false);
		}
		PrizeMetricTime = DateTime.UtcNow;
		// Calls CheckPrizeMetricTime now and then once every second.
		InvokeRepeating ("CheckPrizeMetricTime", 0, 1);
		// Ads are rebuilt each time DataManager reports a finished update.
		DataManager.Instance.UpdateFinished += AdManager.Instance.CreateAds;
		PushNotificationManager.Instance.notificationReceived += NotificationReceived;
		_hasSavedPrize = false;
	}

	//A push notification naming a screen (AppState: an AppStates name, Value: its argument) is opened on the next resume or start.
	public void NotificationReceived(IDictionary notification)
	{
		if (notification.Contains("AppState"))
		{
			// Stores the AppStates number, a colon, then Value; for example a StateRecentPrizes
			// name is saved as its enum number followed by ":" and the value.
			// ProcessAppStateRedirect splits on the colon. Enum.Parse throws if the name is not an
			// AppStates member.
			DataStorage.Instance.SaveAppState((int)Enum.Parse(typeof(AppStates), (string)notification["AppState"]) + ":" + notification["Value"]);
		}
	}

	public void Update()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			BackButtonPressed();
		}
		// Clears the video flag once the video started more than 30 seconds ago.
		if(AdManager.alreadyShowingVideo)
		{
			if(AdManager.startVideoTime < DateTime.UtcNow.AddSeconds(-30))
			{
				AdManager.alreadyShowingVideo = false;
			}
		}
		RaffleManager.Instance.Update ();
		MainBackgroundThread.Instance.Update();
		if(ReturnFromApp && DateTime.UtcNow > returnTime.AddMilliseconds(500))
		{
			ReturnFromApp = false;
		}
	}

	/// <summary>
	/// Handles back in priority order: end a running minigame when the spin center is on top, else
	/// close the top modal, else close the front menu, else ask to quit.
	/// </summary>
	public void BackButtonPressed ()
	{
		if(GameObject.FindGameObjectsWithTag("Minigame").Length > 0 && ModalManager.Instance.GetTopModalType() == ModalTypes.SpinCenter)
		{
			GameObject g = GameObject.FindGameObjectsWithTag("Minigame")[0];
			g.GetComponent<SlidePuzzle>().EndGameCalled();
			return;
		}

		// A true result means a modal was closed, and the press does nothing more.
		if (ModalManager.Instance.RemoveTopModal ())
		{

		}
		else
		{
			// Higher sibling index draws in front, so the last item is the menu the user sees.
			var gameObjects = GameObject.FindGameObjectsWithTag ("menu").OrderBy (g => g.transform.GetSiblingIndex ()).ToArray ();

			if (gameObjects.Length > 0)
			{
				var lastObject = gameObjects[gameObjects.Length - 1];

				if (lastObject.GetComponent<MainMenu> () != null)
				{
					lastObject.GetComponent<MainMenu> ().closeMenu ();
				}
				else
				{
					// Menus other than MainMenu get ReturnToPlayPage; DontRequireReceiver keeps
					// this from erroring when none handles it.
					lastObject.SendMessage ("ReturnToPlayPage", SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				var modal = ModalManager.Instance.InstanceModal (ModalTypes.YesNoModal, "Do you want to quit the game?", "Subtitle");
				modal.SetText ("ARE YOU SURE?", "Title");
				modal.PositiveCallback = ExitGame;
			}
		}
	}

	public void ExitGame(string data)
	{
		Application.Quit();
	}

	public void GotBaseUrl()
	{
		LoadingBar.UpdateProgress("Connecting to Servers.");
		PushNotificationManager.Instance.Start();
		LoggingManager.Instance.debugLog("In GotBaseUrl: " + Time.realtimeSinceStartup);
		StartMainBackgroundThread();
		LoggingManager.Instance.debugLog("Finsihed start main backgroundThread: " + Time.realtimeSinceStartup);
	}

	/// <summary>
	/// If the task already exists, only its StartTime is reset so it runs now; otherwise one
	/// repeating task lasting seven days is created and the thread's Run loop is started off the
	/// main thread.
	/// </summary>
	public void StartMainBackgroundThread ()
	{
		if (BackgroundUpdateTask != null)
		{
			BackgroundUpdateTask.StartTime = DateTime.UtcNow;
			return;
		}

		var updateThread = MainBackgroundThread.Instance;

		BackgroundUpdateTask = new BackgroundUpdateTask
								{
									EndTime = DateTime.UtcNow.AddDays (7),
									NeedsToRunOnMainThread = true,
									IsRepeating = true,
									ID = "BackgroundUpdateTask",
									MinutesToUpdate = MINUTES_TO_UPDATE
								};

		updateThread.AddTask (BackgroundUpdateTask);

		this.StartCoroutineAsync (updateThread.Run ());
		LoggingManager.Instance.LogEvent ("Finished App Start");
	}

	/// <summary>
	/// Does nothing once the loading screen is gone. A failure in the try block is logged and skips
	/// the remaining steps, but Player.appStart still runs in finally.
	/// </summary>
	public void CloseLoadingScreen()
	{
		if(this.LoadingScreen != null)
		{
			LoggingManager.Instance.debugLog("This is close loading Screen with a loading Screen");
			try
			{
				PrizeScroller.LoadInitalScreen();
				Destroy (this.LoadingScreen.gameObject);
				this.LoadingScreen = null;
				if (LoadingScreenClosed != null)
				{
					LoadingScreenClosed.DynamicInvoke();
				}

				LoggingManager.Instance.debugLog("Closing loading screen: " + Time.time);
				ProcessAppStateRedirect();
				StartAdPriorityCall();

				// Old prize files are purged only when DataStorage reports cleanup is due;
				// FileCleanup resets that timer.
				if (DataStorage.Instance.IsFileCleaningTime ())
				{
					FileCleanup();
				}

				// The welcome tutorial is offered only while no modal is open.
				if (ModalManager.Instance.modals.Count == 0)
				{
					TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.WelcomeMessage, true);
				}
			}
			catch (Exception m)
			{
				LoggingManager.Instance.debugLog (m.Message);
			}
			finally
			{
				if(Player.Instance!=null)
					Player.Instance.appStart ();
			}
		}
	}

	/// <summary>
	/// AppState.txt holds "number:value". On a cold start with no refresh token the welcome modal
	/// opens; a player not logged in returns early and the file is kept. Otherwise the saved screen
	/// is opened and the file is deleted unless a case keeps it.
	/// </summary>
	public void ProcessAppStateRedirect (bool isFromApplicationPause = false)
	{
		if(String.IsNullOrEmpty(Player.Instance.RefreshToken) && !isFromApplicationPause)
		{
			ModalManager.Instance.InstanceModal(ModalTypes.Welcome);
		}
		if(!Player.Instance.IsLoggedIn())
		{
			return;
		}

		String data = DataStorage.Instance.LoadData ("AppState.txt", FilePath.Basic);
		Debug.Log ("AppState " + data);
		string[] state = null;
		var shouldDeleteFile = true;
		if(data != null)
		{
			state = data.Split(':');
			var appState = 0;
			// A number that fails to parse leaves appState at 0.
			Int32.TryParse(state[0], out appState);
			switch((AppStates)appState)
			{
				case AppStates.StateNormal:
					ModalManager.Instance.RemoveAllModals();
					break;
				case AppStates.StateChangeEmail:
					ModalManager.Instance.RemoveAllModals();
					if(MyAccount.instance == null)
					{
						this.changeScene("MyAccount");
					}
					// These cases read state[1], the code saved after the colon.
					var changeEmailModal = ModalManager.Instance.SpawnLoadPastCode(state[1]);
					changeEmailModal.SetText("CHANGE EMAIL", "Title");
					changeEmailModal.SetText("Provide the code that was sent to your new email address to complete the process.", "Subtitle");
					break;
				case AppStates.StateLoadPastPlayWelcome:
					// On resume this returns before the delete step, so the file stays for the
					// next full start.
					if(isFromApplicationPause)
					{
						return;
					}
					ModalManager.Instance.RemoveAllModals();
					shouldDeleteFile = false;
					ModalManager.Instance.SpawnLoadPastCode(state[1]);
					break;
				case AppStates.StateLoadPastPlayMyInfo:
					if(isFromApplicationPause)
					{
						return;
					}
					ModalManager.Instance.RemoveAllModals();
					if(MyAccount.instance == null)
					{
						this.changeScene("MyAccount");
					}
					shouldDeleteFile = false;
					ModalManager.Instance.SpawnLoadPastCode(state[1]);
					break;
				case AppStates.StateRecentPrizes:
					ModalManager.Instance.RemoveAllModals();
					if(RecentPrizePage.Instance == null)
					{
						this.changeScene("RecentPrizes");
					}
					break;
				case AppStates.StateLeaderBoard:
					ModalManager.Instance.RemoveAllModals();
					if(TopTapperPage.Instance == null)
					{
						this.changeScene("TopTappers");
					}
					break;
				case AppStates.StateMessages:
					ModalManager.Instance.RemoveAllModals();
					if(MessagesPage.Instance == null)
					{
						this.changeScene("Messages");
					}
					break;
				case AppStates.StateRaffleCenter:
					ModalManager.Instance.RemoveAllModals();
					ModalManager.Instance.InstanceModal(ModalTypes.RaffleCenter);
					break;
				case AppStates.StateInviteCode:
					shouldDeleteFile = false;
					ModalManager.Instance.RemoveAllModals();
					ModalManager.Instance.InstanceModal(ModalTypes.InviteWelcomeModal);
					break;
				case AppStates.StateRedirectPrize:
					// Worked case: the first call, with no loading screen, stores the prize ID,
					// reopens the loading screen, resets the bar count to 9, forces a background
					// update and keeps the file. CloseLoadingScreen then nulls LoadingScreen and
					// calls again; _hasReloaded is now true, so the else branch redirects to the
					// prize and the file is deleted.
					if(this.LoadingScreen == null && !_hasReloaded)
					{
						_hasReloaded = true;
						if(state.Count() > 1)
						{
							PrizeManager.Instance.NotificiationPrizeID = Int32.Parse(state[1]);
						}

						LoggingManager.Instance.logDebugEvent("Showing loading screen");
						this.LoadingScreen = changeScene("LoadingScreen").GetComponent<LoadingScreen>();
						LoadingBar.SetCount(9);
						BackgroundUpdateTask.StartTime = DateTime.UtcNow;
						shouldDeleteFile = false;
					}else if(PrizeManager.Instance.NotificiationPrizeID != 0){
						ModalManager.Instance.RemoveAllModals();
						LoggingManager.Instance.logDebugEvent("redirecting to "+PrizeManager.Instance.NotificiationPrizeID);
						PrizeManager.Instance.RedirectUserToPrize(PrizeManager.Instance.NotificiationPrizeID);
						_hasReloaded = false;
					}
					break;
				default:
					break;
			}
		}

		if(shouldDeleteFile)
		{
			DataStorage.Instance.DeleteDataFile("AppState.txt");
		}
	}

	public void StartAdPriorityCall ()
	{
		// Repeats hourly for one day, with its first run an hour after it is added.
		var adPriorityTask = new BackgroundUpdateTask(true)
		{
			EndTime = DateTime.UtcNow.AddDays (1),
			NeedsToRunOnMainThread = true,
			IsRepeating = true,
			ID = "UpdateAdPriorityTask",
			MinutesToUpdate = MINUTES_TO_UPDATE_ADS,
			StartTime = DateTime.UtcNow.AddMinutes(MINUTES_TO_UPDATE_ADS)
		};

		MainBackgroundThread.Instance.AddTask(adPriorityTask);
	}

	/// <summary>
	/// Checks prizes on a background thread while the cleanup timer reset and background precache
	/// run here.
	/// </summary>
	public void FileCleanup()
	{
		var oldPrizeIds = PrizeManager.Instance.GetOldIds();
		Main.Instance.StartCoroutineAsync (checkPrizes (oldPrizeIds));

		DataStorage.Instance.ResetCleanupTime ();
		BackgroundManager.Instance.PrecacheAllCurrentBackgrounds ();
	}

	/// <summary>
	/// Runs on a background thread: each deletion jumps to the Unity thread and back, and a
	/// one-second sleep between prizes spreads the work out. Prizes that no longer resolve are
	/// skipped. Image cleanup runs on the Unity thread at the end.
	/// </summary>
	private IEnumerator<object> checkPrizes (List<int> ids)
	{
		yield return null;

		foreach (var id in ids)
		{
			var prize = PrizeManager.Instance.GetPrize (id);

			if (prize == null)
			{
				continue;
			}

			if (DataStorage.Instance.CanFileBePurged (prize.GetFileName (), FilePath.Prize))
			{
				yield return Ninja.JumpToUnity;
				DataStorage.Instance.DeleteDataFile (prize.GetFileName ());
				yield return Ninja.JumpBack;
			}

			System.Threading.Thread.Sleep (TimeSpan.FromSeconds (1));
		}

		yield return Ninja.JumpToUnity;
		ImageManager.Instance.CleanupImages ();
	}

	public void GetZip()
	{
		StartCoroutine(APIManager.Instance.GetZipCode(null));
	}

	void OnApplicationPause(bool pauseStatus) {
		if(!pauseStatus)
		{
			PrizeManager.Instance.StartTimeOnPrize = DateTime.UtcNow;
			_hasSavedPrize = false;
			// Example: a pause 90 seconds before resume gives 90, which is taken off both the top
			// bar and raffle timers.
			var ticksAway = _leaveTicks == 0 ? 0 : DateTime.UtcNow.Ticks - _leaveTicks;
			var leaveTime = new TimeSpan(ticksAway);

			TopBar.RemoveTimer((int)leaveTime.TotalSeconds);

			RaffleManager.Instance.RemoveTime((int)leaveTime.TotalSeconds);

			HTTP.Request.connectionPool.Clear();
			if(this.LoadingScreen == null){
				// A stay away longer than MINUTES_TO_UPDATE forces the update to run now; a
				// shorter one keeps the StartTime set when leaving.
				if (BackgroundUpdateTask != null && DateTime.UtcNow > leftTime.AddMinutes (MINUTES_TO_UPDATE))
				{
					BackgroundUpdateTask.StartTime = DateTime.UtcNow;
				}
				MainBackgroundThread.Instance.LastRun = System.DateTime.UtcNow;
				// Creates paralell thread to run call
				this.StartCoroutineAsync(MainBackgroundThread.Instance.Run());
			}

			returnTime = DateTime.UtcNow;
			ReturnFromApp = true;
			TutorialManager.LastDateCheck = DateTime.UtcNow;
			ProcessAppStateRedirect(true);
		}else{
			if(this.LoadingScreen == null){
				MainBackgroundThread.Instance.StopRunning();
				// Puts the next update one interval ahead of the moment of leaving.
				BackgroundUpdateTask.StartTime = DateTime.UtcNow.AddMinutes(MINUTES_TO_UPDATE);
			}
			leftTime = DateTime.UtcNow;
			_leaveTicks = DateTime.UtcNow.Ticks;
			PrizeManager.Instance.SavePrizeMetrics();
			// Keeps the metric window far in the future while paused; the next
			// CheckPrizeMetricTime tick resets it to now.
			PrizeMetricTime = DateTime.UtcNow.AddYears(1000);
			SaveLastPrize ();
		}
	}

	/// <summary>
	/// Loads Prefabs/&lt;sceneId&gt; from Resources and returns null if it is missing; otherwise
	/// parents it under the main object, sets z to -1790 and zeroes the rect offsets so it fills
	/// its parent.
	/// </summary>
	public GameObject changeScene(string sceneId){
		UnityEngine.Object loadObj = Resources.Load("Prefabs/"+sceneId);
		if(loadObj == null)
		{
			return null;
		}
		GameObject go = Instantiate(loadObj) as GameObject;
		go.transform.SetParent(Instance.transform);
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		go.transform.localPosition = new Vector3(0,0,-1790);
		if(sceneId == "TopTappers"){
			// TopTappers gets the avatar sprite cached by PlayerAvatarReturn.
			go.GetComponent<TopTapperPage>().SpriteReturn(_playerAvater, Player.Instance.GetAvatar());
		}
		RectTransform rectTransform = go.transform.GetComponent<RectTransform>();
		rectTransform.offsetMax = new Vector3 (0, 0, 0);
		rectTransform.offsetMin = new Vector3 (0, 0, 0);
		return go;
	}

	/// <summary>
	/// Counts the .prefab files directly inside the folder; subfolders are not searched.
	/// </summary>
	public static int DirCount(string folder)
	{
		int filecount = 0;
		foreach (var file in Directory.GetFiles(folder, "*.prefab"))
		{
			filecount++;
		}
		return filecount;
	}

	public void OnDestroy()
	{
		PushNotificationManager.Instance.notificationReceived -= NotificationReceived;
		if (BackgroundUpdateTask != null)
		{
			BackgroundUpdateTask.EndTask ();
		}

		PrizeManager.Instance.SavePrizeMetrics ();
		SaveLastPrize ();
	}

	public void SaveLastPrize ()
	{
		// An ID of 0 means no prize is selected, so nothing is written.
		if (!_hasSavedPrize && PrizeManager.Instance.CurrentlySelectedPrizeID != 0)
		{
			_hasSavedPrize = true;
			DataStorage.Instance.SaveData (PrizeManager.Instance.CurrentlySelectedPrizeID.ToString (), "SelectedPrize.txt",
			                               FilePath.Basic, false);
		}
	}

	public void GetPlayerAvatar()
	{
		ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), PlayerAvatarReturn);
	}

	public void PlayerAvatarReturn(Sprite sprite, int id, Texture2D texture)
	{
		// A null sprite keeps the avatar cached earlier.
		if(sprite != null)
		{
			_playerAvater = sprite;
		}
	}
		
	public void CheckPrizeMetricTime(){
		TimeSpan span = DateTime.UtcNow - PrizeMetricTime;
		// Seconds is the seconds part of the span, not its total: a normal one-second tick gives 1
		// and records nothing, while a 7-second gap gives 7 and records the window.
		if(span.Seconds > 5 || span.Seconds < -5)
		{
			PrizeManager.Instance.RecordTimeOnPrize(PrizeManager.Instance.CurrentlySelectedPrizeID, PrizeMetricTime);
		}
		PrizeMetricTime = DateTime.UtcNow;
	}
}
