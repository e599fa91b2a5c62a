/// <summary>
/// Common string value keys for PlayerPrefs, so that we're not always hardcoding these.
/// </summary>
public static class PlayerPrefStringValues
{
    /// <summary>
    /// These are stored values, so changing a string breaks comparison with data already saved.
    /// </summary>
    public const string Complete = "Complete";
    public const string Unlocked = "Unlocked";
    public const string Locked = "Locked";
}
