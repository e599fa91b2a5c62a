using System;

/// <summary>
/// A date picker that can have a date selected.
/// </summary>
public interface IDatePicker
{
    #region Properties

    /// <summary>
    /// The date currently selected.
    /// </summary>
    DateTime date { get; set; }

    #endregion
}
