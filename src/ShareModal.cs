/*
 * Shows how many spins sharing earned. Closing removes the SharePrize modal, plays the collect
 * sound only when a SoundManager exists, then removes the enclosing Modal.
 */
using UnityEngine;
using Assets.Code.Managers;

public class ShareModal : MonoBehaviour
{
    public UnityEngine.UI.Text text;

	// Use this for initialization
	void Start ()
	{
		text.text = "Thank you for sharing this prize. You have just earned " + CurrencyManager.Instance.SpinsForSharingPrize + " SPINS!";
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	public void CloseModal()
	{
		ModalManager.Instance.RemoveModal(ModalTypes.SharePrize);

		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin);
		}

		ModalManager.Instance.RemoveModal(GetComponentInParent<Modal>());
	}
}
