/// <summary>
/// The day's weather at a lake. Sunny must stay 0 (the fallback) and the values must run 0..n-1
/// without gaps: Lake indexes its cumulative weather table by (int)weather.
/// </summary>
public enum WeatherType
{
	Sunny = 0,
	Cloudy,
	Rain,
	Storm,
}
