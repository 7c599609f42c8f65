// Stands in for the AlmeRia game server: HTTP on 127.0.0.1, state in memory, seeded from GameData.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

/// <summary>
/// GET /discovery gives the base and image URLs; POST /api/&lt;Name&gt; with a JSON array of arguments runs the method
/// <c>object Name(Account account, JsonElement[] args)</c> of this class (found by reflection, so endpoints can live in
/// any partial file); GET /images/&lt;key&gt; gives a blank 1x1 PNG. The account is the one of the X-Auth-Token header.
/// </summary>
public partial class GameServer
{
	/// <summary>The game data and the accounts; lock <see cref="Sync"/> to read or change it while the server runs.</summary>
	public GameData Data;

	public readonly object Sync = new object();

	/// <summary>When true every request is answered with HTTP 500.</summary>
	public bool Failing;

	public Random Random = new Random();

	public int Port { get; private set; }

	private HttpListener _listener;
	private string _refreshHeader;

	private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

	/// <summary>Reads and writes the data file: every member.</summary>
	public static readonly JsonSerializerOptions DataJson = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	/// <summary>Replies: no nulls, no [ServerOnly] members.</summary>
	public static readonly JsonSerializerOptions ClientJson = new JsonSerializerOptions
	{
		IncludeFields = true,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
		TypeInfoResolver = new DefaultJsonTypeInfoResolver
		{
			Modifiers =
			{
				info =>
				{
					foreach (var property in info.Properties.Where(p => p.AttributeProvider != null && p.AttributeProvider.IsDefined(typeof(ServerOnlyAttribute), false)).ToList())
						info.Properties.Remove(property);
				}
			}
		}
	};

	public GameServer(string dataFile = null)
	{
		dataFile = dataFile ?? Path.Combine(AppContext.BaseDirectory, "GameData.json");
		Data = JsonSerializer.Deserialize<GameData>(File.ReadAllText(dataFile), DataJson);
	}

	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Start(int port)
	{
		Port = port;
		_listener = new HttpListener();
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_listener.Start();
		var listener = _listener;
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		});
	}

	public void Stop()
	{
		if (_listener == null)
			return;
		_listener.Close();
		_listener = null;
	}

	private void Handle(HttpListenerContext context)
	{
		var response = context.Response;
		try
		{
			string path = context.Request.Url.AbsolutePath;
			if (Failing)
				response.StatusCode = 500;
			else if (path == "/discovery")
				Write(response, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { BaseUrl = Root() + "api/", ImageUrl = Root() + "images/" })));
			else if (path.StartsWith("/images/"))
				Write(response, "image/png", BlankPng);
			else if (path.StartsWith("/api/") && context.Request.HttpMethod == "POST")
				Write(response, "application/json", Encoding.UTF8.GetBytes(Call(path.Substring(5), context.Request)));
			else
				response.StatusCode = 404;
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("GameServer: " + e);
			response.StatusCode = 500;
		}
		response.Close();
	}

	private string Root()
	{
		return "http://127.0.0.1:" + Port + "/";
	}

	private static void Write(HttpListenerResponse response, string type, byte[] body)
	{
		response.ContentType = type;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
	}

	private string Call(string name, HttpListenerRequest request)
	{
		var method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Account), typeof(JsonElement[]) }, null);
		if (method == null || method.ReturnType != typeof(object))
			throw new InvalidOperationException("No endpoint " + name);

		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		var args = new JsonElement[0];
		if (!string.IsNullOrWhiteSpace(body))
			using (var document = JsonDocument.Parse(body))
				args = document.RootElement.Clone().EnumerateArray().ToArray();
		lock (Sync)
		{
			_refreshHeader = request.Headers["X-Refresh-Token"];
			Account account;
			Data.Accounts.TryGetValue(request.Headers["X-Auth-Token"] ?? string.Empty, out account);
			if (account == null && !method.IsDefined(typeof(OpenAttribute)))
				return Serialize(Fail("Your session has expired. Please sign in again."));
			if (account != null)
				NewDay(account);
			try
			{
				return Serialize(method.Invoke(this, new object[] { account, args }));
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}

	public static string Serialize(object reply)
	{
		return JsonSerializer.Serialize(reply, ClientJson);
	}

	/// <summary>A reply value as a JSON node (a record becomes an object that reply keys can be added to).</summary>
	public static JsonNode Json(object value)
	{
		return JsonSerializer.SerializeToNode(value, ClientJson);
	}

	public static object Fail(string message)
	{
		return new { Success = false, Message = message };
	}

	// arguments, as APIManager encodes them
	public static int Int(JsonElement[] args, int i)
	{
		if (i >= args.Length)
			return 0;
		if (args[i].ValueKind == JsonValueKind.Number)
			return (int)args[i].GetDouble();
		int value;
		int.TryParse(args[i].ValueKind == JsonValueKind.String ? args[i].GetString() : null, out value);
		return value;
	}

	public static float Float(JsonElement[] args, int i)
	{
		return i < args.Length && args[i].ValueKind == JsonValueKind.Number ? (float)args[i].GetDouble() : 0;
	}

	public static string Str(JsonElement[] args, int i)
	{
		return i < args.Length && args[i].ValueKind == JsonValueKind.String ? args[i].GetString() : null;
	}

	public int Setting(string name)
	{
		var value = Data.Settings.First(s => s.name == name).value;
		return value.GetValueKind() == JsonValueKind.Number ? value.GetValue<int>() : int.Parse(value.GetValue<string>());
	}

	public string SettingText(string name)
	{
		return Data.Settings.First(s => s.name == name).value.ToString();
	}

	/// <summary>Milliseconds from now until the time, 0 when past.</summary>
	public static int Ms(DateTime utc)
	{
		return Math.Max(0, (int)(utc - DateTime.UtcNow).TotalMilliseconds);
	}

	/// <summary>The start (UTC) of the game's day: the game resets daily plays and leaderboards at midnight UTC-7 (UtilityFunctions.TimeTillMidnightAZ).</summary>
	public static DateTime Today()
	{
		return DateTime.UtcNow.AddHours(-7).Date.AddHours(7);
	}

	/// <summary>Daily allowances come back when the game's day begins.</summary>
	private void NewDay(Account account)
	{
		if (account.Day == Today())
			return;
		account.Day = Today();
		account.Videos = Setting("daily_videos");
		account.PrizeShares = Setting("daily_prize_shares");
		foreach (var game in Data.Minigames)
			account.Plays[game.Id] = game.DailyPlays;
	}

	/// <summary>Members kept out of the replies.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ServerOnlyAttribute : Attribute
	{
	}

	/// <summary>Endpoints that answer without an account.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class OpenAttribute : Attribute
	{
	}
}
