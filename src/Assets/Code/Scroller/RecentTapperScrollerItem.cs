/*
 * Shows one entry of PrizeDetailsInfoScrollerItem.currentTappers in a scroller row: UpdateToNew
 * wraps the position, writes the tap count and display name, and requests the avatar, which
 * SpriteReturn applies when it arrives.
 */
using Assets.Code.Scroller;
using UnityEngine.UI;

namespace Assets.Code.Scroller
{
    class RecentTapperScrollerItem : ScrollerItem
    {

        public Text Position;
        public Text DisplayName;
        public Image AvatarImage;
        public TopTapper topTapper;

        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return PrizeDetailsInfoScrollerItem.currentTappers.Count;
        }

        public override void UpdateToNew(int pos, int posInItemsList)
        {
            Pos = pos;
            CheckPos();
            PosInItemsList = posInItemsList;
            // Skips reloading when this row already shows the tapper at this position; the
            // topTapper check lets a fresh row, whose ID still defaults to 0, load position 0.
            if (ID == pos && (ID != 0 || topTapper != null) || PrizeDetailsInfoScrollerItem.currentTappers.Count < Pos)
                return;
            topTapper = PrizeDetailsInfoScrollerItem.currentTappers[Pos];
            ID = Pos;
            ImageManager.Instance.GetAvatar(topTapper.AvatarID, SpriteReturn);
            Position.text = UtilityFunctions.AddCommas(topTapper.TapCount);
            DisplayName.text = topTapper.DisplayName;

        }

        public void SpriteReturn(UnityEngine.Sprite sprite, int id, UnityEngine.Texture2D texture)
        {
            if (sprite == null) return;
            if (id != topTapper.AvatarID) return;
            if (AvatarImage != null)
                AvatarImage.sprite = sprite;
        }
    }
}
