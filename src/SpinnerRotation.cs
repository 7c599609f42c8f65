/*
 * Spins the spinner about the screen's depth axis at rotationAmmount degrees per second, pausing
 * while a parent canvas group is not fully opaque, and can restore the starting rotation.
 */
using UnityEngine;

public class SpinnerRotation : MonoBehaviour
{
	public RectTransform spinner;
	public Quaternion defaultRotation;
	public CanvasGroup canvas;
	public float rotationAmmount = 720f;

	void Start()
	{
		canvas = GetComponentInParent<CanvasGroup>();
		defaultRotation = spinner.transform.rotation;
	}

	void Update()
	{
		if (canvas != null)
		{
			// The int cast truncates, so the spinner turns only at alpha exactly 1; for example,
			// 0.99 becomes 0 and pauses it.
			if ((int)canvas.alpha == 1)
			{
				spinner.Rotate(Vector3.back * Time.deltaTime * rotationAmmount);
			}

		}
		else
		{
			spinner.Rotate(Vector3.back * Time.deltaTime * rotationAmmount);

		}
	}

	public void SetBackToDefault()
	{
		spinner.transform.rotation = defaultRotation;
	}
}
