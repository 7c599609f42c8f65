using UnityEngine;

/// <summary>
/// Sizes the colliders of the play area's walls, ceiling and floor
/// </summary>
public class Walls : MonoBehaviour {

    /// <summary>
    /// LeftWall
    /// </summary>
    GameObject _leftWall;

    /// <summary>
    /// RightWall
    /// </summary>
    GameObject _rightWall;

    /// <summary>
    /// Ceiling
    /// </summary>
    GameObject _ceiling;

    /// <summary>
    /// Floor
    /// </summary>
    GameObject _floor;

    /// <summary>
    /// BoxCollider2D for _leftWall
    /// </summary>
    BoxCollider2D _leftwallBoxCollider2D;

    /// <summary>
    /// BoxCollider2D for _rightWall
    /// </summary>
    BoxCollider2D _rightWallBoxCollider2D;

    /// <summary>
    /// BoxCollider2D for _ceiling
    /// </summary>
    BoxCollider2D _ceilingBoxCollider2D;

    /// <summary>
    /// BoxCollider2D for floor
    /// </summary>
    BoxCollider2D _floorBoxCollider2D;

    void Awake()
    {
        _leftWall = transform.GetChild(0).gameObject;
        _rightWall = transform.GetChild(1).gameObject;
        _ceiling = transform.GetChild(2).gameObject;
        _floor = transform.GetChild(3).gameObject;

        _leftwallBoxCollider2D = _leftWall.GetComponent<BoxCollider2D>();
        _rightWallBoxCollider2D = _rightWall.GetComponent<BoxCollider2D>();
        _ceilingBoxCollider2D = _ceiling.GetComponent<BoxCollider2D>();
        _floorBoxCollider2D = _floor.GetComponent<BoxCollider2D>();
    }

	// Use this for initialization
	void Start () {
        _leftwallBoxCollider2D.size = new Vector2(40, ((RectTransform)_leftWall.transform).GetHeight());
        _rightWallBoxCollider2D.size = new Vector2(40, ((RectTransform)_rightWall.transform).GetHeight());
        _ceilingBoxCollider2D.size = new Vector2(((RectTransform)_ceiling.transform).GetWidth(), ((RectTransform)_ceiling.transform).GetHeight());
        _floorBoxCollider2D.size = new Vector2(((RectTransform)_floor.transform).GetWidth(), ((RectTransform)_floor.transform).GetHeight());
    }
}
