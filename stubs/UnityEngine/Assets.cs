// Stand-in for Unity's assets and their loading: Resources (files under Application.dataPath/Resources, or blank
// placeholders), Texture2D (reads the size of PNG/JPEG bytes; nothing is drawn), Sprite, TextAsset, AudioClip,
// AssetBundle, and WWW (real HTTP through HttpClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		// Takes the image's size from PNG or JPEG bytes, as the texture Unity would decode.
		public bool LoadImage(byte[] data)
		{
			// Only the width and height are read from the header; Unity also decodes the pixels
			// into the texture.
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				return true;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				for (var i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF) return false;
					var marker = data[i + 1];
					var length = BigEndian(data, i + 2, 2);
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = BigEndian(data, i + 5, 2);
						width = BigEndian(data, i + 7, 2);
						return true;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		private static int BigEndian(byte[] data, int offset, int count)
		{
			var v = 0;
			for (var i = 0; i < count; i++) v = (v << 8) | data[offset + i];
			return v;
		}

		/// <summary>
		/// Apply does nothing here, unlike Unity, which uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>
		/// ReadPixels copies nothing here; Unity reads screen pixels into the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		// A blank (all transparent) PNG of the texture's size.
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			var row = new byte[1 + Math.Max(width, 1) * 4];
			for (var y = 0; y < Math.Max(height, 1); y++) raw.Write(row, 0, row.Length);
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true)) raw.WriteTo(z);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			Put(header, 0, Math.Max(width, 1));
			Put(header, 4, Math.Max(height, 1));
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Put(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[12 + data.Length];
			Put(b, 0, data.Length);
			for (var i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (var i = 4; i < 8 + data.Length; i++)
			{
				crc ^= b[i];
				for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			Put(b, 8 + data.Length, (int)~crc);
			s.Write(b, 0, b.Length);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot };
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	public class AudioClip : Object { }

	public class AssetBundle : Object { }

	public static class Resources
	{
		private static readonly string[] _images = { ".png", ".jpg", ".jpeg" };

		private static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		private static string FileFor(string path)
		{
			var dir = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(dir)) return null;
			var stem = Path.GetFileName(path);
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
		}

		private static Object FromFile(string file, Type type)
		{
			var name = Path.GetFileNameWithoutExtension(file);
			if (_images.Contains(Path.GetExtension(file).ToLowerInvariant()))
			{
				var texture = new Texture2D(0, 0) { name = name };
				texture.LoadImage(File.ReadAllBytes(file));
				if (type == typeof(Sprite))
				{
					var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
					sprite.name = name;
					return sprite;
				}
				return type.IsAssignableFrom(typeof(Texture2D)) ? texture : null;
			}
			if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
			return new TextAsset { name = name, text = File.ReadAllText(file), bytes = File.ReadAllBytes(file) };
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// A path with no file gives the prefab the host built for it (EngineLoop.Prefabs), else a placeholder prefab named
		// after the path; it answers with the asked-for component.
		public static Object Load(string path, Type type)
		{
			var file = FileFor(path);
			if (file != null)
			{
				var asset = FromFile(file, type);
				if (asset != null) return asset;
			}
			if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
			GameObject prefab;
			// Unity's Resources.Load returns null when no asset is at the path; this stub instead
			// always answers with a prefab, found or made.
			if (!EngineLoop.Prefabs.TryGetValue(path, out prefab)) prefab = EngineLoop.CreatePrefab(Path.GetFileName(path));
			return typeof(Component).IsAssignableFrom(type) ? (Object)(prefab.GetComponent(type) ?? prefab.AddComponent(type)) : prefab;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var full = Path.Combine(Root, path);
			var files = Directory.Exists(full) ? Directory.GetFiles(full).OrderBy(f => f, StringComparer.Ordinal).ToArray()
				: FileFor(path) != null ? new[] { FileFor(path) } : new string[0];
			return files.Select(f => FromFile(f, typeof(T))).OfType<T>().ToArray();
		}

		/// <summary>
		/// Frees nothing here, unlike Unity, which unloads assets no longer referenced.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	// Real HTTP: a GET, or a POST when data is given; done when the whole reply is in.
	public class WWW
	{
		private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private volatile bool _isDone;

		public string url { get; private set; }
		public bool isDone { get { return _isDone; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }
		/// <summary>
		/// Always null here; Unity gives the bundle downloaded from the url.
		/// </summary>
		public AssetBundle assetBundle { get { return null; } }

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				// Every POST is marked application/json here; Unity's WWW sends form-urlencoded
				// unless the headers set another type.
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/json");
			}
			if (headers != null)
				foreach (var h in headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			Task.Run(async () =>
			{
				try
				{
					using (var response = await _client.SendAsync(request))
					{
						bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				_isDone = true;
			});
		}

		/// <summary>
		/// No cache is kept and the version is ignored, so every call downloads again, unlike
		/// Unity, which reuses a cached bundle of that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
	}
}
