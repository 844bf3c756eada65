using System;

namespace Assimp
{
    /// <summary>
    /// Steps are single bits combined with |; for example, Triangulate | FlipUVs is 0x800008. The
    /// type is uint because GenerateBoundingBoxes uses the top bit, 0x80000000, which a positive
    /// int cannot hold.
    /// </summary>
    [Flags]
    public enum PostProcessSteps : uint
    {
        /// <summary>
        /// None is zero, so HasFlag(None) is true for every value. Test for it by equality instead.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Calculates the tangents and bitangents for the imported meshes.
        /// Does nothing if a mesh does not have normals.
        /// You might want this post processing step to be executed if you
        /// plan to use tangent space calculations such as normal mapping 
        /// applied to the meshes. 
        /// There's a config setting, <code>aiConfigPP_Power</code>, which 
        /// allows you to specify a maximum smoothing angle for the algorithm.
        /// However, usually you'll want to verify the default value.
        /// </summary>
        CalculateTangentSpace = 0x1,

        /// <summary>
        /// Identifies and joins identical vertex data sets within all 
        /// imported meshes.
        /// After this step is run, each mesh contains unique vertices,
        /// so a vertex may be used by multiple faces. You usually want
        /// to use this post processing step. If your application deals with 
        /// indexed geometry, this step is compulsory or you'll just waste rendering 
        /// time. <b>If this flag is not specified</b>, no vertices are referenced by 
        /// more than one face and <b>no index buffer is required</b> for rendering.
        /// </summary>
        JoinIdenticalVertices = 0x2,

        /// <summary>
        /// Converts all the imported data to a left-handed coordinate space.
        /// By default the data is returned in a right-handed coordinate space (which 
        /// OpenGL prefers). In this space, +X points to the right,
        /// +Z points towards the viewer, and +Y points upwards. In the DirectX 
        /// coordinate space +X points to the right, +Y points upwards, and +Z points 
        /// away from the viewer.
        /// You'll probably want to consider this flag if you use Direct3D for 
        /// rendering. The #AI_PROCESS_CONVERT_TO_LEFT_HANDED flag supersedes this 
        /// setting and bundles all conversions typically required for D3D-based 
        /// applications.
        /// </summary>
        MakeLeftHanded = 0x4,

        /// <summary>
        /// Triangulates all faces of all meshes. 
        /// By default the imported mesh data might contain faces with more than 
        /// 3 indices. To nevertheless render all faces correctly, they must 
        /// be broken down into triangles. This step splits these faces. 
        /// If this is <b>not</b> done by the application, please see for instance
        /// for instance the <code>Mesh.PrimitiveType</code> and <code>Scene.NonTriangulated</code>
        /// flags.        
        /// </summary>
        Triangulate = 0x8,

        /// <summary>
        /// Removes some parts of the data structure (animations, materials, 
        /// light sources, cameras, textures, vertex components).
        /// The components to be removed are specified in a separate
        /// configuration option, <code>PostProcessConfigurationName.RemoveComponent</code>.
        /// This is quite useful if you don't need all parts of the output structure.
        /// You can also run this using a different configuration option from non-import code (such as code that modifies data).
        /// </summary>
        RemoveComponent = 0x10,

        /// <summary>
        /// Generates normals for all faces of all meshes.
        /// This is ignored if normals are already there at the time this flag
        /// is evaluated. Model importers try to load them from the source file, so
        /// they're usually already there. <see cref="GenerateSmoothNormals"/> may be preferable.
        /// </summary>
        GenerateNormals = 0x20,

        /// <summary>
        /// Generates smooth normals for all vertices in the mesh. 
        /// This is ignored if normals are already there at the time this flag
        /// is evaluated. Model importers try to load them from the source file, so
        /// they're usually already there.
        /// There's a configuration option, <code>PostProcessConfigurationName.GenerateSmoothNormalsMaxAngle</code>
        /// that allows you to specify an angle maximum for the normal smoothing
        /// algorithm. Normals exceeding this limit are not smoothed, resulting in 
        /// a 'hard' seam between two faces. Using a decent angle here (e.g. 80 degrees)
        /// results in very good visual appearance.
        /// </summary>
        GenerateSmoothNormals = 0x40,

        /// <summary>
        /// Splits large meshes into smaller sub-meshes.
        /// If a mesh is "small enough", it is just left in it's current state
        /// but marked as having an index size of 16-bits. However, if it is
        /// large then the number of vertices in the mesh will be reduced to the maximum
        /// and several smaller sub-meshes will be created that reference some subset
        /// of the original mesh. The new meshes are smaller and all have an index size
        /// of 16-bit.
        /// This step is not required in most cases, however, it is useful for 
        /// programmers writing their own exporters that must write 32-bit
        /// index buffers.
        /// </summary>
        SplitLargeMeshes = 0x80,

        /// <summary>
        /// Removes the node graph and pre-transforms all vertices with
        /// different local transforms so that they reside in a single space.
        /// This is usually not the step you want to include in your code and it is no
        /// direct replacement for the node graph, which contains a lot of information
        /// other than just transformation matrices. See the assimp documentation for
        /// more detailed information on what this step does exactly.
        /// </summary>
        PreTransformVertices = 0x100,

        /// <summary>
        /// Limits the number of bones simultaneously affecting a single vertex
        /// to a maximum value. If any vertex is affected by more than that number
        /// of bones, the least important vertex weights are removed and the remaining
        /// vertex weights are renormalized so that the weights still sum up to 1.
        /// The default bone weight limit is 4 (<code>Defines.AI_LBW_MAX_WEIGHTS</code>),
        /// but you can use the <code>PostProcessConfigurationName.MaxBoneWeights</code> setting
        /// to set this toa different value.        
        /// This post processing step respects the 
        /// <code>PostProcessConfigurationName.MaxBoneWeights</code> setting
        /// so you can use it to modify the default value. 
        /// </summary>
        LimitBoneWeights = 0x200,

        /// <summary>
        /// Validates the imported scene data structure.
        /// This makes sure that all indices are valid, all animations and
        /// bones are linked correctly, all material references are correct, etc.
        /// It is highly recommended that you use this flag if you are not patient.
        /// The validation is not a time-consuming task.
        /// </summary>
        ValidateDataStructure = 0x400,

        /// <summary>
        /// Reorders triangles for better vertex cache locality.
        /// The step tries to improve the ACMR (average post-transform vertex cache
        /// miss ratio) for all meshes. The implementation runs in O(n) and is
        /// roughly based on the 'tipsify' algorithm (see http://http.developer.nvidia.com/GPUGems/gpugems_ch28.html).
        ///
        /// If you intend to render huge models in hardware, this step might
        /// be of interest to you. The <code>PostProcessConfigurationName.ImproveCacheLocality</code>
        /// setting exists to configure the step.
        /// </summary>
        ImproveCacheLocality = 0x800,

        /// <summary>
        /// Searches the material list for redundant materials and replaces references
        /// to these.        
        /// </summary>
        RemoveRedundantMaterials = 0x1000,

        /// <summary>
        /// Tries to determine which meshes are normal facing.
        /// </summary>
        FixInFacingNormals = 0x2000,

        /// <summary>
        /// Removes the step that converting axes from 3dsmax to ArmA.  If the model was
        /// converted by the P3D or 3DSMax SDK, this may be desired. 
        /// </summary>
        DontConvertSkeletonFromP3D = 0x4000,

        /// <summary>
        /// This step splits meshes with more than one primitive type in 
        /// homogeneous submeshes.
        /// The step is executed after the triangulation step. After the step
        /// returns, just one bit is set in aiMesh::mPrimitiveTypes. This is
        /// especially useful for real-time rendering where point and line 
        /// primitives are often ignored or rendered separately.
        /// You can use the #AI_CONFIG_PP_SBP_REMOVE option to specify which
        /// primitive types you need. This can be used to easily exclude
        /// lines and points, which are rarely used, from the import.
        /// </summary>
        SortByPrimitiveType = 0x8000,

        /// <summary>
        /// This step searches all meshes for degenerated primitives and
        /// converts them to proper lines or triangles.
        /// A face is 'degenerated' if one or more of its points are identical.
        /// To have the degenerated stuff not only detected and collapsed but
        /// also removed, try one of the following procedures:
        /// 1. (if you support lines and points for rendering but don't want the degenerates) <br/>
        ///    a) Specify the #AI_PROCESS_FIND_DEGENERATES flag.<br/>
        ///    b) Set the AI_CONFIG_PP_FD_REMOVE option to 1. This will cause the step to
        ///       remove degenerated triangles from the import as soon as they're detected.
        ///       They won't pass any further pipeline steps.
        /// 2. (if you don't support lines&points at all ...)<br/>
        ///    a) Specify the #AI_PROCESS_FIND_DEGENERATES flag.<br/>
        ///    b) Specify the #AI_PROCESS_SORT_BY_PTYPE flag. This moves line and point
        ///       primitives to separate meshes.<br/>
        ///    c) Set the AI_CONFIG_PP_SBP_REMOVE option to <code>PrimitiveType.Point | PrimitiveType.Line</code>
        ///       to cause SortByPTypeProcess to remove line and point meshes from the
        ///       import.
        /// </summary>
        FindDegenerates = 0x10000,

        /// <summary>
        /// This step searches all meshes for invalid data, such as zeroed
        /// normal vectors or invalid UV coords and removed/fixes them. This is
        /// intended to get rid of some common exporter errors. 
        /// This is especially useful for normals. If they are invalid, and
        /// the step recognizes this, they will be removed and can later
        /// be recomputed, i.e. by the <see cref="GenerateSmoothNormals"/>
        /// flag.<br/>
        /// The step will also remove meshes that are infinitely small
        /// and reduce animation tracks consisting of hundreds if redundant
        /// keys to a single key. The <code>AI_ANIMATION_EPSILON</code>
        /// runtime configuration option controls this.
        /// It also captures NAN & INF values and removes/fixes them.
        /// </summary>
        FindInvalidData = 0x20000,

        /// <summary>
        /// This step converts non-UV mappings (such as spherical or
        /// cylindrical mapping) to proper texture coordinate channels
        /// </summary>
        GenerateUVCoords = 0x40000,

        /// <summary>
        /// This step applies per-texture UV transformations and bakes
        /// them into stand-alone vtexture coordinate channels
        /// </summary>
        TransformUVCoords = 0x80000,

        /// <summary>
        /// This step searches for duplicate meshes and replaces them
        /// with references to the first mesh.
        /// This step takes a while, don't use it if speed is a concern.
        /// It is recommended that you do normalize all vertices before
        /// running this step. If the meshes are not normalized, vertices 
        /// that are close to each other will not be detected as identical and
        /// you won't benefit from the optimization.
        /// </summary>
        FindInstances = 0x100000,

        /// <summary>
        /// A postprocessing step to reduce the number of meshes.
        /// This will, in fact, reduce the number of draw calls.
        /// This is a very effective optimization and is recommended to be used
        /// together with <see cref="OptimizeGraph"/>, if possible. The flag is fully
        /// compatible with both <see cref="SplitLargeMeshes"/> and
        /// <see cref="SortByPrimitiveType"/>.
        /// </summary>
        OptimizeMeshes = 0x200000,

        /// <summary>
        /// A postprocessing step to optimize the scene hierarchy.
        /// Nodes without animations, bones, lights or cameras assigned are
        /// collapsed and joined.
        /// Node names can be lost during this step. If you use special 'tag nodes'
        /// to pass additional information through your content pipeline, use the
        /// <code>PostProcessConfigurationName.RemoveNoOp</code> SharedPostProcessInfo setting to specify a list of
        /// node names you want to be kept. Nodes matching one of the names
        /// in this list won't be touched or modified.
        /// </summary>
        OptimizeGraph = 0x400000,

        /// <summary>
        /// This step flips all UV coordinates along the y-axis and adjusts
        /// material settings and bitangents accordingly.
        /// </summary>
        FlipUVs = 0x800000,

        /// <summary>
        /// This step adjusts the output face winding order to be CW.
        /// The default face winding order is counter clockwise (CCW).
        /// </summary>
        FlipWindingOrder = 0x1000000,

        /// <summary>
        /// This step splits meshes with many bones into sub-meshes so that each
        /// subpart has less bones than a predefined maximum value. The maximum
        /// bone count per mesh is set via <code>PostProcessConfigurationName.MaxBoneCountPerPass</code>.
        /// The default value is <code>Defines.AI_SBBC_DEFAULT_MAX_BONES</code>.
        /// </summary>
        SplitByBoneCount = 0x2000000,

        /// <summary>
        /// This step removes bones losslessly or according to some threshold.
        /// In some cases (i.e. formats that require it) exporters are forced to
        /// assign dummy bone weights to otherwise static meshes assigned to
        /// animated meshes. Full, weight-based skinning would be heavily ineffective for
        /// these parts, and would result in a cpu-intensive update operation.
        /// This step removes bones from such parts. 
        /// </summary>
        Debone = 0x4000000,

        /// <summary>
        /// This step performs a global scaling operation on the scene.
        /// </summary>
        GlobalScale = 0x8000000,

        /// <summary>
        /// A postprocessing step to embed images/textures
        /// into the export file. This post processing step supports embedding 
        /// of 'PNG' and 'TGA' serialized textures.
        /// </summary>
        EmbedTextures = 0x10000000,

        /// <summary>
        /// A postprocessing step to force or override normal vector generation. 
        /// </summary>
        ForceGenerateNormals = 0x20000000,

        /// <summary>
        /// A postprocessing step to instruct UI or consumers to drop the normal vectors,
        /// in the case where a model uses face normals (most definitely not smooth).
        /// </summary>
        DropNormals = 0x40000000,

        /// <summary>
        /// This step will force generation of bounding boxes for any LOD which lacks one.
        /// Skips any LOD which has a user-defined bounding box.
        /// </summary>
        GenerateBoundingBoxes = 0x80000000,
    }
}
