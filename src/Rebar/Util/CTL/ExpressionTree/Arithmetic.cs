/*
 * Expression nodes for assignment and for two-argument functions, each able to rebuild itself from
 * condensed children.
 */
using System;
using System.Linq.Expressions;

namespace Rebar.Util.CTL.ExpressionTree {
    public class AssignmentExpression<TResult, TValue> : AbstractEvaluatorExpression<TResult>, IAssignmentExpression {
        readonly IEvaluatorAssignee LValue;
        readonly IEvaluatorExpression<TValue> RValue;

        public AssignmentExpression(IEvaluatorAssignee lvalue, IEvaluatorExpression<TValue> rvalue) {
            LValue = lvalue;
            RValue = rvalue;
        }

        /// <summary>
        /// The assignee evaluates the right side, stores it and returns the value, which is then
        /// cast to TResult.
        /// </summary>
        public override TResult GetValue(ref EvaluatorVariables context) {
            return (TResult)LValue.Assign(ref context, RValue);
        }
        /// <summary>
        /// Never constant, so Condense never runs the assignment; it only condenses both sides.
        /// </summary>
        public override bool IsConstant {
            get { return false; }
        }
        protected override IEvaluatorExpression<TResult> CreateNonConstant() {
            return new AssignmentExpression<TResult, TValue>((IEvaluatorAssignee)((IEvaluatorExpression)LValue).Condense(), RValue.Condense());
        }
    }

    public class BinaryExpression<TArg1, TArg2, TResult> : AbstractEvaluatorExpression<TResult> {
        readonly Func<TArg1, TArg2, TResult> Function;
        readonly IEvaluatorExpression<TArg1> A;
        readonly IEvaluatorExpression<TArg2> B;

        /// <summary>
        /// Lets the builder mark a function whose result may differ between calls; such a node is
        /// not folded even when both arguments are constant.
        /// </summary>
        readonly bool Constant;
        
        public BinaryExpression(Func<TArg1, TArg2, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB, bool constant = true) {
            Function = function;
            A = argA;
            B = argB;
            Constant = constant;
        }

        public override TResult GetValue(ref EvaluatorVariables context) {
            // A is evaluated before B with the same context, so an assignment inside A is visible
            // to B.
            return Function(A.GetValue(ref context), B.GetValue(ref context));
        }

        public override bool IsConstant {
            get { return Constant && A.IsConstant && B.IsConstant; }
        }
        
        /// <summary>
        /// Reached only when folding is not possible. For Add(2, x) the node keeps x and passes
        /// false, so the rebuilt node is not folded again.
        /// </summary>
        protected override IEvaluatorExpression<TResult> CreateNonConstant() {
            return new BinaryExpression<TArg1, TArg2, TResult>(Function, A.Condense(), B.Condense(), false);
        }
    }
}
