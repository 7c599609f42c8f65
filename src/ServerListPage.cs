using Assets;
using System.Collections.Generic;
using Assets.Code.Scroller;
using SimpleJSON;

//A page whose list comes from the server a page at a time, newest first: the first page (LoadList), then more at the top
//(newer) or the end (older) as its scroller asks (ScrollerUpdatePage.GetMore).
public abstract class ServerListPage : ScrollerUpdatePage
{
	private bool _isLeft;

	//a menu page: the back button closes it (ReturnToPlayPage)
	public override void Awake()
	{
		base.Awake();
		tag = "menu";
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		tag = "Untagged";
	}

	protected abstract APIManager.URLs ListUrl { get; }

	//how many items the page lists
	protected abstract int Listed { get; }

	//the items of a reply not listed yet, added at the top or the end; returns how many were added
	protected abstract int AddItems(JSONNode json, bool atTop);

	//the call's arguments, from the number of items already listed
	protected virtual List<object> Arguments(int listed)
	{
		return new List<object> { listed };
	}

	protected void LoadList()
	{
		StartCoroutine(APIManager.Instance.MakeAPICall(ListUrl, ListReturn, Arguments(0)));
	}

	public void ListReturn(string data)
	{
		Add(data, false);
		StartCoroutine(SetupScroller(false, Listed));
	}

	public override void GetMore(ScrollerItem.ReturnFunctionWithVal callbackFunction, bool isLeft)
	{
		base.GetMore(callbackFunction, isLeft);
		_isLeft = isLeft;
		StartCoroutine(APIManager.Instance.MakeAPICall(ListUrl, GetMoreReturn, Arguments(isLeft ? 0 : Listed)));
	}

	public override void GetMoreReturn(string data)
	{
		base.GetMoreReturn(data);
		StartCoroutine(SetupScroller(true, Add(data, _isLeft)));
	}

	private int Add(string data, bool atTop)
	{
		var json = JSON.Parse(data);
		return json == null ? 0 : AddItems(json, atTop);
	}
}
