// Stand-in for the SimpleJSON parser the parts use: JSON.Parse and JSONNode with the members they
// call. The parsing itself is handed on to System.Text.Json. Not SimpleJSON's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>The root node, or null for text that is not JSON.</summary>
        public static JSONNode Parse(string text)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text)) return new JSONNode(document.RootElement);
            }
            catch (Exception) { return null; }
        }
    }

    /// <summary>
    /// A parsed value. Indexing by a key or position that is not there gives a missing node, which
    /// equals null, as does JSON null; indexing a missing node gives a missing node again.
    /// </summary>
    public class JSONNode
    {
        static readonly JSONNode missing = new JSONNode();
        readonly JsonValueKind kind;
        readonly string value;
        readonly List<JSONNode> items = new List<JSONNode>();
        readonly List<KeyValuePair<string, JSONNode>> fields = new List<KeyValuePair<string, JSONNode>>();

        JSONNode() { kind = JsonValueKind.Undefined; }

        internal JSONNode(JsonElement e)
        {
            kind = e.ValueKind;
            if (kind == JsonValueKind.Object)
                foreach (JsonProperty p in e.EnumerateObject()) fields.Add(new KeyValuePair<string, JSONNode>(p.Name, new JSONNode(p.Value)));
            else if (kind == JsonValueKind.Array)
                foreach (JsonElement item in e.EnumerateArray()) items.Add(new JSONNode(item));
            else if (kind == JsonValueKind.String) value = e.GetString();
            else if (kind != JsonValueKind.Null) value = e.GetRawText();
        }

        bool IsNull { get { return kind == JsonValueKind.Undefined || kind == JsonValueKind.Null; } }

        public JSONNode this[string key]
        {
            get { foreach (var f in fields) if (f.Key == key) return f.Value; return missing; }
        }
        public JSONNode this[int index]
        {
            get
            {
                if (kind == JsonValueKind.Object) return index >= 0 && index < fields.Count ? fields[index].Value : missing;
                return index >= 0 && index < items.Count ? items[index] : missing;
            }
        }

        public int Count { get { return kind == JsonValueKind.Object ? fields.Count : items.Count; } }
        /// <summary>A string's text, a number's digits as written, "true" or "false"; "" otherwise.</summary>
        public string Value { get { return value ?? ""; } }
        public IEnumerable<string> Keys { get { return fields.Select(f => f.Key); } }

        double AsDouble { get { double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d); return d; } }
        public float AsFloat { get { return (float)AsDouble; } }
        public int AsInt { get { return (int)AsDouble; } }
        public bool AsBool { get { return bool.TryParse(value, out bool b) ? b : AsDouble != 0; } }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNull;
            if (b == null) return aNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return Value; }
    }
}
