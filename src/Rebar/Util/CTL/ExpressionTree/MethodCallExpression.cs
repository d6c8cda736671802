/*
 * Holds a method call by name, return-type name and arguments until the object it is called on is
 * known, then turns it into a function expression. Before that the node cannot be evaluated:
 * GetValue throws, GetReturnType gives null and Condense returns the node unchanged. Resolve looks
 * the method up on the target's return type and passes an open-instance delegate, together with
 * the target, to FunctionExpression.CreateFunctionExpression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Rebar.Util.CTL.ExpressionTree
{
   public class MethodCallExpression : IEvaluatorExpression
   {
      public readonly string MethodName;
      public readonly string ReturnType;
      public readonly IEvaluatorExpression[] Args;

      public MethodCallExpression(string methodName, string returnType, IEvaluatorExpression[] args)
      {
         MethodName = methodName;
         ReturnType = returnType;
         Args = args;
      }

      public static MethodCallExpression Placeholder(string methodName, string returnType, IEvaluatorExpression[] args)
      {
         return new MethodCallExpression(methodName, returnType, args);
      }

      public IEvaluatorExpression Resolve(IEvaluatorExpression targetArg, bool logErrors)
      {
         MethodInfo[] instanceMethods = targetArg.GetReturnType().GetMethods(BindingFlags.Public | BindingFlags.Instance);
         // Only name and argument count are matched here; argument types are checked later by
         // CreateFunctionExpression, which returns a default node on a mismatch.
         List<MethodInfo> candidates = instanceMethods.Where(e => e.Name == MethodName && e.GetParameters().Length == Args.Length).ToList();
         if (candidates.Count == 0)
         {
            if (logErrors)
            {
               Log.W("Method " + MethodName + " taking " + Args.Length + " arguments not found on " + targetArg.GetReturnType());
            }
            return null;
         }
         if (candidates.Count > 1)
         {
            if (logErrors)
            {
               Log.W("Multiple methods named " + MethodName + " with " + Args.Length + " arguments found on " + targetArg.GetReturnType() + ". Choosing " + candidates.First());
            }
         }
         MethodInfo method = candidates.First();
         var paramsType = method.GetParameters().Select(e => e.ParameterType).ToList();
         Type targetType = targetArg.GetReturnType();
         // The delegate type lists the target first, then the parameters, then the return type,
         // and a struct target takes a by-ref slot; for example, a method int M(double) on a class
         // C gives Func<C,double,int>.
         paramsType.Insert(0, targetType.IsValueType ? targetType.MakeByRefType() : targetType);
         paramsType.Add(method.ReturnType);
         Type fnType = Expression.GetDelegateType(paramsType.ToArray());
         Delegate fnc = Delegate.CreateDelegate(fnType, method);
         // The target expression is passed separately, and ReturnType is used as the override type
         // name.
         return FunctionExpression.CreateFunctionExpression(fnc, ReturnType, logErrors, false, Args, targetArg);
      }

      public IEvaluatorExpression Condense()
      {
         return this;
      }

      public object GetValue(EvaluatorVariables context = null)
      {
         throw new InvalidOperationException("Cannot get value from placeholder");
      }

      public object GetValue(ref EvaluatorVariables context)
      {
         throw new InvalidOperationException("Cannot get value from placeholder");
      }

      public Type GetReturnType()
      {
         return null;
      }

      public bool IsConstant
      {
         get
         {
            return false;
         }
      }
   }
}
