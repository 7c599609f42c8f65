/*
 * Fills one row of the scrolling message list from the message at its position in the shared
 * message page, and opens a matching dialog when the row is tapped. UpdateToNew sets the row's
 * stripe color and tap handler on every call. It redraws the icons and text only when the row now
 * shows a message with a different ID than before. The message type picks both the reward areas
 * shown and the dialog spawned. Requests for more rows go straight to the message page.
 */
namespace Assets.Code.Scroller
{
    using UnityEngine;
    using UnityEngine.UI;

    internal class MessageScrollerItem : ScrollerItem
    {
        public Text MessageSubject;
        public Text MessageSubtitle;
        public Text CoinsToRecieve;
        public Text SpinsToRecieve;
        public Text TicketsToRecieve;
        public GameObject CoinArea;
        public GameObject SpineArea;
        public GameObject TicketArea;
        public Image PrizeImage;
        public Image LetterImage;
        public Image background;
        public Color OddColor;
        public Color EvenColor;

        private CanvasGroup coinGroup, spinGroup, ticketGroup, prizeGroup, letterGroup;
        private Message _message;

        /// <summary>
        /// Gets count of messages
        /// </summary>
        /// <param name="returnFunc"></param>
        /// <returns>count of messages</returns>
        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return MessagesPage.Instance.Messages.Count;
        }

        /// <summary>
        /// Sets item in list
        /// </summary>
        /// <param name="pos"> given position</param>
        /// <param name="PosInItemsList"> postition in total list</param>
        public override void UpdateToNew(int pos, int PosInItemsList)
        {
            // The canvas groups are looked up again on every call, so they are set before any
            // branch that changes their alpha.
            coinGroup = CoinArea.GetComponent<CanvasGroup>();
            spinGroup = SpineArea.GetComponent<CanvasGroup>();
            ticketGroup = TicketArea.GetComponent<CanvasGroup>();
            prizeGroup = PrizeImage.GetComponent<CanvasGroup>();
            letterGroup = LetterImage.GetComponent<CanvasGroup>();

            Pos = pos;
            CheckPos();
            // The message is read at Pos after CheckPos has run, so any change CheckPos makes to
            // Pos decides which message is shown.
            _message = MessagesPage.Instance.Messages[Pos];

            // The stripe color and click handler are set before the ID check, so a row that keeps
            // the same message still gets them. Rows alternate by parity, e.g. Pos 3 gets OddColor
            // and Pos 4 gets EvenColor.
            ButtonClick = OnClick;
            background.color = (Pos % 2) != 0 ? OddColor : EvenColor;

            // When the row already holds this message's ID, the icons and texts from the last fill
            // are kept as they are.
            if (ID == _message.ID)
                return;

            // Each type branch sets all five groups, so leftovers from a recycled row are
            // overwritten. Any type not listed here leaves the alpha values unchanged. Types 0, 2,
            // 5 and 7 show the coin amount, e.g. a CoinAmount of 50 shows "+50".
            if (_message.messageType == 0
                || _message.messageType == 2
                || _message.messageType == 5
                || _message.messageType == 7)
            {
                coinGroup.alpha = 1.0f;
                spinGroup.alpha = 0.0f;
                ticketGroup.alpha = 0.0f;
                CoinsToRecieve.text = "+" + _message.CoinAmount;
                prizeGroup.alpha = 0.0f;
                letterGroup.alpha = 1.0f;
            }
            else if (_message.messageType == 1
                || _message.messageType == 4
                || _message.messageType == 8
                || _message.messageType == 9
                || _message.messageType == 10
                || _message.messageType == 13
                || _message.messageType == 14)
            {
                coinGroup.alpha = 0.0f;
                spinGroup.alpha = 0.0f;
                ticketGroup.alpha = 0.0f;
                prizeGroup.alpha = 1.0f;
                letterGroup.alpha = 0.0f;
            }
            else if (_message.messageType == 3)
            {
                coinGroup.alpha = 0.0f;
                spinGroup.alpha = 0.0f;
                ticketGroup.alpha = 0.0f;
                prizeGroup.alpha = 0.0f;
                letterGroup.alpha = 1.0f;
            }
            else if (_message.messageType == 6)
            {
                coinGroup.alpha = 0.0f;
                spinGroup.alpha = 1.0f;
                ticketGroup.alpha = 0.0f;

                SpinsToRecieve.text = "+" + _message.SpinAmount;


                prizeGroup.alpha = 0.0f;
                letterGroup.alpha = 1.0f;
            }
            else if (_message.messageType == 11)
            {
                coinGroup.alpha = 0.0f;
                spinGroup.alpha = 0.0f;
                ticketGroup.alpha = 1.0f;

                TicketsToRecieve.text = "+" + _message.TicketAmount;


                prizeGroup.alpha = 1.0f;
                letterGroup.alpha = 0.0f;
            }
            else if (_message.messageType == 12)
            {
                coinGroup.alpha = 0.0f;
                spinGroup.alpha = 0.0f;
                ticketGroup.alpha = 1.0f;

                TicketsToRecieve.text = "+" + _message.TicketAmount;


                prizeGroup.alpha = 0.0f;
                letterGroup.alpha = 1.0f;
            }

            // ID is stored only after a full redraw, so the early return above skips only rows
            // that are already complete.
            ID = _message.ID;
            MessageSubject.text = _message.MessageSubject.ToUpperInvariant();
            MessageSubtitle.text = _message.MessageSubtitle;
        }

        /// <summary>
        /// Opens message of type
        /// </summary>
        /// <param name="data"> given data</param>
        public void OnClick(string data)
        {
            if (isDragging)
                return;

            if (_message.messageType == 0 || _message.messageType == 11)
            {
                ModalManager.Instance.SpawnPrizeCoinMessage(_message);
            }
            else if (_message.messageType == 2
                || _message.messageType == 5
                || _message.messageType == 6 || _message.messageType == 7
                || _message.messageType == 12)
            {
                ModalManager.Instance.SpawnMessageCoins(_message);
            }
            else if (_message.messageType == 1
                || _message.messageType == 4
                || _message.messageType == 10
                || _message.messageType == 13
                || _message.messageType == 14)
            {
                ModalManager.Instance.SpawnPrizeShippingInfo(_message);
            }
            else if (_message.messageType == 9)
            {
                ModalManager.Instance.SpawnPrizeShippingInfo(_message);
            }
            else if (_message.messageType == 3 || _message.messageType == 8)
            {
                ModalManager.Instance.SpawnRecievedMessage(_message);
            }
        }

        #region Get More Functionality
        /// <summary>
        /// Gets more of given list
        /// </summary>
        /// <param name="callbackFunction">given callback</param>
        /// <param name="isLeft">if we should go left or not</param>
        public override void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft)
        {
            MessagesPage.Instance.GetMore(callbackFunction, isLeft);
        }
        #endregion
    }
}
