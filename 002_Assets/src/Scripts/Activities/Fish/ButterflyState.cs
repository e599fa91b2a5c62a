/// <summary>
/// Three states, numbered by declaration order: Idle 0, Flight 1, Stopped 2.
/// </summary>
public enum ButterflyState
{
	Idle,
	Flight,
	Stopped
}
