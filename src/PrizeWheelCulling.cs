/*
 * Collects child Images and schedules CullSlice almost at once; Update exits early unless the spin
 * wheel manager reports spinning or dragging.
 */
using Assets.Code.Managers;
using UnityEngine;
using UnityEngine.UI;

public class PrizeWheelCulling : MonoBehaviour
{
	private Image[] images;

	private bool culling;

	private void Start()
	{
		this.images = base.gameObject.GetComponentsInChildren<Image>();
		base.Invoke("CullSlice", 0.000001f);
	}

	private void Update()
	{
		if (!SpinWheelManager.Instance.IsSpinning && !SpinWheelManager.Instance.IsDraggingWheel)
		{
			return;
		}
	}

	private void CullSlice()
	{
	}
}
