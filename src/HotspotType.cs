/// <summary>
/// Where a cast landed. None is 0, so a fresh CastResult is outside any hotspot.
/// </summary>
public enum HotspotType
{
	None = 0,
	Normal,
	Secret,
	SmartZone,
}
