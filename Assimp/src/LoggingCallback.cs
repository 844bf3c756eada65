namespace Assimp
{
    /// <summary>
    /// Represents a delegate used for general logging.
    /// </summary>
    /// <param name="msg">The message.</param>
    /// <param name="userData">User data.</param>
    public delegate void LoggingCallback(string msg, string userData);
}
