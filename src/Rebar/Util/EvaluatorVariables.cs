using System.Collections;
using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// Reads a global variable at evaluation time; the evaluation context is passed along.
    /// </summary>
    public delegate double ContextVariableGetter(ref EvaluatorVariables context);

    /// <summary>
    /// A variable's value: a number, a string (which reads as 0) or a getter.
    /// </summary>
    public struct VariableValue
    {
        readonly double Number;
        readonly string Text;
        readonly ContextVariableGetter Getter;

        VariableValue(double number, string text, ContextVariableGetter getter)
        {
            Number = number;
            Text = text;
            Getter = getter;
        }

        public static explicit operator VariableValue(double value) { return new VariableValue(value, null, null); }
        public static explicit operator VariableValue(string value) { return new VariableValue(0, value, null); }
        public static explicit operator VariableValue(ContextVariableGetter getter) { return new VariableValue(0, null, getter); }

        public bool IsConstant { get { return Getter == null; } }

        public double GetValue(ref EvaluatorVariables context)
        {
            return Getter != null ? Getter(ref context) : Number;
        }
    }

    /// <summary>
    /// Variables (numbers read by expressions) and context values (any object, e.g. the current
    /// game) of one evaluation. Instance is the global registry, consulted when a context does not
    /// have a name. A null context counts as an empty one.
    /// </summary>
    public class EvaluatorVariables : IEnumerable
    {
        public static readonly EvaluatorVariables Instance = new EvaluatorVariables();

        readonly Dictionary<string, VariableValue> Variables = new Dictionary<string, VariableValue>();
        readonly Dictionary<string, object> ContextValues = new Dictionary<string, object>();

        /// <summary>
        /// For collection initializers: new EvaluatorVariables { { "luck", 0.5 } }.
        /// </summary>
        public void Add(string name, double value)
        {
            SetVariable(name, value);
        }

        public void SetVariable(string name, double value) { Variables[name] = (VariableValue)value; }
        public void SetVariable(string name, string value) { Variables[name] = (VariableValue)value; }
        public void SetVariable(string name, ContextVariableGetter getter) { Variables[name] = (VariableValue)getter; }
        public void SetVariable(string name, VariableValue value) { Variables[name] = value; }

        public bool HasVariable(string name)
        {
            return Variables.ContainsKey(name);
        }

        /// <summary>
        /// An unknown name reads as 0, so a flag variable that is set only when it holds (e.g.
        /// "Weather.Rain") is false otherwise; use ?? to tell unknown from 0.
        /// </summary>
        public double GetValue(string name, ref EvaluatorVariables context)
        {
            VariableValue value;
            return Variables.TryGetValue(name, out value) ? value.GetValue(ref context) : 0;
        }

        /// <summary>
        /// A global variable holding a plain value is constant; a getter is not.
        /// </summary>
        public bool IsVariableConstant(string name)
        {
            VariableValue value;
            return Variables.TryGetValue(name, out value) && value.IsConstant;
        }

        /// <summary>
        /// Reads this object's own variables, evaluating getters with this object as the context.
        /// </summary>
        public double this[string name]
        {
            get
            {
                var context = this;
                return GetValue(name, ref context);
            }
            set { SetVariable(name, value); }
        }

        public void SetContextValue(string name, object value)
        {
            ContextValues[name] = value;
        }

        public bool HasContextValue(string name)
        {
            return ContextValues.ContainsKey(name);
        }

        /// <summary>
        /// A missing value, or one that is not a T, gives defaultValue.
        /// </summary>
        public T GetContextValue<T>(string name, T defaultValue = default(T))
        {
            object value;
            return ContextValues.TryGetValue(name, out value) && value is T ? (T)value : defaultValue;
        }

        public IEnumerator GetEnumerator()
        {
            return Variables.GetEnumerator();
        }
    }

    /// <summary>
    /// Holds a context for code that cannot take it by ref, such as iterators.
    /// </summary>
    public class EvaluatorVariablesRef
    {
        public EvaluatorVariables Context;

        public EvaluatorVariablesRef(EvaluatorVariables context)
        {
            Context = context;
        }
    }
}
