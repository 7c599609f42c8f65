using Assets;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Scroller;
using SimpleJSON;

//The player's invites (the friends who joined with the player's code) and their pending rewards, paged from the server.
public class MyInvitesPage : ScrollerUpdatePage
{
	public static MyInvitesPage Instance;
	public List<int> MyInviteIds = new List<int>();
	public Dictionary<int, Invites> MyInvites = new Dictionary<int, Invites>();

	private bool _isLeft;

	public override void Awake()
	{
		base.Awake();
		Instance = this;
		tag = "menu";
	}

	public override void Start()
	{
		base.Start();
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetInvites, InvitesReturn, new List<object> { 0 }));
	}

	public void InvitesReturn(string data)
	{
		AddInvites(data, false);
		StartCoroutine(SetupScroller(false, MyInviteIds.Count));
	}

	public override void GetMore(ScrollerItem.ReturnFunctionWithVal callbackFunction, bool isLeft)
	{
		base.GetMore(callbackFunction, isLeft);
		_isLeft = isLeft;
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetInvites, GetMoreReturn, new List<object> { isLeft ? 0 : MyInviteIds.Count }));
	}

	public override void GetMoreReturn(string data)
	{
		base.GetMoreReturn(data);
		StartCoroutine(SetupScroller(true, AddInvites(data, _isLeft)));
	}

	//the invites not listed yet, at the top or the end; returns how many were added
	private int AddInvites(string data, bool atTop)
	{
		var json = JSON.Parse(data);
		if (json == null) return 0;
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
		tag = "Untagged";
		Instance = null;
	}
}
