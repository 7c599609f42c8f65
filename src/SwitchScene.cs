/*
 * Loads the login or account-creation scene by name through Application.LoadLevel, replacing the
 * current scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Managers;
using UnityEngine.EventSystems;

public class SwitchScene : MonoBehaviour
{
    public void LoginScene()
    {
        Application.LoadLevel("LoginPage");
    }

    public void CreateAccountScene()
    {
        Application.LoadLevel("CreateAccountPage");
    }
}
