/*
 * Fills one row of a top-tapper list with a tapper's tap count, name and avatar from the static
 * topTappers list of PrizeDetailsInfoScrollerItem, which also sets the row count.
 */
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Scroller
{
    internal class PrizeTopTapperScrollerItem : ScrollerItem
    {
        public Text Taps;
        public Text Name;
        public Image AvatarImage;
        public TopTapper topTapper;

        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return PrizeDetailsInfoScrollerItem.topTappers.Count;
        }

        public override void UpdateToNew(int pos, int posInItemsList)
        {
            Pos = pos;
            CheckPos();
            PosInItemsList = posInItemsList;
            // Skips rows already showing this position; ID starts at 0, so position 0 counts as
            // shown only once topTapper is set.
            if (ID == pos && (ID != 0 || topTapper != null) || PrizeDetailsInfoScrollerItem.topTappers.Count <= Pos)
            {
                return;
            }

            topTapper = PrizeDetailsInfoScrollerItem.topTappers[Pos];
            ID = Pos;
            ImageManager.Instance.GetAvatar(topTapper.AvatarID, SpriteReturn);
            Taps.text = UtilityFunctions.AddCommas(topTapper.TapCount);
            Name.text = topTapper.DisplayName;
        }

        public void SpriteReturn(Sprite sprite, int id, Texture2D texture)
        {
            // Drops an avatar that arrives for a tapper this row no longer shows.
            if (sprite != null && id == topTapper.AvatarID)
            {
                if (AvatarImage != null)
                {
                    AvatarImage.sprite = sprite;
                }
            }
        }
    }
}
