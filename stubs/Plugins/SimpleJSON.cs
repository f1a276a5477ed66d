// Stand-in for the SimpleJSON library (JSON reading): parsing is handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip
        };

        // Null for empty or whitespace text; malformed JSON throws (JsonException).
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            using (JsonDocument doc = JsonDocument.Parse(text, Options))
                return JSONNode.Wrap(doc.RootElement.Clone());
        }
    }

    // One JSON value. A missing key (or indexing a non-object) gives a "missing" node: it reads
    // as "" / false / 0, has no children and compares equal to null.
    public class JSONNode
    {
        static readonly JSONNode Missing = new JSONNode(null);

        readonly JsonElement? element;

        internal JSONNode(JsonElement? element) { this.element = element; }

        internal static JSONNode Wrap(JsonElement e)
        {
            return e.ValueKind == JsonValueKind.Array ? new JSONArray(e) : new JSONNode(e);
        }

        JsonValueKind Kind { get { return element.HasValue ? element.Value.ValueKind : JsonValueKind.Undefined; } }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement child;
                if (Kind == JsonValueKind.Object && key != null && element.Value.TryGetProperty(key, out child))
                    return Wrap(child);
                return Missing;
            }
        }

        public IEnumerable<JSONNode> Childs
        {
            get
            {
                if (Kind == JsonValueKind.Array)
                    return element.Value.EnumerateArray().Select(Wrap).ToList();
                if (Kind == JsonValueKind.Object)
                    return element.Value.EnumerateObject().Select(p => Wrap(p.Value)).ToList();
                return new JSONNode[0];
            }
        }

        // A string's text, a number's text, "true"/"false"; "" for null, missing, objects, arrays.
        public string Value
        {
            get
            {
                switch (Kind)
                {
                    case JsonValueKind.String: return element.Value.GetString();
                    case JsonValueKind.Number: return element.Value.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value);
            }
        }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                double d;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                    && d > int.MinValue - 1.0 && d < int.MaxValue + 1.0)
                    return (int)d;
                return 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float f;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
            }
        }

        // This node if it is an array, otherwise an empty array.
        public JSONArray AsArray
        {
            // SimpleJSON's AsArray gives null for a node that is not an array; this one gives an
            // empty JSONArray instead, so a loop over its Childs runs zero times.
            get { return this as JSONArray ?? new JSONArray(null); }
        }

        // JSON text that parses back to the same tree ("" for a missing node).
        public override string ToString()
        {
            return element.HasValue ? element.Value.GetRawText() : "";
        }

        static bool IsNull(JSONNode n) { return ReferenceEquals(n, null) || !n.element.HasValue; }

        public static bool operator ==(JSONNode a, JSONNode b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            // Present nodes are equal when their kind and raw text match, so two separate parses
            // of {"a":1} compare equal, but {"a":1} and {"a": 1} do not; SimpleJSON's own Equals
            // compares references.
            return ReferenceEquals(a, b) || (a.Kind == b.Kind && a.ToString() == b.ToString());
        }

        public static bool operator !=(JSONNode a, JSONNode b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return obj == null ? IsNull(this) : obj is JSONNode && this == (JSONNode)obj;
        }

        public override int GetHashCode() { return IsNull(this) ? 0 : ToString().GetHashCode(); }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement? element) : base(element) { }
    }
}
