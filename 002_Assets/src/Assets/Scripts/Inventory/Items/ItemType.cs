/// <summary>
/// Item categories; Unknown is value 0, so default means unset.
/// </summary>
public enum ItemType
{
	Unknown,
	Clothing,
	Bath,
	SnuffyToy,
	Fish,
	Toy,
	Edible,
	Seed
}
