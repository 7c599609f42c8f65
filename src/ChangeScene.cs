/*
 * Loads the scene with the given build index when changeScene is called.
 */
using UnityEngine;

public class ChangeScene : MonoBehaviour
{
    public void changeScene(int sceneId)
    {
        Application.LoadLevel(sceneId);
    }
}
