/*
 * A scroller entry that shows one boost from BoostManager. UpdateToNew maps the position through
 * BoostPos into Boosts, fills in the cost, title, count and icon, and subscribes to that boost's
 * Updated event. Each frame, Update fades the count badge by the item's horizontal position in the
 * parent AvatarScroller. It also drives the fill image from the active boost timer of the current
 * prize. While no boosts exist yet, GetTotalItemsInList waits for BoostsAdded and then calls the
 * scroller back.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Modals;
using Assets.Code.Managers;

public class BoostScrollerItem : ScrollerItem
{
    public Text PositionTxt;

    public Image countImage;
    private CanvasGroup countGroup;
    private int currentCount;
    public Image boostIcon;
    public Image boostFillImage;
    public Text Cost;
    public Text Title;

    public Color OddColor;
    public Color EvenColor;
    private Boost boost;
    private int numBoost;
    private Prize prize;
    private ScrollerItem.ReturnFunction _returnFunc;

    //this function should return the number of total objects
    //in the scroller. DO NOT get the total number of
    //TOTAL_LIST_ITEMS. Return the number of real items that will be
    //in the scroller list
    public override int GetTotalItemsInList(ReturnFunction returnFunc)
    {
        // If the list is empty and a callback was given, store the callback and subscribe so the
        // scroller can reload once boosts arrive.
        var count = BoostManager.Instance.BoostPos.Count;
        if (count == 0 && returnFunc != null)
        {
            BoostManager.Instance.BoostsAdded += UpdateData;
            _returnFunc = returnFunc;
        }
        return count;
    }

    public void UpdateData()
    {
        // Unsubscribes first, so each stored callback fires once.
        BoostManager.Instance.BoostsAdded -= UpdateData;
        _returnFunc();
    }

    public void CountChanged()
    {
        // ID still matches the boost here, so this only rebinds the Updated handler; Update
        // refreshes the count text.
        this.UpdateToNew(this.Pos, this.PosInItemsList);
    }

    public override void UpdateToNew(int pos, int posInItemsList)
    {
        countGroup = countImage.GetComponent<CanvasGroup>();
        // A value of -1 keeps the earlier PosInItemsList.
        if (posInItemsList > -1)
        {
            this.PosInItemsList = posInItemsList;
        }

        var boosts = BoostManager.Instance;

        //instance arrays so they are immediately ordered correctly
        Pos = pos;

        //check pos makes a local version of pos so the scroller doesnt have to jump
        CheckPos();
        // Drops the handler on the previously shown boost, so a recycled item never listens to two
        // boosts.
        if(boost != null)
            boost.Updated -= CountChanged;
        // An out-of-range position returns and leaves the old display and ButtonClick as they
        // were.
        if (Pos < 0 || Pos > boosts.BoostPos.Count - 1)
        {
            return;
        }

        // set button click function
        ButtonClick = UseMe;

        //grab correct boost
        boost = boosts.Boosts[boosts.BoostPos[Pos]];

        //have we already initialized this button?
        if (ID == boost.ID)
        {
            // The same boost is already drawn, so only resubscribe and skip the redraw.
            boost.Updated += CountChanged;
            return;
        }

        Cost.text = UtilityFunctions.AddCommas(boost.CoinCost) + "\nCOINS";
        Title.text = boost.DisplayName;
        numBoost = BoostManager.Instance.Boosts.Count;
		boost.Updated += CountChanged;
		PositionTxt.text = boost.Count.ToString();
        // Remembered so that Update can spot count changes by polling.
        currentCount = boost.Count;

		// While this is null, Update does only the fade.
		prize = PrizeManager.Instance.GetCurrentPrize();

        ID = boost.ID;
        // Pos is compared with the total number of boosts.
        if (Pos < numBoost)
        {
            boostIcon.sprite = boost.BoostIcon;
            boostFillImage.sprite = boost.BoostBackground;
            boostFillImage.fillAmount = 1f;
        }
        if (this.Pos % 2 != 0)
        {
            this.GetComponent<Image>().color = this.OddColor;
        }
        else
        {
            this.GetComponent<Image>().color = this.EvenColor;
        }
    }

    public void Update()
    {
		var scale = this.GetComponentInParent<AvatarScroller>().GetScale(this.transform.localPosition.x, 1, .3f);
		// A result of exactly .3 is pushed down to .1, so the edge items fade further; the value
		// is used as alpha for both the badge and the text.
		if (scale == .3f)
			scale = .1f;
		Color clr = new Color(countImage.color.r, countImage.color.g, countImage.color.b, scale);
		countImage.color = clr;
		PositionTxt.color = clr;

		if (prize == null)
			return;

        if (boost != null && currentCount != boost.Count)
        {
            PositionTxt.text = boost.Count.ToString();
            currentCount = boost.Count;
        }
        if (prize.BoostActive == true)
        {
           
            // Only the item for the prize's active boost shows the timer; it uses GetBoostTime as
            // the fill when that is above zero and full otherwise.
            if (ID == prize.ActiveBoostId)
            {
                float timeScale = 0f;
                timeScale = prize.GetBoostTime();

                if (timeScale > 0f)
                {
                    boostFillImage.fillAmount = timeScale;
                }
                else
                {
                    boostFillImage.fillAmount = 1f;
                }
            }
        }
        else
        {
            // With no active boost the fill goes back to full; the check avoids reassigning it
            // every frame.
            if (boostFillImage.fillAmount != 1f)
                boostFillImage.fillAmount = 1;
        }
    }

    public void ImageReturned(Sprite sprite, int id, Texture2D texture)
    {
        if (id != ID)
            return;

        // The old sprite and its texture are destroyed before the new sprite is set on the
        // "BoostImage" child.
        var image = transform.Find("BoostImage").GetComponent<Image>();
        if (image.sprite != null)
        {
            Destroy(image.sprite.texture);
            Destroy(image.sprite);
        }
        image.sprite = sprite;
    }

    public void OnDestroy()
    {
        if (boost != null)
            boost.Updated -= CountChanged;
    }

    public void UseMe(string data)
    {
		// do no activate when we are actually dragging the scroller
		if (isDragging)
			return;

		// Set before either modal spawns. Owned boosts get the use confirmation unless the
		// CoinCenter modal is on screen; otherwise the purchase confirmation opens.
		BoostManager.Instance.currentBoostId = boost.ID;
        if (boost.Count > 0 && !ModalManager.Instance.ModalExistsOnScreen(ModalTypes.CoinCenter))
        {
            ModalManager.Instance.SpawnBoostConfirm(boost.ID, this.GetComponentInParent<Modal>());
        }
        else
        {
            ModalManager.Instance.SpawnConfirmPurchaseBoost(boost.StoreId, boost.ID);
        }
    }

    public void BuyMe()
    {
        ModalManager.Instance.SpawnConfirmPurchaseBoost(boost.StoreId, boost.ID);
    }

    public void boostCallback(string data)
    {
        Assets.Code.Managers.TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.FirstAutoTapBoost, true);
    }
}
