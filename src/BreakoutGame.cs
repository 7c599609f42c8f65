/*
 * Forwards minigame setup to a GameManager2D and, when destroyed, untags itself before rerunning
 * GlobalOptimizations.
 */
using Assets.Code;
using UnityEngine;

public class BreakoutGame : MonoBehaviour
{
	public GameManager2D game;

	public void SetMinigame(Minigame minigame)
	{
		game.SetMinigame(minigame);
	}

	public void OnDestroy()
	{
		this.tag = "Untagged";
		GlobalOptimizations.Instance.RunOptimizationUpdate();
	}
}
