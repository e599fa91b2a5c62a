public enum WeatherState
{
    Sun,
    Rain
}
