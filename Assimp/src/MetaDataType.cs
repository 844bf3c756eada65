/*
 * Numbers the kinds of value a metadata entry can hold, with NotSet last.
 */
namespace Assimp
{
    public enum MetaDataType
    {
        Bool = 0,
        Int32 = 1,
        UInt64 = 2,
        Float = 3,
        Double = 4,
        String = 5,
        Vector3D = 6,
        Metadata = 7,
        Int64 = 8,
        NotSet = 9
    }
}
