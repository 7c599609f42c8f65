using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 13, 14, 16: the slide puzzle and Brick Tapper from the Spin Center, the slot machine from the main menu.
	public class MiniGameTests
	{
		// Opens the Spin Center from the top bar and taps the option with that title.
		private static void TapSpinOption(string title)
		{
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToSpinCenter();
			var center = ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter);
			SpinOptionsScrollerItem option = null;
			// The options arrive from the server, so the lookup is repeated until one with that
			// exact title shows up.
			Game.Until(() => (option = center.GetComponentsInChildren<SpinOptionsScrollerItem>().FirstOrDefault(o => o.EarnType.text == title)) != null, title + " is offered");
			option.ClickMe(null);
		}

		// ---- job 13: the slide puzzle ----

		private static BoardPiece[] StartPuzzle()
		{
			TapSpinOption("PLAY PUZZLE");
			// The 3x3 button becomes usable once the puzzle's picture has loaded; starting before
			// then is not tried.
			Game.Until(() => SlideGameManager.Instance != null && SlideGameManager.Instance.Level3x3Button.interactable, "the puzzle opens with its picture");
			var game = SlideGameManager.Instance;
			game.StartButtonPressed(1);
			// Any piece running marks the end of the shuffle; the wait allows 90 seconds instead
			// of the usual 60.
			Game.Until(() => game.GetComponentsInChildren<BoardPiece>().Any(p => p.IsRunning), "the board is shuffled", 90);
			return game.GetComponentsInChildren<BoardPiece>();
		}

		// The pieces to tap to slide the 3x3 board to the layout (the home of the piece at each place), without passing
		// through the solved board: a breadth-first search over the gap's moves.
		private static List<BoardPiece> Solution(BoardPiece[] pieces, params int[] layout)
		{
			// Places and homes are both numbered X*3+Y, so for example GoalX 2, GoalY 1 is 7; a
			// board is an array from place to the home of the piece standing there.
			Func<BoardPiece, int> home = p => p.GoalX * 3 + p.GoalY;
			// Reads the board as a base-9 number, one digit per place, so each layout has its own
			// key; the solved board 0..8 is the key of 0,1,2,...,8.
			Func<int[], long> key = b => b.Aggregate(0L, (k, v) => k * 9 + v);
			var start = new int[9];
			foreach (var p in pieces) start[p.CurrentX * 3 + p.CurrentY] = home(p);
			// The hidden piece's home stands for the gap on every board.
			int gap = home(pieces.Single(p => p.Hidden));
			// With no layout given, the goal is the solved board.
			long goal = key(layout.Length == 0 ? Enumerable.Range(0, 9).ToArray() : layout), solved = key(Enumerable.Range(0, 9).ToArray());
			var from = new Dictionary<long, long> { { key(start), -1 } };
			var moved = new Dictionary<long, int>();
			var queue = new Queue<int[]>(new[] { start });
			// Breadth-first, so the path found has the fewest taps; a layout that cannot be
			// reached empties the queue and Dequeue throws InvalidOperationException.
			while (!from.ContainsKey(goal))
			{
				var board = queue.Dequeue();
				int g = Array.IndexOf(board, gap);
				// Moving by 3 changes X by one; moving by 1 changes Y, allowed only while g % 3
				// shows the gap is not at that edge, so the gap never wraps to the next row.
				foreach (var n in new[] { g - 3, g + 3, g % 3 > 0 ? g - 1 : -1, g % 3 < 2 ? g + 1 : -1 }.Where(n => n >= 0 && n < 9))
				{
					var next = (int[])board.Clone();
					next[g] = board[n];
					next[n] = gap;
					// A board already seen is skipped, and so is the solved board unless it is the
					// goal, since passing through it would win the game before the last tap.
					if (from.ContainsKey(key(next)) || (key(next) == solved && goal != solved)) continue;
					// from links each board to the one before it, with -1 for the start; moved
					// keeps the home of the piece that slid into the gap.
					from[key(next)] = key(board);
					moved[key(next)] = board[n];
					queue.Enqueue(next);
				}
			}
			var taps = new List<BoardPiece>();
			// Walks back from the goal to the start, putting each tap in front; if the start
			// already is the goal the list stays empty.
			for (var k = goal; from[k] != -1; k = from[k])
				taps.Insert(0, pieces.Single(p => home(p) == moved[k]));
			return taps;
		}

		// Taps the piece (BoardPiece.OnPointerDown) until it slides: a tap while a slide is animating is ignored.
		private static void Slide(BoardPiece piece)
		{
			int x = piece.CurrentX, y = piece.CurrentY;
			// The piece is tapped again on each check until its place changes, as a tap made
			// during a running slide does nothing.
			Game.Until(() => { piece.OnPointerDown(null); return piece.CurrentX != x || piece.CurrentY != y; }, "the piece slides");
		}

		[Fact]
		public void PuzzleSolvedByItsMovesPaysItsSpinAndListsThePlayer()
		{
			Launch.Serve(SolvePuzzle);
		}

		private static void SolvePuzzle(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			int spins = Player.Instance.Spins, plays = Player.Instance.Puzzles;
			var pieces = StartPuzzle();
			// Starting the puzzle uses one of the player's puzzle plays.
			Assert.Equal(plays - 1, Player.Instance.Puzzles);
			Assert.True(pieces.Count(p => !p.InPlace()) >= 6, "the shuffle leaves at least NumsPieceWrong pieces out of place");
			foreach (var piece in Solution(pieces))
				Slide(piece);
			var game = SlideGameManager.Instance;
			Game.Until(() => game.AwardAmount.text != string.Empty, "the reward is shown");
			Assert.Equal("+1", game.AwardAmount.text);
			Assert.Equal(spins + 1, Player.Instance.Spins);
			Assert.Equal(Game.Account(server).Spins, Player.Instance.Spins);
			// The leaderboard returned after the win must list this player first.
			Assert.Equal(Player.Instance.UserID, game.leadersBoard[0].userId);
			game.SponsorButtonHit();
			Assert.Equal(server.Data.Minigames[0].SponsorLink, EngineLoop.OpenedUrls.Last());
			// Opening the sponsor link is logged to the server in the background, so the click
			// count is waited for.
			Game.Until(() => server.Data.Minigames[0].SponsorClicks == 1, "the sponsor click is logged");
		}

		[Fact]
		public void PuzzleIsWonOnlyByTheLastMoveAndSlowerThanItsThresholdPaysCoins()
		{
			Launch.Serve(SolvePuzzleSlowly);
		}

		private static void SolvePuzzleSlowly(GameServer server, string folder)
		{
			// A threshold of 1 makes any solve count as slow, which pays coins instead of a spin.
			lock (server.Sync) server.Data.Minigames[0].Levels[0].Threshold = 1;
			Game.StartAsGuest(folder, server.Port);
			int spins = Player.Instance.Spins, coins = Player.Instance.Coins;
			var pieces = StartPuzzle();
			var gap = pieces.Single(p => p.Hidden);
			// A piece more than one step from the gap, counted along X plus Y, cannot slide; the
			// tap and 30 frames must leave it where it was.
			var away = pieces.First(p => Math.Abs(p.CurrentX - gap.CurrentX) + Math.Abs(p.CurrentY - gap.CurrentY) > 1);
			int x = away.CurrentX, y = away.CurrentY;
			away.OnPointerDown(null);
			Game.Frames(30);
			Assert.Equal(new[] { x, y }, new[] { away.CurrentX, away.CurrentY });
			// the top rows home and the bottom row reading gap, 6, 7: not won until its last two slides
			foreach (var piece in Solution(pieces, 0, 1, 2, 3, 4, 5, 8, 6, 7))
				Slide(piece);
			EngineLoop.Run(1f);
			var game = SlideGameManager.Instance;
			// No leaderboard yet: the board is not won while the last two pieces are out of place.
			Assert.Null(game.leadersBoard);
			// Home (2,0) is 6 and home (2,1) is 7; sliding 6 and then 7 left turns the bottom row
			// from gap, 6, 7 into 6, 7, gap, the solved board.
			Slide(pieces.Single(p => p.GoalX == 2 && p.GoalY == 0));
			Slide(pieces.Single(p => p.GoalX == 2 && p.GoalY == 1));
			Game.Until(() => game.AwardAmount.text != string.Empty, "the reward is shown");
			Assert.Equal("+25", game.AwardAmount.text);
			Assert.True(game.CoinAwardIcon.activeSelf);
			Assert.Equal(coins + 25, Player.Instance.Coins);
			Assert.Equal(spins, Player.Instance.Spins);
			Assert.Equal(Game.Account(server).Coins, Player.Instance.Coins);
		}

		[Fact]
		public void PuzzlePlayedAgainFromTheLeaderboardIsShuffledAgainByItsLevelsMoves()
		{
			Launch.Serve(data =>
			{
				// Two shuffle moves, with no rule on how many pieces must be out of place, so the
				// new board should be exactly two slides from solved.
				data.Minigames[0].Levels[0].NumOfShuffles = 2;
				data.Minigames[0].Levels[0].NumsPieceWrong = 0;
			}, PlayPuzzleAgain);
		}

		private static void PlayPuzzleAgain(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			// The same pieces array is used after the replay, so the new board is read through
			// these piece objects.
			var pieces = StartPuzzle();
			foreach (var piece in Solution(pieces))
				Slide(piece);
			var game = SlideGameManager.Instance;
			// _canGo is taken as the sign that the reward step is over.
			Game.Until(() => game._canGo, "the reward is shown");
			game.ClosePressed();
			Game.Until(() => game.LeaderBoardGroup.blocksRaycasts, "the leaderboard shows");
			game.RespawnBoard();
			Game.Until(() => game.BoardGroup.alpha == 1f, "the count-down ends and the board shows again");
			// The frames let the new shuffle finish before the board is read.
			Game.Frames(60);
			// Solution gives the fewest taps, so 2 shows the two shuffle moves did not undo each
			// other.
			Assert.Equal(2, Solution(pieces).Count);
		}

		// ---- job 14: Brick Tapper ----

		// Opens the game, picks 3 lives or 1 and launches the ball; the first paddle frame starts the game on the server.
		private static GameManager2D StartBrickTapper(bool threeLives)
		{
			// The count before the game, to tell when the server has taken one play.
			int plays = Player.Instance.BrickTappers;
			TapSpinOption("PLAY BRICK TAPPER");
			Game.Until(() => GameManager2D.Instance != null, "Brick Tapper opens");
			var game = GameManager2D.Instance;
			Game.Frames(1);
			game.StartButton(threeLives);
			game.ButtonClick();
			Game.Until(() => Player.Instance.BrickTappers == plays - 1, "the game starts on the server");
			return game;
		}

		private static Collision2D Ball(GameManager2D game)
		{
			// A collision that carries the first ball's collider, as the bricks' handler receives
			// it.
			return new Collision2D(game.BallsInPlay[0].GetComponent<Collider2D>());
		}

		// A ball hit (the brick's collision handler) and the end of its animation (the animation event).
		private static void Hit(Bricks2D brick, Collision2D ball)
		{
			// SendMessage calls the brick's handler by name, as a physics contact would;
			// StopAnimating stands for the animation event at the end of the hit effect.
			brick.SendMessage("OnCollisionEnter2D", ball);
			brick.StopAnimating();
		}

		[Fact]
		public void BrickTapperClearedPaysItsSpinAndLosingTheLastBallPaysCoins()
		{
			Launch.Serve(PlayBrickTapper);
		}

		private static void PlayBrickTapper(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			int spins = Player.Instance.Spins, coins = Player.Instance.Coins;
			var game = StartBrickTapper(true);
			// a finger on the drag zone takes the paddle its way, as far as the canvas's edge (the stand-in's camera puts
			// the canvas's middle at screen x 0)
			Input.mousePosition = Vector3.zero;
			Game.Frames(30);
			var paddle = game.ClonePaddle.transform;
			var zone = game.PaddleDragZone.GetComponent<PaddleDragZone>();
			// Dragging to x 100 must move the paddle to between 50 and 100; dragging to x 5000
			// must keep it within half the screen's width, the canvas's edge.
			zone.OnBeginDrag(null);
			Input.mousePosition = new Vector3(100, 0);
			zone.OnDrag(null);
			Assert.InRange(paddle.localPosition.x, 50f, 100f);
			Input.mousePosition = new Vector3(5000, 0);
			zone.OnDrag(null);
			Assert.InRange(paddle.localPosition.x, 100f, Screen.width / 2f);
			var ball = game.BallsInPlay[0];
			// After launching, the ball moves up and is a child of the game canvas.
			Assert.True(ball.GetComponent<Rigidbody2D>().velocity.y > 0);
			Assert.Equal(game.GameCanvas.transform, ball.transform.parent);
			var bricks = game.GameCanvas.GetComponentsInChildren<Bricks2D>();
			Assert.Equal(game.MaxBricks, bricks.Length);
			foreach (var brick in bricks)
				do Hit(brick, Ball(game)); while (brick.Health > 0);
			Game.Until(() => game.LeaderBoardResults != null, "the leaderboard arrives");
			// Clearing every brick pays one spin, counted the same on the server.
			Assert.Equal("+1", game.AwardAmount.text);
			Assert.Equal(spins + 1, Player.Instance.Spins);
			Assert.Equal(Game.Account(server).Spins, Player.Instance.Spins);
			Assert.Equal(Player.Instance.UserID, game.LeaderBoardResults[0].userId);
			game.LikeOnFacebookButton();
			Assert.Equal(server.Data.Minigames[1].SponsorLink, EngineLoop.OpenedUrls.Last());
			// The like is logged to the server in the background, so its count is waited for.
			Game.Until(() => server.Data.Minigames[1].Shares == 1, "the like is logged");
			game.OkayButton();
			Game.Frames(2);

			game = StartBrickTapper(false);
			// The ball's velocity before the quit question; answering no must leave it exactly the
			// same.
			var velocity = game.BallsInPlay[0].GetComponent<Rigidbody2D>().velocity;
			game.ClosePressed();
			var quit = ModalManager.Instance.GetReferenceToModal(ModalTypes.YesNoModal);
			Assert.Equal(new[] { "ARE YOU SURE?", "Do you want to quit the game?" }, new[] { "Title", "Subtitle" }.Select(f => quit.transform.Find(f).GetComponent<UnityEngine.UI.Text>().text));
			quit.NegativeButtonPressed();
			Assert.Equal(velocity, game.BallsInPlay[0].GetComponent<Rigidbody2D>().velocity);
			// The one life is lost when the only ball enters the death zone, which ends the game
			// and pays 20 coins; the spin from the first game still stands.
			game.GameCanvas.GetComponentInChildren<DeathZone2D>().SendMessage("OnTriggerEnter2D", game.BallsInPlay[0].GetComponent<Collider2D>());
			Game.Until(() => game.LeaderBoardResults != null, "the leaderboard arrives");
			Assert.Equal("+20", game.AwardAmount.text);
			Assert.Equal(coins + 20, Player.Instance.Coins);
			Assert.Equal(Game.Account(server).Coins, Player.Instance.Coins);
			Assert.Equal(spins + 1, Player.Instance.Spins);
			game.OkayButton();
			Game.Frames(2);

			// quitting ends the game once: its leaderboard is built once
			game = StartBrickTapper(false);
			// After quitting with yes and the leaderboard arriving, one more second must add
			// exactly one leaderboard build.
			int built = game.Scroller.countInitialized;
			game.ClosePressed();
			ModalManager.Instance.GetReferenceToModal(ModalTypes.YesNoModal).PositiveButtonPressed();
			Game.Until(() => game.LeaderBoardResults != null, "the leaderboard arrives");
			EngineLoop.Run(1f);
			Assert.Equal(built + 1, game.Scroller.countInitialized);
		}

		[Fact]
		public void BrickLooksByItsHealthBandAndBreaksOnlyWhenEmpty()
		{
			Launch.Serve(HitBricks);
		}

		private static void HitBricks(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var game = StartBrickTapper(false);
			var bricks = game.GameCanvas.GetComponentsInChildren<Bricks2D>();
			Func<Bricks2D, string> look = b => b.GetComponent<UnityEngine.UI.Image>().sprite.name;
			// The test expects each hit to take 4 health: yellow goes 12, 8, 4 and breaks at 0,
			// showing blue and then green, while green breaks on its first hit.
			var yellow = bricks.First(b => b.Health == 12);
			var blue = bricks.First(b => b.Health == 8);
			var green = bricks.First(b => b.Health == 4);
			Assert.Equal(new[] { "BrickYellow", "BrickBlue", "BrickGreen" }, new[] { look(yellow), look(blue), look(green) });
			Hit(yellow, Ball(game));
			Assert.Equal("BrickBlue", look(yellow));
			Hit(yellow, Ball(game));
			Hit(blue, Ball(game));
			Assert.Equal(new[] { "BrickGreen", "BrickGreen" }, new[] { look(yellow), look(blue) });
			// At 4 health the yellow brick still collides; it breaks only on the hit that empties
			// it.
			Assert.True(yellow.GetComponent<BoxCollider2D>().enabled);
			Hit(yellow, Ball(game));
			Hit(green, Ball(game));
			Game.Frames(1);
			// The broken bricks are gone after one frame; the blue brick, hit once, stays.
			Assert.True(yellow == null && green == null && blue != null);
			// the yellow brick's token, caught by the paddle, adds two balls
			var token = game.GameCanvas.GetComponentsInChildren<Transform>().Single(t => t.name.StartsWith("BoostBall")).gameObject;
			game.ClonePaddle.SendMessage("OnTriggerEnter2D", token.GetComponent<Collider2D>());
			// The paddle catching the token leaves three balls in play and lights the first boost
			// icon.
			Assert.Equal(3, game.BallsInPlay.Count);
			Assert.Equal(1f, game.BoostIcons[0].GetComponent<CanvasGroup>().alpha);
			Game.Frames(1);
			Assert.True(token == null);
			// The game goes on: no leaderboard has been asked for.
			Assert.Null(game.LeaderBoardResults);
		}

		// ---- job 16: the slot machine ----

		// The server's draws, in its order (reel by reel, top to bottom), each a symbol when every weight is 1.
		private sealed class Draws : System.Random
		{
			private readonly Queue<int> _symbols;
			public Draws(int[][] reels) { _symbols = new Queue<int>(reels.SelectMany(r => r)); }
			/// <summary>
			/// Each call hands out the next queued symbol and ignores maxValue, so the server draws
			/// exactly the given reels.
			/// </summary>
			public override int Next(int maxValue) { return _symbols.Dequeue(); }
		}

		// Pulls the handle with the server set to draw these reels; runs until the reels stop and the win is counted.
		private static void Spin(GameServer server, SlotMachine machine, int[][] reels)
		{
			lock (server.Sync)
			{
				// Eight equal weights, so each draw is the symbol itself.
				server.Data.SlotMachine.SymbolWeights = Enumerable.Repeat(1, 8).ToList();
				server.Random = new Draws(reels);
			}
			machine.pullHandle();
			Game.Until(() => machine.IsSpinningReels, "the reels spin");
			Game.Until(() => !machine.IsSpinningReels, "the reels stop");
			Game.Frames(90);
			// For each reel, the images are ordered from top to bottom, the first is skipped and
			// the next three are taken as the visible rows, each turned back into its symbol by
			// its sprite's place in slotReelSprites.
			var shown = machine.ReelsController.GetComponentsInChildren<SlotMachineReel>().Select(reel =>
				reel.GetComponentsInChildren<UnityEngine.UI.Image>().OrderByDescending(i => i.transform.position.y).Skip(1).Take(3)
					.Select(i => Array.IndexOf(machine.ReelsController.slotReelSprites, i.sprite)).ToArray());
			Assert.Equal(reels, shown.ToArray());
		}

		[Fact]
		public void SlotMachineSpinsOnlyWhenTheBetIsCoveredAndPaysTheServersLines()
		{
			Launch.Serve(PlaySlots);
		}

		private static void PlaySlots(GameServer server, string folder)
		{
			lock (server.Sync) server.Data.Settings.First(s => s.name == "starting_coins").value = JsonValue.Create(150); // 250 with the welcome message
			Game.StartAsGuest(folder, server.Port);
			GameObject.Find("TopBar").GetComponent<AvatarController>().avatarTapped();
			Game.Frames(1);
			GameObject.FindWithTag("menu").GetComponent<MainMenu>().changeScene("SlotMachine");
			var machine = GameObject.FindWithTag("Modals").GetComponentInChildren<SlotMachine>();
			Game.Frames(2);
			Assert.Equal("250", machine.GetComponentInChildren<Assets.Code.Counter>().Text.text);
			// The line payouts shown must be the server's coins_linepays setting split at commas.
			lock (server.Sync) Assert.Equal(server.Data.Settings.First(s => s.name == "coins_linepays").value.ToString().Split(','), machine.coinPayouts.Select(t => t.text));
			int jackpot;
			lock (server.Sync) jackpot = server.Data.SlotMachine.JackpotAmount;

			// After two clicks the bet is more than the 250 coins, so the pull is refused on the
			// client: no spin, the bet shown in red, no coins spent.
			machine.BetClicked();
			machine.BetClicked();
			machine.pullHandle();
			Game.Frames(60);
			Assert.False(machine.IsSpinningReels);
			Assert.Equal(Color.red, machine.TxtBetAmount.color);
			Assert.Equal(250, Player.Instance.Coins);
			Assert.Equal(250, Game.Account(server).Coins);

			// a bet the server refuses (the coins spent meanwhile on another device): the reels stop and the bet comes back
			machine.BetClicked();
			var account = Game.Account(server);
			lock (server.Sync) account.Coins = 50;
			machine.pullHandle();
			Game.Until(() => machine.IsSpinningReels, "the reels spin");
			Game.Until(() => !machine.IsSpinningReels, "the reels stop");
			Assert.Equal(250, Player.Instance.Coins);
			// The account is set back so that the next spins are accepted.
			lock (server.Sync) account.Coins = 250;

			// bells on the middle line from the left: 3 in a row pay 400 per 100 bet
			Spin(server, machine, new[] { new[] { 0, 4, 2 }, new[] { 1, 4, 3 }, new[] { 2, 4, 0 }, new[] { 3, 0, 5 }, new[] { 5, 1, 1 } });
			Assert.Equal("400 COINS!", machine.ReelsController.WinAmountText.text);
			Assert.Equal(550, Player.Instance.Coins);
			Assert.True(machine.PayLines[0].activeSelf && !machine.PayLines[1].activeSelf);

			// five almeria on the middle line: the jackpot as the server pays it, whatever the bet
			machine.BetClicked();
			// The two accepted spins, with bets of 100 and 200, are expected to add 10 and 20 to
			// the server's jackpot; the refused bet adds nothing.
			jackpot += 10 + 20;
			Spin(server, machine, new[] { new[] { 0, 6, 5 }, new[] { 1, 6, 7 }, new[] { 2, 6, 0 }, new[] { 3, 6, 1 }, new[] { 4, 6, 2 } });
			Assert.Equal(UtilityFunctions.AddCommas(jackpot) + " COINS!", machine.ReelsController.WinAmountText.text);
			Assert.Equal(550 - 200 + jackpot, Player.Instance.Coins);
			Assert.Equal(Game.Account(server).Coins, Player.Instance.Coins);
			// The server records the jackpot winner under the player's display name.
			lock (server.Sync) Assert.Equal(Player.Instance.DisplayName, server.Data.SlotMachine.Winners.Last().display_name);
		}
	}
}
