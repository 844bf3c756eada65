namespace Assimp
{
    /// <summary>
    /// Enumerates all supported types of light sources.
    /// </summary>
    public enum LightSourceType
    {
        /// <summary>
        /// Undefined light source.
        /// </summary>
        Undefined = 0x0,

        /// <summary>
        /// A directional light source that has only orientation (e.g. parallel rays).
        /// </summary>
        Directional = 0x1,

        /// <summary>
        /// A point light source that has only a position (e.g. like a lamp in a disco).
        /// </summary>
        Point = 0x2,

        /// <summary>
        /// A spot light source that has umbra (angle inner cone) and penumbra (angle outer cone).
        /// </summary>
        Spot = 0x3,

        /// <summary>
        /// The quake light source - has ambient light
        /// </summary>
        Ambient = 0x4,

        /// <summary>
        /// Values are sequential, not flags, and Area is the highest one defined.
        /// </summary>
        Area = 0x5
    }
}
