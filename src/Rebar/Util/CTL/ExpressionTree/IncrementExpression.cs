/*
 * Implements ++ and -- on a double expression by reading it, adding Amount and writing the sum
 * back, all in one evaluation.
 */
using UnityEngine;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// Expression for the ++ and -- operators.
   /// </summary>
   public class IncrementExpression : AbstractEvaluatorExpression<double>, IAssignmentExpression
   {
      private readonly IEvaluatorExpression<double> Value;
      private readonly double Amount;
      private readonly bool Postfix;

      public IncrementExpression(IEvaluatorExpression<double> value, double amount, bool postfix)
      {
         Value = value;
         Amount = amount;
         Postfix = postfix;
      }

      public override double GetValue(ref EvaluatorVariables context)
      {
         var result = Value.GetValue(ref context);
         var newResult = result + Amount;
         ((IEvaluatorAssignee)Value).AssignDirect(ref context, newResult);
         return Postfix ? result : newResult;
      }

      public override bool IsConstant
      {
         get { return false; }
      }

      protected override IEvaluatorExpression<double> CreateNonConstant()
      {
         return this;
      }
   }
}
