using System;

namespace Assimp
{
    /// <summary>
    /// Enumerates the types of geometric primitives supported by Assimp.
    /// </summary>
    [Flags]
    public enum PrimitiveType : uint
    {
        /// <summary>
        /// A point primitive.
        /// This is just a single vertex in the virtual world, <see cref="Face"/> contains just one index for such a primitive.
        /// </summary>
        Point = 0x1,

        /// <summary>
        /// A line primitive.
        /// This is a line defined through a start and an end position. <see cref="Face"/> 
        /// contains exactly two indices for such a primitive.
        /// </summary>
        Line = 0x2,

        /// <summary>
        /// A triangular primitive.
        /// This is a triangle consisting of three separate vertices. <see cref="Face"/> contains
        /// exactly three indices for such a primitive.
        /// </summary>
        Triangle = 0x4,

        /// <summary>
        /// A n-gon primitive.
        /// Ths is a polygon consisting of more than three separate vertices. <see cref="Face"/> can contain
        /// three to MaxValue indices for such a primitive.
        /// </summary>
        Polygon = 0x8,

        /// <summary>
        /// Marks primitives that are encoded as n-gons.
        /// </summary>
        NGONEncodingFlag = 0x10
    }
}
