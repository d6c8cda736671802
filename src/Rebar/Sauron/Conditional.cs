using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The condition under which a content item is available: an expression under "conditional",
	/// read as true or false against the game's variables. No expression means always.
	/// </summary>
	public class Conditional
	{
		private const string Key = "conditional";

		private readonly string expression;

		public Conditional(JSONObject obj)
		{
			expression = obj.OptString(Key);
		}

		/// <summary>
		/// An expression that does not parse counts as false.
		/// </summary>
		public bool Evaluate()
		{
			if (string.IsNullOrEmpty(expression))
			{
				return true;
			}
			bool constant;
			EvaluatorFunc<bool> function = ExpressionParser.ParseInfixToFunction<bool>(expression, out constant, true);
			return function != null && function(EvaluatorVariables.Instance);
		}

		public JSONObject ToJSON(JSONObject obj)
		{
			if (expression != null)
			{
				obj[Key] = expression;
			}
			return obj;
		}
	}
}
