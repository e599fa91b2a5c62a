namespace HTTP
{
    /// <summary>
    /// The progress of a request.
    /// </summary>
    public enum RequestState
    {
        /// <summary>
        /// Declared in order of progress, so Done has the highest value.
        /// </summary>
        Waiting,
        Reading,
        Done
    }
}
