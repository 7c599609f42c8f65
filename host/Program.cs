// The start: does Unity's part and no more. It starts the game server stand-in on loopback, points the game's
// server setting at it, sets the engine's data folders, builds the main scene (the objects a Unity scene would hold)
// and runs frames until Application.Quit or the seconds given.
//   dotnet run --project host -- [seconds] [data folder]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Code;
using Assets.Code.Modals;
using Assets.Code.Scroller;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
			var folder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "almeria-" + Guid.NewGuid().ToString("N"));
			var server = new GameServer();
			server.Start(GameServer.FreePort());
			Console.WriteLine("Server stand-in on port " + server.Port + ", data folder " + folder);
			Start(folder, server.Port);
			EngineLoop.Run(seconds);
			server.Stop();
			return 0;
		}

		// Sets the folders and the server setting, then loads the main scene, as a launch of the app does.
		public static GameObject Start(string folder, int port)
		{
			var data = Path.Combine(folder, "Data");
			Copy(Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(data, "Resources"));
			File.WriteAllText(Path.Combine(data, "Resources", "TextFiles", "ServerAddress.txt"), "http://127.0.0.1:" + port + "/discovery");
			var persistent = Path.Combine(folder, "Persistent");
			var cache = Path.Combine(folder, "Cache");
			Directory.CreateDirectory(persistent);
			Directory.CreateDirectory(cache);
			EngineLoop.SetPaths(data, persistent, cache);
			EngineLoop.LevelLoader = level => BuildScene();
			// the scripts on the root of the page prefabs that Main and MainMenu load by path
			EngineLoop.PrefabScripts["Prefabs/MyAccount"] = new[] { typeof(MyAccount) };
			BuildPrefabs();
			return BuildScene();
		}

		// The page and modal prefabs that hold lists: an AvatarScroller repeating an item prefab. The menu scrollers
		// sit three levels below the page, where their items look for it.
		private static void BuildPrefabs()
		{
			// the recent winners: the list (its rows of virtual prizes, then of tap-offs, milestones and jackpots) and its menu
			var recent = Prefab("Prefabs/RecentPrizes", typeof(RecentPrizePage));
			List(recent, "List", Item(typeof(RecentPrizeScrollerItem)), Item(typeof(RecenVirtualPrizeScrollerItem)), Item(typeof(RecentPrizeScrollerItem)));
			List(recent, "Menu/Panel/List", Item(typeof(RecentPrizeMenuScrollerItem)));
			var leaders = Prefab("Prefabs/TopTappers", typeof(TopTapperPage));
			leaders.GetComponent<TopTapperPage>().RowPrefab = Item(typeof(LeaderboardPanel)).GetComponent<LeaderboardPanel>();
			List(leaders, "Menu/Panel/List", Item(typeof(LeaderboardMenuScrollerItem)));
			List(Prefab("Prefabs/Messages", typeof(MessagesPage)), "List", Item(typeof(MessageScrollerItem)));
			List(Prefab("Prefabs/MyInvites", typeof(MyInvitesPage)), "List", Item(typeof(InvitesScrollerItem)));
			List(Prefab("Prefabs/PrivateGames", typeof(PrivateGamePage)), "List", Item(typeof(PrivateGamesScrollerItem)));
			List(Prefab("Prefabs/Modals/CoinCenter"), "List", Item(typeof(CoinScrollerItem)));
			var store = Prefab("Prefabs/Modals/AvatarBoostModal", typeof(BoostModal)).GetComponent<BoostModal>();
			store.Boosts = List(store.gameObject, "Boosts", Item(typeof(BoostScrollerItem))).gameObject;
			store.Avatars = List(store.gameObject, "Avatars", Item(typeof(AvatarScrollerItem))).gameObject;
			store.Merchandise = List(store.gameObject, "Merchandise", Item(typeof(MerchandiseScrollerItem))).gameObject;
			// the raffle's details: a carousel of pages, each filling one of five detail panels (no prize's Buy Now on them)
			var raffle = Item(typeof(RaffleDetailsinfoScrollerItem));
			raffle.GetComponent<RaffleDetailsinfoScrollerItem>().PrefabsToUse = Enumerable.Range(0, 5).Select(i => Item(typeof(PrizeDetailsPrefab))).ToList();
			foreach (var panel in raffle.GetComponent<RaffleDetailsinfoScrollerItem>().PrefabsToUse)
				panel.GetComponent<PrizeDetailsPrefab>().BuyNowButton = Unset<Button>();
			var carousel = List(Prefab("Prefabs/Modals/RaffleDetails"), "Details", raffle);
			carousel.IsVertical = false;
			carousel.IsInfinit = carousel.StartFromCenter = carousel.ShouldSnapToCenter = true;
		}

		private static GameObject Prefab(string path, params Type[] scripts)
		{
			return EngineLoop.Prefabs[path] = EngineLoop.CreatePrefab(Path.GetFileName(path), scripts);
		}

		// A reference the prefab leaves unset: null to the game, as Unity's unset reference is, and left so by the wiring.
		private static T Unset<T>() where T : Component
		{
			var unset = EngineLoop.CreatePrefab("Unset").AddComponent<T>();
			UnityEngine.Object.DestroyImmediate(unset);
			return unset;
		}

		private static GameObject Item(Type script)
		{
			return EngineLoop.CreatePrefab(script.Name, script);
		}

		// A vertical list at the path in the prefab, 15 items high; the first item prefab is the default, the others
		// are picked by the items (ScrollerItem.GetIndexOfPrefabAt).
		private static AvatarScroller List(GameObject prefab, string path, GameObject item, params GameObject[] others)
		{
			var list = prefab.transform.Find(path).gameObject.AddComponent<AvatarScroller>();
			list.StartingPrefabToUse = list.OverrideStartPrefab = item;
			list.PossiblePrefabsToUse = others.ToList();
			list.IsVertical = true;
			list.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 1500f);
			list.IsInfinit = list.StartFromCenter = list.ShouldSnapToCenter = false;
			return list;
		}

		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
			foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
		}

		// The prize page scene: the scripts that live in the scene rather than in prefabs, and the objects the code
		// finds by tag or name. Everything is built inactive and then activated, so that every Awake finds its peers.
		public static GameObject BuildScene()
		{
			var root = EngineLoop.CreatePlaceholder("Main");
			root.SetActive(false);
			root.AddComponent<CanvasScaler>();
			// the scene's list of sound clips, one for each of the game's sounds (blank: nothing plays)
			root.AddComponent<SoundManager>().SoundEffects = Enum.GetValues(typeof(SoundManager.SoundEffectsList)).Cast<object>().Select(s => new AudioClip()).ToList();
			root.AddComponent<BackgroundManager>();
			root.AddComponent<GlobalOptimizations>();
			root.AddComponent<BillingManager>();
			Child(root, "LoadingScreen", typeof(LoadingScreen), typeof(LoadingBar));
			Child(root, "Modals").tag = "Modals";
			Child(root, "Lightning");
			Child(root, "LightningTapBurst");
			Child(root, "TopBar", typeof(TopBarController), typeof(AvatarController), typeof(BonusAnimationControllerScript), typeof(RaffleFillbarController));
			Child(root, "PrizePage", typeof(Scroller), typeof(PrizeControl), typeof(TapButtonController), typeof(FillBarController),
				typeof(BoostButtonController), typeof(TapBarAnimationControllerScript), typeof(SponsorAnimationControllerScript),
				typeof(TapOffAvatarController));
			Child(root, "TapOffNotification", typeof(TapOffNotification));
			root.AddComponent<Main>();
			root.SetActive(true);
			return root;
		}

		private static GameObject Child(GameObject parent, string name, params Type[] scripts)
		{
			var child = EngineLoop.CreatePlaceholder(name);
			child.transform.SetParent(parent.transform, false);
			foreach (var script in scripts) child.AddComponent(script);
			return child;
		}
	}
}
