/*
 * Maps award IDs to configuration paths and reads each award's basic, premium and reputation
 * amounts from the shared TackleBox configuration, evaluated against a variable context.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;

public static class AwardIDAdditions
{
	public static AwardData GetAwardData(this AwardID id, SaveGame saveGame = null)
	{
		EvaluatorVariables context = new EvaluatorVariables();
		if (saveGame != null)
		{
			saveGame.AddToContext(context);
		}
		// The pct variable is set after the save game adds its values, so this value wins if both
		// set it.
		context["pct"] = 1.0;

		AwardData data = new AwardData();
		id.GetAwardData(context, ref data);
		
		return data;
	}

	public static void GetAwardData(this AwardID id, EvaluatorVariables context, ref AwardData data)
	{
		string path = id.TackleBoxPath();
		// Callers may pass null data; a new object is created and handed back through the ref.
		if (data == null)
			data = new AwardData();
		
		// IDs without a path leave data untouched.
		if (!string.IsNullOrEmpty(path))
		{
			TackleBox t = TackleBox.Instance;
			
			data.AddBasicCurrency(t.GetIntValue(path + ".Basic", context));
			data.AddPremiumCurrency(t.GetIntValue(path + ".Premium", context));
			data.AddRaputation(t.GetIntValue(path + ".Reputation", context));
		}
	}

	public static string TackleBoxPath(this AwardID id)
	{
		switch (id)
		{
			case AwardID.GreatCatch:
				return "Awards.GreatCatch";
			case AwardID.LevelUp:
				return "Awards.LevelUp";
			case AwardID.DailyCatchMedium:
				return "Awards.DailyCatch.Medium";
			case AwardID.DailyCatchLarge:
				return "Awards.DailyCatch.Large";
			case AwardID.DailyCatchMonster:
				return "Awards.DailyCatch.Monster";
			case AwardID.DailyCatchLegendary:
				return "Awards.DailyCatch.Legendary";
			default:
				return null;
		}
	}
}
