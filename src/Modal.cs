using Assets;
using UnityEngine;
using UnityEngine.UI;

//The component every modal prefab carries; its buttons call PositiveButtonPressed, NegativeButtonPressed and CloseButtonPressed.
public class Modal : MonoBehaviour
{
    public ModalTypes Type;
    public APIManager.ReturnFunction PositiveCallback;
    public APIManager.ReturnFunction NegativeCallback;
    public GameObject CloseButton;
    public Vector3 OldLocalPosition;

    //Set while the modal holds an object taken from the screen (TutorialManager), given back when it closes.
    public GameObject ObjToSendBack { get; set; }
    public Transform OldParentForObj { get; set; }

    //Puts the text into the Text of the child named textField, "Title" when not given; with null, into "Subtitle", else the first Text.
    public void SetText(string text, string textField = "Title")
    {
        var child = transform.Find(textField ?? "Subtitle");
        var field = child != null ? child.GetComponent<Text>() : textField == null ? GetComponentInChildren<Text>() : null;
        if (field != null)
            field.text = text;
    }

    public void PositiveButtonPressed()
    {
        RemoveModal();
        if (PositiveCallback != null)
            PositiveCallback(string.Empty);
    }

    public void NegativeButtonPressed()
    {
        RemoveModal();
        if (NegativeCallback != null)
            NegativeCallback(string.Empty);
    }

    public void CloseButtonPressed()
    {
        RemoveModal();
    }

    public void RemoveModal()
    {
        ModalManager.Instance.RemoveModal(this);
    }
}
