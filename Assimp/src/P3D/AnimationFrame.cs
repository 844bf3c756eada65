/*
 * Empty placeholder class for a P3D animation frame; it holds nothing.
 */
namespace Assimp.P3D
{
    public class AnimationFrame
    {
    }
}
