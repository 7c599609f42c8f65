/*
 * Runs a brick-breaker minigame inside a Unity canvas: it spawns the paddle and bricks, counts
 * lives and bricks, and ends the round when either count reaches zero. The player picks three
 * lives or one life with StartButton. StartedPlaying starts the stopwatch and opens a server game
 * whose id is later sent back with the finish time. Ball losses, brick hits and the quit modal all
 * lead to CheckGameOver, which fills the end screen and calls End. The server's end-game reply
 * fills the leaderboard, and a prize spinner is shown until that reply arrives. Three timed boosts
 * are tracked in Update and drawn as radial fills on the boost icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using System.Linq;
using Assets;
using Assets.Code.Managers;
using SimpleJSON;
using UnityEngine.UI;
using ThreadNinja;

public class GameManager2D : MonoBehaviour
{
	private UnityEngine.GameObject _brickModel;
	private BoxCollider2D[] _spinWheelColliders;

	private Minigame _minigame;
	private Stopwatch _stopwatch;

	/// <summary>
	/// Single scene-wide instance set in Awake; a second manager destroys its own GameObject.
	/// </summary>
	public static GameManager2D Instance = null;

	public int MaxBricks;

	private int _lives;
	private int _bricks;
	private int _userGameId;
	private int _spinReward;

	private bool _prize;
	private bool _isPlaying;
	private bool _wonGame;
	private bool _leaderboard;
	private bool _startButtonPressed;
	public bool SpeedBoost;

	private float _endTime;

	public float ResetDelay = 1f;

	private string _endGameText;

	public GameObject GameCanvas;
	public GameObject BricksPrefab;
	public GameObject Paddle;
	public GameObject DeathParticles;
	public GameObject BoostBall;
	public GameObject BrickBreakerGame;
	public GameObject StartOverlay;
	public GameObject EndGroup;
	public GameObject ExitButton;
	public GameObject LeaderBoard;
	public GameObject SpinWheelObject;
	public GameObject[] BoostIcons;
	public GameObject FireButton;
	public GameObject SlideArrows;
	public GameObject ClonePaddle;
	public GameObject PaddleDragZone;
	public GameObject SpinnerCenter;


	public UnityEngine.UI.Text LeaderboardTime;
	public UnityEngine.UI.Text LeaderboardTitle;
	public UnityEngine.UI.Text PlayerName;
	public UnityEngine.UI.Text PlayerScore;
	public UnityEngine.UI.Text PlayerRank;

	public UnityEngine.UI.Text StartText;
	public UnityEngine.UI.Text GameDescriptionText;
	public UnityEngine.UI.Text Congratulations;
	public UnityEngine.UI.Text WonText;
	public UnityEngine.UI.Text LoseText;
	public UnityEngine.UI.Text EndText;
	public UnityEngine.UI.Text LivesText;
	public UnityEngine.UI.Text TimeText;
	public UnityEngine.UI.Text AwardAmount;

	public UnityEngine.UI.Image PlayerAvatar;

	public GameObject CoinAwardIcon;
	public GameObject SpinAwardIcon;

	/// <summary>
	/// Balls currently live. The first ball is the child of each new paddle clone, and PauseBalls
	/// and RestartBalls rely on the list keeping its order.
	/// </summary>
	public List<GameObject> BallsInPlay;

	/// <summary>
	/// Velocities saved by PauseBalls, in the same order as BallsInPlay, so RestartBalls can hand
	/// each ball its own velocity back.
	/// </summary>
	private List<Vector3> _ballDirections = new List<Vector3>();

	private bool _shouldShowPrizeSpinner = true;

	public AvatarScroller Scroller;

	private SpinnerRotation _imageSpinner;

	public Dictionary<int, LeaderBoard> LeaderBoardResults;

	/// <summary>
	/// Both boost timers start at 10, which Update treats as expired and shows as an empty fill.
	/// </summary>
	private float _speedBoostTime = 10f;
	private float _tapBoostTime = 10f;

	private bool _tapBoost = false;
	/// <summary>
	/// Fill of the extra-ball icon, either 1 or 0; it is not timed like the other two boosts.
	/// </summary>
	private float _doubleBoostFill = 0f;

	private float _paddleYLocation;

	/// <summary>
	/// The spin wheel's colliders are turned off while the minigame runs. End and OnDestroy turn
	/// them back on.
	/// </summary>
	void Awake()
	{
		_stopwatch = new Stopwatch();

		SpinWheelObject = GameObject.FindWithTag("SpinWheel");
		_spinWheelColliders = SpinWheelObject.GetComponentsInChildren<BoxCollider2D>();

		foreach (var boxCollider2D in _spinWheelColliders)
		{
			boxCollider2D.enabled = false;
		}

		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
		}
	}

	// Work out the Y location of the paddle from the canvas height
	void Start()
	{
		GlobalOptimizations.Instance.OptimizationUpdate();

		// Puts the paddle one tenth of the canvas height above the bottom edge. For a height of
		// 1000 this is -500 + 100 = -400.
		_paddleYLocation = -(((RectTransform)GameCanvas.transform).GetHeight() / 2) + (((RectTransform)GameCanvas.transform).GetHeight() / 10);


		// _minigame must already be set through SetMinigame, because it is read here.
		StartText.text = _minigame.StartString;
		EndText.text = _minigame.EndString;

		GameDescriptionText.text = @"Choose a game mode below, and tap the button to launch. Destroy all the bricks to earn spins.";
	}

	// Timer and boost calculations
	void Update()
	{
		// Shows the elapsed minutes and seconds. Minutes wrap at 60 because Elapsed.Minutes is
		// only the minutes part.
		TimeText.text = _stopwatch != null
			? string.Format("{0:00}:{1:00}", _stopwatch.Elapsed.Minutes, _stopwatch.Elapsed.Seconds)
			: "00:00:00";

		float time = Time.deltaTime;

		if (SpeedBoost) { _speedBoostTime += time; }
		if (_tapBoost) { _tapBoostTime += time; }

		// Turns elapsed boost time into the fraction left. After 4 seconds this is (10 - 4) / 10 =
		// 0.6; it reaches 0 at 10 seconds, when the buff is removed below.
		float remainingSpeedBoostTime = (10f - _speedBoostTime) / 10;
		float remainingTapBoostTime = (10f - _tapBoostTime) / 10;

		BoostIcons[1].transform.GetChild(1).transform.GetComponent<Image>().fillAmount = remainingSpeedBoostTime;
		BoostIcons[2].transform.GetChild(1).transform.GetComponent<Image>().fillAmount = remainingTapBoostTime;
		BoostIcons[0].transform.GetChild(1).transform.GetComponent<Image>().fillAmount = _doubleBoostFill;


		if (SpeedBoost && _speedBoostTime >= 10f) { RemoveBuff(1); }
		if (_tapBoost && _tapBoostTime >= 10f) { RemoveBuff(2); }
	}

	/// <summary>
	/// Index 0 is the extra ball, 1 the speed boost and 2 the tap boost. Each case lights its icon
	/// to full alpha; the speed and tap timers restart at 0 so the boost lasts another ten seconds.
	/// </summary>
	public void SetupBuff(int i)
	{
		switch (i)
		{
			case 0: // Add an extra ball
				BoostIcons[i].transform.GetComponent<CanvasGroup>().alpha = 1f;
				_doubleBoostFill = 1f;
				break;
			case 1: // Increase the speed of the ball(s) significantly
				BoostIcons[i].transform.GetComponent<CanvasGroup>().alpha = 1f;
				SpeedBoost = true;
				foreach (var ball in BallsInPlay)
				{
					_speedBoostTime = 0f;
				}
				break;
			case 2: // Tapping the brick will destroy the brick all together.
				BoostIcons[i].transform.GetComponent<CanvasGroup>().alpha = 1f;
				_tapBoost = true;
				_tapBoostTime = 0f;
				break;
		}
	}

	/// <summary>
	/// Dims the icon back to 0.3 alpha and sets each timer to 10 so Update shows an empty fill.
	/// Case 3 clears all three boosts at once and is used when the paddle dies and when the round
	/// ends.
	/// </summary>
	private void RemoveBuff(int boostID)
	{
		switch (boostID)
		{
			case 0:
				BoostIcons[0].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				_doubleBoostFill = 0f;
				break;

			case 1:
				BoostIcons[1].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				_speedBoostTime = 10f;
				SpeedBoost = false;
				break;

			case 2:
				BoostIcons[2].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				_tapBoostTime = 10f;
				_tapBoost = false;
				break;

			case 3:
				BoostIcons[0].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				BoostIcons[1].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				BoostIcons[2].transform.GetComponent<CanvasGroup>().alpha = 0.3f;
				_speedBoostTime = _tapBoostTime = 10f;
				SpeedBoost = _tapBoost = false;

				foreach (var ball in BallsInPlay)
				{
					_doubleBoostFill = 0f;
				}
				break;
		}
	}

	public void StartedPlaying()
	{
		StartWatch();
		_isPlaying = true;
		_prize = true;
		// Opens a server-side game for this minigame at the level chosen by _spinReward, tagged
		// with a fresh GUID. StartGameReturn stores the returned id.
		APIManager.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.StartGame, StartGameReturn, new List<object> { _minigame.ID, _minigame.GetLevel(_spinReward).LevelId, Guid.NewGuid().ToString() }));
	}

	// Spawn the paddle and bricks
	public void Setup()
	{
		// Resets the brick count before the paddle and bricks are rebuilt. SetupBricks then sets
		// it from MaxBricks.
		BallsInPlay.Clear();

		_bricks = 0;

		SetupPaddle();
		SetupBricks();
	}

	private void SetupPaddle()
	{
		// Any earlier clone is destroyed first, so only one paddle exists at a time.
		if (this.ClonePaddle != null)
		{
			Destroy(this.ClonePaddle.gameObject);
		}
		this.ClonePaddle = Instantiate(Paddle, new Vector2(Paddle.transform.localPosition.x, _paddleYLocation), Quaternion.identity) as GameObject;
		if (this.ClonePaddle == null) { return; }
		this.ClonePaddle.GetComponent<Paddle2D>().PaddleYLocation = _paddleYLocation;
		this.ClonePaddle.transform.SetParent(GameCanvas.transform, false);
		this.ClonePaddle.transform.localScale = new Vector3(1, 1, 1);
		this.ClonePaddle.transform.localPosition = new Vector3(ClonePaddle.transform.localPosition.x, _paddleYLocation, 0);

		// The ball starts as the first child of the paddle prefab and is registered as the only
		// ball in play.
		var ball = ClonePaddle.transform.GetChild(0).gameObject;
		BallsInPlay.Add(ball);

		FadeSwitchButtonSetup();

		// A paddle respawned mid-round is told the game is already running.
		if (_isPlaying) { this.ClonePaddle.GetComponent<Paddle2D>().IsPlaying = true; }
	}

	private void SetupBricks()
	{
		if (_brickModel != null)
		{
			Destroy(_brickModel.gameObject);
		}
		_brickModel = Instantiate(BricksPrefab, new Vector2(BricksPrefab.transform.localPosition.x, BricksPrefab.transform.localPosition.y), Quaternion.identity) as GameObject;
		if (_brickModel == null) { return; }
		_brickModel.transform.SetParent(GameCanvas.transform, false);
		_brickModel.transform.localScale = new Vector3(1, 1, 1);
		_brickModel.transform.localPosition = new Vector3(_brickModel.transform.localPosition.x, _brickModel.transform.localPosition.y, 0);

		// When MaxBricks is below 30, it is reset to 0 and the brick layout is spawned again.
		if (MaxBricks < 30)
		{
			MaxBricks = 0;
			SetupBricks();
		}

		_bricks = MaxBricks;
	}

	public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
	{
		if (sprite != null && id == Player.Instance.GetAvatar())
		{
			if (PlayerAvatar != null)
			{
				PlayerAvatar.sprite = sprite;
			}
		}
	}

	/// <summary>
	/// Called when a ball leaves play. With two or more balls still left, only a sound plays. With
	/// one left, the extra-ball boost is cleared. Only when none remain is a life lost, the paddle
	/// destroyed and, if lives remain, respawned after ResetDelay. Example: with three balls,
	/// losing one leaves two, and the method only plays a sound.
	/// </summary>
	public void LoseLife(Collider2D target)
	{
		BallsInPlay.Remove(target.gameObject);

		Instantiate(DeathParticles, target.transform.localPosition, Quaternion.identity);

		if (BallsInPlay.Count > 1) // Multiple balls
		{
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BallDeath);
			return;
		}
		RemoveBuff(0);

		if (BallsInPlay.Count > 0) { return; } // One ball

		_lives--;
		PaddleDragZone.SetActive(false);
		LivesText.text = "LIVES : " + _lives;

		// Death particles are offset 130 units above the paddle's local position.
		Instantiate(DeathParticles, ClonePaddle.transform.localPosition + new Vector3(0, 130, 0), Quaternion.identity);

		Destroy(ClonePaddle);
		if (_lives > 0)
		{
			// Invoke calls SetupPaddle by name, so renaming that method would stop the respawn
			// without any compile error.
			Invoke("SetupPaddle", ResetDelay);
		}
		RemoveBuff(3);

		SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_PaddleDeath);

		CheckGameOver();
	}

	/// <summary>
	/// Lowers the remaining brick count. When boost is true, a boost ball is spawned at the brick's
	/// position.
	/// </summary>
	public void DestroyBrick(Vector3 v, bool boost)
	{
		_bricks--;

		if (boost)
		{
			var ball = Instantiate(this.BoostBall, v, Quaternion.identity) as GameObject;
			// If the boost ball fails to spawn, the method returns before the sound and the
			// game-over check.
			if (ball == null) { return; }
			ball.transform.SetParent(GameCanvas.transform);
		}

		SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BrickDeath);

		CheckGameOver();
	}

	/// <summary>
	/// The round ends when lives or bricks reach zero. The _isPlaying check makes the end run once
	/// even if several calls reach this point. No bricks left counts as a win even if the last life
	/// was lost at the same time.
	/// </summary>
	private void CheckGameOver()
	{
		if (_lives >= 1 && _bricks >= 1) { return; }

		if (!_isPlaying) { return; }

		Destroy(PaddleDragZone.gameObject);

		_endTime = (float)EndWatch().TotalSeconds;
		_isPlaying = false;

		if (_bricks == 0)
		{
			WonText.text = _minigame.SponsorName + "\nrewarded you with";
			// A win shows the level's spin reward and a loss shows its coin reward, both for the
			// level picked by _spinReward.
			AwardAmount.text = "+" + _minigame.GetLevel(_spinReward).SpinsRewardAbove.ToString();
			CoinAwardIcon.SetActive(false);
			SpinAwardIcon.SetActive(true);
			_wonGame = true;
		}
		else
		{
			WonText.text = _minigame.SponsorName + "\nrewarded you with";
			AwardAmount.text = "+" + _minigame.GetLevel(_spinReward).CoinsRewardBelow.ToString();
			CoinAwardIcon.SetActive(true);
			SpinAwardIcon.SetActive(false);
			_wonGame = false;
		}
		End();
	}

	/// <summary>
	/// Tears down the round: the paddle and boosts are removed, and the finish time is sent to the
	/// server. A loss sends 0 as the time and shows "-" as the score. The balls are frozen, and the
	/// spin wheel's colliders are turned back on.
	/// </summary>
	private void End()
	{
		Destroy(ClonePaddle);
		RemoveBuff(3);

		if (_bricks != 0)
		{
			_endTime = 0;
		}

		ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), SpriteReturn);

		PlayerName.text = Player.Instance.DisplayName;
		PlayerRank.text = string.Empty;

		if (_endTime == 0)
			PlayerScore.text = "-";
		else
			PlayerScore.text = UtilityFunctions.GetTime(_endTime);

		// Keeps the prize spinner allowed until EndGameReturn arrives, which clears this flag and
		// destroys the spinner.
		_shouldShowPrizeSpinner = true;
		APIManager.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.EndGame, EndGameReturn, new List<object> { _userGameId, _endTime  }));

		FadeOutGameCanvasGroup();
		FadeEndGameGroup();

		PauseBalls();
		foreach (var boxCollider2D in _spinWheelColliders)
		{
			boxCollider2D.enabled = true;
		}
	}

	/// <summary>
	/// Three lives give _spinReward 1 and one life gives 2. That value selects the minigame level
	/// and later the leaderboard title.
	/// </summary>
	public void StartButton(bool threeLives)
	{
		_lives = threeLives ? 3 : 1;
		_spinReward = threeLives ? 1 : 2;

		_endGameText = threeLives ? @"1 SPIN!" : @"2 SPINS!";

		LivesText.text = "LIVES: " + _lives;

		_startButtonPressed = true;

		Setup();
		FadeOutStartOverlay();
	}

	/// <summary>
	/// Moves from the result screen to the leaderboard. The spinner coroutine only creates a
	/// spinner if none exists, so the second start from FadeLeaderboardGroup adds nothing.
	/// </summary>
	public void Next()
	{
		if (_shouldShowPrizeSpinner)
		{
			Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
		}
		FadeOutEndGameGroup();
		FadeLeaderboardGroup();
	}

	public void LikeOnFacebookButton()
	{
		Application.OpenURL(_minigame.SponsorLink);
		Main.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.MinigameShare, null, new List<object>() { _minigame.ID, Guid.NewGuid() }));
	}

	public void OkayButton()
	{
		DonePlaying();
		ExitGame(null);
	}

	public void SetMinigame(Minigame minigame)
	{
		_minigame = minigame;
	}

	/// <summary>
	/// Balls are paused before any choice is made. What happens next depends on the state: before a
	/// mode is picked the game closes, on the result screen it moves to the leaderboard, and during
	/// play a modal offers to give up or resume. Declining resumes the balls only in the playing
	/// case.
	/// </summary>
	public void ClosePressed()
	{
		if (BallsInPlay != null)
		{
			PauseBalls();
		}

		if (!_startButtonPressed)
		{
			ExitGame(string.Empty);
		}
		else if (_leaderboard)
		{
			Next();
		}
		else if (_isPlaying)
		{
			var modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, @"Do you want to quit the game?");
			modal.SetText(@"ARE YOU SURE?");
			modal.PositiveCallback = GiveUp;
			modal.NegativeCallback = RestartBalls;

			if (modal.CloseButton != null)
			{
				modal.CloseButton.SetActive(false);
			}
		}
		else
		{
			var modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, @"Do you want to quit the game?");
			modal.SetText(@"ARE YOU SURE?");
			modal.PositiveCallback = ExitGame;
		}
	}

	/// <summary>
	/// With no server game id, or with the round no longer running, the minigame closes straight
	/// away. Otherwise the current _endTime is sent to the server.
	/// </summary>
	public void DonePlaying()
	{
		if (_userGameId == 0 || !_isPlaying)
		{
			ExitGame(null);
		}
		else
		{
			APIManager.Instance.StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.EndGame, EndGameReturn, new List<object> { _userGameId, _endTime }));
		}
	}

	/// <summary>
	/// Forces lives to zero so CheckGameOver ends the round as a loss.
	/// </summary>
	public void GiveUp(string data)
	{
		_lives = 0;
		if (!_isPlaying) { DonePlaying(); }
		CheckGameOver();
	}

	private void FadeOutStartOverlay()
	{
		CanvasGroup canvasGroup = StartOverlay.GetComponent<CanvasGroup>();
		// Once the start overlay has faded out, the game canvas fades in as the completion
		// callback.
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroup, 1.0f, 0.0f, 2.0f, FadeGameCanvasGroup));
		canvasGroup.blocksRaycasts = false;
	}
	private void FadeGameCanvasGroup()
	{
		CanvasGroup canvasGroup = GameCanvas.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroup, 0.0f, 1.0f, 2.0f));
		canvasGroup.blocksRaycasts = true;
	}
	private void FadeOutGameCanvasGroup()
	{
		CanvasGroup canvasGroup = GameCanvas.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroup, 1.0f, 0.0f, 2.0f));
		canvasGroup.blocksRaycasts = false;
	}
	private void FadeEndGameGroup()
	{
		CanvasGroup canvasGroup = EndGroup.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroup, 0.0f, 1.0f, 2.0f));
		canvasGroup.blocksRaycasts = true;
		// Marks the result screen as shown, which ClosePressed uses to route the close button to
		// Next.
		_leaderboard = true;
	}
	private void FadeOutEndGameGroup()
	{
		CanvasGroup canvasGroup = EndGroup.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroup, 1.0f, 0.0f, 2.0f));
		canvasGroup.blocksRaycasts = false;
	}
	private void FadeLeaderboardGroup()
	{
		CanvasGroup canvasGroupLeaderboard = LeaderBoard.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupLeaderboard, 0.0f, 1.0f, 2.0f, SpinnerStart));
		canvasGroupLeaderboard.blocksRaycasts = true;

		CanvasGroup canvasGroupExitButton = ExitButton.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupExitButton, 1.0f, 0.0f, 2.0f));
		canvasGroupExitButton.blocksRaycasts = false;
	}

	/// <summary>
	/// When the ball is launched, the fire button fades out and stops taking input, and the slide
	/// arrows fade in.
	/// </summary>
	private void FadeSwitchButtonPress()
	{
		CanvasGroup canvasGroupButton = FireButton.GetComponent<CanvasGroup>();
		canvasGroupButton.blocksRaycasts = false;
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupButton, 1.0f, 0.0f, 8f));
		CanvasGroup canvasGroupArrows = SlideArrows.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupArrows, 0.0f, 1.0f, 4f));
	}

	private void FadeSwitchButtonSetup()
	{
		// The fire button is only shown again for a paddle spawned while a round is running.
		if (!_isPlaying) { return; }
		CanvasGroup canvasGroupButton = FireButton.GetComponent<CanvasGroup>();
		canvasGroupButton.blocksRaycasts = true;
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupButton, 0.0f, 1.0f, 8f));
		CanvasGroup canvasGroupArrows = SlideArrows.GetComponent<CanvasGroup>();
		StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(canvasGroupArrows, 1.0f, 0.0f, 8f));
	}

	public void StartGameReturn(string data)
	{
		var N = JSON.Parse(data);
		var success = UtilityFunctions.GetDataBool(N, "Success", false);

		if (!success)
		{
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, N["Message"]);
			return;
		}

		// Stores the server game id. DonePlaying treats 0 as meaning no game was opened.
		_userGameId = UtilityFunctions.GetDataInt(N, "UserGameId", 0);
		Player.Instance.Coins = UtilityFunctions.GetDataInt(N, "CurrentUserCoinCount", Player.Instance.Coins);
		if (UtilityFunctions.GetDataString(N, "Minigames", false) != null)
		{
			Player.Instance.BrickTappers = UtilityFunctions.GetDataInt(N, "Minigames", 0);
		}
	}

	/// <summary>
	/// Any prize spinner is removed first, and the flag is cleared so a pending spinner coroutine
	/// will not create one. The server's leader list is then rebuilt with ranks starting at 1. The
	/// player's own rank is found by user id and by a score equal to this run's elapsed time
	/// rounded to four decimals.
	/// </summary>
	public void EndGameReturn(string data)
	{
		if (_imageSpinner != null)
		{
			DestroySpinner(_imageSpinner);
		}
		_shouldShowPrizeSpinner = false;

		var N = JSON.Parse(data);
		var success = UtilityFunctions.GetDataBool(N, "Success", false);

		if (!success)
		{
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, N["Message"]);
			return;
		}

		Player.Instance.Coins = UtilityFunctions.GetDataInt(N, "CoinsRemining", Player.Instance.Coins);
		Player.Instance.Spins = UtilityFunctions.GetDataInt(N, "SpinsRemaining", Player.Instance.Spins);

		this.LeaderBoardResults = new Dictionary<int, LeaderBoard>();

		var index = 0;
		var playerRank = 0;
		var rank = 0;
		// The stopwatch is already stopped, so this reads the same elapsed time that End used.
		var timeD = Math.Round(EndWatch().TotalSeconds, 4);

		if (N["CurrentLeaders"] != null)
		{
			var leaders = N["CurrentLeaders"].AsArray;

			if (leaders != null)
			{
				for (int i = 0; i < leaders.Count; i++)
				{
					var user = leaders[i];
					var entry = new LeaderBoard();
					entry.userId = UtilityFunctions.GetDataInt(user, "UserId");
					entry.avatarid = UtilityFunctions.GetDataInt(user, "UserAvatarId");
					entry.username = UtilityFunctions.GetDataString(user, "UserDisplayName", false, "Empty");
					entry.userScore = UtilityFunctions.GetDataFloat(user, "UserScore");
					entry.rank = ++rank;

					var score = Math.Round(entry.userScore, 4);
					if (entry.userId == Player.Instance.UserID && timeD == score)
					{
						playerRank = rank;
					}

					LeaderBoardResults.Add(index++, entry);
				}
			}
		}

		if (playerRank != 0)
		{
			PlayerRank.text = playerRank.ToString() + ".";
		}

		if (_spinReward == 1)
		{
			LeaderboardTitle.text = "3 LIFE DAILY LEADERS";
		}
		else
		{
			LeaderboardTitle.text = "1 LIFE DAILY LEADERS";
		}
		// Pads the board with placeholder rows up to the configured count. With 3 leaders and a
		// count of 10, ranks 4 to 10 become empty entries at indexes 3 to 9.
		for (int i = rank; i < CurrencyManager.Instance.MiniGameLeaderboardCount; i++)
		{
			var entry = new LeaderBoard
			{
				userId = 0,
				avatarid = -1,
				username = "Empty",
				userScore = -1f,
				rank = ++rank
			};

			LeaderBoardResults.Add(index++, entry);
		}
		Scroller.SetupScroller();
		LeaderboardTime.text = String.Format("The leaderboard will reset in {0}.\nLeaders will receive TICKETS to the weekly RAFFLE.", UtilityFunctions.TimeTillMidnightAZ().Trim());
	}

	/// <summary>
	/// Destroying the game root also destroys this component, which triggers OnDestroy.
	/// </summary>
	private void ExitGame(string data)
	{
		Destroy(BrickBreakerGame.gameObject);
	}

	/// <summary>
	/// Always reports _prize (set once a round starts) and _wonGame to the spin wheel manager, even
	/// when the player quits before playing.
	/// </summary>
	public void OnDestroy()
	{
		foreach (var boxCollider2D in _spinWheelColliders)
		{
			boxCollider2D.enabled = true;
		}

		SpinWheelManager.Instance.MinigameEnded(_prize, _wonGame);
	}

	/// <summary>
	/// Balls are frozen by making their bodies kinematic after saving their velocities. The
	/// stopwatch is paused only during play.
	/// </summary>
	private void PauseBalls()
	{
		foreach (var ball in BallsInPlay)
		{
			_ballDirections.Add(ball.gameObject.GetComponent<Rigidbody2D>().velocity);
			ball.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
		}
		if (_isPlaying)
		{
			PauseWatch();
		}
	}

	/// <summary>
	/// Reads the saved velocities by position in the list, so BallsInPlay must not change between
	/// pause and resume. The list is cleared afterwards for the next pause.
	/// </summary>
	private void RestartBalls(string data)
	{
		var index = 0;

		foreach (var ball in BallsInPlay)
		{
			ball.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
			ball.GetComponent<Rigidbody2D>().velocity = _ballDirections[index];
			index++;
		}

		_ballDirections.Clear();

		if (_isPlaying)
		{
			StartWatch();
		}
	}

	/// <summary>
	/// Launches the first ball and unlocks paddle movement. BallsInPlay must not be empty when this
	/// is called.
	/// </summary>
	public void ButtonClick()
	{
		PaddleDragZone.SetActive(true);
		FadeSwitchButtonPress();
		BallsInPlay[0].gameObject.GetComponent<Ball2D>().LaunchBallTest();
		ClonePaddle.GetComponent<Paddle2D>().SetCanMoveTrue();
	}

	#region Stopwatch Methods

	private void StartWatch()
	{
		_stopwatch.Start();
	}
	private void PauseWatch()
	{
		_stopwatch.Stop();
	}
	/// <summary>
	/// Stops the watch and returns the elapsed time, or zero when no stopwatch exists. Calling it
	/// again returns the same value.
	/// </summary>
	private TimeSpan EndWatch()
	{
		if (_stopwatch == null)
			return new TimeSpan(0);

		_stopwatch.Stop();
		return _stopwatch.Elapsed;
	}

	#endregion

	private void SpinnerStart()
	{
		Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
	}

	/// <summary>
	/// Started through ThreadNinja's StartCoroutineAsync, so the sleep does not stall rendering.
	/// JumpToUnity moves the rest back onto Unity's main thread before any objects are created.
	/// </summary>
	private IEnumerator CheckPrizeDelay(int msDelay)
	{
		System.Threading.Thread.Sleep(msDelay);
		yield return Ninja.JumpToUnity;

		// Creates a spinner only if the end-game reply has not arrived yet and no spinner exists.
		if (_shouldShowPrizeSpinner && _imageSpinner == null && SpinnerCenter != null)
		{
			_imageSpinner = (SpinnerRotation)Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation)));
			_imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
			_imageSpinner.transform.localScale = new Vector3(1, 1, 1);
			_imageSpinner.transform.localPosition = new Vector3(0, 0, 0);
			yield return Ninja.JumpBack;
		}
	}

	private void DestroySpinner(SpinnerRotation spinner)
	{
		if (spinner != null)
		{
			Destroy(spinner.gameObject);
			spinner = null;
		}
	}
}
