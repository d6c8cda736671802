/*
 * Converts between objects and property-list values. Shared static tables hold registered per-type
 * deserializers and the member lists already found for each type. ToPlist works recursively:
 * leaves pass through, dictionaries and sequences are converted item by item, the strategy gets
 * first try at structs, and everything else becomes a dictionary of member names. FromPlist
 * reverses this for a declared type. It tries, in order, registered deserializers, null, arrays,
 * dictionaries, collections, objects filled by Fill, and finally the strategy. GetMembers decides
 * which members both directions use and in which order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// Turns objects into property-list values (Dictionary&lt;string, object&gt;, List&lt;object&gt;,
    /// strings, numbers, bool, DateTime, byte[]) and back, member by member. A class gives its
    /// fields (public and private) and public read/write properties, as its inclusion strategy attribute says,
    /// minus [NonSerialized], [DoNotSerialize] and [PlistIgnore] members. Value types other than
    /// primitives go through Strategy first (SaveDataPlistSerializerStrategy stores SecureValue as
    /// an int); what it does not know is taken member by member too.
    /// </summary>
    public static class ReflectionSerialization
    {
        /// <summary>
        /// Public and replaceable. ToPlist calls its non-public TrySerializeKnownTypes through
        /// reflection, and FromPlist uses its DeserializeObject for dictionary keys and leaf
        /// values.
        /// </summary>
        public static PocoPlistSerializerStrategy Strategy = new PocoPlistSerializerStrategy();

        /// <summary>
        /// Keyed by exact type. FromPlist checks this table before anything else.
        /// </summary>
        static readonly Dictionary<Type, Func<object, object>> Deserializers = new Dictionary<Type, Func<object, object>>();
        /// <summary>
        /// Filled lazily by GetMembers, one array per type; entries are never removed.
        /// </summary>
        static readonly Dictionary<Type, MemberInfo[]> MemberCache = new Dictionary<Type, MemberInfo[]>();
        /// <summary>
        /// Looked up once, by name, among the strategy's non-public instance methods.
        /// </summary>
        static readonly MethodInfo KnownTypes = typeof(PocoPlistSerializerStrategy).GetMethod("TrySerializeKnownTypes", BindingFlags.Instance | BindingFlags.NonPublic);

        static ReflectionSerialization()
        {
            // AwardEntry values are read through AwardEntry.Deserialize from the start.
            SetDeserializer<AwardEntry>(AwardEntry.Deserialize);
        }

        /// <summary>
        /// The deserializer used for values declared as exactly T (not subclasses); null if none.
        /// </summary>
        public static Func<object, object> GetDeserializer<T>()
        {
            Func<object, object> result;
            return Deserializers.TryGetValue(typeof(T), out result) ? result : null;
        }

        /// <summary>
        /// A second registration for the same type replaces the first.
        /// </summary>
        public static void SetDeserializer<T>(Func<object, object> deserializer)
        {
            Deserializers[typeof(T)] = deserializer;
        }

        /// <summary>
        /// Fills target's members from the deserializer's dictionary; members it lacks keep their
        /// value.
        /// </summary>
        public static void Deserialize(object target, ReflectionDeserializer deserializer)
        {
            Fill(target, deserializer.Values);
        }

        /// <summary>
        /// The order of checks matters. String is a leaf before the IEnumerable check, and
        /// IDictionary comes before IEnumerable so dictionaries become keyed objects rather than
        /// lists of entries. Keys become invariant strings after their own conversion, so int key 5
        /// becomes "5"; two keys with the same text keep the later value.
        /// </summary>
        internal static object ToPlist(object value)
        {
            if (value == null || value is string || value is bool || value is DateTime || value is byte[] || (value.GetType().IsPrimitive && !(value is IntPtr)))
                return value;
            if (value is IDictionary)
            {
                var result = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    result[Convert.ToString(ToPlist(entry.Key), CultureInfo.InvariantCulture)] = ToPlist(entry.Value);
                return result;
            }
            if (value is IEnumerable)
                return ((IEnumerable)value).Cast<object>().Select(ToPlist).ToList();
            // When the strategy knows the type, args[1] receives its stored form, which is then
            // converted again. A value it stores as an int comes back as that int.
            var args = new object[] { value, null };
            if (value.GetType().IsValueType && (bool)KnownTypes.Invoke(Strategy, args))
                return ToPlist(args[1]);
            var members = new Dictionary<string, object>();
            // Reference types, and structs the strategy does not know, become a dictionary of
            // member name to converted value, with base-class members first.
            foreach (MemberInfo member in GetMembers(value.GetType()))
                members[member.Name] = ToPlist(GetValue(member, value));
            return members;
        }

        /// <summary>
        /// A null value gives null for a registered type, the default for other value types (0 for
        /// int) and null otherwise.
        /// </summary>
        internal static object FromPlist(object value, Type type)
        {
            Func<object, object> deserializer;
            if (Deserializers.TryGetValue(type, out deserializer))
                return value == null ? null : deserializer(value);
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            var list = value as IList;
            // Arrays are built only from list data, converting each element to the element type.
            if (type.IsArray && list != null)
            {
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                    array.SetValue(FromPlist(list[i], type.GetElementType()), i);
                return array;
            }
            Type dictionaryType = GenericInterface(type, typeof(IDictionary<,>));
            var dict = value as IDictionary<string, object>;
            // An interface target such as IDictionary<string,int> becomes a Dictionary. A concrete
            // target needs a public parameterless constructor. Each string key is converted to the
            // key type by the strategy.
            if (dictionaryType != null && dict != null)
            {
                Type[] args = dictionaryType.GetGenericArguments();
                var result = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
                foreach (var entry in dict)
                    result[Strategy.DeserializeObject(entry.Key, args[0])] = FromPlist(entry.Value, args[1]);
                return result;
            }
            // ICollection<T> is tried before IEnumerable<T>, and an interface target becomes
            // List<T>. Items go in through a public Add(T) found by reflection.
            Type collectionType = GenericInterface(type, typeof(ICollection<>)) ?? GenericInterface(type, typeof(IEnumerable<>));
            if (collectionType != null && list != null)
            {
                Type element = collectionType.GetGenericArguments()[0];
                object result = Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(element) : type);
                MethodInfo add = result.GetType().GetMethod("Add", new[] { element });
                foreach (object item in list)
                    add.Invoke(result, new[] { FromPlist(item, element) });
                return result;
            }
            // Dictionary data declared as object or as an interface is not built member by member;
            // it falls through to the strategy.
            if (dict != null && type != typeof(object) && !type.IsInterface)
            {
                // A parameterless constructor of any visibility runs when one exists. Otherwise
                // the object is made without running any constructor, so field initializers are
                // skipped and members missing from the data stay at their defaults.
                object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                Fill(result, dict);
                return result;
            }
            return Strategy.DeserializeObject(value, type);
        }

        /// <summary>
        /// Sets only members named in the dictionary, by FromPlist on their declared type. Keys
        /// that match no member are ignored.
        /// </summary>
        static void Fill(object target, IDictionary<string, object> values)
        {
            foreach (MemberInfo member in GetMembers(target.GetType()))
            {
                object value;
                if (!values.TryGetValue(member.Name, out value))
                    continue;
                var field = member as FieldInfo;
                if (field != null)
                    field.SetValue(target, FromPlist(value, field.FieldType));
                else if (((PropertyInfo)member).CanWrite)
                    ((PropertyInfo)member).SetValue(target, FromPlist(value, ((PropertyInfo)member).PropertyType));
            }
        }

        /// <summary>
        /// The serialized members of type and its base classes, base members first.
        /// </summary>
        internal static MemberInfo[] GetMembers(Type type)
        {
            MemberInfo[] result;
            if (MemberCache.TryGetValue(type, out result))
                return result;
            var members = new List<MemberInfo>();
            // Walks from the type up to, but not including, object or ValueType. Each level's
            // members are inserted at the front, so Base{a} with Derived{b} gives [a, b].
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // Read per class without inheritance. Each class in the chain uses its own
                // attribute, or the defaults: all fields and public properties.
                var strategy = (SerializationInclusionStrategyAttribute)t.GetCustomAttributes(typeof(SerializationInclusionStrategyAttribute), false).FirstOrDefault();
                InclusionStrategyLevel fields = strategy == null ? InclusionStrategyLevel.All : strategy.IncludeFields;
                InclusionStrategyLevel properties = strategy == null ? InclusionStrategyLevel.Public : strategy.IncludeProperties;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var declared = new List<MemberInfo>();
                // Compiler-generated backing fields are left out, so an auto-property is taken
                // only once, through the property, if it is included.
                declared.AddRange(t.GetFields(flags).Where(f => Included(f, fields, f.IsPublic) && !f.IsNotSerialized && !f.IsDefined(typeof(CompilerGeneratedAttribute), false)));
                // A property counts as public by its getter. Indexers and read-only or write-only
                // properties are skipped.
                declared.AddRange(t.GetProperties(flags).Where(p => Included(p, properties, p.GetMethod != null && p.GetMethod.IsPublic) && p.GetIndexParameters().Length == 0 && p.CanRead && p.CanWrite));
                members.InsertRange(0, declared);
            }
            return MemberCache[type] = members.ToArray();
        }

        static bool Included(MemberInfo member, InclusionStrategyLevel level, bool isPublic)
        {
            // A level other than All or Public includes nothing. The two ignore attributes are
            // also honoured when inherited from an overridden member.
            return (level == InclusionStrategyLevel.All || (level == InclusionStrategyLevel.Public && isPublic))
                && !member.IsDefined(typeof(DoNotSerializeAttribute), true) && !member.IsDefined(typeof(PlistIgnoreAttribute), true);
        }

        internal static object GetValue(MemberInfo member, object target)
        {
            var field = member as FieldInfo;
            return field != null ? field.GetValue(target) : ((PropertyInfo)member).GetValue(target);
        }

        internal static Type GetMemberType(MemberInfo member)
        {
            var field = member as FieldInfo;
            return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        /// <summary>
        /// Returns the type itself if it is a constructed form of the definition, else the first
        /// matching interface; List&lt;int&gt; with IEnumerable&lt;&gt; gives
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        static Type GenericInterface(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
                return type;
            return type.GetInterfaces().FirstOrDefault(e => e.IsGenericType && e.GetGenericTypeDefinition() == definition);
        }
    }
}
