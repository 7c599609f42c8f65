// Stand-in for the game's copy of UnityWeb (Simon Wittber's HTTP library, namespace HTTP), which ImageManager downloads
// images with: a Request runs over HttpClient on a background task; Send() gives an enumerator a coroutine can yield
// until the response is in. As in the game's copy, connectionPool is public and Response.Bytes may be set to null.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		// One client (and its pooled connections) per host; Clear() drops them, so later requests connect afresh.
		public static ConcurrentDictionary<string, HttpClient> connectionPool = new ConcurrentDictionary<string, HttpClient>();

		private readonly string _method;
		private readonly string _uri;
		private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		private volatile bool _isDone;

		public Response response;
		public float timeout;

		public Request(string method, string uri)
		{
			_method = method;
			_uri = uri;
		}

		// Setting it to true aborts a request still running.
		public bool isDone
		{
			get { return _isDone; }
			set
			{
				_isDone = value;
				if (value) _cancel.Cancel();
			}
		}

		public IEnumerator Send()
		{
			Task.Run(Fetch);
			return WaitUntilDone();
		}

		private IEnumerator WaitUntilDone()
		{
			while (!_isDone) yield return null;
		}

		// A failure (no connection, timeout, abort) leaves response null.
		private async Task Fetch()
		{
			try
			{
				if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
				var uri = new Uri(_uri);
				var client = connectionPool.GetOrAdd(uri.Scheme + "://" + uri.Authority, key => new HttpClient());
				using (var message = new HttpRequestMessage(new HttpMethod(_method), uri))
				using (var reply = await client.SendAsync(message, _cancel.Token))
				{
					var bytes = await reply.Content.ReadAsByteArrayAsync(_cancel.Token);
					response = new Response((int)reply.StatusCode, bytes, new Headers(reply.Headers.Concat(reply.Content.Headers)));
				}
			}
			catch (Exception)
			{
			}
			_isDone = true;
		}
	}

	public class Response
	{
		public int status;
		public float progress;
		public Headers headers;

		public byte[] Bytes { get; set; }

		internal Response(int status, byte[] bytes, Headers headers)
		{
			this.status = status;
			this.headers = headers;
			Bytes = bytes;
			progress = 1f;
		}
	}

	public class Headers
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal Headers(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers)
		{
			foreach (var header in headers) _values[header.Key] = string.Join(", ", header.Value);
		}

		// The header's value, or null when the response has none.
		public string Get(string name)
		{
			string value;
			return _values.TryGetValue(name, out value) ? value : null;
		}
	}
}
