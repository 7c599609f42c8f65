/*
 * Shows one leaderboard at a time. ShowOtherStats titles the page and asks APIManager for the
 * named board, with LeadersReturn as the callback. LeadersReturn turns the reply into TopTapper
 * entries numbered by their order in the reply, then writes them into row panels that are kept and
 * reused between boards. Start opens TOP TAPPERS, and Instance is set from Awake until OnDestroy.
 */
using Assets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;
using Assets.Code.Managers;
using SimpleJSON;

//The leaderboards page (Prefabs/TopTappers): its menu names a board, whose ranks come from the server; unranked places show as empty.
public class TopTapperPage : MonoBehaviour
{
	public static TopTapperPage Instance;
	public GameObject LeftTitle;
	public Text Title;
	public Image Avatar;
	public LeaderboardPanel RowPrefab;
	public Transform Rows;

	private List<LeaderboardPanel> _rows = new List<LeaderboardPanel>();

	public void Awake()
	{
		Instance = this;
		tag = "menu";
	}

	public void Start()
	{
		TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.LeaderBoards, true);
		ShowOtherStats("TOP TAPPERS");
	}

	//a board of the menu: TOP TAPPERS, TOP TAP HOARDERS, TOP COIN SPENDERS, TOP COIN HOARDERS or a DAILY mini-game board
	public void ShowOtherStats(string name)
	{
		Title.text = name;
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetLeaderboard, data => LeadersReturn(name, data), new List<object> { name }));
	}

	public void LeadersReturn(string board, string data)
	{
		var json = JSON.Parse(data);
		if (json == null) return;
		if (!UtilityFunctions.GetDataBool(json, "Success"))
		{
			ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, json["Message"], "Subtitle");
			return;
		}
		var isMiniGame = board.StartsWith("DAILY");
		// DAILY is tested first, so "DAILY 3 LIFE BRICK TAPPER" gives seconds even though it
		// contains TAP; "TOP TAP HOARDERS" gives taps and "TOP COIN SPENDERS" gives coins.
		var type = isMiniGame ? CurrencyType.seconds : board.Contains("TAP") ? CurrencyType.taps : CurrencyType.coins;
		var leaders = new List<TopTapper>();
		foreach (JSONNode node in json["Leaders"].AsArray)
		{
			leaders.Add(new TopTapper(node, type, isMiniGame, leaders.Count + 1));
		}
		// Every board, not only the DAILY ones, is padded up to MiniGameLeaderboardCount; a longer
		// reply is kept whole.
		while (leaders.Count < CurrencyManager.Instance.MiniGameLeaderboardCount)
		{
			var blank = new TopTapper();
			blank.setBlankPerson(leaders.Count + 1);
			leaders.Add(blank);
		}

		for (int i = 0; i < leaders.Count; i++)
		{
			// A row is created only when this board has more entries than any board shown before
			// it.
			if (_rows.Count <= i)
			{
				var row = Instantiate(RowPrefab);
				row.transform.SetParent(Rows, false);
				_rows.Add(row);
			}
			var leader = leaders[i];
			_rows[i].SetValues(new LeaderboardItem
			{
				rank = leader.ID + ".",
				name = leader.DisplayName,
				countValue = leader.UserID == 0 ? "-" : type == CurrencyType.seconds ? UtilityFunctions.GetTime(leader.TapCount) : UtilityFunctions.AddCommas(leader.TapCount),
				type = type.ToString().ToUpperInvariant()
			});
		}
		// Hides rows left over from a longer board shown earlier.
		for (int i = 0; i < _rows.Count; i++)
			_rows[i].gameObject.SetActive(i < leaders.Count);
	}

	//the player's avatar
	public void SpriteReturn(Sprite sprite, int id)
	{
		// The id argument is not used.
		Avatar.sprite = sprite;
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
