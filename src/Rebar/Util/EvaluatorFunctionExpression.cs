/*
 * Builds and evaluates expression-tree nodes that call a delegate on the values of child
 * expressions. CreateFunctionExpression reads the delegate's parameters by reflection and checks
 * argument count and types. It then picks a strongly typed node for zero to three plain arguments,
 * or the reflection-driven GenericFunctionExpression for context-taking, varargs or longer calls,
 * and returns a default-value node on a mismatch. Closed generic types come from a static cache
 * keyed by open type and type-argument array. Nodes evaluate their children left to right against
 * one EvaluatorVariables passed by reference, so assignment nodes can create or change variables
 * seen by later siblings and by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rebar.Util
{
    /// <summary>
    /// Reflection-driven base for function nodes: it holds the delegate and the shape flags worked
    /// out by CreateFunctionExpression, and calls the delegate through DynamicInvoke on each
    /// evaluation.
    /// </summary>
    public abstract class EvaluatorFunctionExpression : IEvaluatorExpression
    {
        private readonly Delegate Function;
        private readonly bool Constant;
        /// <summary>
        /// Set when the delegate's last parameter is an array; trailing arguments are packed into
        /// it at evaluation time.
        /// </summary>
        private readonly bool Varargs;
        /// <summary>
        /// Set when the delegate's first parameter is EvaluatorVariables; that slot receives the
        /// evaluation context rather than an argument expression, so Args has no entry for it.
        /// </summary>
        private readonly bool FirstIsContext;
        private readonly IEvaluatorExpression[] Args;
        private readonly Type ReturnType;

        /// <summary>
        /// Maps each open generic type to its closed types by type-argument array; the double
        /// entries are filled in ahead, and others are added by CreateGenericInstance on first use.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<Type[], Type>> GenericTypeCache = new Dictionary<Type, Dictionary<Type[], Type>>
        {
            {
                typeof(EvaluatorNullaryFunctionExpression<>),
                new Dictionary<Type[], Type>(new TypeArrayComparer())
                {
                    { new Type[] { typeof(double) }, typeof(EvaluatorNullaryFunctionExpression<double>) }
                }
            },
            {
                typeof(GenericFunctionExpression<>),
                new Dictionary<Type[], Type>(new TypeArrayComparer())
                {
                    { new Type[] { typeof(double) }, typeof(GenericFunctionExpression<double>) }
                }
            }
        };

        /// <summary>
        /// Indexed by argument count: 0 to 3 arguments select the nullary, unary, binary and
        /// ternary node types, which is why the simple path needs fewer than four arguments.
        /// </summary>
        private static readonly Type[] SimpleFunctionNonGenericTypeKeys = new Type[]
        {
            typeof(EvaluatorNullaryFunctionExpression<>),
            typeof(EvaluatorUnaryExpression<,>),
            typeof(EvaluatorBinaryExpression<,,>),
            typeof(EvaluatorTernaryExpression<,,,>)
        };

        protected EvaluatorFunctionExpression(Delegate function, bool constant, bool varargs, bool firstIsContext, IEvaluatorExpression[] args)
        {
            Function = function;
            Constant = constant;
            Varargs = varargs;
            FirstIsContext = firstIsContext;
            Args = args;
            // Cached so GetReturnType does not reflect on every call.
            ReturnType = function.Method.ReturnType;
        }

        Type IEvaluatorExpression.GetReturnType()
        {
            return ReturnType;
        }

        /// <summary>
        /// logErrors only controls warnings; constant is passed on to the node, which still reports
        /// non-constant when any argument is non-constant.
        /// </summary>
        public static IEvaluatorExpression CreateFunctionExpression(Delegate function, bool logErrors, bool constant, IEvaluatorExpression[] args)
        {
            Type returnType = function.Method.ReturnType;
            ParameterInfo[] parameters = function.Method.GetParameters();
            // Only the last parameter is tested for varargs, so an array-typed parameter elsewhere
            // is treated as a fixed parameter.
            bool varargs = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType.IsArray;
            bool firstIsContext = parameters.Length > 0 && parameters[0].ParameterType == typeof(EvaluatorVariables);
            // Example: (EvaluatorVariables, double, double[]) gives varargs and firstIsContext
            // true, fixedCount 2 and contextOffset 1, so at least one argument is needed and any
            // number more is accepted.
            int fixedCount = parameters.Length - (varargs ? 1 : 0);
            int contextOffset = firstIsContext ? 1 : 0;

            // Extra arguments are accepted only when varargs can absorb them; too few arguments
            // is always rejected. This path returns a double default whatever the delegate's
            // return type.
            if (fixedCount - contextOffset > args.Length || (!varargs && fixedCount - contextOffset < args.Length))
            {
                if (logErrors)
                {
                    Log.W("Parameter list length does not match argument count");
                }
                return new EvaluatorDefaultExpression<double>();
            }

            // Context-taking and varargs delegates always take the GenericFunctionExpression path,
            // as do calls with four or more arguments.
            bool useSimple = !varargs && !firstIsContext && args.Length < SimpleFunctionNonGenericTypeKeys.Length;
            // One slot per argument plus a final slot for the return type, matching the type
            // parameters of the simple node chosen below.
            Type[] typeArguments = useSimple ? new Type[args.Length + 1] : null;

            // Only fixed parameters are type-checked; arguments absorbed by varargs are not
            // checked here.
            for (int i = contextOffset; i < fixedCount; i++)
            {
                int argIndex = i - contextOffset;
                Type argType = args[argIndex].GetReturnType();
                // Uses the argument expression's declared return type, so a type assignable to the
                // parameter type passes.
                if (parameters[i].ParameterType.IsAssignableFrom(argType))
                {
                    if (useSimple)
                    {
                        // contextOffset is 0 on the simple path, so i equals argIndex here.
                        typeArguments[i] = argType;
                    }
                }
                else
                {
                    if (logErrors)
                    {
                        Log.W("Parameter type (" + parameters[i].ParameterType + ") is not valid for the argument specified (" + args[argIndex].GetType() + ")");
                    }
                    // Unlike the count check above, this fallback keeps the delegate's return
                    // type.
                    return CreateGenericInstance(typeof(EvaluatorDefaultExpression<>), new Type[] { returnType }, new object[0]);
                }
            }

            // Example: a Func<double, double, double> with two double arguments yields type
            // arguments [double, double, double] and constructor arguments [function, arg0, arg1,
            // constant], and index 2 selects EvaluatorBinaryExpression.
            if (useSimple)
            {
                // Delegate first, then each argument in order, then the constant flag, matching
                // the parameter order of the simple node constructors.
                object[] ctorArguments = new object[args.Length + 2];
                ctorArguments[0] = function;
                Array.Copy(args, 0, ctorArguments, 1, args.Length);
                ctorArguments[ctorArguments.Length - 1] = constant;
                typeArguments[typeArguments.Length - 1] = returnType;
                return CreateGenericInstance(SimpleFunctionNonGenericTypeKeys[args.Length], typeArguments, ctorArguments);
            }

            return CreateGenericInstance(typeof(GenericFunctionExpression<>), new Type[] { returnType }, new object[] { function, constant, varargs, firstIsContext, args });
        }

        /// <summary>
        /// For callers with no variable to receive context changes; a context created during
        /// evaluation is dropped here.
        /// </summary>
        public object GetValue(EvaluatorVariables context = null)
        {
            return GetValue(ref context);
        }

        public object GetValue(ref EvaluatorVariables context)
        {
            ParameterInfo[] parameters = Function.Method.GetParameters();
            object[] values = new object[parameters.Length];
            if (FirstIsContext)
            {
                values[0] = context;
            }

            int offset = FirstIsContext ? 1 : 0;
            // Counts the fixed, non-context parameters, each filled from the Args entry at the
            // same position.
            int fixedCount = values.Length - (Varargs ? 1 : 0) - offset;
            for (int i = 0; i < fixedCount; i++)
            {
                values[i + offset] = Args[i].GetValue(ref context);
            }

            if (Varargs)
            {
                // Example: for (EvaluatorVariables, double, double[]) and four Args, fixedCount is
                // 1, varargsIndex is 2 and varargsCount is 3, so Args 1 to 3 fill the array.
                int varargsIndex = parameters.Length - 1;
                // Args has no context entry, so the first varargs argument sits at varargsIndex
                // less the offset. With no extra arguments the array is empty.
                int varargsCount = Args.Length - (varargsIndex - offset);
                Array varargsValues = Array.CreateInstance(parameters[varargsIndex].ParameterType.GetElementType(), varargsCount);
                for (int i = 0; i < varargsCount; i++)
                {
                    varargsValues.SetValue(Args[varargsIndex - offset + i].GetValue(ref context), i);
                }
                values[parameters.Length - 1] = varargsValues;
            }

            if (FirstIsContext)
            {
                // The context slot is read back after the call and handed to the caller through
                // the ref parameter.
                object result = Function.DynamicInvoke(values);
                context = (EvaluatorVariables)values[0];
                return result;
            }

            return Function.DynamicInvoke(values);
        }

        public bool IsConstant
        {
            get
            {
                // Both the node's own flag and every argument must be constant; with no arguments
                // only the flag counts.
                return Constant && Args.All(arg => arg.IsConstant);
            }
        }

        public IEvaluatorExpression Condense()
        {
            // Evaluates once with a null context, so a context-taking delegate receives null here,
            // and wraps the result in a constant node of the cached return type.
            if (IsConstant)
            {
                return CreateGenericInstance(typeof(EvaluatorConstantExpression<>), new Type[] { ReturnType }, new object[] { GetValue(null) });
            }

            IEvaluatorExpression[] condensedArgs = new IEvaluatorExpression[Args.Length];
            for (int i = 0; i < condensedArgs.Length; i++)
            {
                condensedArgs[i] = Args[i].Condense();
            }
            // Rebuilt through the factory, so the new node may be a simple typed node. constant is
            // passed as false, so the rebuilt node reports non-constant, and logErrors is false,
            // so no warnings repeat.
            return CreateFunctionExpression(Function, false, false, condensedArgs);
        }

        /// <summary>
        /// A cache miss fills the static dictionaries, so each distinct type-argument combination
        /// goes through MakeGenericType once; Activator then picks the constructor that matches
        /// ctorArguments.
        /// </summary>
        private static IEvaluatorExpression CreateGenericInstance(Type nonGeneric, Type[] typeArguments, object[] ctorArguments)
        {
            Dictionary<Type[], Type> typesByArguments;
            if (!GenericTypeCache.TryGetValue(nonGeneric, out typesByArguments))
            {
                typesByArguments = new Dictionary<Type[], Type>(new TypeArrayComparer());
                GenericTypeCache[nonGeneric] = typesByArguments;
            }

            Type genericType;
            if (!typesByArguments.TryGetValue(typeArguments, out genericType))
            {
                genericType = nonGeneric.MakeGenericType(typeArguments);
                typesByArguments[typeArguments] = genericType;
            }

            return (IEvaluatorExpression)Activator.CreateInstance(genericType, ctorArguments);
        }

        /// <summary>
        /// Compares arrays element by element, so equal type lists built at different times hit the
        /// same cache entry where plain arrays would compare by reference.
        /// </summary>
        private class TypeArrayComparer : IEqualityComparer<Type[]>
        {
            public bool Equals(Type[] x, Type[] y)
            {
                if (x.Length != y.Length)
                {
                    return false;
                }
                for (int i = 0; i < x.Length; i++)
                {
                    if (x[i] != y[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public int GetHashCode(Type[] obj)
            {
                int hash = 0;
                foreach (Type type in obj)
                {
                    // XOR ignores order and cancels duplicates, so [double, double] hashes to 0
                    // and [int, double] hashes like [double, int]; Equals still tells such arrays
                    // apart.
                    hash ^= type.GetHashCode();
                }
                return hash;
            }
        }
    }

    /// <summary>
    /// Typed face of the reflection node: each typed member casts the object result or the
    /// condensed node to T.
    /// </summary>
    public class GenericFunctionExpression<T> : EvaluatorFunctionExpression, IEvaluatorExpression<T>
    {
        public GenericFunctionExpression(Delegate function, bool constant, bool varargs, bool firstIsContext, IEvaluatorExpression[] args)
            : base(function, constant, varargs, firstIsContext, args)
        {
        }

        T IEvaluatorExpression<T>.GetValue(EvaluatorVariables context)
        {
            return (T)GetValue(ref context);
        }

        T IEvaluatorExpression<T>.GetValue(ref EvaluatorVariables context)
        {
            return (T)GetValue(ref context);
        }

        IEvaluatorExpression<T> IEvaluatorExpression<T>.Condense()
        {
            return (IEvaluatorExpression<T>)Condense();
        }
    }

    /// <summary>
    /// Node for zero-argument delegates; GetValue ignores the context entirely.
    /// </summary>
    public class EvaluatorNullaryFunctionExpression<T> : AbstractEvaluatorExpression<T>
    {
        private readonly Func<T> Function;
        private readonly bool Constant;

        public EvaluatorNullaryFunctionExpression(Func<T> function, bool constant = true)
        {
            Function = function;
            Constant = constant;
        }

        public override T GetValue(ref EvaluatorVariables context)
        {
            return Function();
        }

        public override bool IsConstant
        {
            get { return Constant; }
        }
    }

    /// <summary>
    /// Calls the delegate directly without reflection; the argument node is evaluated with the same
    /// ref context.
    /// </summary>
    public class EvaluatorUnaryExpression<TArg, TResult> : AbstractEvaluatorExpression<TResult>
    {
        private readonly Func<TArg, TResult> Function;
        private readonly IEvaluatorExpression<TArg> A;
        private readonly bool Constant;

        public EvaluatorUnaryExpression(Func<TArg, TResult> function, IEvaluatorExpression<TArg> arg, bool constant = true)
        {
            Function = function;
            A = arg;
            Constant = constant;
        }

        public override TResult GetValue(ref EvaluatorVariables context)
        {
            return Function(A.GetValue(ref context));
        }

        public override bool IsConstant
        {
            get { return Constant && A.IsConstant; }
        }

        /// <summary>
        /// Condenses the argument and clears the constant flag, so the rebuilt node is not folded
        /// again.
        /// </summary>
        protected override IEvaluatorExpression<TResult> CreateNonConstant()
        {
            return new EvaluatorUnaryExpression<TArg, TResult>(Function, A.Condense(), false);
        }
    }

    public class EvaluatorBinaryExpression<TArg1, TArg2, TResult> : AbstractEvaluatorExpression<TResult>
    {
        private readonly Func<TArg1, TArg2, TResult> Function;
        private readonly IEvaluatorExpression<TArg1> A;
        private readonly IEvaluatorExpression<TArg2> B;
        private readonly bool Constant;

        public EvaluatorBinaryExpression(Func<TArg1, TArg2, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB, bool constant = true)
        {
            Function = function;
            A = argA;
            B = argB;
            Constant = constant;
        }

        public override TResult GetValue(ref EvaluatorVariables context)
        {
            // A is evaluated before B with the same context, so a variable assigned inside A is
            // visible to B.
            return Function(A.GetValue(ref context), B.GetValue(ref context));
        }

        public override bool IsConstant
        {
            get { return Constant && A.IsConstant && B.IsConstant; }
        }

        protected override IEvaluatorExpression<TResult> CreateNonConstant()
        {
            return new EvaluatorBinaryExpression<TArg1, TArg2, TResult>(Function, A.Condense(), B.Condense(), false);
        }
    }

    public class EvaluatorTernaryExpression<TArg1, TArg2, TArg3, TResult> : AbstractEvaluatorExpression<TResult>
    {
        private readonly Func<TArg1, TArg2, TArg3, TResult> Function;
        private readonly IEvaluatorExpression<TArg1> A;
        private readonly IEvaluatorExpression<TArg2> B;
        private readonly IEvaluatorExpression<TArg3> C;
        private readonly bool Constant;

        public EvaluatorTernaryExpression(Func<TArg1, TArg2, TArg3, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB, IEvaluatorExpression<TArg3> argC, bool constant = true)
        {
            Function = function;
            A = argA;
            B = argB;
            C = argC;
            Constant = constant;
        }

        public override TResult GetValue(ref EvaluatorVariables context)
        {
            // Arguments run in order A, B, C, each seeing context changes made by the ones before
            // it.
            return Function(A.GetValue(ref context), B.GetValue(ref context), C.GetValue(ref context));
        }

        public override bool IsConstant
        {
            get { return Constant && A.IsConstant && B.IsConstant && C.IsConstant; }
        }

        protected override IEvaluatorExpression<TResult> CreateNonConstant()
        {
            return new EvaluatorTernaryExpression<TArg1, TArg2, TArg3, TResult>(Function, A.Condense(), B.Condense(), C.Condense(), false);
        }
    }

    /// <summary>
    /// Yields 1 or 0. B is evaluated only when A is nonzero, so assignments inside B happen only
    /// then.
    /// </summary>
    public class ShortCircuitAndExpression : AbstractEvaluatorExpression<double>
    {
        private readonly IEvaluatorExpression<double> A;
        private readonly IEvaluatorExpression<double> B;

        public ShortCircuitAndExpression(IEvaluatorExpression<double> argA, IEvaluatorExpression<double> argB)
        {
            A = argA;
            B = argB;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            return NumberUtil.IsNonZero(A.GetValue(ref context)) && NumberUtil.IsNonZero(B.GetValue(ref context)) ? 1 : 0;
        }

        public override bool IsConstant
        {
            // Constant when A is constant and either zero, which fixes the result at 0 whatever B
            // is, or B is also constant. A is evaluated with a null context to decide.
            get { return A.IsConstant && (!NumberUtil.IsNonZero(A.GetValue(null)) || B.IsConstant); }
        }
    }

    public class ShortCircuitOrExpression : AbstractEvaluatorExpression<double>
    {
        private readonly IEvaluatorExpression<double> A;
        private readonly IEvaluatorExpression<double> B;

        public ShortCircuitOrExpression(IEvaluatorExpression<double> argA, IEvaluatorExpression<double> argB)
        {
            A = argA;
            B = argB;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            return NumberUtil.IsNonZero(A.GetValue(ref context)) || NumberUtil.IsNonZero(B.GetValue(ref context)) ? 1 : 0;
        }

        public override bool IsConstant
        {
            // Mirror of the And case: a constant nonzero A fixes the result at 1 whatever B is.
            get { return A.IsConstant && (NumberUtil.IsNonZero(A.GetValue(null)) || B.IsConstant); }
        }
    }

    public class EvaluatorAssignmentExpression : AbstractEvaluatorExpression<double>
    {
        private readonly string VariableName;
        private readonly IEvaluatorExpression<double> B;

        public EvaluatorAssignmentExpression(string variableName, IEvaluatorExpression<double> arg)
        {
            VariableName = variableName;
            B = arg;
        }

        /// <summary>
        /// B runs first, then a context is created if none was given; the new context reaches the
        /// caller through the ref parameter. The assigned value is also the result.
        /// </summary>
        public override double GetValue(ref EvaluatorVariables context)
        {
            double value = B.GetValue(ref context);
            if (context == null)
            {
                context = new EvaluatorVariables();
            }
            context.SetVariable(VariableName, (VariableValue)value);
            return value;
        }

        public override bool IsConstant
        {
            // Always false, so Condense never folds the variable write away.
            get { return false; }
        }

        protected override IEvaluatorExpression<double> CreateNonConstant()
        {
            return new EvaluatorAssignmentExpression(VariableName, B.Condense());
        }
    }

    public class EvaluatorAssignFunctionExpression : AbstractEvaluatorExpression<double>
    {
        private readonly string VariableName;
        private readonly IEvaluatorExpression<string> B;

        public EvaluatorAssignFunctionExpression(string variableName, IEvaluatorExpression<string> arg)
        {
            VariableName = variableName;
            B = arg;
        }

        public override double GetValue(ref EvaluatorVariables context)
        {
            string value = B.GetValue(ref context);
            if (context == null)
            {
                context = new EvaluatorVariables();
            }
            context.SetVariable(VariableName, (VariableValue)value);
            // The string result is stored and the node's own numeric value is 0.
            return 0d;
        }

        public override bool IsConstant
        {
            get { return false; }
        }

        protected override IEvaluatorExpression<double> CreateNonConstant()
        {
            return new EvaluatorAssignFunctionExpression(VariableName, B.Condense());
        }
    }

    public class EvaluatorNullCoalescingExpression : AbstractEvaluatorExpression<double>
    {
        private readonly string VariableName;
        private readonly IEvaluatorExpression<double> B;

        public EvaluatorNullCoalescingExpression(string variableName, IEvaluatorExpression<double> arg)
        {
            VariableName = variableName;
            B = arg;
        }

        /// <summary>
        /// Lookup order is the passed context, then the shared EvaluatorVariables.Instance, then
        /// the fallback B, which is evaluated only when neither holds the variable.
        /// </summary>
        public override double GetValue(ref EvaluatorVariables context)
        {
            if (context != null && context.HasVariable(VariableName))
            {
                return context.GetValue(VariableName, ref context);
            }
            if (EvaluatorVariables.Instance.HasVariable(VariableName))
            {
                return EvaluatorVariables.Instance.GetValue(VariableName, ref context);
            }
            return B.GetValue(ref context);
        }

        public override bool IsConstant
        {
            get { return false; }
        }

        protected override IEvaluatorExpression<double> CreateNonConstant()
        {
            return new EvaluatorNullCoalescingExpression(VariableName, B.Condense());
        }
    }
}
