namespace Assimp
{
    /// <summary>
    /// Defines how an animation channel behaves outside the defined time range.
    /// </summary>
    public enum AnimationBehaviour
    {
        /// <summary>
        /// The value from the default node transformation is used.
        /// </summary>
        Default = 0x0,

        /// <summary>
        /// The nearest key value is used without interpolation.
        /// </summary>
        Constant = 0x1,

        /// <summary>
        /// The value of the nearest two in the animation are linearly extrapolated.
        /// </summary>
        Linear = 0x2,

        /// <summary>
        /// The animation is repeated.
        /// </summary>
        Repeat = 0x3
    }
}
