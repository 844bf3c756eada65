using System.Collections.Generic;
using System.Linq;

namespace Assimp.P3D.Extensions
{
    /// <summary>
    /// Finds levels of one kind. Each call reads Model.Levels, which rebuilds and sorts all levels,
    /// so every lookup repeats that native work.
    /// </summary>
    public static class ModelExtensions
    {
        /// <summary>
        /// Gets all of the visual LOD's from the given model.
        /// </summary>
        /// <returns>The visual L os.</returns>
        /// <param name="model">Model.</param>
        public static List<Level> GetVisualLODs(this Model model)
        {
            // Kept in ascending resolution order, as Levels sorts them.
            return model.Levels.Where(x =>x.IsVisualLOD()).ToList();
        }

        /// <summary>
        /// Gets the shadow LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The shadow LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetShadowLOD(this Model model)
        {
            // Levels is sorted ascending, so when several levels qualify the lowest-resolution one
            // wins, and ties keep native order. The same holds for every lookup below.
            return model.Levels.FirstOrDefault(x => x.IsShadowLOD());
        }

        /// <summary>
        /// Gets the shadow buffer LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The shadow buffer LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetShadowBufferLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsShadowBufferLOD());
        }

        /// <summary>
        /// Gets the shadow volume LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The shadow volume LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetShadowVolumeLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsShadowVolumeLOD());
        }

        /// <summary>
        /// Gets the ground layer LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The ground layer LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetGroundLayerLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsGroundLayerLOD());
        }

        /// <summary>
        /// Gets the geometry LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The geometry LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetGeometryLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsGeometryLOD());
        }

        /// <summary>
        /// Gets the fire geometry LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The fire geometry LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetFireGeometryLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsFireGeometryLOD());
        }

        /// <summary>
        /// Gets the displacement LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The displacement LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetDisplacementLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsDisplacementLOD());
        }

        /// <summary>
        /// Gets the underground LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The underground LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetUndergroundLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsUndergroundLOD());
        }

        /// <summary>
        /// Gets the physX LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The physX LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetPhysXLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsPhysXLOD());
        }

        /// <summary>
        /// Gets the navigation LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The navigation LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetNavigationLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsNavigationLOD());
        }

        /// <summary>
        /// Gets the view gunner LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The view gunner LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetViewGunnerLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsViewGunnerLOD());
        }

        /// <summary>
        /// Gets the view pilot LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The view pilot LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetViewPilotLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsViewPilotLOD());
        }

        /// <summary>
        /// Gets the view cargo LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The view cargo LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetViewCargoLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsViewCargoLOD());
        }

        /// <summary>
        /// Gets the memory LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The memory LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetMemoryLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsMemoryLOD());
        }

        /// <summary>
        /// Gets the land contact LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The land contact LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetLandContactLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsLandContactLOD());
        }

        /// <summary>
        /// Gets the roadway LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The roadway LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetRoadwayLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsRoadwayLOD());
        }

        /// <summary>
        /// Gets the paths LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The paths LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetPathsLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsPathsLOD());
        }

        /// <summary>
        /// Gets the hit points LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The hit points LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetHitPointsLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsHitpointsLOD());
        }

        /// <summary>
        /// Gets the view geometry LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The view geometry LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetViewGeometryLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsViewGeometryLOD());
        }

        /// <summary>
        /// Gets the view commander LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The view commander LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetViewCommanderLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsViewCommanderLOD());
        }

        /// <summary>
        /// Gets the sub parts LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The sub parts LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetSubPartsLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsSubPartsLOD());
        }

        /// <summary>
        /// Gets the wreck LOD from the given model. Will return null if none are found.
        /// </summary>
        /// <returns>The wreck LO.</returns>
        /// <param name="model">Model.</param>
        public static Level GetWreckLOD(this Model model)
        {
            return model.Levels.FirstOrDefault(x => x.IsWreckLOD());
        }
    }
}
