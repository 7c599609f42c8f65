// The prefabs the game loads by path that hold a script the code does not ask for, or more than one script: what the project's prefab assets
// would hold, built on the blank prefab the engine stand-in makes (EngineLoop.Prefabs). Only the objects the game's
// code reaches are named; every other field is wired blank, as for any placeholder.
using System.Linq;
using Assets.Code.Modals;
using Assets.Code.Scroller;
using UnityEngine;

namespace Host
{
	public static class Prefabs
	{
		public static void Register()
		{
			// the pages that Main and MainMenu load by path: their script on the root
			EngineLoop.Prefabs["Prefabs/RecentPrizes"] = page => page.AddComponent<RecentPrizePage>();
			EngineLoop.Prefabs["Prefabs/TopTappers"] = page => page.AddComponent<TopTapperPage>();
			EngineLoop.Prefabs["Prefabs/Messages"] = page => page.AddComponent<MessagesPage>();
			EngineLoop.Prefabs["Prefabs/MyAccount"] = page => page.AddComponent<MyAccount>();

			// the store (boosts, avatars, merchandise): the boosts are listed by a scroller of boost items
			EngineLoop.Prefabs["Prefabs/Modals/AvatarBoostModal"] = store =>
				store.AddComponent<BoostModal>().Boosts = Scroller(store, "Boosts", Item<BoostScrollerItem>("Prefabs/Store/BoostItem"));

			// the prize details: a scroller of five panels (description and Buy Now, sponsor, top tappers, recent
			// tappers, winning tapper); the tapper panels list the tappers in a scroller of their own
			EngineLoop.Prefabs["Prefabs/Modals/PrizeDescription"] = details =>
			{
				var info = Item<PrizeDetailsInfoScrollerItem>("Prefabs/PrizeDetails/Info");
				info.PrefabsToUse = new[] { "Description", "Sponsor", "TopTappers", "RecentTappers", "WinningTapper" }
					.Select(name => Item<PrizeDetailsPrefab>("Prefabs/PrizeDetails/" + name).gameObject).ToList();
				Scroller(info.PrefabsToUse[2], "Tappers", Item<PrizeTopTapperScrollerItem>("Prefabs/PrizeDetails/TopTapper"));
				Scroller(info.PrefabsToUse[3], "Tappers", Item<RecentTapperScrollerItem>("Prefabs/PrizeDetails/RecentTapper"));
				Scroller(details, "Panels", info);
			};
		}

		// A prefab holding the script.
		private static T Item<T>(string path) where T : Component
		{
			return (T)Resources.Load(path, typeof(T));
		}

		// A child of the prefab with a scroller listing copies of the item prefab (its first item too: that field would
		// otherwise be wired blank).
		private static GameObject Scroller(GameObject parent, string name, Component item)
		{
			var child = parent.transform.Find(name).gameObject;
			var scroller = child.AddComponent<AvatarScroller>();
			scroller.StartingPrefabToUse = scroller.OverrideStartPrefab = item.gameObject;
			return child;
		}
	}
}
