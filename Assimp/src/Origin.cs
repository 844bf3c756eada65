namespace Assimp
{
    /// <summary>
    /// Plain values 0 to 2, not flags.
    /// </summary>
    public enum Origin
    {
        Set = 0, // beginning of file
        Current = 1,
        End = 2,     // end of file
    }
}
