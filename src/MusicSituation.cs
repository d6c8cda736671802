/// <summary>
/// What the music should fit. Previous keeps whatever is playing.
/// </summary>
public enum MusicSituation
{
	None,
	Previous,
	MainMenu,
	WorldMap,
	LakeMap,
	Fishing,
	NormalFish,
	LuckyFish,
	LegendaryFish,
	LevelUp,
}
