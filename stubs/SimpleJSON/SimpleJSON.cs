/*
 * A replacement for the SimpleJSON library, which no registry serves: the members the scripts call.
 * Parsing hands on to System.Text.Json; ToString writes JSON text that Parse reads back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON {
	public abstract class JSONNode {
		internal static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public virtual JSONNode this[string key] { get { return null; } }
		public virtual string Value { get { return string.Empty; } }
		public virtual void Add(string key, JSONNode item) { }
		public virtual void Add(JSONNode item) { }
		public virtual JSONNode Remove(JSONNode node) { return node; }

		public int AsInt {
			get {
				int i;
				return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int)AsFloat;
			}
		}
		public float AsFloat {
			get {
				float f;
				return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}
		public bool AsBool {
			get {
				bool b;
				return bool.TryParse(Value, out b) ? b : AsFloat != 0f;
			}
		}
		public JSONArray AsArray { get { return this as JSONArray; } }

		public static JSONNode Parse(string text) {
			using (JsonDocument doc = JsonDocument.Parse(text)) {
				return From(doc.RootElement);
			}
		}

		static JSONNode From(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				JSONClass c = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject()) c.Add(p.Name, From(p.Value));
				return c;
			case JsonValueKind.Array:
				JSONArray a = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray()) a.Add(From(item));
				return a;
			case JsonValueKind.String:
				return new JSONData(e.GetString());
			default:
				return new JSONData(e.GetRawText(), false);
			}
		}

		internal abstract void Write(StringBuilder sb);

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode> {
		List<JSONNode> list = new List<JSONNode>();

		public override void Add(JSONNode item) { list.Add(item); }
		public override JSONNode Remove(JSONNode node) {
			list.Remove(node);
			return node;
		}
		public IEnumerator<JSONNode> GetEnumerator() { return list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

		internal override void Write(StringBuilder sb) {
			sb.Append('[');
			for (int i = 0; i < list.Count; i++) {
				if (i > 0) sb.Append(',');
				list[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONClass : JSONNode {
		List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string key] {
			get {
				foreach (KeyValuePair<string, JSONNode> kv in items) {
					if (kv.Key == key) return kv.Value;
				}
				return null;
			}
		}
		public override void Add(string key, JSONNode item) {
			items.Add(new KeyValuePair<string, JSONNode>(key, item));
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('{');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) sb.Append(',');
				sb.Append(JsonSerializer.Serialize(items[i].Key, Plain)).Append(':');
				items[i].Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONData : JSONNode {
		string value;
		bool quoted;

		public JSONData(string value) : this(value, true) { }
		public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
		internal JSONData(string value, bool quoted) {
			this.value = value;
			this.quoted = quoted;
		}

		public override string Value { get { return value; } }

		internal override void Write(StringBuilder sb) {
			sb.Append(quoted ? JsonSerializer.Serialize(value, Plain) : value);
		}
	}
}
