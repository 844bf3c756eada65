namespace Assimp
{
    /// <summary>
    /// Result of a P3D call.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        InvalidInput = 1,
        UnknownError = 2,
    }
}
