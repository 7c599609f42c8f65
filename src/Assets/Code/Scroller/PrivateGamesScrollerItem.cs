/*
 * Fills one row of the private games list and opens a status modal for that game on click.
 * GetTotalItemsInList reports how many ids PrivateGamePage holds. UpdateToNew maps a row position
 * to an id and then to the game record, writes its name, event and start date, sets a status icon
 * and alternates the background colour. The game kept in thisPrivateGame is what OnClick passes to
 * the modal.
 */
namespace Assets.Code.Scroller
{
    using Assets.Code.Modals;
    using UnityEngine;
    using UnityEngine.UI;

    public class PrivateGamesScrollerItem : ScrollerItem
    {
        public Text Name;
        public Text EventName;
        public Text Date;
        public Image StatusImage;
        public Image background;
        public Color OddColor;
        public Color EvenColor;

        private PrivateGame thisPrivateGame;

        /// <summary>
        /// Gets count of private games
        /// </summary>
        /// <param name="returnFunc"></param>
        /// <returns>count of private games</returns>
        public override int GetTotalItemsInList(ReturnFunction returnFunc)
        {
            return PrivateGamePage.Instance.PrivateGameIds.Count;
        }


        /// <summary>
        /// The PosInItemsList parameter is not used here; Pos, after CheckPos, must be a valid
        /// index into PrivateGameIds.
        /// </summary>
        public override void UpdateToNew(int pos, int PosInItemsList)
        {
            Pos = pos;
            CheckPos();

            thisPrivateGame = PrivateGamePage.Instance.PrivateGames[PrivateGamePage.Instance.PrivateGameIds[Pos]];

            if (ID == thisPrivateGame.ID)
                return;

            Name.text = thisPrivateGame.Name;
            EventName.text = thisPrivateGame.EventName;
            // StartTime is converted to local time and formatted as a short date in the current
            // culture.
            Date.text = "STARTS ON " + thisPrivateGame.StartTime.ToLocalTime().ToShortDateString();

            // Status 1 uses the first sprite in the PrivateGame resources and status 2 the second;
            // any other value keeps the previous sprite.
            if (thisPrivateGame.Status == 1)
            {
                var spriteArray = Resources.LoadAll<Sprite>("PrivateGame");
                StatusImage.sprite = spriteArray[0];
            }
            else if (thisPrivateGame.Status == 2)
            {
                var spriteArray = Resources.LoadAll<Sprite>("PrivateGame");
                StatusImage.sprite = spriteArray[1];
            }

            if (Pos % 2 != 0)
            {
                background.color = OddColor;
            }
            else
            {
                background.color = EvenColor;
            }
        }

        /// <summary>
        /// Opens private game status message
        /// </summary>
        public void OnClick()
        {
            var newModal = ModalManager.Instance.InstanceModal(ModalTypes.PGStatusModal, null, null);
            newModal.GetComponent<PGWelcomeModal>().Setup(thisPrivateGame, null, false);
        }
    }
}
