/*
 * Extends the plist serializer with per-type converters kept in two static tables, so
 * registrations made anywhere apply to every instance. The static constructor registers
 * SecureValue. It is written as an int and read back by converting the stored value to Int32 and
 * wrapping it.
 */
using System;
using System.Collections.Generic;

using Rebar.Util;

public class SaveDataPlistSerializerStrategy : PocoPlistSerializerStrategy
{
    static Dictionary<Type, Func<object, object>> Deserializers;

    public SaveDataPlistSerializerStrategy()
        : base()
    {
    }

    static SaveDataPlistSerializerStrategy()
    {
        AddDeserializer<SecureValue>(obj => new SecureValue(Convert.ToInt32(obj)));
        AddSerializer<SecureValue>(obj => (int)(SecureValue)obj);
    }

    /// <summary>
    /// Each table is created on its first registration, and registering a type again replaces its
    /// converter.
    /// </summary>
    public static void AddDeserializer<T>(Func<object, object> deserializer)
    {
        if (Deserializers == null)
        {
            Deserializers = new Dictionary<Type, Func<object,object>>();
        }
        Deserializers[typeof(T)] = deserializer;
    }

    public delegate object Serializer(object value);

    static Dictionary<Type, Serializer> Serializers;

    public static void AddSerializer<T>(Serializer serializer)
    {
        if (Serializers == null)
        {
            Serializers = new Dictionary<Type, Serializer>();
        }
        Serializers[typeof(T)] = serializer;
    }

    public override object DeserializeObject(object value, Type type)
    {
        Func<object, object> deserializer;
        // Lookup is by exact type, and a registered converter takes precedence over the base
        // implementation.
        if (Deserializers != null && Deserializers.TryGetValue(type, out deserializer))
        {
            return deserializer(value);
        }
        else
        {
            return base.DeserializeObject(value, type);
        }
    }

    protected override bool TrySerializeKnownTypes(object input, out object output)
    {
        // Base-known types are tried first, so a registered serializer only applies to types the
        // base rejects. Matching is by exact runtime type, with no subclass lookup.
        if (!base.TrySerializeKnownTypes(input, out output))
        {
            if (Serializers != null)
            {
                Type type = input.GetType();
                Serializer serializer;
                if (Serializers.TryGetValue(type, out serializer))
                {
                    output = serializer(input);
                    return true;
                }
            }
            return false;
        }
        return true;
    }
}
