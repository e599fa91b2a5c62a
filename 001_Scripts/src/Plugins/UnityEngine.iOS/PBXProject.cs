/*
 * Declares an enum of source-tree kinds and two bit-flag option sets; System supplies the
 * Serializable and Flags attributes.
 */
using System;

namespace UnityEditor.iOS.Xcode2
{
    public enum PBXSourceTree
    {
        Absolute,
        Source,
        Group,
        Build,
        Developer,
        Sdk,
    }

    /// <summary>
    /// Each option owns one bit, so options combine with |. For example, AudioAirplayPiP |
    /// BackgroundFetch is 1 + 128 = 129, and None (0) means no bit is set.
    /// </summary>
    [Serializable]
    [Flags]
    public enum BackgroundModesOptions
    {
        None = 0,
        AudioAirplayPiP = 1 << 0,
        LocationUpdates = 1 << 1,
        VoiceOverIP = 1 << 2,
        NewsstandDownloads = 1 << 3,
        ExternalAccessoryCommunication = 1 << 4,  // UIBackgroundModes External accessory communication
        UsesBluetoothLEAccessory = 1 << 5,        // UIBackgroundModes Uses Bluetooth LE Accessory
        ActsAsABluetoothLEAccessory = 1 << 6,     // UIBackgroundModes Acts as a Bluetooth LE accessory
        BackgroundFetch = 1 << 7,
        RemoteNotifications = 1 << 8,
    }

    [Serializable]
    [Flags]
    public enum MapsOptions
    {
        /// <summary>
        /// Taxi | Car gives 512 + 8 = 520; Other uses bit 11, the highest.
        /// </summary>
        None = 0,
        Airplane = 1 << 0,
        Bike = 1 << 1,
        Bus = 1 << 2,
        Car = 1 << 3,
        Ferry = 1 << 4,
        Pedestrian = 1 << 5,
        RideSharing = 1 << 6,
        StreetCar = 1 << 7,
        Subway = 1 << 8,
        Taxi = 1 << 9,
        Train = 1 << 10,
        Other = 1 << 11,
    }
};
