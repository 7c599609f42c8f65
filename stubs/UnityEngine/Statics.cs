// Stand-in for Unity's static services: Time, Application, Debug, Input, Screen, SystemInfo, Handheld, Physics2D,
// and the Android bridge (no Java runs: below).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return EngineLoop.CurrentTime; } }
		public static float deltaTime { get { return EngineLoop.CurrentDeltaTime; } }
		public static float realtimeSinceStartup { get { return EngineLoop.RealTime; } }
		public static float maximumDeltaTime = 1f / 3f;
	}

	public static class Application
	{
		internal static string _dataPath = ".";
		internal static string _persistentDataPath = ".";
		internal static string _temporaryCachePath = ".";
		internal static string _levelToLoad;

		public static string dataPath { get { return _dataPath; } }
		public static string persistentDataPath { get { return _persistentDataPath; } }
		public static string temporaryCachePath { get { return _temporaryCachePath; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate = -1;

		public static void OpenURL(string url)
		{
			lock (EngineLoop.OpenedUrls) EngineLoop.OpenedUrls.Add(url);
			Debug.Log("OpenURL " + url);
		}

		public static void LoadLevel(string name) { _levelToLoad = name; }

		public static void LoadLevel(int index) { _levelToLoad = index.ToString(); }

		public static void Quit() { EngineLoop.QuitRequested = true; }
	}

	public static class Debug
	{
		private static readonly object _lock = new object();

		public static void Log(object message)
		{
			lock (_lock) Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			lock (_lock) Console.WriteLine("ERROR: " + message);
		}
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Plain settable input: a driver sets the pointer and touches, or a key down for one frame.
	public static class Input
	{
		private static KeyCode _keyDown;

		public static Vector3 mousePosition;
		public static Touch[] touches = new Touch[0];
		public static Vector3 acceleration;
		public static bool multiTouchEnabled = true;
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && _keyDown == key; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		public static void PressKey(KeyCode key) { _keyDown = key; }

		internal static void EndFrame() { _keyDown = KeyCode.None; }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 420f;
		public static bool fullScreen;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
		public static int sleepTimeout;
	}

	public static class SystemInfo
	{
		// A stable id for this machine, in the form a device reports it.
		public static string deviceUniqueIdentifier
		{
			get
			{
				var hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return new Guid(hash).ToString();
			}
		}
	}

	public static class Handheld
	{
		public static void PlayFullScreenMovie(string path) { Debug.Log("PlayFullScreenMovie " + path); }
		public static void Vibrate() { }
	}

	public static class Physics2D
	{
		public static void IgnoreCollision(Collider2D a, Collider2D b) { }
	}

	// A Java object keeps the calls made on it; a call returning a Java object gives the object itself (as an Intent's
	// setters do), a class's static gives a new object of that class, a static string is the field's name; an activity
	// started is kept in EngineLoop.StartedActivities.
	public class AndroidJavaObject
	{
		private readonly string _className;

		public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

		public AndroidJavaObject(string className, params object[] args) { _className = className; }

		public T Call<T>(string method, params object[] args)
		{
			Call(method, args);
			return this is T ? (T)(object)this : default(T);
		}

		public void Call(string method, params object[] args)
		{
			Calls.Add(new KeyValuePair<string, object[]>(method, args));
			if (method == "startActivity") lock (EngineLoop.StartedActivities) EngineLoop.StartedActivities.Add((AndroidJavaObject)args[0]);
		}

		public T CallStatic<T>(string method, params object[] args) { return GetStatic<T>(method); }

		public T GetStatic<T>(string field)
		{
			if (typeof(T) == typeof(string)) return (T)(object)field;
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(_className) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
