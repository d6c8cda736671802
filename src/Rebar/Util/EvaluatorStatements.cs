/*
 * Declares contracts for assignment targets and statements run against EvaluatorVariables.
 */
using System.Collections;
namespace Rebar.Util
{
    public interface IEvaluatorAssignee
    {
        /// <summary>
        /// Checks whether an expression can be assigned here before Assign is called with it.
        /// </summary>
        bool IsAssignableFrom(IEvaluatorExpression expression);
        object Assign(ref EvaluatorVariables context, IEvaluatorExpression expression);
        void AssignDirect(ref EvaluatorVariables context, object obj);
    }

    public interface IStatement
    {
        /// <summary>
        /// Start returns an IEnumerator so the statement can be stepped over time, while Run
        /// executes at once and returns a breaking statement.
        /// </summary>
        IEnumerator Start(EvaluatorVariablesRef context);
        CTL.Statements.IBreakingStatement Run(ref EvaluatorVariables context);
    }
}
