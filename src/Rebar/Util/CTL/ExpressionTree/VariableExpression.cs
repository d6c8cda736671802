/*
 * Looks up and stores variables by name. Reads check the evaluation context first and fall back to
 * the global EvaluatorVariables.Instance, while writes go to the context and create one if needed.
 * Only doubles and strings are stored.
 */
using System;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// An expression that handles looking up the value of a variable.
   /// <p>
   /// It can also be assigned to, storing the value in the evaluation context.
   /// </summary>
   public class VariableExpression : AbstractEvaluatorExpression<double>, IEvaluatorAssignee
   {
      /// <summary>
      /// The name of the variable to look up
      /// </summary>
      public readonly String VariableName;

      public VariableExpression(String name)
      {
         VariableName = name;
      }

      public override double GetValue(ref EvaluatorVariables context)
      {
         if (context != null && context.HasVariable(VariableName))
         {
            return context.GetValue(VariableName, ref context);
         }
         return EvaluatorVariables.Instance.GetValue(VariableName, ref context);
      }

      public override bool IsConstant
      {
         get
         {
            // Constancy is decided by the global registry alone, even when the context holds the
            // name.
            return EvaluatorVariables.Instance.IsVariableConstant(VariableName);
         }
      }

      public bool IsAssignableFrom(IEvaluatorExpression expression)
      {
         return expression.GetReturnType() == typeof(double) || expression.GetReturnType() == typeof(String);
      }

      public object Assign(ref EvaluatorVariables context, IEvaluatorExpression expression)
      {
         var val = expression.GetValue(ref context);
         AssignDirect(ref context, val);
         // The assignment yields the stored double, 0.0 for a string, and NaN for any other value,
         // which AssignDirect does not store.
         if (val is double)
         {
            return (double)val;
         }
         else if (val is string)
         {
            return 0.0;
         }
         return Double.NaN;
      }

      public void AssignDirect(ref EvaluatorVariables context, object obj)
      {
         if (context == null)
         {
            // Because context is passed by reference, the caller receives the new context, so
            // assigning x = 2 with no context leaves the caller holding a context where x is 2.
            context = new EvaluatorVariables();
         }
         if (obj is double)
         {
            context.SetVariable(VariableName, (double)obj);
         }
         else if (obj is string)
         {
            context.SetVariable(VariableName, (string)obj);
         }
      }
   }
}
