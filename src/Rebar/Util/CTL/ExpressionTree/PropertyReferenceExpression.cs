/*
 * Reads and writes one reflected property on the object produced by the base class's object
 * expression.
 */
using System;
using Rebar.Util.Reflection;
using System.Reflection;

namespace Rebar.Util.CTL.ExpressionTree
{
   public class PropertyReferenceExpression<TResult> : FieldOrPropertyReferenceExpression<TResult>
   {
      private PropertyInfo Property;
      public PropertyReferenceExpression(IEvaluatorExpression obj, PropertyInfo property) : base(obj)
      {
         Property = property;
      }

      protected override object DoGetValue(Object obj)
      {
         return Property.GetValue(obj, null);
      }

      public override bool IsAssignableFrom(IEvaluatorExpression expression)
      {
         return Property.CanWrite && (expression is ContextValueExpression || typeof(TResult).IsAssignableFrom(expression.GetReturnType()));
      }

      protected override void DoAssign(Object obj, Object value)
      {
         // The value is converted to the property's type first, so a double 3.0 assigned to an int
         // property is stored as 3.
         Property.SetValue(obj, Convert.ChangeType(value, Property.PropertyType), null);
      }
   }
}
