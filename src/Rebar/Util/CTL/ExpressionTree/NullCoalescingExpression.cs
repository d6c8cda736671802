namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// An expression that returns the value of a variable if that variable is defined, either in the given context or globally.
   /// Otherwise the value of the alternative expression is returned.
   /// </summary>
   public class NullCoalescingExpression : AbstractEvaluatorExpression<double>
   {
      private readonly VariableExpression Variable;
      private readonly IEvaluatorExpression<double> OtherResult;

      public NullCoalescingExpression(VariableExpression variable, IEvaluatorExpression<double> arg)
      {
         Variable = variable;
         OtherResult = arg;
      }

      /// <summary>
      /// Checks the context first, then the global variables, the same order VariableExpression
      /// reads from. The alternative is evaluated only when neither defines the variable.
      /// </summary>
      public override double GetValue(ref EvaluatorVariables context)
      {
         if ((context != null && context.HasVariable(Variable.VariableName)) ||
             EvaluatorVariables.Instance.HasVariable(Variable.VariableName))
         {
            return Variable.GetValue(ref context);
         }
         return OtherResult.GetValue(ref context);
      }

      public override bool IsConstant
      {
         get { return false; }
      }

      /// <summary>
      /// The variable stays a lookup; only the alternative is condensed.
      /// </summary>
      protected override IEvaluatorExpression<double> CreateNonConstant()
      {
         return new NullCoalescingExpression(Variable, OtherResult.Condense());
      }
   }
}
