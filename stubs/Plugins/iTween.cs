// Stand-in for iTween (the tweening plug-in, global class): each tween is an iTween component on the moved object that,
// from its Start (after "delay"), moves, rotates or scales the transform over "time" seconds of frame time, then sends
// "oncomplete" with "oncompleteparams" by SendMessage to "oncompletetarget" (or the moved object). Easing is linear
// (the ease type is accepted); punch and shake end where they started; "ignoretimescale" is accepted (no time scale).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInQuart, easeInExpo, easeOutExpo, easeInBack, easeOutBack }

	private static readonly List<iTween> _running = new List<iTween>();

	private Hashtable _args;
	// Called when the tween starts: reads the start values and gives the step that places the object at progress 0..1.
	private Func<Transform, Action<float>> _setup;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (var i = 0; i + 1 < args.Length; i += 2) table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		var local = Flag(args, "islocal");
		Launch(target, args, t =>
		{
			var from = local ? t.localPosition : t.position;
			var to = Target(args, "position", from);
			return p =>
			{
				if (local) t.localPosition = from + (to - from) * p;
				else t.position = from + (to - from) * p;
			};
		});
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, t =>
		{
			var from = t.localScale;
			var to = Target(args, "scale", from);
			return p => t.localScale = from + (to - from) * p;
		});
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		var local = Flag(args, "islocal");
		Launch(target, args, t =>
		{
			var from = Angles(t, local);
			var to = Target(args, "rotation", from);
			var turn = new Vector3(Shortest(to.x - from.x), Shortest(to.y - from.y), Shortest(to.z - from.z));
			return p => SetAngles(t, local, from + turn * p);
		});
	}

	// "amount" in whole turns.
	public static void RotateBy(GameObject target, Hashtable args)
	{
		Rotate(target, args, (Vector3)args["amount"] * 360f);
	}

	// "amount" in degrees.
	public static void RotateAdd(GameObject target, Hashtable args)
	{
		Rotate(target, args, (Vector3)args["amount"]);
	}

	public static void ShakeRotation(GameObject target, Hashtable args)
	{
		var local = Flag(args, "islocal");
		var amount = (Vector3)args["amount"];
		Launch(target, args, t =>
		{
			var from = Angles(t, local);
			return p =>
			{
				var shake = new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y),
					UnityEngine.Random.Range(-amount.z, amount.z));
				SetAngles(t, local, p < 1f ? from + shake * (1f - p) : from);
			};
		});
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
		var amount = (Vector3)args["amount"];
		Launch(target, args, t =>
		{
			var from = t.localScale;
			return p => t.localScale = from + amount * Punch(p);
		});
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		PunchScale(target, Hash("amount", amount, "time", time));
	}

	public static void PunchRotation(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("time", time), t =>
		{
			var from = t.localEulerAngles;
			return p => t.localEulerAngles = from + amount * Punch(p);
		});
	}

	public static void Stop()
	{
		foreach (var tween in _running.ToArray()) Stop(tween);
	}

	public static void Stop(GameObject target)
	{
		foreach (var tween in target.GetComponents<iTween>()) Stop(tween);
	}

	private static void Stop(iTween tween)
	{
		tween.StopAllCoroutines();
		Destroy(tween);
	}

	private static void Launch(GameObject target, Hashtable args, Func<Transform, Action<float>> setup)
	{
		var tween = target.AddComponent<iTween>();
		tween._args = args;
		tween._setup = setup;
		_running.Add(tween);
	}

	private IEnumerator Start()
	{
		var delay = Number(_args, "delay", 0f);
		if (delay > 0f) yield return new WaitForSeconds(delay);
		var time = Number(_args, "time", 1f);
		var step = _setup(transform);
		for (var elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
		{
			step(elapsed / time);
			yield return null;
		}
		step(1f);
		Destroy(this);
		var complete = _args["oncomplete"] as string;
		if (complete != null)
		{
			var receiver = _args["oncompletetarget"] as GameObject ?? gameObject;
			receiver.SendMessage(complete, _args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnDestroy()
	{
		_running.Remove(this);
	}

	private static void Rotate(GameObject target, Hashtable args, Vector3 by)
	{
		Launch(target, args, t =>
		{
			var from = t.localEulerAngles;
			return p => t.localEulerAngles = from + by * p;
		});
	}

	private static bool Flag(Hashtable args, string key) { return args[key] is bool && (bool)args[key]; }

	private static float Number(Hashtable args, string key, float otherwise) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise; }

	// The value under key (a Vector3) or the current one, with any "x", "y", "z" given replacing its parts.
	private static Vector3 Target(Hashtable args, string key, Vector3 current)
	{
		var v = args.ContainsKey(key) ? (Vector3)args[key] : current;
		return new Vector3(Number(args, "x", v.x), Number(args, "y", v.y), Number(args, "z", v.z));
	}

	private static Vector3 Angles(Transform t, bool local) { return local ? t.localEulerAngles : t.eulerAngles; }

	private static void SetAngles(Transform t, bool local, Vector3 angles)
	{
		if (local) t.localEulerAngles = angles;
		else t.eulerAngles = angles;
	}

	private static float Shortest(float degrees)
	{
		degrees %= 360f;
		return degrees > 180f ? degrees - 360f : degrees < -180f ? degrees + 360f : degrees;
	}

	// 0 at both ends, a swing that dies away between.
	private static float Punch(float p) { return (float)Math.Sin(p * Math.PI * 4) * (1f - p); }
}
