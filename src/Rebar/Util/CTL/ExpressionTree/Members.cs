/*
 * Expression nodes that read and write a member of the object produced by another expression;
 * FieldReferenceExpression does this through reflection on a FieldInfo. Values are converted to
 * TResult when read and to the field's type when written.
 */
using System;
using System.Reflection;

namespace Rebar.Util.CTL.ExpressionTree {
    public abstract class FieldOrPropertyReferenceExpression<TResult> : AbstractEvaluatorExpression<TResult>, IEvaluatorAssignee {
        IEvaluatorExpression ObjRef;

        public FieldOrPropertyReferenceExpression(IEvaluatorExpression obj) {
            ObjRef = obj;
        }

        /// <summary>
        /// The object and its member may change between evaluations, so these nodes are never
        /// folded.
        /// </summary>
        public override bool IsConstant {
            get { return false; }
        }

        protected abstract object DoGetValue(object obj);

        public override TResult GetValue(ref EvaluatorVariables context) {
            var o = ObjRef.GetValue(ref context);
            return (TResult)Convert.ChangeType(DoGetValue(o), typeof(TResult));
        }

        protected abstract void DoAssign(object obj, object value);

        private object AssignBase(ref EvaluatorVariables context, object value) {
            var o = ObjRef.GetValue(ref context);
            DoAssign(o, value);
            // A struct comes back boxed, so DoAssign changes only the box. Writing the box back
            // through the object expression keeps the change, as when setting x on a Vector3
            // stored in a context variable.
            if (o.GetType().IsValueType && ObjRef is IEvaluatorAssignee)
                ((IEvaluatorAssignee)ObjRef).AssignDirect(ref context, o);

            return value;
        }

        public abstract bool IsAssignableFrom(IEvaluatorExpression expression);

        public object Assign(ref EvaluatorVariables context, IEvaluatorExpression expression) {
            var value = expression.GetValue(ref context);
            // Returns the assigned value converted to TResult, so an enclosing assignment sees it
            // typed like a read of this member.
            return Convert.ChangeType(AssignBase(ref context, value), typeof(TResult));
        }

        public void AssignDirect(ref EvaluatorVariables context, object obj) {
            AssignBase(ref context, obj);
        }
    }

    public class FieldReferenceExpression<TResult> : FieldOrPropertyReferenceExpression<TResult> {
        FieldInfo Field;

        public FieldReferenceExpression(IEvaluatorExpression obj, FieldInfo field)
            : base(obj) {
            Field = field;
        }

        protected override object DoGetValue(object obj) {
            return Field.GetValue(obj);
        }

        public override bool IsAssignableFrom(IEvaluatorExpression expression) {
            // Readonly fields are never assignable. An object-typed context variable is accepted
            // because its real type is known only at run time.
            return !Field.IsInitOnly && (expression is ContextValueExpression || typeof(TResult).IsAssignableFrom(expression.GetReturnType()));
        }

        protected override void DoAssign(object obj, object value) {
            Field.SetValue(obj, Convert.ChangeType(value, Field.FieldType));
        }
    }
}
