using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Paddle in Breakout
/// </summary>
public class Paddle2D : MonoBehaviour
{
    /// <summary>
    /// Text that pops up on when you get a boost
    /// </summary>
    public GameObject ActionText;

    /// <summary>
    /// Ball
    /// </summary>
    public GameObject Ball;

    /// <summary>
    /// The bullets that will be fired from paddles
    /// </summary>
    public GameObject Bullet;

    /// <summary>
    /// bool whether the game is running or not
    /// </summary>
    public bool IsPlaying;

    /// <summary>
    /// Paddle Y location
    /// </summary>
    public float PaddleYLocation;

    /// <summary>
    /// Paddle velocity
    /// </summary>
    public float PaddleVelocity;

    /// <summary>
    /// the clone of the ball that is actually active
    /// </summary>
    private GameObject _thisBall;

    /// <summary>
    /// The position of the paddle player
    /// </summary>
    private Vector3 _playerPos;

    /// <summary>
    /// how long the user has activated the tap boost
    /// </summary>
    private float _tapBoostTime;

    /// <summary>
    /// time in between taps
    /// </summary>
    private float _fireInterval;

    /// <summary>
    /// Whether the paddle is in tap boost mode
    /// </summary>
    private bool _tapBoost;

    /// <summary>
    /// whether the tap boost is super
    /// </summary>
    private bool _super;

    /// <summary>
    /// Whether the ball is launched
    /// </summary>
    private bool _ballLaunched;

    /// <summary>
    /// Where the screen clamp is on the x pos
    /// </summary>
    private float _screenClampWidth;

    /// <summary>
    /// where the paddle clamp is on the x pos
    /// </summary>
    private float _paddleClampWidth;

    /// <summary>
    /// where the paddle and walls meet on the x pos
    /// </summary>
    private float _clampValue;

    /// <summary>
    /// where your mouse is on the x axis
    /// </summary>
    private float _mouseXPosition;

    /// <summary>
    /// x position of the paddle in the previous frame
    /// </summary>
    private float _previousFramePosition;

    /// <summary>
    /// x position of the paddle in the current frame
    /// </summary>
    private float _currentFramePositon;

    private static Dictionary<string, int> gm;

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        //Start position reset
        _playerPos = new Vector2(0, transform.localPosition.y);
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        //clamp stuff
        _screenClampWidth = ((RectTransform)transform.parent.transform).GetWidth();
        _paddleClampWidth = ((RectTransform)transform).GetWidth();
        _clampValue = _screenClampWidth / 2f - _paddleClampWidth / 1.7f;
    }

    /// <summary>
    /// Update
    /// </summary>
    void Update()
    {
        if (!_ballLaunched && transform.GetChild(0).tag == "Ball") return;

        //move mouse
        if (_ballLaunched)
            MoveMouse(0);

        //tap
        if (_tapBoost)
            _tapBoostTime += Time.deltaTime;

        if (_tapBoost && _tapBoostTime <= 10f)
        {
            if (_tapBoostTime < _fireInterval)
                return;

            Tap();
        }
        else if (_tapBoost)
        {
            Tap();
            _tapBoostTime = 0f;
            _tapBoost = false;
        }

        _previousFramePosition = _currentFramePositon;
        _currentFramePositon = transform.localPosition.x;

        //Paddle velocity
        PaddleVelocity = Mathf.Clamp(Mathf.Abs(_currentFramePositon - _previousFramePosition) / 2000f / 4f / Time.deltaTime, 0f, .3f);

        if (IsPlaying)
            return;

        IsPlaying = true;
        GameManager2D.Instance.StartedPlaying();

    }

    /// <summary>
    /// Moves the paddle to follow the mouse on the x axis
    /// </summary>
    public void MoveMouse(float xDifferential)
    {
        _mouseXPosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 0, 0)).x;

        _playerPos = new Vector2(Mathf.Clamp(_mouseXPosition - xDifferential, -_clampValue, _clampValue), transform.position.y);
        transform.localPosition = new Vector3(Mathf.Lerp(transform.localPosition.x, _playerPos.x, .7f), PaddleYLocation, 0);

    }

    /// <summary>
    /// sets the can move to true
    /// </summary>
    public void SetCanMoveTrue()
    {
        _ballLaunched = true;
    }

    /// <summary>
    /// Calls the Action Text that the user gets. 
    /// </summary>
    /// <param name="boost">text that says what boost you got</param>
    void CallActionText(string boost)
    {
        Vector3 pos = new Vector3(0f, ((RectTransform)transform).GetHeight() / 2f, 0f);
        GameObject clone = Instantiate(ActionText, this.transform.localPosition + pos, Quaternion.identity) as GameObject;

        if (clone == null)
            return;

        clone.transform.GetChild(0).transform.GetComponent<Text>().text = boost;
        clone.transform.SetParent(this.transform.parent.transform);
        clone.SetActive(true);
    }

    /// <summary>
    /// Action when the paddle hits a token
    /// </summary>
    /// <param name="target">Whatever it is you hit</param>
    void OnTriggerEnter2D(Collider2D target)
    {
        if (target.gameObject.tag == "Ball")
            return;

        Vector3 pos = new Vector3(0f, 160f, 0f);

        if (this._thisBall == null)
        {
            this._thisBall = new GameObject();
        }

        //What you do when you hit the token
        switch (target.gameObject.tag)
        {
            case "Double":
                CallActionText("DOUBLE BALL");

                for (int i = 0; i < 2; i++)
                {
                    if (i == 0)
                    {
                        pos.x = 27;
                    }
                    else
                    {
                        pos.x = -27;
                    }

                    Vector2 direction = new Vector2(pos.x, 80);
                    _thisBall = Instantiate(Ball, this.transform.position + pos, Quaternion.identity) as GameObject;
                    GameManager2D.Instance.BallsInPlay.Add(_thisBall);

                    if (_thisBall == null)
                        return;

                    _thisBall.gameObject.layer = 8;
                    _thisBall.gameObject.transform.SetParent(this.transform);
                    ((RectTransform)_thisBall.transform).SetHeight(((RectTransform)GameManager2D.Instance.BallsInPlay[0].transform).GetHeight());
                    ((RectTransform)_thisBall.transform).SetWidth(((RectTransform)GameManager2D.Instance.BallsInPlay[0].transform).GetWidth());
                    _thisBall.GetComponent<Ball2D>().LaunchBall(direction);

                }
                GameManager2D.Instance.SetupBuff(0);       
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BoostAcquired);
                Destroy(target.gameObject);

                break;
            case "Fast":
                CallActionText("FAST BALL");
                FastSpeed();
                GameManager2D.Instance.SetupBuff(1);

                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BoostAcquired);

                Destroy(target.gameObject);

                break;
            case "Auto":
                CallActionText("AUTO FIRE");
                _tapBoostTime = 0;
                _tapBoost = true;
                _super = false;
                _fireInterval = 0;
                GameManager2D.Instance.SetupBuff(2);

                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BoostAcquired);

                Destroy(target.gameObject);

                break;
            case "Quad":
                CallActionText("Quad Tap");

                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0:
                            break;
                        case 1:
                            pos.x = 50;
                            break;
                        case 2:
                            pos.x = -50;
                            break;
                    }

                    Vector2 direction = new Vector2(pos.x, 150);
                    
                    _thisBall = Instantiate(Ball, this.transform.position + pos, Quaternion.identity) as GameObject;

                    GameManager2D.Instance.BallsInPlay.Add(_thisBall);
          		
                    if (_thisBall == null)
                        return;

                    _thisBall.gameObject.layer = 8;
                    _thisBall.gameObject.transform.SetParent(this.transform);
                    _thisBall.gameObject.transform.SetParent(this.transform);
                    _thisBall.GetComponent<Ball2D>().LaunchBall(direction);
                }
                Destroy(target.gameObject);
                break;
            case "SuperFast":
                CallActionText("Super Fast Paddle");
                SuperFastSpeed();
                Destroy(target.gameObject);
                break;
            case "SuperAuto":
                CallActionText("Super Auto Tap");
                _tapBoostTime = 0;
                _tapBoost = true;
                _super = true;
                _fireInterval = 0;
                Destroy(target.gameObject);
                break;
        }
    }

    /// <summary>
    /// Speed boost
    /// </summary>
    void FastSpeed()
    {
        GameManager2D.Instance.SpeedBoost = true;
        
    }

    /// <summary>
    /// Super fast speed boost
    /// </summary>
    void SuperFastSpeed()
    {
        GameManager2D.Instance.SpeedBoost = true;
    }

    /// <summary>
    /// Action of the Tap Boost
    /// </summary>
    void Tap()
    {
        GameObject bullet1 = Instantiate(Bullet, transform.localPosition + new Vector3(55f, 150f, 0f), Quaternion.identity) as GameObject; //Creating bullets on fire
        if (bullet1 == null)
            return;

        bullet1.transform.SetParent(transform.parent.transform, false);

        GameObject bullet2 = Instantiate(Bullet, transform.localPosition + new Vector3(-55f, 150f, 0f), Quaternion.identity) as GameObject; //Creating bullets on fire
        if (bullet2 == null)
            return;

        bullet2.transform.SetParent(transform.parent.transform, false);
        SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BulletFire);

        _fireInterval += (_super) ? .5f : .5f;
    }
}
