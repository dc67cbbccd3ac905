// Stand-in for Unity's JsonUtility: public and [SerializeField] fields of [Serializable] classes and structs, through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Both serializers share a contract resolver that lists only instance fields, base-class
    /// fields first. A field is listed when it is public or marked SerializeField, not readonly,
    /// not NonSerialized, and of a type that Serializable accepts. The resolver reads and writes
    /// these fields directly through reflection. When writing, a null field becomes an empty
    /// string, an empty array or a new object. When reading, objects come from New, which uses a
    /// parameterless constructor (public or not) where there is one and otherwise skips
    /// constructors and field initializers entirely. Parse errors and text left after the object
    /// come out as ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializer writer = Create(true), reader = Create(false);

        static JsonSerializer Create(bool writing) => JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver { writing = writing },
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
        });

        /// <summary>One compact line; null strings, arrays and objects are written as "", [] and an object of defaults.</summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var text = new StringWriter(CultureInfo.InvariantCulture);
            writer.Serialize(text, obj);
            return text.ToString();
        }

        /// <summary>A new object from its parameterless constructor, then the JSON's fields over it.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{typeof(T).Name}.'");
            if (!(reader.ContractResolver.ResolveContract(typeof(T)) is JsonObjectContract))
                throw new ArgumentException("JSON must represent an object type.");
            var result = New(typeof(T));
            Overwrite(json, result);
            return (T)result;
        }

        /// <summary>Sets the fields the JSON names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json)) Overwrite(json, objectToOverwrite);
        }

        static void Overwrite(string json, object target)
        {
            try
            {
                var text = new JsonTextReader(new StringReader(json));
                reader.Populate(text, target);
                if (text.Read()) throw new JsonReaderException("Additional text found in JSON after the object.");
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        static object New(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

        static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>The field types Unity serializes: primitives, strings, enums, its own structs, [Serializable] types, and one level of arrays or lists of them.</summary>
        static bool Serializable(Type type, bool element = false)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (type.IsArray) return !element && type.GetArrayRank() == 1 && Serializable(type.GetElementType(), true);
            if (IsList(type)) return !element && Serializable(type.GetGenericArguments()[0], true);
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract) return false;
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return true;
            return type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System");
        }

        sealed class FieldsResolver : DefaultContractResolver
        {
            internal bool writing;

            /// <summary>Fields only, of the type and its bases, base fields first.</summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                    members.InsertRange(0, type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new FieldValue { field = (FieldInfo)member, writing = writing };
                // Lists are replaced, not appended to; nested objects are filled in place.
                if (IsList(property.PropertyType)) property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => New(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }
        }

        sealed class FieldValue : IValueProvider
        {
            internal FieldInfo field;
            internal bool writing;

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                var value = field.GetValue(target);
                if (value != null || !writing) return value;
                var type = field.FieldType;
                return type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : New(type);
            }
        }
    }
}
