/*
 * Declares evaluator expression contracts: an untyped interface, a generic one that hides its
 * members with typed returns, and a delegate form.
 */
using System;
namespace Rebar.Util
{
    public interface IEvaluatorExpression
    {
        bool IsConstant { get; }

        object GetValue(EvaluatorVariables context = null);
        /// <summary>
        /// Passing by ref lets the callee update or replace the caller's EvaluatorVariables
        /// variable.
        /// </summary>
        object GetValue(ref EvaluatorVariables context);
        Type GetReturnType();
        IEvaluatorExpression Condense();
    }

    public interface IEvaluatorExpression<T> : IEvaluatorExpression
    {
        /// <summary>
        /// The new members hide the base ones, so callers holding the generic interface get T
        /// without casting.
        /// </summary>
        new T GetValue(EvaluatorVariables context = null);
        new T GetValue(ref EvaluatorVariables context);
        new IEvaluatorExpression<T> Condense();
    }

    public delegate T EvaluatorFunc<T>(EvaluatorVariables context = null);
}
