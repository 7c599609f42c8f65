using UnityEngine;

public class Bullet : MonoBehaviour 
{
	//  This script is applied to the GameObjects that are spawned
	//  from the PaddleController script and handles the movement and
	//  collisions of bullets.

	private Rigidbody2D _body;
	private float _bulletForce = 60000f;

	// Use this for initialization
	void Awake () 
	{
		_body = GetComponent<Rigidbody2D>();
		_body.AddForce(new Vector2(0, _bulletForce));
	}

	void OnCollisionEnter2D(Collision2D target)
	{
		if (target.gameObject.layer == 8)
		{
			Physics2D.IgnoreCollision(target.collider, GetComponent<Collider2D>());
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
