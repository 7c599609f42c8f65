// The host's stand-in for the prefab assets of the Spin Center, its mini-games and the slot machine page: what each
// prefab that the game loads by path holds (children, tags, the values its inspector sets), filled into the placeholder
// Resources.Load makes for it. Nothing is drawn, so the art is blank; the sizes are the engine's default 100 x 100.
using System.Reflection;
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class MiniGamePrefabs
	{
		public static void Register()
		{
			EngineLoop.PrefabContents["Prefabs/Modals/SpinCenter"] = SpinCenter;
			EngineLoop.PrefabScripts["Prefabs/MiniGames/SlidingPuzzle"] = new[] { typeof(SlidePuzzle) };
			EngineLoop.PrefabContents["Prefabs/MiniGames/SlidingPuzzle"] = SlidingPuzzle;
			EngineLoop.PrefabScripts["Prefabs/BoardPiece"] = new[] { typeof(BoardPiece) };
			EngineLoop.PrefabContents["Prefabs/BoardPiece"] = prefab => prefab.GetComponent<BoardPiece>().Rect = (RectTransform)prefab.transform;
			EngineLoop.PrefabScripts["Prefabs/MiniGames/BrickBreakerGame"] = new[] { typeof(BreakoutGame), typeof(GameManager2D) };
			EngineLoop.PrefabContents["Prefabs/MiniGames/BrickBreakerGame"] = BrickBreakerGame;
			EngineLoop.PrefabScripts["Prefabs/SlotMachine"] = new[] { typeof(SlotMachine) };
			EngineLoop.PrefabContents["Prefabs/SlotMachine"] = SlotMachinePage;
		}

		// The wheel (tagged, as the brick tapper finds it) and the row of ways to earn spins, wide enough for all six.
		private static void SpinCenter(GameObject prefab)
		{
			Child(prefab, "SpinWheel", typeof(SpinWheel)).tag = "SpinWheel";
			var options = Child(prefab, "Options", typeof(AvatarScroller)).GetComponent<AvatarScroller>();
			((RectTransform)options.transform).sizeDelta = new Vector2(600f, 100f);
			options.StartingPrefabToUse = options.OverrideStartPrefab = Prefab<SpinOptionsScrollerItem>("Prefabs/SpinOptionsItem");
			var center = prefab.GetComponent<SpinCenter>();
			center.Options = options.gameObject;
			center.optionsScroller = options;
		}

		// SlidePuzzle on the root, the board (SlideGameManager, parent of the pieces) under it; the count-down waits inactive.
		private static void SlidingPuzzle(GameObject prefab)
		{
			prefab.tag = "Minigame";
			var game = Child(prefab, "Board", typeof(SlideGameManager)).GetComponent<SlideGameManager>();
			prefab.GetComponent<SlidePuzzle>().game = game;
			game.puzzle = prefab.GetComponent<SlidePuzzle>();
			var countDown = Child(prefab, "CountDown", typeof(CountDown));
			countDown.SetActive(false);
			game.CountDownText = countDown.GetComponent<CountDown>();
			game.scroller = Leaderboard(prefab);
		}

		// The game canvas with the death zone below the paddle; the paddle (ball as child 0) and the bricks are prefabs.
		private static void BrickBreakerGame(GameObject prefab)
		{
			prefab.tag = "Minigame";
			var game = prefab.GetComponent<GameManager2D>();
			game.BrickBreakerGame = prefab;
			game.GameCanvas = Child(prefab, "GameCanvas");
			Child(game.GameCanvas, "DeathZone", typeof(DeathZone2D), typeof(BoxCollider2D));
			// the token icons (double ball, fast ball, auto fire), each with its timer fill as child 1
			game.BoostIcons = new GameObject[3];
			for (var i = 0; i < 3; i++)
			{
				game.BoostIcons[i] = Child(prefab, "BoostIcon" + i);
				Child(game.BoostIcons[i], "Icon");
				Child(game.BoostIcons[i], "Fill");
			}
			game.Scroller = Leaderboard(prefab);

			var paddle = Prefab<Paddle2D>("Prefabs/MiniGames/Paddle");
			paddle.tag = "Paddle";
			Child(paddle, "Ball", typeof(Ball2D), typeof(Rigidbody2D), typeof(Collider2D)).tag = "Ball";
			paddle.GetComponent<Paddle2D>().Bullet = Prefab<Bullet>("Prefabs/MiniGames/Bullet");
			paddle.GetComponent<Paddle2D>().Bullet.tag = "Bullet";
			game.Paddle = paddle;

			// three rows of ten: yellow (12 health, drops a token), blue (8), green (4); MaxBricks is the count
			var bricks = (GameObject)Resources.Load("Prefabs/MiniGames/Bricks");
			var sprites = new[] { Blank("BrickYellow"), Blank("BrickBlue"), Blank("BrickGreen") };
			for (var i = 0; i < 30; i++)
			{
				var brick = Child(bricks, "Brick" + i, typeof(Bricks2D), typeof(BoxCollider2D)).GetComponent<Bricks2D>();
				brick.Health = 12 - i / 10 * 4;
				typeof(Bricks2D).GetField("BrickSprites", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(brick, sprites);
			}
			game.BricksPrefab = bricks;
			game.MaxBricks = 30;
		}

		// The coin counter; the pay lines, the pay table and the win banner hidden until shown; five reels under their controller.
		private static void SlotMachinePage(GameObject prefab)
		{
			var machine = prefab.GetComponent<SlotMachine>();
			Child(prefab, "Coins", typeof(Counter));
			machine.PayLineGroup = Hidden(prefab, "PayLines");
			for (var i = 0; i < machine.PayLines.Length; i++)
			{
				machine.PayLines[i] = Child(machine.PayLineGroup.gameObject, "PayLine" + (i + 1), typeof(Image));
				machine.PayLines[i].SetActive(false);
			}
			machine.PayTable = Hidden(prefab, "PayTable");
			var reels = Child(prefab, "Reels", typeof(SlotMachineReels)).GetComponent<SlotMachineReels>();
			reels.RewardInformationGroup = Hidden(prefab, "Reward");
			reels.SlotImagePrefab = (GameObject)Resources.Load("Prefabs/SlotImage");
			for (var i = 0; i < 5; i++)
				Child(reels.gameObject, "Reel" + i, typeof(SlotMachineReel));
			machine.ReelsController = reels;
		}

		private static CanvasGroup Hidden(GameObject parent, string name)
		{
			var group = Child(parent, name, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			group.alpha = 0f;
			return group;
		}

		// A mini-game's daily leaderboard: a scroller of leaderboard rows.
		private static AvatarScroller Leaderboard(GameObject prefab)
		{
			var scroller = Child(prefab, "Leaderboard", typeof(AvatarScroller)).GetComponent<AvatarScroller>();
			scroller.IsVertical = true;
			scroller.StartingPrefabToUse = scroller.OverrideStartPrefab = Prefab<LeaderboardScrollerItem>("Prefabs/LeaderboardItem");
			return scroller;
		}

		private static GameObject Prefab<T>(string path) where T : Component
		{
			return ((Component)Resources.Load(path, typeof(T))).gameObject;
		}

		private static GameObject Child(GameObject parent, string name, params System.Type[] components)
		{
			var child = parent.transform.Find(name).gameObject;
			foreach (var component in components)
				child.AddComponent(component);
			return child;
		}

		private static Sprite Blank(string name)
		{
			var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}
	}
}
