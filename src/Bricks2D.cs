/*
 * Tracks a brick's health, swapping its sprite and particle color among three bands as ball and
 * bullet hits lower it. Awake sets the starting look from Health. Each collision lowers Health and
 * calls CheckIfDestroyed to pick the hit or death animation state. StopAnimating completes a death
 * by spawning particles, destroying the brick and reporting to GameManager2D.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bricks2D : MonoBehaviour 
{

	//  This script is applied to the GameObjects that are set in the
	//  Prefabs folder. This script handles the changes to the GameObjects according
	//  to the amount of hits it receives from the ball and bullets.
	//  It also regulates the color in the particle system.
	
	public GameObject BrickParticle;
	
	/// <summary>
	/// Awake only picks a look for 0, 4, 8 or 12. Any other starting value keeps the Image's sprite
	/// and the default color.
	/// </summary>
	public int Health = 12;
	[SerializeField]
	private Sprite[] BrickSprites;
	
	private bool _boost;
	private bool _isDead;

	private Image _currentSprite;
	private BoxCollider2D _collider2D;
	private Animator _animator;
	private Color _color;
	private Color _green = new Color(0.6627f, 0.8196f, 0.3176f);
	private Color _blue = new Color(0.2235f, 0.7176f, 0.8196f);
	private Color _yellow = new Color(0.9882f, 0.8549f, 0.0196f);

	void Awake ()
	{
		_collider2D = gameObject.GetComponent<BoxCollider2D>();
		_animator = GetComponent<Animator>();
		_currentSprite = GetComponent<Image>();
		switch (Health)
		{
		case 0:
			Destroy(gameObject);
			break;
		case 12:
			_color = _yellow;
			_boost = true;
			_currentSprite.sprite = BrickSprites[0];
			break;
		case 8:
			_color = _blue;
			_currentSprite.sprite = BrickSprites[1];
			break;
		case 4:
			_color = _green;
			_currentSprite.sprite = BrickSprites[2];
			break;
		}
	}
	
	void Start () 
	{
		_collider2D.size = ((RectTransform)transform).GetSize();
	}
	
	void OnCollisionEnter2D(Collision2D target)
	{
		switch(target.gameObject.tag)
		{
		case "Ball":
			Health -= 4;
			// The particle uses the color from before this hit, because CheckIfDestroyed updates
			// it afterwards. For example, a ball hitting a brick at 12 drops it to 8, so it bursts
			// yellow and then turns blue.
			ImpactParticle(target.transform.localPosition);
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BallImpact);
			break;
		case "Bullet":
			Health--;
			ImpactParticle(target.transform.localPosition);
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BulletImpact);
			break;
		default:
			break;
		}
		
		// This runs for every collision, so contacts with other tags also replay the hit
		// animation.
		CheckIfDestroyed();
	}
	
	void CheckIfDestroyed()
	{
		if (Health >= 9)
		{
			_currentSprite.sprite = BrickSprites[0];
			BrickHitAnimation();
			_color = _yellow;
		}	
		else if (Health <= 8 && Health >= 5)
		{
			_currentSprite.sprite = BrickSprites[1];
			BrickHitAnimation();
			_color = _blue;
		}	
		else if (Health <= 4)
		{
			_currentSprite.sprite = BrickSprites[2];
			BrickHitAnimation();
			_color = _green;
		}
		
		// Health can drop below zero (1 minus a ball's 4 is -3), so the test is not an equality.
		if (Health > 0)
		{
			return;
		}

		// Disabling the collider stops further hits during the death animation.
		gameObject.GetComponent<BoxCollider2D>().enabled = false;
		BrickDeathAnimation();
		_isDead = true;
	}
	
	void ImpactParticle(Vector3 v)
	{
		Vector3 pos = new Vector3(v.x, v.y, 0);
		BrickParticle.GetComponent<ParticleSystem>().startColor = _color;
		Instantiate(BrickParticle, pos, Quaternion.identity);
	}

	void BrickHitAnimation()
	{
		_animator.SetInteger("AnimState", 1);
	}
	
	void BrickDeathAnimation()
	{
		_animator.SetInteger("AnimState", 2);
	}
	
	public void StopAnimating()
	{
		_animator.SetInteger("AnimState", 0);
		if (_isDead)
		{
			Instantiate(BrickParticle, transform.localPosition, Quaternion.identity) ;
			Destroy(gameObject);
			// Destroy takes effect after the frame, so transform.position is still readable here.
			GameManager2D.Instance.DestroyBrick(transform.position, _boost);
		}
	}
}
