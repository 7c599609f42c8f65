// The prefabs' contents besides the script a prefab is loaded as (Resources.Load gives a placeholder holding only
// that one): the other scripts of the screens whose code reaches them, and the prefabs their scrollers repeat, as the
// Unity project's prefab files held them. Everything else in a prefab stays a blank placeholder.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Prefabs
	{
		public static void Fill(string path, GameObject prefab)
		{
			if (path == "Prefabs/Modals/SpinCenter")
			{
				// the wheel (found by its tag), its 16 slices each showing an icon and a number
				var wheel = Part<SpinWheel>(prefab, "SpinWheel");
				wheel.gameObject.tag = "SpinWheel";
				for (var i = 0; i < wheel.slices.Length; i++)
				{
					wheel.slices[i] = wheel.transform.Find("TheWheel/Slice" + i).gameObject;
					Part<Image>(wheel.slices[i], "Icon");
					Part<Image>(wheel.slices[i], "Number");
				}
				wheel.TheWheel = wheel.transform.Find("TheWheel").gameObject;
				// the cover over the wheel while a spin's result is awaited, hidden until then
				wheel.Blocker = wheel.transform.Find("Blocker").gameObject;
				wheel.Blocker.SetActive(false);
				// the strip of ways to earn spins, as wide as the screen, with room for all six
				var options = Part<AvatarScroller>(prefab, "Options");
				var option = (SpinOptionsScrollerItem)Resources.Load("Prefabs/SpinOption", typeof(SpinOptionsScrollerItem));
				((RectTransform)options.transform).sizeDelta = new Vector2(Screen.width, 300);
				((RectTransform)option.transform).sizeDelta = new Vector2(Screen.width / 6f, 300);
				Repeat(options, option.gameObject);
				// the bonus spin's animation, played when the Spin Center opens with the bonus due
				Part<BonusAnimationControllerScript>(prefab, "BonusAnimation");
			}
			else if (path == "Prefabs/Modals/SharePrize")
			{
				Repeat(Part<AvatarScroller>(prefab, "Scroller"), ((Component)Resources.Load("Prefabs/SharePrizeImage", typeof(ShareImageScrollerItem))).gameObject);
			}
		}

		// A scroller's item prefab; its first item is one as well (the placeholder would wire a blank one).
		private static void Repeat(AvatarScroller scroller, GameObject item)
		{
			scroller.StartingPrefabToUse = item;
			scroller.OverrideStartPrefab = item;
		}

		private static T Part<T>(GameObject parent, string name) where T : Component
		{
			return parent.transform.Find(name).gameObject.AddComponent<T>();
		}
	}
}
