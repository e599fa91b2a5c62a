/// <summary>
/// A view that the character can carry in his hands.
/// </summary>
public interface ICarriableView
{
    /// <summary>
    /// Whether the character must not take the view in his hands when it is dropped on him.
    /// </summary>
    bool PreventFromCarrying { get; }

    /// <summary>
    /// Called when a holder takes the view.
    /// </summary>
    void Carried();

    /// <summary>
    /// Called when a holder lets the view go.
    /// </summary>
    void Dropped();
}
