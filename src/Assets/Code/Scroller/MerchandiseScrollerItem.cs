/*
 * Fills one row of a scrolling list with a redeemable gift from StoreManager.Instance.RedeemGifts,
 * and opens a purchase confirmation when the row is clicked. The scroller asks GetTotalItemsInList
 * for the gift count, then calls UpdateToNew with each row position. That call picks the gift,
 * writes its name and cost, chooses a category sprite and alternates the row colour. The stored ID
 * links the binding step to BuyMe, which hands it to the modal manager.
 */
namespace Assets.Code.Scroller
{
    using UnityEngine;
    using UnityEngine.UI;

    internal class MerchandiseScrollerItem : ScrollerItem
    {
        public Text Cost;
        public Text Title;
        public Image CategoryImage;
        public Sprite ShirtSprite;
        public Sprite StickersSprite;
        public Sprite DoubleStickerSprite;
        public Color OddColor;
        public Color EvenColor;

        private RedemptionGift _item;

        /// <summary>
        /// Gets count of redeemable gifts
        /// </summary>
        /// <param name="returnFunc"></param>
        /// <returns>count of redeemable gifts</returns>
        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return StoreManager.Instance.RedeemGifts.Count;
        }

        /// <summary>
        /// Sets item in list
        /// </summary>
        /// <param name="pos"> given position</param>
        /// <param name="posInItemsList"> postition in total list</param>
        public override void UpdateToNew(int pos, int posInItemsList)
        {
            // A negative posInItemsList leaves the stored index unchanged.
            if (posInItemsList > -1)
                PosInItemsList = posInItemsList;

            var storeManager = StoreManager.Instance;

            Pos = pos;
            CheckPos();

            // The range check uses Pos after CheckPos has run, so a position below zero or past
            // the end of the gift list returns before ButtonClick, the text or the colours are
            // touched.
            if (Pos < 0 || Pos > StoreManager.Instance.RedeemGifts.Count - 1)
            {
                return;
            }

            ButtonClick = BuyMe;

            _item = storeManager.RedeemGifts[Pos];

            // Rebinding the same gift skips redrawing, so the text, sprite and colour stay as they
            // were last set; a zero ID always redraws.
            if (ID != 0 && ID == _item.StoreId)
                return;

            ID = _item.StoreId;
            Title.text = _item.Name;
            Cost.text = _item.CoinCost.AddCommas() + "\nCOINS";

            // ImageType 1 shows the shirt sprite, 2 the stickers sprite, and any other value the
            // double sticker sprite.
            switch (_item.ImageType)
            {
                case 1:
                    CategoryImage.sprite = ShirtSprite;
                    break;
                case 2:
                    CategoryImage.sprite = StickersSprite;
                    break;
                default:
                    CategoryImage.sprite = DoubleStickerSprite;
                    break;
            }

            if (Pos % 2 != 0) {
                GetComponent<Image>().color = OddColor;
            } else {
                GetComponent<Image>().color = EvenColor;
            }
        }

        /// <summary>
        /// calls purchase page
        /// </summary>
        /// <param name="data"> data for this function</param>
        public void BuyMe(string data)
        {
            // The data argument is ignored; the gift is identified only by the ID stored in
            // UpdateToNew.
            ModalManager.Instance.SpawnConfirmPurchaseMerchant(ID);
        }
    }
}
