// Stand-in for the SimpleJSON library (JSONBinaryTag lives in OBTEDOR/src): JSON.Parse and the
// JSONNode members the game calls. A missing key reads as "" / 0 / false; malformed text throws
// a FormatException (a SystemException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly Dictionary<string, JSONNode> members;
        readonly List<JSONNode> items;
        string value;
        readonly bool quoted;

        JSONNode(Dictionary<string, JSONNode> members, List<JSONNode> items, string value, bool quoted)
        {
            this.members = members; this.items = items; this.value = value; this.quoted = quoted;
        }

        public JSONNode this[string key]
        {
            get { JSONNode n; return members != null && members.TryGetValue(key, out n) ? n : new JSONNode(null, null, "", true); }
            set { if (members == null) throw new InvalidOperationException("not an object"); members[key] = value; }
        }

        public string Value { get { return value ?? ""; } set { this.value = value; } }
        public int AsInt { get { int i; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0; } }
        /// <summary>
        /// Only the text true or false, in any case, counts here, so "1" gives false; the library
        /// also reads any other non-empty value, such as "1", as true.
        /// </summary>
        public bool AsBool { get { bool b; return bool.TryParse(Value, out b) && b; } }

        public static implicit operator JSONNode(string s) { return new JSONNode(null, null, s, true); }
        public static implicit operator string(JSONNode n) { return n == null ? null : n.Value; }

        public override string ToString()
        {
            if (members != null)
            {
                List<string> parts = new List<string>();
                foreach (KeyValuePair<string, JSONNode> kv in members) parts.Add(Quote(kv.Key) + ":" + kv.Value.ToString());
                return "{" + string.Join(",", parts) + "}";
            }
            if (items != null) return "[" + string.Join(",", items) + "]";
            return quoted ? Quote(Value) : Value;
        }

        static string Quote(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        internal static JSONNode Parse(string text, ref int i)
        {
            SkipSpace(text, ref i);
            if (i >= text.Length) throw new FormatException("JSON: unexpected end");
            char c = text[i];
            if (c == '{')
            {
                Dictionary<string, JSONNode> map = new Dictionary<string, JSONNode>();
                i++;
                SkipSpace(text, ref i);
                if (Peek(text, i) == '}') { i++; return new JSONNode(map, null, null, false); }
                while (true)
                {
                    SkipSpace(text, ref i);
                    if (Peek(text, i) != '"') throw new FormatException("JSON: key expected at " + i);
                    string key = ReadString(text, ref i);
                    SkipSpace(text, ref i);
                    Expect(text, ref i, ':');
                    map[key] = Parse(text, ref i);
                    SkipSpace(text, ref i);
                    if (Peek(text, i) == ',') { i++; continue; }
                    Expect(text, ref i, '}');
                    return new JSONNode(map, null, null, false);
                }
            }
            if (c == '[')
            {
                List<JSONNode> list = new List<JSONNode>();
                i++;
                SkipSpace(text, ref i);
                if (Peek(text, i) == ']') { i++; return new JSONNode(null, list, null, false); }
                while (true)
                {
                    list.Add(Parse(text, ref i));
                    SkipSpace(text, ref i);
                    if (Peek(text, i) == ',') { i++; continue; }
                    Expect(text, ref i, ']');
                    return new JSONNode(null, list, null, false);
                }
            }
            if (c == '"') return new JSONNode(null, null, ReadString(text, ref i), true);
            int start = i;
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || "+-.".IndexOf(text[i]) >= 0)) i++;
            string token = text.Substring(start, i - start);
            double number;
            if (token == "true" || token == "false" || token == "null" || double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return new JSONNode(null, null, token == "null" ? "" : token, false);
            throw new FormatException("JSON: unexpected text at " + start);
        }

        static char Peek(string t, int i) { return i < t.Length ? t[i] : '\0'; }
        static void SkipSpace(string t, ref int i) { while (i < t.Length && char.IsWhiteSpace(t[i])) i++; }
        static void Expect(string t, ref int i, char c)
        {
            if (Peek(t, i) != c) throw new FormatException("JSON: '" + c + "' expected at " + i);
            i++;
        }

        static string ReadString(string t, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            i++;
            while (true)
            {
                if (i >= t.Length) throw new FormatException("JSON: unterminated string");
                char c = t[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                char e = Peek(t, i++);
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(t.Substring(i, 4), 16)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            int i = 0;
            JSONNode node = JSONNode.Parse(aJSON, ref i);
            while (i < aJSON.Length && char.IsWhiteSpace(aJSON[i])) i++;
            if (i < aJSON.Length) throw new FormatException("JSON: trailing text at " + i);
            return node;
        }
    }
}
