/*
 * Wraps an expression so it yields another type, and lets assignment pass through to the wrapped
 * node. DefaultExpression supplies the value used when a conversion fails.
 */
using System;
using System.Reflection;

namespace Rebar.Util.CTL.ExpressionTree {
    public class ConversionExpression<TResult> : AbstractEvaluatorExpression<TResult>, IEvaluatorAssignee {
        readonly IEvaluatorExpression Arg;
        bool DirectCast;

        public ConversionExpression(IEvaluatorExpression arg, bool directCast) {
            Arg = arg;
            DirectCast = directCast;
        }

        /// <summary>
        /// Returns the argument when it is already typed. Otherwise it uses a plain cast when the
        /// argument's declared type is assignable to TResult, and Convert.ChangeType when it is
        /// not.
        /// </summary>
        public static IEvaluatorExpression<TResult> Convert(IEvaluatorExpression arg) {
            if (arg is IEvaluatorExpression<TResult>)
                return (IEvaluatorExpression<TResult>)arg;

            var dc = typeof(TResult).IsAssignableFrom(arg.GetReturnType());

            return new ConversionExpression<TResult>(arg, dc);
        }

        private TResult Convert(object value) {
            if (DirectCast)
                return (TResult)value;

            TResult result;
            try {
                // A failed change gives the default value. For example, an object-typed variable
                // holding the string abc, converted to double, yields NaN instead of throwing.
                result = (TResult)System.Convert.ChangeType(value, typeof(TResult));
            }
            catch (Exception) {
                result = DefaultExpression<TResult>.GetDefaultValue();
            }

            return result;
        }

        public override TResult GetValue(ref EvaluatorVariables context) {
            return Convert(Arg.GetValue(ref context));
        }

        public override bool IsConstant {
            get { return Arg.IsConstant; }
        }

        protected override IEvaluatorExpression<TResult> CreateNonConstant() {
            // Arg.Condense() is an expression, so this calls the static Convert, which drops the
            // wrapper when the condensed argument already has type TResult.
            return Convert(Arg.Condense());
        }

        public bool IsAssignableFrom(IEvaluatorExpression expression) {
            return Arg is IEvaluatorAssignee && ((IEvaluatorAssignee)Arg).IsAssignableFrom(expression);
        }

        /// <summary>
        /// Needs an assignable Arg, as checked by IsAssignableFrom; the stored value is returned
        /// after conversion to TResult.
        /// </summary>
        public object Assign(ref EvaluatorVariables context, IEvaluatorExpression expression) {
            var obj = ((IEvaluatorAssignee)Arg).Assign(ref context, expression);
            return Convert(obj);
        }

        public void AssignDirect(ref EvaluatorVariables context, object obj) {
            ((IEvaluatorAssignee)Arg).AssignDirect(ref context, obj);
        }
    }

    public class DefaultExpression<T> : ConstantExpression<T> {
        public DefaultExpression()
            : base(GetDefaultValue()) {
        }

        public static T GetDefaultValue() {
            // double defaults to NaN instead of 0, so a failed conversion can be told apart from a
            // real zero.
            if (typeof(T) == typeof(double))
                return (T)(object)double.NaN;
            return default(T);
        }
    }
}
