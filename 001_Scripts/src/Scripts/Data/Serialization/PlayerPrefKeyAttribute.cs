using System;

/// <summary>
/// Marks a PlayerPrefs key with the type of value stored under it and whether it is exported.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class PlayerPrefKeyAttribute : Attribute
{
    public PlayerPrefKeyAttribute(PlayerPrefKeyType type, bool shouldExport = true)
    {
        Type = type;
        ShouldExport = shouldExport;
    }

    /// <summary>
    /// The type of value stored under the key.
    /// </summary>
    public PlayerPrefKeyType Type { get; private set; }

    /// <summary>
    /// Whether the key is exported with the player's data.
    /// </summary>
    public bool ShouldExport { get; private set; }
}
