using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Assimp.P3D
{
    /// <summary>
    /// Owns one native model handle, set by Load and freed by Release. The field keeps its value
    /// after Release, so Release must be the last call on an instance.
    /// </summary>
    public sealed class Model
    {
        private nint m_modelPointer;

        /// <summary>
        /// Each read rebuilds and re-sorts the level list, creating new Level objects and making
        /// fresh native calls.
        /// </summary>
        public IEnumerable<Level> Levels
        {
            get
            {
                return GetLevels();
            }
        }

        /// <summary>
        /// Loads a P3D model from the given file.
        /// </summary>
        /// <returns>The error code if an error occurred.</returns>
        /// <param name="fileName">The file to load.</param>
        public ErrorCode Load(string fileName)
        {
            // Starts as UnknownError, so Load reports failure unless the native call writes
            // another code.
            ErrorCode error = ErrorCode.UnknownError;
            // An earlier handle is released before it is replaced.
            if (m_modelPointer != 0) { Release(); }
            m_modelPointer = Unmanaged.AssimpLibrary.Instance.P3D_Model_Load(fileName, ref error);
            return error;
        }

        /// <summary>
        /// Saves a P3D model to the specified path.
        /// </summary>
        /// <returns>The error code if an error occurred.</returns>
        /// <param name="fileName">The file to save as.</param>
        public ErrorCode Save(string fileName)
        {
            // Save reports UnknownError unless the native call writes another code.
            ErrorCode error = ErrorCode.UnknownError;
            Unmanaged.AssimpLibrary.Instance.P3D_Model_Save(fileName, m_modelPointer, ref error);
            return error;
        }

        public void Release()
        {
            Unmanaged.AssimpLibrary.Instance.P3D_Model_Release(m_modelPointer);
        }

        public int GetNumberOfLevels()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetNumberOfLevels(m_modelPointer);
        }

        /// <summary>
        /// Gets the resolution of the level.
        /// </summary>
        /// <returns>The resolution.</returns>
        /// <param name="level">Level.</param>
        public float GetResolution(int level)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetResolutionFromLevel(m_modelPointer, level);
        }

        /// <summary>
        /// Gets the name. Only valid for non-proxy LODs.
        /// </summary>
        /// <returns>The name.</returns>
        public string GetName(int level)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetNameFromLevel(m_modelPointer, level);
        }

        /// <summary>
        /// Gets the LoD Mesh given the resolution.
        /// </summary>
        /// <returns>The level.</returns>
        /// <param name="resolution">Resolution.</param>
        public nint GetLevel(float resolution)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetLODMeshFromResolution(m_modelPointer, resolution);
        }

        /// <summary>
        /// Gets the LoD Mesh given the level.
        /// </summary>
        /// <returns>The level.</returns>
        /// <param name="level">Level.</param>
        public nint GetLevel(int level)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetLODMeshFromLevel(m_modelPointer, level);
        }

        /// <summary>
        /// Gets all of the levels for this model, ordered by resolution.
        /// </summary>
        /// <returns>An enumerable collection of levels</returns>
        public IEnumerable<Level> GetLevels()
        {
            var list = new List<Level>();
            for (int i = 0; i < GetNumberOfLevels(); i++)
            {
                // Passes i, the native index, so name and resolution still resolve correctly after
                // the sort below.
                list.Add(new Level(m_modelPointer, GetLevel(i), i));
            }

            // OrderBy is deferred: each enumeration sorts again and fetches every resolution anew.
            // Levels with equal resolution keep native order.
            return list.OrderBy(x => x.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a Visual Level of Detail (LOD).
        /// </summary>
        /// <returns>true if this instance is visual level the specified name; otherwise, false.</returns>
        /// <param name="name">Name.</param>
        public static bool IsVisualLevel(string name)
        {
            // Whole-name match: "LOD_", then digits, then optionally one '_', ',' or '.' followed
            // by more digits. "LOD_1", "LOD_1.5" and "LOD_2_0" match; "LOD_" and "LOD_1.5.2" do
            // not. Matching is case-sensitive, and $ also accepts one trailing newline.
            var regex = new Regex(@"^LOD_\d+(?:[_,\.]\d+)?$");
            return regex.IsMatch(name);
        }
    }
}
