namespace Assimp
{
    /// <summary>
    /// A custom marshaler that can convert custom types to adhere to marshaling standards.
    /// </summary>
    public interface INativeCustomMarshaler
    {
        /// <summary>
        /// Gets the size of the native data structure.
        /// </summary>
        int NativeDataSize { get; }

        /// <summary>
        /// Marshals the data from managed to native format.
        /// </summary>
        /// <param name="managedObj">The managed object.</param>
        /// <param name="nativeData">The native data structure.</param>
        void MarshalManagedToNative(object managedObj, nint nativeData);

        /// <summary>
        /// Marshals the data from native to managed format.
        /// </summary>
        /// <param name="nativeData">The native data structure.</param>
        /// <returns>The managed respresentation of the native data.</returns>
        object MarshalNativeToManaged(nint nativeData);
    }
}
