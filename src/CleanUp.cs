using UnityEngine;

public class CleanUp : MonoBehaviour 
{

	// This destroys the GameObject when the attached particle system is done.
	void OnDisable()
	{
		Destroy(gameObject);
	}

}
