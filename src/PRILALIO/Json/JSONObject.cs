// The project's JSON tree: parsing hands on to Newtonsoft.Json, ToString prints compact JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prilalio.Json
{
	/// <summary>
	/// A JSON value. OBJECT keeps its field names in keys and their values at the same index in
	/// list; ARRAY keeps its items in list. Bad text parses to a NULL object instead of throwing.
	/// </summary>
	public class JSONObject
	{
		public enum Type
		{
			NULL,
			STRING,
			NUMBER,
			OBJECT,
			ARRAY,
			BOOL,
			BAKED
		}

		public Type type = Type.NULL;
		public List<JSONObject> list;
		public List<string> keys;
		public string str;
		public bool b;

		private double number;

		// =======================================================================
		// Constructors
		// =======================================================================
		public JSONObject()
		{
		}

		public JSONObject(Type t)
		{
			type = t;
			if (t == Type.ARRAY || t == Type.OBJECT)
			{
				list = new List<JSONObject>();
			}
			if (t == Type.OBJECT)
			{
				keys = new List<string>();
			}
		}

		/// <summary>
		/// Parses the text; empty or malformed text leaves a NULL object.
		/// </summary>
		public JSONObject(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				return;
			}
			try
			{
				JsonTextReader reader = new JsonTextReader(new StringReader(json.TrimStart('\uFEFF')));
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				JToken token = JToken.ReadFrom(reader);
				while (reader.Read())
				{
					if (reader.TokenType != JsonToken.Comment)
					{
						throw new JsonReaderException("Additional text after the JSON value.");
					}
				}
				Absorb(FromToken(token));
			}
			catch (Exception)
			{
				Absorb(new JSONObject());
			}
		}

		public static JSONObject Create(string json)
		{
			return new JSONObject(json);
		}

		public static JSONObject Create(Type t)
		{
			return new JSONObject(t);
		}

		public static JSONObject CreateStringObject(string value)
		{
			JSONObject obj = new JSONObject(Type.STRING);
			obj.str = value;
			return obj;
		}

		// =======================================================================
		// Properties
		// =======================================================================
		public float n
		{
			get { return (float)number; }
		}

		public float f
		{
			get { return (float)number; }
		}

		public bool IsNull { get { return type == Type.NULL; } }
		public bool IsString { get { return type == Type.STRING; } }
		public bool IsNumber { get { return type == Type.NUMBER; } }
		public bool IsObject { get { return type == Type.OBJECT; } }
		public bool IsArray { get { return type == Type.ARRAY; } }
		public bool IsBool { get { return type == Type.BOOL; } }

		/// <summary>
		/// Number of items (ARRAY) or fields (OBJECT); 0 for other types.
		/// </summary>
		public int Count
		{
			get { return list == null ? 0 : list.Count; }
		}

		public JSONObject this[int index]
		{
			get { return list[index]; }
		}

		public static explicit operator bool(JSONObject obj)
		{
			return obj.b;
		}

		// =======================================================================
		// Fields and items
		// =======================================================================
		/// <summary>
		/// The value of the named field, or null when absent or when this is not an OBJECT.
		/// </summary>
		public JSONObject GetField(string name)
		{
			int index = IndexOfField(name);
			return index < 0 ? null : list[index];
		}

		public bool HasField(string name)
		{
			return IndexOfField(name) >= 0;
		}

		/// <summary>
		/// Appends a field; a NULL or ARRAY object becomes an OBJECT first (array items keep their
		/// index as name). A null string value is added as a JSON null.
		/// </summary>
		public void AddField(string name, JSONObject value)
		{
			if (type != Type.OBJECT)
			{
				List<JSONObject> items = type == Type.ARRAY ? list : new List<JSONObject>();
				keys = new List<string>();
				for (int i = 0; i < items.Count; i++)
				{
					keys.Add(i.ToString(CultureInfo.InvariantCulture));
				}
				list = items;
				type = Type.OBJECT;
			}
			keys.Add(name);
			list.Add(value ?? new JSONObject());
		}

		public void AddField(string name, string value)
		{
			AddField(name, value == null ? new JSONObject() : CreateStringObject(value));
		}

		public void AddField(string name, int value)
		{
			AddField(name, NumberObject(value));
		}

		public void AddField(string name, bool value)
		{
			JSONObject obj = new JSONObject(Type.BOOL);
			obj.b = value;
			AddField(name, obj);
		}

		/// <summary>
		/// Replaces the named field's value, or adds the field when absent.
		/// </summary>
		public void SetField(string name, int value)
		{
			int index = IndexOfField(name);
			if (index < 0)
			{
				AddField(name, value);
			}
			else
			{
				list[index] = NumberObject(value);
			}
		}

		/// <summary>
		/// Appends an item; an object of any other type becomes an ARRAY first.
		/// </summary>
		public void Add(JSONObject value)
		{
			if (type != Type.ARRAY)
			{
				type = Type.ARRAY;
				list = list ?? new List<JSONObject>();
				keys = null;
			}
			list.Add(value ?? new JSONObject());
		}

		/// <summary>
		/// Empties the value but keeps the type.
		/// </summary>
		public void Clear()
		{
			if (list != null)
			{
				list.Clear();
			}
			if (keys != null)
			{
				keys.Clear();
			}
			str = null;
			b = false;
			number = 0;
		}

		// =======================================================================
		// Printing
		// =======================================================================
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Print(builder);
			return builder.ToString();
		}

		private void Print(StringBuilder builder)
		{
			switch (type)
			{
				case Type.STRING:
					builder.Append(str == null ? "null" : JsonConvert.ToString(str));
					break;
				case Type.NUMBER:
					builder.Append(FormatNumber(number));
					break;
				case Type.BOOL:
					builder.Append(b ? "true" : "false");
					break;
				case Type.BAKED:
					builder.Append(str);
					break;
				case Type.OBJECT:
					builder.Append('{');
					for (int i = 0; i < list.Count; i++)
					{
						if (i > 0)
						{
							builder.Append(',');
						}
						builder.Append(JsonConvert.ToString(keys[i])).Append(':');
						list[i].Print(builder);
					}
					builder.Append('}');
					break;
				case Type.ARRAY:
					builder.Append('[');
					for (int i = 0; i < list.Count; i++)
					{
						if (i > 0)
						{
							builder.Append(',');
						}
						list[i].Print(builder);
					}
					builder.Append(']');
					break;
				default:
					builder.Append("null");
					break;
			}
		}

		private static string FormatNumber(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				return "null";
			}
			if (value == Math.Floor(value) && Math.Abs(value) < 1e15)
			{
				return ((long)value).ToString(CultureInfo.InvariantCulture);
			}
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		// =======================================================================
		// Helpers
		// =======================================================================
		private int IndexOfField(string name)
		{
			return type == Type.OBJECT ? keys.IndexOf(name) : -1;
		}

		private static JSONObject NumberObject(double value)
		{
			JSONObject obj = new JSONObject(Type.NUMBER);
			obj.number = value;
			return obj;
		}

		private void Absorb(JSONObject other)
		{
			type = other.type;
			list = other.list;
			keys = other.keys;
			str = other.str;
			b = other.b;
			number = other.number;
		}

		private static JSONObject FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					JSONObject obj = new JSONObject(Type.OBJECT);
					foreach (JProperty property in ((JObject)token).Properties())
					{
						obj.AddField(property.Name, FromToken(property.Value));
					}
					return obj;
				case JTokenType.Array:
					JSONObject array = new JSONObject(Type.ARRAY);
					foreach (JToken item in (JArray)token)
					{
						array.list.Add(FromToken(item));
					}
					return array;
				case JTokenType.Integer:
				case JTokenType.Float:
					return NumberObject((double)token);
				case JTokenType.Boolean:
					JSONObject flag = new JSONObject(Type.BOOL);
					flag.b = (bool)token;
					return flag;
				case JTokenType.String:
					return CreateStringObject((string)token);
				default:
					return new JSONObject();
			}
		}
	}
}
