/*
 * Tells a short tap apart from a drag on a UI element and passes drag events on to handlers given
 * to Setup. Setup should run before any drag, because OnDrag calls its handler with no null check.
 * OnBeginDrag stores the pointer position. OnEndDrag measures how far the pointer moved from that
 * position and fires either the click or the end-drag handler, never both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Utilities
{
    public class DragClickHelper : MonoBehaviour
    {
        public const int SENSITIVITY = 10;
        public delegate void parentDrag(PointerEventData data);
        public delegate void buttonClick();
        public parentDrag ParentOnBeginDrag;
        public parentDrag ParentOnDrag;
        public parentDrag ParentOnEndDrag;
        public buttonClick ButtonClick;
        public bool isDragging;

        public Vector3 LastPosition;

        public void Setup(parentDrag beginDrag, parentDrag onDrag, parentDrag onEndDrag, buttonClick click)
        {
            ParentOnBeginDrag = beginDrag;
            ParentOnDrag = onDrag;
            ParentOnEndDrag = onEndDrag;
            ButtonClick = click;
        }

        public void OnBeginDrag(BaseEventData data)
        {
            isDragging = true;
            LastPosition = (data as PointerEventData).position;
            if (ParentOnBeginDrag != null)
                ParentOnBeginDrag(data as PointerEventData);
        }

        public void OnEndDrag(BaseEventData data)
        {
            var pos = (data as PointerEventData).position;
            var distance = Vector3.Distance(LastPosition, pos);
            isDragging = false;

            // A move shorter than SENSITIVITY pixels counts as a click. For example, from
            // (100,100) to (106,108) is exactly 10, so the end-drag handler runs instead, while a
            // 9-pixel move clicks. With no click handler set, even short moves go to end-drag.
            if (ButtonClick != null && distance < SENSITIVITY)
            {
                ButtonClick();
                LoggingManager.Instance.debugLog("Click");
            }
            else if (ParentOnEndDrag != null)
            {
                ParentOnEndDrag(data as PointerEventData);
            }            
        }

        public void OnDrag(BaseEventData data)
        {
            ParentOnDrag(data as PointerEventData);
        }
    }
}
