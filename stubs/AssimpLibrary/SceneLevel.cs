// Stand-in for the native model library's level classification (SceneLevel), which cannot be had.
// Each check tells a level kind from its resolution. Large values are compared with a relative
// tolerance, since a float holds them only approximately.
// The code gives no value for Groundlayer, Displacement, Underground and Navigation; this stand-in
// uses its own, which no other kind uses: Groundlayer 3e16, Displacement 4e16, Underground 5e16,
// Navigation 6e16.
using System;

namespace Assimp
{
    /// <summary>
    /// Level kinds by resolution.
    /// </summary>
    public static class SceneLevel
    {
        /// <summary>
        /// True when the resolution is the given value, within a relative tolerance.
        /// </summary>
        internal static bool Is(float resolution, double value)
        {
            return Math.Abs(resolution - value) <= Math.Abs(value) * 1e-6;
        }

        private static bool InRange(float resolution, double first, double next)
        {
            return resolution >= first && resolution < next;
        }

        public static bool IsViewGunner(float resolution) { return Is(resolution, 1000); }
        public static bool IsViewPilot(float resolution) { return Is(resolution, 1100); }
        public static bool IsViewCargo(float resolution) { return Is(resolution, 1200); }
        public static bool IsShadowVolume(float resolution) { return InRange(resolution, 10000, 11000); }
        public static bool IsShadowBuffer(float resolution) { return InRange(resolution, 11000, 12000); }
        public static bool IsShadow(float resolution) { return IsShadowVolume(resolution) || IsShadowBuffer(resolution); }
        public static bool IsEdit(float resolution) { return InRange(resolution, 20000, 21000); }
        public static bool IsGeometry(float resolution) { return Is(resolution, 1e13); }
        public static bool IsPhysX(float resolution) { return Is(resolution, 4e13); }
        public static bool IsMemory(float resolution) { return Is(resolution, 1e15); }
        public static bool IsLandcontact(float resolution) { return Is(resolution, 2e15); }
        public static bool IsRoadway(float resolution) { return Is(resolution, 3e15); }
        public static bool IsPaths(float resolution) { return Is(resolution, 4e15); }
        public static bool IsHitpoints(float resolution) { return Is(resolution, 5e15); }
        public static bool IsViewGeometry(float resolution) { return Is(resolution, 6e15); }
        public static bool IsFireGeometry(float resolution) { return Is(resolution, 7e15); }
        public static bool IsViewCommander(float resolution) { return Is(resolution, 1e16); }
        public static bool IsSubParts(float resolution) { return Is(resolution, 1.7e16); }
        public static bool IsWreck(float resolution) { return Is(resolution, 2.1e16); }
        public static bool IsGroundlayer(float resolution) { return Is(resolution, 3e16); }
        public static bool IsDisplacement(float resolution) { return Is(resolution, 4e16); }
        public static bool IsUnderground(float resolution) { return Is(resolution, 5e16); }
        public static bool IsNavigation(float resolution) { return Is(resolution, 6e16); }
    }
}
