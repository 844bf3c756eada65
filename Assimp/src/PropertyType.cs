namespace Assimp
{
    /// <summary>
    /// Enumerates all the property types currently implemented.
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// Values start at 1, so a zeroed field matches no defined type.
        /// </summary>
        Float = 0x1,
        Double = 0x2,
        String = 0x3,
        Integer = 0x4,
        Buffer = 0x5
    }
}
