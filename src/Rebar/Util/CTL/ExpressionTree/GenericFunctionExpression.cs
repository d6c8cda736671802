/*
 * Gives a FunctionExpression a typed face: the untyped result of the base evaluation is cast to T,
 * which CreateFunctionExpression sets to the delegate's return type, to object for void, or to the
 * override type.
 */
using System;
using Rebar.Util.Reflection;

namespace Rebar.Util.CTL.ExpressionTree
{
   public class GenericFunctionExpression<T> : FunctionExpression, IEvaluatorExpression<T>
   {
      public GenericFunctionExpression(Delegate function, bool constant, bool varargs, bool hasContext, bool hasType, IEvaluatorExpression[] args, IEvaluatorExpression target)
         : base(function, constant, varargs, hasContext, hasType, args, typeof(T), target)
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

      /// <see cref="FunctionExpression.Condense" />
      IEvaluatorExpression<T> IEvaluatorExpression<T>.Condense()
      {
         // Condense can return a ConstantExpression of ReturnType or a newly built function node,
         // and this cast expects either one to implement the T-typed interface.
         return (IEvaluatorExpression<T>)Condense();
      }
   }
}
