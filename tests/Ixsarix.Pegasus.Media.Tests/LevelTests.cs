/*
 * Exercises the Genesis3D level reader and writer through xUnit tests that build their inputs in
 * memory. Small helpers write chunk headers and fixed-length ASCII fields into byte arrays.
 * Level() assembles one populated level holder, which the first test saves, reads back from a
 * file, a stream and a byte array, and then saves again. The other tests hand-write chunk streams
 * to check skipping, warnings and bounds errors, parse hand-built entity data, and read an actor's
 * file table from raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixsarix.Pegasus.Media.Genesis3D;
using Ixsarix.Pegasus.Media.Genesis3D.BSP;
using Ixsarix.Pegasus.Media.Genesis3D.BSP.Entities;
using Ixsarix.Pegasus.Media.Genesis3D.BSP.GBSP;
using Ixsarix.Pegasus.Media.Genesis3D.BSP.Motion;
using Xunit;

namespace Ixsarix.Pegasus.Media.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Runs the callback against a fresh memory stream and returns the bytes it wrote, so each
        /// test can lay out a binary input inline.
        /// </summary>
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                write(writer);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes a chunk header as three 32-bit ints; in these tests the payload that follows is
        /// size times elements bytes, so size 2 with 3 elements is followed by 6 bytes.
        /// </summary>
        private static void Chunk(BinaryWriter writer, int type, int size, int elements)
        {
            writer.Write(type);
            writer.Write(size);
            writer.Write(elements);
        }

        private static byte[] Text(string value, int length)
        {
            var data = new byte[length];
            // Copies the ASCII bytes to the front and leaves the rest zero, so "GBSP" in 5 bytes
            // ends with one zero byte; a value longer than length makes CopyTo throw.
            Encoding.ASCII.GetBytes(value).CopyTo(data, 0);
            return data;
        }

        /// <summary>
        /// Builds a level with one entry in each list the round-trip test checks, each holding a
        /// value the assertions look for after reading back.
        /// </summary>
        private static BSPdataHolder Level()
        {
            var level = new BSPdataHolder();
            level.Headers.Add(new Header { TAG = Text("GBSP", 5), Version = 15, BSPTime = new SYSTEMTIME { wYear = 2020, wMonth = 5, wDay = 17, wHour = 13, wMinute = 45 } });
            level.Models.Add(new Model { RootNode = new[] { 1, 2 }, Areas = new[] { 3, 4 }, Motion = 7 });
            level.Planes.Add(new Plane { Normal = new geVec3d { Z = 1 }, Dist = 2.5f, Type = 2 });
            level.Faces.Add(new Face { NumVerts = 3, LTypes = new byte[] { 1, 2, 3, 4 } });
            level.Textures.Add(new Texture { Name = Text("stone", 32), Width = 16, Height = 8 });
            level.TexData.AddRange(new byte[] { 9, 8, 7 });
            level.Motion.AddRange(Encoding.ASCII.GetBytes("door 0 1"));
            return level;
        }

        [Fact]
        public void A_saved_level_reads_back_equal_from_a_file_a_stream_and_bytes()
        {
            var fileName = Path.GetTempFileName();
            var again = Path.GetTempFileName();
            try
            {
                Assert.True(new BSPReader().SaveBSP(fileName, Level()));
                var read = new BSPReader().ReadBSP(fileName);
                // Saving what was read and comparing the two files byte for byte checks that a
                // read followed by a write loses nothing.
                new BSPReader().SaveBSP(again, read);

                Assert.Equal(File.ReadAllBytes(fileName), File.ReadAllBytes(again));
                Assert.Equal(BSPtype.KK, read.BSPtype);
                Assert.Equal(7, read.Models[0].Motion);
                Assert.Equal("stone", read.Textures[0].TextureName());
                Assert.Equal(new byte[] { 9, 8, 7 }, read.TexData);
                var created = new DateTime(2020, 5, 17, 13, 45, 0);
                // The expected string uses the same local short date and time formatting, so the
                // check holds under any culture.
                Assert.Equal("Version 15 Created " + created.ToShortDateString() + " " + created.ToShortTimeString(), read.Headers[0].FullVersion);

                using (var stream = new FileStream(fileName, FileMode.Open))
                    Assert.Equal(2.5f, new BSPReader().ReadBSP(stream).Planes[0].Dist);
                // While this handle allows only shared reading, the open inside ReadBSP succeeds
                // only if it asks for read access alone and itself permits the existing reader.
                using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) // held open read-only elsewhere
                    Assert.Equal(7, new BSPReader().ReadBSP(fileName).Models[0].Motion);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new BSPReader().ReadBSP(File.ReadAllBytes(fileName)).Faces[0].LTypes);
            }
            finally
            {
                File.Delete(fileName);
                File.Delete(again);
            }
        }

        [Fact]
        public void Unknown_chunks_are_skipped_with_a_warning_and_a_level_without_beziers_is_G3()
        {
            // An unknown type 99 chunk with 6 payload bytes, then a two-byte motion chunk, then an
            // end chunk with no payload.
            var data = Bytes(writer =>
            {
                Chunk(writer, 99, 2, 3);
                writer.Write(new byte[6]);
                Chunk(writer, (int)ChunkType.GBSP_CHUNK_MOTIONS, 1, 2);
                writer.Write(Encoding.ASCII.GetBytes("ab"));
                Chunk(writer, (int)ChunkType.GBSP_CHUNK_END, 0, 0);
            });
            var reader = new BSPReader();
            var warnings = new List<string>();
            // Only warnings are collected, so the single expected entry must be the skip message
            // for type 99.
            reader.Logger.DebugInfoEvent += (type, info) => { if (type == MessageType.WARNING) warnings.Add(info); };

            var level = reader.ReadBSP(data);

            Assert.Equal(BSPtype.G3, level.BSPtype);
            Assert.Equal("ab", level.ParseMotionData());
            Assert.Contains("Type 99", Assert.Single(warnings));
        }

        [Fact]
        public void A_chunk_past_the_end_throws_before_anything_is_parsed()
        {
            // The unknown chunk is complete, but the motion chunk declares 100 bytes while only 2
            // follow.
            var data = Bytes(writer =>
            {
                Chunk(writer, 99, 1, 1);
                writer.Write((byte)0);
                Chunk(writer, (int)ChunkType.GBSP_CHUNK_MOTIONS, 1, 100);
                writer.Write(new byte[2]);
            });
            var reader = new BSPReader();
            var warnings = 0;
            reader.Logger.DebugInfoEvent += (type, info) => { if (type == MessageType.WARNING) warnings++; };

            Assert.Throws<InvalidDataException>(() => reader.ReadBSP(data));
            // No warning means the oversize chunk is detected before the unknown chunk ahead of it
            // is skipped and reported.
            Assert.Equal(0, warnings);
        }

        [Fact]
        public void Entity_data_parses_into_sections_and_classes()
        {
            var level = new BSPdataHolder();
            // Layout: a section count, then for each section a pair count, then each key and value
            // as a length that counts the trailing zero, followed by the zero-terminated ASCII
            // bytes.
            level.EntityData.AddRange(Bytes(writer =>
            {
                var sections = new[]
                {
                    new[] { "classname", "light", "%typename%", "light" },
                    new[] { "classname", "playerstart", "%typename%", "PlayerStart", "origin", "1 2 3" },
                };
                writer.Write(sections.Length);
                foreach (var section in sections)
                {
                    writer.Write(section.Length / 2);
                    foreach (var text in section)
                    {
                        writer.Write(text.Length + 1);
                        writer.Write(Encoding.ASCII.GetBytes(text + "\0"));
                    }
                }
            }));

            var entities = level.ParseEntityData();

            // Classes are expected from the %typename% values and ClassName from the classname
            // key; Counts[1] is the second section's three pairs.
            Assert.Equal(new[] { "light", "PlayerStart" }, entities.Classes);
            Assert.Equal("playerstart", entities.Items[1].ClassName);
            Assert.Equal(3, entities.Counts[1]);
            Assert.Equal(new[] { "classname", "%typename%", "origin" }, entities.FilterItems("playerstart").Select(item => item.Key));
            Assert.Equal("1 2 3", entities.GetAllItems().Last().Value);
        }

        [Fact]
        public void An_actor_reads_its_file_table()
        {
            var data = Bytes(writer =>
            {
                writer.Write(new byte[24 + 41]); // file header, file table header
                // Each entry starts with a value expected back as Reserved1, a name length that
                // excludes the terminator, the zero-terminated name, and a value expected back as
                // Reserved2.
                writer.Write(1);
                writer.Write(4);
                writer.Write(Encoding.ASCII.GetBytes("Body\0"));
                writer.Write(2);
                writer.Write(0);
                writer.Write(1);                 // a plain entry
                // Length 100 and offset 200; the expected absolute offset of 300 is their sum.
                writer.Write(100);
                writer.Write(200);
                writer.Write(0);
                writer.Write(-1);
                writer.Write(3);
                writer.Write(7);
                writer.Write(Encoding.ASCII.GetBytes("Motions\0"));
                writer.Write(4);
                writer.Write(0);
                writer.Write(2);                 // an entry with parts
                writer.Write(new byte[12]);
                // Each part carries its own zero-terminated name, length and offset, and is
                // expected as a separate entry after its parent.
                foreach (var (name, length, offset) in new[] { ("Walk", 30, 40), ("Run", 50, 60) })
                {
                    writer.Write(0);
                    writer.Write(name.Length);
                    writer.Write(Encoding.ASCII.GetBytes(name + "\0"));
                    writer.Write(new byte[12]);
                    writer.Write(length);
                    writer.Write(offset);
                    writer.Write(new byte[8]);
                }
                writer.Write(-1);
                writer.Write((byte)0xFF);
            });

            var entries = new Actor(data).FileTable.Entries;

            // The parent entry with parts is listed as well as its two parts, in file order.
            Assert.Equal(new[] { "Body", "Motions", "Walk", "Run" }, entries.Select(entry => entry.Description));
            Assert.Equal(new object[] { 100, 200, 300, 1, 2 }, new object[] { entries[0].Length, entries[0].Offset, entries[0].AbsoluteOffset, entries[0].Reserved1, entries[0].Reserved2 });
            Assert.Equal(new object[] { 3, 4, 30, 40, 50, 60 }, new object[] { entries[1].Reserved1, entries[1].Reserved2, entries[2].Length, entries[2].Offset, entries[3].Length, entries[3].Offset });
        }
    }
}
