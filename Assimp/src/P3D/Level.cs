/*
 * Wraps one level of detail of a loaded P3D model for queries through the native library.
 * Resolution and name are read through the model handle plus this level's index, while faces,
 * frames, points and named selections are read through the level's own mesh handle. Nothing is
 * cached, so each getter calls the native library afresh. The named-selection lookups walk every
 * index up to a library-wide maximum, wrap each one in a Selection and keep those whose name
 * passes a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Assimp.P3D
{
    public class Level
    {
        /// <summary>
        /// Handle of the owning model, paired with m_levelIndex for the resolution and name
        /// getters.
        /// </summary>
        private IntPtr m_modelPointer;
        /// <summary>
        /// Handle of this level's mesh, used by every per-mesh getter.
        /// </summary>
        private IntPtr m_levelPointer;
        /// <summary>
        /// Position of this level in the model's native order, which can differ from the resolution
        /// order that Model.GetLevels returns.
        /// </summary>
        private int m_levelIndex;

        /// <summary>
        /// Stores both handles as given and releases neither; Model.GetLevels builds each Level
        /// from GetLevel(i) and i.
        /// </summary>
        public Level(nint modelPointer, nint levelPointer, int levelIndex)
        {
            m_modelPointer = modelPointer;
            m_levelPointer = levelPointer;
            m_levelIndex = levelIndex;
        }

        /// <summary>
        /// Gets the resolution of the given level.
        /// </summary>
        /// <returns>The resolution.</returns>
        public float GetResolution()
        {
            // Model.GetLevels sorts levels by this value, and LevelExtensions classifies a level
            // from it.
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetResolutionFromLevel(m_modelPointer, m_levelIndex);
        }

        /// <summary>
        /// Gets the name. Only valid for non-reference LODs
        /// </summary>
        /// <returns>The name.</returns>
        public string GetName()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_Model_GetNameFromLevel(m_modelPointer, m_levelIndex);
        }

        public int GetFaceCount()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetFaceCount(m_levelPointer);
        }

        public nint GetFace(int faceIndex)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetFace(m_levelPointer, faceIndex);
        }

        public int GetAnimationFrameCount()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetAnimationFrameCount(m_levelPointer);
        }

        public nint GetAnimationFrame(int frameIndex)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetAnimationFrame(m_levelPointer, frameIndex);
        }

        /// <summary>
        /// Returns the raw selection handle; GetNamedSelectionObj makes the same native call and
        /// wraps the result in a Selection.
        /// </summary>
        public nint GetNamedSelection(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetNamedSelectionFromIndex(m_levelPointer, index);
        }

        public Selection GetNamedSelectionObj(int index)
        {
            var namedSelection = Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetNamedSelectionFromIndex(m_levelPointer, index);
            return new Selection(namedSelection);
        }

        /// <summary>
        /// Converts the wildcard to a Regex with Helpers.TranslateWildcardToRegex and defers to the
        /// Regex overload.
        /// </summary>
        public List<Selection> GetNamedSelections(string wildcard)
        {
            var regex = Helpers.TranslateWildcardToRegex(wildcard);
            return GetNamedSelections(regex);
        }

        public List<Selection> GetNamedSelections(Regex regex)
        {
            // The loop bound is the library-wide maximum number of named selections, not a count
            // for this level, so every index up to that maximum is queried.
            var numberOfNamedSelections = Unmanaged.AssimpLibrary.Instance.P3D_GetMaxNumberOfNamedSelections();

            var namedSelections = new List<Selection>();
            for (var i = 0; i < numberOfNamedSelections; i++)
            {
                var namedSel = GetNamedSelectionObj(i);

                // Whether a name matches is left to Helpers.NamedSelectionMatch; matching
                // selections are returned in index order.
                if (Helpers.NamedSelectionMatch(namedSel.GetName(), regex))
                {
                    namedSelections.Add(namedSel);
                }
            }
            return namedSelections;
        }

        public List<string> GetNamedSelectionNames(string wildcard)
        {
            var regex = Helpers.TranslateWildcardToRegex(wildcard);
            return GetNamedSelectionNames(regex);
        }

        public List<string> GetNamedSelectionNames(Regex regex)
        {
            var numberOfNamedSelections = Unmanaged.AssimpLibrary.Instance.P3D_GetMaxNumberOfNamedSelections();

            var namedSelectionNames = new List<string>();
            for (var i = 0; i < numberOfNamedSelections; i++)
            {
                // A fresh Selection is built for each index only to read its name.
                var name = GetNamedSelectionObj(i).GetName();
                if (Helpers.NamedSelectionMatch(name, regex))
                {
                    namedSelectionNames.Add(name);
                }
            }
            return namedSelectionNames;
        }

        public List<string> GetAllNamedSelectionNames()
        {
            var numberOfNamedSelections = Unmanaged.AssimpLibrary.Instance.P3D_GetMaxNumberOfNamedSelections();

            // Will contain a list of the names of each Named Selection
            var selectionNames = new List<string>();

            // We will iterate over the maximum number of the named selections and grab the name from each
            for (var i = 0; i < numberOfNamedSelections; i++)
            {
                var name = GetNamedSelectionObj(i).GetName();

                // Drops empty names, including those of any index whose selection handle is zero,
                // since Selection.GetName returns an empty string for a zero handle.
                if (!string.IsNullOrEmpty(name))
                {
                    selectionNames.Add(name);
                }
            }
            return selectionNames;
        }

        /// <summary>
        /// Gets the number of points.
        /// </summary>
        /// <returns>The point count.</returns>
        public int GetPointCount()
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetPointCount(m_levelPointer);
        }

        /// <summary>
        /// Gets the point mass by point index.
        /// </summary>
        /// <returns>The point mass.</returns>
        /// <param name="pointIndex">Point index.</param>
        public double GetPointMassFromIndex(int pointIndex)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetPointMassFromIndex(m_levelPointer, pointIndex);
        }

        /// <summary>
        /// Gets the point by index.
        /// </summary>
        /// <returns>The point.</returns>
        /// <param name="index">Index.</param>
        public nint GetPoint(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetPoint(m_levelPointer, index);
        }

        /// <summary>
        /// Gets the point position by index.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="xyz">The position.</param>
        public void GetPointPosition(int index, ref Vector3D xyz)
        {
            // The native call fills the caller's xyz in place through the ref argument.
            Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetPointPosition(m_levelPointer, index, ref xyz);
        }

        /// <summary>
        /// Gets the point mass by index.
        /// </summary>
        /// <returns>The point mass.</returns>
        /// <param name="index">Index.</param>
        public double GetPointMass(int index)
        {
            return Unmanaged.AssimpLibrary.Instance.P3D_LODMesh_GetPointMass(m_levelPointer, index);
        }
    }
}
