using UnityEngine;
using UnityEngine.UI;
using Assets.Code;

/// <summary>
/// RecentPrizeScrollerItem
/// </summary>
public class RecentPrizeMenuScrollerItem : ScrollerItem
{
    #region Variables

    /// <summary>
    /// The odd color
    /// </summary>
    public Color OddColor;

    /// <summary>
    /// The even color
    /// </summary>
    public Color EvenColor;

    /// <summary>
    /// The Text field to hold the previous winner string
    /// </summary>
    public Text Title;

    private RecentPrizePage _recentPrizePage;

    private string[] _recentPrizeMenuItem = new string[8];


    #endregion Variables

    #region Methods

    public override int GetTotalItemsInList(ReturnFunction returnFunc)
    {
        // There are five fixed menu entries, matching the five labels filled in UpdateToNew.
        return 5;
    }

    public void SomethingChanged()
    {
        UpdateToNew(Pos, PosInItemsList);
    }
    /// <summary>
    /// Sets up a new recent prize item
    /// </summary>
    /// <param name="pos">The position of the item in space</param>
    public override void UpdateToNew(int pos, int posInItemsList)
    {
        _recentPrizeMenuItem[0] = "PRIZES";
        _recentPrizeMenuItem[1] = "DRAWINGS";
        _recentPrizeMenuItem[2] = "MILESTONES";
        _recentPrizeMenuItem[3] = "TAPOFFS";
        _recentPrizeMenuItem[4] = "JACKPOTS";

        // Passing -1 keeps the current PosInItemsList, as SomethingChanged may do.
        if (posInItemsList > -1) PosInItemsList = posInItemsList;
        Pos = pos;
        CheckPos();

        Title.text = _recentPrizeMenuItem[pos];
        ButtonClick = OpenRecentPrizePage;

        if (Pos % 2 != 0)
        {
            GetComponent<Image>().color = OddColor;
        }
        else
        {
            GetComponent<Image>().color = EvenColor;
        }

    }

    // Use this for initialization
    private void Start()
    {
        // RecentPrizePage must sit exactly four parents above this item. Changing the prefab
        // nesting breaks this lookup.
        _recentPrizePage = transform.parent.transform.parent.transform.parent.transform.parent.transform.GetComponent<RecentPrizePage>();
    }

    public void OpenRecentPrizePage(string data)
    {
        // Clicks that arrive while a drag is still in progress are ignored.
        if (isDragging) return;
        // The page receives the menu label itself, e.g. "PRIZES", so the labels must match what
        // ButtonClick expects.
        _recentPrizePage.ButtonClick(_recentPrizeMenuItem[Pos]);
    }

    #endregion Methods
}
