/*
 * Applies a one-argument delegate to one typed sub-expression. CreateFunctionExpression builds
 * this node for a simple one-argument delegate.
 */
using System;

namespace Rebar.Util.CTL.ExpressionTree
{
   public class UnaryExpression<TArg, TResult> : AbstractEvaluatorExpression<TResult>
   {
      private readonly Func<TArg, TResult> Function;
      private readonly IEvaluatorExpression<TArg> A;
      private readonly bool Constant;

      public UnaryExpression(Func<TArg, TResult> function, IEvaluatorExpression<TArg> arg, bool constant = true)
      {
         Function = function;
         A = arg;
         Constant = constant;
      }

      public override TResult GetValue(ref EvaluatorVariables context)
      {
         return Function.Invoke(A.GetValue(ref context));
      }

      public override bool IsConstant
      {
         get { return Constant && A.IsConstant; }
      }

      protected override IEvaluatorExpression<TResult> CreateNonConstant()
      {
         // The rebuilt node is created with constant false, so its IsConstant returns false even
         // when its condensed argument is constant.
         return new UnaryExpression<TArg, TResult>(Function, A.Condense(), false);
      }
   }
}
