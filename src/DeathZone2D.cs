using UnityEngine;

public class DeathZone2D : MonoBehaviour 
{

	//  This script is applied to a GameObject that is positioned 
	//  below the paddle as the death zone.

	void OnTriggerEnter2D(Collider2D target)
	{
		if (target.tag == "Paddle")
		{
			return;
		}

		Destroy(target.gameObject);

		if(target.tag == "Ball")
		{
			SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.BT_BallDeath);
			GameManager2D.Instance.LoseLife(target);
		}
	}

}
