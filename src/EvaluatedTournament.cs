/*
 * Defines a tournament scoring action that stores a score in fixed-point form and knows how to
 * format it for display. EvaluateAction first checks the Relevancy expression and then runs the
 * base expression; when that fires, ActivateAction scales the Score expression by 10^Decimals into
 * a long and hands it to the tournament game found in the context. ScoreFormatter undoes that
 * scaling for display according to "unitType".
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class EvaluatedTournament : EvaluatedAction
{
    public readonly IEvaluatorExpression<double> Score = null;
    public readonly IEvaluatorExpression<double> Relevancy = null;
    public readonly IEvaluatorExpression<double> FishOrder = null;
    private readonly int Decimals;
    public readonly System.Func<long, string> ScoreFormatter;

    public EvaluatedTournament(Dictionary<string, object> dict)
        : base(dict, 0)
    {
        // Parse expression

        string scoreString = dict.Get<string, string, object>("score", string.Empty);
        Score = ExpressionParser.ParseInfixToExpression<double>(scoreString, true);
        if (Score == null)
        {
            Debug.LogWarning("No score provided for tournament " + ID + ". Disabling");
            Enabled = false;
        }
        else if (Score.IsConstant)
        {
            Debug.LogWarning("Constant score for tournament " + ID + ". Disabling.");
            Enabled = false;
        }

        string relevancyString = dict.Get<string, string, object>("relevancy", "1");
        Relevancy = ExpressionParser.ParseInfixToExpression<double>(relevancyString, true);
        if (Relevancy == null)
        {
            // An unparsable relevancy falls back to the constant 1, and an unparsable sort order
            // to the constant 0.
            Relevancy = ExpressionParser.ParseInfixToExpression<double>("1", false);
        }

        string orderString = dict.Get<string, string, object>("sort", "0");
        FishOrder = ExpressionParser.ParseInfixToExpression<double>(orderString, true);
        if (FishOrder == null)
        {
            FishOrder = ExpressionParser.ParseInfixToExpression<double>("0", false);
        }

        // Decimals defaults to 3 and is clamped to the range 0 to 4.
        Decimals = Mathf.Clamp(dict.GetValueType<int>("decimals", 3), 0, 4);
        var unit = dict.Get<string, string, object>("unitType", "number");
        // The unit is matched in lower case, and unknown units use the "number" format.
        switch (unit.ToLower())
        {
            // The integer format shows the stored long without dividing by 10^Decimals.
            case "integer": ScoreFormatter = delegate (long score) { return score.ToString("N0"); }; break;
            case "weight": ScoreFormatter = delegate (long score) { return Units.GetWeightString(DecimalScore(score), (uint)Decimals, (uint)Decimals, true); }; break;
            case "length": ScoreFormatter = delegate (long score) { return Units.GetLengthString(DecimalScore(score), (uint)Decimals, (uint)Decimals, true); }; break;
            case "custom":
            {
                // The custom format string receives the rescaled float as argument {0}.
                var customFormat = dict.Get<string, string, object>("customFormat", "{0:N0} points");
                ScoreFormatter = delegate (long score) { return string.Format(customFormat, DecimalScore(score)); }; break;
            }
            case "number":
            default:
                // Example: with Decimals 3, a stored 12345 is shown as 12.345 with three decimal
                // places.
                ScoreFormatter = delegate (long score) { return DecimalScore(score).ToString("N" + Decimals); }; break;
        }
    }

    private float DecimalScore(long score)
    {
        // DecimalScore reverses the scaling done in ActivateAction: 12345 / 10^3 = 12.345,
        // returned as a float.
        return (float)(score / System.Math.Pow(10, Decimals));
    }

    protected override string GetDefaultID(Dictionary<string, object> dict) { return "tournament"; }

    /// <summary>
    /// This returns true whenever Relevancy is non-zero, even if the base expression did not fire.
    /// </summary>
    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context)
    {
        if (Enabled)
        {
            double relevancy = Relevancy.GetValue(context);
            if(relevancy.IsNonZero())
            {
                base.EvaluateAction(game, context);
                return true;
            }
        }
        return false;
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context)
    {
        // Example: a score of 1.2345 with Decimals 3 becomes 1234.5 and is truncated to 1234.
        long adjustedScore = (long)(Score.GetValue(context) * Mathf.Pow(10, Decimals));
        TournamentGame.TournamentGameFromContext(context).TournamentScoreAvailable(adjustedScore);
    }
}
