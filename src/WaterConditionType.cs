/// <summary>
/// The water's clarity, rolled from the weather (WeatherTypeAdditions.WaterCondition).
/// </summary>
public enum WaterConditionType
{
	Clear = 0,
	Stained,
	Muddy,
}
