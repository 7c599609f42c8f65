/*
 * Keeps one server list at a time, chosen by ButtonClick, which empties every collection and asks
 * the ServerListPage base for the first page. The base sends Arguments (the list name and an
 * offset) and hands each reply to AddItems. AddItems parses the items into the collection that
 * matches _list and grows Count, which becomes the offset for the next older page. Instance points
 * at the live page between Awake and OnDestroy.
 */
using Assets;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Scroller;
using SimpleJSON;

//The recent winners page (Prefabs/RecentPrizes): its menu picks a list (prizes, drawings, milestones, tap-offs, jackpots), newest first, paged from the server.
public class RecentPrizePage : ServerListPage
{
	public static RecentPrizePage Instance;
	public static int SelectedPrize;
	public static Sprite SelectedAvatar;
	public Dictionary<int, Prize> Prizes = new Dictionary<int, Prize>();
	public List<int> RecentPrizes = new List<int>();
	public List<Raffle> Drawings = new List<Raffle>();
	public List<Jackpot> Jackpots = new List<Jackpot>();
	public List<Jackpot> MileStones = new List<Jackpot>();
	public Dictionary<string, Texture2D> CachedTextures = new Dictionary<string, Texture2D>();
	public int Count;

	private string _list;
	/// <summary>
	/// Raw JSON text of every item added since the last ButtonClick: an item sent again by an
	/// overlapping page is skipped, while one that differs in any field counts as new.
	/// </summary>
	private HashSet<string> _listed = new HashSet<string>();

	public override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	//a menu item: shows that list
	public void ButtonClick(string name)
	{
		_list = name;
		Prizes.Clear();
		RecentPrizes.Clear();
		Drawings.Clear();
		Jackpots.Clear();
		MileStones.Clear();
		_listed.Clear();
		Count = 0;
		LoadList();
	}

	protected override APIManager.URLs ListUrl { get { return APIManager.URLs.GetRecentPrizes; } }

	protected override int Listed { get { return Count; } }

	protected override List<object> Arguments(int listed)
	{
		return new List<object> { _list, listed };
	}

	//the items not listed yet, at the top or the end; returns how many were added
	protected override int AddItems(JSONNode json, bool atTop)
	{
		var added = 0;
		foreach (JSONNode node in json["Items"].AsArray)
		{
			if (!_listed.Add(node.ToString())) continue;
			// At the top, new items go in at 0, 1, 2… so a newer batch keeps its own order above
			// the old items: new A, B over [C, D] gives [A, B, C, D]. At the end, Count equals the
			// current list's length, since only that list has been filled since the clear.
			var index = atTop ? added : Count;
			if (_list == "DRAWINGS")
			{
				var raffle = new Raffle(node);
				raffle.ParseWinnerInfo(node);
				Drawings.Insert(index, raffle);
			}
			else if (_list == "MILESTONES")
			{
				MileStones.Insert(index, new Jackpot(node, true));
			}
			else if (_list == "JACKPOTS")
			{
				Jackpots.Insert(index, new Jackpot(node, true));
			}
			else
			{
				var prize = new Prize(node["Id"].AsInt, node["Version"].AsInt);
				prize.SetBasicPrizeData(node, true, false, false);
				Prizes[prize.Id] = prize;
				RecentPrizes.Insert(index, prize.Id);
			}
			added++;
			Count++;
		}
		return added;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Instance = null;
	}
}
