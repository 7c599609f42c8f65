using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlmeRia.Tests
{
	// Runs a static test body in a fresh load of the game, the engine stand-in, the plug-ins and the host, as a new
	// launch of the app is a new process: the game's static singletons start over. The server stand-in is shared.
	public static class Launch
	{
		private static readonly string[] _fresh = { "AlmeRia", "UnityEngine", "Plugins", "Host", "AlmeRia.Tests" };

		private sealed class Context : AssemblyLoadContext
		{
			/// <summary>
			/// Collectible, so a launch's assemblies can be unloaded.
			/// </summary>
			public Context() : base(true) { }

			protected override Assembly Load(AssemblyName name)
			{
				return Array.IndexOf(_fresh, name.Name) < 0 ? null
					: LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
			}
		}

		public static object Run(Delegate body, params object[] args)
		{
			var assembly = new Context().LoadFromAssemblyName(typeof(Launch).Assembly.GetName());
			// The body is found in the fresh copy by its metadata token, which is the same in both
			// loads of one file. It is invoked with no target, so it must be a static method, not
			// a capturing lambda.
			var method = assembly.ManifestModule.ResolveMethod(body.Method.MetadataToken);
			try
			{
				return method.Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				// Throws the body's own exception with its stack rather than
				// TargetInvocationException. The return is never reached.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				return null;
			}
		}

		// Starts the server stand-in (its data first set up, if given) and runs the launches one after the other on one
		// data folder.
		public static void Serve(params Action<GameServer, string>[] launches)
		{
			Serve(null, launches);
		}

		public static void Serve(Action<GameServer.GameData> setUp, params Action<GameServer, string>[] launches)
		{
			var server = new GameServer();
			// Applied before Start, so the first request already sees the changed data.
			if (setUp != null) setUp(server.Data);
			server.Start(GameServer.FreePort());
			var folder = NewFolder();
			// The launches share the folder, so a later one finds what an earlier one saved. The
			// server is stopped even when a launch fails.
			try { foreach (var launch in launches) Run(launch, server, folder); }
			finally { server.Stop(); }
		}

		public static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "almeria-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}
	}
}
