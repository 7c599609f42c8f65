using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// Where to player can drag affecting where the player paddle is
/// </summary>
public class PaddleDragZone : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler
{
    float _mouseXPosition;

    public void OnBeginDrag(PointerEventData data)
    {
        //gets x offset of the mouse from the paddle
        _mouseXPosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0, 0)).x - GameManager2D.Instance.ClonePaddle.transform.localPosition.x;
    }

    //The Drag Function: This is used to call the paddle's moveMouse function to move the paddle with the mouse. 
    public void OnDrag(PointerEventData data)
    {
        GameManager2D.Instance.ClonePaddle.GetComponent<Paddle2D>().MoveMouse(_mouseXPosition);
    }
}
