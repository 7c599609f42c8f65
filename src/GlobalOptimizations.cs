/*
 * Keeps one static instance that sets the app frame rate and hides covered UI by enabling or
 * disabling the Image, RawImage and Text components under chosen panels. OptimizeElements decides
 * what is visible from the SpinCenter modal, any Minigame-tagged object and the objects tagged
 * menu, ordered by sibling index. OptimizationUpdate runs it at the end of the frame and
 * RunOptimizationUpdate runs it at once. Afterwards both may trigger the coins tutorial and play
 * the static sound when nothing covers the main screen, and stop the sound otherwise.
 */
using UnityEngine;
using System.Collections;

using Assets.Code.Managers;
using Assets.Code;
using UnityEngine.UI;

public class GlobalOptimizations : MonoBehaviour
{
    public GameObject UIPanel;
    public GameObject BackgroundPanel;

    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static GlobalOptimizations Instance;

    /// <summary>
    /// Frames per second for Application.targetFrameRate; OptimizeElements restores TargetFrameRate
    /// whenever no menu is open.
    /// </summary>
    public int TargetFrameRate = 30;
    public int ReducedFrameRate = 24;
    public int VeryLowFrameRate = 6;

    public void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Application.targetFrameRate = TargetFrameRate;
    }

    private void Update()
    {
    }

    private void Init()
    {
        
    }

    public IEnumerator FrameRateCheck()
    {
        return null;
    }

    public void OptimizationUpdate()
    {
        // Started by method name, so StopCoroutine can stop it using the same name.
        StartCoroutine("DelayOptimizeElements");
    }

    public void RunOptimizationUpdate()
    {
        StartCoroutine("RunOptimizeElements");
    }

    /*
     * DelayOptimizeElements adds a one to two frame delay to OptimizeElements call.
     * This is useful when an animation needs to start before and end in the current prize's panel
    */
    public IEnumerator DelayOptimizeElements()
    {
        // Yielding WaitForEndOfFrame lets the rest of this frame run before any elements are
        // toggled.
        yield return new WaitForEndOfFrame();
        OptimizeElements();

        // The main screen counts as uncovered only with no modals and no menu- or Minigame-tagged
        // objects; only then can the tutorial and static sound start.
        if (ModalManager.Instance.modals.Count == 0 && GameObject.FindGameObjectsWithTag("menu").Length == 0 && 
            GameObject.FindGameObjectsWithTag("Minigame").Length == 0)
        {
            if (Player.Instance.Coins >= TutorialManager.COINS_TIL_SHOW)
            {
                TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.OneThousandCoins);
            }            
            TapButtonController.TryPlayStaticSound();
        }
        else
        {
            TapButtonController.StopStaticSound();
        }
    }

    public IEnumerator RunOptimizeElements()
    {
        OptimizeElements();
        // Same check and effects as DelayOptimizeElements without the wait; the yield break only
        // makes this an iterator for StartCoroutine.
        if (ModalManager.Instance.modals.Count == 0 && GameObject.FindGameObjectsWithTag("menu").Length == 0 &&
            GameObject.FindGameObjectsWithTag("Minigame").Length == 0)
        {
            if (Player.Instance.Coins >= TutorialManager.COINS_TIL_SHOW)
            {
                TutorialManager.TryTriggerTutorial(TutorialManager.Tutorials.OneThousandCoins);
            }            
            TapButtonController.TryPlayStaticSound();
        }
        else
        {
            TapButtonController.StopStaticSound();
        }
        yield break;
    }

    public void FrameRateNormal()
    {
        Application.targetFrameRate = TargetFrameRate;
    }
    public void FrameRateReduced()
    {
        Application.targetFrameRate = ReducedFrameRate;
    }
    public void FrameRateVeryLow()
    {
        Application.targetFrameRate = VeryLowFrameRate;
    }

    public void OptimizeElements()
    {
        // SpinCenter takes priority over menus: the main UI and background are hidden, and the
        // method returns before any menu is considered.
        if (ModalManager.Instance.ModalExistsOnScreen(ModalTypes.SpinCenter))
        {
            ToggleElementTypesInObject(BackgroundPanel, typeof(RawImage), false);
            ToggleElementTypesInObject(UIPanel, typeof(Image), false);
            ToggleElementTypesInObject(UIPanel, typeof(RawImage), false);
            ToggleElementTypesInObject(UIPanel, typeof(Text), false);

            // A Minigame over the spin center hides the spin center's own elements too; without
            // one they are shown again.
            if (GameObject.FindGameObjectsWithTag("Minigame").Length > 0)
            {
                GameObject go = ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter).gameObject;
                ToggleElementTypesInObject(go, typeof(Image), false);
                ToggleElementTypesInObject(go, typeof(RawImage), false);
                ToggleElementTypesInObject(go, typeof(Text), false);
            }
            else
            {
                GameObject go = ModalManager.Instance.GetReferenceToModal(ModalTypes.SpinCenter).gameObject;
                ToggleElementTypesInObject(go, typeof(Image), true);
                ToggleElementTypesInObject(go, typeof(Text), true);
                ToggleElementTypesInObject(go, typeof(RawImage), true);
            }

            return;
        }

        GameObject[] menus = GameObject.FindGameObjectsWithTag("menu");
        // Sorted by sibling index so the last element is treated as the topmost menu.
        System.Array.Sort(menus, (a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));

        // No menu: everything on the main screen is shown again and the normal frame rate
        // restored; the other branches leave the frame rate as it is.
        if (menus.Length == 0)
        {
            ToggleElementTypesInObject(BackgroundPanel, typeof(RawImage), true);
            ToggleElementTypesInObject(UIPanel, typeof(Image), true);
            ToggleElementTypesInObject(UIPanel, typeof(RawImage), true);
            ToggleElementTypesInObject(UIPanel, typeof(Text), true);
            Application.targetFrameRate = TargetFrameRate;

        }
        else if (menus.Length > 1)
        {
            // Several menus: the main UI and every menu except the last are hidden, so only the
            // top one renders.
            ToggleElementTypesInObject(BackgroundPanel, typeof(RawImage), false);
            ToggleElementTypesInObject(UIPanel, typeof(Image), false);
            ToggleElementTypesInObject(UIPanel, typeof(RawImage), false);
            ToggleElementTypesInObject(UIPanel, typeof(Text), false);
            for (int i = 0; i < menus.Length - 1; i++)
            {
                ToggleElementTypesInObject(menus[i], typeof(RawImage), false);
                ToggleElementTypesInObject(menus[i], typeof(Image), false);
                ToggleElementTypesInObject(menus[i], typeof(Text), false);
            }
            ToggleElementTypesInObject(menus[menus.Length - 1], typeof(RawImage), true);
            ToggleElementTypesInObject(menus[menus.Length - 1], typeof(Image), true);
            ToggleElementTypesInObject(menus[menus.Length - 1], typeof(Text), true);
        }
        else
        {
            // A single menu stays over the main UI, so both are shown.
            ToggleElementTypesInObject(BackgroundPanel, typeof(RawImage), true);
            ToggleElementTypesInObject(UIPanel, typeof(Image), true);
            ToggleElementTypesInObject(UIPanel, typeof(RawImage), true);
            ToggleElementTypesInObject(UIPanel, typeof(Text), true);
            ToggleElementTypesInObject(menus[0], typeof(Image), true);
            ToggleElementTypesInObject(menus[0], typeof(RawImage), true);
            ToggleElementTypesInObject(menus[0], typeof(Text), true);
        }
    }

    public void ToggleElementTypesInObject(GameObject obj, System.Type type, bool enable = false)
    {
        // GetComponentsInChildren includes obj itself but, with this overload, only active
        // objects; each result is cast to MonoBehaviour, so type must derive from it, as Image,
        // RawImage and Text do.
        Component[] elements = obj.GetComponentsInChildren(type);

        foreach(MonoBehaviour mb in elements){
            // Disabling a UI Graphic stops it drawing without deactivating its GameObject, so the
            // object's other components keep running.
            mb.enabled = enable;
        }
    }

}
