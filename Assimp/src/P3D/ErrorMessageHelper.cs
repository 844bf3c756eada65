/*
 * Maps a P3D error code to a fixed English message.
 */
namespace Assimp.P3D
{
    public static class ErrorMessageHelper
    {
        public static string GetErrorMessage(ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.OK:
                    return "Operation succeeded";
                case ErrorCode.InvalidInput:
                    return "Unable to pack empty data";
                case ErrorCode.UnknownError:
                    return "Unexpected error";
                // Any other code gets the same text as UnknownError.
                default:
                    return "Unexpected error";
            }
        }
    }
}
