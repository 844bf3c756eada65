using System;

namespace Assimp
{
    /// <summary>
    /// Each value is a separate bit, so an importer can report several at once; for example,
    /// SupportsText | SupportsBinary is 0x3.
    /// </summary>
    [Flags]
    public enum ImporterFeatureFlags
    {
        /// <summary>
        /// Indicates that there is a text encoded version of the
        /// file format.
        /// </summary>
        SupportsText = 0x1,

        /// <summary>
        /// Indicates that there is a binary encoded version of the
        /// file format.
        /// </summary>
        SupportsBinary = 0x2,

        /// <summary>
        /// Indicates that there is a compressed encoded version of
        /// the file format.
        /// </summary>
        SupportsCompressed = 0x4,

        /// <summary>
        /// Indicates that the importer responsible for this file has
        /// some issues.
        /// </summary>
        LimitedSupport = 0x8,

        /// <summary>
        /// Indicates that the importer responsible for this file is 
        /// still in an experimental state.
        /// </summary>
        Experimental = 0x10
    }
}
