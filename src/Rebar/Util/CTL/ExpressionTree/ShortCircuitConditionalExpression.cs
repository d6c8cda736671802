/*
 * Evaluates ?: by testing a double condition for non-zero and then evaluating only the chosen TArg
 * branch.
 */
namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// Expression for the ?: operator.
   /// </summary>
   public class ShortCircuitConditionalExpression<TArg> : AbstractEvaluatorExpression<TArg>
   {
      private readonly IEvaluatorExpression<double> Condition;
      private readonly IEvaluatorExpression<TArg> A;
      private readonly IEvaluatorExpression<TArg> B;

      public ShortCircuitConditionalExpression(IEvaluatorExpression<double> condition, IEvaluatorExpression<TArg> argA, IEvaluatorExpression<TArg> argB)
      {
         Condition = condition;
         A = argA;
         B = argB;
      }

      public override TArg GetValue(ref EvaluatorVariables context)
      {
         return NumberUtil.IsNonZero(Condition.GetValue(ref context)) ? A.GetValue(ref context) : B.GetValue(ref context);
      }

      public override bool IsConstant
      {
         get
         {
            if (!Condition.IsConstant)
            {
               return false;
            }
            // With a constant condition only the branch it selects matters, so a condition of 1
            // with a constant A and a variable B counts as constant; the condition is evaluated
            // here without a context.
            bool checkResult = NumberUtil.IsNonZero(Condition.GetValue());
            return (checkResult ? A : B).IsConstant;
         }
      }
   }
}
