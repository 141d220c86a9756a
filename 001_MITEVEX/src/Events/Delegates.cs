namespace MITEVEX.Events
{
    /// <summary>
    /// Contains event delegate
    /// </summary>
    public static class Delegates
    {
        /// <summary>
        /// Represents the method that handles the custom boolean event.
        /// </summary>
        /// <param name="args">Event data.</param>
        public delegate void BooleanEventHandler(BooleanEventArgs args);
    }
}
