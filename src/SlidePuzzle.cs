/*
 * Forwards minigame setup and close requests to the assigned SlideGameManager, and on destruction
 * clears its tag and asks GlobalOptimizations to run an update.
 */
using Assets;
using Facebook.MiniJSON;
using SimpleJSON;
using UnityEngine;

public class SlidePuzzle : MonoBehaviour
{
    public SlideGameManager game;

    public void SetMinigame(Minigame minigame)
    {
        game.SetMinigame(minigame);
    }

    public void EndGameCalled()
    {
        game.ClosePressed();
    }

    public void OnDestroy()
    {
        this.tag = "Untagged";
        GlobalOptimizations.Instance.RunOptimizationUpdate();
    }
}
