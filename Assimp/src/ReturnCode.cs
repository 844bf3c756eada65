namespace Assimp
{
    /// <summary>
    /// A code indicating success or failure of the call.
    /// </summary>
    public enum ReturnCode : int
    {
        /// <summary>
        /// Success is 0 and failures are negative. -0x2 has no member here, so an equality test
        /// against Failure does not catch every negative code.
        /// </summary>
        Success = 0x0,
        Failure = -0x1,
        OutOfMemory = -0x3
    }
}
