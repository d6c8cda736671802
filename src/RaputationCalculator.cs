using UnityEngine;

/// <summary>
/// The level curve and the level names. A new player is level 0 until the tutorial challenge's
/// award; level 1 starts at 10 raputation, and from level 2 on level L starts at 50·L·(L−1)
/// (2 at 100, 3 at 300, 4 at 600).
/// Every five levels bring a new title, and the rank counts up within it.
/// </summary>
public static class RaputationCalculator
{
	const int LevelStep = 50;
	const int FirstLevelRaputation = 10;
	const int LevelsPerTitle = 5;

	static readonly string[] Titles = { "Novice", "Amateur", "Angler", "Sportsman", "Pro", "Master", "Legend" };
	static readonly string[] Ranks = { "Bronze", "Silver", "Gold", "Platinum", "Diamond" };

	/// <summary>
	/// Levels below 1 need nothing.
	/// </summary>
	public static int TotalRaputationForLevel(int level)
	{
		return level < 1 ? 0 : level == 1 ? FirstLevelRaputation : LevelStep * level * (level - 1);
	}

	public static int LevelForRaputation(int raputation)
	{
		if (raputation < FirstLevelRaputation)
		{
			return 0;
		}
		int level = 1;
		while (LevelStep * (long)(level + 1) * level <= raputation)
		{
			level++;
		}
		return level;
	}

	/// <summary>
	/// How far the raputation is through its level, 0 at the level's start and short of 1 at its
	/// end.
	/// </summary>
	public static float CurrentLevelProgressForExperience(int raputation)
	{
		int level = LevelForRaputation(raputation);
		int start = TotalRaputationForLevel(level);
		return (float)(raputation - start) / (TotalRaputationForLevel(level + 1) - start);
	}

	/// <summary>
	/// Past the last title, players keep it.
	/// </summary>
	public static string TitleForLevel(int level)
	{
		return Titles[Mathf.Clamp((level - 1) / LevelsPerTitle, 0, Titles.Length - 1)];
	}

	public static string RankForLevel(int level)
	{
		return Ranks[Mathf.Clamp(level - 1, 0, int.MaxValue) % LevelsPerTitle];
	}
}
