/*
 * Negates a double expression. WithSign is the entry point, and it wraps an argument only when the
 * argument is a double expression and the sign is not positive.
 */
using System;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// An expression that returns the negation of its result if it is of Type double.
   /// </summary>
   public class SignExpression : AbstractEvaluatorExpression<double>
   {
      private readonly IEvaluatorExpression<double> A;

      public SignExpression(IEvaluatorExpression<double> arg)
      {
         A = arg;
      }

      public override double GetValue(ref EvaluatorVariables context)
      {
         return -A.GetValue(ref context);
      }

      public override bool IsConstant
      {
         get { return A.IsConstant; }
      }

      public static IEvaluatorExpression WithSign(IEvaluatorExpression arg, int sign)
      {
         // Positive signs and non-double arguments return the same object, so a negative sign on a
         // string expression has no effect.
         if (sign > 0 || !(arg is IEvaluatorExpression<double>))
         {
            return arg;
         }
         return new SignExpression((IEvaluatorExpression<double>)arg);
      }

      protected override IEvaluatorExpression<double> CreateNonConstant()
      {
         return new SignExpression(A.Condense());
      }
   }
}
