/*
 * Drives the boost button of the currently selected prize: an icon, a radial fill and a background
 * colour that show whether a boost is running, absent, or the prize is over. UpdateData refreshes
 * the prize and icon whenever Player, PrizeManager or DataManager raise their events, and Update
 * polls the prize each frame to move the fill. Both paths hand off to boostEnded, which clears the
 * boost and picks the finished or inactive look. Handlers added in Start are removed in OnDestroy.
 */
using Assets;
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;

public class BoostButtonController : MonoBehaviour {
    public Image ActiveBoostFill;
    public Image ActiveBoostImage;
    public Image BoostFillBackground;
    public Button boostButton;

    public Sprite[] BoostImages;

    private Prize prize;

    // Colors for the background
    private Color activeBackgroundColor;
    private Color inactiveBackgroundColor;
    private Color wonBackgroundColor;

    public void Start () {
        BoostImages = Resources.LoadAll<Sprite>("BoostIcons");

        // Initialize Events
        Player.Instance.PlayerLogout += UpdateData;
        Player.Instance.PlayerDataSaved += UpdateData;
        PrizeManager.Instance.SelectedPrizeChanged += UpdateData;
        DataManager.Instance.UpdateFinished += UpdateData;

        // Inactive is opaque with red 188/255 (about 0.74) and the other channels near 0; won uses
        // the same colour with alpha 0, so the background vanishes; active is an even 80/255 grey.
        inactiveBackgroundColor = new Color(188 / 255f, 0.7f / 255, 0.7f / 255, 1);
        activeBackgroundColor = new Color(80 / 255f, (80 / 255f), (80 / 255f), 1);
        wonBackgroundColor = new Color(188 / 255f, 0.7f / 255, 0.7f / 255, 0f);

        // BoostImages[0] serves as the icon shown when no boost runs, so the BoostIcons folder
        // must hold at least one sprite.
        ActiveBoostImage.sprite = BoostImages[0];
        BoostFillBackground.color = inactiveBackgroundColor;
        ActiveBoostFill.fillAmount = 0;
        boostButton.interactable = true;
    }

    public void Update () {

        // Can't find it at start because the prizepage needs to be in place.
        if (prize == null) {
            prize = PrizeManager.Instance.GetCurrentPrize();
        }

        if (prize == null) {
            return;
        }

        float seconds = 0;
        if (prize.BoostActive) {
            seconds = prize.GetBoostTime();

        }
        if (seconds > 0) {
            Boost b = BoostManager.Instance.getBoost(prize.ActiveBoostId);
            if (b == null) {
                return;
            }
            ActiveBoostFill.sprite = b.BoostBackground;
            // The value from GetBoostTime goes straight into fillAmount, which Unity clamps to the
            // range 0 to 1.
            ActiveBoostFill.fillAmount = seconds;
            ActiveBoostImage.sprite = b.BoostIcon;

            // Comparing the red channel with the active grey skips reassigning a colour that is
            // already set.
            if (BoostFillBackground.color.r != 80 / 255f) {
                BoostFillBackground.color = activeBackgroundColor;
            }
            if (prize.Status == PrizeStatus.Ended) {
                boostEnded();
            }
        } else if (prize.BoostActive || prize.Status == PrizeStatus.Ended || (prize.IsTapOff && prize.Status != PrizeStatus.Running)) {
            boostEnded();
        }
        
    }

    public void UpdateData () {
        
        boostButton.interactable = true;
        prize = PrizeManager.Instance.GetCurrentPrize();
        if (prize == null) {
            return;
        }
        int id = prize.ActiveBoostId;

        if (prize.BoostActive && id != 0) {
            Boost b = BoostManager.Instance.getBoost(id);
            if (b == null) {
                return;
            }
            ActiveBoostFill.sprite = b.BoostBackground;
            ActiveBoostImage.sprite = b.BoostIcon;
            if (BoostFillBackground.color.r != 80 / 255f) {
                BoostFillBackground.color = activeBackgroundColor;
            }

        } else {
            boostEnded();
            return;
        }
    }

    public void displayBoostModal () {
        ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
        // With ID 0, only the tutorial modal is removed and no boost modal opens.
        if (PrizeManager.Instance.CurrentlySelectedPrizeID != 0) {
            ModalManager.Instance.InstanceModal(ModalTypes.AvatarBoostModal);
        }

    }

    public void boostEnded () {

        // Finished prizes get the transparent background and a disabled button; otherwise the
        // button keeps its state and the background turns the inactive red.
        if (prize.Status == PrizeStatus.Ended || (prize.IsTapOff && prize.Status != PrizeStatus.Running)) {

            prize.BoostActive = false;
            ActiveBoostImage.sprite = BoostImages[0];
            ActiveBoostFill.fillAmount = 0;
            BoostFillBackground.color = wonBackgroundColor;
            boostButton.interactable = false;
        }
        else {
            prize.BoostActive = false;
            ActiveBoostImage.sprite = BoostImages[0];
            ActiveBoostFill.fillAmount = 0;
            BoostFillBackground.color = inactiveBackgroundColor;
        }
    }

    public void OnDestroy () {
        Player.Instance.PlayerLogout -= UpdateData;
        Player.Instance.PlayerDataSaved -= UpdateData;
        PrizeManager.Instance.SelectedPrizeChanged -= UpdateData;
        DataManager.Instance.UpdateFinished -= UpdateData;
    }
}
