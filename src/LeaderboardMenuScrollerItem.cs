using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The leaderboard menu scroller item.
/// </summary>
public class LeaderboardMenuScrollerItem : ScrollerItem
{
    /// <summary>
    /// The color of odd item backgrounds.
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The color of even item backgrounds
    /// </summary>
    public Color EvenColor;

    /// <summary>
    /// The item title text.
    /// </summary>
    public Text Title;

    /// <summary>
    /// The top tapper page object.
    /// </summary>
    private TopTapperPage _tapperPage;

    private string[] _leaderboardMenuItem = new string[8];

    /// <inheritdoc />
    public override int GetTotalItemsInList(ScrollerItem.ReturnFunction returnFunc)
    {
        return 8;
    }

    public void SomethingChanged()
    {
        this.UpdateToNew(this.Pos, this.PosInItemsList);
    }

    /// <inheritdoc />
    public override void UpdateToNew(int pos, int posInItemsList)
    {
        this._leaderboardMenuItem[0] = "TOP TAPPERS";
        this._leaderboardMenuItem[1] = "TOP TAP HOARDERS";
        this._leaderboardMenuItem[2] = "TOP COIN SPENDERS";
        this._leaderboardMenuItem[3] = "TOP COIN HOARDERS";
        this._leaderboardMenuItem[4] = "DAILY 3x3 PUZZLE";
        this._leaderboardMenuItem[5] = "DAILY 4x4 PUZZLE";
        this._leaderboardMenuItem[6] = "DAILY 3 LIFE BRICK TAPPER";
        this._leaderboardMenuItem[7] = "DAILY 1 LIFE BRICK TAPPER";
        if (posInItemsList > -1)
        {
            this.PosInItemsList = posInItemsList;
        }

        this.Pos = pos;

        // check pos makes a local version of pos so the scroller doesnt have to jump
        this.CheckPos();
        this.Title.text = this._leaderboardMenuItem[pos];

        this.ButtonClick = this.OpenLeaderboard;

        // set colors
        if (this.Pos % 2 != 0)
        {
            this.GetComponent<Image>().color = this.OddColor;
        }
        else
        {
            this.GetComponent<Image>().color = this.EvenColor;
        }
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    private void Start()
    {
        this._tapperPage = this.transform.parent.transform.parent.transform.parent.transform.parent.GetComponent<TopTapperPage>();
    }

    /// <summary>
    /// Opens the leaderboard changing the title and showing the appropriate leaderboard.
    /// </summary>
    public void OpenLeaderboard(string data)
    {
        // do no activate when we are actually dragging the scroller
        if (isDragging)
            return;

        this._tapperPage.ShowOtherStats(this._leaderboardMenuItem[this.Pos]);
    }
}
