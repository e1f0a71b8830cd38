/*
 * Supplies shared fixtures for the media tests: an in-memory virtual file system that counts
 * lookups, a fixed 3 x 2 bitmap pattern with helpers to encode it and to check a decoded image
 * against it pixel by pixel, and a builder for minimal DirectDraw surface files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using Xunit;

namespace Ixsarix.Pegasus.Media.Tests
{
    /// <summary>
    /// The caller's file system, as the library expects it handed in.
    /// </summary>
    public class MemoryFileSystem : IVirtualFileSystem
    {
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        /// <summary>
        /// Counts every Get call, whether or not the name is found; Set leaves it unchanged.
        /// </summary>
        public int Reads { get; private set; }

        public byte[] Get(string fileName)
        {
            Reads++;
            // A missing name yields null rather than an exception.
            return Files.TryGetValue(fileName, out var data) ? data : null;
        }

        public void Set(string fileName, byte[] data)
        {
            // Indexer assignment replaces any data already stored under the name.
            Files[fileName] = data;
        }
    }

    public static class TestData
    {
        /// <summary>
        /// Six opaque colours, one per pixel of the pattern, listed row by row.
        /// </summary>
        public static readonly Color[] Colors =
        {
            Color.FromArgb(200, 10, 20), Color.FromArgb(10, 200, 30), Color.FromArgb(30, 40, 220),
            Color.FromArgb(250, 250, 0), Color.FromArgb(0, 128, 255), Color.FromArgb(90, 90, 90),
        };

        /// <summary>
        /// A 3 x 2 bitmap with a distinct colour per pixel.
        /// </summary>
        public static Bitmap Pattern(PixelFormat format = PixelFormat.Format24bppRgb)
        {
            var bitmap = new Bitmap(3, 2, format);
            // Pixel i goes to column i % 3 and row i / 3, so colour 4 lands at (1, 1).
            for (var i = 0; i < Colors.Length; i++)
                bitmap.SetPixel(i % 3, i / 3, Colors[i]);
            return bitmap;
        }

        public static byte[] Encode(Bitmap bitmap, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        public static byte[] PatternFile(ImageFormat format)
        {
            using (var bitmap = Pattern())
                return Encode(bitmap, format);
        }

        public static void AssertPattern(Bitmap bitmap)
        {
            Assert.Equal(3, bitmap.Width);
            Assert.Equal(2, bitmap.Height);
            for (var i = 0; i < Colors.Length; i++)
                Assert.Equal(Colors[i].ToArgb(), bitmap.GetPixel(i % 3, i / 3).ToArgb());
        }

        public static void AssertPattern(byte[] imageFile)
        {
            using (var stream = new MemoryStream(imageFile))
            using (var bitmap = new Bitmap(stream))
                AssertPattern(bitmap);
        }

        /// <summary>
        /// A DirectDraw surface: the 128-byte header with the given FourCC, then the block words.
        /// </summary>
        public static byte[] Dds(int width, int height, string fourCC, params ushort[] blocks)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0x20534444);               // "DDS "
                // Header size field; together with the four-byte magic, the header written here
                // totals 128 bytes.
                writer.Write(124);
                writer.Write(0);                        // flags
                // Height is written before width.
                writer.Write(height);
                writer.Write(width);
                writer.Write(new byte[4 * 3 + 4 * 11]); // pitch, depth, mip count, reserved
                writer.Write(32);                       // pixel format size
                writer.Write(4);                        // FourCC flag
                // The first four ASCII bytes of the code become one little-endian int; with fewer
                // than four characters, BitConverter throws.
                writer.Write(BitConverter.ToInt32(System.Text.Encoding.ASCII.GetBytes(fourCC), 0));
                writer.Write(new byte[4 * 5 + 16 + 4]); // masks, caps, reserved
                // Block words follow the header directly as 16-bit little-endian values.
                foreach (var word in blocks)
                    writer.Write(word);
                return stream.ToArray();
            }
        }
    }
}
