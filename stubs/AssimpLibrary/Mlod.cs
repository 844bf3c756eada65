// Stand-in for the native model library's P3D reader and writer, which cannot be had: reads and
// writes MLOD files. Layout: "MLOD", u32 version, u32 level count; each level: "P3DM", u32 header
// size, u32 0x100, u32 points, u32 normals, u32 faces, u32 flags; points (f32 x, y, z, u32 flags);
// normals (f32 x, y, z); faces (u32 vertex count, 4 x (u32 point, u32 normal, f32 u, f32 v),
// u32 flags, zero-ended texture, zero-ended material); "TAGG" and tags (u8 active, zero-ended name,
// u32 size, data) up to "#EndOfFile#"; f32 resolution.
// Tags read: "#Mass#" (f32 per point), "#UVSet#" (u32 set id, u, v per face vertex),
// "#Animation#" (f32 time, x, y, z per point), and a name without '#' is a named selection (a byte
// per point as weight, then a byte per face). Every tag is kept as read and written back by Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp.Unmanaged
{
    /// <summary>
    /// A loaded model. Points, UV sets and animation frames are pinned, so their raw pointers can be
    /// handed out; Release frees them with every handle.
    /// </summary>
    internal sealed class MlodModel
    {
        public uint Version;
        public List<MlodLevel> Levels = new List<MlodLevel>();
        public List<GCHandle> Handles = new List<GCHandle>();

        public nint NewHandle(object target)
        {
            var handle = GCHandle.Alloc(target);
            Handles.Add(handle);
            return GCHandle.ToIntPtr(handle);
        }

        /// <summary>
        /// Pins the array until Release and returns its address.
        /// </summary>
        public nint Pin(float[] array)
        {
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            Handles.Add(handle);
            return handle.AddrOfPinnedObject();
        }
    }

    internal sealed class MlodLevel
    {
        public nint Handle;
        public uint Flags;
        public float[] Positions;
        public nint PositionsAddress;
        public uint[] PointFlags;
        public float[] Normals;
        public List<MlodFace> Faces = new List<MlodFace>();
        public List<MlodTag> Tags = new List<MlodTag>();
        public float[] Mass;
        public List<nint> Frames = new List<nint>();
        public List<MlodSelection> Selections = new List<MlodSelection>();
        public float Resolution;
    }

    internal sealed class MlodFace
    {
        public nint Handle;
        public MlodLevel Level;
        public int Count;
        public uint[] Points = new uint[4];
        public uint[] Normals = new uint[4];
        /// <summary>
        /// The face's own u, v for its four slots. It is also UV set 0 unless a "#UVSet#" tag
        /// gives set 0.
        /// </summary>
        public float[] Uv = new float[8];
        public List<nint> UvSets = new List<nint>();
        public uint Flags;
        public string Texture;
        public string Material;
    }

    internal sealed class MlodTag
    {
        public byte Active;
        public string Name;
        public byte[] Data;
    }

    internal sealed class MlodSelection
    {
        public nint Handle;
        public string Name;
        public MlodLevel Level;
        public List<int> Points = new List<int>();
        public List<double> Weights = new List<double>();
        public List<MlodFace> Faces = new List<MlodFace>();
    }

    internal static class Mlod
    {
        private const string EndOfFile = "#EndOfFile#";

        /// <summary>
        /// Reads an MLOD file. Returns null when the file does not start with "MLOD"; throws when the
        /// file cannot be read or is cut short.
        /// </summary>
        public static MlodModel Read(string fileName)
        {
            using var reader = new BinaryReader(File.OpenRead(fileName), Encoding.Latin1);
            if (reader.BaseStream.Length < 4 || Encoding.Latin1.GetString(reader.ReadBytes(4)) != "MLOD")
            {
                return null;
            }

            var model = new MlodModel { Version = reader.ReadUInt32() };
            try
            {
                var levelCount = reader.ReadUInt32();
                for (var i = 0; i < levelCount; i++)
                {
                    model.Levels.Add(ReadLevel(reader, model));
                }
            }
            catch (Exception)
            {
                // A file cut short or out of shape frees what was pinned so far.
                model.Handles.ForEach(x => x.Free());
                throw;
            }
            return model;
        }

        private static MlodLevel ReadLevel(BinaryReader reader, MlodModel model)
        {
            if (Encoding.Latin1.GetString(reader.ReadBytes(4)) != "P3DM")
            {
                throw new InvalidDataException("Level does not start with P3DM");
            }
            reader.ReadUInt32();
            reader.ReadUInt32();
            var pointCount = reader.ReadInt32();
            var normalCount = reader.ReadInt32();
            var faceCount = reader.ReadInt32();
            var level = new MlodLevel { Flags = reader.ReadUInt32() };

            level.Positions = new float[pointCount * 3];
            level.PositionsAddress = model.Pin(level.Positions);
            level.PointFlags = new uint[pointCount];
            for (var i = 0; i < pointCount; i++)
            {
                level.Positions[i * 3] = reader.ReadSingle();
                level.Positions[i * 3 + 1] = reader.ReadSingle();
                level.Positions[i * 3 + 2] = reader.ReadSingle();
                level.PointFlags[i] = reader.ReadUInt32();
            }

            level.Normals = new float[normalCount * 3];
            for (var i = 0; i < level.Normals.Length; i++)
            {
                level.Normals[i] = reader.ReadSingle();
            }

            for (var i = 0; i < faceCount; i++)
            {
                var face = new MlodFace { Level = level, Count = reader.ReadInt32() };
                for (var v = 0; v < 4; v++)
                {
                    face.Points[v] = reader.ReadUInt32();
                    face.Normals[v] = reader.ReadUInt32();
                    face.Uv[v * 2] = reader.ReadSingle();
                    face.Uv[v * 2 + 1] = reader.ReadSingle();
                }
                face.Flags = reader.ReadUInt32();
                face.Texture = ReadString(reader);
                face.Material = ReadString(reader);
                face.UvSets.Add(model.Pin(face.Uv));
                face.Handle = model.NewHandle(face);
                level.Faces.Add(face);
            }

            if (Encoding.Latin1.GetString(reader.ReadBytes(4)) != "TAGG")
            {
                throw new InvalidDataException("Level has no TAGG");
            }
            while (true)
            {
                var tag = new MlodTag { Active = reader.ReadByte(), Name = ReadString(reader) };
                tag.Data = reader.ReadBytes(reader.ReadInt32());
                if (tag.Name == EndOfFile)
                {
                    break;
                }
                level.Tags.Add(tag);
                ReadTag(tag, level, model);
            }

            level.Resolution = reader.ReadSingle();
            level.Handle = model.NewHandle(level);
            return level;
        }

        private static void ReadTag(MlodTag tag, MlodLevel level, MlodModel model)
        {
            var data = new BinaryReader(new MemoryStream(tag.Data));
            var pointCount = level.PointFlags.Length;
            if (tag.Name == "#Mass#")
            {
                level.Mass = new float[pointCount];
                for (var i = 0; i < pointCount; i++)
                {
                    level.Mass[i] = data.ReadSingle();
                }
            }
            else if (tag.Name == "#UVSet#")
            {
                var id = data.ReadInt32();
                foreach (var face in level.Faces)
                {
                    var uv = new float[8];
                    for (var v = 0; v < face.Count * 2; v++)
                    {
                        uv[v] = data.ReadSingle();
                    }
                    while (face.UvSets.Count <= id)
                    {
                        face.UvSets.Add(0);
                    }
                    // Set 0 from a tag replaces the face's own values for reading only.
                    face.UvSets[id] = model.Pin(uv);
                }
            }
            else if (tag.Name == "#Animation#")
            {
                var frame = new float[1 + pointCount * 3];
                for (var i = 0; i < frame.Length; i++)
                {
                    frame[i] = data.ReadSingle();
                }
                level.Frames.Add(model.Pin(frame));
            }
            else if (!tag.Name.Contains('#'))
            {
                var selection = new MlodSelection { Name = tag.Name, Level = level };
                for (var i = 0; i < pointCount; i++)
                {
                    if (tag.Data[i] != 0)
                    {
                        selection.Points.Add(i);
                        selection.Weights.Add(tag.Data[i] / 255.0);
                    }
                }
                for (var i = 0; i < level.Faces.Count; i++)
                {
                    if (tag.Data[pointCount + i] != 0)
                    {
                        selection.Faces.Add(level.Faces[i]);
                    }
                }
                selection.Handle = model.NewHandle(selection);
                level.Selections.Add(selection);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            var bytes = new List<byte>();
            for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.Add(b);
            }
            return Encoding.Latin1.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Writes the model as MLOD.
        /// </summary>
        public static void Write(string fileName, MlodModel model)
        {
            using var writer = new BinaryWriter(File.Create(fileName), Encoding.Latin1);
            writer.Write(Encoding.Latin1.GetBytes("MLOD"));
            writer.Write(model.Version);
            writer.Write(model.Levels.Count);
            foreach (var level in model.Levels)
            {
                writer.Write(Encoding.Latin1.GetBytes("P3DM"));
                writer.Write(0x1C);
                writer.Write(0x100);
                writer.Write(level.PointFlags.Length);
                writer.Write(level.Normals.Length / 3);
                writer.Write(level.Faces.Count);
                writer.Write(level.Flags);
                for (var i = 0; i < level.PointFlags.Length; i++)
                {
                    writer.Write(level.Positions[i * 3]);
                    writer.Write(level.Positions[i * 3 + 1]);
                    writer.Write(level.Positions[i * 3 + 2]);
                    writer.Write(level.PointFlags[i]);
                }
                foreach (var value in level.Normals)
                {
                    writer.Write(value);
                }
                foreach (var face in level.Faces)
                {
                    writer.Write(face.Count);
                    for (var v = 0; v < 4; v++)
                    {
                        writer.Write(face.Points[v]);
                        writer.Write(face.Normals[v]);
                        writer.Write(face.Uv[v * 2]);
                        writer.Write(face.Uv[v * 2 + 1]);
                    }
                    writer.Write(face.Flags);
                    WriteString(writer, face.Texture);
                    WriteString(writer, face.Material);
                }
                writer.Write(Encoding.Latin1.GetBytes("TAGG"));
                foreach (var tag in level.Tags)
                {
                    WriteTag(writer, tag);
                }
                WriteTag(writer, new MlodTag { Active = 1, Name = EndOfFile, Data = new byte[0] });
                writer.Write(level.Resolution);
            }
        }

        private static void WriteTag(BinaryWriter writer, MlodTag tag)
        {
            writer.Write(tag.Active);
            WriteString(writer, tag.Name);
            writer.Write(tag.Data.Length);
            writer.Write(tag.Data);
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            writer.Write(Encoding.Latin1.GetBytes(text));
            writer.Write((byte)0);
        }
    }
}
