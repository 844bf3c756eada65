/*
 * Bit flags for P3D export options. Each member is a distinct power of two, so 2 | 8 = 10 sets
 * aiAdditional_CreateAxisNodes and aiAdditional_PreserveAllNamedSelections.
 */
using System;

namespace Assimp
{
    /// <summary>
    /// Config options for exporting P3D files
    /// </summary>
    [Flags]
    public enum ExporterAdditionalFlags : uint
    {
        aiAdditional_LegacyVertexConstruction = 1,

        aiAdditional_CreateAxisNodes = 2,

        aiAdditional_GenerateCOMNode = 4,

        aiAdditional_PreserveAllNamedSelections = 8,

        aiAdditional_DoNotGenerateRVMATFiles = 16,

        aiAdditional_NormalRecalculation = 32,

        aiAdditional_DeleteRedundantKeyframes = 64,
    }
}
