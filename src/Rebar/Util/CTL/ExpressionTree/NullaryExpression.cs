using System;
using Rebar.Util.Reflection;

namespace Rebar.Util.CTL.ExpressionTree
{
   /// <summary>
   /// A nullary expression (0 args) that returns T.
   /// </summary>
   /// <typeparam name="T">The return type of the expression</typeparam>
   public class NullaryExpression<T> : AbstractEvaluatorExpression<T>
   {
      private readonly Func<T> Function;
      private readonly bool Constant;
      public NullaryExpression(Func<T> function, bool constant = true)
      {
         Function = function;
         Constant = constant;
      }

      /// <summary>
      /// Ignores the context. Constant defaults to true, so a function that reads changing state
      /// must be created with constant false.
      /// </summary>
      public override T GetValue(ref EvaluatorVariables context)
      {
         return Function.Invoke();
      }

      public override bool IsConstant
      {
         get { return Constant; }
      }
   }
}
