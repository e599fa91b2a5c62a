namespace PriveTec
{
    /// <summary>
    /// Allow a class to be automatically updated on a given time step, where an instance could be shared between multiple children.
    /// </summary>
    public interface IUpdatable
    {
        /// <summary>
        /// Called to update the class on every frame that the parent is in view and this is enabled.
        /// </summary>
        void Update();
    }
}
