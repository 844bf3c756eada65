namespace Assimp
{
    /// <summary>
    /// Options passed to the NativeCompileOptions() function.
    /// </summary>
    public enum CompileFlags
    {
        /// <summary>
        /// Shared Visual Studio runtime library.
        /// </summary>
        Shared = 0x1,

        /// <summary>
        /// STLport was used, instead of STL.
        /// </summary>
        STLport = 0x2,

        /// <summary>
        /// Debug build.
        /// </summary>
        Debug = 0x4,

        /// <summary>
        /// Do not use Boost library.
        /// </summary>
        NoBoost = 0x8,

        /// <summary>
        /// Not multithreaded.
        /// </summary>
        SingleThreaded = 0x10
    }
}
