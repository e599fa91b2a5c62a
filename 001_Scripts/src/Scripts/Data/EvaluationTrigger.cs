/// <summary>
/// When during the day an evaluation takes place.
/// </summary>
public enum EvaluationTrigger
{
    StartDay,
    EndDay,
    None,
    /// <summary>
    /// These are aliases with the same values as StartDay and EndDay, not separate triggers.
    /// </summary>
    Completion = StartDay,
    Sleeping = EndDay
}
