using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using Rebar.Saving;
using UnityEngine;

/// <summary>
/// Class to contain extra information about a particular prize group in the Team Play event.
/// </summary>
public class TeamPlayPrizeGroup
{
	/// <summary>
	/// Parsed from RawCondition on first access to Condition and cached here; never set anywhere
	/// else.
	/// </summary>
	private IEvaluatorExpression<double> condition;

	readonly Dictionary<string, object> ViewConfigurations;

	public TeamPlayPrizeGroup(Dictionary<string, object> dictionary)
	{
		Display = dictionary.Get("placeDisplay", string.Empty);
		// A missing "expression" falls back to "0" so that Condition always has text to parse.
		RawCondition = dictionary.Get("expression", "0");
		Prizes = AwardDataParser.Instance.ConstructFromDictionary(dictionary.GetChildDictionary("prizes"), null);
		ViewConfigurations = dictionary.GetChildDictionary("viewConfiguration");
	}

	/// <summary>
	/// Gets a string that can be parsed into a localized string for display.
	/// </summary>
	public string Display
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets the raw string of the expression that denotes when the group gets awards.
	/// </summary>
	public string RawCondition
	{
		get;
		private set;
	}

	/// <summary>
	/// Gets a condition that can be invoked to evaluate whether or not the group is awarded.
	/// </summary>
	public IEvaluatorExpression<double> Condition
	{
		get
		{
			if (this.condition == null)
			{
				// RawCondition is set only in the constructor, so the cached expression cannot go
				// stale. A null parse result is not cached, and parsing is retried on each access.
				this.condition = ExpressionParser.ParseInfixToExpression<double>(this.RawCondition, false);
			}

			return this.condition;
		}
	}

	/// <summary>
	/// Gets an award that is given to the user in this group.
	/// </summary>
	public AwardData Prizes
	{
		get;
		private set;
	}

	public Dictionary<string, object> GetViewConfiguration(string viewName)
	{
		return this.ViewConfigurations.GetChildDictionary(viewName);
	}
}
