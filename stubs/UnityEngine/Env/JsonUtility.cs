// Stand-in for the Unity engine: JsonUtility, Unity's serialisation rules on top of Newtonsoft.Json (only the members DrainPlan calls).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            // Every UnityEngine.Object passes IsRootType, so this stub also writes engine objects
            // such as a GameObject or Transform. Unity's ToJson accepts only MonoBehaviour and
            // ScriptableObject among engine objects and throws an ArgumentException for the
            // others.
            if (!UnityJsonRules.IsRootType(obj.GetType()))
            {
                return "{}";
            }
            StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
                UnityJsonRules.Serializer().Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)UnityJsonRules.FromJson(json, typeof(T));
        }
    }

    // The Unity serialiser's rules: which fields are written, how engine value types look, how objects are made.
    internal static class UnityJsonRules
    {
        // Engine value types, written as objects with these members.
        private static readonly Dictionary<string, string[]> builtInMembers = new Dictionary<string, string[]>
        {
            { "UnityEngine.Vector2", new[] { "x", "y" } },
            { "UnityEngine.Vector3", new[] { "x", "y", "z" } },
            { "UnityEngine.Vector4", new[] { "x", "y", "z", "w" } },
            { "UnityEngine.Quaternion", new[] { "x", "y", "z", "w" } },
            { "UnityEngine.Color", new[] { "r", "g", "b", "a" } },
            { "UnityEngine.Color32", new[] { "r", "g", "b", "a" } },
            { "UnityEngine.Rect", new[] { "x", "y", "width", "height" } },
        };

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> recursiveCache = new ConcurrentDictionary<Type, bool>();
        private static readonly UnityContractResolver resolver = new UnityContractResolver();

        internal static JsonSerializer Serializer()
        {
            JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = resolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                NullValueHandling = NullValueHandling.Include,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                Culture = System.Globalization.CultureInfo.InvariantCulture,
            });
            // A value of the wrong kind leaves the field as it was, as in Unity.
            serializer.Error += (sender, args) =>
            {
                if (args.CurrentObject != null)
                {
                    args.ErrorContext.Handled = true;
                }
            };
            return serializer;
        }

        internal static object FromJson(string json, Type type)
        {
            // Whitespace-only text counts as empty here, and a struct type gets its default value.
            // Unity returns null only for null or empty text, and FromJson<T> cannot unbox that
            // null into a struct.
            if (string.IsNullOrWhiteSpace(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            JToken token;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    token = JToken.ReadFrom(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new JsonReaderException("The document root must not be followed by other values.");
                        }
                    }
                }
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (token.Type != JTokenType.Object)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            Prune(token, type);
            using (JTokenReader tokenReader = new JTokenReader(token))
            {
                object result = Serializer().Deserialize(tokenReader, type);
                if (result == null)
                {
                    result = CreateInstance(type);
                }
                return result;
            }
        }

        // Removes the JSON members that do not name a serialised field exactly (Unity matches names case-sensitively).
        private static void Prune(JToken token, Type type)
        {
            if (token == null || type == null)
            {
                return;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                JArray array = token as JArray;
                if (array != null)
                {
                    foreach (JToken item in array)
                    {
                        Prune(item, element);
                    }
                }
                return;
            }
            JObject obj = token as JObject;
            if (obj == null)
            {
                return;
            }
            string[] members = BuiltInMembers(type);
            if (members != null)
            {
                foreach (JProperty property in obj.Properties().ToList())
                {
                    if (Array.IndexOf(members, property.Name) < 0)
                    {
                        property.Remove();
                    }
                }
                return;
            }
            FieldInfo[] fields = SerializedFields(type);
            foreach (JProperty property in obj.Properties().ToList())
            {
                FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name);
                if (field == null)
                {
                    property.Remove();
                }
                else
                {
                    Prune(property.Value, field.FieldType);
                }
            }
        }

        internal static string[] BuiltInMembers(Type type)
        {
            string[] members;
            return builtInMembers.TryGetValue(type.FullName ?? "", out members) ? members : null;
        }

        private static bool IsEngineType(Type type)
        {
            if (type.Assembly != typeof(JsonUtility).Assembly)
            {
                return false;
            }
            string ns = type.Namespace ?? "";
            return ns.Length > 0;
        }

        private static bool IsSystemType(Type type)
        {
            string ns = type.Namespace ?? "";
            return type.Assembly == typeof(object).Assembly || ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)
                || ns.StartsWith("Microsoft.", StringComparison.Ordinal) || ns.StartsWith("Newtonsoft.", StringComparison.Ordinal);
        }

        internal static bool IsRootType(Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || type.IsPointer)
            {
                return false;
            }
            if (BuiltInMembers(type) != null)
            {
                return true;
            }
            if (typeof(IEnumerable).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || IsSystemType(type))
            {
                return false;
            }
            return !IsEngineType(type) || typeof(Object).IsAssignableFrom(type);
        }

        // Element type of a T[] or List<T> field, else null.
        internal static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSerializableClass(Type type)
        {
            if (type.IsAbstract || type.IsInterface || type.IsPointer || type.IsGenericTypeDefinition || type.IsByRef)
            {
                return false;
            }
            // Engine types fail this test, so this stub does not write a field that holds an
            // engine object such as a Transform. Unity's JsonUtility writes such a reference as an
            // object carrying its instance ID.
            if (!type.IsDefined(typeof(SerializableAttribute), false) || IsSystemType(type) || IsEngineType(type))
            {
                return false;
            }
            if (typeof(IEnumerable).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            return true;
        }

        private static bool IsSerializableValue(Type type)
        {
            if (type.IsEnum)
            {
                Type underlying = Enum.GetUnderlyingType(type);
                return underlying != typeof(long) && underlying != typeof(ulong);
            }
            if (type.IsPrimitive)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type == typeof(string) || BuiltInMembers(type) != null)
            {
                return true;
            }
            return IsSerializableClass(type);
        }

        internal static bool IsSerializableFieldType(Type type)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && !element.IsArray && IsSerializableValue(element);
            }
            if (type.IsArray)
            {
                return false;
            }
            return IsSerializableValue(type);
        }

        private static bool HasAttribute(MemberInfo member, string fullName)
        {
            foreach (object attribute in member.GetCustomAttributes(true))
            {
                if (attribute.GetType().FullName == fullName)
                {
                    return true;
                }
            }
            return false;
        }

        // Public instance fields and [SerializeField] non-public ones, base class first, in declaration order.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            return fieldCache.GetOrAdd(type, t =>
            {
                List<Type> chain = new List<Type>();
                for (Type current = t; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
                {
                    if (IsEngineType(current) && BuiltInMembers(current) == null)
                    {
                        break;
                    }
                    chain.Insert(0, current);
                }
                List<FieldInfo> fields = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                foreach (Type declaring in chain)
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo field in declaring.GetFields(flags).OrderBy(f => f.MetadataToken))
                    {
                        if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (!field.IsPublic && !HasAttribute(field, "UnityEngine.SerializeField"))
                        {
                            continue;
                        }
                        if (!IsSerializableFieldType(field.FieldType) || !names.Add(field.Name))
                        {
                            continue;
                        }
                        fields.Add(field);
                    }
                }
                return fields.ToArray();
            });
        }

        // A new object as the Unity serialiser makes it: the parameterless constructor if there is one, else no constructor at all.
        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor != null)
            {
                return constructor.Invoke(null);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // True when the class holds (through its fields) a field of its own type, so a null there cannot be filled in.
        private static bool IsRecursive(Type type)
        {
            return recursiveCache.GetOrAdd(type, t => Reaches(t, t, new HashSet<Type>()));
        }

        private static bool Reaches(Type from, Type target, HashSet<Type> seen)
        {
            foreach (FieldInfo field in SerializedFields(from))
            {
                Type fieldType = ElementType(field.FieldType) ?? field.FieldType;
                if (fieldType == target)
                {
                    return true;
                }
                if (!fieldType.IsPrimitive && fieldType != typeof(string) && !fieldType.IsEnum && BuiltInMembers(fieldType) == null && seen.Add(fieldType))
                {
                    if (Reaches(fieldType, target, seen))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // What Unity writes for a field holding null: "" for strings, [] for lists and arrays, an object with defaults for classes.
        internal static object StandInForNull(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (ElementType(type) != null)
            {
                return Activator.CreateInstance(type);
            }
            if (IsSerializableClass(type) && !IsRecursive(type))
            {
                return CreateInstance(type);
            }
            return null;
        }

        private sealed class FieldValueProvider : IValueProvider
        {
            private readonly FieldInfo field;

            public FieldValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                return value ?? StandInForNull(field.FieldType);
            }

            public void SetValue(object target, object value)
            {
                if (value == null && field.FieldType.IsValueType)
                {
                    return;
                }
                field.SetValue(target, value);
            }
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            public UnityContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
                IgnoreIsSpecifiedMembers = true;
                IgnoreShouldSerializeMembers = true;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                string[] members = BuiltInMembers(objectType);
                if (members != null)
                {
                    JsonObjectContract builtIn = new JsonObjectContract(objectType);
                    builtIn.Converter = new BuiltInConverter(members);
                    return builtIn;
                }
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.OverrideCreator = null;
                contract.DefaultCreator = () => CreateInstance(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (FieldInfo field in SerializedFields(type))
                {
                    JsonProperty property = CreateProperty(field, MemberSerialization.Fields);
                    property.PropertyName = field.Name;
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    property.ShouldSerialize = null;
                    property.ShouldDeserialize = null;
                    property.DefaultValueHandling = DefaultValueHandling.Include;
                    property.NullValueHandling = NullValueHandling.Include;
                    property.ValueProvider = new FieldValueProvider(field);
                    properties.Add(property);
                }
                return properties;
            }
        }

        // Writes and reads an engine value type as {"x":..,"y":..} by its member names.
        private sealed class BuiltInConverter : JsonConverter
        {
            private readonly string[] members;

            public BuiltInConverter(string[] members)
            {
                this.members = members;
            }

            public override bool CanConvert(Type objectType)
            {
                return BuiltInMembers(objectType) != null;
            }

            // The engine types keep these members in fields or in properties with a setter.
            private static MemberInfo Member(Type type, string name)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                return (MemberInfo)type.GetField(name, flags) ?? type.GetProperty(name, flags);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Type type = value.GetType();
                writer.WriteStartObject();
                foreach (string name in members)
                {
                    MemberInfo member = Member(type, name);
                    object memberValue = member is FieldInfo field ? field.GetValue(value) : ((PropertyInfo)member)?.GetValue(value);
                    writer.WritePropertyName(name);
                    if (memberValue is float)
                    {
                        writer.WriteValue((float)memberValue);
                    }
                    else
                    {
                        writer.WriteValue(memberValue);
                    }
                }
                writer.WriteEndObject();
            }

            // A member missing from the JSON or not a number keeps its value.
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                object boxed = existingValue ?? Activator.CreateInstance(objectType);
                JObject obj = token as JObject;
                if (obj == null)
                {
                    return boxed;
                }
                foreach (string name in members)
                {
                    JToken item = obj[name];
                    if (item == null || (item.Type != JTokenType.Integer && item.Type != JTokenType.Float))
                    {
                        continue;
                    }
                    MemberInfo member = Member(objectType, name);
                    if (member is FieldInfo field)
                    {
                        field.SetValue(boxed, Convert.ChangeType((double)item, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else if (member is PropertyInfo property)
                    {
                        property.SetValue(boxed, Convert.ChangeType((double)item, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                return boxed;
            }
        }
    }
}
