using System;

namespace Assimp.P3D
{
    /// <summary>
    /// The P3D face. This is used to specify a single face within the model.
    /// </summary>
    public class Face
    {
        /// <summary>
        /// Native face handle. This class never frees it and never checks it for zero; every call
        /// passes it straight to the native library.
        /// </summary>
        private IntPtr m_facePointer;

        public Face(nint facePointer)
        {
            m_facePointer = facePointer;
        }

        /// <summary>
        /// Returns a raw native pointer, not a managed object.
        /// </summary>
        public nint GetUVSet()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetUVSet(m_facePointer);
        }

        /// <summary>
        /// Gets the number of uv's.
        /// </summary>
        /// <returns>The number uv.</returns>
        public int GetUVCount()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetUVCount(m_facePointer);
        }

        /// <summary>
        /// Gets the uv.
        /// </summary>
        /// <returns>The uv.</returns>
        /// <param name="vertexIndex">Vertex index.</param>
        /// <param name="uvIndex">Uv index.</param>
        public nint GetUV(int vertexIndex, int uvIndex)
        {
            // Neither index is range-checked here; both go to the native call as given.
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetUV(m_facePointer, vertexIndex, uvIndex);
        }

        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <returns>The texture.</returns>
        public string GetTexture()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetTexture(m_facePointer);
        }

        /// <summary>
        /// Gets the material.
        /// </summary>
        /// <returns>The material.</returns>
        public string GetMaterial()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetMaterial(m_facePointer);
        }

        /// <summary>
        /// Gets the number of vertices in this face. It should be a max of 3.
        /// </summary>
        /// <returns>The point count.</returns>
        public int GetPointCount()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetPointCount(m_facePointer);
        }

        /// <summary>
        /// Gets the point index.
        /// </summary>
        /// <returns>The point index.</returns>
        /// <param name="index">Index.</param>
        public int GetPointIndex(int index)
        {
            // The index is passed on unchecked.
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetPointIndex(m_facePointer, index);
        }

        /// <summary>
        /// Gets the point position.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="xyz">The position.</param>
        public void GetPointPosition(int index, ref Vector3D xyz)
        {
            // The position comes back through xyz, so pass an existing Vector3D to be overwritten.
            Unmanaged.AssimpLibrary.Instance.P3D_Face_GetPointPosition(m_facePointer, index, ref xyz);
        }

        /// <summary>
        /// Gets the mass assigned to the point at the given index.
        /// </summary>
        /// <returns>The mass.</returns>
        /// <param name="index">Index.</param>
        public double GetPointMass(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Face_GetPointMass(m_facePointer, index);
        }
    }
}
