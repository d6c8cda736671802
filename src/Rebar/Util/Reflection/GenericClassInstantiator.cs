using System;

namespace Rebar.Util.Reflection
{
    public static class GenericClassInstantiator
    {
        /// <summary>
        /// Closes genericDef over typeArgs and calls the constructor that fits ctorArgs.
        /// </summary>
        public static IEvaluatorExpression CreateGenericInstance(Type genericDef, Type[] typeArgs, params object[] ctorArgs)
        {
            return (IEvaluatorExpression)Activator.CreateInstance(genericDef.MakeGenericType(typeArgs), ctorArgs);
        }

        /// <summary>
        /// A type by full or assembly-qualified name, searched in every loaded assembly; null if
        /// none has it.
        /// </summary>
        public static Type FindType(string name)
        {
            var type = Type.GetType(name);
            if (type != null)
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
