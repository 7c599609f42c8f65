// Stand-in for SimpleJSON (Bunny83's JSON library, in the old form the game uses): parsed with System.Text.Json into a
// tree of nodes that keep every value as text. A missing key gives a node that compares equal to null and reads as
// 0 / false / null string (an empty array through AsArray); JSON null is kept as the text "null"; an empty string
// value is dropped, so its key reads as missing (shared/SERVER.md 2.1).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}

	// A value (kept as text; Quoted when it was a JSON string). Keys are read and written on objects (JSONClass);
	// on any other node a key reads as missing and writing one changes nothing.
	public class JSONNode
	{
		internal string Text;
		internal bool Quoted = true;

		public virtual JSONNode this[string aKey] { get { return new JSONMissing(); } set { } }

		public virtual JSONNode this[int aIndex] { get { return new JSONMissing(); } }

		public virtual int Count { get { return 0; } }

		public int AsInt { get { int v; return int.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }

		public long AsLong { get { long v; return long.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }

		public float AsFloat { get { float v; return float.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; } }

		public bool AsBool { get { bool v; return bool.TryParse(Text, out v) ? v : !string.IsNullOrEmpty(Text); } }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public override string ToString() { return Quoted ? Quote(Text ?? string.Empty) : Text; }

		public static JSONNode Parse(string aJSON)
		{
			if (aJSON.Length == 0) return null;
			try
			{
				using (var document = JsonDocument.Parse(aJSON))
				{
					var root = document.RootElement;
					return root.ValueKind == JsonValueKind.Object || root.ValueKind == JsonValueKind.Array ? Build(root) : null;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static JSONNode Build(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JSONClass();
					foreach (var property in element.EnumerateObject())
					{
						var value = Build(property.Value);
						if (!(value is null)) obj[property.Name] = value;
					}
					return obj;
				case JsonValueKind.Array:
					var array = new JSONArray();
					foreach (var item in element.EnumerateArray())
					{
						var value = Build(item);
						if (!(value is null)) array.Items.Add(value);
					}
					return array;
				case JsonValueKind.String:
					var text = element.GetString();
					return text.Length == 0 ? null : new JSONNode { Text = text };
				default:
					return new JSONNode { Text = element.GetRawText(), Quoted = false };
			}
		}

		internal static string Quote(string s) { return "\"" + JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\""; }

		private static bool IsNull(object o) { return o == null || o is JSONMissing; }

		public static bool operator ==(JSONNode a, object b) { return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b); }

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override bool Equals(object obj) { return this == obj; }

		public override int GetHashCode() { return base.GetHashCode(); }

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONNode { Text = s }; }

		public static implicit operator string(JSONNode d) { return IsNull(d) ? null : d.Text ?? string.Empty; }
	}

	public class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> Items = new List<JSONNode>();

		public override JSONNode this[int aIndex] { get { return aIndex >= 0 && aIndex < Items.Count ? Items[aIndex] : new JSONMissing(); } }

		public override int Count { get { return Items.Count; } }

		public IEnumerator<JSONNode> GetEnumerator() { return Items.GetEnumerator(); }

		public override string ToString() { return "[" + string.Join(",", Items.Select(i => i.ToString())) + "]"; }
	}

	internal class JSONClass : JSONNode
	{
		private readonly Dictionary<string, JSONNode> _items = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode v; return _items.TryGetValue(aKey, out v) ? v : new JSONMissing(); }
			set { _items[aKey] = value; }
		}

		public override int Count { get { return _items.Count; } }

		public override string ToString() { return "{" + string.Join(",", _items.Select(p => Quote(p.Key) + ":" + p.Value.ToString())) + "}"; }
	}

	// What a missing key or position gives: equal to null, no value, an empty array.
	internal class JSONMissing : JSONNode
	{
		public override JSONArray AsArray { get { return new JSONArray(); } }

		public override string ToString() { return string.Empty; }
	}
}
