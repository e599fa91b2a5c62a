// Stand-in for UnityEngine.JsonUtility on Newtonsoft.Json, with Unity's serializer rules: the fields of the object
// (public, or private with [SerializeField]; not static, const, readonly or [NonSerialized]) whose types Unity
// serializes (primitives, enums, strings, engine structs, [Serializable] classes and structs, arrays and List<T> of
// those); no properties, dictionaries or System types such as DateTime; fields missing from the JSON keep their defaults.
// Differences: references to UnityEngine.Object are left out; a null class field is written as null, not as an empty instance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// ToJson and FromJson share one static Newtonsoft serializer. Its UnityContractResolver picks
    /// fields by Unity's rules, and its NullAs providers write null strings, arrays and lists as
    /// empty ones. FromJson parses the text itself first: it accepts only one JSON object at the
    /// root and turns reader failures into ArgumentException. Errors raised later, during
    /// conversion, are marked handled in the serializer settings, so they do not throw.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            TypeNameHandling = TypeNameHandling.None,
            Error = (sender, e) => e.ErrorContext.Handled = true
        });

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj is Object && !(obj is MonoBehaviour || obj is ScriptableObject))
            {
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            }
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                s_Serializer.Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (type.IsAbstract || type.IsSubclassOf(typeof(Object)))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            return Parse(json).ToObject(type, s_Serializer);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    token = JToken.ReadFrom(reader);
                    if (reader.Read() && reader.TokenType != JsonToken.Comment)
                    {
                        throw new ArgumentException("JSON parse error: The document root must not follow by other values.");
                    }
                }
            }
            catch (JsonReaderException)
            {
                throw new ArgumentException("JSON parse error: Invalid value.");
            }
            if (!(token is JObject obj))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return obj;
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            public UnityContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
            }

            protected override JsonContract CreateContract(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || IsList(t))
                {
                    return base.CreateContract(t);
                }
                JsonObjectContract contract = CreateObjectContract(t);
                contract.DefaultCreator = () => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    ? RuntimeHelpers.GetUninitializedObject(t)
                    : Activator.CreateInstance(t, true);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    if (engine && !t.IsValueType)
                    {
                        break;
                    }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool serialized = engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                        if (serialized && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && IsSerializable(f.FieldType, false) && names.Add(f.Name))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ShouldSerialize = null;
                property.ShouldDeserialize = null;
                property.GetIsSpecified = null;
                property.SetIsSpecified = null;
                Type type = ((FieldInfo)member).FieldType;
                if (type == typeof(string))
                {
                    property.ValueProvider = new NullAs(property.ValueProvider, "");
                }
                else if (type.IsArray)
                {
                    property.ValueProvider = new NullAs(property.ValueProvider, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (IsList(type))
                {
                    property.ValueProvider = new NullAs(property.ValueProvider, Activator.CreateInstance(type));
                }
                return property;
            }

            static bool IsList(Type t)
            {
                return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            }

            static bool IsSerializable(Type t, bool inCollection)
            {
                if (t.IsArray)
                {
                    return !inCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
                }
                if (IsList(t))
                {
                    return !inCollection && IsSerializable(t.GetGenericArguments()[0], true);
                }
                if (t.IsEnum || t == typeof(string) || t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr))
                {
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
                {
                    return false;
                }
                if (t.Assembly == typeof(Object).Assembly)
                {
                    return t.IsValueType;
                }
                if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal)))
                {
                    return false;
                }
                return t.IsDefined(typeof(SerializableAttribute), false);
            }
        }

        /// <summary>Writes a null string, array or list as Unity does ("" or []).</summary>
        sealed class NullAs : IValueProvider
        {
            readonly IValueProvider m_Inner;
            readonly object m_Empty;

            public NullAs(IValueProvider inner, object empty) { m_Inner = inner; m_Empty = empty; }

            public object GetValue(object target) { return m_Inner.GetValue(target) ?? m_Empty; }
            public void SetValue(object target, object value) { m_Inner.SetValue(target, value); }
        }
    }
}
