namespace Assimp
{
    /// <summary>
    /// A mutable vector of three floats, filled by reference by the P3D calls.
    /// </summary>
    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
