// Stand-in for Unity's built-in components as plain data: nothing is drawn, no sound plays, no physics or
// animation runs. A collision reaches the game only when a driver calls its handler with a Collision2D.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				var go = GameObject.FindWithTag("MainCamera");
				// Unity returns null when no camera is tagged MainCamera; this stub creates one.
				if (go == null)
				{
					go = new GameObject("Main Camera") { tag = "MainCamera" };
					go.AddComponent<Camera>();
				}
				return go.GetComponent<Camera>();
			}
		}

		/// <summary>
		/// Returns the point as given; Unity converts it from screen to world space.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }

		/// <summary>
		/// Ignores the camera: the ray starts at the point and runs along +z.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
	}

	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool blocksRaycasts = true;
		public bool interactable = true;
	}

	public sealed class Animator : Behaviour
	{
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetBool(string name, bool value) { _parameters[name] = value; }
		public void SetInteger(string name, int value) { _parameters[name] = value; }
		public void Update(float deltaTime) { }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Play(ulong delay) { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}

	public sealed class ParticleSystem : Component
	{
		public int maxParticles = 1000;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool isKinematic;
		public void AddForce(Vector2 force) { velocity += force; }
	}

	public class Collider2D : Behaviour { }

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	// What a 2D collision handler receives; a driver builds it from the collider that hit.
	public class Collision2D
	{
		public Collision2D(Collider2D other) { collider = other; }
		public Collider2D collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}
}
