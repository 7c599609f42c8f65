using Assets;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Scroller;
using SimpleJSON;

//The messages page (Prefabs/Messages): the player's messages, newest first, paged from the server.
public class MessagesPage : ServerListPage
{
	public static MessagesPage Instance;
	public List<Message> Messages = new List<Message>();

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

	protected override APIManager.URLs ListUrl { get { return APIManager.URLs.GetMessages; } }

	protected override int Listed { get { return Messages.Count; } }

	//the messages not listed yet, at the top or the end; returns how many were added
	protected override int AddItems(JSONNode json, bool atTop)
	{
		var added = 0;
		foreach (JSONNode node in json["Messages"].AsArray)
		{
			var message = new Message(node);
			if (Messages.Any(m => m.ID == message.ID)) continue;
			Messages.Insert(atTop ? added : Messages.Count, message);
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
