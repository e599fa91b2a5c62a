using System;

/// <summary>
/// A time picker that can have a time selected.
/// </summary>
public interface ITimePicker
{
    #region Properties

    /// <summary>
    /// The time currently selected.
    /// </summary>
    TimeSpan time { get; set; }

    #endregion
}
