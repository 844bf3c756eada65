/*
 * Tests that load a hand-built MLOD model through Model and read its levels, faces, points, named
 * selections and tags, and that check the error codes for missing or broken files. WriteModel
 * writes six levels in a fixed order; Level writes each level's header, points, faces and tags;
 * Tag writes one tagged block. Load lists the levels sorted by resolution, yet Save must write
 * back exactly the bytes that were read. Loaded models are released at the end of the tests that
 * load them.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Assimp;
using Assimp.P3D;
using Assimp.P3D.Extensions;
using Xunit;

namespace Assimp.Tests
{
    public class P3DTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with all its files.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("p3d").FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Packs the floats back to back, four bytes each, as tag payloads.
        /// </summary>
        private static byte[] Floats(params float[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// Names are written as ASCII text ended by a zero byte.
        /// </summary>
        private static void Text(BinaryWriter w, string text)
        {
            w.Write(Encoding.ASCII.GetBytes(text));
            w.Write((byte)0);
        }

        /// <summary>
        /// A tag is a byte of 1, its name, the payload length as an int, then the payload. For
        /// example, #Mass# with four floats has length 16.
        /// </summary>
        private static void Tag(BinaryWriter w, string name, byte[] data)
        {
            w.Write((byte)1);
            Text(w, name);
            w.Write(data.Length);
            w.Write(data);
        }

        // One MLOD level: points as x, y, z triples, faces as point indexes, then the tags.
        private static void Level(BinaryWriter w, float resolution, float[] points, int[][] faces, params (string Name, byte[] Data)[] tags)
        {
            // Level header: the P3DM magic, two fixed values, the point count, a zero, the face
            // count and another zero.
            w.Write(Encoding.ASCII.GetBytes("P3DM"));
            w.Write(0x1C);
            w.Write(0x100);
            w.Write(points.Length / 3);
            w.Write(0);
            w.Write(faces.Length);
            w.Write(0);
            for (var i = 0; i < points.Length; i += 3)
            {
                w.Write(points[i]);
                w.Write(points[i + 1]);
                w.Write(points[i + 2]);
                // Each point ends with an int of zero after x, y and z.
                w.Write(0);
            }
            foreach (var face in faces)
            {
                // Every face writes four vertex slots, however many points it uses. Each slot
                // holds a point index, a zero, then u = v * 0.25 and v = 1 - v * 0.25. Unused
                // slots get index 0.
                w.Write(face.Length);
                for (var v = 0; v < 4; v++)
                {
                    w.Write(v < face.Length ? face[v] : 0);
                    w.Write(0);
                    w.Write(v * 0.25f);
                    w.Write(1 - v * 0.25f);
                }
                w.Write(0);
                // Texture and material names come from the face's first point index, so face {3,
                // 0, 2} gets tex3.paa and mat3.rvmat.
                Text(w, "tex" + face[0] + ".paa");
                Text(w, "mat" + face[0] + ".rvmat");
            }
            // After the faces come TAGG, the tags, the #EndOfFile# tag with an empty payload, and
            // last the level's resolution.
            w.Write(Encoding.ASCII.GetBytes("TAGG"));
            foreach (var (name, data) in tags)
            {
                Tag(w, name, data);
            }
            Tag(w, "#EndOfFile#", new byte[0]);
            w.Write(resolution);
        }

        // Levels in file order: geometry, LOD_1.5 (the full one), LOD_1, gunner view, shadow volume
        // and shadow buffer.
        private string WriteModel()
        {
            var path = Path.Combine(m_folder, "model.p3d");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("MLOD"));
                // File header after MLOD: 257 and the level count, 6.
                w.Write(257);
                w.Write(6);
                var empty = new float[0];
                var none = new int[0][];
                Level(w, 1e13f, empty, none);
                // Four points: (0,0,0), (1,0,0), (1,1,0) and (0,1,2). #Mass# gives them masses 1
                // to 4. #UVSet# holds set index 1, then one u, v pair for each face vertex: 3 + 3
                // pairs. #Animation# holds 0.5 and then x, y, z for each of the four points. Each
                // selection has one weight byte per point, then one byte per face. gun_barrel thus
                // holds points 0 and 1 and face 0, gun_base holds point 3 and face 1, light holds
                // only point 2, and taillight holds nothing.
                Level(w, 1.5f, new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 2 }, new[] { new[] { 0, 1, 2 }, new[] { 3, 0, 2 } },
                    ("#Mass#", Floats(1, 2, 3, 4)),
                    ("#UVSet#", BitConverter.GetBytes(1).Concat(Floats(0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f, 1.1f, 1.2f)).ToArray()),
                    ("#Animation#", Floats(0.5f, 9, 8, 7, 0, 0, 0, 0, 0, 0, 0, 0, 0)),
                    ("gun_barrel", new byte[] { 255, 128, 0, 0, 1, 0 }),
                    ("gun_base", new byte[] { 0, 0, 0, 255, 0, 1 }),
                    ("light", new byte[] { 0, 0, 255, 0, 0, 0 }),
                    ("taillight", new byte[] { 0, 0, 0, 0, 0, 0 }));
                Level(w, 1f, empty, none);
                Level(w, 1000f, empty, none);
                Level(w, 10000f, empty, none);
                Level(w, 11000f, empty, none);
            }
            return path;
        }

        /// <summary>
        /// The level is found by its name, LOD_1.5, which the resolution 1.5 gives it.
        /// </summary>
        private Level LoadMainLevel(Model model)
        {
            Assert.Equal(ErrorCode.OK, model.Load(WriteModel()));
            return model.Levels.Single(x => x.GetName() == "LOD_1.5");
        }

        /// <summary>
        /// Levels list by ascending resolution, not file order. Only LOD_1 and LOD_1.5 count as
        /// visual names. Looking a level up by resolution gives the same handle as by index, and a
        /// resolution with no level, 2.5, gives IntPtr.Zero.
        /// </summary>
        [Fact]
        public void Job1_LoadListsLevelsSortedAndSavesTheSameContent()
        {
            var path = WriteModel();
            var model = new Model();
            Assert.Equal(ErrorCode.OK, model.Load(path));

            Assert.Equal(6, model.GetNumberOfLevels());
            Assert.Equal(new[] { 1f, 1.5f, 1000f, 10000f, 11000f, 1e13f }, model.Levels.Select(x => x.GetResolution()));
            Assert.Equal(new[] { "LOD_1", "LOD_1.5" }, model.Levels.Select(x => x.GetName()).Where(Model.IsVisualLevel));
            Assert.Equal("LOD_1.5", model.GetName(1));
            Assert.Equal(1e13f, model.GetResolution(0));
            Assert.Equal(model.GetLevel(0), model.GetLevel(1e13f));
            Assert.Equal(model.GetLevel(1), model.GetLevel(1.5f));
            Assert.Equal(IntPtr.Zero, model.GetLevel(2.5f));

            var copy = Path.Combine(m_folder, "copy.p3d");
            Assert.Equal(ErrorCode.OK, model.Save(copy));
            model.Release();
            // Save must reproduce the original file byte for byte, although Load sorted the levels
            // it lists.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(copy));

            var again = new Model();
            Assert.Equal(ErrorCode.OK, again.Load(copy));
            Assert.Equal(new[] { "LOD_1", "LOD_1.5" }, again.Levels.Where(x => x.IsVisualLOD()).Select(x => x.GetName()));
            again.Release();
        }

        /// <summary>
        /// Each getter finds its level by resolution: 10000 falls in the shadow-volume range
        /// [10000, 11000) and 11000 in the shadow-buffer range. GetShadowLOD gives the volume
        /// level. Kinds with no level, such as memory and pilot view, give null.
        /// </summary>
        [Fact]
        public void Job2_ClassifiesLevelsByNameAndResolution()
        {
            var model = new Model();
            Assert.Equal(ErrorCode.OK, model.Load(WriteModel()));

            Assert.Equal(new[] { 1f, 1.5f }, model.GetVisualLODs().Select(x => x.GetResolution()));
            Assert.Equal(1e13f, model.GetGeometryLOD().GetResolution());
            Assert.Equal(1000f, model.GetViewGunnerLOD().GetResolution());
            Assert.Equal(10000f, model.GetShadowLOD().GetResolution());
            Assert.Equal(10000f, model.GetShadowVolumeLOD().GetResolution());
            Assert.Equal(11000f, model.GetShadowBufferLOD().GetResolution());
            Assert.Null(model.GetMemoryLOD());
            Assert.Null(model.GetViewPilotLOD());

            var gunner = model.GetViewGunnerLOD();
            Assert.False(gunner.IsVisualLOD());
            Assert.False(gunner.IsShadowLOD());
            Assert.True(model.GetShadowBufferLOD().IsShadowLOD());
            // The geometry level at 1e13 is not the PhysX level, which needs 4e13.
            Assert.False(model.GetGeometryLOD().IsPhysXLOD());
            model.Release();
        }

        [Fact]
        public void Job3_ReadsFacesPointsMassUVSetsAndAnimationFrames()
        {
            var model = new Model();
            var level = LoadMainLevel(model);

            Assert.Equal(2, level.GetFaceCount());
            // Face 1 is {3, 0, 2}. Its first point is point 3 at (0, 1, 2) with mass 4, and its
            // second is point 0 with mass 1.
            var face = new Face(level.GetFace(1));
            Assert.Equal(3, face.GetPointCount());
            Assert.Equal(3, face.GetPointIndex(0));
            var xyz = new Vector3D();
            face.GetPointPosition(0, ref xyz);
            Assert.Equal(new Vector3D(0, 1, 2), xyz);
            Assert.Equal(4, face.GetPointMass(0));
            Assert.Equal(1, face.GetPointMass(1));
            Assert.Equal("tex3.paa", face.GetTexture());
            Assert.Equal("mat3.rvmat", face.GetMaterial());

            // Set 0 is the face's own u, v; set 1 comes from the #UVSet# tag.
            Assert.Equal(2, face.GetUVCount());
            var uv = new float[2];
            // The third vertex of face 1 is the sixth pair in the #UVSet# data, floats 10 and 11:
            // {1.1, 1.2}.
            Marshal.Copy(face.GetUV(2, 1), uv, 0, 2);
            Assert.Equal(new[] { 1.1f, 1.2f }, uv);
            // Eight bytes skip slot 0's own u, v pair, so slot 1 gives 0.25 and 0.75.
            Marshal.Copy(face.GetUVSet() + 8, uv, 0, 2);
            Assert.Equal(new[] { 0.25f, 0.75f }, uv);
            // Only sets 0 and 1 exist, so set 2 gives IntPtr.Zero.
            Assert.Equal(IntPtr.Zero, face.GetUV(0, 2));

            Assert.Equal(4, level.GetPointCount());
            level.GetPointPosition(2, ref xyz);
            Assert.Equal(new Vector3D(1, 1, 0), xyz);
            Assert.Equal(new Vector3D(1, 0, 0), Marshal.PtrToStructure<Vector3D>(level.GetPoint(1)));
            Assert.Equal(3, level.GetPointMass(2));
            Assert.Equal(2, level.GetPointMassFromIndex(1));

            // The tag makes one frame, and its first four floats are the value 0.5 and point 0's
            // coordinates 9, 8, 7.
            Assert.Equal(1, level.GetAnimationFrameCount());
            var frame = new float[4];
            Marshal.Copy(level.GetAnimationFrame(0), frame, 0, 4);
            Assert.Equal(new[] { 0.5f, 9, 8, 7 }, frame);
            model.Release();
        }

        [Fact]
        public void Job4_FindsNamedSelectionsAndReadsTheirFacesAndPoints()
        {
            var model = new Model();
            var level = LoadMainLevel(model);

            // Names keep tag order. In the patterns, * and ? act as wildcards, a plain name must
            // match the whole name, and the regex ^l finds light but not taillight.
            Assert.Equal(new[] { "gun_barrel", "gun_base", "light", "taillight" }, level.GetAllNamedSelectionNames());
            Assert.Equal("gun_base", level.GetNamedSelectionObj(1).GetName());
            Assert.Equal(new[] { "gun_barrel", "gun_base" }, level.GetNamedSelections("gun_*").Select(x => x.GetName()));
            Assert.Equal(new[] { "light" }, level.GetNamedSelectionNames(new Regex("^l")));
            Assert.Equal(new[] { "gun_base" }, level.GetNamedSelectionNames("gun_ba?e"));
            Assert.Equal(new[] { "light" }, level.GetNamedSelectionNames("light"));

            var barrel = level.GetNamedSelections(new Regex("barrel")).Single();
            // Only gun_barrel's first face byte is set, so it has one face, face 0, with tex0.paa.
            // Its point bytes 255 and 128 give two points, with weights 1.0 and 128/255.
            Assert.Equal(1, barrel.GetNumberOfFaces());
            Assert.Equal("tex0.paa", new Face(barrel.GetFace(0)).GetTexture());
            Assert.Equal(2, barrel.GetNumberOfPoints());
            Assert.Equal(1.0, barrel.GetPointWeight(0));
            Assert.Equal(128 / 255.0, barrel.GetPointWeight(1), 6);
            var xyz = new Vector3D();
            barrel.GetPointPosition(1, ref xyz);
            Assert.Equal(new Vector3D(1, 0, 0), xyz);

            // Past the level's last selection the handle is zero: no name, int.MinValue faces.
            var past = level.GetNamedSelectionObj(4);
            Assert.Equal(string.Empty, past.GetName());
            Assert.Equal(int.MinValue, past.GetNumberOfFaces());
            // The geometry level has no tags, so it has no selection names.
            Assert.Empty(model.GetGeometryLOD().GetAllNamedSelectionNames());
            model.Release();
        }

        /// <summary>
        /// null writes no file, so the load reads a missing path. ODOL and an empty file give
        /// InvalidInput. The last case starts like a model but breaks off after the first level's
        /// P3DM magic, giving UnknownError.
        /// </summary>
        [Theory]
        [InlineData(null, ErrorCode.UnknownError, "Unexpected error")]
        [InlineData("ODOL", ErrorCode.InvalidInput, "Unable to pack empty data")]
        [InlineData("", ErrorCode.InvalidInput, "Unable to pack empty data")]
        [InlineData("MLOD\u0001\u0001\0\0\u0002\0\0\0P3DM", ErrorCode.UnknownError, "Unexpected error")]
        public void Job5_MissingOrBadFileGivesItsErrorMessage(string content, ErrorCode expected, string message)
        {
            var path = Path.Combine(m_folder, "bad.p3d");
            if (content != null)
            {
                // Latin1 turns each character of the test string into exactly one byte.
                File.WriteAllText(path, content, Encoding.Latin1);
            }

            var error = new Model().Load(path);

            Assert.Equal(expected, error);
            Assert.Equal(message, ErrorMessageHelper.GetErrorMessage(error));
        }
    }
}
