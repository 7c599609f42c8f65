// Stand-in for the ad networks' full-screen video player, shared by the ad stand-ins (UnityAds, Chartboost, AdColony,
// Vungle): a hidden object whose coroutine "plays" an ad for 15 seconds of frame time, then reports through the
// network's callback. It also answers a network's "ad loaded" a frame later.
using System;
using System.Collections;
using UnityEngine;

internal class AdVideo : MonoBehaviour
{
	internal const float Seconds = 15f;

	internal static void Play(Action finished) { After(Seconds, finished); }

	internal static void After(float seconds, Action then)
	{
		var go = new GameObject("AdVideo");
		go.AddComponent<AdVideo>().StartCoroutine(Run(go, seconds, then));
	}

	private static IEnumerator Run(GameObject go, float seconds, Action then)
	{
		yield return new WaitForSeconds(seconds);
		Destroy(go);
		then();
	}
}
