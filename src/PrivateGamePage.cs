using Assets;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

//The private games the player joined or asked to join, with the player's status in each, from the server.
public class PrivateGamePage : MonoBehaviour
{
	public static PrivateGamePage Instance;
	public List<int> PrivateGameIds = new List<int>();
	public Dictionary<int, PrivateGame> PrivateGames = new Dictionary<int, PrivateGame>();

	public void Awake()
	{
		Instance = this;
	}

	public void Start()
	{
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetPrivateGames, PrivateGamesReturn));
	}

	public void PrivateGamesReturn(string data)
	{
		var json = JSON.Parse(data);
		if (json == null) return;
		foreach (JSONNode node in json["PrivateGames"].AsArray)
		{
			var game = new PrivateGame(node);
			PrivateGames[game.ID] = game;
			if (!PrivateGameIds.Contains(game.ID))
			{
				PrivateGameIds.Add(game.ID);
			}
		}
		GetComponentInChildren<AvatarScroller>().SetupScroller();
	}

	public void OnDestroy()
	{
		Instance = null;
	}
}
