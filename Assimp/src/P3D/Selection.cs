using System;

namespace Assimp.P3D
{
    /// <summary>
    /// Represents a named selection within a LOD Mesh.
    /// </summary>
    public class Selection
    {
        /// <summary>
        /// May be zero. Only GetName and GetNumberOfFaces check for that; the other members pass it
        /// to the native library as is.
        /// </summary>
        private IntPtr m_selectionPointer;

        public Selection(nint selectionPointer)
        {
            m_selectionPointer = selectionPointer;
        }

        /// <summary>
        /// Gets the name of this Named Selection.
        /// </summary>
        /// <returns>The name.</returns>
        public string GetName()
        {
            // A zero handle gives an empty name, which the name filters in Level then skip.
            return IntPtr.Zero == m_selectionPointer ? string.Empty : Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetName(m_selectionPointer);
        }

        /// <summary>
        /// Gets the number of faces that belongs to this Named Selection.
        /// </summary>
        /// <returns>The number of faces.</returns>
        public int GetNumberOfFaces()
        {
            // A zero handle gives int.MinValue, not 0, so it can be told apart from an empty
            // selection. A loop counting up to it runs no times.
            return IntPtr.Zero == m_selectionPointer ? int.MinValue : Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetNumberOfFaces(m_selectionPointer);
        }

        /// <summary>
        /// Face at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public nint GetFace(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetFaceFromIndex(m_selectionPointer, index);
        }

        /// <summary>
        /// Gets the number of points that belongs to this Named Selection.
        /// </summary>
        /// <returns>The number of points.</returns>
        public int GetNumberOfPoints()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetNumberOfPoints(m_selectionPointer);
        }

        public double GetPointWeight(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetPointWeight(m_selectionPointer, index);
        }

        public void GetPointPosition(int index, ref Vector3D xyz)
        {
            // The position comes back through xyz.
            Unmanaged.AssimpLibrary.Instance.P3D_NamedSelection_GetPointPosition(m_selectionPointer, index, ref xyz);
        }
    }
}
