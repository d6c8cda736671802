/*
 * Applies a three-argument delegate to three typed sub-expressions. CreateFunctionExpression
 * builds this node for a three-argument delegate that has no target, context, type or varargs
 * parameter and no changed return type.
 */
using System;

namespace Rebar.Util.CTL.ExpressionTree
{
   public class TernaryExpression<TArg1, TArg2, TArg3, TResult> : AbstractEvaluatorExpression<TResult>
   {
      private readonly Func<TArg1, TArg2, TArg3, TResult> Function;
      private readonly IEvaluatorExpression<TArg1> A;
      private readonly IEvaluatorExpression<TArg2> B;
      private readonly IEvaluatorExpression<TArg3> C;
      private readonly bool Constant;

      public TernaryExpression(Func<TArg1, TArg2, TArg3, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB, IEvaluatorExpression<TArg3> argC, bool constant = true)
      {
         Function = function;
         A = argA;
         B = argB;
         C = argC;
         Constant = constant;
      }

      public override TResult GetValue(ref EvaluatorVariables context)
      {
         // Arguments are evaluated in the order A, B, C, sharing one context by reference, so a
         // context created or changed by an earlier argument is seen by the later ones.
         return Function.Invoke(A.GetValue(ref context), B.GetValue(ref context), C.GetValue(ref context));
      }

      public override bool IsConstant
      {
         get { return Constant && A.IsConstant && B.IsConstant && C.IsConstant; }
      }

      protected override IEvaluatorExpression<TResult> CreateNonConstant()
      {
         return new TernaryExpression<TArg1, TArg2, TArg3, TResult>(Function, A.Condense(), B.Condense(), C.Condense(), Constant);
      }
   }
}
