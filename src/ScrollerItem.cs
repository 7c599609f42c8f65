using Assets.Code;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The base class to build upon with a scroller item
/// </summary>
public abstract class ScrollerItem : MonoBehaviour
{
    #region Variables

    public int ID;
    protected bool isDragging;
    public int Pos;
    public int PosInItemsList;
    public const int SENSITIVITY = 15;
    private float _halfSize;
    private float _size;
    public bool IsVertical;
    public int IndexOfPrefab = -1;
    private bool isFirst = true;

    public delegate void ReturnFunction();

    public delegate void ReturnFunctionWithVal(string data);

    private RectTransform _rectTransform;
    public RectTransform RectTransform
    {
        get { return _rectTransform ?? (_rectTransform = transform.GetComponent<RectTransform>()); }
    }

    public float Size
    {
        get
        {
            // Zero means the size has not been measured yet. The int cast truncates, so a size
            // below 1 is re-measured on every call. Once set, later layout changes are not picked
            // up.
            if ((int)_size == 0)
            {
                _size = IsVertical ? RectTransform.rect.size.y : RectTransform.rect.size.x;
            }
            return _size;
        }
    }

    public float HalfSize
    {
        get
        {
            if ((int)_halfSize == 0)
            {
                _halfSize = Size / 2f;
            }
            return _halfSize;
        }
    }

    private Vector3 LastPosition;


    public Assets.APIManager.ReturnFunction ButtonClick;
    #endregion

    public abstract int GetTotalItemsInList(ReturnFunction returnFunc);
    public abstract void UpdateToNew(int pos, int PosInItemsList);

    /// <summary>
    /// The get id, base class overrides this to return the ID of the held data
    /// </summary>
    /// <returns>The ID, unless overriden</returns>
    public virtual int GetID()
    {
        return ID;
    }

    public virtual int GetIndexOfPrefabAt(int i)
    {
        return -1;
    }
    /// <summary>
    /// This returns the neighbouring position. With isInfinit the ends wrap, otherwise null is
    /// returned past them. E.g. with 5 items, Pos 4 going high gives 0 or null.
    /// </summary>
    public virtual int? GetNext(bool isHigh, bool isInfinit)
    {
        //+1      : Is High
        //-1      : Is Low

        int goTo = isHigh ? Pos + 1 : Pos - 1;
        if (goTo < 0)
        {
            return isInfinit ? GetTotalItemsInList(null) - 1 : (int?)null;
        }
        else if (goTo > GetTotalItemsInList(null) - 1)
        {
            return isInfinit ? 0 : (int?)null;
        }
        if (goTo == 20 && GetTotalItemsInList(null) == 20)
        {
            Debug.Log("position is 20");
        }


        return goTo;
    }

    /// <summary>
    /// Checks the position neccessary based on size-pos
    /// </summary>
    protected virtual void CheckPos()
    {
        int total = GetTotalItemsInList(null);
        // Only one wrap is applied, so Pos must lie in -total to 2*total-1. E.g. with total 5, -1
        // becomes 4 and 6 becomes 1.
        if (Pos < 0) { Pos = total + Pos; }
        else if (Pos > total - 1) { Pos = 0 + (Pos - total); }
    }

    /// <summary>
    /// Gets the id of the center item, the implemented base class overrides this to give exact case information
    /// </summary>
    /// <returns>0, unless overriden</returns>
    public virtual int GetCenter()
    {
        return 0;
    }
    public virtual void GetMoreIfAvailable(ReturnFunctionWithVal callbackFunction, bool isLeft) { }
    /// <summary>
    /// Called from IbeginDrag to know where the last position was
    /// </summary>
    public void OnDragUp(BaseEventData data)
    {
        // Each item closes the tutorial modal on its own first drag.
        if (isFirst)
        {
            ModalManager.Instance.RemoveModal(ModalTypes.Tutorials);
            isFirst = false;
        }
        isDragging = true;
        // The start point is kept so that the end of the drag can tell a tap from a real drag.
        LastPosition = (data as PointerEventData).position;
        this.GetComponentInParent<AvatarScroller>().OnBeginDrag(data as PointerEventData);
    }

    /// <summary>
    /// This method is used for dragging the object when the user clicks on it and moves it
    /// </summary>
    public void OnDrag(BaseEventData data)
    {
        this.GetComponentInParent<AvatarScroller>().OnDrag(data as PointerEventData);
    }

    /// <summary>
    /// Called from IEndDrag to get the distance the user has dragged.
    /// </summary>
    public void OnDragDown(BaseEventData data)
    {

        Vector2 currentPos = (data as PointerEventData).position;

        float dist = Vector3.Distance(LastPosition, currentPos);

        isDragging = false;
        // A drag that ends less than SENSITIVITY (15) screen pixels from where it began counts as
        // a click.
        if (ButtonClick != null && dist < SENSITIVITY)
        {
            try
            {
                // DynamicInvoke wraps handler exceptions, so the inner exception is logged.
                // Catching it still lets OnEndDrag reach the scroller.
                ButtonClick.DynamicInvoke(System.String.Empty);
            }
            catch (System.Exception e) { LoggingManager.Instance.logError("Click failed: " + (e.InnerException ?? e)); }
        }
        this.GetComponentInParent<AvatarScroller>().OnEndDrag(data as PointerEventData);
    }

    /// <summary>
    ///     Moves the dragged item by the set sensitivity value
    /// </summary>
    public void MoveItem(float diff)
    {
        if (transform != null)
        {
            // Only the scroll axis moves. The other axis and z are reset to 0.
            transform.localPosition = !IsVertical
                ? new Vector3(transform.localPosition.x + diff, 0f, 0f)
                : new Vector3(0f, transform.localPosition.y + diff, 0f);
        }
        else
        {
            Debug.Log("Scroller hit a null");
        }

    }
}
