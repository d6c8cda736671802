/*
 * Base for typed expression nodes. The non-generic interface members forward to the typed
 * GetValue. Condense folds a node whose IsConstant is true into a ConstantExpression by evaluating
 * it once with no context. Other nodes go through CreateNonConstant, which by default keeps the
 * node and which subclasses override to rebuild it from condensed children.
 */
using System;

namespace Rebar.Util.CTL.ExpressionTree {
    public abstract class AbstractEvaluatorExpression<T> : IEvaluatorExpression<T> {
        object IEvaluatorExpression.GetValue(EvaluatorVariables context) {
            return GetValue(ref context);
        }

        object IEvaluatorExpression.GetValue(ref EvaluatorVariables context) {
            return GetValue(ref context);
        }

        public abstract T GetValue(ref EvaluatorVariables context);

        /// <summary>
        /// The ref points at this parameter, so a context created during evaluation is not passed
        /// back to the caller.
        /// </summary>
        public T GetValue(EvaluatorVariables context = null) {
            return GetValue(ref context);
        }

        public abstract bool IsConstant { get; }

        System.Type IEvaluatorExpression.GetReturnType() {
            return typeof(T);
        }

        IEvaluatorExpression IEvaluatorExpression.Condense() {
            return Condense();
        }

        public IEvaluatorExpression<T> Condense() {
            if (IsConstant)
                return CreateConstant(GetValue(null));
            return CreateNonConstant();
        }

        protected virtual IEvaluatorExpression<T> CreateConstant(T value) {
            return new ConstantExpression<T>(value);
        }

        protected virtual IEvaluatorExpression<T> CreateNonConstant() {
            return this;
        }
    }
}
