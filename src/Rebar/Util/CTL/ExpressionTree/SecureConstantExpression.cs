namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// An expression that returns a value that needs to be obfuscated in the compiled dll. 
   /// </summary>
   public class SecureConstantExpression : AbstractEvaluatorExpression<double>
   {
      private readonly SecureValue Value;

      public SecureConstantExpression(int value)
      {
         // The value is held as a SecureValue and converted back to int on each read.
         Value = (SecureValue)value;
      }

      public override double GetValue(ref EvaluatorVariables context)
      {
         return (int)Value;
      }

      /// <summary>
      /// Reported as non-constant so constant folding does not replace it with a plain stored
      /// value.
      /// </summary>
      public override bool IsConstant
      {
         get { return false; }
      }
   }
}
