/*
 * Runs one sliding-tile puzzle round in Unity. It takes a minigame description and loads its
 * background image, then lets the player pick a 3x3 or 4x4 level, cuts the image into pieces,
 * shuffles them and times the solve, and finally reports the result to the server and shows
 * rewards and a leaderboard. Control passes through a chain of callbacks: a server reply builds
 * the board, fade completions start the countdown and board fade-in, each shuffle tween's
 * completion triggers the next shuffle move, and a winning move leads through delayed coroutines
 * to End and the reward screen. The board lives in _board, indexed by row then column, with
 * _hideX/_hideY tracking the one hidden cell. Flags such as _isAnimating, _isRunning, _isStarted
 * and _leaderboard gate input and decide what the close button does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using Assets;
using Assets.Code.Managers;
using SimpleJSON;
using System.Threading;
using ThreadNinja;

public class SlideGameManager : MonoBehaviour
{
    private bool _isRunning;
    /// <summary>
    /// True from a successful start reply until the round ends; ClosePressed uses it to ask before
    /// quitting, and RespawnBoard only acts while it is false.
    /// </summary>
    private bool _isStarted;
    /// <summary>
    /// Set while a move tween or a peek fade runs; TryToSwitch ignores taps while it is true.
    /// </summary>
    private bool _isAnimating;
    private bool _wonGame;
    /// <summary>
    /// Starts true, so OnDestroy reports true unless SpawnEndItems has run and found the time at or
    /// above the goal.
    /// </summary>
    private bool _wonSpins = true;
    private bool _isShowBoard;
    /// <summary>
    /// Blocks a second start request while one is pending; StartGameReturn clears it only on
    /// failure.
    /// </summary>
    public bool _hitStart;
    /// <summary>
    /// True while the end-game reward panel is up, which makes the close button advance instead of
    /// quitting.
    /// </summary>
    public bool _leaderboard;
    /// <summary>
    /// Set once the end-game panel has finished fading in, so Next cannot start its fade twice.
    /// </summary>
    public bool _canGo;
    public bool _swtichedText;
    /// <summary>
    /// MinValue lets the first sponsor tap pass the 10-second check in SponsorButtonHit.
    /// </summary>
    private DateTime sponsorTimePressed = DateTime.MinValue;

    public Text TimerText;
    public Text SposorStartText;
    public Text SponsorEndText;
    public Text EndButtonText;
    public Text WonText;
    public Text LeaderboardTitle;
    public Text LeaderboardTime;
    public Text Spins3x3;
    public Text Spins4x4;
    public Text BarText;
    public Text CoinWinText;
    public Text PlayerScore;
    public Text PlayerName;
    public Text PlayerRank;
    public Text LoseText;
    public Text CongradulationsText;
    public Text AwardAmount;

    public GameObject CoinAwardIcon;
    public GameObject SpinAwardIcon;
    public CanvasGroup StartGroup;
    public CanvasGroup BoardGroup;
    public CanvasGroup EndGameGroup;
    public CanvasGroup StartTextGroup;
    public CanvasGroup Board;
    public CanvasGroup LeaderBoardGroup;
    public CanvasGroup BarTextGroup;
    public CanvasGroup CoinWinTextGroup;
    public CanvasGroup TimerBar;

    public Texture2D GameImage;
    public Image Background;
    public Image RewardBar;
    public Image RewardBarBackground;
    public Image Overlay3x3;
    public Image Overlay4x4;
    public Image Background3x3;
    public Image Background4x4;
    public Image PeekBackground;
    public Image PlayerAvatar;

    public Button Level3x3Button;
    public Button Level4x4Button;
    public Button EndButton;

    public CountDown CountDownText;
    private int UserGameId;
    /// <summary>
    /// Seconds within which the faster reward applies; read from the chosen level's Threshold.
    /// </summary>
    private int _goalTime = 5;
    /// <summary>
    /// Number of random hidden-cell moves the shuffle makes.
    /// </summary>
    private int _shuffle = 1;
    /// <summary>
    /// Minimum count of out-of-place pieces the shuffle must leave before play starts.
    /// </summary>
    private int _amountNeedWrong = 1;
    private int _size = 3;
    private int _level = 1;
    /// <summary>
    /// Shuffle moves done so far, counted up by ShufflePieces and compared with _shuffle in
    /// RunShuffle.
    /// </summary>
    private int _shuffledAmount;
    /// <summary>
    /// Row and column of the hidden piece; they start at the bottom-right cell and follow every
    /// shuffle move.
    /// </summary>
    private int _hideX;
    private int _hideY;
    public Dictionary<int, LeaderBoard> leadersBoard;
    public SlidePuzzle puzzle;
    public static SlideGameManager Instance;
    public AvatarScroller scroller;

    private SpinnerRotation imageSpinner;
    private bool ShouldShowBackgroundSpinner;
    private bool ShouldShowLeaderboardSpinner;
    
    public GameObject SpinnerCenter;
    public GameObject LeaderboardSpinnerCenter;
    public GameObject XButton;
    public GameObject Spinwheel;
    
    private BoardPiece[,] _board;
    private LastMove _lastMove = LastMove.none;
    private Minigame _minigame;
    private CountUpTimer _countTimer;
    /// <summary>
    /// Direction the hidden cell moved last: up and down mean its row went down or up by one, left
    /// and right mean its column did. RunShuffle uses it to forbid an immediate undo.
    /// </summary>
    private enum LastMove
    {
        left, right, up, down, none
    }

    /// <summary>
    /// Keeps the end-game and leaderboard panels invisible and click-through until a round
    /// finishes.
    /// </summary>
    public void Start()
    {
        Instance = this;
        EndGameGroup.alpha = 0;
        EndGameGroup.blocksRaycasts = false;
        LeaderBoardGroup.alpha = 0;
        LeaderBoardGroup.blocksRaycasts = false;

        GlobalOptimizations.Instance.OptimizationUpdate();
    }

    /// <summary>
    /// Once the timer passes the goal time, the timer bar is faded, spun and shrunk away a single
    /// time; _swtichedText keeps this from restarting on later frames.
    /// </summary>
    public void Update()
    {
        if (_isRunning)
        {
            _countTimer.Update();
            TimerText.text = _countTimer.getTime();
            FillBar();

            if (!_swtichedText && _countTimer.GetSeconds() > _goalTime)
            {
                _swtichedText = true;
                StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(TimerBar, 1, 0, .95f, FinishTextFadeOut));
                iTween.RotateBy(TimerBar.gameObject, iTween.Hash(
                    "amount", new Vector3(0, 0, -2.5f),
                    "time", .75f,
                    "easetype", iTween.EaseType.easeInQuart,
                    "ignoretimescale", true
                    ));
                iTween.ScaleTo(TimerBar.gameObject, iTween.Hash(
                    "scale", new Vector3(0, 0, 0),
                    "time", .75f,
                    "easetype", iTween.EaseType.easeInBack,
                    "ignoretimescale", true
                    ));
            }
        }
    }
    
    /// <summary>
    /// Tells the spin wheel how the round went whenever this object goes away, including quitting
    /// before any play.
    /// </summary>
    public void OnDestroy()
    {
        Assets.Code.Managers.SpinWheelManager.Instance.MinigameEnded(_wonGame, _wonSpins);
    }

    /// <summary>
    /// The close button does one of three things: it advances the end-game panel, asks for
    /// confirmation during a round (Yes leads to GiveUp), or closes the puzzle at once when no
    /// round has started.
    /// </summary>
    public void ClosePressed()
    {
        if (_leaderboard)
        {
            Next();
        }
        else if (_isStarted)
        {
            Modal modal = ModalManager.Instance.InstanceModal(ModalTypes.YesNoModal, "Do you want to quit the game?", "Subtitle");
            modal.SetText("ARE YOU SURE?", "Title");
            modal.PositiveCallback = GiveUp;
        }
        else
        {
            DonePlaying();
        }
    }

    /// <summary>
    /// Builds the size-by-size grid of pieces, each showing one square of GameImage, then starts
    /// the timer and the start sequence.
    /// </summary>
    public void SetBoard()
    {
        var color = _minigame.GetLevel(_level).PieceInfo;
        _board = new BoardPiece[_size, _size];
        // Leaves a 10% margin on the left and right, uses equal square tiles and centres the grid
        // vertically. Example: a 1000x1000 image at size 3 gives spacer 100, tile 800/3 ≈ 266.7, a
        // vertical margin of 100, and a first y of 1000 − 100 − 266.7 ≈ 633.3.
        var spacer = GameImage.width *.1f;
        float size = (GameImage.width - 2 * spacer) / _size;
        float height = GameImage.height - size * _size;
        height /= 2;

        // Texture y counts from the bottom, so row 0 starts at the top of the grid and y drops by
        // one tile for each row.
        float y = GameImage.height - height - size;
        float yOrig = y;
        float x = spacer;

        float scale = 1.0f / _size;
        int count = 1;
        // The outer index i is the row and j the column; every piece gets a running number from 1
        // in row-major order.
        for (int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                BoardPiece piece = Instantiate(Resources.Load("Prefabs/BoardPiece", typeof(BoardPiece))) as BoardPiece;
                piece.transform.SetParent(transform, false);
                piece.transform.localScale = new Vector3(1, 1, 1);
                _board[i, j] = piece;
                _board[i, j].SetStartItems(i, j, this, false, count++);
                _board[i, j].Image.sprite = ImageManager.Instance.CreateSpriteFromTexture(GameImage, x, y, size, size);
                x += size;

                // Anchors place each piece in its own 1/size slice of the parent. For size 3, the
                // piece at i=0, j=1 spans x 1/3–2/3 and y 2/3–1.
                float left = scale * j;
                float right = scale * (j + 1);
                float top = 1 - scale * i;
                float down = 1 - scale * (i + 1);

                _board[i, j].Rect.anchorMax = new Vector2(right, top);
                _board[i, j].Rect.anchorMin = new Vector2(left, down);
                
                _board[i, j].SetShadow(color);


            }
            x = spacer;
            y -= size;
        }
        SetTimer();
        StartGame();
    }

    /// <summary>
    /// Fills the sponsor texts and colours and locks both level buttons until ReturnImage has a
    /// background texture.
    /// </summary>
    public void SetMinigame(Minigame minigame)
    {
        _minigame = minigame;
        Level3x3Button.interactable = false;
        Level4x4Button.interactable = false;
        SposorStartText.text = _minigame.StartString;
        SponsorEndText.text = _minigame.EndString;

        // The sponsor button is removed if either the link or its label is empty.
        if(_minigame.SponsorLink == string.Empty || _minigame.SponsorLinkText == string.Empty)
        {
            Destroy(EndButton.gameObject);
        }
        else
        {
            EndButtonText.text = _minigame.SponsorLinkText;
        }

        RewardBar.color = _minigame.FillBarColor;
        RewardBarBackground.color = _minigame.FillBarBackground;
        PeekBackground.color = _minigame.FillBarBackground;
        string url = _minigame.GetAsset("background");
        if (url != string.Empty)
        {
            ImageManager.Instance.GetOnlineImageOrFile(url, url.Split('/').Last(), ReturnImage, _minigame.ID, true, false, true);
            ShouldShowBackgroundSpinner = true;
            // The spinner check runs about 500 ms later, so a background that loads quickly never
            // shows a spinner.
            Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
        }
        Spins3x3.text = string.Format("WIN {0}", UtilityFunctions.PluralCheck(_minigame.GetLevel(1).SpinsRewaredBelow, "SPIN", "S", true));
        Spins4x4.text = string.Format("Win {0}", UtilityFunctions.PluralCheck(_minigame.GetLevel(2).SpinsRewaredBelow, "SPIN", "S", true));
    }

    /// <summary>
    /// Image-load callback. A missing texture or a reply for another minigame makes it request the
    /// background again; only a matching texture unlocks the level buttons and shows the image.
    /// </summary>
    public void ReturnImage(Sprite sprite, int id, Texture2D texture)
    {
        if(texture == null || id != _minigame.ID)
        {
            string url = _minigame.GetAsset("background");
            if (url != string.Empty)
            {
                // Clears the image manager's list of failed URLs before asking again.
                ImageManager.Instance.BadURLS.Clear();
                ImageManager.Instance.GetOnlineImageOrFile(url, url.Split('/').Last(), ReturnImage, _minigame.ID, true, false, true);
            }
            return;
        } 

        ShouldShowBackgroundSpinner = false;
        DestroySpinner(imageSpinner);

        Level3x3Button.interactable = true;
        Level4x4Button.interactable = true;

        Overlay3x3.enabled = false;
        Overlay4x4.enabled = false;

        SetImage(texture);
    }

    public void SetImage(Texture2D gameImage)
    {
        GameImage = gameImage;
        Background.sprite = ImageManager.Instance.CreateSpriteFromTexture(GameImage, 0, 0, GameImage.width, GameImage.height);
    }

    /// <summary>
    /// Reads the chosen level's settings and asks the server to start a game. Level 1 gives a 3x3
    /// grid and any other id gives 4x4. The board is built only when StartGameReturn gets a success
    /// reply.
    /// </summary>
    public void StartButtonPressed(int levelID)
    {
        if (_hitStart)
        {
            return;
        }
        _level = levelID;
        _size = _level == 1 ? 3 : 4;
        _hitStart = true;
        var level = _minigame.GetLevel(_level);
        _shuffle = level.NumOfShuffles;
        _amountNeedWrong = level.NumsPieceWrong;
        _goalTime = (int)level.Threshold;

        Assets.APIManager apiInstance = Assets.APIManager.Instance;
        APIManager.URLs reqURL = APIManager.URLs.MinigameStartEvent;
        APIManager.ReturnFunction returnFunction = StartGameReturn;
        List<object> parems = new List<object>();
        parems.Add(_minigame.ID);
        parems.Add(level.LevelId);
        // A fresh GUID is sent with each start request.
        parems.Add(Guid.NewGuid().ToString());
        StartCoroutine(apiInstance.MakeAPICall(reqURL, returnFunction, parems));
    }

    /// <summary>
    /// Opens the sponsor link and logs the tap, at most once every 10 seconds by UTC time.
    /// </summary>
    public void SponsorButtonHit()
    {
        if(System.DateTime.UtcNow < sponsorTimePressed.AddSeconds(10))
        {
            return;
        }
        sponsorTimePressed = System.DateTime.UtcNow;
        Application.OpenURL(_minigame.SponsorLink);
        Assets.APIManager apiInstance = Assets.APIManager.Instance;
        APIManager.URLs reqURL = APIManager.URLs.LogMinigameSponsorLink;
        List<object> parems = new List<object>();
        parems.Add(_minigame.ID);
        parems.Add(System.Guid.NewGuid());
        // Run on Main's coroutine host rather than this component, so the log request does not
        // depend on this object staying alive.
        Main.Instance.StartCoroutine(apiInstance.MakeAPICall(reqURL, null, parems));
    }

    /// <summary>
    /// On failure it shows the server message and clears _hitStart so the player can try again. On
    /// success it stores the game id and coin count, sets the reward text and builds the board.
    /// </summary>
    public void StartGameReturn(string data)
    {
        JSONNode node = JSON.Parse(data);
        bool success = UtilityFunctions.GetDataBool(node, "Success", false);

        if (!success)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, node["Message"], "Subtitle");
            _hitStart = false;
            return;
        }

        _isStarted = true;
        UserGameId = UtilityFunctions.GetDataInt(node, "UserGameId", 0);
        Player.Instance.Coins = UtilityFunctions.GetDataInt(node, "CurrentUserCoinCount", Player.Instance.Coins);
        // Puzzles is updated only when the string lookup for "Minigames" gives a non-null result.
        if (UtilityFunctions.GetDataString(node, "Minigames", false, string.Empty) != null)
        {
            Player.Instance.Puzzles = UtilityFunctions.GetDataInt(node, "Minigames", 0);
        }
        
        var level = _minigame.GetLevel(_level);
        int spins = level.SpinsRewaredBelow;
        string spinCount =  "SPIN";
        if(spins > 1)
        {
            spinCount += "S";
        }
        
        BarText.text = "FINISH TO EARN " + UtilityFunctions.PluralCheck(spins, "SPIN", "S", true);
        SetBoard();
    }

    /// <summary>
    /// Handles the end-game reply: removes the spinner and X button, updates coins and spins, and
    /// fills leadersBoard for the scroller.
    /// </summary>
    public void EndGameReturn(string data)
    {
        if (imageSpinner != null)
            DestroySpinner(imageSpinner);
        ShouldShowLeaderboardSpinner = false;
        XButton.SetActive(false);
        JSONNode node = JSON.Parse(data);
        bool success = UtilityFunctions.GetDataBool(node, "Success", false);

        if (!success)
        {
            ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, node["Message"], "Subtitle");
            
            return;
        }
        
        Player.Instance.Coins = UtilityFunctions.GetDataInt(node, "CoinsRemining", Player.Instance.Coins);
        Player.Instance.Spins = UtilityFunctions.GetDataInt(node, "SpinsRemaining", Player.Instance.Spins);
        
        // Keys run from 0 and ranks from 1 in the order the server lists the leaders.
        leadersBoard = new Dictionary<int, LeaderBoard>();
        int rank = 0;
        int index = 0;
        int count = 0;
        float total = _countTimer.GetSeconds();
        // The player's row is found by matching user id and score, both rounded to 4 decimals.
        // Example: a local 12.34567 s becomes 12.3457 and matches a listed 12.34571.
        double userTime = System.Math.Round(total, 4);
        if (node["CurrentLeaders"] != null)
        {
            JSONArray leaderArray = node["CurrentLeaders"].AsArray;
            if (leaderArray != null)
            {
                for (var i = 0; i < leaderArray.Count; i++)
                {
                    JSONNode leader = leaderArray[i];
                    LeaderBoard entry = new LeaderBoard();
                    entry.userId = UtilityFunctions.GetDataInt(leader, "UserId", 0);
                    entry.avatarid = UtilityFunctions.GetDataInt(leader, "UserAvatarId", 0);
                    entry.username = UtilityFunctions.GetDataString(leader, "UserDisplayName", false, "Empty");
                    entry.userScore = UtilityFunctions.GetDataFloat(leader, "UserScore", 0);
                    entry.rank = ++count;
                    double scoreTime = System.Math.Round(entry.userScore, 4);
                    if (entry.userId == Player.Instance.UserID && userTime == scoreTime)
                    {
                        rank = count;
                    }
                    leadersBoard.Add(index++, entry);
                }
            }
        }
        
        if (rank != 0)
        {
            PlayerRank.text = rank.ToString() + ".";
        }

        if (_level == 1)
        {
            LeaderboardTitle.text = "3x3 PUZZLE DAILY LEADERS";
        }
        else
        {
            LeaderboardTitle.text = "4x4 PUZZLE DAILY LEADERS";
        }
        
        // Pads the list with "Empty" rows (avatar -1, score -1) up to the configured leaderboard
        // length; if the server sent that many or more, none are added.
        for (int i = count; i < CurrencyManager.Instance.MiniGameLeaderboardCount; ++i)
        {
            LeaderBoard entry = new LeaderBoard();
            entry.userId = 0;
            entry.avatarid = -1;
            entry.username = "Empty";
            entry.userScore = -1;
            entry.rank = ++count;

            leadersBoard.Add(index++, entry);
        }

        scroller.SetupScroller();
        LeaderboardTime.text = string.Format("The leaderboard will reset in {0}.\nLeaders will receive TICKETS to the weekly RAFFLE.", UtilityFunctions.TimeTillMidnightAZ().Trim());
    }

    /// <summary>
    /// Hides the bottom-right piece as the empty slot and fades out the start screen over 2 s; the
    /// countdown begins after the fade.
    /// </summary>
    public void StartGame()
    {
        int size = _size - 1;
        _hideX = size;
        _hideY = size;

        _board[size, size].Hidden = true;

        _isShowBoard = true;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(StartGroup, 1.0f, 0.0f, 2.0f, DoneFaddingStartGroup));
        StartGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Shows the countdown and waits for its finish event before fading in the board.
    /// </summary>
    public void DoneFaddingStartGroup()
    {
        CountDownText.gameObject.SetActive(true);
        CountDownText.CountDownFinished += FadeBoardGroup;
    }

    /// <summary>
    /// Unsubscribes first so a later countdown, as after RespawnBoard, does not fire this twice.
    /// </summary>
    void FadeBoardGroup(string data)
    {
        CountDownText.CountDownFinished -= FadeBoardGroup;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(BoardGroup, 0.0f, 1.0f, 2.0f, DoneFadding));
    }

    /// <summary>
    /// Moves the hidden cell one step in a random allowed direction, never undoing the previous
    /// step. Each move's tween completion calls finishShuffle, which calls back here, so the
    /// shuffle runs as a callback chain until _shuffle moves are done. Then the board is checked
    /// for enough misplaced pieces, and play is enabled.
    /// </summary>
    void RunShuffle()
    {
        if (_shuffledAmount < _shuffle)
        {
            int size = this._size - 1;
            int allowedNum = 0;
            // Counts the allowed directions. Example on 3x3: hidden at (0,2) after an up move
            // allows only left, so allowedNum is 1.
            if (_hideX > 0 && _lastMove != LastMove.down) allowedNum++;
            if (_hideY > 0 && _lastMove != LastMove.right)  allowedNum++;
            if (_hideX < size && _lastMove != LastMove.up) allowedNum++;
            if (_hideY < size && _lastMove != LastMove.left)  allowedNum++;

            // Integer Random.Range excludes its upper bound, so num is 1 to allowedNum; the checks
            // below count allowed directions in the same order to find the num-th one.
            int num = UnityEngine.Random.Range(1, allowedNum + 1);
            int moveNum = 0;
            // A row change moves pieces vertically, so ShufflePieces gets false; a column change
            // passes true.
            if (_hideX > 0 && _lastMove != LastMove.down)
            {
                moveNum++;
                if (moveNum == num)
                {
                    ShufflePieces(_hideX, _hideY, _hideX - 1, _hideY, false);
                    --_hideX;
                    _lastMove = LastMove.up;
                    return;
                }
            }

            if (_hideY > 0 && _lastMove != LastMove.right)
            {
                moveNum++;
                if (moveNum == num)
                {
                    ShufflePieces(_hideX, _hideY, _hideX, _hideY - 1, true);
                    --_hideY;
                    _lastMove = LastMove.left;
                    return;
                }
            }

            if (_hideX < size && _lastMove != LastMove.up)
            {
                moveNum++;
                if (moveNum == num)
                {
                    ShufflePieces(_hideX, _hideY, _hideX + 1, _hideY, false);
                    ++_hideX;
                    _lastMove = LastMove.down;
                    return;
                }
            }

            if (_hideY < size && _lastMove != LastMove.left)
            {
                moveNum++;
                if (moveNum == num)
                {
                    ShufflePieces(_hideX, _hideY, _hideX, _hideY + 1, true);
                    ++_hideY;
                    _lastMove = LastMove.right;
                    return;
                }
            }
        }

        // If too few pieces are out of place, _shuffledAmount is set one below _shuffle so exactly
        // one more move runs and this check repeats after its tween.
        if (_amountNeedWrong <= _size * _size)
        {
            int count = 0;

            for (int i = 0; i < this._size; ++i)
            {
                for (int j = 0; j < this._size; ++j)
                {
                    if (!_board[i, j].InPlace()) ++count;
                }
            }
            if (count < _amountNeedWrong)
            {
                _shuffledAmount = _shuffle - 1;
                RunShuffle();
                return;
            }
        }

        // Pieces accept input only from here, after shuffling has settled.
        _isRunning = true;
        for (int i = 0; i < this._size; i++)
        {
            for (int j = 0; j < this._size; j++)
            {
                _board[i, j].IsRunning = true;
            }
        }
        DisplayCounts();
    }

    /// <summary>
    /// _isShowBoard makes only the board fade-in that follows a start or respawn begin a shuffle.
    /// </summary>
    void DoneFadding()
    {
        if (_isShowBoard)
        {
            RunShuffle();
            _isShowBoard = false;
        }
    }

    void DoneMoving()
    {
        _isAnimating = false;
    }

    void SetTimer()
    {
        _countTimer = new CountUpTimer();
        _countTimer.setTimer(0);
        TimerText.text = _countTimer.getTime();
        FillBar();
    }

    /// <summary>
    /// Fades the board out, waits about 1 s, and fades it back in so the player can see the image
    /// behind it; moves are blocked meanwhile through _isAnimating.
    /// </summary>
    public void Peek()
    {
        if (_isAnimating && _isStarted)
        {
            return;
        }
        _isAnimating = true;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(Board, 1, 0, 2f, DonePeakFadeOut));
    }

    /// <summary>
    /// The 1 s wait sleeps on a background thread, so the main thread keeps running.
    /// </summary>
    public void DonePeakFadeOut()
    {
        this.StartCoroutineAsync(WaitForPeek(1000));
    }

    public void DonePeakFadeIn()
    {
        _isAnimating = false;
    }

    /// <summary>
    /// Instant swap used by ResetBoard. It exchanges the two pieces' screen positions, their stored
    /// coordinates and their grid slots.
    /// </summary>
    void SwitchPieces(int placeX, int placeY, int newX, int newY)
    {
        Vector3 firstLocation = _board[placeX, placeY].Rect.localPosition;
        Vector3 secondLocation = _board[newX, newY].Rect.localPosition;

        _board[placeX, placeY].Rect.localPosition = secondLocation;
        _board[newX, newY].Rect.localPosition = firstLocation;

        _board[placeX, placeY].SetCurretPos(newX, newY);
        _board[newX, newY].SetCurretPos(placeX, placeY);

        BoardPiece tempPiece = _board[placeX, placeY];
        _board[placeX, placeY] = _board[newX, newY];
        _board[newX, newY] = tempPiece;
    }

    /// <summary>
    /// Animated player move along one axis: X true tweens horizontally (column change), false
    /// vertically (row change). Both tweens call DoneMoving, and the first to finish clears
    /// _isAnimating.
    /// </summary>
    void SwitchPieces(int placeX, int placeY, int newX, int newY, bool X, float time)
    {
        float delay = 0;
        Vector3 firstLocation = _board[placeX, placeY].Rect.localPosition;
        Vector3 secondLocation = _board[newX, newY].Rect.localPosition;
        _isAnimating = true;
        if (X)
        {
            iTween.MoveTo(_board[placeX, placeY].gameObject, iTween.Hash(
                "x", secondLocation.x,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "DoneMoving",
                "oncompletetarget", this.gameObject,
                "ignoretimescale", true
                ));

            iTween.MoveTo(_board[newX, newY].gameObject, iTween.Hash(
                "x", firstLocation.x,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "DoneMoving",
                "oncompletetarget", this.gameObject,
                "ignoretimescale", true
                ));
        }
        else
        {
            iTween.MoveTo(_board[placeX, placeY].gameObject, iTween.Hash(
                "y", secondLocation.y,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "DoneMoving",
                "oncompletetarget", this.gameObject,
                "ignoretimescale", true
                ));

            iTween.MoveTo(_board[newX, newY].gameObject, iTween.Hash(
                "y", firstLocation.y,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "DoneMoving",
                "oncompletetarget", this.gameObject,
                "ignoretimescale", true
                ));
        }
        // The grid and stored coordinates are swapped at once, before the tweens finish, so
        // CheckForWin sees the new layout straight away.
        _board[placeX, placeY].SetCurretPos(newX, newY);
        _board[newX, newY].SetCurretPos(placeX, placeY);

        BoardPiece tempPiece = _board[placeX, placeY];
        _board[placeX, placeY] = _board[newX, newY];
        _board[newX, newY] = tempPiece;
    }

    /// <summary>
    /// One shuffle step: the hidden piece jumps straight to its neighbour's spot, and the neighbour
    /// tweens into the hidden piece's old spot.
    /// </summary>
    void ShufflePieces(int placeX, int placeY, int newX, int newY, bool x)
    {
        _shuffledAmount++;
        float time = 0.00000001f;
        float delay = 0f;
       
        // Tween time grows with the move count: moves 1–5 take 0.001 s each step (move 3 = 0.003
        // s), moves 6–9 take 0.003 s each step (move 8 = 0.024 s), and later moves take 0.07 s.
        if (_shuffledAmount < 6)
        {
            time = .001f * _shuffledAmount;
        }
        else if (_shuffledAmount < 10)
        {
            time = .003f * _shuffledAmount;
        }
        else
        {
            time = .07f;
        }

        Vector3 firstLocation = _board[placeX, placeY].Rect.localPosition;
        Vector3 secondLocation = _board[newX, newY].Rect.localPosition;
        // Passes the moving piece and its target position to finishShuffle under keys 0 and 1.
        Hashtable table = new Hashtable();
        table.Add(0, _board[newX, newY]);
        table.Add(1, firstLocation);

        if (x)
        {
            _board[placeX, placeY].transform.localPosition = secondLocation;

            iTween.MoveTo(_board[newX, newY].gameObject, iTween.Hash(
                "x", firstLocation.x,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "finishShuffle",
                "oncompletetarget", this.gameObject,
                "oncompleteparams", table,
                "ignoretimescale", true
                ));
        }
        else
        {
            _board[placeX, placeY].transform.localPosition = secondLocation;

            iTween.MoveTo(_board[newX, newY].gameObject, iTween.Hash(
                "y", firstLocation.y,
                "islocal", true,
                "delay", delay,
                "time", time,
                "oncomplete", "finishShuffle",
                "oncompletetarget", this.gameObject,
                "oncompleteparams", table,
                "ignoretimescale", true
                ));
        }
        _board[placeX, placeY].SetCurretPos(newX, newY);
        _board[newX, newY].SetCurretPos(placeX, placeY);

        BoardPiece tempPiece = _board[placeX, placeY];
        _board[placeX, placeY] = _board[newX, newY];
        _board[newX, newY] = tempPiece;
    }

    /// <summary>
    /// Snaps the tweened piece exactly onto its target, then runs the next shuffle step.
    /// </summary>
    public void finishShuffle(Hashtable parameters)
    {
        (parameters[0] as BoardPiece).transform.localPosition = (Vector3)parameters[1];
        RunShuffle();
    }

    /// <summary>
    /// Moves the tapped piece at row x, column y into an adjacent hidden cell, checking above,
    /// below, left and right in that order. The win check runs even when no move happened.
    /// </summary>
    public void TryToSwitch(int x, int y)
    {
        if(!_isAnimating && _isRunning)
        {
            if(x-1 >= 0 && _board[x - 1, y].Hidden)
            {
                SwitchPieces(x, y, x - 1, y, false, .25f);
            }
            else if (x + 1 < _size && _board[x + 1, y].Hidden)
            {
                SwitchPieces(x, y, x + 1, y, false, .25f);
            }
            else if (y - 1 >= 0 && _board[x, y - 1].Hidden)
            {
                SwitchPieces(x, y, x, y - 1, true, .25f);
            }
            else if (y + 1 < _size && _board[x, y + 1].Hidden)
            {
                SwitchPieces(x, y, x, y + 1, true, .25f);
            }
            CheckForWin();
        }
    }

    /// <summary>
    /// The round is won when every piece, the hidden one included, is at its goal; End follows
    /// after about 250 ms.
    /// </summary>
    void CheckForWin()
    {
        for(int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                if (!_board[i, j].InPlace())
                {
                    return;
                }
            }
        }
        _wonGame = true;
        this.StartCoroutineAsync(CheckForWinDelay(250));
    }

    /// <summary>
    /// Stops input, reveals the hidden piece only after a win, and sends the result. A loss or
    /// give-up sends a time of 0, shown as "-". The board fade and reward screen follow through
    /// delayed coroutines.
    /// </summary>
    void End()
    {
        // _isStarted is cleared here only if the round was running; SpawnEndItems clears it in all
        // cases.
        if (_isRunning)
        {
            _isStarted = false;
        }
        _isRunning = false;
        for (int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                _board[i, j].IsRunning = false;
                if(_board[i, j].Hidden)
                {
                    _board[i, j].Hidden = !_wonGame;
                }
            }
        }
        float totalTime = _countTimer.GetSeconds();
        if (!_wonGame)
        {
            totalTime = 0;
        }
        
        ImageManager.Instance.GetAvatar(Player.Instance.GetAvatar(), SpriteReturn);
        PlayerName.text = Player.Instance.DisplayName;
        PlayerRank.text = string.Empty;
        if (totalTime == 0)
        {
            PlayerScore.text = "-";
        }
        else
        {
            PlayerScore.text = UtilityFunctions.GetTime(totalTime);
        }
        ShouldShowLeaderboardSpinner = true;

        Assets.APIManager apiInstance = Assets.APIManager.Instance;
        APIManager.URLs reqURL = APIManager.URLs.EndMinigameEvent;
        APIManager.ReturnFunction returnFunction = EndGameReturn;
        List<object> parems = new List<object>();
        parems.Add(UserGameId);
        parems.Add(totalTime);
        StartCoroutine(apiInstance.MakeAPICall(reqURL, returnFunction, parems));

        // The fade-out starts about 500 ms later whether or not the server has replied.
        this.StartCoroutineAsync(CheckForFadeDelay(500));
    }

    public void DonePlaying()
    {
        Destroy(puzzle.gameObject);
    }

    /// <summary>
    /// Yes-callback of the quit dialog; it ends the round as a loss.
    /// </summary>
    public void GiveUp(string data)
    {
        _wonGame = false;
        End();
    }

    public void ExitGame(string data)
    {
        Destroy(puzzle.gameObject);
    }

    /// <summary>
    /// Replays the same level from the leaderboard. It resets the timer, the shuffle state and the
    /// countdown, puts every piece back in solved order and hides the bottom-right piece again.
    /// Fading out the leaderboard then reruns the countdown, board fade and shuffle.
    /// </summary>
    public void RespawnBoard()
    {
        if (!_isStarted)
        {
            SetTimer();
            _isShowBoard = true;
            _isStarted = true;
            _shuffledAmount = 0;
            _lastMove = LastMove.none;
            CountDownText.ResetCount();
            int size = _size - 1;
            ResetBoard();
            _hideX = size;
            _hideY = size;

            _board[size, size].Hidden = true;

            StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(LeaderBoardGroup, 1, 0, 2.0f, DoneFaddingStartGroup));
            LeaderBoardGroup.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Walks cells in row-major order and pulls each cell's goal piece into it, so cells already
    /// visited stay solved.
    /// </summary>
    void ResetBoard()
    {
        for (int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                if (!_board[i, j].InPlace())
                {
                    FindPiece(i, j);
                }
                _board[i, j].IsRunning = true;
            }
        }
    }

    /// <summary>
    /// Finds the piece whose goal is (iPlace, jPlace) and swaps it instantly into that cell.
    /// </summary>
    private void FindPiece(int iPlace, int jPlace)
    {
        for (int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                if(_board[i, j].GoalX == iPlace && _board[i, j].GoalY == jPlace)
                {
                    SwitchPieces(iPlace, jPlace, i, j);
                }
            }
        }
    }

    public void BoardFadedOut()
    {
        // Waits about 500 ms, then builds the reward panel.
        this.StartCoroutineAsync(SpawnEndItems(500));
    }

    public void DoneLeaderboard()
    {
        _canGo = true;
    }

    /// <summary>
    /// Leaderboard button and close action while the end-game panel is up. It may schedule the
    /// leaderboard spinner and, once the panel has fully shown, fades it out and the leaderboard
    /// in.
    /// </summary>
    public void Next()
    {
        if (ShouldShowLeaderboardSpinner)
        {
            Main.Instance.StartCoroutineAsync(CheckPrizeDelay(500));
        }
        if (_canGo)
        {
            _canGo = false;
            StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(EndGameGroup, 1, 0, 2.0f, DoneFadeOutLeaderboardGroup));
        }
    }

    /// <summary>
    /// Sets the spinner flag after the swap begins, so a spinner appears only through a later Next
    /// call.
    /// </summary>
    public void DoneFadeOutLeaderboardGroup()
    {
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(LeaderBoardGroup, 0, 1, 2.0f, DoneFadingInEndGroup));
        ShouldShowLeaderboardSpinner = true;
    }

    /// <summary>
    /// Makes the leaderboard panel take input instead of the end-game panel, and the close button
    /// stops acting as Next.
    /// </summary>
    public void DoneFadingInEndGroup()
    {
        EndGameGroup.blocksRaycasts = false;
        LeaderBoardGroup.blocksRaycasts = true;
        _leaderboard = false;
    }

    public void DisplayCounts()
    {
        for (int i = 0; i < _size; i++)
        {
            for (int j = 0; j < _size; j++)
            {
                _board[i, j].ShowNumber();
            }
        }
    }

    /// <summary>
    /// Fills the reward bar with elapsed time divided by goal, clamped to 0–1. Example: a goal of
    /// 30 s at 12 s gives 0.4.
    /// </summary>
    public void FillBar()
    {
        float goal = _goalTime;
        float amountFilled = _countTimer.GetSeconds() / goal;
        if(amountFilled < 0)
        {
            amountFilled = 0;
        }
        else if (amountFilled > 1)
        {
            amountFilled = 1;
        }
        RewardBar.fillAmount = amountFilled;
    }

    /// <summary>
    /// Runs after the timer bar fades out and shows the slower-finish coin reward instead.
    /// </summary>
    public void FinishTextFadeOut()
    {
        int coins = _minigame.GetLevel(_level).CoinsRewardAbove;
        CoinWinText.text = "FINISH TO EARN " + UtilityFunctions.PluralCheck(coins, "COIN", "S", true);
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(CoinWinTextGroup, .1f, 1, 1f, null));
    }

    void DestroySpinner(SpinnerRotation spinner)
    {
        if(spinner != null)
        {
            Destroy(spinner.gameObject);
            // Only the parameter is cleared; imageSpinner keeps pointing at the destroyed object,
            // which Unity's null check then treats as null, so CheckPrizeDelay can create a new
            // spinner.
            spinner = null;
        }
    }

    /// <summary>
    /// Avatar callback; the sprite is used only if the reply is for the player's current avatar and
    /// the image still exists.
    /// </summary>
    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        if (sprite != null && id == Player.Instance.GetAvatar() && PlayerAvatar != null)
        {
            PlayerAvatar.sprite = sprite;
        }
    }

    /// <summary>
    /// Each delay coroutine below is started with StartCoroutineAsync. It sleeps on a background
    /// thread, then JumpToUnity moves back to the main thread before touching Unity objects.
    /// </summary>
    IEnumerator CheckForWinDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        End();

    }

    IEnumerator CheckForFadeDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(BoardGroup, BoardGroup.alpha, 0.0f, 2.0f, BoardFadedOut));

    }

    /// <summary>
    /// Chooses the reward by time: under the goal gives the "below" coins and spins and marks
    /// _wonSpins, otherwise the "above" values. On a win, spins are shown if non-zero, else coins.
    /// A loss shows only the encouragement text.
    /// </summary>
    IEnumerator SpawnEndItems(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        Level level = _minigame.GetLevel(_level);
        int coins;
        int spins;

        if (_countTimer.GetSeconds() < _goalTime)
        {
            coins = level.CoinsRewardBelow;
            spins = level.SpinsRewaredBelow;
            _wonSpins = true;
        }
        else
        {
            coins = level.CoinsRewardAbove;
            spins = level.SpinsRewardAbove;
            _wonSpins = false;
        }

        string time = UtilityFunctions.ConvertSecondsToFriendlyString((int)_countTimer.GetSeconds());
        
        if(_wonGame)
        { 
            WonText.text = _minigame.SponsorName + "\nrewarded you with";
            if (spins != 0)
            {
                AwardAmount.text = "+" + spins.ToString();
                CoinAwardIcon.SetActive(false);
                SpinAwardIcon.SetActive(true);
            }
            else if (coins != 0)
            {
                AwardAmount.text = "+" + coins.ToString();
                CoinAwardIcon.SetActive(true);
                SpinAwardIcon.SetActive(false);
            }
        }
        else
        {
            AwardAmount.text = string.Empty;
            CongradulationsText.text = string.Empty;
            LoseText.text = "Don't let this game defeat you. It's always easier the next time around.";
        }
        
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(EndGameGroup, 0, 1, 2.0f, DoneLeaderboard));
        EndGameGroup.blocksRaycasts = true;
        _leaderboard = true;
        _isStarted = false;
    }

    IEnumerator FadeOutEndItems(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(LeaderBoardGroup, 1, 0, 2.0f, null));
        LeaderBoardGroup.blocksRaycasts = false;
    }

    IEnumerator WaitForPeek(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        StartCoroutine(UtilityFunctions.fadeAlphaOnGroup(Board, 0, 1, 2f, DonePeakFadeIn));
    }

    /// <summary>
    /// Creates a single spinner if a load is still pending. It goes under SpinnerCenter while the
    /// background image loads, otherwise under LeaderboardSpinnerCenter while the leaderboard reply
    /// is awaited. JumpBack returns to the background thread after creating it.
    /// </summary>
    IEnumerator CheckPrizeDelay(int msDelay)
    {
        Thread.Sleep(msDelay);
        yield return Ninja.JumpToUnity;
        if(ShouldShowBackgroundSpinner)
        {
            if(imageSpinner == null && SpinnerCenter != null)
            {
                imageSpinner = Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation))) as SpinnerRotation;
                imageSpinner.transform.SetParent(SpinnerCenter.transform, false);
                imageSpinner.transform.localScale = new Vector3(1, 1, 1);
                imageSpinner.transform.localPosition = new Vector3(0, 0, 0);
                yield return Ninja.JumpBack;
            }
        }
        else
        {
            if (ShouldShowLeaderboardSpinner && imageSpinner == null && SpinnerCenter != null)
            {
                imageSpinner = Instantiate(Resources.Load("Prefabs/Spinner", typeof(SpinnerRotation))) as SpinnerRotation;
                imageSpinner.transform.SetParent(LeaderboardSpinnerCenter.transform, false);
                imageSpinner.transform.localScale = new Vector3(1, 1, 1);
                imageSpinner.transform.localPosition = new Vector3(0, 0, 0);
                yield return Ninja.JumpBack;
            }
        }
    }
}
