using System;

namespace Assimp
{
    /// <summary>
    /// A delegate used by custom marshalers to free native resources of a marshaled object.
    /// </summary>
    /// <param name="nativeValue">Pointer to a native object.</param>
    /// <param name="freeNative">True to free the native object, false to only free its managed value.</param>
    public delegate void FreeNativeDelegate(IntPtr nativeValue, bool freeNative);
}
