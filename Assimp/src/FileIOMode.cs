namespace Assimp
{
    /// <summary>
    /// File I/O modes.
    /// </summary>
    public enum FileIOMode
    {
        /// <summary>
        /// Plain sequential values, not flags, so combining them has no meaning.
        /// </summary>
        Write = 0,
        WriteBinary = 1,
        WriteText = 2,
        Read = 3,
        ReadBinary = 4,
        ReadText = 5
    }
}
