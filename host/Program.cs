// The start: does Unity's part and no more. It starts the game server stand-in on loopback, points the game's
// server setting at it, sets the engine's data folders, builds the main scene (the objects a Unity scene would hold)
// and runs frames until Application.Quit or the seconds given.
//   dotnet run --project host -- [seconds] [data folder]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Assets.Code;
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
			Prefabs.Register();
			return BuildScene();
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
			// the avatar button opens the menu prefab; the raffle ticket bar waits for the first update's settings
			var topBar = Child(root, "TopBar", typeof(TopBarController), typeof(AvatarController), typeof(RaffleFillbarController));
			topBar.GetComponent<AvatarController>().Menu = (GameObject)Resources.Load("Prefabs/MainMenu");
			topBar.GetComponent<RaffleFillbarController>().WaitToStart = true;
			var prizePage = Child(root, "PrizePage", typeof(Scroller), typeof(PrizeControl), typeof(TapButtonController), typeof(FillBarController),
				typeof(BoostButtonController), typeof(TapBarAnimationControllerScript), typeof(SponsorAnimationControllerScript),
				typeof(TapOffAvatarController));
			// the page's tweens send their "oncomplete" to the page itself
			prizePage.GetComponent<Scroller>().AttachedGameObject = prizePage;
			// the tap meter: its nine milestone markers, and the tap position text inside the group that fades it
			var tapMeter = prizePage.GetComponent<FillBarController>();
			tapMeter.MilestoneMarker = new TapMeterMilestonMarker[9];
			tapMeter.TapPositionGroup = Child(prizePage, "TapPositionGroup", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			tapMeter.TapPosition = Child(tapMeter.TapPositionGroup.gameObject, "TapPosition", typeof(Text), typeof(Counter)).GetComponent<Text>();
			tapMeter.TapPosition.GetComponent<Counter>().Text = tapMeter.TapPosition;
			// the tap-off count-down on the prize page, which the tap-off notification shows and hides too
			var countDown = prizePage.GetComponent<TapButtonController>().TapOffCountDown = Child(prizePage, "TapOffCountDown", typeof(CountDown)).GetComponent<CountDown>();
			Child(root, "TapOffNotification", typeof(TapOffNotification)).GetComponent<TapOffNotification>().CountDown = countDown.gameObject;
			root.AddComponent<Main>();
			root.SetActive(true);
			return root;
		}

		// A scene object under the parent, holding the scripts.
		private static GameObject Child(GameObject parent, string name, params Type[] scripts)
		{
			var child = EngineLoop.CreatePlaceholder(name);
			child.transform.SetParent(parent.transform, false);
			foreach (var script in scripts) child.AddComponent(script);
			return child;
		}
	}
}
