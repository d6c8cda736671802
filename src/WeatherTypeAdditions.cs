using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Weather odds, the water condition that follows from the weather, and display text.
/// </summary>
public static class WeatherTypeAdditions
{
	/// <summary>
	/// A lake's relative weight for each weather, read from "weather" + name (weatherSunny, ...),
	/// used where the lake gives none.
	/// </summary>
	static readonly float[] DefaultProbabilities = { 0.55f, 0.25f, 0.15f, 0.05f };

	/// <summary>
	/// Per weather, the cumulative chance of each water condition in WaterConditionType order;
	/// the last condition takes the rest.
	/// </summary>
	static readonly float[][] WaterConditionCutoffs =
	{
		new[] { 0.7f, 0.95f },	// Sunny
		new[] { 0.5f, 0.9f },	// Cloudy
		new[] { 0.15f, 0.7f },	// Rain
		new[] { 0.05f, 0.3f },	// Storm
	};

	static readonly string[] ShortDescriptions = { "Sunny", "Cloudy", "Rainy", "Stormy" };

	static readonly string[][] LongDescriptions =
	{
		new[] { "Clear skies and sunshine", "Bright and sunny" },
		new[] { "Grey, overcast skies", "Clouds rolling over the lake" },
		new[] { "A steady rain", "Light showers on the water" },
		new[] { "Thunderstorms on the lake", "Wind and heavy rain" },
	};

	static readonly string[] WaterDescriptions = { "Clear water", "Stained water", "Muddy water" };

	public static float GetProbability(WeatherType weather, Dictionary<string, object> lakeDict)
	{
		return lakeDict.GetValueType("weather" + weather, DefaultProbabilities[(int)weather]);
	}

	/// <summary>
	/// roll01 is a uniform roll in 0..1; the first condition whose cutoff it does not pass wins,
	/// so 0 gives Clear and 0.5 gives Clear on a sunny day but Stained in rain.
	/// </summary>
	public static WaterConditionType WaterCondition(this WeatherType weather, float roll01)
	{
		float[] cutoffs = WaterConditionCutoffs[(int)weather];
		int index = 0;
		while (index < cutoffs.Length && roll01 > cutoffs[index])
		{
			index++;
		}
		return (WaterConditionType)index;
	}

	/// <summary>
	/// The long form picks one of the weather's phrases by seed.
	/// </summary>
	public static string Description(this WeatherType weather, int seed = 0, bool longForm = false)
	{
		if (!longForm)
		{
			return ShortDescriptions[(int)weather];
		}
		string[] phrases = LongDescriptions[(int)weather];
		return phrases[(seed & int.MaxValue) % phrases.Length];
	}

	public static string Description(this WaterConditionType waterCondition)
	{
		return WaterDescriptions[(int)waterCondition];
	}
}
