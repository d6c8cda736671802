/*
 * Base for configured actions that evaluate an infix expression against evaluator variables and
 * call ActivateAction when the result is non-zero. Enabled is set at construction and is false
 * when the expression fails to parse or is a constant zero. Subclasses override ActivateAction,
 * may turn Enabled off in their own constructors, and can use PrepareEvaluateAction to capture
 * state before EvaluateAction runs.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class EvaluatedAction : Rebar.Config.Item
{
    public bool Enabled
    {
        get;
        protected set;
    }

    public readonly IEvaluatorExpression<double> Expression;

    public EvaluatedAction(Dictionary<string, object> dict, int sortOrder)
            : base(dict, sortOrder)
    {

        string expressionString = dict.Get<string, string, object>("expression", string.Empty);
        Expression = ExpressionParser.ParseInfixToExpression<double>(expressionString, Application.isPlaying);

        Enabled = Expression != null && (!Expression.IsConstant || Expression.GetValue(null).IsNonZero());
    }

    public virtual void PrepareEvaluateAction(SaveGame game, EvaluatorVariables context) { }

	public virtual bool EvaluateAction(SaveGame game, EvaluatorVariables context)
	{
		// A disabled action never evaluates its expression, so a null Expression is never
		// dereferenced.
		if (Enabled)
        {
            double tested = Expression.GetValue(context);
            if (tested.IsNonZero())
            {
				ActivateAction(game, context);
				return true;
			}
        }
		return false;
    }

    protected virtual void ActivateAction(SaveGame saveGame, EvaluatorVariables context) { }

    public virtual void Unload() { }
}
