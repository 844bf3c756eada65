using System;

namespace Assimp
{
    /// <summary>
    /// They can be passed to certain import settings to indicate that certain scene components should not be read/loaded.
    /// </summary>
    [Flags]
    public enum ExcludeComponent
    {
        /// <summary>
        /// No component exclusion.
        /// </summary>
        None = 0,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove normal vectors from the read scene.
        /// </summary>
        Normals = 0x2,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove tangents and bitangents from the read scene.
        /// </summary>
        TangentBasis = 0x4,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove color data from the read scene.
        /// </summary>
        Colors = 0x8,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove texture coordinates from the
        /// read scene.
        /// </summary>
        TexCoords = 0x10,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove bone weights from the read scene.
        /// </summary>
        Boneweights = 0x20,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove animations from the read scene.
        /// </summary>
        Animations = 0x40,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove embedded textures from the read scene.
        /// </summary>
        Textures = 0x80,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove light sources from the read scene.
        /// </summary>
        Lights = 0x100,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove cameras from the read scene.
        /// </summary>
        Cameras = 0x200,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove meshes from the read scene.
        /// </summary>
        Meshes = 0x400,

        /// <summary>
        /// Pass this to the <see cref="PostProcessSteps.RemoveComponent"/> flag to remove materials from the read scene.
        /// </summary>
        Materials = 0x800
    }
}
