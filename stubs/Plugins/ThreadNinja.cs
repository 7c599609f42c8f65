// Stand-in for the Thread Ninja asset (namespace ThreadNinja): StartCoroutineAsync runs a coroutine on a background
// thread; after `yield return Ninja.JumpToUnity` it goes on inside the engine's frame loop, where its other yields
// (WaitForSeconds, ...) go to the engine, until `yield return Ninja.JumpBack` sends it back to a background thread.
// Yields other than JumpToUnity are ignored on the background thread.
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace ThreadNinja
{
	public static class Ninja
	{
		public static readonly object JumpToUnity = new object();
		public static readonly object JumpBack = new object();
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return behaviour.StartCoroutine(Run(routine));
		}

		// The engine runs this as a normal coroutine: it waits a frame at a time while a thread steps the routine,
		// and steps the routine itself while the routine is "in Unity".
		private static IEnumerator Run(IEnumerator routine)
		{
			while (true)
			{
				var more = false;
				Exception error = null;
				var thread = new Thread(() =>
				{
					try
					{
						while ((more = routine.MoveNext()) && routine.Current != Ninja.JumpToUnity) { }
					}
					catch (Exception e)
					{
						error = e;
					}
				}) { IsBackground = true, Name = "ThreadNinja" };
				thread.Start();
				while (!thread.Join(0)) yield return null;
				if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
				if (!more) yield break;

				while (true)
				{
					if (!routine.MoveNext()) yield break;
					if (routine.Current == Ninja.JumpBack) break;
					if (routine.Current != Ninja.JumpToUnity) yield return routine.Current;
				}
			}
		}
	}
}
