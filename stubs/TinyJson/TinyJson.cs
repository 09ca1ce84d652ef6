// Plain stand-in for the TinyJson library: JSONParser.FromJson / JSONWriter.ToJson handing on to Newtonsoft.Json.
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace TinyJson
{
	// Public fields and properties; [DataMember(Name)] renames a member even without [DataContract];
	// null members are left out; enums are written by name.
	internal static class TinyJsonSettings
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new DataMemberNameResolver(),
			NullValueHandling = NullValueHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
			Converters = { new StringEnumConverter() }
		};

		private class DataMemberNameResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				DataMemberAttribute dataMember = member.GetCustomAttribute<DataMemberAttribute>(true);
				if (dataMember != null && !string.IsNullOrEmpty(dataMember.Name))
				{
					property.PropertyName = dataMember.Name;
				}
				if (member.GetCustomAttribute<IgnoreDataMemberAttribute>(true) != null)
				{
					property.Ignored = true;
				}
				return property;
			}
		}
	}

	public static class JSONParser
	{
		// Malformed text is reported as IndexOutOfRangeException, the failure the SDK's response parser catches.
		public static T FromJson<T>(this string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(json, TinyJsonSettings.Settings);
			}
			catch (JsonException e)
			{
				throw new IndexOutOfRangeException("Malformed JSON: " + e.Message, e);
			}
		}
	}

	public static class JSONWriter
	{
		public static string ToJson(this object item)
		{
			return JsonConvert.SerializeObject(item, TinyJsonSettings.Settings);
		}
	}
}
