/*
 * A scroller entry that cycles through three store categories: boosts, avatars and merchandise.
 * UpdateToNew folds the position into 0..2, uses it as the ID, and sets the label and icon for
 * that category. It then binds ClickMe, which opens the same modal type set up differently per
 * category, unless the scroller is being dragged.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Modals;

namespace Assets.Code.Scroller
{
    class CoinScrollerItem : ScrollerItem
    {
        public Text Category;
        public Image CategoryImage;
        public Sprite BoostSprite;
        public Sprite AvatarSprite;
        public Sprite MerchandiseSprite;
        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return 3;
        }

        public override void UpdateToNew(int pos, int PosInItemsList)
        {
            Pos = pos;
            CheckPos();

            ID = Pos;

            if(ID == 2)
            {
                Category.text = "BOOSTS";
                CategoryImage.sprite = BoostSprite;
            }else if (ID == 1)
            {
                Category.text = "AVATARS";
                CategoryImage.sprite = AvatarSprite;
            }
            else if (ID == 0)
            {
                Category.text = "MERCHANDISE";
                CategoryImage.sprite = MerchandiseSprite;
            }
            ButtonClick = ClickMe;
        }

        protected override void CheckPos()
        {
            if (Pos < 0)
            {
                // Folds one lap back into range, so -1 becomes 2 and -3 becomes 0.
                Pos = 3 + Pos;
            }
            else if (Pos > 2)
            {
                // Folds forward overflow by one lap, so 3 becomes 0 and 4 becomes 1.
                Pos = 0 + (Pos - 3);
            }
        }

        public void ClickMe(string data)
        {
            if (isDragging)
                return;

            if(ID == 2) //boosts
            {
                // Boosts open the modal without calling Setup.
                ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal);
            }
            else if (ID == 1) //avatars
            {
                var modal = ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal);
                // The second Setup argument is false for avatars and true for merchandise.
                modal.GetComponent<BoostModal>().Setup(false, false);
            }
            else if (ID == 0) //merchandise
            {
                var modal = ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal);
                modal.GetComponent<BoostModal>().Setup(false, true);
            }
        }
    }
}
