/*
 * Fills one leaderboard row from whichever mini-game manager is active, with SlideGameManager read
 * before GameManager2D. The row count comes from the currency manager. The avatar loads
 * asynchronously and is applied only if the row still shows that entry.
 */
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScrollerItem : ScrollerItem
{

    public Image Avatar;


    public Text Rank, Name, Score;

    private LeaderBoard leaderboard;

    public CanvasGroup AvatarGroup;


    /// <summary>
    /// Gives 0 rows when neither game manager exists; returnFunc is not used.
    /// </summary>
    public override int GetTotalItemsInList(ReturnFunction returnFunc)
    {
        if (SlideGameManager.Instance == null && GameManager2D.Instance == null)
            return 0;

        return Assets.Code.Managers.CurrencyManager.Instance.MiniGameLeaderboardCount;
    }


    public override void UpdateToNew(int pos, int PosInItemsList)
    {
        try
        {
            Pos = pos;
            CheckPos();
            if (SlideGameManager.Instance != null)
                leaderboard = SlideGameManager.Instance.leadersBoard[Pos];
            else
                leaderboard = GameManager2D.Instance.LeaderBoardResults[Pos];

            ID = leaderboard.userId;
            Name.text = leaderboard.username;
            Rank.text = leaderboard.rank.AddCommas() + ".";
            // A negative score is shown as "-" instead of a formatted time.
            if (leaderboard.userScore < 0)
                Score.text = "-";
            else
                Score.text = UtilityFunctions.GetTime(leaderboard.userScore);

            ImageManager.Instance.GetAvatar(leaderboard.avatarid, SpriteReturn);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }

    public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
    {
        // The avatar ID is checked because the row may have been refilled with another entry
        // before the image loaded.
        if (sprite != null && id == leaderboard.avatarid && Avatar != null)
            Avatar.sprite = sprite;
    }
    
}
