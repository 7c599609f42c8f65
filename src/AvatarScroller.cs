/*
 * Lays out ScrollerItem children in a horizontal row or vertical column inside this object's
 * RectTransform and moves them by dragging, by a decaying fling velocity and by snapping to the
 * centre or to an end. Start measures screen dpi and canvas size and calls SetupScroller, which
 * asks the first item for the data count and builds just enough items to fill the canvas plus up
 * to two more. Each frame Update calls DragItems while a drag is active (set by
 * OnBeginDrag/OnEndDrag), then animates, snaps and checks whether an item must be recycled from
 * one end to the other or the list grown. Every step shares _items (ordered left/top to
 * right/bottom), the _center index, _totalSize and _countCanFit. At the vertical ends the items
 * are asked for more data, and UpdateRightFinished/UpdateLeftFinished receive the result; the
 * SelectedIDChanged, FinishedInit and Moving events report to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AvatarScroller : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {

    public bool IsVertical;
    public bool ShouldSelectNextIfMoveAny;

    public float ScrollSpeed = 2.0f;
    /// <summary>
    /// Maximum seconds between the last drag frame and release for a fling; SetVelocity zeroes the
    /// velocity when _deltaTimeDrag is at or above it.
    /// </summary>
    public float Secondstilcancelvelocity = 0.5f;
    public float SmallScale = 0.5f;
    public float LargeScale = 1.0f;
    public float Drag = 20.0f;
    /// <summary>
    /// Percent of the canvas size by which the vertical stopping points are pulled inward; with a
    /// positive value on a vertical scroller SetupScroller also turns CanUpdate on.
    /// </summary>
    public float PercentToScrollExtra = 10.0f;
    public float BounceBack = 10;
    /// <summary>
    /// Velocities are compared against Maxvelocity * 10, so the default 40 gives thresholds of 400
    /// (fling cap before dpi), 360 (90% trigger for loading more) and 200 (half, used by
    /// CheckStopPosition).
    /// </summary>
    public int Maxvelocity = 40;
   public bool IsInfinit = true;
     public bool StartFromCenter = true;
    public bool ShouldSnapToCenter = true;

    public GameObject OverrideStartPrefab;
    public GameObject StartingPrefabToUse;
    public List<GameObject> PossiblePrefabsToUse;
    public GameObject NoItemsInListPrefab;
    private GameObject _noItemsInList;

    /// <summary>
    /// Fallback used when Screen.dpi reports 0; Start derives _dpiScale = 100 / dpi and
    /// _dpiScrollScale = dpi / 100, so a 200 dpi screen gives 0.5 and 2.
    /// </summary>
    private float _dpi = 100.0f; 
    private float _canvasSize;
    private float _halfCanvasSize;
    /// <summary>
    /// Estimated number of items that fit in the canvas; CreateItems keeps adding until the list
    /// holds _countCanFit + 2 items, so an off-screen buffer exists for recycling.
    /// </summary>
    private int _countCanFit;
    /// <summary>
    /// Running sum of the Size of every item in _items; creation, recycling and removal adjust it
    /// and compare it against _canvasSize.
    /// </summary>
    private float _totalSize;
    private float _bottomStoppingPoint;
    private float _topStoppingPoint;

    private float _start;
    /// <summary>
    /// Ordered from the left/top end to the right/bottom end; neighbours are positioned edge to
    /// edge from this order.
    /// </summary>
    public List<ScrollerItem> _items { get; private set; }
    private bool _selectedCenter;

    /// <summary>
    /// Data index around which the first items are set up when snapping to centre;
    /// UpdateItemsKeepLocation overwrites it before appending.
    /// </summary>
    private int _centerInResourceList;
    /// <summary>
    /// Index into _items (not the data index) of the selected item; shifted whenever items are
    /// inserted or recycled so it keeps pointing at the same item.
    /// </summary>
    private int _center;
    private int _totalItemsExistant;

    /// <summary>
    /// Hold realtimeSinceStartup timestamps during a drag; OnEndDrag turns them into durations:
    /// time since the stroke began or last reversed, and time since the last drag frame.
    /// </summary>
    private float _timeDragging = 0.0f;
    private float _deltaTimeDrag = 0.0f;

    private float _currentVelocity;
    private bool _isAnimating;
    private float _lastPos;
    /// <summary>
    /// Null until the first drag frame sets it; while null, CanMove refuses movement on a
    /// non-infinite scroller.
    /// </summary>
    private bool? _movingLeft;
    private float _dpiScale;
    private float _dpiScrollScale;

    public delegate void CurrentIDChanged (int id);
    public event CurrentIDChanged SelectedIDChanged;
    public event CurrentIDChanged FinishedInit;
    public event CurrentIDChanged Moving;

    public bool ShouldScroll = true;
    public bool CanUpdate;
    private bool _isUpdateingRight;
    private bool _isUpdatingLeft;
    private bool _shouldSnapToRight;
    private bool _shouldSnapToLeft;
    private bool _hasDeletedExtra;
    private bool DefaultShouldScroll;
    /// <summary>
    /// Requests for more data are only made once UtcNow passes these; each request pushes them one
    /// minute ahead, and the left one starts one minute after construction, so no top request
    /// happens in the first minute.
    /// </summary>
    public System.DateTime LastRightUpdateTry;
    private System.DateTime _lastLeftUpdateTry = System.DateTime.UtcNow.AddMinutes(1);

    /// <summary>
    /// Screen.dpi can report 0, hence the fallback; the int cast also treats values below 1 as 0.
    /// scalerRatio converts screen pixels into reference-resolution canvas units for drag deltas.
    /// </summary>
    public void Start() {
        if((int)Screen.dpi != 0) {
            _dpi = Screen.dpi; 
        }

        DefaultShouldScroll = ShouldScroll;
        _dpiScale = 100.0f / _dpi;
        _dpiScrollScale = _dpi / 100.0f;
        _canvasSize = GetCanvasSize();
        _halfCanvasSize = _canvasSize / 2;
        SetupScroller();
        scalerRatio = Main.Instance.CanvasScaler.referenceResolution.x /  Screen.width;
    }

    public int countInitialized = 0;

    /// <summary>
    /// Rebuilds the whole list, so it can be called again after the data changes; SetupItem hands
    /// it to GetTotalItemsInList as the callback. The first item is created only as a probe to read
    /// the data count and is destroyed before the real items are built.
    /// </summary>
    public void SetupScroller() {
        
        // Counts calls so the empty-list prefab is only shown from the second setup on.
        countInitialized++;
        if(_items != null) {
            foreach(var item in _items) {
                DestroyObject(item.gameObject);
            }
            _items.Clear();
        }
        if(_noItemsInList != null) {
            DestroyObject(_noItemsInList);
        }
        _currentVelocity = 0.0f;
        _isAnimating = false;

        if(StartingPrefabToUse == null) {
            LoggingManager.Instance.debugLog("!!!!!!!!!Prefab is not properly attached to scroller!!!!!!!!!");
            return;
        }

        _items = new List<ScrollerItem>() {
            CreateNewObject( OverrideStartPrefab == null ? StartingPrefabToUse : OverrideStartPrefab).GetComponent<ScrollerItem>()
        };

        // pos 0 with isFirst takes SetupItem's first branch, which stores _totalItemsExistant and
        // _centerInResourceList and fills the probe only when data exists.
        SetupItem(0, 0, _items.First(), true, true);

        // With no data the probe is removed and both scrolling and end updates are switched off,
        // leaving Update to return early on the empty list.
        if(_totalItemsExistant == 0) {
            if (countInitialized >1 && NoItemsInListPrefab != null) {
                CreateNewObject(NoItemsInListPrefab);
                //kept to be destroyed by the next setup: the object made is the last child (CreateNewObject gives null for one without a ScrollerItem)
                _noItemsInList = transform.GetChild(transform.childCount - 1).gameObject;
            }

            DestroyObject( _items[0].gameObject);
            _items.Clear();
            ShouldScroll = false;
            CanUpdate = false;
            return;
        } else {
            DestroyObject( _items[0].gameObject);
            _items.Clear();
        }


        // A single item cannot wrap, so GetNext and CanMove treat the list as finite.
        if(_totalItemsExistant == 1) {
            IsInfinit = false;
        }

        CreateItems(true);

        if(PercentToScrollExtra > 0 && IsVertical) {
            CanUpdate = true;
        }

        // && binds tighter than ||, so this reads (content shorter than canvas and finite) or
        // exactly one item.
        if(_totalSize < _canvasSize && !IsInfinit || _totalItemsExistant == 1) {
            ShouldScroll = false;
        } else if(_totalSize < _canvasSize && IsInfinit && _items.Count < _countCanFit + 2) {
            CreateItems(true);
            if(DefaultShouldScroll) {
                ShouldScroll = true;
            }
        } else if( _totalSize > _canvasSize && DefaultShouldScroll ) {
            ShouldScroll = true;
        }


        if(ShouldSnapToCenter) {
            // The middle item is placed at the origin; PositionItems then lays the others out from
            // it.
            _items[_items.Count / 2].transform.localPosition = new Vector3(0, 0, 0);
        }

        PositionItems( StartFromCenter ? _items.Count / 2 : 0);

        _isUpdateingRight = false;

       

        if(IsVertical) {
            // Example: canvas 1000 and PercentToScrollExtra 10 give a half size of 500, a bottom
            // stop of -400 when scrolling (-500 otherwise) and a top stop of 400.
            _bottomStoppingPoint = ShouldScroll ? -_halfCanvasSize + _canvasSize * (PercentToScrollExtra / 100) : -_halfCanvasSize;
            _topStoppingPoint = _halfCanvasSize - _canvasSize * (PercentToScrollExtra / 100);
        }

        _center = _items.Count / 2;
        

        if(SelectedIDChanged != null) {
            SelectedIDChanged.DynamicInvoke(_items[_center].GetID());
        }

        // Only the starting item is enlarged here; the others keep SmallScale from CreateNewObject
        // until the first move rescales them.
        _items[ StartFromCenter ? _items.Count / 2 : 0].transform.localScale = new Vector2(LargeScale, LargeScale);



        if(!IsVertical) {
            // Called twice so that a gap at either end can be filled, one recycle or growth per
            // call.
            CheckToTeleportLeftOrRight();
            CheckToTeleportLeftOrRight();
        }

        if(FinishedInit != null) {
            FinishedInit.DynamicInvoke(_items[_center].GetID());
        }
    }

    /// <summary>
    /// Re-reads the data count and refreshes items in place without moving them: appends items if
    /// the data grew, refreshes items whose Pos is still valid, drops or recycles the rest, then
    /// recomputes scrolling and the bottom stop.
    /// </summary>
    public void UpdateItemsKeepLocation() {

        List<ScrollerItem> itemsToRemove = new List<ScrollerItem>();
        int newCount = _items[0].GetTotalItemsInList(null);
        _totalItemsExistant = newCount;

        if(newCount > _items.Count) {
            var oldCount = _items.Count;
            // Sets the data index that CreateItems starts from when it sets up the appended items.
            _centerInResourceList = oldCount - 1;
            CreateItems();
            if(_items.Count != oldCount) {
                PositionItems(_center);

                CheckStopPosition();
            }
        }

        // Iterates a copy because TeleportRightToLeft rearranges _items inside the loop.
        foreach(var item in _items.ToList()) {
            if(item.Pos < newCount) {
                item.UpdateToNew(item.Pos, item.PosInItemsList);
            } else if( _items.Count > newCount - itemsToRemove.Count) {
                    itemsToRemove.Add(item);
            }else if( _items.First().GetNext(false, IsInfinit) != null) {
                TeleportRightToLeft();
            }
        }

        foreach(var item in itemsToRemove) {
            _totalSize -= item.Size;
            DestroyObject(item.gameObject);
            _items.Remove(item);
        }

        if(_totalSize < _canvasSize && !IsInfinit || _totalItemsExistant == 1  ) {
            ShouldScroll = false;
        } else if(_totalItemsExistant > _countCanFit && DefaultShouldScroll) {
            ShouldScroll = true;
        }

        // Unlike SetupScroller this recomputes only the bottom stop; the top stop is left as it
        // was.
        _bottomStoppingPoint = ShouldScroll ? -_halfCanvasSize + _canvasSize * (PercentToScrollExtra / 100) : -_halfCanvasSize;
        CheckStopPosition();
    }

    /// <summary>
    /// Callback given to GetMoreIfAvailable by GetMoreRight. Non-empty data while a request is
    /// pending bounces the content back upward and clears the throttle by recording the current
    /// time; empty data snaps the last item to the bottom. The pending flag is cleared either way.
    /// </summary>
    public void UpdateRightFinished(string data) {
        if(data != string.Empty && _isUpdateingRight) {
            _currentVelocity = -BounceBack;
            _isAnimating = true;
            _shouldSnapToRight = false;
            LastRightUpdateTry = System.DateTime.UtcNow;

            _totalItemsExistant = _items[0].GetTotalItemsInList(null);
            if(_totalItemsExistant > _countCanFit && DefaultShouldScroll) {
                ShouldScroll = true;
            } else {
                ShouldScroll = false;
            }
        } else {
            _shouldSnapToRight = true;
            _isAnimating = true;
        }

        _isUpdateingRight = false;
    }

    /// <summary>
    /// Callback for the top request made in CanMoveVertical. Non-empty data lifts the one-minute
    /// throttle, refreshes the items in place and snaps the first item to the top if it sits below
    /// it; empty data just snaps.
    /// </summary>
    public void UpdateLeftFinished(string data) {
        LastRightUpdateTry = System.DateTime.UtcNow;
        if(data != string.Empty) {
            _lastLeftUpdateTry = System.DateTime.UtcNow;
            UpdateItemsKeepLocation();
            if(_items[0].transform.localPosition.y < _halfCanvasSize - _items[0].HalfSize) {
                _isAnimating = true;
                _shouldSnapToLeft = true;
            }
        } else {
            _shouldSnapToLeft = true;
            _isAnimating = true;
        }

        _isUpdatingLeft = false;
    }

    /// <summary>
    /// Width for a horizontal scroller, height for a vertical one, from this object's
    /// RectTransform.
    /// </summary>
    private float GetCanvasSize() {
        return !IsVertical ? transform.GetComponent<RectTransform>().rect.size.x : transform.GetComponent<RectTransform>().rect.size.y;
    }

    /// <summary>
    /// Adds items at the right end (isRight) or the left end until _totalSize reaches the canvas
    /// size, then up to two more as an off-screen buffer. The data index comes from GetNext on the
    /// end item, and the prefab from GetIndexOfPrefabAt, with -1 meaning StartingPrefabToUse;
    /// OverrideStartPrefab is only used for the very first item of an empty list.
    /// </summary>
    private void CreateItems(bool isFirstTime = false, bool isRight = true) {
        // Shrinks the fit estimate to the current count when the canvas is not yet full, so the
        // loop below recounts from there.
        if(_totalSize < _canvasSize && _items.Count < _countCanFit){
            _countCanFit = _items.Count;
        }

        int numCreated = 0;
        if(_items.Count == 0) {
            _totalSize = 0;
        }
        int? pos = (_items.Count == 0) ? 0 : (isRight ? _items.Last().GetNext(true, IsInfinit) : _items.First().GetNext(false, IsInfinit));
        // Returns without adding when there is no further data index at that end.
        if(_items.Count != 0 && (!pos.HasValue || (pos.HasValue && pos.Value > _totalItemsExistant || pos.HasValue && pos.Value < 0 ))){
            return;
        }

        while( _totalSize < _canvasSize && _items.Count < _totalItemsExistant  && pos < _totalItemsExistant && pos > -1) {

            int? oldPrefabIndex = _items.Count == 0 ? -1 : _items.Last().GetIndexOfPrefabAt(pos.Value);
            if(_items.Count == 0 || PossiblePrefabsToUse == null || PossiblePrefabsToUse.Count == 0 || oldPrefabIndex == -1) {
                _items.Insert(isRight ? _items.Count : 0, CreateNewObject(OverrideStartPrefab == null || _items.Count != 0 ? StartingPrefabToUse : OverrideStartPrefab).GetComponent<ScrollerItem>());
            } else {
                _items.Insert(isRight ? _items.Count : 0, CreateNewObject(PossiblePrefabsToUse[(int)oldPrefabIndex]).GetComponent<ScrollerItem>());
            }
            numCreated++;
            // Only items created by this loop count toward the fit estimate; the two buffer items
            // below do not.
            _countCanFit++;

            if(isRight) {
                if(pos.HasValue) {
                    pos++;
                }
            } else if(pos.HasValue) {
                pos--;
            }
            _totalSize += (isRight ? _items.Last() : _items.First()).Size;
        }

        // First buffer item; in infinite mode it is added even when pos is out of range, since
        // GetNext wraps.
        if( ((_items.Count < _totalItemsExistant && _items.Count < _countCanFit + 2 )|| (IsInfinit && _items.Count < _countCanFit + 2)) && ((pos.Value < _totalItemsExistant && pos.Value > -1) || IsInfinit)) {
            int? oldPrefabIndex = _items.Count == 0 ? -1 : _items.Last().GetIndexOfPrefabAt(pos.Value);
            _items.Insert(isRight ? _items.Count : 0, CreateNewObject(oldPrefabIndex == -1 ? StartingPrefabToUse : PossiblePrefabsToUse[(int)oldPrefabIndex]).GetComponent<ScrollerItem>());


            if(isRight) {
                if(pos.HasValue) {
                    pos++;
                }
            } else if(pos.HasValue) {
                pos--;
            }
            numCreated++;
            _totalSize += (isRight ? _items.Last() : _items.First()).Size;
        }
        // Second buffer item, under the same condition.
        if( ((_items.Count < _totalItemsExistant && _items.Count < _countCanFit + 2 )|| (IsInfinit && _items.Count < _countCanFit + 2)) && ((pos.Value < _totalItemsExistant && pos.Value > -1) || IsInfinit)) {
            int? oldPrefabIndex = _items.Last().GetIndexOfPrefabAt(pos.Value);
            _items.Insert(isRight ? _items.Count : 0, CreateNewObject(oldPrefabIndex == -1 ? StartingPrefabToUse : PossiblePrefabsToUse[(int)oldPrefabIndex]).GetComponent<ScrollerItem>());

            if(isRight) {
                if(pos.HasValue) {
                    pos++;
                }
            } else if(pos.HasValue) {
                pos--;
            }
            numCreated++;
            _totalSize += (isRight ? _items.Last() : _items.First()).Size;
        }



        if(!isRight) {
            //the new items are in front, each set up as the one before its right neighbour; the center item stays
            _center += numCreated;
            // Example: two items created in front and _center 3 becomes 5; item 1 is filled from
            // item 2's previous index, then item 0 from item 1's.
            for(int count = numCreated - 1; count >= 0; count--) {
                var prevPos = _items[count + 1].GetNext(false, IsInfinit);
                if(prevPos != null) {
                    _items[count].UpdateToNew((int)prevPos, count);
                }
            }
            return;
        }

		// Only the last numCreated items are set up. With snapping to centre,
		// _centerInResourceList 10 and five new items, the data indices run 8 to 12; otherwise
		// they start at 0. When isFirstTime is false, SetupItem takes each index from the item
		// before instead.
		for(int i = ShouldSnapToCenter ? _centerInResourceList - _items.Count / 2 : 0,count = _items.Count - numCreated, limit = count + numCreated; count < limit; count ++,i++) {
            SetupItem(i, count, _items[count], isFirstTime);
        }
    }

    /// <summary>
    /// Keeps the item at middle where it is and places every other item edge to edge outward from
    /// it.
    /// </summary>
    private void PositionItems(int middle) {
        PositionRightItems(middle);
        PositionLeftItems(middle);
    }

    private void PositionRightItems(int middle) {
        for(int i = middle + 1; i < _items.Count; i++) {
            var item = _items[i];
            // Horizontal items go right with increasing x, vertical ones down with decreasing y.
            // Example: middle at 0 with HalfSize 50 and a next item with HalfSize 30 puts the next
            // centre at 80 (or -80 vertically).
            item.transform.localPosition = !IsVertical ? new Vector3(_items[i - 1].transform.localPosition.x + _items[i - 1].HalfSize + item.HalfSize, 0, 0) :
                                                         new Vector3(0, _items[i - 1].transform.localPosition.y - _items[i - 1].HalfSize - item.HalfSize, 0);
        }
    }

    private void PositionLeftItems(int middle) {
        for(int i = middle - 1; i >= 0; i--) {
            var item = _items[i];
            item.transform.localPosition = !IsVertical ? new Vector3(_items[i + 1].transform.localPosition.x - _items[i + 1].HalfSize - item.HalfSize, 0, 0) :
                                                         new Vector3(0, _items[i + 1].transform.localPosition.y + _items[i + 1].HalfSize + item.HalfSize, 0);
        }
    }

    /// <summary>
    /// Instantiates the prefab under this transform at SmallScale, zeroes its position and copies
    /// the prefab's offsets and anchored position. These are copied last, so the prefab's layout
    /// wins over the zeroed position. Returns null when the prefab has no ScrollerItem, after the
    /// object has already been parented.
    /// </summary>
    private GameObject CreateNewObject(GameObject prefabToUse) {
        GameObject newObject = GameObject.Instantiate(prefabToUse, prefabToUse.transform.position, prefabToUse.transform.rotation);

        if(newObject == null) {
            return null;
        }

        newObject.transform.SetParent(transform);

        newObject.transform.localScale = new Vector2(SmallScale, SmallScale);
        newObject.transform.position = new Vector3(0, 0, 0);
        newObject.transform.localPosition = new Vector3(0, 0, 0);

        RectTransform newObjectRect = newObject.transform.GetComponent<RectTransform>(); 
        RectTransform prefabRect = (prefabToUse.transform ).GetComponent<RectTransform>(); 

        newObjectRect.offsetMax = prefabRect.offsetMax;
        newObjectRect.offsetMin = prefabRect.offsetMin;
        newObjectRect.anchoredPosition = prefabRect.anchoredPosition;

        var t = newObject.transform.GetComponent<ScrollerItem>();
        if(t == null) {
            LoggingManager.Instance.debugLog("!!!!!Given Prefab for AvatarScroller must contain a component ScrollerItem!!!!!");
            return null;
        }
        t.IsVertical = IsVertical;

        return newObject;
    }

    /// <summary>
    /// Fills an item with data in one of three ways. The first item of a setup reads the data count
    /// (registering SetupScroller as the callback) and the centre. An item already in the list,
    /// when the given index is not to be used, takes the index after its left neighbour's. Any
    /// other case uses pos directly.
    /// </summary>
    private void SetupItem(int pos, int posInItemsList, ScrollerItem scrollerItem, bool useGivenLocation, bool isFirst = false) {
        if(pos == 0 && isFirst) {
            _totalItemsExistant = scrollerItem.GetTotalItemsInList(new ScrollerItem.ReturnFunction(SetupScroller));
            _centerInResourceList = scrollerItem.GetCenter();
            if(_totalItemsExistant > 0 && _items != null) {
                scrollerItem.UpdateToNew(pos, _items.Count);
            }
        }else if(_items.Count > posInItemsList && !useGivenLocation) {
            var nextPos = _items[posInItemsList - 1].GetNext(true, IsInfinit);
            if(nextPos != null) {
                scrollerItem.UpdateToNew((int)nextPos, posInItemsList);
            }
        } else {
            scrollerItem.UpdateToNew(pos, posInItemsList);
        }
    }

    /// <summary>
    /// Recycles the first item to the right end when the right end leaves a gap. The GameObject is
    /// reused when the next data index needs the same prefab; otherwise a new one is created and
    /// the old one destroyed. The list then shifts left by one.
    /// </summary>
    private void TeleportLeftToRight() {
        var nextPos = _items.Last().GetNext(true, IsInfinit);
        if(!IsInfinit && nextPos == null) {
            return;
        }

        _totalSize -= _items.First().Size;

        int prefabInt = nextPos == null ? -1 : _items.Last().GetIndexOfPrefabAt((int)nextPos);

        ScrollerItem newScrollerItem = _items.First().IndexOfPrefab == prefabInt ? _items.First() : CreateNewObject(prefabInt == -1 ? StartingPrefabToUse : PossiblePrefabsToUse[prefabInt]).GetComponent<ScrollerItem>();


        SetupItem((int)nextPos, 0, newScrollerItem, true);


        if(newScrollerItem == null) {
            return;
        }

        if(_items.First().IndexOfPrefab != prefabInt) {
            Destroy(_items.First().gameObject);
        }


        for(int i = 0; i < _items.Count; i++) {
            if(_items.Count - 1 >= i + 1) {
                _items[i] = _items[i + 1];
            } else {
                // At the last slot _items[i] is still the old last item, so the new item starts
                // there and PositionRightItems then moves it beside its left neighbour.
                newScrollerItem.transform.localPosition = _items[i].transform.localPosition;
                _items[i] = newScrollerItem;
            }
        }

        _totalSize += _items.Last().Size;

        // Grows the list if recycling left the canvas short or under the buffer size.
        if(_totalSize < _canvasSize || _items.Count < _countCanFit + 2) {
            CreateItems();
        }


        PositionRightItems(_items.Count / 2);

        // The same index now holds the next data item, so listeners are told of the new selection
        // unless the index would fall off the end.
        if(_center == _items.Count - 1) {
            _center--;
        } else {
            if(SelectedIDChanged != null) {
                SelectedIDChanged.DynamicInvoke(_items[_center].GetID());
            }
        }

        // Frees assets left unreferenced by a destroyed item.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Mirror of TeleportLeftToRight: recycles the last item to the front with the data index
    /// before the first item, and shifts the list right through recurseBubble.
    /// </summary>
    private void TeleportRightToLeft() {
        var nextPos = _items[0].GetNext(false, IsInfinit);
        if(!IsInfinit && nextPos == null) {
            return;
        }

        _totalSize -= _items.Last().Size;

        int prefabInt = nextPos == null ? -1 : _items.First().GetIndexOfPrefabAt((int)nextPos);

        ScrollerItem newScrollerItem = _items.Last().IndexOfPrefab == prefabInt ? _items.Last() : CreateNewObject(prefabInt == -1 ? StartingPrefabToUse : PossiblePrefabsToUse[prefabInt]).GetComponent<ScrollerItem>();


        SetupItem((int)nextPos, 0, newScrollerItem, true);

        if(newScrollerItem == null) {
            return;
        }
        if(_items.Last().IndexOfPrefab != prefabInt) {
            Destroy(_items.Last().gameObject);
        }

        recurseBubble(newScrollerItem, 0);
        _totalSize += _items.First().Size;

        if(_totalSize < _canvasSize || _items.Count < _countCanFit + 2) {
            CreateItems(false, false);
        }

        PositionRightItems(_items.Count / 2);
        PositionLeftItems(_items.Count / 2);

        if(_center == 0) {
            _center++;
        } else {
            if(SelectedIDChanged != null) {
                SelectedIDChanged.DynamicInvoke(_items[_center].GetID());
            }
        }
        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Shifts _items one slot right from index i and puts NewObject at i, dropping the last
    /// element. Example: [A,B,C] with N at 0 becomes [N,A,B]. It recurses once per element, so the
    /// depth equals the item count.
    /// </summary>
    private void recurseBubble(ScrollerItem NewObject, int i) {
        if(_items.Count > i + 1) {
            recurseBubble(_items[i], i + 1);
        }

        _items[i] = NewObject;
    }




    /// <summary>
    /// Infinite lists are never blocked; otherwise movement waits until a drag direction exists and
    /// then goes to the axis-specific check.
    /// </summary>
    private bool CanMove(float diff, bool isOnDrag = false) {
        if(IsInfinit) {
            return true;
        }

        if(_movingLeft == null) {
            return false;
        }

        if(IsVertical) {
            return CanMoveVertical(diff, isOnDrag);
        } else if(!IsVertical) {
            return CanMoveHorizontal(diff);
        }
        return true;
    }

    /// <summary>
    /// Movement is allowed while there is more data beyond the leading end. At the last item it is
    /// refused when the move would bring that end item's outer edge inside the canvas edge.
    /// </summary>
    private bool CanMoveHorizontal(float diff) {
        if(_movingLeft != null && _movingLeft.Value) {
            if(_items.First().GetNext(false, IsInfinit) != null) {
                return true;
            } else if(_items[0].transform.localPosition.x + diff > -_halfCanvasSize + _items[0].HalfSize) {
                return false;
            }
        } else {
            if(_items.Last().GetNext(true, IsInfinit) != null) {
                return true;
            } else if(_items.Last().transform.localPosition.x + diff < _halfCanvasSize - _items.Last().HalfSize) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Decides whether a vertical move may happen and handles the ends. Pulling the first item
    /// below the top stop with no earlier data either starts a top load (during a drag, or when
    /// flinging above 90% of Maxvelocity * 10, once the throttle allows and CanUpdate is set) or
    /// requests a snap to the top. The bottom end works the same way with GetMoreRight.
    /// </summary>
    private bool CanMoveVertical(float diff, bool isOnDrag) {
        if(!_isUpdatingLeft) {
            if(_items[0].GetNext(false, IsInfinit) == null) {
                if(_items == null || _items.Count == 0) {
                    return false;
                }
                if(_items[0].transform.localPosition.y + diff < (_topStoppingPoint - _items[0].HalfSize )) {
                    if(!_isUpdatingLeft) {
                        if(isOnDrag || _currentVelocity > ( Maxvelocity * 10) * 0.9f) {
                            if(System.DateTime.UtcNow > _lastLeftUpdateTry && CanUpdate) {
                                _isUpdatingLeft = true;
                                _lastLeftUpdateTry = System.DateTime.UtcNow.AddMinutes(1);
                                _items[0].GetMoreIfAvailable(UpdateLeftFinished, true);
                            } else {
                                _shouldSnapToLeft = true;
                            }
                        } else {
                            _shouldSnapToLeft = true;
                        }
                    }
                    return false;
                }
            } else {
                if(_items[0].GetNext(false, IsInfinit) == null && _items[0].transform.localPosition.y + diff < (_topStoppingPoint - _items[0].HalfSize )) {
                    _currentVelocity = -BounceBack;
                    _isAnimating = true;
                    return false;
                }
            }
        } else {
            // While a top load is pending, reaching the top stop only bounces back.
            if(_items[0].GetNext(false, IsInfinit) == null && _items[0].transform.localPosition.y + diff < (_topStoppingPoint - _items[0].HalfSize )) {
                _currentVelocity = -BounceBack;
                _isAnimating = true;
                return false;
            }
        }

        // Content that does not scroll but can load more may still be pulled in this direction so
        // the bottom load can be triggered.
        if(!ShouldScroll && CanUpdate && !_movingLeft.Value) {
            return true;
        }

        if(!_isUpdateingRight) {
            if(_items.Last().GetNext(true, IsInfinit) == null) {
                if(_items.Last().transform.localPosition.y + diff > (_bottomStoppingPoint + _items.Last().HalfSize )) {
                    if(!_isUpdateingRight) {
                        // Example: with Maxvelocity 40 a fling must be faster than -360 to trigger
                        // loading at the bottom.
                        if(isOnDrag || _currentVelocity < -((Maxvelocity * 10) * 0.9f)) {
                            if(System.DateTime.UtcNow > LastRightUpdateTry && CanUpdate) {
                                GetMoreRight();
                                _currentVelocity = BounceBack;
                            } else {
                                if(ShouldScroll && CanUpdate) {
                                    _shouldSnapToRight = true;
                                }
                            }
                        } else {
                            if(ShouldScroll && CanUpdate) {
                                _shouldSnapToRight = true;
                            }
                        }
                    }
                    return false;
                }
            } else {
                if(_items.Last().GetNext(true, IsInfinit) == null && _items.Last().transform.localPosition.y + diff > (_bottomStoppingPoint + _items.Last().HalfSize )) {
                    _currentVelocity = BounceBack;
                    _isAnimating = true;
                    return false;

                }
            }
        } else {
            if(_items.Last().GetNext(true, IsInfinit) == null && _items.Last().transform.localPosition.y + diff > (_bottomStoppingPoint + _items.Last().HalfSize )) {
                _currentVelocity = BounceBack;
                _isAnimating = true;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Marks a bottom load as pending, throttles further tries for one minute and asks the last
    /// item for more, with UpdateRightFinished as the callback.
    /// </summary>
    public void GetMoreRight() {
        _isUpdateingRight = true;
        LastRightUpdateTry = System.DateTime.UtcNow.AddMinutes(1);
        _items.Last().GetMoreIfAvailable(UpdateRightFinished, false);
    }

    /// <summary>
    /// Left empty: Update calls DragItems every frame while _isDragging is set, reading the pointer
    /// directly.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
    }

    /// <summary>
    /// Clears any pending snap and the per-drag selection, stops animation and records the start
    /// position along the scroll axis in screen pixels, plus start timestamps for SetVelocity.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
        _isDragging = true;
        _shouldSnapToRight = false;
        _shouldSnapToLeft = false;
        _selectedCenter = false;
        _timeDragging = Time.realtimeSinceStartup;
        _deltaTimeDrag = Time.realtimeSinceStartup;
        _isAnimating = false;
        _start = !IsVertical ? eventData.position.x : eventData.position.y;
        _lastPos = _start;
    }

    public void OnEndDrag(PointerEventData eventData) {
        _isDragging = false;

        // With ShouldSelectNextIfMoveAny, any drag picks the neighbour in the drag direction
        // (wrapping through CheckPos) and returns before a velocity is set; the test reads x even
        // on a vertical scroller.
        if(ShouldSelectNextIfMoveAny && !_selectedCenter) {
            if(_movingLeft != null) {

                if(_items[_center].transform.localPosition.x > 0 && _movingLeft.Value) {
                    SetCenterByPositon(CheckPos(_center - 1));
                    return;
                }
            }
            if(_movingLeft != null) {
                if(_items[_center].transform.localPosition.x < 0 && !_movingLeft.Value) {
                    SetCenterByPositon(CheckPos(_center + 1));
                    return;
                }
            }
        }

        // Converts the timestamps into durations: stroke length and time since the last drag
        // frame.
        _timeDragging = Time.realtimeSinceStartup - _timeDragging;
        _deltaTimeDrag = Time.realtimeSinceStartup - _deltaTimeDrag;

        _shouldSnapToLeft = false;
        SetVelocity(eventData);
        // May set a snap flag before animation starts, so a release past an end springs back.
        CheckStopPosition();
        _isAnimating = true;
        _hasDeletedExtra = false;
    }

    /// <summary>
    /// Vertical only. Requests a snap when an end item has come inside the canvas with no more data
    /// beyond it, unless a fast fling (beyond half of Maxvelocity * 10) is still heading there.
    /// Returns on an empty list.
    /// </summary>
    public void CheckStopPosition() {
        if(_items.Count == 0 || _items[0] == null || _items.Last() == null) {
            return;
        }
        if(IsVertical && ShouldScroll && _currentVelocity > -((Maxvelocity * 10) / 2)) {
            if(_items.Last().GetNext(true, IsInfinit) == null) {
                if(_items.Last().transform.localPosition.y > -_halfCanvasSize + _items.Last().HalfSize ) {
                    _isAnimating = true;
                    _shouldSnapToRight = true;
                    return;
                }
            }
        }

        // For non-scrolling content, the top snap is requested only when both ends are inside the
        // canvas.
        if(IsVertical && !ShouldScroll && _currentVelocity > -((Maxvelocity * 10) / 2)) {
            if(_items.Last().GetNext(true, IsInfinit) == null) {
                if(_items.Last().transform.localPosition.y > -_halfCanvasSize + _items.Last().HalfSize ) {
                    if(_items[0].GetNext(false, IsInfinit) == null) {
                        if(_items[0].transform.localPosition.y > _halfCanvasSize - _items[0].HalfSize) {
                            
                            
                            _isAnimating = true;
                            _shouldSnapToLeft = true;
                            return;
                        }
                    }
                }
            }
        }

        if(IsVertical && _currentVelocity < (Maxvelocity * 10 / 2)) {
            if(_items[0].GetNext(false, IsInfinit) == null) {
                if(_items[0].transform.localPosition.y < _halfCanvasSize - _items[0].HalfSize) {
                    _isAnimating = true;
                    _shouldSnapToLeft = true;
                }
            }
        }
    }

    /// <summary>
    /// Reference width divided by screen width, set in Start. Example: a 1080 reference on a
    /// 540-pixel screen gives 2, so 10 pixels of finger motion move the items 20 units.
    /// </summary>
    private float scalerRatio = 0f;

    /// <summary>
    /// Runs each frame while dragging. It reads the first touch or the mouse along the axis,
    /// updates the direction and the timing used for the fling, then moves the items by half the
    /// pointer's movement since the last frame.
    /// </summary>
    public void DragItems() {
        if(!ShouldScroll && !CanUpdate) {
            return;
        }

        float end = 0;

        if(Input.touchCount > 0) {
            end = IsVertical ? Input.GetTouch(0).position.y : Input.GetTouch(0).position.x;
        } else {
            end = IsVertical ? Input.mousePosition.y : Input.mousePosition.x;
        }

        if(_movingLeft == null) {
            _movingLeft = end < _start;
        }

        // On a direction change _start and _timeDragging restart, so SetVelocity measures only the
        // last stroke.
        if(_movingLeft.Value && end < _lastPos) {
            _movingLeft = false;
            _start = end;
            _timeDragging = Time.realtimeSinceStartup;
        }else if(!_movingLeft.Value && end > _lastPos) {
            _movingLeft = true;
            _start = end;
            _timeDragging = Time.realtimeSinceStartup;
        }


        _deltaTimeDrag = Time.realtimeSinceStartup;

        // Non-scrolling content only moves when it can load more, no top load is pending and the
        // pull is toward the bottom end.
        if(!ShouldScroll && !CanUpdate || !ShouldScroll && _isUpdatingLeft || !ShouldScroll && CanUpdate && _movingLeft.Value) {
            return;
        }

        // Halfway between the last and current pointer positions. Example: _lastPos 100 and
        // pointer 120 give 110, a diff of 10 * scalerRatio, and _lastPos becomes 110, so the items
        // trail the finger.
        Vector3 newEnd =  IsVertical ? Vector3.Lerp(new Vector3(_items[0].transform.localPosition.x, _lastPos), new Vector3(_items[0].transform.localPosition.x, end), 0.5f) :
                                       Vector3.Lerp(new Vector3(_lastPos, _items[0].transform.localPosition.y), new Vector3(end, _items[0].transform.localPosition.y), 0.5f);

        float diff = ((IsVertical ? newEnd.y : newEnd.x) - _lastPos)*scalerRatio;

        _lastPos = IsVertical ? newEnd.y : newEnd.x;

        MoveItems(diff, true);
    }

    public bool _isDragging = false;

    /// <summary>
    /// Per-frame driver: drag handling, stopping the animation on a tap or touch inside the
    /// scroller, then fling, snap or recycle while animating. Once per drag on a vertical scroller,
    /// it trims items far off-screen after movement ends.
    /// </summary>
    public void Update() {
        if(_isDragging) {
            DragItems();
        }

        if(_items.Count == 0 || _items[0] == null) {
            return;
        }
        if(_isAnimating && Input.touches.Count() > 0 && Input.touches[0].phase == TouchPhase.Began && !_shouldSnapToLeft && !_shouldSnapToRight) { //stops animating on touch
            if(!CheckTouchingScroller(Input.touches[0].position) ) {
                return;
            }

            _currentVelocity = 0.0f;
            _isAnimating = false;

            CheckStopPosition();
        }

        if(_isAnimating && Input.GetMouseButtonDown(0) && !_shouldSnapToLeft && !_shouldSnapToRight) { //Stops animating on tap
            if(!CheckTouchingScroller(Input.mousePosition) ) {
                return;
            }

            _currentVelocity = 0.0f;
            _isAnimating = false;

            CheckStopPosition();
        }

        // Releasing the pointer starts the animation for scrolling lists that do not load more;
        // lists that load more rely on OnEndDrag.
        if(Input.GetMouseButtonUp(0) && ShouldScroll && !CanUpdate) {
            _isAnimating = true;
        }

        if(Input.touches.Count() > 0 && Input.touches[0].phase == TouchPhase.Ended && ShouldScroll && !CanUpdate) {
            _isAnimating = true;
        }

        if(_isAnimating) {
            SlowVelocity();

            // Example: velocity 100, ScrollSpeed 2, dpi 100 and a 0.016 s frame give -3.2 units
            // this frame; a positive velocity moves items toward negative coordinates.
            float newVelocity = -_currentVelocity * (ScrollSpeed * _dpiScrollScale) * Time.deltaTime;

            if(!ShouldScroll && !CanUpdate ) {
                _isAnimating = false;
                return;
            }

            // Priority: end snaps (only with CanUpdate), then centre snap once |velocity| drops
            // under Maxvelocity / 4 (10 by default), then a free move, else stop.
            if(_shouldSnapToLeft && CanUpdate) {
                SnapItemToPosition(_halfCanvasSize - _items[0].HalfSize + 1, _items[0]);
            } else if(_shouldSnapToRight && CanUpdate) {
                SnapItemToPosition(-_halfCanvasSize + _items.Last().HalfSize, _items.Last());
            } else if(ShouldSnapToCenter && (int)_currentVelocity > - Maxvelocity / 4 && (int)_currentVelocity < Maxvelocity / 4) {
                SnapItemToPosition(0, _items[_center]);
            } else if((int)_currentVelocity != 0) {
                MoveItems(newVelocity);
            } else {
                _isAnimating = false;
                return;
            }

            CheckToTeleportLeftOrRight();
        } else if(!_hasDeletedExtra && IsVertical && !_isDragging) {
            // Removes items more than two of their sizes beyond either edge, then rebuilds
            // _totalSize and _countCanFit from what remains; OnEndDrag re-arms this.
            _hasDeletedExtra = true;
            _countCanFit = 0;
            _totalSize = 0;
            while(_items.Last().transform.localPosition.y < -_halfCanvasSize - _items.Last().Size * 2 ) {
                DestroyObject(_items.Last().gameObject);
                _items.Remove(_items.Last());
            }
            while(IsVertical && _items.First().transform.localPosition.y > _halfCanvasSize + _items.First().Size * 2 ) {
                DestroyObject(_items.First().gameObject);
                _items.Remove(_items.First());
            }

            foreach(var item in _items) {
                _totalSize += item.Size;
                if(_totalSize < _canvasSize) {
                    _countCanFit++;
                }
            }
        }
    }

    /// <summary>
    /// Fills a gap at an end. Horizontally it always recycles an item from the far end. Vertically
    /// it recycles only when the far end item is fully past its edge; otherwise it grows the list
    /// at the gap end and repositions.
    /// </summary>
    private void CheckToTeleportLeftOrRight(bool isDrag = false) {
        if(!IsVertical ? _items.Last().transform.localPosition.x < _halfCanvasSize - _items.Last().HalfSize : _items.Last().transform.localPosition.y > -_halfCanvasSize + _items.Last().HalfSize ) {
            if(!IsVertical || _items.First().transform.localPosition.y > _halfCanvasSize + _items.First().HalfSize) {
                TeleportLeftToRight();

            } else {
                _countCanFit++;
                CreateItems();

                PositionRightItems(_items.Count / 2);
            }
        } else if(!IsVertical ? _items[0].transform.localPosition.x > -_halfCanvasSize + _items[0].HalfSize : _items[0].transform.localPosition.y < _halfCanvasSize - _items[0].HalfSize ) {
            if(!IsVertical || _items.Last().transform.localPosition.y < -_halfCanvasSize - _items.Last().HalfSize) {
                TeleportRightToLeft();
            } else {
                _countCanFit++;
                CreateItems(isRight: false);
                PositionItems(_items.Count / 2);
            }
        }
    }

    /// <summary>
    /// Maps the screen point through Camera.main and tests it against a box centred on this
    /// transform, with half extents taken from the rect size.
    /// </summary>
    private bool CheckTouchingScroller(Vector3 Pos) {
        float width = !IsVertical ?  _halfCanvasSize : transform.GetComponent<RectTransform>().rect.size.x / 2;
        float height = IsVertical ? _halfCanvasSize : transform.GetComponent<RectTransform>().rect.size.y / 2;

        float x = Camera.main.ScreenPointToRay(Pos).origin.x;
        float y = Camera.main.ScreenPointToRay(Pos).origin.y;

        if(x > transform.position.x + width || x < transform.position.x - width || y > transform.position.y + height || y < transform.position.y - height) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Moves all items a step toward putting item at pos. The step is the remaining distance,
    /// halved for horizontal, clamped to the half canvas and scaled by speed and frame time; below
    /// 0.1 the remaining distance is applied whole, and below 0.02 the animation stops. Example: an
    /// item at x 200 toward 0 gives -100, and at speed 2 with a 0.02 s frame moves -4 units.
    /// </summary>
    private void SnapItemToPosition(float pos, ScrollerItem item) {
        float value = pos - (IsVertical ? item.transform.localPosition.y : item.transform.localPosition.x);
        if(!IsVertical) {
            Vector3 newValue = Vector3.Lerp(item.transform.localPosition, new Vector3(pos, pos), 0.5f);
            value = newValue.x - item.transform.localPosition.x;
        }

        if(value < _halfCanvasSize * 2 && value > -_halfCanvasSize * 2) {
            // Close enough to the target that the centre may switch to the neighbour crossing it.
            CheckSnapPosition();
        }

        // A centre snap re-measures against _items[_center], since CheckSnapPosition may just have
        // changed it.
        if(pos == 0) {
            value = pos - (IsVertical ? _items[_center].transform.localPosition.y : _items[_center].transform.localPosition.x);
            if(!IsVertical) {
                Vector3 newValue = Vector3.Lerp(_items[_center].transform.localPosition, new Vector3(pos, pos), 0.5f);
                value = newValue.x - _items[_center].transform.localPosition.x;
            }
        }

        if(value > _halfCanvasSize) {
            value = _halfCanvasSize;
        } else if(value < -_halfCanvasSize) {
            value = -_halfCanvasSize;
        }

        value = value * (ScrollSpeed * _dpiScrollScale) * Time.deltaTime;

        if(value < 0.1 && value > -0.1) {
            value = pos - (IsVertical ? item.transform.localPosition.y : item.transform.localPosition.x);
        }
        if(value < 0.02 && value > -0.02) {
            _isAnimating = false;
        }

        foreach(var v in _items) {
          
            v.MoveItem(value);

            float scale = GetScale(!IsVertical ? v.transform.localPosition.x : v.transform.localPosition.y, LargeScale, SmallScale);

            v.transform.localScale = new Vector3(scale, scale, 1);
        }
    }

    /// <summary>
    /// Moves the centre to the next or previous item once that item's centre is inside the current
    /// centre item's half size, unless a neighbour was already chosen in this drag. CheckPos wraps
    /// the indices at the list ends.
    /// </summary>
    private void CheckSnapPosition() {
        if(!_selectedCenter && ShouldSnapToCenter) {
            var nextItem = _items[CheckPos(_center + 1)];
            var prevItem = _items[CheckPos(_center - 1)];

            if(!IsVertical ? nextItem.transform.localPosition.x < _items[_center].HalfSize : nextItem.transform.localPosition.y > -_items[_center].HalfSize) {
                SetCenterByPositon(CheckPos(_center + 1));
            } else if(!IsVertical ? prevItem.transform.localPosition.x > -_items[_center].HalfSize : prevItem.transform.localPosition.y < _items[_center].HalfSize) {
                SetCenterByPositon(CheckPos(_center - 1));
            }

            if(!ShouldScroll && !CanUpdate || !ShouldScroll && _isUpdatingLeft || !ShouldScroll && CanUpdate && _movingLeft.Value) {
                if(IsVertical && !ShouldScroll && CanUpdate && !_isUpdatingLeft) {
                    if(_items[0].transform.localPosition.y < _halfCanvasSize - _items[0].HalfSize) {
                        _isAnimating = true;
                        _shouldSnapToLeft = true;
                    }
                }
            }
        }
    }

   

    /// <summary>
    /// Shifts every item by diff when CanMove allows, and rescales each by its distance from the
    /// centre. The Moving event always passes 0. Recycling is checked here only during drags, since
    /// Update checks it after animation steps.
    /// </summary>
    private void MoveItems(float diff, bool isDrag = false) {
        if(!CanMove(diff, isDrag)) {
            return;
        }

        foreach(var v in _items) {
            v.MoveItem(diff);

            float scale = GetScale(!IsVertical ? v.transform.localPosition.x : v.transform.localPosition.y, LargeScale, SmallScale);

            v.transform.localScale = new Vector3(scale, scale, 1);
        }

        if(Moving != null) {
            Moving.DynamicInvoke(0);
        }

        if(isDrag) {
            CheckToTeleportLeftOrRight(isDrag);
        }

        if(diff < 0.02 && diff > -0.02) {
            _isAnimating = false;
        }
    }



    /// <summary>
    /// The scale falls off with distance: smallScale divided by |currPos| over 30% of the canvas,
    /// clamped to the two scales. Example: canvas 1000 and smallScale 0.5: 150 gives 1.0, 600 gives
    /// 0.25 clamped to 0.5; at 0 a positive smallScale divided by zero gives infinity, clamped to
    /// largeScale.
    /// </summary>
    public float GetScale(float currPos, float largeScale, float smallScale) {
        float percentOfCanvas = (Math.Abs(currPos)) / (_canvasSize * 0.3f) ;
         

        float scale = smallScale / percentOfCanvas;
        if(scale > largeScale) {
            scale = largeScale;
        } else if(scale < smallScale) {
            scale = smallScale;
        }

        return scale;
    }

    /// <summary>
    /// Wraps an index into _items: any negative index becomes the last item, any index past the end
    /// becomes 0.
    /// </summary>
    public int CheckPos(int pos) {
        if(pos < 0) {
            pos = _items.Count - 1;
        }
        if(pos > _items.Count - 1) {
            pos = 0;
        }

        return pos;
    }

    public int GetSelectedID() {
        return _items[_center].GetID();
    }

    /// <summary>
    /// Setting _selectedCenter stops CheckSnapPosition and OnEndDrag from choosing another centre
    /// until the next drag begins.
    /// </summary>
    public void SetCenterByPositon(int pos) {
        _selectedCenter = true;
        _center = pos;

        if(SelectedIDChanged != null) {
            SelectedIDChanged.DynamicInvoke(_items[_center].GetID());
        }
    }

    

    /// <summary>
    /// Fling speed is pixels moved in the last stroke, converted by _dpiScale, divided by the
    /// stroke duration, times 0.15. Example: 500 to 300 at 100 dpi over 0.2 s gives 150. The cap is
    /// Maxvelocity * 10 times _dpiScrollScale clamped to 1..1.2; 40 at 200 dpi caps at 480.
    /// </summary>
    private void SetVelocity(PointerEventData eventData) {
        if(_deltaTimeDrag < Secondstilcancelvelocity) {
            if(!IsVertical) {
                _currentVelocity = (_start - eventData.position.x)*_dpiScale / _timeDragging * 0.15f;
            } else {
                _currentVelocity = (_start - eventData.position.y) * _dpiScale / _timeDragging * 0.15f;
            }

            float max = _dpiScrollScale;

            if(max > 1.2f) {
                max = 1.2f;
            }else if(max < 1) {
                max = 1;
            }

            if(_currentVelocity > Maxvelocity * 10 * max) {
                _currentVelocity = Maxvelocity * 10 * max;
            } else if(_currentVelocity < -(Maxvelocity * 10 * max)) {
                _currentVelocity = -(Maxvelocity * 10 * max);
            }


        } else {
            _currentVelocity = 0;
        }
    }

    /// <summary>
    /// Linear decay toward zero by Drag * 10 per second without crossing it. Example: Drag 20 stops
    /// 150 in 0.75 s. Speeds whose integer part is 0 are left as they are.
    /// </summary>
    private void SlowVelocity() {
        if((int)_currentVelocity != 0) {
            if(_currentVelocity > 0) {
                _currentVelocity -= (Drag * 10) * Time.deltaTime;
                if(_currentVelocity < 0) {
                    _currentVelocity = 0;
                }
            } else {
                _currentVelocity += (Drag * 10) * Time.deltaTime;
                if(_currentVelocity > 0) {
                    _currentVelocity = 0;
                }
            }
        }
    }

    /// <summary>
    /// Vertical distance of the last item from its bottom-aligned place (isRight) or of the first
    /// item from its top-aligned place; 0 when there are no items.
    /// </summary>
    public float GetDistAwayFromDest(bool isRight) {
        if(isRight && _items.Count > 0 && _items.Last() != null) {
            return (_items.Last()).transform.localPosition.y - ( -_halfCanvasSize + _items.Last().HalfSize );
        } else if(!isRight && _items.Count > 0 && _items[0] != null) {
            return (_items[0]).transform.localPosition.y - ( _halfCanvasSize - _items[0].HalfSize );
        } else {
            return 0;
        }
    }
}
