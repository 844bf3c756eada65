using System.Text.RegularExpressions;

namespace Assimp.P3D.Extensions
{
    /// <summary>
    /// Classifies a level. Visual levels are recognised by name, all others by resolution through
    /// SceneLevel. Every check calls into the native library.
    /// </summary>
    public static class LevelExtensions
    {
        /// <summary>
        /// Determines whether this level is a visual level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if visual LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsVisualLOD(this Level level)
        {
            // Same pattern as Model.IsVisualLevel, so change both together. A new Regex is built
            // on each call, and Match throws ArgumentNullException on a null name.
            var regex = new Regex(@"^LOD_\d+(?:[_,\.]\d+)?$");
            return regex.Match(level.GetName()).Success;
        }

        /// <summary>
        /// Determines whether this level is an edit level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if edit LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsEditLOD(this Level level)
        {
            // Only the resolution value is passed on; SceneLevel decides which values count as
            // edit levels.
            return SceneLevel.IsEdit(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a shadow level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if shadow LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsShadowLOD(this Level level)
        {
            // Nothing here makes these checks exclusive. Whether one resolution can satisfy two of
            // them is decided by SceneLevel.
            return SceneLevel.IsShadow(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a shadow buffer level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if shadow buffer LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsShadowBufferLOD(this Level level)
        {
            return SceneLevel.IsShadowBuffer(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a shadow volume level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if shadow volume LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsShadowVolumeLOD(this Level level)
        {
            return SceneLevel.IsShadowVolume(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a ground layer level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if ground layer LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsGroundLayerLOD(this Level level)
        {
            // The resolution is fetched from the native library again on every call, so callers
            // testing many kinds repeat that call.
            return SceneLevel.IsGroundlayer(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a geometry level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if geometry LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsGeometryLOD(this Level level)
        {
            return SceneLevel.IsGeometry(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a fire geometry level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if fire geometry LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsFireGeometryLOD(this Level level)
        {
            return SceneLevel.IsFireGeometry(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a displacement level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if displacement LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsDisplacementLOD(this Level level)
        {
            return SceneLevel.IsDisplacement(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is an underground level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if underground LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsUndergroundLOD(this Level level)
        {
            return SceneLevel.IsUnderground(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a PhysX level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if PhysX LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsPhysXLOD(this Level level)
        {
            return SceneLevel.IsPhysX(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a navigation level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if navigation LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsNavigationLOD(this Level level)
        {
            return SceneLevel.IsNavigation(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a gunner view level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if view gunner LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsViewGunnerLOD(this Level level)
        {
            return SceneLevel.IsViewGunner(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a pilot view level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if view pilot LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsViewPilotLOD(this Level level)
        {
            return SceneLevel.IsViewPilot(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a cargo view level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if view cargo LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsViewCargoLOD(this Level level)
        {
            return SceneLevel.IsViewCargo(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a memory level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if memory LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsMemoryLOD(this Level level)
        {
            return SceneLevel.IsMemory(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a land contact level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if land contact LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsLandContactLOD(this Level level)
        {
            return SceneLevel.IsLandcontact(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a road way level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if road way LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsRoadwayLOD(this Level level)
        {
            return SceneLevel.IsRoadway(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a paths level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if paths LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsPathsLOD(this Level level)
        {
            return SceneLevel.IsPaths(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a hit points level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if hit points LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsHitpointsLOD(this Level level)
        {
            return SceneLevel.IsHitpoints(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a view geometry level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if view geometry LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsViewGeometryLOD(this Level level)
        {
            return SceneLevel.IsViewGeometry(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a commander view level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if view commander LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsViewCommanderLOD(this Level level)
        {
            return SceneLevel.IsViewCommander(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a sub parts level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if sub parts LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsSubPartsLOD(this Level level)
        {
            return SceneLevel.IsSubParts(level.GetResolution());
        }

        /// <summary>
        /// Determines whether this level is a wreck level of detail (LOD).
        /// </summary>
        /// <returns><c>true</c>, if wreck LOD was ised, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public static bool IsWreckLOD(this Level level)
        {
            return SceneLevel.IsWreck(level.GetResolution());
        }
    }
}
