using Assets;
using Assets.Code.Modals;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

//The private games the player joined or asked to join, with the player's status in each, from the server; a game's code opens its welcome.
public class PrivateGamePage : MonoBehaviour
{
	public static PrivateGamePage Instance;
	public List<int> PrivateGameIds = new List<int>();
	public Dictionary<int, PrivateGame> PrivateGames = new Dictionary<int, PrivateGame>();
	public Text Code;

	public void Awake()
	{
		Instance = this;
		tag = "menu";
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

	//the code the player typed: the game's welcome (PGWelcomeModal), where the player asks to join it
	public void EnterCodeClick()
	{
		if (!string.IsNullOrEmpty(Code.text))
		{
			StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetPrivateGame, CodeReturn, new List<object> { Code.text }));
		}
	}

	public void CodeReturn(string data)
	{
		var json = JSON.Parse(data);
		if (json == null) return;
		if (!UtilityFunctions.GetDataBool(json, "Success"))
		{
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
			return;
		}
		ModalManager.Instance.InstanceModal(ModalTypes.PGWelcomeModal).GetComponent<PGWelcomeModal>().Setup(new PrivateGame(json), null, true);
	}

	public void ReturnToPlayPage()
	{
		Destroy(gameObject);
	}

	public void OnDestroy()
	{
		tag = "Untagged";
		Instance = null;
	}
}
