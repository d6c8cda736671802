/*
 * Defines a quest event action that, when its expression fires for a logged-in player, increments
 * the named quest event in the save game by the value of an amount expression, which defaults to
 * "1".
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class EvaluatedQuestEvent : EvaluatedAction
{
    public readonly string EventID;
    public readonly IEvaluatorExpression<double> AmountExpression;
    
    public EvaluatedQuestEvent(Dictionary<string, object> dict, int sortOrder)
        : base(dict, sortOrder)
    {
        EventID = dict.Get<string, string, object>("eventID", string.Empty);
        string amountString = dict.Get<string, string, object>("amount", "1");
        AmountExpression = ExpressionParser.ParseInfixToExpression<double>(amountString, true);

        // This only narrows Enabled: an id that is empty or starts with '#', an amount that fails
        // to parse, or a constant amount of zero or less disables the event.
        if (Enabled)
        {
            // Disable events if there's no real id
            Enabled = !(string.IsNullOrEmpty(EventID) || EventID[0] == '#')
                && AmountExpression != null && (!AmountExpression.IsConstant || AmountExpression.GetValue(null) > 0);
        }
    }

    protected override string GetDefaultID(Dictionary<string, object> dict)
    {
        return dict.Get<string, string, object>("eventID", null);
    }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context)
    {
        return GameServices.IsLoggedIn() && base.EvaluateAction(game, context);
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context)
    {
        double count = AmountExpression.GetValue(context);
        // The amount is truncated to int, so 2.7 adds 2.
        saveGame.Quests.IncrementEvent(EventID, (int)count);
    }

}
