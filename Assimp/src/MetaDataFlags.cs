using System;

namespace Assimp
{
    /// <summary>
    /// A set of defined meta data keys.
    /// </summary>
    [Flags]
    public enum MetaDataFlags : uint
    {
        /// <summary>
        /// No flag set.
        /// </summary>
        AI_None = 0,

        /// <summary>
        /// The meta data key for an animated metadata set. (<code>uint32</code>).
        /// </summary>
        FBX_Animated = 4,

        /// <summary>
        /// Corresponds to AI_METADATA_FBX_COMPONENTS_USE_TRS_UID. The FBX reader stores here the UID to use when writing a connection 'OP <UID_object> <UID_property_parent>
        /// </summary>
        FBX_UserDefined = 0x10,
    }
}
