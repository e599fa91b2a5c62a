/// <summary>
/// Values of the character animator's "State" parameter.
/// </summary>
public static class CharacterStates
{
	public const int Idle = 2;
}
