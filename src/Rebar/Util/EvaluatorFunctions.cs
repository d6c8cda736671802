using System;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// The game's named functions, called in expressions as @Name(args). The name is registered
    /// with its '@'. A leading EvaluatorVariables parameter receives the evaluation context.
    /// </summary>
    public static class EvaluatorFunctions
    {
        static readonly Dictionary<string, Delegate> Functions = new Dictionary<string, Delegate>();

        /// <summary>
        /// The language's own functions: @lerp(from, to, t) with t clamped to 0..1, and @rand(), a random value in 0..1.
        /// </summary>
        static EvaluatorFunctions()
        {
            Functions["@lerp"] = new Func<double, double, double, double>((from, to, t) => from + (to - from) * Mathd.Clamp01(t));
            Functions["@rand"] = new Func<double>(() => UnityEngine.Random.value);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double> function)
        {
            Functions[name] = function;
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double, double> function)
        {
            Functions[name] = function;
        }

        public static bool HasFunction(string name)
        {
            return Functions.ContainsKey(name);
        }

        /// <summary>
        /// Null when no function has the name.
        /// </summary>
        public static Delegate GetFunction(string name)
        {
            Delegate function;
            return Functions.TryGetValue(name, out function) ? function : null;
        }
    }
}
