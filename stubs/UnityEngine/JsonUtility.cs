// Stand-in for the Unity engine (not the engine itself): JsonUtility, on System.Text.Json. As Unity's, it reads and
// writes fields only (public ones, and private ones marked [SerializeField]), not properties; [NonSerialized] fields
// are left out; a null string is written as ""; a type with no parameterless constructor is made without running one.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_Compact = MakeOptions(false);
		static readonly JsonSerializerOptions s_Pretty = MakeOptions(true);

		static JsonSerializerOptions MakeOptions(bool indented)
		{
			JsonSerializerOptions options = new JsonSerializerOptions
			{
				IncludeFields = true,
				WriteIndented = indented,
				NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
				TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
			};
			options.Converters.Add(new NullStringAsEmpty());
			return options;
		}

		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
			{
				FieldInfo field = info.Properties[i].AttributeProvider as FieldInfo;
				if (field == null || field.IsDefined(typeof(NonSerializedAttribute), false)) info.Properties.RemoveAt(i);
			}
			// GetFields does not return private fields of base classes, so their [SerializeField]
			// fields are left out here; Unity writes them.
			foreach (FieldInfo field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				bool serializeField = false;
				foreach (object attribute in field.GetCustomAttributes(true))
					if (attribute.GetType().Name == "SerializeField") serializeField = true;
				if (!serializeField) continue;
				FieldInfo f = field;
				JsonPropertyInfo property = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
				property.Get = o => f.GetValue(o);
				property.Set = (o, v) => f.SetValue(o, v);
				info.Properties.Add(property);
			}
			// A type without a parameterless constructor is made without running one.
			if (!info.Type.IsValueType && !info.Type.IsAbstract && info.Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				Type type = info.Type;
				info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		sealed class NullStringAsEmpty : JsonConverter<string>
		{
			public override bool HandleNull { get { return true; } }
			public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				return reader.TokenType == JsonTokenType.Null ? null : reader.GetString();
			}
			public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
			{
				writer.WriteStringValue(value ?? "");
			}
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Compact);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				// System.Text.Json here also reads a top-level array, primitive or dictionary;
				// Unity's JsonUtility reads only objects and skips dictionaries.
				return JsonSerializer.Deserialize(json, type, s_Compact);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}
}
