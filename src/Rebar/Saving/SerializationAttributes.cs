using System;

namespace Rebar.Saving
{
    /// <summary>
    /// Which members of one class (not its bases) the reflection serializer takes: None, only
    /// public ones, or all.
    /// </summary>
    public enum InclusionStrategyLevel
    {
        None,
        Public,
        All,
    }

    /// <summary>
    /// The member may be missing or null in a save; Validate does not require it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionalAttribute : Attribute
    {
    }

    /// <summary>
    /// The value that counts as "no data" for HasNontrivialData (default: the type's empty value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TrivialValueAttribute : Attribute
    {
        public readonly object Value;

        public TrivialValueAttribute(object value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotSerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PlistIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// Null elements of this collection are valid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNullEntriesAttribute : Attribute
    {
    }

    /// <summary>
    /// Fields and properties taken from the class it sits on (default: all fields, public
    /// properties). The named IncludeFields/IncludeProperties override the positional ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class SerializationInclusionStrategyAttribute : Attribute
    {
        public InclusionStrategyLevel IncludeFields { get; set; }
        public InclusionStrategyLevel IncludeProperties { get; set; }

        public SerializationInclusionStrategyAttribute(InclusionStrategyLevel fields, InclusionStrategyLevel properties)
        {
            IncludeFields = fields;
            IncludeProperties = properties;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class PlistInclusionStrategyAttribute : SerializationInclusionStrategyAttribute
    {
        public PlistInclusionStrategyAttribute(InclusionStrategyLevel fields, InclusionStrategyLevel properties)
            : base(fields, properties)
        {
        }
    }
}
