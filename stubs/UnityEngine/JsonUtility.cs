// Stand-in for Unity's UnityEngine.JsonUtility with Unity's field rules, handing on to Newtonsoft.Json (Unity is not rebuilt here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new LenientInteger() },
        };

        /// <summary>As Unity's serializer, leaves no nested serializable object, list or array null.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // A top-level array, list or primitive is read here as Newtonsoft.Json reads it,
            // unlike Unity, whose FromJson throws an ArgumentException when the JSON does not
            // represent an object type.
            T result = JsonConvert.DeserializeObject<T>(json, settings);
            if (result != null && !typeof(T).IsPrimitive && typeof(T) != typeof(string)) Serialization.FillNulls(result, 0, false);
            return result;
        }

        /// <summary>Writes the fields that the JSON holds into an existing object (also a MonoBehaviour or ScriptableObject).</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) => obj == null ? ""
            : obj is IEnumerable && !(obj is string) ? "{}"
            : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        /// <summary>Only Unity-serialized fields (see Serialization.Fields), without object references; no properties.</summary>
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return base.CreateContract(t);
                var contract = CreateObjectContract(t);
                contract.DefaultCreator = () => Serialization.New(t);
                return contract;
            }

            /// <summary>
            /// Fields typed as a UnityEngine.Object, or as an array or List of them, are left out
            /// of the JSON entirely in this stub, while Unity's JsonUtility writes such a reference
            /// as an object holding its instanceID.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                Serialization.Fields(t).Where(f => !IsObjectReference(f.FieldType)).Cast<MemberInfo>().ToList();

            static bool IsObjectReference(Type t) => typeof(Object).IsAssignableFrom(t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new EmptyForNull(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }
        }

        /// <summary>An integer field also takes a number written with a fraction (truncated), as Unity's reader does.</summary>
        sealed class LenientInteger : JsonConverter
        {
            public override bool CanConvert(Type t) => t == typeof(int) || t == typeof(long);
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
            public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer) =>
                reader.Value == null ? existingValue ?? Activator.CreateInstance(t)
                : Convert.ChangeType(reader.TokenType == JsonToken.Float ? Math.Truncate(Convert.ToDouble(reader.Value)) : reader.Value, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Unity writes a null string as "" and a null list or array as [].</summary>
        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;
            public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target) => inner.GetValue(target)
                ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : typeof(IList).IsAssignableFrom(type) ? Activator.CreateInstance(type) : null);
        }
    }
}
