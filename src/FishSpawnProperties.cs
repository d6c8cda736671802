/// <summary>
/// One fish FishPopulator puts in the water, and the lure it carries as a prize (or null).
/// </summary>
public class FishSpawnProperties
{
	public FishEntry Fish;
	public Lure AwardedLure;
}
