namespace Assimp
{
    /// <summary>
    /// Defines how the Vertices in a mesh are processed when blending between different anim-mesh keyframes.
    /// </summary>
    public enum MeshMorphingMethod
    {
        /// <summary>
        /// This value is not used.
        /// </summary>
        None = 0,

        /// <summary>
        /// Interpolation between morph vertices.
        /// </summary>
        VertexBlend = 1,

        /// <summary>
        /// Normalized morphing between different targets.
        /// </summary>
        MorphNormalized = 2,

        /// <summary>
        /// Relative morphing between different targets.
        /// </summary>
        MorphRelative = 3
    }
}
