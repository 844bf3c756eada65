// Stand-in for the native model library's P3D calls (Assimp.Unmanaged.AssimpLibrary), which cannot
// be had: only the members that Assimp's P3D classes call, over MLOD files read and written by Mlod.
// Handles are GCHandles of the loaded objects (0 means none); points, UV sets and animation frames
// come back as raw pointers to pinned floats (x, y, z; u, v per vertex; time, then x, y, z per
// point). Every handle and pointer of a model stays valid until P3D_Model_Release.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Assimp.Unmanaged
{
    public sealed class AssimpLibrary
    {
        public static AssimpLibrary Instance { get; } = new AssimpLibrary();

        /// <summary>
        /// The most named selections any loaded level has had.
        /// </summary>
        private int m_maxNamedSelections;

        private static T Get<T>(nint handle) where T : class
        {
            return handle == 0 ? null : GCHandle.FromIntPtr(handle).Target as T;
        }

        private static T At<T>(List<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count ? list[index] : default;
        }

        private static MlodLevel Level(nint model, int level)
        {
            return At(Get<MlodModel>(model)?.Levels, level);
        }

        private static int PointIndex(MlodFace face, int index)
        {
            return face != null && index >= 0 && index < face.Count ? (int)face.Points[index] : -1;
        }

        private static double Mass(MlodLevel level, int point)
        {
            return level?.Mass != null && point >= 0 && point < level.Mass.Length ? level.Mass[point] : 0;
        }

        private static void Position(MlodLevel level, int point, ref Vector3D xyz)
        {
            if (level != null && point >= 0 && point < level.PointFlags.Length)
            {
                xyz = new Vector3D(level.Positions[point * 3], level.Positions[point * 3 + 1], level.Positions[point * 3 + 2]);
            }
        }

        public nint P3D_Model_Load(string fileName, ref ErrorCode error)
        {
            try
            {
                var model = Mlod.Read(fileName);
                if (model == null)
                {
                    error = ErrorCode.InvalidInput;
                    return 0;
                }
                foreach (var level in model.Levels)
                {
                    m_maxNamedSelections = Math.Max(m_maxNamedSelections, level.Selections.Count);
                }
                error = ErrorCode.OK;
                return model.NewHandle(model);
            }
            catch (Exception)
            {
                error = ErrorCode.UnknownError;
                return 0;
            }
        }

        public void P3D_Model_Save(string fileName, nint model, ref ErrorCode error)
        {
            var data = Get<MlodModel>(model);
            error = ErrorCode.UnknownError;
            if (data == null)
            {
                return;
            }
            try
            {
                Mlod.Write(fileName, data);
                error = ErrorCode.OK;
            }
            catch (Exception)
            {
            }
        }

        public void P3D_Model_Release(nint model)
        {
            var data = Get<MlodModel>(model);
            data?.Handles.ForEach(x => x.Free());
            data?.Handles.Clear();
        }

        public int P3D_Model_GetNumberOfLevels(nint model)
        {
            return Get<MlodModel>(model)?.Levels.Count ?? 0;
        }

        public float P3D_Model_GetResolutionFromLevel(nint model, int level)
        {
            return Level(model, level)?.Resolution ?? 0;
        }

        public string P3D_Model_GetNameFromLevel(nint model, int level)
        {
            var data = Level(model, level);
            if (data == null)
            {
                return string.Empty;
            }
            // Visual levels are "LOD_" and their resolution; other levels are named by the
            // resolution alone, which the visual name pattern does not match.
            var text = data.Resolution.ToString(CultureInfo.InvariantCulture);
            return data.Resolution < 1000 ? "LOD_" + text : text;
        }

        public nint P3D_Model_GetLODMeshFromLevel(nint model, int level)
        {
            return Level(model, level)?.Handle ?? 0;
        }

        public nint P3D_Model_GetLODMeshFromResolution(nint model, float resolution)
        {
            return Get<MlodModel>(model)?.Levels.Find(x => SceneLevel.Is(resolution, x.Resolution))?.Handle ?? 0;
        }

        public int P3D_GetMaxNumberOfNamedSelections()
        {
            return m_maxNamedSelections;
        }

        public int P3D_LODMesh_GetFaceCount(nint level)
        {
            return Get<MlodLevel>(level)?.Faces.Count ?? 0;
        }

        public nint P3D_LODMesh_GetFace(nint level, int faceIndex)
        {
            return At(Get<MlodLevel>(level)?.Faces, faceIndex)?.Handle ?? 0;
        }

        public int P3D_LODMesh_GetAnimationFrameCount(nint level)
        {
            return Get<MlodLevel>(level)?.Frames.Count ?? 0;
        }

        public nint P3D_LODMesh_GetAnimationFrame(nint level, int frameIndex)
        {
            return At(Get<MlodLevel>(level)?.Frames, frameIndex);
        }

        public nint P3D_LODMesh_GetNamedSelectionFromIndex(nint level, int index)
        {
            return At(Get<MlodLevel>(level)?.Selections, index)?.Handle ?? 0;
        }

        public int P3D_LODMesh_GetPointCount(nint level)
        {
            return Get<MlodLevel>(level)?.PointFlags.Length ?? 0;
        }

        public nint P3D_LODMesh_GetPoint(nint level, int index)
        {
            var data = Get<MlodLevel>(level);
            return data != null && index >= 0 && index < data.PointFlags.Length ? data.PositionsAddress + index * 12 : 0;
        }

        public void P3D_LODMesh_GetPointPosition(nint level, int index, ref Vector3D xyz)
        {
            Position(Get<MlodLevel>(level), index, ref xyz);
        }

        public double P3D_LODMesh_GetPointMass(nint level, int index)
        {
            return Mass(Get<MlodLevel>(level), index);
        }

        public double P3D_LODMesh_GetPointMassFromIndex(nint level, int pointIndex)
        {
            return Mass(Get<MlodLevel>(level), pointIndex);
        }

        public nint P3D_Face_GetUVSet(nint face)
        {
            return At(Get<MlodFace>(face)?.UvSets, 0);
        }

        public int P3D_Face_GetUVCount(nint face)
        {
            return Get<MlodFace>(face)?.UvSets.Count ?? 0;
        }

        public nint P3D_Face_GetUV(nint face, int vertexIndex, int uvIndex)
        {
            var data = Get<MlodFace>(face);
            var set = At(data?.UvSets, uvIndex);
            return set != 0 && vertexIndex >= 0 && vertexIndex < data.Count ? set + vertexIndex * 8 : 0;
        }

        public string P3D_Face_GetTexture(nint face)
        {
            return Get<MlodFace>(face)?.Texture;
        }

        public string P3D_Face_GetMaterial(nint face)
        {
            return Get<MlodFace>(face)?.Material;
        }

        public int P3D_Face_GetPointCount(nint face)
        {
            return Get<MlodFace>(face)?.Count ?? 0;
        }

        public int P3D_Face_GetPointIndex(nint face, int index)
        {
            return PointIndex(Get<MlodFace>(face), index);
        }

        public void P3D_Face_GetPointPosition(nint face, int index, ref Vector3D xyz)
        {
            var data = Get<MlodFace>(face);
            Position(data?.Level, PointIndex(data, index), ref xyz);
        }

        public double P3D_Face_GetPointMass(nint face, int index)
        {
            var data = Get<MlodFace>(face);
            return Mass(data?.Level, PointIndex(data, index));
        }

        public string P3D_NamedSelection_GetName(nint selection)
        {
            return Get<MlodSelection>(selection)?.Name;
        }

        public int P3D_NamedSelection_GetNumberOfFaces(nint selection)
        {
            return Get<MlodSelection>(selection)?.Faces.Count ?? 0;
        }

        public nint P3D_NamedSelection_GetFaceFromIndex(nint selection, int index)
        {
            return At(Get<MlodSelection>(selection)?.Faces, index)?.Handle ?? 0;
        }

        public int P3D_NamedSelection_GetNumberOfPoints(nint selection)
        {
            return Get<MlodSelection>(selection)?.Points.Count ?? 0;
        }

        public double P3D_NamedSelection_GetPointWeight(nint selection, int index)
        {
            return At(Get<MlodSelection>(selection)?.Weights, index);
        }

        public void P3D_NamedSelection_GetPointPosition(nint selection, int index, ref Vector3D xyz)
        {
            var data = Get<MlodSelection>(selection);
            if (data != null && index >= 0 && index < data.Points.Count)
            {
                Position(data.Level, data.Points[index], ref xyz);
            }
        }
    }
}
