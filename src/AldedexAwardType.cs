/// <summary>
/// The game's own award entry kinds, stored under "AldedexType" in saved award dictionaries, so
/// the values must not change.
/// </summary>
public enum AldedexAwardType
{
	Raputation = 0,
	TournamentPoints = 1,
	Durability = 2,
	LakeLocation = 3,
}
