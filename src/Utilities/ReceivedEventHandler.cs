namespace Evrinex.Utilities
{
    /// <summary>
    /// Handles one item received.
    /// </summary>
    internal delegate void ReceivedEventHandler<T>(T item);
}
