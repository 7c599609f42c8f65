/*
 * Shows and hides a milestone goal icon on a tap meter and tracks whether the marker counts as
 * active. The goal's visibility is its CanvasGroup alpha, zeroed in Start, and its size is
 * animated with iTween. ActivateGoal pops the goal in from zero scale. GoalReached shrinks a
 * visible goal, and iTween's completion callback DoneShrinking then hides it and restores full
 * scale. The Starting methods set a final state directly, with no animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TapMeterMilestonMarker : MonoBehaviour
{

	public GameObject Marker;
	public GameObject Goal;
	public Image ActiveBackground;

	CanvasGroup GoalGroup;
	bool isActive = false;

	

	// Use this for initialization
	void Start ()
	{
		GoalGroup = Goal.GetComponent<CanvasGroup>();
		GoalGroup.alpha = 0;
		isActive = false;
	}

	public void ActivateGoal(Color barColor)
	{
		isActive = true;
		ActiveBackground.color = barColor;
		// Scale starts at zero so the ease-in tween grows the goal to full size over 0.75 seconds.
		Goal.GetComponent<RectTransform>().localScale = new Vector3 (0, 0, 0);
		GoalGroup.alpha = 1;
		iTween.ScaleTo(Goal , iTween.Hash("scale", new Vector3(1 ,1 , 1), "time", .75f, "easetype", iTween.EaseType.easeInExpo, "ignoretimescale", true));
	}

	public void StartingActiveGoal(Color barColor)
	{
		isActive = true;
		Goal.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
		ActiveBackground.color = barColor;
		GoalGroup.alpha = 1;
	}

	public void StartingGoalPassed()
	{
		isActive = true;
		GoalGroup.alpha = 0;
		Goal.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
	}

	public void GoalReached()
	{
		// Only a fully visible goal shrinks, so a hidden or already-shrunk goal is not animated
		// again.
		if(GoalGroup.alpha == 1)
		{
			// iTween calls DoneShrinking by name on this game object when the shrink finishes.
			iTween.ScaleTo(Goal,iTween.Hash("scale", new Vector3(0,0,0), "time", .75f, "easetype", iTween.EaseType.easeOutExpo, "ignoretimescale", true, "oncomplete", "DoneShrinking", "oncompletetarget", gameObject));
		}
	}

	public void DeactivateGoal()
	{
		GoalGroup.alpha = 0;
		isActive = false;
	}

	public bool getActiveStatus()
	{
		return isActive;
	}

	public void DoneShrinking()
	{
		// The marker stays active after shrinking; only DeactivateGoal clears isActive.
		isActive = true;
		GoalGroup.alpha = 0;
		Goal.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
	}
}
