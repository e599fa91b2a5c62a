/// <summary>
/// Values of the character animator's "State" parameter that draggables check.
/// </summary>
public enum State
{
	IS_CARRIED = 10
}
