// Stand-in for Unity's JsonUtility, written for this project: public fields only, via System.Text.Json.
using System;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerOptions compact = MakeOptions(false);
        static readonly JsonSerializerOptions pretty = MakeOptions(true);

        static JsonSerializerOptions MakeOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            // IncludeFields takes public fields only, so private fields marked [SerializeField],
            // which Unity's JsonUtility writes, are left out in this stub.
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                IgnoreReadOnlyFields = true,
                WriteIndented = indented,
                IndentSize = 4,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                TypeInfoResolver = resolver,
            };
        }

        // Keep serializable fields only: no properties, no [NonSerialized], no engine object references.
        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                bool keep = info.Properties[i].AttributeProvider is FieldInfo f && !f.IsDefined(typeof(NonSerializedAttribute), false)
                    && !typeof(Object).IsAssignableFrom(f.FieldType);
                if (!keep) info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            try { return JsonSerializer.Deserialize<T>(json, compact); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
