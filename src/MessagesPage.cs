using Assets;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Scroller;
using SimpleJSON;

//The messages page (Prefabs/Messages): the player's messages, newest first, paged from the server.
public class MessagesPage : ScrollerUpdatePage
{
	public static MessagesPage Instance;
	public List<Message> Messages = new List<Message>();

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
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetMessages, MessagesReturn, new List<object> { 0 }));
	}

	public void MessagesReturn(string data)
	{
		AddMessages(data, false);
		StartCoroutine(SetupScroller(false, Messages.Count));
	}

	public override void GetMore(ScrollerItem.ReturnFunctionWithVal callbackFunction, bool isLeft)
	{
		base.GetMore(callbackFunction, isLeft);
		_isLeft = isLeft;
		StartCoroutine(APIManager.Instance.MakeAPICall(APIManager.URLs.GetMessages, GetMoreReturn, new List<object> { isLeft ? 0 : Messages.Count }));
	}

	public override void GetMoreReturn(string data)
	{
		base.GetMoreReturn(data);
		StartCoroutine(SetupScroller(true, AddMessages(data, _isLeft)));
	}

	//the messages not listed yet, at the top or the end; returns how many were added
	private int AddMessages(string data, bool atTop)
	{
		var json = JSON.Parse(data);
		if (json == null) return 0;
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
		tag = "Untagged";
		Instance = null;
	}
}
