/// <summary>
/// Kinds of fish item: a fish, a bowl or a tank.
/// </summary>
public enum FishItemType
{
	Fish,
	Bowl,
	Tank
}
