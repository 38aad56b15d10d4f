// Replacement for the SimpleJSON library (not served by NuGet): the members the game's scripts call.
// Values are kept as text; a missing key reads as an empty node that becomes real when written to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual JSONNode this[string key] { get { return new JSONLazyCreator(this, key); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public virtual void Add(string key, JSONNode item) { }

		public int AsInt
		{
			get { int v; return int.TryParse(Value, out v) ? v : 0; }
			set { Value = value.ToString(); }
		}

		public bool AsBool
		{
			get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
			set { Value = value ? "true" : "false"; }
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null || d is JSONLazyCreator ? null : d.Value;
		}

		internal virtual void Write(StringBuilder sb)
		{
			sb.Append("null");
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal static void Quote(StringBuilder sb, string s)
		{
			if (s == null)
			{
				sb.Append("null");
				return;
			}
			sb.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < ' ')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			sb.Append('"');
		}

		/// <summary>
		/// Writes JSON text here, unlike SimpleJSON, whose SaveToFile and LoadFromFile use its own
		/// binary format. A file written by one cannot be read by the other.
		/// </summary>
		public void SaveToFile(string aFileName)
		{
			File.WriteAllText(aFileName, ToString());
		}

		public static JSONNode LoadFromFile(string aFileName)
		{
			return Parse(File.ReadAllText(aFileName));
		}

		/// <summary>Throws on text that is not JSON.</summary>
		public static JSONNode Parse(string aJSON)
		{
			int i = 0;
			JSONNode node = ParseValue(aJSON, ref i);
			Skip(aJSON, ref i);
			if (i != aJSON.Length)
				throw new FormatException("JSON: text after the value at " + i);
			return node;
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
				i++;
		}

		static void Expect(string s, ref int i, char c)
		{
			Skip(s, ref i);
			if (i >= s.Length || s[i] != c)
				throw new FormatException("JSON: '" + c + "' expected at " + i);
			i++;
		}

		static JSONNode ParseValue(string s, ref int i)
		{
			Skip(s, ref i);
			if (i >= s.Length)
				throw new FormatException("JSON: value expected at " + i);
			if (s[i] == '{')
			{
				JSONClass obj = new JSONClass();
				i++;
				Skip(s, ref i);
				if (i < s.Length && s[i] == '}')
				{
					i++;
					return obj;
				}
				do
				{
					Skip(s, ref i);
					string key = ParseString(s, ref i);
					Expect(s, ref i, ':');
					obj[key] = ParseValue(s, ref i);
					Skip(s, ref i);
				} while (i < s.Length && s[i] == ',' && i++ >= 0);
				Expect(s, ref i, '}');
				return obj;
			}
			if (s[i] == '[')
			{
				JSONArray arr = new JSONArray();
				i++;
				Skip(s, ref i);
				if (i < s.Length && s[i] == ']')
				{
					i++;
					return arr;
				}
				do
				{
					arr[-1] = ParseValue(s, ref i);
					Skip(s, ref i);
				} while (i < s.Length && s[i] == ',' && i++ >= 0);
				Expect(s, ref i, ']');
				return arr;
			}
			if (s[i] == '"')
				return new JSONData(ParseString(s, ref i));
			int start = i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
				i++;
			string word = s.Substring(start, i - start);
			if (word == "null")
				return new JSONData(null);
			double d;
			// A bare word must be null, true, false or a number, or parsing throws. SimpleJSON
			// keeps any bare token as text.
			if (word == "true" || word == "false" || double.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
				return new JSONData(word);
			throw new FormatException("JSON: bad value at " + start);
		}

		static string ParseString(string s, ref int i)
		{
			if (i >= s.Length || s[i] != '"')
				throw new FormatException("JSON: string expected at " + i);
			StringBuilder sb = new StringBuilder();
			for (i++; i < s.Length && s[i] != '"'; i++)
			{
				if (s[i] != '\\')
				{
					sb.Append(s[i]);
					continue;
				}
				char c = s[++i];
				if (c == 'u')
				{
					sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16));
					i += 4;
				}
				else
					sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c == 'b' ? '\b' : c == 'f' ? '\f' : c);
			}
			if (i >= s.Length)
				throw new FormatException("JSON: unterminated string");
			i++;
			return sb.ToString();
		}
	}

	public class JSONData : JSONNode
	{
		string value;

		public JSONData(string aData)
		{
			value = aData;
		}

		public override string Value { get { return value; } set { this.value = value; } }

		internal override void Write(StringBuilder sb)
		{
			Quote(sb, value);
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			// An index out of range gives null in this stub. SimpleJSON gives an empty node there,
			// which can be read and written.
			get { return index >= 0 && index < list.Count ? list[index] : null; }
			set
			{
				if (index < 0 || index >= list.Count)
					list.Add(value);
				else
					list[index] = value;
			}
		}

		public override int Count { get { return list.Count; } }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				list[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONClass : JSONNode
	{
		readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get { JSONNode n; return dict.TryGetValue(key, out n) ? n : new JSONLazyCreator(this, key); }
			set { dict[key] = value; }
		}

		public override int Count { get { return dict.Count; } }

		public override void Add(string key, JSONNode item)
		{
			dict[key] = item;
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			foreach (KeyValuePair<string, JSONNode> p in dict)
			{
				if (sb[sb.Length - 1] != '{')
					sb.Append(',');
				Quote(sb, p.Key);
				sb.Append(':');
				p.Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	/// <summary>What a missing key reads as: empty, and put into its parent when first written to.</summary>
	public class JSONLazyCreator : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;

		public JSONLazyCreator(JSONNode parent, string key)
		{
			this.parent = parent;
			this.key = key;
		}

		T Make<T>(T node) where T : JSONNode
		{
			parent[key] = node;
			return node;
		}

		/// <summary>
		/// Reading by index gives null here, where SimpleJSON gives another empty node.
		/// </summary>
		public override JSONNode this[int index] { get { return null; } set { Make(new JSONArray())[index] = value; } }
		public override JSONNode this[string k] { get { return new JSONLazyCreator(this, k); } set { Make(new JSONClass())[k] = value; } }
		public override string Value { get { return ""; } set { Make(new JSONData(value)); } }

		public override void Add(string k, JSONNode item)
		{
			Make(new JSONClass()).Add(k, item);
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
