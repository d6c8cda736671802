/*
 * Evaluates && on doubles: the result is 1 when both operands are non-zero and 0 otherwise, and B
 * is skipped when A is zero.
 */
using System.Linq.Expressions;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// Expression for the '&amp;&amp;' operator.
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
         get
         {
            // A constant zero A fixes the result at 0 whatever B is; A is evaluated here with no
            // context.
            return A.IsConstant && (!NumberUtil.IsNonZero(A.GetValue()) || B.IsConstant);
         }
      }
   }
}
