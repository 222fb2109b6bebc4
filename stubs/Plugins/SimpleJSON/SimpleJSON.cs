// Stand-in of SimpleJSON (namespace SimpleJSON): JSONNode tree with lenient reads, a small JSON parser and writer.
// Written from the app's callers: a missing key reads as an empty node (""/0/false, == null) that attaches itself
// to its parent when assigned to; numbers sent as strings parse; foreach yields KeyValuePair<string, JSONNode>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---- tree access (overridden by containers) ----
        public virtual JSONNode this[int aIndex] { get => new JSONLazyCreator(this, aIndex); set { } }
        public virtual JSONNode this[string aKey] { get => new JSONLazyCreator(this, aKey); set { } }
        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;
        public virtual bool IsNull => false;
        public virtual bool IsArray => false;
        public virtual bool IsObject => false;
        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual void Add(JSONNode aItem) => Add(null, aItem);
        public virtual JSONNode Remove(string aKey) => null;
        public virtual bool HasKey(string aKey) => false;
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public IEnumerable<JSONNode> Values => Children;
        public virtual IEnumerable<string> Keys { get { yield break; } }
        protected virtual IEnumerable<KeyValuePair<string, JSONNode>> Pairs() => Children.Select(c => new KeyValuePair<string, JSONNode>("", c));
        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => Pairs().ToList().GetEnumerator();

        // ---- lenient typed reads ----
        public virtual double AsDouble
        {
            get
            {
                var v = Value;
                if (double.TryParse(v, NumberStyles.Float, Inv, out var d)) return d;
                // A value of true or false reads as 1 or 0 here, unlike SimpleJSON, whose AsDouble
                // gives 0 for any text that does not parse as a number.
                if (bool.TryParse(v, out var b)) return b ? 1 : 0;
                return 0;
            }
            set => Value = value.ToString("R", Inv);
        }
        public virtual int AsInt { get => (int)AsDouble; set => AsDouble = value; }
        public virtual float AsFloat { get => (float)AsDouble; set => AsDouble = value; }
        public virtual long AsLong { get => long.TryParse(Value, NumberStyles.Integer, Inv, out var l) ? l : (long)AsDouble; set => Value = value.ToString(Inv); }
        public virtual bool AsBool
        {
            get
            {
                var v = Value;
                if (bool.TryParse(v, out var b)) return b;
                // Numeric text reads by its value here, so "0" gives false and "2" gives true.
                // SimpleJSON skips this step and treats any non-empty text other than true or
                // false as true, "0" included.
                if (double.TryParse(v, NumberStyles.Float, Inv, out var d)) return d != 0;
                return !string.IsNullOrEmpty(v);
            }
            set => Value = value ? "true" : "false";
        }
        public virtual JSONArray AsArray => this as JSONArray;
        public virtual JSONObject AsObject => this as JSONObject;

        // ---- writing ----
        internal abstract void Write(StringBuilder sb);
        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }
        internal static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length + 2);
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // ---- conversions ----
        public static implicit operator JSONNode(string s) => s == null ? (JSONNode)JSONNull.CreateOrGet() : new JSONString(s);
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;
        public static implicit operator JSONNode(double n) => new JSONNumber(n);
        public static implicit operator double(JSONNode d) => d == null ? 0 : d.AsDouble;
        public static implicit operator JSONNode(float n) => new JSONNumber(n);
        public static implicit operator float(JSONNode d) => d == null ? 0 : d.AsFloat;
        public static implicit operator JSONNode(int n) => new JSONNumber(n);
        public static implicit operator int(JSONNode d) => d == null ? 0 : d.AsInt;
        public static implicit operator JSONNode(long n) => new JSONNumber(n);
        public static implicit operator long(JSONNode d) => d == null ? 0 : d.AsLong;
        public static implicit operator JSONNode(bool b) => new JSONBool(b);
        public static implicit operator bool(JSONNode d) => d != null && d.AsBool;
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> kv) => kv.Value;

        static bool IsNullish(object o) => o is null || o is JSONNull || o is JSONLazyCreator;
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNullish(a), bn = IsNullish(b);
            if (an || bn) return an && bn;
            return a.Equals(b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();

        // ---- parsing ----
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            var p = new Parser(aJSON);
            try
            {
                var node = p.ParseValue();
                p.SkipWs();
                if (p.Pos < aJSON.Length) throw new Exception("JSON Parse: unexpected text at " + p.Pos);
                return node;
            }
            // Text that is no object or array (an HTML page, a plain message) reads as a string, as SimpleJSON does.
            catch (Exception) when ("{[".IndexOf(aJSON.TrimStart()[0]) < 0) { return new JSONString(aJSON.Trim()); }
        }

        sealed class Parser
        {
            readonly string s; public int Pos;
            public Parser(string text) { s = text; }
            public void SkipWs() { while (Pos < s.Length && char.IsWhiteSpace(s[Pos])) Pos++; }
            Exception Fail(string what) => new Exception("JSON Parse: " + what + " at " + Pos);

            public JSONNode ParseValue()
            {
                SkipWs();
                if (Pos >= s.Length) throw Fail("unexpected end");
                char c = s[Pos];
                if (c == '{')
                {
                    Pos++; var o = new JSONObject(); SkipWs();
                    if (Pos < s.Length && s[Pos] == '}') { Pos++; return o; }
                    while (true)
                    {
                        SkipWs();
                        string key = Pos < s.Length && (s[Pos] == '"' || s[Pos] == '\'') ? ParseString() : ParseBare();
                        SkipWs();
                        if (Pos >= s.Length || s[Pos] != ':') throw Fail("':' expected");
                        Pos++;
                        o[key] = ParseValue();
                        SkipWs();
                        if (Pos < s.Length && s[Pos] == ',') { Pos++; continue; }
                        if (Pos < s.Length && s[Pos] == '}') { Pos++; return o; }
                        throw Fail("'}' expected");
                    }
                }
                if (c == '[')
                {
                    Pos++; var a = new JSONArray(); SkipWs();
                    if (Pos < s.Length && s[Pos] == ']') { Pos++; return a; }
                    while (true)
                    {
                        a.Add(ParseValue());
                        SkipWs();
                        if (Pos < s.Length && s[Pos] == ',') { Pos++; continue; }
                        if (Pos < s.Length && s[Pos] == ']') { Pos++; return a; }
                        throw Fail("']' expected");
                    }
                }
                if (c == '"' || c == '\'') return new JSONString(ParseString());
                var tok = ParseBare();
                if (tok.Length == 0) throw Fail("value expected");
                switch (tok.ToLowerInvariant())
                {
                    case "true": return new JSONBool(true);
                    case "false": return new JSONBool(false);
                    case "null": return JSONNull.CreateOrGet();
                }
                if (double.TryParse(tok, NumberStyles.Float, Inv, out var d)) return new JSONNumber(d);
                return new JSONString(tok);
            }

            string ParseBare()
            {
                int start = Pos;
                while (Pos < s.Length && ",:]}[{\"".IndexOf(s[Pos]) < 0 && !char.IsWhiteSpace(s[Pos])) Pos++;
                return s.Substring(start, Pos - start);
            }

            string ParseString()
            {
                char q = s[Pos++];
                var sb = new StringBuilder();
                while (Pos < s.Length && s[Pos] != q)
                {
                    char c = s[Pos++];
                    if (c != '\\') { sb.Append(c); continue; }
                    if (Pos >= s.Length) break;
                    char e = s[Pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (Pos + 4 <= s.Length && int.TryParse(s.Substring(Pos, 4), NumberStyles.HexNumber, Inv, out var u)) { sb.Append((char)u); Pos += 4; }
                            break;
                        default: sb.Append(e); break;
                    }
                }
                if (Pos >= s.Length) throw Fail("unterminated string");
                Pos++;
                return sb.ToString();
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();
        public override bool IsArray => true;
        public override int Count => m_List.Count;
        public override JSONNode this[int aIndex]
        {
            get => aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this, aIndex) : m_List[aIndex];
            set
            {
                value ??= JSONNull.CreateOrGet();
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value); else m_List[aIndex] = value;
            }
        }
        public override JSONNode this[string aKey] { get => new JSONLazyCreator(this, aKey); set => Add(value); }
        public override void Add(string aKey, JSONNode aItem) => m_List.Add(aItem ?? JSONNull.CreateOrGet());
        public override IEnumerable<JSONNode> Children => m_List.ToList();
        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                m_List[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONObject : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        public override bool IsObject => true;
        public override int Count => m_Dict.Count;
        public override JSONNode this[string aKey]
        {
            get => aKey != null && m_Dict.TryGetValue(aKey, out var n) ? n : new JSONLazyCreator(this, aKey);
            set => m_Dict[aKey] = value ?? JSONNull.CreateOrGet();
        }
        public override JSONNode this[int aIndex]
        {
            get => aIndex < 0 || aIndex >= m_Dict.Count ? new JSONLazyCreator(this, aIndex) : m_Dict.ElementAt(aIndex).Value;
            set
            {
                if (aIndex >= 0 && aIndex < m_Dict.Count) m_Dict[m_Dict.ElementAt(aIndex).Key] = value ?? JSONNull.CreateOrGet();
            }
        }
        public override void Add(string aKey, JSONNode aItem) => m_Dict[aKey ?? Guid.NewGuid().ToString()] = aItem ?? JSONNull.CreateOrGet();
        public override JSONNode Remove(string aKey)
        {
            if (aKey == null || !m_Dict.TryGetValue(aKey, out var n)) return null;
            m_Dict.Remove(aKey); return n;
        }
        public override bool HasKey(string aKey) => aKey != null && m_Dict.ContainsKey(aKey);
        public override IEnumerable<JSONNode> Children => m_Dict.Values.ToList();
        public override IEnumerable<string> Keys => m_Dict.Keys.ToList();
        protected override IEnumerable<KeyValuePair<string, JSONNode>> Pairs() => m_Dict;
        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in m_Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append('"').Append(Escape(kv.Key)).Append("\":");
                kv.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONString : JSONNode
    {
        string m_Data;
        public JSONString(string aData) { m_Data = aData ?? ""; }
        public override string Value { get => m_Data; set => m_Data = value ?? ""; }
        internal override void Write(StringBuilder sb) => sb.Append('"').Append(Escape(m_Data)).Append('"');
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is string s) return s == m_Data;
            return obj is JSONString js && js.m_Data == m_Data;
        }
        public override int GetHashCode() => m_Data.GetHashCode();
    }

    public class JSONNumber : JSONNode
    {
        double m_Data;
        public JSONNumber(double aData) { m_Data = aData; }
        public override string Value
        {
            get => m_Data.ToString("R", CultureInfo.InvariantCulture);
            set { if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) m_Data = d; }
        }
        public override double AsDouble { get => m_Data; set => m_Data = value; }
        public override long AsLong { get => (long)m_Data; set => m_Data = value; }
        public override bool AsBool { get => m_Data != 0; set => m_Data = value ? 1 : 0; }
        internal override void Write(StringBuilder sb) => sb.Append(Value);
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is JSONNumber n) return n.m_Data == m_Data;
            if (obj is int || obj is long || obj is float || obj is double || obj is decimal || obj is short || obj is uint || obj is ulong)
                return Convert.ToDouble(obj, CultureInfo.InvariantCulture) == m_Data;
            return false;
        }
        public override int GetHashCode() => m_Data.GetHashCode();
    }

    public class JSONBool : JSONNode
    {
        bool m_Data;
        public JSONBool(bool aData) { m_Data = aData; }
        public JSONBool(string aData) { Value = aData; }
        public override string Value { get => m_Data ? "true" : "false"; set { if (bool.TryParse(value, out var b)) m_Data = b; } }
        public override bool AsBool { get => m_Data; set => m_Data = value; }
        internal override void Write(StringBuilder sb) => sb.Append(Value);
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is bool b) return b == m_Data;
            return obj is JSONBool jb && jb.m_Data == m_Data;
        }
        public override int GetHashCode() => m_Data.GetHashCode();
    }

    public class JSONNull : JSONNode
    {
        static readonly JSONNull s_Instance = new JSONNull();
        public static JSONNull CreateOrGet() => s_Instance;
        public override bool IsNull => true;
        public override string Value { get => "null"; set { } }
        public override bool AsBool { get => false; set { } }
        internal override void Write(StringBuilder sb) => sb.Append("null");
        public override bool Equals(object obj) => obj is null || obj is JSONNull || obj is JSONLazyCreator;
        public override int GetHashCode() => 0;
    }

    // A node read from a missing key or index: reads as empty, equals null, and attaches itself to its parent
    // (as an object or array) when something is assigned or added to it.
    internal class JSONLazyCreator : JSONNode
    {
        readonly JSONNode m_Parent;
        readonly string m_Key;
        readonly int m_Index = -1;
        public JSONLazyCreator(JSONNode parent, string key) { m_Parent = parent; m_Key = key; }
        public JSONLazyCreator(JSONNode parent, int index) { m_Parent = parent; m_Index = index; }

        JSONNode m_Created;
        T Set<T>(T node) where T : JSONNode
        {
            if (m_Created is T made) return made;
            m_Created = node;
            if (m_Key != null) m_Parent[m_Key] = node;
            else m_Parent[m_Index] = node;
            return node;
        }
        public override JSONNode this[int aIndex] { get => m_Created != null ? m_Created[aIndex] : new JSONLazyCreator(this, aIndex); set => Set(new JSONArray())[aIndex] = value; }
        public override JSONNode this[string aKey] { get => m_Created != null ? m_Created[aKey] : new JSONLazyCreator(this, aKey); set => Set(new JSONObject())[aKey] = value; }
        public override void Add(JSONNode aItem) => Set(new JSONArray()).Add(aItem);
        public override void Add(string aKey, JSONNode aItem) => Set(new JSONObject()).Add(aKey, aItem);
        public override JSONArray AsArray => Set(new JSONArray());
        public override JSONObject AsObject => Set(new JSONObject());
        /// <summary>
        /// Reading AsInt, AsFloat, AsDouble, AsLong or AsBool from a missing key leaves the parent
        /// unchanged here, and only a set attaches the node. This is unlike SimpleJSON, where such
        /// a read adds the key with 0 or false.
        /// </summary>
        public override int AsInt { get => 0; set => Set(new JSONNumber(value)); }
        public override float AsFloat { get => 0; set => Set(new JSONNumber(value)); }
        public override double AsDouble { get => 0; set => Set(new JSONNumber(value)); }
        public override long AsLong { get => 0; set => Set(new JSONNumber(value)); }
        public override bool AsBool { get => false; set => Set(new JSONBool(value)); }
        internal override void Write(StringBuilder sb) => sb.Append("null");
        public override bool Equals(object obj) => obj is null || obj is JSONNull || obj is JSONLazyCreator;
        public override int GetHashCode() => 0;
    }
}
