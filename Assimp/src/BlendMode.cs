namespace Assimp
{
    /// <summary>
    /// Defines the alpha-blend-mode of a material.
    /// </summary>
    public enum BlendMode
    {
        /// <summary>
        /// Normal alpha blending where alpha controls opacity.
        /// </summary>
        Default = 0x0,

        /// <summary>
        /// Adds alpha to the background.
        /// </summary>
        Additive = 0x1
    }
}
