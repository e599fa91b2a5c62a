/*
 * Names each PlayerPrefs key in use as a string constant and tags it with a PlayerPrefKey
 * attribute that records the value type stored there. Fifteen of the nineteen keys also pass
 * shouldExport: false. MusicVolume, UnlockCache, Inventory and Tutorial leave that argument at the
 * attribute's default.
 */
using System.CodeDom;

/// <summary>
/// Identifies what type of value is expected where the player pref key is used.
/// </summary>
public enum PlayerPrefKeyType
{
    Int32,
    String,
    Boolean,
    Single
}

/// <summary>
/// All the available and used save keys for PlayerPrefs.
/// Typically should not use strings unless using this class.
/// </summary>
public static class PlayerPrefKeys
{
    /// <summary>
    /// Saved data lives under the string value, not the constant's name. A constant may be renamed
    /// freely, but editing its string orphans whatever was already stored under the old key.
    /// </summary>
    [PlayerPrefKey(PlayerPrefKeyType.Boolean, shouldExport: false)]
    public const string DebugTutorialEnabled = "(DBG) Tutorial Enabled";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string FirstInstallSetup = "FirstInstallSetup";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string DayZeroUnlocks = "DayZeroUnlocks";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string DayOneUnlocks = "DayOneUnlocks";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string DayTwoUnlocks = "DayTwoUnlocks";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string DayThreeUnlocks = "DayThreeUnlocks";
    /// <summary>
    /// The stored key is "VolumeMusic", the reverse of the constant name, so search saved data by
    /// the string.
    /// </summary>
    [PlayerPrefKey(PlayerPrefKeyType.Single)]
    public const string MusicVolume = "VolumeMusic";
    /// <summary>
    /// DaysElapsed and the three counts after it are Int32 keys, so they hold whole numbers only.
    /// </summary>
    [PlayerPrefKey(PlayerPrefKeyType.Int32, shouldExport: false)]
    public const string DaysElapsed = "DaysElapsed";
    [PlayerPrefKey(PlayerPrefKeyType.Int32, shouldExport: false)]
    public const string SnuffyPlayCount = "SnuffyPlayCount";
    [PlayerPrefKey(PlayerPrefKeyType.Int32, shouldExport: false)]
    public const string FishFeedCount = "FishFeedCount";
    [PlayerPrefKey(PlayerPrefKeyType.Int32, shouldExport: false)]
    public const string CaptureCount = "CaptureCount";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string InventoryIngredients = "InventoryIngredients";
    /// <summary>
    /// As with Tutorial ("TutorialFlags"), this constant's name and its stored key differ.
    /// </summary>
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string CurrentLocaleSettings = "CurrentLocale";
    [PlayerPrefKey(PlayerPrefKeyType.String, shouldExport: false)]
    public const string Scooter = "Scooter";
    [PlayerPrefKey(PlayerPrefKeyType.String)]
    public const string UnlockCache = "UnlockCache";
    [PlayerPrefKey(PlayerPrefKeyType.String)]
    public const string Inventory = "Inventory";
    [PlayerPrefKey(PlayerPrefKeyType.String)]
    public const string Tutorial = "TutorialFlags";
    [PlayerPrefKey(PlayerPrefKeyType.Boolean, shouldExport: false)]
    public const string VersionUpdate_1_2_InfoDisplayed = "VersionUpdate_1_2_InfoDisplayed";
    [PlayerPrefKey(PlayerPrefKeyType.Boolean, shouldExport: false)]
    public const string UnlockCoreContent = "ahs87h78h8aw73hihh30r3j3";
}
