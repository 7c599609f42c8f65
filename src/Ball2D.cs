using UnityEngine;

/// <summary>
/// Ball in Breakout
/// </summary>
public class Ball2D : MonoBehaviour
{
    /// <summary>
    /// Speed of a launched ball
    /// </summary>
    public float Speed = 800f;

    /// <summary>
    /// Launches the ball waiting on the paddle straight up
    /// </summary>
    public void LaunchBallTest()
    {
        LaunchBall(new Vector2(0f, 1f));
    }

    /// <summary>
    /// Leaves the paddle and moves off in the direction given
    /// </summary>
    /// <param name="direction">direction to move in</param>
    public void LaunchBall(Vector2 direction)
    {
        transform.SetParent(transform.parent.parent);

        Rigidbody2D body = GetComponent<Rigidbody2D>();
        body.isKinematic = false;
        body.velocity = direction.normalized * Speed;
    }
}
