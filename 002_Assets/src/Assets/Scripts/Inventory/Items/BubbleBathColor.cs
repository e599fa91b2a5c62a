/// <summary>
/// Bubble bath colours; White is value 0 and the default.
/// </summary>
public enum BubbleBathColor
{
	White,
	Red,
	Green
}
