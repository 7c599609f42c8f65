/*
 * Public parameterless methods, suited to UI event wiring, open modals through the ModalManager
 * singleton; only the configurable modal waits for Scroller.CanTap.
 */
using UnityEngine;

public class ModalPopup : MonoBehaviour
{

    public ModalTypes modal;

    public void spawnModal()
    {
        // Does nothing when tapping is blocked.
        if(Scroller.CanTap())
            ModalManager.Instance.InstanceModal(modal, null, null);
    }

    public void spawnPrivacyPolicy()
    {
        ModalManager.Instance.SpawnPrivacyPolicyModal();
    }
    public void spawnClaimPrizeAgreement()
    {
        ModalManager.Instance.SpawnClaimPrizeAgreementModal();
    }
    public void spawnOfficialGameRules()
    {
        ModalManager.Instance.SpawnOfficalGameRulesModal();
    }
}
