/// <summary>
/// Clothing slots; Back is value 0 and the default.
/// </summary>
public enum ClothingItemSlotType
{
	Back,
	Hair,
	Head,
	Helmet,
	Torso
}
