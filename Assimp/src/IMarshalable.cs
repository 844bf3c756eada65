namespace Assimp
{
    /// <summary>
    /// An interface for a serializable managed object that can be converted to and from its native memory counterpart.
    /// The native struct should be a direct one-to-one mapping of all fields in its managed counterpart (including
    /// padding).
    /// </summary>
    /// <typeparam name="Managed">The type of the managed object. This is the type that implements the interface.</typeparam>
    /// <typeparam name="Native">The native struct type that is a one-to-one mapping of all serializable fields in
    /// <see cref="Managed"/>.
    /// </typeparam>
    public interface IMarshalable<Managed, Native>
        where Managed : class, new()
        where Native : struct
    {
        /// <summary>
        /// Gets whether the native struct <see cref="Native"/> is a blittable type or not.
        /// </summary>
        bool IsNativeBlittable { get; }

        /// <summary>
        /// Converts the managed object to its native representation.
        /// </summary>
        /// <param name="thisPtr">Pointer to this memory (required for blittable only).</param>
        /// <param name="nativeValue">The output native struct value.</param>
        void ToNative(nint thisPtr, out Native nativeValue);

        /// <summary>
        /// Converts the native struct object to its managed object representation.
        /// </summary>
        /// <param name="nativeValue">The native object.</param>
        /// <param name="pointer">The pointer where the native struct lives (required for non-blittable types only).</param>
        void FromNative(in Native nativeValue, nint pointer = default);
    }
}
