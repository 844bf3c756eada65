using System;

namespace Assimp
{
    /// <summary>
    /// Flags for the "predefined" log streams used in the C-API.
    /// </summary>
    [Flags]
    public enum DefaultLogStream
    {
        /// <summary>
        /// Stream the log to a file.
        /// </summary>
        File = 0x1,

        /// <summary>
        /// Stream the log to std::cout.
        /// </summary>
        StdOut = 0x2,

        /// <summary>
        /// Stream the log to std::cerr.
        /// </summary>
        StdErr = 0x4,

        /// <summary>
        /// MSVC only, stream the log to the common IDE debugger (i.e. MSVC, Eclipse).
        /// </summary>
        Debugger = 0x8
    }
}
