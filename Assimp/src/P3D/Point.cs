/*
 * Empty placeholder class for a P3D point; it holds nothing.
 */
namespace Assimp.P3D
{
    public class Point
    {
    }
}
