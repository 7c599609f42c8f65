// The prefabs the game loads by path that hold more than the one script it loads them as: what the project's prefab
// assets would hold, built as blank prefab assets (EngineLoop.CreatePrefab) that Resources.Load then gives
// (EngineLoop.Prefabs). Only what the game's code reaches is named: the page scripts the code does not ask for, and the
// lists (an AvatarScroller repeating an item prefab); every other field is wired blank, as for any placeholder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Code;
using Assets.Code.Modals;
using Assets.Code.Scroller;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Prefabs
	{
		public static void Register()
		{
			// the menu: MainMenu.Menu is the menu's own root, which closing it destroys
			var menu = Prefab("Prefabs/MainMenu", typeof(MainMenu));
			menu.GetComponent<MainMenu>().Menu = menu;
			Prefab("Prefabs/MyAccount", typeof(MyAccount));
			// the recent winners: the list (its rows of virtual prizes, then of tap-offs, milestones and jackpots) and its
			// menu; the menu lists sit three levels below their page, where their items look for it
			var recent = Prefab("Prefabs/RecentPrizes", typeof(RecentPrizePage));
			List(recent, "List", Item(typeof(RecentPrizeScrollerItem)), true, Item(typeof(RecenVirtualPrizeScrollerItem)), Item(typeof(RecentPrizeScrollerItem)));
			List(recent, "Menu/Panel/List", Item(typeof(RecentPrizeMenuScrollerItem)), true);
			var leaders = Prefab("Prefabs/TopTappers", typeof(TopTapperPage));
			leaders.GetComponent<TopTapperPage>().RowPrefab = Item(typeof(LeaderboardPanel)).GetComponent<LeaderboardPanel>();
			List(leaders, "Menu/Panel/List", Item(typeof(LeaderboardMenuScrollerItem)), true);
			List(Prefab("Prefabs/Messages", typeof(MessagesPage)), "List", Item(typeof(MessageScrollerItem)), true);
			List(Prefab("Prefabs/MyInvites", typeof(MyInvitesPage)), "List", Item(typeof(InvitesScrollerItem)), true);
			List(Prefab("Prefabs/PrivateGames", typeof(PrivateGamePage)), "List", Item(typeof(PrivateGamesScrollerItem)), true);
			List(Prefab("Prefabs/Modals/CoinCenter"), "List", Item(typeof(CoinScrollerItem)), true);
			// the store: boosts, avatars and merchandise
			var store = Prefab("Prefabs/Modals/AvatarBoostModal", typeof(BoostModal)).GetComponent<BoostModal>();
			store.Boosts = List(store.gameObject, "Boosts", Item(typeof(BoostScrollerItem)), true).gameObject;
			store.Avatars = List(store.gameObject, "Avatars", Item(typeof(AvatarScrollerItem)), true).gameObject;
			store.Merchandise = List(store.gameObject, "Merchandise", Item(typeof(MerchandiseScrollerItem)), true).gameObject;
			// the prize details: a carousel of five panels (description and Buy Now, sponsor, top tappers, recent tappers,
			// winning tapper); the tapper panels list the tappers in a carousel of their own
			var info = Item(typeof(PrizeDetailsInfoScrollerItem));
			var panels = info.GetComponent<PrizeDetailsInfoScrollerItem>().PrefabsToUse = Enumerable.Range(0, 5).Select(i => Item(typeof(PrizeDetailsPrefab))).ToList();
			List(panels[2], "Tappers", Item(typeof(PrizeTopTapperScrollerItem)), false);
			List(panels[3], "Tappers", Item(typeof(RecentTapperScrollerItem)), false);
			List(Prefab("Prefabs/Modals/PrizeDescription"), "Panels", info, false);
			// the raffle's details: a carousel of pages, each filling one of five detail panels (no prize's Buy Now on them)
			var raffle = Item(typeof(RaffleDetailsinfoScrollerItem));
			raffle.GetComponent<RaffleDetailsinfoScrollerItem>().PrefabsToUse = Enumerable.Range(0, 5).Select(i => Item(typeof(PrizeDetailsPrefab))).ToList();
			foreach (var panel in raffle.GetComponent<RaffleDetailsinfoScrollerItem>().PrefabsToUse)
				panel.GetComponent<PrizeDetailsPrefab>().BuyNowButton = Unset<Button>();
			List(Prefab("Prefabs/Modals/RaffleDetails"), "Details", raffle, false);
			// the Raffle Center's ticket bar, which counts the player's tickets there
			Part<RaffleFillbarController>(Prefab("Prefabs/Modals/RaffleCenter", typeof(RaffleCenter)), "TicketBar").IsRaffleCenter = true;
			// the invite code's page (opened from the menu, MainMenu.changeScene)
			Prefab("Prefabs/ShareInviteCodeModal", typeof(ShareInviteCodeModal));
			// the Spin Center: the wheel (found by its tag), its 16 slices each showing an icon and a number, and the cover
			// over it while a spin's result is awaited, hidden until then; the strip of ways to earn spins, as wide as the
			// screen with room for all six; the bonus spin's animation, played when it opens with the bonus due
			var spinCenter = Prefab("Prefabs/Modals/SpinCenter", typeof(SpinCenter));
			var center = spinCenter.GetComponent<SpinCenter>();
			var wheel = Part<SpinWheel>(spinCenter, "SpinWheel");
			wheel.gameObject.tag = "SpinWheel";
			for (var i = 0; i < wheel.slices.Length; i++)
			{
				wheel.slices[i] = wheel.transform.Find("TheWheel/Slice" + i).gameObject;
				Part<Image>(wheel.slices[i], "Icon");
				Part<Image>(wheel.slices[i], "Number");
			}
			wheel.TheWheel = wheel.transform.Find("TheWheel").gameObject;
			wheel.Blocker = wheel.transform.Find("Blocker").gameObject;
			wheel.Blocker.SetActive(false);
			var option = Item(typeof(SpinOptionsScrollerItem));
			((RectTransform)option.transform).sizeDelta = new Vector2(Screen.width / 6f, 300);
			center.optionsScroller = List(spinCenter, "Options", option, false);
			center.Options = center.optionsScroller.gameObject;
			((RectTransform)center.Options.transform).sizeDelta = new Vector2(Screen.width, 300);
			Part<BonusAnimationControllerScript>(spinCenter, "BonusAnimation");
			List(Prefab("Prefabs/Modals/SharePrize"), "Scroller", Item(typeof(ShareImageScrollerItem)), false);
			MiniGames();
		}

		// The slide puzzle, the Brick Tapper and the slot machine page (opened from the menu, MainMenu.changeScene).
		private static void MiniGames()
		{
			// SlidePuzzle on the root, the board (SlideGameManager, parent of the pieces) under it; the count-down waits inactive
			var puzzle = Prefab("Prefabs/MiniGames/SlidingPuzzle", typeof(SlidePuzzle));
			puzzle.tag = "Minigame";
			var board = puzzle.GetComponent<SlidePuzzle>().game = Part<SlideGameManager>(puzzle, "Board");
			board.puzzle = puzzle.GetComponent<SlidePuzzle>();
			board.CountDownText = Part<CountDown>(puzzle, "CountDown");
			board.CountDownText.gameObject.SetActive(false);
			board.scroller = Leaderboard(puzzle);
			var piece = Prefab("Prefabs/BoardPiece", typeof(BoardPiece));
			piece.GetComponent<BoardPiece>().Rect = (RectTransform)piece.transform;

			// the Brick Tapper: the game canvas as large as the screen, with the death zone below the paddle and the drag
			// zone that moves the paddle, shown once the ball is launched; the token icons (double ball, fast ball, auto fire)
			// each with its timer fill as child 1; the paddle (ball as child 0, the text it pops up, the ball a double ball
			// adds), the bricks and the double-ball token a yellow brick drops are prefabs
			var breakout = Prefab("Prefabs/MiniGames/BrickBreakerGame", typeof(BreakoutGame), typeof(GameManager2D));
			breakout.tag = "Minigame";
			var game = breakout.GetComponent<GameManager2D>();
			game.BrickBreakerGame = breakout;
			game.GameCanvas = breakout.transform.Find("GameCanvas").gameObject;
			((RectTransform)game.GameCanvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
			Part<DeathZone2D>(game.GameCanvas, "DeathZone").gameObject.AddComponent<BoxCollider2D>();
			game.PaddleDragZone = Part<PaddleDragZone>(game.GameCanvas, "PaddleDragZone").gameObject;
			game.PaddleDragZone.SetActive(false);
			game.BoostIcons = Enumerable.Range(0, 3).Select(i => breakout.transform.Find("BoostIcon" + i).gameObject).ToArray();
			foreach (var icon in game.BoostIcons)
			{
				icon.transform.Find("Icon");
				icon.transform.Find("Fill");
			}
			game.Scroller = Leaderboard(breakout);
			var paddle = game.Paddle = EngineLoop.CreatePrefab("Paddle", typeof(Paddle2D));
			paddle.tag = "Paddle";
			((RectTransform)paddle.transform).sizeDelta = new Vector2(200, 40);
			Ball(Part<Ball2D>(paddle, "Ball").gameObject);
			var paddleScript = paddle.GetComponent<Paddle2D>();
			paddleScript.Ball = Ball(EngineLoop.CreatePrefab("Ball", typeof(Ball2D)));
			paddleScript.ActionText = EngineLoop.CreatePrefab("ActionText");
			Part<Text>(paddleScript.ActionText, "Text");
			paddleScript.Bullet = EngineLoop.CreatePrefab("Bullet", typeof(Bullet));
			paddleScript.Bullet.tag = "Bullet";
			game.BoostBall = EngineLoop.CreatePrefab("BoostBall", typeof(Collider2D));
			game.BoostBall.tag = "Double";
			// three rows of ten: yellow (12 health, drops a token), blue (8), green (4); MaxBricks is the count
			var bricks = game.BricksPrefab = EngineLoop.CreatePrefab("Bricks");
			var sprites = new[] { "BrickYellow", "BrickBlue", "BrickGreen" }.Select(Blank).ToArray();
			for (var i = 0; i < 30; i++)
			{
				var brick = Part<Bricks2D>(bricks, "Brick" + i);
				brick.gameObject.AddComponent<BoxCollider2D>();
				brick.Health = 12 - i / 10 * 4;
				typeof(Bricks2D).GetField("BrickSprites", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(brick, sprites);
			}
			game.MaxBricks = 30;

			// the slot machine: the coin counter; the pay lines, the pay table and the win banner hidden until shown;
			// five reels under their controller
			var slots = Prefab("Prefabs/SlotMachine", typeof(SlotMachine));
			var machine = slots.GetComponent<SlotMachine>();
			Part<Counter>(slots, "Coins");
			machine.PayLineGroup = Hidden(slots, "PayLines");
			for (var i = 0; i < machine.PayLines.Length; i++)
			{
				machine.PayLines[i] = Part<Image>(machine.PayLineGroup.gameObject, "PayLine" + (i + 1)).gameObject;
				machine.PayLines[i].SetActive(false);
			}
			machine.PayTable = Hidden(slots, "PayTable");
			var reels = machine.ReelsController = Part<SlotMachineReels>(slots, "Reels");
			reels.RewardInformationGroup = Hidden(slots, "Reward");
			reels.SlotImagePrefab = EngineLoop.CreatePrefab("SlotImage");
			for (var i = 0; i < 5; i++) Part<SlotMachineReel>(reels.gameObject, "Reel" + i);
		}

		private static GameObject Ball(GameObject ball)
		{
			ball.AddComponent<Rigidbody2D>();
			ball.AddComponent<Collider2D>();
			ball.tag = "Ball";
			return ball;
		}

		private static CanvasGroup Hidden(GameObject parent, string name)
		{
			var group = Part<CanvasGroup>(parent, name);
			group.alpha = 0f;
			return group;
		}

		// A mini-game's daily leaderboard: a list of leaderboard rows.
		private static AvatarScroller Leaderboard(GameObject prefab)
		{
			var list = List(prefab, "Leaderboard", Item(typeof(LeaderboardScrollerItem)), false);
			list.IsVertical = true;
			return list;
		}

		private static Sprite Blank(string name)
		{
			var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		private static T Part<T>(GameObject parent, string name) where T : Component
		{
			return parent.transform.Find(name).gameObject.AddComponent<T>();
		}

		private static GameObject Prefab(string path, params Type[] scripts)
		{
			return EngineLoop.Prefabs[path] = EngineLoop.CreatePrefab(Path.GetFileName(path), scripts);
		}

		private static GameObject Item(Type script)
		{
			return EngineLoop.CreatePrefab(script.Name, script);
		}

		// A reference the prefab leaves unset: null to the game, as Unity's unset reference is, and left so by the wiring.
		private static T Unset<T>() where T : Component
		{
			var unset = EngineLoop.CreatePrefab("Unset").AddComponent<T>();
			UnityEngine.Object.DestroyImmediate(unset);
			return unset;
		}

		// A list at the path in the prefab repeating the item prefab (the others are picked by the items,
		// ScrollerItem.GetIndexOfPrefabAt): a vertical list 15 items high, else a carousel (the scroller's defaults).
		private static AvatarScroller List(GameObject prefab, string path, GameObject item, bool vertical, params GameObject[] others)
		{
			var list = prefab.transform.Find(path).gameObject.AddComponent<AvatarScroller>();
			list.StartingPrefabToUse = list.OverrideStartPrefab = item;
			list.PossiblePrefabsToUse = others.ToList();
			if (vertical)
			{
				list.IsVertical = true;
				list.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 1500f);
				list.IsInfinit = list.StartFromCenter = list.ShouldSnapToCenter = false;
			}
			return list;
		}
	}
}
