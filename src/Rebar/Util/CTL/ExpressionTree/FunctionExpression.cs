using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Rebar.Util.Reflection;
using Rebar.Util;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// A class for evaluating a function expression.
   /// <p>
   /// This is a wrapper class around a .Net Delegate with up to 4 arguments assigned to the arguments, plus the possibility to set the target (if it's an instance method)
   /// </summary>
   public abstract class FunctionExpression : IEvaluatorExpression
   {
      private readonly IEvaluatorExpression Target;
      private readonly Delegate Function;
      private readonly bool Constant;
      private readonly bool IncludeContextArg;
      private readonly bool IncludeTypeArg;
      private readonly bool Varargs;
      private readonly IEvaluatorExpression[] Args;
      private readonly Type ReturnType;
      /// <summary>
      /// Args holds the fixed arguments followed by any varargs elements. The context and Type
      /// parameters are not in Args; GetValue fills them in at call time.
      /// </summary>
      protected FunctionExpression(Delegate function, bool constant, bool varargs, bool hasContext, bool hasType, IEvaluatorExpression[] args, Type returnType, IEvaluatorExpression target)
      {
         Function = function;
         Constant = constant;
         Varargs = varargs;
         IncludeContextArg = hasContext;
         IncludeTypeArg = hasType;
         Args = args;
         ReturnType = returnType;
         Target = target;
      }

      /// <summary>
      /// Indexed by argument count: a delegate with 0 to 3 arguments maps to the typed node with
      /// that many arguments, and that node's last type argument is the result type.
      /// </summary>
      private static readonly Type[] SimpleFunctionNonGenericTypeKeys = { typeof(NullaryExpression<>), typeof(UnaryExpression<,>), typeof(BinaryExpression<,,>), typeof(TernaryExpression<,,,>) };

      Type IEvaluatorExpression.GetReturnType()
      {
         return ReturnType;
      }

      /// <summary>
      /// Create a function expression that takes the given function and maps the arguments to it.
      /// <p>
      /// If the function expects a void return type, then the resulting expression will return object.
      /// If logErrors is false, an exception will be thrown in the case of mismatched arguments.
      /// </summary>
      /// <param name="function">The .Net function delegate</param>
      /// <param name="logErrors">True to log errors that occur, false to always throw an exception</param>
      /// <param name="constant">Is the function expression a constant?</param>
      /// <param name="args">The arguments to assign to the function</param>
      /// <param name="target">For an instance method delegate, this parameter will set the value of the 'this' target of the delegate.</param>
      /// <param name="overrideType">For a delegate that returns an object, this will cause the function expression to return the type specified</param>
      public static IEvaluatorExpression CreateFunctionExpression(Delegate function, String overrideType, bool logErrors, bool constant, IEvaluatorExpression[] args, IEvaluatorExpression target = null)
      {
         // A void method is exposed as returning object. This also rules out the typed fast path
         // below.
         Type resultType = function.Method.ReturnType;
         bool changedResultType = false;
         if (resultType == typeof(void))
         {
            resultType = typeof(object);
            changedResultType = true;
         }
         // An override narrows the result type only when it resolves and is assignable to the
         // delegate's return type. Otherwise it is ignored, with a warning if logErrors.
         if (!String.IsNullOrEmpty(overrideType))
         {
            var resultTypeCheck = GenericClassInstantiator.FindType(overrideType);
            if (resultTypeCheck == null)
            {
               if (logErrors)
               {
                  Log.W("Could not find type " + overrideType);
               }
            }
            else if (!resultType.IsAssignableFrom(resultTypeCheck))
            {
               if (logErrors)
               {
                  Log.W("Type " + resultTypeCheck + " is not compatible with " + resultType);
               }
            }
            else if (resultTypeCheck != resultType)
            {
               resultType = resultTypeCheck;
               changedResultType = true;
            }
         }
         bool hasVarargs = false;
         var parameters = function.Method.GetParameters();
         // Any array as the last parameter counts as varargs, so a method taking a plain array
         // gets all trailing arguments packed into one array.
         hasVarargs = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType.IsArray;
         int pi = 0;
         // Leading EvaluatorVariables and Type parameters are supplied by GetValue, not by args.
         // pi counts how many were skipped, context first and then Type.
         bool hasContext = parameters.Length > pi && parameters[pi].ParameterType == typeof(EvaluatorVariables);
         if (hasContext)
         {
            pi++;
         }
         bool hasType = parameters.Length > pi && parameters[pi].ParameterType == typeof(Type);
         if (hasType)
         {
            pi++;
         }
         var parametersLength = parameters.Length - (hasVarargs ? 1 : 0);
         // With fewer args than fixed parameters, or more without varargs to take them, a default
         // node is returned instead of throwing.
         if (parametersLength - pi > args.Length || (!hasVarargs && parametersLength - pi < args.Length))
         {
            if (logErrors)
            {
               Log.W("Parameter list length does not match argument count");
            }
            return new DefaultExpression<double>();
         }

         // Simple non-target non-isReturnNeutral non-varargs expressions can be optimized into whatever
         bool canBeParametricKey = !changedResultType && target == null && !hasVarargs && !hasContext && !hasType && args.Length < SimpleFunctionNonGenericTypeKeys.Length;
         Type[] parametricKey = canBeParametricKey ? new Type[args.Length + 1] : null;
         // Walks only the fixed parameters. An argument whose type is assignable but not identical
         // is wrapped in a ConversionExpression, replacing that entry in the caller's args array.
         for (int i = pi; i < parametersLength; i++)
         {
            int argIndex = i - pi;
            Type argReturnType = args[argIndex].GetReturnType();
            if (parameters[i].ParameterType.IsAssignableFrom(argReturnType))
            {
               if (canBeParametricKey)
               {
                  // pi is 0 on this path, so i also indexes the argument.
                  parametricKey[i] = parameters[i].ParameterType;
               }
               if (parameters[i].ParameterType != argReturnType)
               {
                  args[argIndex] = GenericClassInstantiator.CreateGenericInstance(typeof(ConversionExpression<>), new Type[] { parameters[i].ParameterType }, args[argIndex], true);
               }
            }
            else
            {
               if (logErrors)
               {
                  Log.W("Argument type (" + args[argIndex].GetType() + ") is not valid for the argument specified (" + parameters[i].ParameterType + ")");
               }
               return GenericClassInstantiator.CreateGenericInstance(typeof(DefaultExpression<>), new Type[] { resultType });
            }
         }

         // Constructor arguments for the typed node are the delegate, each argument, then the
         // constant flag. For example, a two-argument function becomes BinaryExpression<A1, A2,
         // R>(fn, a, b, constant).
         if (canBeParametricKey)
         {
            var newArgs = new object[args.Length + 2];
            newArgs[0] = function;
            Array.Copy(args, 0, newArgs, 1, args.Length);
            newArgs[newArgs.Length - 1] = constant;
            parametricKey[parametricKey.Length - 1] = resultType;
            Type key = SimpleFunctionNonGenericTypeKeys[args.Length];
            return GenericClassInstantiator.CreateGenericInstance(key, parametricKey, newArgs);
         }
         return GenericClassInstantiator.CreateGenericInstance(typeof(GenericFunctionExpression<>), new Type[] { resultType }, function, constant, hasVarargs, hasContext, hasType, args, target);
      }

      public object GetValue(EvaluatorVariables context = null)
      {
         return GetValue(ref context);
      }

      /// <summary>
      /// Builds the reflection argument array in parameter order: context, then the result Type,
      /// then the fixed Args, then one typed array holding the rest. Example: parameters
      /// (EvaluatorVariables, double, double[]) with four Args pass Args[0] alone and Args[1..3] as
      /// a double[3].
      /// </summary>
      public object GetValue(ref EvaluatorVariables context)
      {
         var parameters = Function.Method.GetParameters();
         object[] arguments = new object[parameters.Length];
         int ai = 0;
         if (IncludeContextArg)
         {
            arguments[ai++] = context;
         }
         if (IncludeTypeArg)
         {
            arguments[ai++] = ReturnType;
         }
         for (int argi = 0; argi < arguments.Length - (Varargs ? 1 : 0) - ai; argi++)
         {
            arguments[argi + ai] = Args[argi].GetValue(ref context);
         }
         if (Varargs)
         {
            int idx = parameters.Length - ai - 1;
            int lengthRemaining = Args.Length - idx;
            Array varargs = Array.CreateInstance(parameters[idx + ai].ParameterType.GetElementType(), lengthRemaining);
            for (int i = 0; i < lengthRemaining; i++)
            {
               varargs.SetValue(Args[idx + i].GetValue(ref context), i);
            }
            arguments[parameters.Length - 1] = varargs;
         }
         object result;
         // An instance-method node evaluates its target on every call and invokes the method on
         // that value.
         if (Target != null)
         {
            object target = Target.GetValue(ref context);
            result = Function.Method.Invoke(target, arguments);
         }
         else
         {
            result = Function.DynamicInvoke(arguments);
         }
         if (IncludeContextArg)
         {
            context = (EvaluatorVariables)arguments[0];
         }
         return result;
      }

      public bool IsConstant
      {
         get { return Constant && Args.All(a => a.IsConstant); }
      }

      /// <summary>
      /// For an expression tree of completely constant values, simplifies the tree into a single value.
      /// <p>
      /// Performs runtime calculations to eliminate the sub expressions.
      /// </summary>
      public IEvaluatorExpression Condense()
      {
         // Evaluates with no context, so a node reported as constant must not depend on context
         // variables.
         if (IsConstant)
         {
            return GenericClassInstantiator.CreateGenericInstance(typeof(ConstantExpression<>), new Type[] { ReturnType }, GetValue());
         }
         IEvaluatorExpression[] newArgs = new IEvaluatorExpression[Args.Length];
         for (int i = 0; i < newArgs.Length; i++)
         {
            newArgs[i] = Args[i].Condense();
         }
         // Rebuilds with the current result type named as the override so the condensed node keeps
         // the same type. Failures are not logged here.
         return CreateFunctionExpression(Function, ReturnType.AssemblyQualifiedName, false, false, newArgs, Target);
      }
   }
}
