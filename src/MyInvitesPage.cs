using Assets;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Scroller;
using SimpleJSON;

//The player's invites (the friends who joined with the player's code) and their pending rewards, paged from the server.
public class MyInvitesPage : ServerListPage
{
	public static MyInvitesPage Instance;
	public List<int> MyInviteIds = new List<int>();
	public Dictionary<int, Invites> MyInvites = new Dictionary<int, Invites>();

	public override void Awake()
	{
		base.Awake();
		Instance = this;
	}

	public override void Start()
	{
		base.Start();
		LoadList();
	}

	protected override APIManager.URLs ListUrl { get { return APIManager.URLs.GetInvites; } }

	protected override int Listed { get { return MyInviteIds.Count; } }

	//the invites not listed yet, at the top or the end; returns how many were added
	protected override int AddItems(JSONNode json, bool atTop)
	{
		var added = 0;
		foreach (JSONNode node in json["Invites"].AsArray)
		{
			var invite = new Invites(node);
			if (MyInvites.ContainsKey(invite.ID)) continue;
			MyInvites.Add(invite.ID, invite);
			MyInviteIds.Insert(atTop ? added : MyInviteIds.Count, invite.ID);
			added++;
		}
		return added;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		Instance = null;
	}
}
