using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Rebar.Saving
{
    /// <summary>
    /// A save-data object whose checks walk its serialized members (see ReflectionSerialization):
    /// Validate, HasNontrivialData, DiffersFrom and ToString. Subclasses override them where their
    /// data needs more.
    /// </summary>
    [Serializable]
    public abstract class ReflectionSerializable
    {
        /// <summary>
        /// False when a member that is not [Optional] is null, when a collection holds a null
        /// element (unless [AllowNullEntries]), or when a nested object fails its own Validate.
        /// </summary>
        public virtual bool Validate()
        {
            foreach (MemberInfo member in ReflectionSerialization.GetMembers(GetType()))
            {
                object value = ReflectionSerialization.GetValue(member, this);
                if (value == null)
                {
                    if (!member.IsDefined(typeof(OptionalAttribute), true))
                        return false;
                    continue;
                }
                bool allowNull = member.IsDefined(typeof(AllowNullEntriesAttribute), true);
                var values = value is IDictionary ? ((IDictionary)value).Values : value is IEnumerable && !(value is string) ? (IEnumerable)value : new[] { value };
                foreach (object item in values)
                {
                    if (item == null ? !allowNull : item is ReflectionSerializable && !((ReflectionSerializable)item).Validate())
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when some member holds more than its trivial value: [TrivialValue] if given,
        /// otherwise null, zero, false, empty text or an empty collection.
        /// </summary>
        public virtual bool HasNontrivialData()
        {
            foreach (MemberInfo member in ReflectionSerialization.GetMembers(GetType()))
            {
                object value = ReflectionSerialization.GetValue(member, this);
                var trivial = (TrivialValueAttribute)member.GetCustomAttribute(typeof(TrivialValueAttribute), true);
                if (value != null && trivial != null ? !Equals(value, trivial.Value) : value is ReflectionSerializable ? ((ReflectionSerializable)value).HasNontrivialData() : !IsTrivial(ReflectionSerialization.ToPlist(value)))
                    return true;
            }
            return false;
        }

        static bool IsTrivial(object plist)
        {
            if (plist == null || plist is bool)
                return plist == null || !(bool)plist;
            if (plist is string)
                return ((string)plist).Length == 0;
            if (plist is DateTime)
                return (DateTime)plist == default(DateTime);
            if (plist is IDictionary)
                return ((IDictionary)plist).Values.Cast<object>().All(IsTrivial);
            if (plist is ICollection)
                return ((ICollection)plist).Count == 0;
            return Convert.ToDouble(plist) == 0;
        }

        /// <summary>
        /// True when some serialized member differs; nested serializables decide with their own
        /// DiffersFrom.
        /// </summary>
        public virtual bool DiffersFrom(ReflectionSerializable other)
        {
            if (other == null || other.GetType() != GetType())
                return true;
            return ReflectionSerialization.GetMembers(GetType()).Any(m => Differs(ReflectionSerialization.GetValue(m, this), ReflectionSerialization.GetValue(m, other)));
        }

        internal static bool Differs(object a, object b)
        {
            if (a == null || b == null)
                return a != b;
            if (a is ReflectionSerializable)
                return ((ReflectionSerializable)a).DiffersFrom(b as ReflectionSerializable);
            if (a is IDictionary && b is IDictionary)
            {
                var x = (IDictionary)a;
                var y = (IDictionary)b;
                return x.Count != y.Count || x.Keys.Cast<object>().Any(k => !y.Contains(k) || Differs(x[k], y[k]));
            }
            if (a is IEnumerable && b is IEnumerable && !(a is string))
            {
                var x = ((IEnumerable)a).Cast<object>().ToList();
                var y = ((IEnumerable)b).Cast<object>().ToList();
                return x.Count != y.Count || x.Where((e, i) => Differs(e, y[i])).Any();
            }
            return ReflectionSerializer.SerializeToJSON(a) != ReflectionSerializer.SerializeToJSON(b);
        }

        public override string ToString()
        {
            return GetType().Name + " " + ReflectionSerializer.SerializeToJSON(this);
        }
    }
}
