/*
 * Keeps the prize title in step with the scroller's selected ID by looking that prize up.
 */
using UnityEngine;
using Assets.Code.Managers;

public class ShareModalScroller : MonoBehaviour
{
	public UnityEngine.UI.Text PrizeTitle;
	public AvatarScroller Scroller;

	// Use this for initialization
	public void Start ()
	{
		// Start must run before any selection change reaches SetValue.
		Scroller.SelectedIDChanged += SetValue;
	}

	public virtual void SetValue(int id)
	{
		Prize prize = PrizeManager.Instance.GetPrize(id);

		PrizeTitle.text = prize.Title;
	}
}
