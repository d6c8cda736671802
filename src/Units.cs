/*
 * Converts weights given in pounds and lengths given in inches to the player's chosen unit system.
 * The formatting methods print them with a fixed number of decimals and an optional unit suffix.
 */
using UnityEngine;

public static class Units
{
	public static bool Imperial
	{
		get
		{
			// Fail to imperial in case the save game is not created yet
			return AldedexSaveManager.Instance == null || AldedexSaveManager.Instance.CurrentSaveGame.PreferencesData.ImperialUnits;
		}
	}

	public static string GetWeightString(float pounds, uint lbDecimals = 2, uint kgDecimals = 2, bool includeUnit = true)
	{
		bool imperial = Imperial;
		float weight = imperial ? pounds : PoundsToKG(pounds);
		uint decimals = imperial ? lbDecimals : kgDecimals;
		// For example, 2.5 lbs in metric is 1.13398 kg, which F2 formats as 1.13 kg.
		return weight.ToString("F" + decimals) + (!includeUnit ? string.Empty : (imperial ? " lbs" : " kg"));
	}

	public static string GetLengthString(float inches, uint inchDecimals = 1, uint cmDecimals = 0, bool includeUnit = true)
	{
		bool imperial = Imperial;
		float length = imperial ? inches : InchesToCM(inches);
		uint decimals = imperial ? inchDecimals : cmDecimals;
		// With the defaults, 10 inches shows as 10.0 in; in metric it is 25.4 cm, which F0 rounds
		// to 25 cm.
		return length.ToString("F" + decimals) + (!includeUnit ? string.Empty : (imperial ? " in" : " cm"));
	}

	public static float GetWeight(float pounds)
	{
		return Imperial ? pounds : PoundsToKG(pounds);
	}

	public static float GetLength(float inches)
	{
		return Imperial ? inches : InchesToCM(inches);
	}

	public static float PoundsToKG(float pounds)
	{
		return pounds * 0.453592f;
	}

	public static float InchesToCM(float inches)
	{
		return inches * 2.54f;
	}
}
