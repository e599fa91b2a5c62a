/// <summary>
/// Lists weather conditions: Sun, Rain, or None for neither.
/// </summary>
public enum WeatherState
{
    Sun,
    Rain,
    None
}
