/*
 * Leaf nodes: one holds a fixed value, and one names a variable that is read from the given
 * context or the shared EvaluatorVariables.Instance and written only to the given context.
 */
using System.Linq.Expressions;

namespace Rebar.Util.CTL.ExpressionTree {
	public class ConstantExpression<T> : AbstractEvaluatorExpression<T> {
		public readonly T Value;

		public ConstantExpression(T value) {
			Value = value;
		}

		public override T GetValue(ref EvaluatorVariables context) {
			return Value;
		}

		public override bool IsConstant {
			get { return true; }
		}

		/// <summary>
		/// The node is already a constant, so condensing returns it as it is.
		/// </summary>
		protected override IEvaluatorExpression<T> CreateConstant(T value) {
			return this;
		}
	}
	
	public class ContextValueExpression : AbstractEvaluatorExpression<object>, IEvaluatorAssignee {
		public readonly string VariableName;

		public ContextValueExpression(string name) {
			VariableName = name;
		}

		public override object GetValue(ref EvaluatorVariables context) {
			// The local context wins when it holds the name; otherwise the global instance is
			// asked, with null as the fallback.
			if (context != null && context.HasContextValue(VariableName))
				return context.GetContextValue<object>(VariableName, null);
			return EvaluatorVariables.Instance.GetContextValue<object>(VariableName, null);
		}
		public override bool IsConstant {
			get { return false; }
		}

		public bool IsAssignableFrom(IEvaluatorExpression expression) {
			return true;
		}

		public object Assign(ref EvaluatorVariables context, IEvaluatorExpression expression) {
			var val = expression.GetValue(ref context);
			AssignDirect(ref context, val);
			return val;
		}

		public void AssignDirect(ref EvaluatorVariables context, object obj) {
			// With no context, a new one is created and handed back through the ref, so the value
			// is never written to the global instance.
			if (context == null)
				context = new EvaluatorVariables();
			context.SetContextValue(VariableName, obj);
		}
	}
}
